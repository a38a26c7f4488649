namespace Belnolia.Interface.Bloodsuger
{
    /// <summary>
    /// A course item as a node shows it; Node is the view that shows it.
    /// </summary>
    public class TBSNode
    {
        public string Name { get; set; }
        public int UnreadCount { get; set; }
        public bool IsImportant { get; set; }
        public BSNodeState State { get; set; }
        public BSLeafNodeType LeafType { get; set; }
        public IBSNode Node { get; set; }
    }
}

namespace Belnolia.Interface.Bloodsuger
{
    /// <summary>
    /// The view of a course item, as a backend sees it.
    /// </summary>
    public interface IBSNode
    {
        TBSNode Actor { get; }
        BSNodeState VNodeState { get; set; }
        void VRefresh();
    }
}

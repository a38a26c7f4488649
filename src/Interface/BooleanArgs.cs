namespace Belnolia.Interface
{
    /// <summary>
    /// A result that tells whether an operation succeeded and carries its object.
    /// </summary>
    public class BooleanArgs<T>
    {
        public BooleanArgs(bool success, T obj)
        {
            Success = success;
            Object = obj;
        }

        public bool Success { get; set; }
        public T Object { get; set; }
    }
}

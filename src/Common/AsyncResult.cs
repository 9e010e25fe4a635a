namespace AnimalEditor.Common
{
    /// <summary>
    /// The outcome handed to a callback: success, or a failure with its message.
    /// </summary>
    public class AsyncResult
    {
        public bool IsSuccess { get; protected set; }

        public string ErrorMsg { get; protected set; }

        public static AsyncResult GetSuccess()
        {
            return new AsyncResult { IsSuccess = true };
        }

        public static AsyncResult GetFailed(string errorMsg)
        {
            return new AsyncResult { ErrorMsg = errorMsg };
        }
    }

    /// <summary>
    /// A result that carries the object it produced.
    /// </summary>
    public class AsyncResult<T> : AsyncResult
    {
        public T Object { get; private set; }

        public static AsyncResult<T> GetSuccess(T obj)
        {
            return new AsyncResult<T> { IsSuccess = true, Object = obj };
        }

        public static new AsyncResult<T> GetFailed(string errorMsg)
        {
            return new AsyncResult<T> { ErrorMsg = errorMsg };
        }
    }
}

using System;

namespace Jalbeno.Framework
{
    /// <summary>
    /// Whether an operation succeeded, and why not.
    /// </summary>
    public class OperationResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public Exception Error { get; set; }

        public bool Failed() => !Success;

        public static OperationResult Succeeded() => new OperationResult { Success = true };

        public static OperationResult Failed(string message) => new OperationResult { Message = message };
    }

    /// <summary>
    /// An operation's result with the value it returns.
    /// </summary>
    public class OperationResult<T> : OperationResult
    {
        public T ReturnValue { get; set; }

        public static OperationResult<T> Succeeded(T returnValue) => new OperationResult<T> { Success = true, ReturnValue = returnValue };

        public new static OperationResult<T> Failed(string message) => new OperationResult<T> { Message = message };
    }
}

/*
 * Carries an operation's success flag and message; the generic subclass adds a typed Data payload.
 */
using System.Web;

namespace AlriDor.Obecne
{
    public class OperationResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public OperationResult()
        {
        }
    }

    public class OperationResult<T> : OperationResult
    {
        public T Data { get; set; }
        public OperationResult()
        {
        }
    }
}

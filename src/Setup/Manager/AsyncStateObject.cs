/*
 * Pairs a success flag with an optional exception describing a failure.
 */
namespace Setup.Manager
{
    public class AsyncStateObject
    {
        public bool IsSuccess { get; set; }
        public Exception? Exception { get; set; }
    }
}

/*
 * Defines four invocation states with explicit numbers 0 to 3.
 */
namespace RENMETIX
{
    public enum InvokeStatus
    {
        Enqueued = 0,
        Running = 1,
        Success = 2,
        Error = 3,
    }
}

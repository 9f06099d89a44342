/*
 * Declares three asynchronous hub calls; only Ping yields a value, a bool.
 */
namespace RENMETIX
{
    using System;
    using System.Threading.Tasks;

    public interface IC3Hub
    {
        Task<bool> Ping();

        Task SignalInvokeFinished(Guid invokeId, InvokeStatus status, Object result);

        Task ReportBack(string method, string message);
    }
}

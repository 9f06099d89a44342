/*
 * Client contract for one server's web API: update checks, file downloads, typed queries, and
 * uploads of schemas, data, file lists and files. Every Task-returning member except
 * UploadTraceEvents takes a CancellationToken, and CancelPendingRequests offers a client-wide
 * cancel. The two Report overloads are synchronous and return nothing, one for data upload events
 * and one for file upload events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client.Connection
{
    public interface IWebApiClient : IDisposable
    {
        void CancelPendingRequests();

        Task<UpdateCheck> UpdateCheck(CancellationToken cancellationToken);

        Task DownloadFile(string url, string filename, CancellationToken cancellationToken);

        Task<TResult> ExecuteQuery<TResult>(IQuery<TResult> query, CancellationToken cancellationToken);

        Task UploadSchema(int dbSourceId, string path, CancellationToken cancellationToken);

        Task<int> UploadData(UploadDataArgs uploadArgs, string data, CancellationToken cancellationToken);

        void Report(UploadDataEvent uploadDataEvent);

        Task RefreshFiles(int fileSourceId, FileSourceFileInfo[] files, CancellationToken cancellationToken);

        Task<string[]> InitFileUploadStatuses(int fileSourceId, int commandRunId, bool uploadOnlySelectedFiles, FileSourceFileInfo[] files, CancellationToken cancellationToken);

        Task UploadFile(int fileSourceId, int uploadRunId, string path, string subFolder, CancellationToken cancellationToken);

        void Report(UploadFileEvent uploadFileEvent);

        Task UploadTraceEvents(IEnumerable<TraceEvent> traceEvents);
    }
}

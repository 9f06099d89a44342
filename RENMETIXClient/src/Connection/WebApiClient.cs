/*
 * Wraps the server's HTTP API for the client: it posts schemas, table data, file lists, files and
 * event batches, and runs queries, update checks and downloads. All calls go through one of three
 * HttpClient instances. Each shares the base address, the ClientId header and the Accept-Language
 * header, and they differ in compression and timeout. Most uploads pass through HandleRetry, which
 * retries transport failures and client-side timeouts with growing waits and turns non-success
 * status codes into ApiException. Event batches reach the server through two reporters built in
 * the constructor, which call back into the private upload methods. Disposal tears down the
 * reporters, then the clients and the shared handler.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Extensions.Compression.Client;
using System.Net.Http.Extensions.Compression.Core.Compressors;
using System.Net.Http.Extensions.Compression.Core.Interfaces;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using RENMETIX.Client.Configuration;
using RENMETIX.Client.UserNotification;
using Newtonsoft.Json;
using Polly;

namespace RENMETIX.Client.Connection
{
    public class WebApiClient : IWebApiClient, IDisposable
    {
        //common settings, for all routes do not repeat these (if url starts with "api/")
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Has no compression handler and sends no Accept-Encoding, so it is used for the bodies
        /// that the code zips itself before posting (schema and table data).
        /// </summary>
        private readonly HttpClient _httpClientWithoutCompression;
        /// <summary>
        /// Same headers as _httpClient but with a 60 minute timeout instead of 6, used only by
        /// UploadFile.
        /// </summary>
        private readonly HttpClient _httpClientWithHighTimeout;
        /// <summary>
        /// Shared by _httpClient and _httpClientWithHighTimeout, so it is disposed once, after both
        /// clients.
        /// </summary>
        private readonly ClientCompressionHandler _compressionHandler;

        /// <summary>
        /// Route names are relative to the base address ending in "api/"; each is also passed to
        /// HandleRetry as the name written in retry warnings.
        /// </summary>
        const string _uploadSchemaUrl = "UploadSchema";
        const string _uploadDataUrl = "UploadData";
        const string _refreshFilesUrl = "RefreshFiles";
        const string _initFileUploadStatusesUrl = "InitFileUploadStatuses";
        const string _uploadFileUrl = "UploadFile";
        const string _updateCheckUrl = "UpdateCheck";
        const string _uploadTraceEventsUrl = "UploadTraceEvents";
        const string _uploadUploadDataEventsUrl = "UploadUploadDataEvents";
        const string _uploadUploadFileEventsUrl = "UploadUploadFileEvents";
        /// <summary>
        /// Built in the constructor with callbacks to UploadUploadDataEvents and
        /// UploadUploadFileEvents, and set to null on disposal so a second Dispose skips them.
        /// </summary>
        private UploadDataEventReporter _dataReporter;
        private UploadFileEventReporter _fileReporter;

        public WebApiClient(string serverUrl, AppConfiguration appConfig)
        {
            if (serverUrl == null)
            {
                throw new ArgumentNullException("serverUrl");
            }
            if (appConfig == null)
            {
                throw new ArgumentNullException("appConfig");
            }

            _compressionHandler = new ClientCompressionHandler(new ICompressor[]
            {
                new GZipCompressor(),
                new DeflateCompressor()
            });

            // Trailing slashes are stripped before "/api/" is appended, so exactly one slash
            // precedes "api". The final slash matters for Uri resolution: a relative route such as
            // "UploadData" resolves to ".../api/UploadData" instead of replacing the "api"
            // segment.
            var baseAddress = new Uri(serverUrl.TrimEnd('/') + "/api/");
            var gzip = new StringWithQualityHeaderValue("gzip");
            var deflate = new StringWithQualityHeaderValue("deflate");
            // The current culture name is sent as Accept-Language on all three clients.
            var culture = new StringWithQualityHeaderValue(CultureInfo.CurrentCulture.ToString());

            _httpClient = new HttpClient(_compressionHandler)
            {
                BaseAddress = baseAddress,
                Timeout = TimeSpan.FromMinutes(6)
            };
            _httpClient.DefaultRequestHeaders.Add("ClientId", appConfig.ClientId);
            _httpClient.DefaultRequestHeaders.AcceptEncoding.Add(gzip);
            _httpClient.DefaultRequestHeaders.AcceptEncoding.Add(deflate);
            _httpClient.DefaultRequestHeaders.AcceptLanguage.Add(culture);

            _httpClientWithoutCompression = new HttpClient()
            {
                BaseAddress = baseAddress,
                Timeout = TimeSpan.FromMinutes(6)
            };
            _httpClientWithoutCompression.DefaultRequestHeaders.Add("ClientId", appConfig.ClientId);
            _httpClientWithoutCompression.DefaultRequestHeaders.AcceptLanguage.Add(culture);

            _httpClientWithHighTimeout = new HttpClient(_compressionHandler)
            {
                BaseAddress = baseAddress,
                Timeout = TimeSpan.FromMinutes(60)
            };
            _httpClientWithHighTimeout.DefaultRequestHeaders.Add("ClientId", appConfig.ClientId);
            _httpClientWithHighTimeout.DefaultRequestHeaders.AcceptEncoding.Add(gzip);
            _httpClientWithHighTimeout.DefaultRequestHeaders.AcceptEncoding.Add(deflate);
            _httpClientWithHighTimeout.DefaultRequestHeaders.AcceptLanguage.Add(culture);

            // Reporters are created last, after the clients their callbacks post through are
            // ready.
            _dataReporter = new UploadDataEventReporter(UploadUploadDataEvents);
            _fileReporter = new UploadFileEventReporter(UploadUploadFileEvents);
        }

        /// <summary>
        /// Cancels in-flight requests on all three clients. A request cancelled this way without
        /// its token being cancelled surfaces in HandleRetry as a TimeoutException and is therefore
        /// retried.
        /// </summary>
        public void CancelPendingRequests()
        {
            _httpClient.CancelPendingRequests();
            _httpClientWithoutCompression.CancelPendingRequests();
            _httpClientWithHighTimeout.CancelPendingRequests();
        }

        /// <summary>
        /// Post data ex directly on the stream without Json
        /// </summary>
        /// <param name="dbSourceId"></param>
        /// <param name="path"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task UploadSchema(int dbSourceId, string path, CancellationToken cancellationToken)
        {
            // The file is opened and zipped inside the lambda, so each retry attempt reads and
            // compresses it again instead of reusing a stream already consumed by a failed
            // attempt.
            return HandleRetry(async ct =>
            {
                using (FileStream fileStream = File.OpenRead(path))
                using (Stream zippedStream = Zipper.Zip(fileStream))
                {
                    // Only DbSourceId and Data are set here; UploadDataArgsFormatter writes the
                    // args and the zipped stream as the request body.
                    var uploadArgs = new UploadDataArgs(null, null) { DbSourceId = dbSourceId, Data = zippedStream };
                    return await _httpClientWithoutCompression.PostAsync(
                        _uploadSchemaUrl,
                        uploadArgs,
                        new UploadDataArgsFormatter(),
                        ct).ConfigureAwait(false);
                }
            }, cancellationToken, _uploadSchemaUrl);
        }

        public Task<TResult> ExecuteQuery<TResult>(IQuery<TResult> query, CancellationToken cancellationToken)
        {
            if (query == null)
                throw new ArgumentNullException("query");

            // The route is the runtime type name of the query object, not the interface name; this
            // call has no retry and uses the compressing client.
            string url = query.GetType().Name;
            return _httpClient.PostAsJsonAsync<IQuery<TResult>, TResult>(url, query, cancellationToken);
        }

        public async Task<int> UploadData(UploadDataArgs uploadArgs, string data, CancellationToken cancellationToken)
        {
            // retry is also needed: sometimes IOException occurs: "Unable to read data from the transport connection: An existing connection was forcibly closed by the remote host"

            HttpResponseMessage httpResponseMessage = await HandleRetry(async ct =>
            {
                // Zipping happens per attempt for the same reason as in UploadSchema: each retry
                // needs an unread stream.
                using (Stream zippedStream = Zipper.Zip(data))
                {
                    // The caller's args are copied into a new object rather than mutated, with
                    // InvariantCulture forced to true. UnzippedSize is the string's character
                    // count, not a byte count.
                    var args = new UploadDataArgs(null, null) { ClientId = uploadArgs.ClientId,
                        DbSourceId = uploadArgs.DbSourceId,
                        UploadRunId = uploadArgs.UploadRunId,
                        TableName = uploadArgs.TableName,
                        SchemaOwner = uploadArgs.SchemaOwner,
                        DontTruncate = uploadArgs.DontTruncate,
                        InvariantCulture = true,
                        Data = zippedStream,
                        UnzippedSize = data.Length };
                    return await _httpClientWithoutCompression.PostAsync(
                        _uploadDataUrl,
                        args,
                        new UploadDataArgsFormatter(),
                        ct).ConfigureAwait(false);
                }
            }, cancellationToken, _uploadDataUrl).ConfigureAwait(false);

            // Runs only after HandleRetry has confirmed a success status; the body is read as a
            // single integer.
            return await httpResponseMessage.Content.ReadAsAsync<int>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Retry function call in case of exception (especially IOException)
        /// </summary>
        /// <param name="httpRequestFunction"></param>
        /// <returns></returns>
        private static Task<HttpResponseMessage> HandleRetry(Func<CancellationToken, Task<HttpResponseMessage>> httpRequestFunction, CancellationToken cancellationToken, [CallerMemberName] string callerName = "")
        {
            // Retries on IOException, HttpRequestException and TimeoutException, giving up to six
            // attempts. The waits of 1, 10, 100, 200 and 300 seconds total 611 seconds of waiting
            // before the last failure propagates. Other exception types propagate on the first
            // attempt unless they derive from one of these three.
            return Policy
                .Handle<IOException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(new[] { TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(100), TimeSpan.FromSeconds(200), TimeSpan.FromSeconds(300) },
                    onRetry: (exception, duration) => { Trace.TraceWarning("Retrying {0} in {1} seconds, Exception was: {2}", callerName, duration.TotalSeconds, exception); })
                .ExecuteAsync(async ct =>
                {
                    try
                    {
                        HttpResponseMessage httpResponseMessage = await httpRequestFunction(ct).ConfigureAwait(false);

                        // A non-success response is turned into an ApiException built from the
                        // response, so callers never receive a failed HttpResponseMessage.
                        if (!httpResponseMessage.IsSuccessStatusCode)
                        {
                            throw await ApiException.FromHttpResponseMessage(httpResponseMessage).ConfigureAwait(false);
                        }

                        return httpResponseMessage;
                    }
                    catch (TaskCanceledException)
                    {
                        // HttpClient reports its own timeout as TaskCanceledException; if the
                        // token was not cancelled, it is rethrown as TimeoutException so the
                        // policy retries it. A real cancellation is rethrown unchanged and ends
                        // the retries.
                        if (!ct.IsCancellationRequested)
                        {
                            throw new TimeoutException();
                        }
                        else
                        {
                            throw;
                        }
                    }
                }, cancellationToken);
        }

        public Task RefreshFiles(int fileSourceId, FileSourceFileInfo[] files, CancellationToken cancellationToken)
        {
            // The file list is the JSON body, and the dictionary carries FileSourceId formatted
            // with the invariant culture, so the number never picks up culture-specific
            // formatting.
            return HandleRetry(ct => _httpClient.PostAsJsonAsync(
                _refreshFilesUrl,
                files,
                new Dictionary<string, string> { { "FileSourceId", fileSourceId.ToString(CultureInfo.InvariantCulture) } },
                ct), cancellationToken, _refreshFilesUrl);
        }

        public async Task<string[]> InitFileUploadStatuses(int fileSourceId, int commandRunId, bool uploadOnlySelectedFiles, FileSourceFileInfo[] files, CancellationToken cancellationToken)
        {
            var httpResponseMessage = await HandleRetry(ct =>
                    _httpClient.PostAsJsonAsync(
                        _initFileUploadStatusesUrl,
                        files,
                        new Dictionary<string, string> {
                            { "FileSourceId", fileSourceId.ToString(CultureInfo.InvariantCulture) },
                            { "CommandRunId", commandRunId.ToString(CultureInfo.InvariantCulture) },
                            { "UploadOnlySelectedFiles", uploadOnlySelectedFiles.ToString() }
                        },
                        ct), cancellationToken, _initFileUploadStatusesUrl).ConfigureAwait(false);

            // Returns the string array the server sends back for the given file list.
            return await httpResponseMessage.Content.ReadAsAsync<string[]>(cancellationToken).ConfigureAwait(false);
        }

        public async Task UploadFile(int fileSourceId, int uploadRunId, string path, string subFolder, CancellationToken cancellationToken)
        {
            // The content is built inside the lambda, as in UploadSchema, so each retry sends a
            // fresh file stream.
            await HandleRetry(async ct =>
            {
                using (var content = new MultipartFormDataContent())
                {
                    // The metadata goes into headers on the multipart content itself, not into
                    // form fields.
                    content.Headers.Add("FileSourceId", fileSourceId.ToString(CultureInfo.InvariantCulture));
                    content.Headers.Add("UploadRunId", uploadRunId.ToString(CultureInfo.InvariantCulture));
                    content.Headers.Add("Path", path);
                    content.Headers.Add("SubFolder", subFolder);
                    // The local last-write time is sent as a JSON-formatted date string, so the
                    // server can parse it the same way it parses JSON.
                    content.Headers.Add("LastWriteTime", JsonConvert.ToString(File.GetLastWriteTime(path)));
                    // FileShare.ReadWrite lets the file be read while another process still has it
                    // open for writing.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var fileContent = new StreamContent(fs))
                    {
                        fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                        {
                            FileName = Path.GetFileName(path)
                        };
                        content.Add(fileContent);
                        // Uses the 60 minute client, because a large file can exceed the 6 minute
                        // timeout of the other clients.
                        return await _httpClientWithHighTimeout.PostAsync(_uploadFileUrl, content, ct).ConfigureAwait(false);
                    }
                }
            }, cancellationToken, _uploadFileUrl).ConfigureAwait(false);
        }

        public Task<UpdateCheck> UpdateCheck(CancellationToken cancellationToken)
        {
            // No retry: a failure or non-success status is handled by the GetAsync extension and
            // its caller.
            return _httpClient.GetAsync<UpdateCheck>(_updateCheckUrl, cancellationToken);
        }

        public Task DownloadFile(string url, string filename, CancellationToken cancellationToken)
        {
            return _httpClient.DownloadAsync(url, filename, cancellationToken);
        }

        public Task UploadTraceEvents(IEnumerable<TraceEvent> traceEvents)
        {
            // Uses a default token, so the retry waits cannot be cancelled by a caller.
            return HandleRetry(ct => _httpClient.PostAsJsonAsync(_uploadTraceEventsUrl, traceEvents), default(CancellationToken), _uploadTraceEventsUrl);
        }

        public void Report(UploadDataEvent uploadDataEvent)
        {
            // Hands the event to the data reporter, which later posts batches through
            // UploadUploadDataEvents.
            _dataReporter.Report(uploadDataEvent);
        }

        public void Report(UploadFileEvent uploadFileEvent)
        {
            _fileReporter.Report(uploadFileEvent);
        }

        /// <summary>
        /// Called by _dataReporter with a batch. It retries like the other uploads, and with a
        /// default token its waits cannot be cancelled.
        /// </summary>
        private Task UploadUploadDataEvents(IEnumerable<UploadDataEvent> uploadDataEvents)
        {
            return HandleRetry(ct => _httpClient.PostAsJsonAsync(_uploadUploadDataEventsUrl, uploadDataEvents, ct), default(CancellationToken), _uploadUploadDataEventsUrl);
        }

        private Task UploadUploadFileEvents(IEnumerable<UploadFileEvent> uploadFileEvents)
        {
            return HandleRetry(ct => _httpClient.PostAsJsonAsync(_uploadUploadFileEventsUrl, uploadFileEvents, ct), default(CancellationToken), _uploadUploadFileEventsUrl);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released, because the class holds only managed objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_dataReporter != null)
                {
                    _dataReporter.Dispose();
                    _dataReporter = null;
                }

                if (_fileReporter != null)
                {
                    _fileReporter.Dispose();
                    _fileReporter = null;
                }
                // The clients are disposed after the reporters, and the shared compression handler
                // is disposed last, after both clients that use it.
                _httpClient.Dispose();
                _httpClientWithHighTimeout.Dispose();
                _httpClientWithoutCompression.Dispose();
                _compressionHandler.Dispose();
            }
        }
    }
}

/*
 * Writes upload progress lines to System.Diagnostics.Trace, with one overload for a table upload
 * described by UploadDataArgs and one for a file path. Each public method picks the trace level
 * from whether an exception was given and asks the matching private BuildTraceMsg for the text.
 * Messages begin with the status and target, then append the exception and any supplied counters
 * or timings.
 */
using System;
using System.Diagnostics;

namespace RENMETIX.Client.Connection
{
    public static class Tracer
    {
        /// <summary>
        /// The warning flag matters only when an exception is given: it logs a warning instead of
        /// an error, and without an exception it is ignored.
        /// </summary>
        public static void TraceStatus(UploadDataArgs uploadArgs, UploadDataStatus status, Exception exception, int? recordsRead = null, long? readTime = null, int? recordsAffected = null, long? uploadTime = null, bool warning = false)
        {
            if (uploadArgs == null)
            {
                throw new ArgumentNullException(nameof(uploadArgs));
            }
            if (exception == null)
            {
                // Only the end and waiting-for-result steps are logged at information level; other
                // steps without an exception go through Trace.WriteLine, which adds no level.
                if (status == UploadDataStatus.Ended || status == UploadDataStatus.WaitingSignalRResult)
                {
                    Trace.TraceInformation(BuildTraceMsg(uploadArgs, status, exception, recordsRead, readTime, recordsAffected, uploadTime));
                }
                else
                {
                    Trace.WriteLine(BuildTraceMsg(uploadArgs, status, exception, recordsRead, readTime, recordsAffected, uploadTime));
                }
            }
            else
            {
                if (warning)
                {
                    Trace.TraceWarning(BuildTraceMsg(uploadArgs, status, exception, recordsRead, readTime, recordsAffected, uploadTime));
                }
                else
                {
                    Trace.TraceError(BuildTraceMsg(uploadArgs, status, exception, recordsRead, readTime, recordsAffected, uploadTime));
                }
            }
        }

        /// <summary>
        /// Each optional value is appended only when non-null, so zero still shows; for example
        /// Ended, dbo, Orders, recordsRead 10 and readTime 250 give "Ended dbo.Orders -
        /// RecordsRead: 10 - ReadTime: 250".
        /// </summary>
        private static string BuildTraceMsg(UploadDataArgs uploadArgs, UploadDataStatus status, Exception exception, int? recordsRead, long? readTime, int? recordsAffected, long? uploadTime)
        {
            var uploadStatus = $"{status} {uploadArgs.SchemaOwner}.{uploadArgs.TableName}";
            if (exception != null)
            {
                // Exception.ToString includes the type, the message, the stack trace and any inner
                // exceptions, so error lines can span several lines.
                uploadStatus = $"{uploadStatus} - {exception.ToString()}";
            }
            if (recordsRead != null)
            {
                uploadStatus = $"{uploadStatus} - RecordsRead: {recordsRead}";
            }
            if (readTime != null)
            {
                uploadStatus = $"{uploadStatus} - ReadTime: {readTime}";
            }
            if (recordsAffected != null)
            {
                uploadStatus = $"{uploadStatus} - RecordsAffected: {recordsAffected}";
            }
            if (uploadTime != null)
            {
                uploadStatus = $"{uploadStatus} - UploadTime: {uploadTime}";
            }
            return uploadStatus;
        }

        /// <summary>
        /// Unlike the table overload, every call without an exception is logged at information
        /// level, and a null path is not rejected.
        /// </summary>
        public static void TraceStatus(string path, UploadFileStatus status, Exception exception)
        {
            if (exception == null)
            {
                Trace.TraceInformation(BuildTraceMsg(path, status, exception));
            }
            else
            {
                Trace.TraceError(BuildTraceMsg(path, status, exception));
            }
        }

        private static string BuildTraceMsg(string path, UploadFileStatus status, Exception exception)
        {
            // A null path interpolates as an empty string, leaving only the status and a trailing
            // space.
            var uploadStatus = $"{status} {path}";
            if (exception != null)
            {
                uploadStatus = $"{uploadStatus} - {exception.ToString()}";
            }
            return uploadStatus;
        }
    }
}

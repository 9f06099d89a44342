/*
 * Defines enums for selection types, DLL kinds, and data and file upload status.
 */
namespace RENMETIX
{
    public enum SelectionType
    {
        Tx,
        Full,
        Selection,
        OpeningBalance,
        LastRunFailedTables,
    }

    public enum CQDll
    {
        Shared,
        Domain,
    }

    /// <summary>
    /// Explicit values keep each name's integer fixed regardless of member order.
    /// </summary>
    public enum UploadDataStatus
    {
        Queueing = 0,
        Queued = 1,
        ClientReading = 2,
        ClientReadingDone = 3,
        ClientUploading = 4,
        ClientUploadingDone = 5,
        ServerImporting = 6,
        Finished = 7,
        Ended = 8,
        WaitingSignalRResult = 9,
    }

    /// <summary>
    /// Numbers differ from UploadDataStatus: 2 here is ClientUploading, there ClientReading.
    /// </summary>
    public enum UploadFileStatus
    {
        Queueing = 0,
        Queued = 1,
        ClientUploading = 2,
        ServerImporting = 3,
        Finished = 4,
        UpToDate = 5,
        NotSelected = 6,
    }
}

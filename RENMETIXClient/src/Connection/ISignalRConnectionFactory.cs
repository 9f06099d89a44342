namespace RENMETIX.Client.Connection
{
    /// <summary>
    /// Creates a connection object, may either be a new connection to a different server, or the main server.
    /// </summary>
    public interface ISignalRConnectionFactory
    {
        /// <summary>
        /// Set isMain to true only when creating the connection to the main server.
        /// </summary>
        ISignalRConnection CreateNew(string serverUrl, bool isMain = false);
    }
}

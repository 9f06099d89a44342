namespace RENMETIX
{
    using System;

    public class ServerConnection
    {
        public string Url { get; set; }

        public bool IsMain { get; set; }

        public bool IsConnected { get; set; }
    }

    public class UpdateCheck
    {
        public string Version { get; set; }

        /// <summary>
        /// The setup file's path under the server's api/ route.
        /// </summary>
        public string File { get; set; }
    }

    public class FileSourceFileInfo
    {
        public string Path { get; set; }

        public long Size { get; set; }

        public DateTime LastWriteTime { get; set; }
    }
}

namespace RENMETIX
{
    using System;
    using System.Diagnostics;

    public class CancelInvokationCommand : ICommand
    {
        /// <summary>
        /// The invocation to cancel; the default value cancels all running invocations.
        /// </summary>
        public Guid InvokeId { get; set; }
    }

    public class CheckForUpdateCommand : ICommand
    {
    }

    public class RefreshFilesCommand : ICommand
    {
        public int FileSourceId { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Semicolon-separated patterns, e.g. "*.csv; *.txt".
        /// </summary>
        public string SearchPattern { get; set; }

        public string ExcludePatterns { get; set; }

        public bool Recursive { get; set; }

        public string ExcludeFolderPatterns { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }
    }

    public class RestartCommand : ICommand
    {
    }

    public class RunTimeXtenderCommand : ICommand
    {
        public string TxVersion { get; set; }

        public string ProjectName { get; set; }

        public string PackageName { get; set; }
    }

    public class SetTraceLevelCommand : ICommand
    {
        public TraceLevel TraceLevel { get; set; }
    }

    public class StartListeningCommand : ICommand
    {
        public string ServerUrl { get; set; }
    }

    public class StopListeningCommand : ICommand
    {
        public string ServerUrl { get; set; }
    }

    public class TestDbConnectionCommand : ICommand
    {
        public string ConnectionString { get; set; }

        public string ProviderString { get; set; }
    }
}

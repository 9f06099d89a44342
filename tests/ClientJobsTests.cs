using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using RENMETIX.Client.Schema;
using SimpleInjector;
using Xunit;
using ClientTraceListener = RENMETIX.Client.Tracing.TraceListener;

namespace RENMETIX.Tests
{
    /// <summary>
    /// The jobs that need no server, run by the executors of the container the start builds.
    /// </summary>
    public sealed class ClientJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own container, and
        /// Dispose releases it.
        /// </summary>
        private readonly Container _container = ClientSetup.CreateContainer();

        private Task Execute(ICommand command) => _container.GetInstance<ICommandExecutor>().Execute(command, CancellationToken.None);

        private Task<T> Execute<T>(IQuery<T> query) => _container.GetInstance<IQueryExecutor>().Execute(query, CancellationToken.None);

        [Fact]
        public async Task TestDbConnectionCommand_passes_for_a_good_file_and_fails_for_a_missing_folder()
        {
            await Execute(new TestDbConnectionCommand { ProviderString = ClientSetup.Sqlite, ConnectionString = ClientSetup.CreateDatabase() });

            // This GUID folder is never created, so the SQLite file cannot be opened and the
            // command must throw.
            var missing = "Data Source=" + Path.Combine(TestHost.TempFolder, Guid.NewGuid().ToString(), "x.db");
            await Assert.ThrowsAnyAsync<Exception>(() => Execute(new TestDbConnectionCommand { ProviderString = ClientSetup.Sqlite, ConnectionString = missing }));
        }

        [Fact]
        public async Task SetTraceLevelCommand_sets_the_level_and_Off_removes_the_listener()
        {
            // The container must hand back the same listener instance that the command adds to and
            // removes from Trace.Listeners.
            var listener = _container.GetInstance<ClientTraceListener>();

            await Execute(new SetTraceLevelCommand { TraceLevel = TraceLevel.Warning });
            Assert.Equal(TraceLevel.Warning, await Execute(new TraceLevelQuery()));
            Assert.Contains(listener, Trace.Listeners.Cast<System.Diagnostics.TraceListener>());

            await Execute(new SetTraceLevelCommand { TraceLevel = TraceLevel.Off });
            Assert.Equal(TraceLevel.Off, await Execute(new TraceLevelQuery()));
            Assert.DoesNotContain(listener, Trace.Listeners.Cast<System.Diagnostics.TraceListener>());
        }

        [Fact]
        public async Task SqlServersQuery_lists_the_instances_in_the_registry()
        {
            // CreateSubKey opens the key if it already exists. Only the value is removed
            // afterwards, and the key stays.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
            {
                key.SetValue("InstalledInstances", new[] { "MSSQLSERVER", "SQLEXPRESS" }, RegistryValueKind.MultiString);
                try
                {
                    var servers = await Execute(new SqlServersQuery());
                    // The default instance MSSQLSERVER maps to the bare machine name, and a named
                    // instance maps to machine\instance.
                    Assert.Equal(new[] { Environment.MachineName, Environment.MachineName + @"\SQLEXPRESS" }, servers);
                }
                finally
                {
                    key.DeleteValue("InstalledInstances");
                }
            }
        }

        [Fact]
        public async Task RunTimeXtenderCommand_runs_the_program_and_fails_with_its_error()
        {
            // This sets ProgramFiles for the whole process, and later tests see it too.
            TxSetup.Install();
            await Execute(new RunTimeXtenderCommand { TxVersion = TxSetup.Version, ProjectName = "Sales", PackageName = "Nightly" });

            // Without PackageName the program exits with its usage text, which arrives as the
            // exception's message.
            var error = await Assert.ThrowsAsync<ApplicationException>(() => Execute(new RunTimeXtenderCommand { TxVersion = TxSetup.Version, ProjectName = "Sales" }));
            Assert.Contains("Usage: TimeXtender", error.Message);
        }

        [Fact]
        public async Task GetSchema_reads_the_tables_leaves_out_exclusions_and_caches_the_schema()
        {
            var db = ClientSetup.CreateDatabase(
                "CREATE TABLE Customers (Id INTEGER NOT NULL, Name TEXT)",
                "CREATE TABLE TmpLoad (Id INTEGER)");
            var service = _container.GetInstance<ISchemaService>();

            // TmpLoad is dropped by "tmp*", so exclusion matching ignores case. forceRefresh
            // bypasses any cached schema.
            var schema = await service.GetSchema(1, db, ClientSetup.Sqlite, exclusions: "tmp*", forceRefresh: true);

            var table = Assert.Single(schema.Tables);
            Assert.Equal("Customers", table.Name);
            Assert.Equal(new[] { "Id", "Name" }, table.Columns.Select(c => c.Name));
            Assert.True(File.Exists(service.GetSchemaCachePath(db, ClientSetup.Sqlite)));
            // Assert.Same requires the very same object, so the second call is served from memory
            // rather than from the cache file.
            Assert.Same(schema, await service.GetSchema(1, db, ClientSetup.Sqlite));
        }

        public void Dispose()
        {
            _container.Dispose();
        }
    }

    /// <summary>
    /// Puts the TimeXtender stand-in where TxRunner looks for it: the version's folder under
    /// %ProgramFiles%.
    /// </summary>
    internal static class TxSetup
    {
        /// <summary>
        /// This value is used both in the folder name and as TxVersion, so the two always agree.
        /// </summary>
        public const string Version = "20.10";

        public static void Install()
        {
            var programFiles = Path.Combine(TestHost.TempFolder, "ProgramFiles");
            var folder = Path.Combine(programFiles, "TimeXtender", "TimeXtender " + Version);
            Directory.CreateDirectory(folder);
            // Overwriting is allowed, so Install can run again in later tests.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TimeXtender.exe"), Path.Combine(folder, "TimeXtender.exe"), true);
            Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
        }
    }
}

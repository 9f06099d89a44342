using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using C3ClientAdminService;
using C3ServerStandIn;
using Newtonsoft.Json.Linq;
using RENMETIX.Client;
using RENMETIX.Client.Connection;
using RENMETIX.Client.Schema;
using SimpleInjector;
using Xunit;

// The tests share Trace.Listeners, environment variables and the admin service's port file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RENMETIX.Tests
{
    /// <summary>
    /// The client, built by the start's container method, against the server stand-in in this
    /// process on a free loopback port.
    /// </summary>
    internal sealed class Connected : IDisposable
    {
        /// <summary>
        /// The server starts first because its URL goes into the client settings. The constructor
        /// then blocks until the main connection is up and the server has seen it.
        /// </summary>
        public Connected(string updateVersion = null, string updateFile = null)
        {
            Server = StartServer(updateVersion, updateFile);
            Container = ClientSetup.CreateContainer(Server.Url);
            Connections = Container.GetInstance<IConnectionManager>();
            // Wait() rethrows a failure wrapped in an AggregateException.
            Connections.StartMain().Wait();
            Server.WaitFor("Connected").Wait();
        }

        public StandInServer Server { get; }

        public Container Container { get; }

        public IConnectionManager Connections { get; }

        public static StandInServer StartServer(string updateVersion = null, string updateFile = null)
        {
            // Port 0 lets the OS pick a free port. The listener is stopped so the server can bind
            // that port, though another process could take it in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The upload folder is named after the port, so two servers never share one.
            var server = new StandInServer($"http://127.0.0.1:{port}/", Path.Combine(TestHost.TempFolder, "uploads" + port), updateVersion, updateFile);
            server.Start();
            return server;
        }

        /// <summary>
        /// Sends the command or query and waits for its SignalInvokeFinished.
        /// </summary>
        public async Task<JToken> Invoke(object cq)
        {
            // The returned id is what SignalInvokeFinished carries as InvokeId.
            var id = Server.Invoke(cq.GetType().FullName, JObject.FromObject(cq));
            return (await Finished(id).ConfigureAwait(false)).Data;
        }

        public Task<ServerEvent> Finished(Guid invokeId) =>
            Server.WaitFor("SignalInvokeFinished", d => (Guid)d["InvokeId"] == invokeId, 60000);

        public void Dispose()
        {
            // The client goes first, so it disconnects while the server is still up.
            Container.Dispose();
            Server.Dispose();
        }
    }

    public class EndToEndTests
    {
        /// <summary>
        /// Status arrives as a number, so both sides are compared as int.
        /// </summary>
        private static bool Is(JToken finished, InvokeStatus status) => (int)finished["Status"] == (int)status;

        [Fact]
        public async Task RowCountQuery_from_the_server_comes_back_with_the_count_or_the_error()
        {
            using (var c = new Connected())
            {
                var db = ClientSetup.CreateDatabase("CREATE TABLE T (Id INTEGER)", "INSERT INTO T VALUES (1), (2)");
                var query = new RowCountQuery { ProviderString = ClientSetup.Sqlite, ConnectionString = db, TableName = "T" };

                var finished = await c.Invoke(query);
                Assert.True(Is(finished, InvokeStatus.Success));
                // Two rows were inserted, so the count is 2. The JSON number is read as long.
                Assert.Equal(2, (long)finished["Result"]);

                query.TableName = "Nope";
                finished = await c.Invoke(query);
                Assert.True(Is(finished, InvokeStatus.Error));
                // A missing table does not throw. It finishes with status Error and the message in
                // Result.
                Assert.StartsWith("Error getting rowcount for table Nope", (string)finished["Result"]);
            }
        }

        [Fact]
        public async Task CancelInvokationCommand_ends_one_invocation_or_all()
        {
            TxSetup.Install();
            // Child processes inherit this variable. The finally block clears it so later tests
            // start without it.
            Environment.SetEnvironmentVariable("TIMEXTENDER_STANDIN_SECONDS", "60");
            try
            {
                using (var c = new Connected())
                {
                    var invokations = c.Container.GetInstance<IInvokationManager>();
                    var tx = new RunTimeXtenderCommand { TxVersion = TxSetup.Version, ProjectName = "Sales", PackageName = "Nightly" };

                    var one = c.Server.Invoke(tx.GetType().FullName, JObject.FromObject(tx));
                    // The cancel is sent only after the run has begun, so there is something to
                    // end.
                    Assert.True(TestHost.WaitUntil(() => invokations.HasRunningInvokations));
                    await c.Invoke(new CancelInvokationCommand { InvokeId = one });
                    // A cancelled invocation still finishes, with status Error.
                    Assert.True(Is((await c.Finished(one)).Data, InvokeStatus.Error));

                    var ids = new[] { tx, tx }.Select(t => c.Server.Invoke(t.GetType().FullName, JObject.FromObject(t))).ToList();
                    // This gives both invocations time to start before the cancel without an id.
                    Thread.Sleep(1000);
                    // With no InvokeId, every running invocation is ended.
                    await c.Invoke(new CancelInvokationCommand());
                    foreach (var id in ids)
                        Assert.True(Is((await c.Finished(id)).Data, InvokeStatus.Error));
                    Assert.False(invokations.HasRunningInvokations);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TIMEXTENDER_STANDIN_SECONDS", null);
            }
        }

        [Fact]
        public async Task RefreshFilesCommand_delivers_the_matching_files()
        {
            var root = Path.Combine(TestHost.TempFolder, Guid.NewGuid().ToString());
            // skip.csv matches ExcludePatterns, c.log matches no search pattern, and
            // excluded/d.csv sits in a folder matching excl*. Only sub/c.csv needs Recursive.
            foreach (var file in new[] { "a.csv", "b.txt", "skip.csv", "c.log", "sub/c.csv", "excluded/d.csv" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
                File.WriteAllText(Path.Combine(root, file), file);
            }

            using (var c = new Connected())
            {
                var finished = await c.Invoke(new RefreshFilesCommand
                {
                    FileSourceId = 5, Path = root, SearchPattern = "*.csv; *.txt", ExcludePatterns = "skip*",
                    Recursive = true, ExcludeFolderPatterns = "excl*"
                });

                Assert.True(Is(finished, InvokeStatus.Success));
                // Paths arrive absolute, so the root and its separator are cut off. The result is
                // sorted because file order is not fixed.
                var files = (await c.Server.WaitFor("RefreshFiles")).Data["Files"].Select(f => ((string)f["Path"]).Substring(root.Length + 1));
                Assert.Equal(new[] { "a.csv", "b.txt", Path.Combine("sub", "c.csv") }, files.OrderBy(f => f));
            }
        }

        [Fact]
        public async Task After_SetTraceLevel_Verbose_trace_events_reach_the_server()
        {
            using (var c = new Connected())
            {
                try
                {
                    await c.Invoke(new SetTraceLevelCommand { TraceLevel = System.Diagnostics.TraceLevel.Verbose });
                    // Events come in batches, so the wait looks for the batch holding the trace of
                    // the command itself.
                    var events = await c.Server.WaitFor("UploadTraceEvents", d => d.Any(e => ((string)e["Message"]).Contains("SetTraceLevelCommand")));
                    Assert.Contains(events.Data, e => (string)e["EventType"] == "Information");
                }
                finally
                {
                    // Trace.Listeners is process-wide, so the level is set back to Off even if the
                    // test fails.
                    await c.Invoke(new SetTraceLevelCommand { TraceLevel = System.Diagnostics.TraceLevel.Off });
                }
            }
        }

        [Fact]
        public async Task StartListening_connects_a_second_server_and_StopListening_removes_it()
        {
            using (var c = new Connected())
            using (var second = Connected.StartServer())
            {
                Assert.True(Is(await c.Invoke(new StartListeningCommand { ServerUrl = second.Url }), InvokeStatus.Success));
                await second.WaitFor("Connected");

                var connections = (await c.Invoke(new ServerConnectionsQuery()))["Result"];
                // The main server is listed first and the added one after it.
                Assert.Equal(new[] { c.Server.Url, second.Url }, connections.Select(s => (string)s["Url"]));
                Assert.All(connections, s => Assert.True((bool)s["IsConnected"]));

                await c.Invoke(new StopListeningCommand { ServerUrl = second.Url });
                connections = (await c.Invoke(new ServerConnectionsQuery()))["Result"];
                Assert.Equal(c.Server.Url, (string)Assert.Single(connections)["Url"]);
            }
        }

        [Fact]
        public async Task CheckForUpdate_downloads_a_newer_setup_and_has_the_admin_service_run_it()
        {
            var setup = Path.Combine(TestHost.TempFolder, "offered-setup.exe");
            File.WriteAllText(setup, "offered setup");
            var downloaded = Path.Combine(TestHost.TempFolder, "C3ClientSvcSetup.exe");
            // The old download is deleted first, so the assertion reads only this run's file.
            File.Delete(downloaded);

            using (var admin = TestHost.StartAdminService())
            using (var c = new Connected("99.0.0.0", setup))
            {
                // Here the server starts the check, while the second block sends the command
                // instead.
                c.Server.CheckForUpdate();
                var finished = await c.Server.WaitFor("SignalInvokeFinished");
                Assert.True(Is(finished.Data, InvokeStatus.Success), finished.Data.ToString());
                Assert.Equal("offered setup", File.ReadAllText(downloaded));
                Assert.True(TestHost.WaitUntil(() => admin.Printed("Launching setup (" + downloaded)));
            }

            // Offering the client's own version means nothing is downloaded, and only a report
            // comes back.
            using (var c = new Connected(FileVersion.MyVersion.ToString(), setup))
            {
                await c.Invoke(new CheckForUpdateCommand());
                Assert.Contains("Already on latest version!", (string)(await c.Server.WaitFor("ReportBack")).Data["Message"]);
            }
        }

        [Fact]
        public async Task RestartCommand_reports_and_has_the_admin_service_restart_the_client()
        {
            using (var admin = TestHost.StartAdminService())
            using (var c = new Connected())
            {
                Assert.True(Is(await c.Invoke(new RestartCommand()), InvokeStatus.Success));
                Assert.Equal("Restarting Service...", (string)(await c.Server.WaitFor("ReportBack")).Data["Message"]);
                // The restart reaches the admin service as a custom command, seen by its printed
                // number.
                Assert.True(TestHost.WaitUntil(() => admin.Printed($"Custom command {(int)CustomCommand.RunRestart} received.")));
            }
        }

        [Fact]
        public async Task GetSchema_without_a_local_copy_loads_the_schema_uploaded_to_the_server()
        {
            var db = ClientSetup.CreateDatabase("CREATE TABLE Products (Id INTEGER)");
            using (var c = new Connected())
            {
                var service = c.Container.GetInstance<ISchemaService>();
                // forceRefresh reads the database and writes the local cache file that is then
                // uploaded.
                await service.GetSchema(8, db, ClientSetup.Sqlite, forceRefresh: true);
                var path = service.GetSchemaCachePath(db, ClientSetup.Sqlite);
                await c.Connections.Main.Server.UploadSchema(8, path, CancellationToken.None);
                // Without a local copy, the fresh container must fetch from the server, and it
                // writes the cache file back.
                File.Delete(path);

                // A new container holds no schema in memory.
                using (var fresh = ClientSetup.CreateContainer(c.Server.Url))
                {
                    var schema = await fresh.GetInstance<ISchemaService>().GetSchema(8, db, ClientSetup.Sqlite);
                    Assert.Equal("Products", Assert.Single(schema.Tables).Name);
                    Assert.True(File.Exists(path));
                }
            }
        }

        [Fact]
        public async Task WebApiClient_uploads_data_and_files_and_reports_events_in_batches()
        {
            using (var c = new Connected())
            {
                var server = c.Connections.Main.Server;
                // Three newline-terminated rows give a count of 3.
                var count = await server.UploadData(new UploadDataArgs("dbo", "Orders") { DbSourceId = 3, UploadRunId = 4 }, "1;a\n2;b\n3;c\n", CancellationToken.None);
                Assert.Equal(3, count);

                var file = Path.Combine(TestHost.TempFolder, Guid.NewGuid() + ".csv");
                File.WriteAllText(file, "x;y");
                var info = new FileSourceFileInfo { Path = file, Size = 3, LastWriteTime = File.GetLastWriteTime(file) };
                // With run 1 the server asks for the file. After the upload, run 2 with the same
                // info asks for nothing.
                Assert.Equal(new[] { file }, await server.InitFileUploadStatuses(6, 1, false, new[] { info }, CancellationToken.None));
                await server.UploadFile(6, 1, file, "in", CancellationToken.None);
                var uploaded = (await c.Server.WaitFor("UploadFile")).Data;
                Assert.Equal("x;y", File.ReadAllText((string)uploaded["StoredAt"]));
                Assert.Equal("test-client", (string)uploaded["ClientId"]);
                Assert.Empty(await server.InitFileUploadStatuses(6, 2, false, new[] { info }, CancellationToken.None));

                // The two reports arrive together as one batch of 2.
                server.Report(new UploadDataEvent { UploadRunId = 4, TableName = "Orders", Status = UploadDataStatus.Queued });
                server.Report(new UploadDataEvent { UploadRunId = 4, TableName = "Orders", Status = UploadDataStatus.Ended });
                var batch = await c.Server.WaitFor("UploadUploadDataEvents");
                Assert.Equal(2, batch.Data.Count());
            }
        }
    }
}

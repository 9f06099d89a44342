// Stand-in for the client's server (which commands client machines and is not rebuilt here).
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace C3ServerStandIn
{
    /// <summary>
    /// Operator console: starts the stand-in and sends the commands and queries typed on
    /// standard input to every connected client.
    /// </summary>
    internal static class Program
    {
        private const string Usage =
            "Usage: <command or query type name> <json>   e.g. RENMETIX.RowCountQuery {\"TableName\":\"t\"}\n" +
            "       CheckForUpdate";

        private static int Main(string[] args)
        {
            if (args.Length != 2 && args.Length != 4)
            {
                Console.Error.WriteLine("Usage: C3ServerStandIn.exe <url> <uploadFolder> [<updateVersion> <updateSetupFile>]");
                return 2;
            }

            using (var server = new StandInServer(args[0], args[1], args.Length > 2 ? args[2] : null, args.Length > 3 ? args[3] : null))
            {
                server.Log += line => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
                server.Start();
                Console.WriteLine("C3 server stand-in listening on " + args[0]);

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    Execute(server, line.Trim());
                }
            }
            return 0;
        }

        private static void Execute(StandInServer server, string line)
        {
            if (line.Length == 0)
            {
                return;
            }
            if (line == "CheckForUpdate")
            {
                server.CheckForUpdate();
                return;
            }

            int space = line.IndexOf(' ');
            JObject cq = null;
            try
            {
                cq = space > 0 ? JObject.Parse(line.Substring(space + 1)) : null;
            }
            catch (JsonException)
            {
            }
            if (cq == null)
            {
                Console.WriteLine(Usage);
                return;
            }

            string typeName = line.Substring(0, space);
            server.Invoke(typeName.Contains(".") ? typeName : "RENMETIX." + typeName, cq);
        }
    }
}

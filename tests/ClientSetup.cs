using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using RENMETIX.Client;
using RENMETIX.Client.Configuration;
using SimpleInjector;

namespace RENMETIX.Tests
{
    /// <summary>
    /// Builds the client with the start's container method, its settings given here.
    /// </summary>
    internal sealed class ClientSetup : IConfigurationReader
    {
        private readonly Dictionary<string, string> _settings;

        private ClientSetup(string serverUrl)
        {
            // The web API client sends the current culture, which must have a name.
            if (CultureInfo.CurrentCulture.Name.Length == 0)
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
            _settings = new Dictionary<string, string>
            {
                ["ClientId"] = "test-client",
                ["ServerUrl"] = serverUrl,
                ["IncludeStackTrace"] = "false",
                ["TempFolder"] = TestHost.TempFolder
            };
        }

        /// <summary>
        /// The default URL serves tests that use no server. Loopback port 9 is the standard discard
        /// port.
        /// </summary>
        public static Container CreateContainer(string serverUrl = "http://127.0.0.1:9/")
        {
            return Program.CreateContainer(new ClientSetup(serverUrl));
        }

        public T GetSetting<T>(string settingKey)
        {
            // A missing key gives default(T). Values convert with the invariant culture, so
            // "false" becomes false and numbers parse the same on every machine.
            return _settings.TryGetValue(settingKey, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : default;
        }

        /// <summary>
        /// A new SQLite file (Mono.Data.Sqlite) made by the given statements; returns its
        /// connection string.
        /// </summary>
        public static string CreateDatabase(params string[] statements)
        {
            // A GUID file name keeps every test's database separate. SQLite creates the file on
            // Open.
            var connectionString = "Data Source=" + Path.Combine(TestHost.TempFolder, Guid.NewGuid() + ".db");
            // GetFactory throws if no provider is registered under this invariant name.
            using (var connection = DbProviderFactories.GetFactory(Sqlite).CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                // With no statements, the file is still created, but it is empty.
                foreach (var statement in statements)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        command.ExecuteNonQuery();
                    }
                }
            }

            return connectionString;
        }

        public const string Sqlite = "Mono.Data.Sqlite";
    }
}

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace RENMETIX.Client
{
    public static class DatabaseHelper
    {
        /// <summary>
        /// Opens and closes a connection through the provider's factory; fails with the
        /// provider's error.
        /// </summary>
        public static async Task TestConnection(string connectionString, string providerString, CancellationToken cancellationToken)
        {
            var factory = DbProviderFactories.GetFactory(providerString);
            using (var connection = factory.CreateConnection())
            {
                connection.ConnectionString = connectionString;
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The SQL Server instances installed on this machine, from the registry: MSSQLSERVER as
        /// the machine name, any other as machine\instance.
        /// </summary>
        public static IEnumerable<string> GetSqlServers()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
            {
                var instances = key?.GetValue("InstalledInstances") as string[] ?? new string[0];
                return instances
                    .Select(instance => instance.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase)
                        ? Environment.MachineName
                        : Environment.MachineName + @"\" + instance)
                    .ToList();
            }
        }
    }
}

/*
 * Counts the rows of one table named by the query, using the query's provider name and connection
 * string, and returns the count as a long. A new connection comes from the provider's factory and
 * is opened, and `SELECT COUNT(*)` runs against the escaped schema and table name. The single
 * returned value is converted to long whether the provider gives a long, decimal or int. Any
 * exception is rethrown as an ApplicationException that names the table and carries a message cut
 * to 30000 characters.
 */
using RENMETIX.Client.Configuration;
using RENMETIX.Extensions;
using DatabaseSchemaReader;
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;


namespace RENMETIX.Client
{
    public class RowCountHandler : IQueryHandler<RowCountQuery, long>
    {
        private readonly AppConfiguration _appConfig;

        public RowCountHandler(AppConfiguration appConfig)
        {
            _appConfig = appConfig;
        }

        public async Task<long> Handle(RowCountQuery query, CancellationToken cancellationToken)
        {
            try
            {
                var factory = DbProviderFactories.GetFactory(query.ProviderString);

                using (DbConnection conn = factory.CreateConnection())
                {
                    conn.ConnectionString = query.ConnectionString;
                    await conn.OpenAsync(cancellationToken).ConfigureAwait(false);
                    using (DbCommand command = conn.CreateCommand())
                    {
                        var sqlConstants = new SqlConstants(query.ProviderString, query.ConnectionString);
                        // Schema owner and table name are passed through
                        // SqlConstants.EscapedTableName rather than joined into the SQL as raw
                        // text.
                        command.CommandText = @"SELECT COUNT(*) FROM " + sqlConstants.EscapedTableName(query.SchemaOwner, query.TableName);
                        // The timeout is in seconds, and 120 replaces the provider's default for
                        // this command.
                        command.CommandTimeout = 120;
                        Trace.WriteLine("Executing SQL: " + command.CommandText);

                        using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // If the reader returns no row, this counts as a failure and the
                            // method does not return zero.
                            if (!(await reader.ReadAsync(cancellationToken).ConfigureAwait(false)))
                            {
                                throw new ApplicationException("Query didn't return a value.");
                            }

                            object rowCountObj = reader.GetValue(0);

                            // Different providers return COUNT(*) as different CLR types, so each
                            // expected type is handled. For example, a decimal 1500 becomes 1500L
                            // through Convert.ToInt64, and an int widens to long directly. Any
                            // other type, including DBNull, throws.
                            switch (rowCountObj)
                            {
                                case long rowCount:
                                    return rowCount;
                                case decimal rowCountDecimal:
                                    return Convert.ToInt64(rowCountDecimal, CultureInfo.InvariantCulture);
                                case int rowCountInt:
                                    return rowCountInt;
                                default:
                                    throw new ApplicationException("Result is not int, it's " + rowCountObj.GetType().Name + "!");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This also wraps the exceptions thrown inside the try, so callers only ever see
                // ApplicationException carrying the table name.
                var trimmedMessage = ex.GetFullMessage(_appConfig.IncludeStackTrace);

                // For example, a 45000-character message with a stack trace keeps only characters
                // 0 to 29999.
                if (trimmedMessage.Length > 30000)
                    trimmedMessage = trimmedMessage.Substring(0, 30000);

                throw new ApplicationException("Error getting rowcount for table " + query.TableName + ": " + trimmedMessage);
            }
        }
    }
}

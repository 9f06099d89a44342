namespace RENMETIX
{
    using System.Collections.Generic;
    using System.Diagnostics;

    public class RowCountQuery : IQuery<long>
    {
        public string ProviderString { get; set; }

        public string ConnectionString { get; set; }

        public string SchemaOwner { get; set; }

        public string TableName { get; set; }
    }

    public class ServerConnectionsQuery : IQuery<IEnumerable<ServerConnection>>
    {
    }

    public class SqlServersQuery : IQuery<IEnumerable<string>>
    {
    }

    public class TraceLevelQuery : IQuery<TraceLevel>
    {
    }
}

namespace RENMETIX.Queries
{
    /// <summary>
    /// Asks the server whether it holds a schema for the database source.
    /// </summary>
    public class SchemaExists : IQuery<bool>
    {
        public SchemaExists(int dbSourceId)
        {
            DbSourceId = dbSourceId;
        }

        public int DbSourceId { get; set; }
    }
}

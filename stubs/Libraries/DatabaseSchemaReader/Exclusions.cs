// Stand-in for the outside library DatabaseSchemaReader (Exclusions); not the real library.
using DatabaseSchemaReader.Filters;

namespace DatabaseSchemaReader
{
    public class Exclusions
    {
        /// <summary>
        /// Tables and views whose names it excludes are left out; null excludes nothing.
        /// </summary>
        public IFilter TableFilter { get; set; }
    }
}

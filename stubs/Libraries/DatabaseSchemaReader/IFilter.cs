// Stand-in for the outside library DatabaseSchemaReader (IFilter); not the real library.
using System.Collections.Generic;

namespace DatabaseSchemaReader.Filters
{
    /// <summary>
    /// Decides which schema objects, by name, are left out of a read.
    /// </summary>
    public interface IFilter
    {
        /// <summary>
        /// The patterns the filter excludes by.
        /// </summary>
        IList<string> FilterExclusions { get; }

        bool Exclude(string name);
    }
}

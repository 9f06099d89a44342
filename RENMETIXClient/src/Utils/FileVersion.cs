using System;
using System.Reflection;

namespace RENMETIX.Client
{
    public static class FileVersion
    {
        /// <summary>
        /// The client assembly's file version.
        /// </summary>
        public static Version MyVersion =>
            new Version(typeof(FileVersion).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version);
    }
}

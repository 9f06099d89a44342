namespace RENMETIX
{
    using System;

    /// <summary>
    /// Resource scope
    /// </summary>
    public enum ResourceScope
    {
        /// <summary>
        /// Enumerate currently connected resources.
        /// </summary>
        Connected = 1,

        /// <summary>
        /// Enumerate all resources on the network.
        /// </summary>
        GlobalNetwork,

        /// <summary>
        /// Enumerate remembered (persistent) connections
        /// </summary>
        Remembered,

        /// <summary>
        /// Enumerate recently used resources
        /// </summary>
        Recent,

        /// <summary>
        /// Takes the value 5.
        /// </summary>
        Context,
    }

    /// <summary>
    /// The type of the resources enumerated.
    /// </summary>
    [Flags]
    public enum ResourceTypes
    {
        /// <summary>
        /// With a value of 0, Any cannot be tested with HasFlag, since every value contains it.
        /// </summary>
        Any = 0,
        Disk = 0x00000001,
        Print = 0x00000002,
        /// <summary>
        /// This value is 0x8, which leaves bit 0x4 unused.
        /// </summary>
        Reserved = 0x00000008,
    }
}

/*
 * The share stays connected for the object's lifetime. The constructor adds the connection through
 * mpr.dll and records the path only after that succeeds. Dispose then cancels exactly that
 * recorded path, so an object that skipped connecting has nothing to cancel.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;

namespace RENMETIX.Client
{
    /// <summary>
    /// Connects a network share with the given credentials for as long as it lives (Windows'
    /// WNetAddConnection2). With no user name there is nothing to connect: a local folder, or a
    /// share the service's account reaches.
    /// </summary>
    public sealed class NetworkConnection : IDisposable
    {
        private readonly string _networkName;

        public NetworkConnection(string path, NetworkCredential credentials)
        {
            // The null-conditional also covers null credentials, so both cases leave _networkName
            // null and make Dispose do nothing.
            if (string.IsNullOrEmpty(credentials?.UserName))
                return;

            // LocalName stays null, so no drive letter is mapped; the share is reached by its UNC
            // path.
            var resource = new NetResource
            {
                Scope = ResourceScope.GlobalNetwork,
                ResourceType = ResourceTypes.Disk,
                DisplayType = ResourceDisplaytype.Share,
                RemoteName = path
            };
            // For example, domain DOM and user svc give DOM\svc; with an empty domain just svc is
            // passed.
            var userName = string.IsNullOrEmpty(credentials.Domain) ? credentials.UserName : credentials.Domain + @"\" + credentials.UserName;
            // Flags 0 makes the connection non-persistent; the result is a Win32 error code, 0 on
            // success.
            var result = WNetAddConnection2(resource, credentials.Password, userName, 0);
            if (result != 0)
                throw new Win32Exception(result, "Error connecting to remote share " + path);

            _networkName = path;
        }

        public void Dispose()
        {
            // Force true drops the connection even while files on the share are still open.
            if (_networkName != null)
                WNetCancelConnection2(_networkName, 0, true);
        }

        [DllImport("mpr.dll")]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        [DllImport("mpr.dll")]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        /// <summary>
        /// Sequential fields in this order mirror the Win32 NETRESOURCE layout, so unused fields
        /// must stay and keep their places.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NetResource
        {
            public ResourceScope Scope;
            public ResourceTypes ResourceType;
            public ResourceDisplaytype DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }
    }
}

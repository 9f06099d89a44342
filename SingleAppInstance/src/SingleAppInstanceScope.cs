/*
 * Enforces one running instance per machine with a named mutex. Create acquires the mutex or
 * throws AppAlreadyRunningException, and disposing the returned scope releases it. Mutex ownership
 * belongs to a thread, so Dispose must run on the thread that called Create.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace SingleAppInstance
{
    public sealed class SingleAppInstanceScope : IDisposable
    {
        private readonly Mutex _mutex;

        public static SingleAppInstanceScope Create()
        {
            // The assembly that calls Create must carry a GuidAttribute, otherwise GetValue(0)
            // throws.
            var guid =
                ((GuidAttribute)Assembly.GetCallingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0))
                .Value;
            // The Global prefix shares the name across sessions, and the doubled braces produce
            // literal braces around the GUID.
            var mutexId = $@"Global\{{{guid}}}";
            // Grants Everyone full control, so processes under other accounts can open the same
            // mutex.
            var securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var mutexRule = new MutexAccessRule(securityIdentifier, MutexRights.FullControl, AccessControlType.Allow);
            var mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(mutexRule);
            var mutex = new Mutex(false, mutexId, out _, mutexSecurity);

            try
            {
                // A zero timeout tests ownership without blocking.
                if (!mutex.WaitOne(TimeSpan.Zero, true))
                {
                    mutex.Dispose();
                    throw new AppAlreadyRunningException();
                }

            }
            catch (AbandonedMutexException)
            {
                // An abandoned wait still grants ownership, so execution continues and returns a
                // scope.
                Trace.TraceWarning("A previously abandoned mutex has been detected!");
            }

            return new SingleAppInstanceScope(mutex);
        }

        private SingleAppInstanceScope(Mutex mutex)
        {
            _mutex = mutex;
        }

        public void Dispose()
        {
            _mutex.ReleaseMutex();
            _mutex.Dispose();
        }
    }
}

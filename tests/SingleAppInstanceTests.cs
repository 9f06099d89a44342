/*
 * Checks that a scope from SingleAppInstanceScope.Create blocks a second Create with
 * AppAlreadyRunningException while a holder thread keeps it open, and that once disposed, scopes
 * can be created again on this thread and on a new thread.
 */
using System;
using System.Threading;
using SingleAppInstance;
using Xunit;

// SingleAppInstanceScope.Create names its mutex after the calling assembly's GUID.
[assembly: System.Runtime.InteropServices.Guid("0c4f7d52-8a1e-4b39-b6f2-5d9e3a7c1b84")]

namespace RENMETIX.Tests
{
    public class SingleAppInstanceTests
    {
        [Fact]
        public void A_second_scope_is_refused_while_the_first_is_held()
        {
            using (var held = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                var holder = new Thread(() =>
                {
                    using (SingleAppInstanceScope.Create())
                    {
                        held.Set();
                        release.Wait();
                    }
                });
                holder.Start();
                // Waiting here makes sure the holder owns the scope before the refusal is
                // asserted.
                held.Wait();

                Assert.Throws<AppAlreadyRunningException>(() => SingleAppInstanceScope.Create());

                release.Set();
                // Joining ensures the holder has disposed its scope before the Create below.
                holder.Join();
            }

            SingleAppInstanceScope.Create().Dispose();

            // Dispose releases the scope in full, so another thread gets it next.
            Exception error = null;
            var next = new Thread(() =>
            {
                try
                {
                    SingleAppInstanceScope.Create().Dispose();
                }
                catch (Exception ex)
                {
                    // An exception thrown on this thread would not fail the test, so it is kept
                    // and asserted after Join.
                    error = ex;
                }
            });
            next.Start();
            next.Join();
            Assert.Null(error);
        }
    }
}

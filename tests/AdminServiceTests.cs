using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using C3ClientAdminService;
using Xunit;

namespace RENMETIX.Tests
{
    public class AdminServiceTests
    {
        [Fact]
        public void RunUpdate_sent_to_the_running_service_starts_the_setup_silently()
        {
            // The mark file is deleted first, so only the service's run of the setup can create
            // it.
            var mark = TestHost.WriteSetupProgram();
            using (var host = TestHost.StartAdminService())
            {
                using (var sc = new ServiceController(C3ClientAdminService.C3ClientAdminService.ServiceName))
                    sc.ExecuteCommand((int)CustomCommand.RunUpdate);

                // Trim drops the newline echo adds, so the setup must receive exactly "/S" as its
                // only argument.
                Assert.True(TestHost.WaitUntil(() => File.Exists(mark) && File.ReadAllText(mark).Trim() == "/S"));
            }
        }
    }
}

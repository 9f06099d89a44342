using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace RENMETIX.Tests
{
    /// <summary>
    /// Runs the admin service under Mono with the README's start, records what it prints, and
    /// provides the setup program that the service starts.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _output = new List<string>();

        private TestHost()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "C3ClientAdminService.exe");
            var startInfo = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            startInfo.EnvironmentVariables["TEMP"] = TempFolder;
            _process = Process.Start(startInfo);
            _process.OutputDataReceived += (sender, e) =>
            {
                lock (_output)
                    _output.Add(e.Data);
            };
            _process.BeginOutputReadLine();
        }

        public static string TempFolder
        {
            get
            {
                // %TEMP% in the services' TempFolder settings must name a folder here too.
                var temp = Environment.GetEnvironmentVariable("TEMP");
                if (string.IsNullOrEmpty(temp))
                    Environment.SetEnvironmentVariable("TEMP", temp = Path.GetTempPath());
                return temp;
            }
        }

        public static TestHost StartAdminService()
        {
            var host = new TestHost();
            if (!WaitUntil(() => host.Printed("C3ClientAdminService Started.")))
                throw new TimeoutException("The admin service did not start.");
            return host;
        }

        public bool Printed(string text)
        {
            lock (_output)
                return _output.Exists(line => line != null && line.Contains(text));
        }

        /// <summary>
        /// Writes the setup program C3ClientSvcSetup.exe into the temp folder: a script that
        /// writes its arguments to the returned mark file.
        /// </summary>
        public static string WriteSetupProgram()
        {
            var mark = Path.Combine(TempFolder, "setup.mark");
            File.Delete(mark);
            var setup = Path.Combine(TempFolder, "C3ClientSvcSetup.exe");
            File.WriteAllText(setup, "#!/bin/sh\necho \"$@\" > '" + mark + "'\n");
            Process.Start("chmod", "+x '" + setup + "'").WaitForExit();
            return mark;
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Thread.Sleep(50);
            }

            return true;
        }

        /// <summary>
        /// Ends the service's standard input, which stops it.
        /// </summary>
        public void Dispose()
        {
            _process.StandardInput.Close();
            if (!_process.WaitForExit(20000))
                _process.Kill();
            _process.Dispose();
        }
    }
}

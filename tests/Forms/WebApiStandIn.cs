using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;

namespace ToolServiceInterface.Tests.Forms
{
    /// <summary>
    /// Runs stubs/webapi/server.py on a free port with a temp copy of its data file and points
    /// the program's WebApiUrl setting and FormMain's client at it. Dispose stops it.
    /// </summary>
    internal sealed class WebApiStandIn : IDisposable
    {
        private readonly Process m_Process;

        public string DataFile { get; }
        public string AssignedFile { get; }
        public string Url { get; }

        public WebApiStandIn()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "stubs", "webapi")))
                folder = Path.GetDirectoryName(folder);
            var temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(temp);
            DataFile = Path.Combine(temp, "data.json");
            AssignedFile = Path.Combine(temp, "assigned.json");
            File.Copy(Path.Combine(folder, "stubs", "webapi", "data.json"), DataFile);
            var start = new ProcessStartInfo("python3", $"\"{Path.Combine(folder, "stubs", "webapi", "server.py")}\" 0 --data \"{DataFile}\" --assigned \"{AssignedFile}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            m_Process = Process.Start(start);
            var line = m_Process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("server.py did not start");
            Url = $"http://127.0.0.1:{line.Split(' ')[1]}/";
            Properties.Settings.Default["WebApiUrl"] = Url;
            // FormMain keeps its client in a static field made once per process: point it here.
            typeof(FormMain).GetField("m_ApiClient", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ZallenixPdClient(Url, new HttpClient()));
        }

        public void Dispose()
        {
            // A recording that the test's last handler started may still be on its way: let it
            // land here rather than fail against the stopped stand-in in the next test.
            Thread.Sleep(500);
            m_Process.Kill();
            m_Process.WaitForExit();
            Directory.Delete(Path.GetDirectoryName(DataFile), true);
        }
    }
}

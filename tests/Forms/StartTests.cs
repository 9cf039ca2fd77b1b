using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ToolServiceInterface.Tests.Forms
{
    public class StartTests
    {
        [Fact]
        public void StartLoadsTheGroupsAndClosesWithoutLicence()
        {
            using (new WebApiStandIn())
            using (var ui = new UiThread())
            {
                var form = ui.Invoke(() => new FormMain());
                ui.Invoke(() => form.Show());
                ui.WaitFor(() => form.IsDisposed || !form.Visible);

                Assert.StartsWith("No license!", Assert.Single(ui.Messages));
                Assert.Empty(ui.Invoke(() => Application.OpenForms.OfType<SplashScreen>().ToList()));
            }
        }

        [Fact]
        public void RefusedUserIsToldAndTheProgramEnds()
        {
            using (var api = new WebApiStandIn())
            {
                var data = JObject.Parse(File.ReadAllText(api.DataFile));
                data["refusedUsers"] = new JArray(Environment.UserName);
                File.WriteAllText(api.DataFile, data.ToString());

                var run = RunProgram(api.Url);

                // One message box, no main window, and not the database message.
                Assert.Equal(0, run.ExitCode);
                Assert.Equal(new[] { "Tool Service Interface" }, run.Windows);
                Assert.DoesNotContain("Cannot access the database", run.Log);
            }
        }

        [Fact]
        public void UnreachableDatabaseIsToldAndTheProgramEnds()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            var run = RunProgram(url);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(new[] { "Tool Service Interface" }, run.Windows);
            Assert.Contains("Cannot access the database: " + url, run.Log);
        }

        /// <summary>
        /// The first start holds the named mutex; here the test holds it. Mono's named mutexes
        /// are not shared between processes, so the second start runs Program.Main in this one.
        /// </summary>
        [Fact]
        public void SecondStartSaysTheProgramIsAlreadyOpen()
        {
            using (var first = new Mutex(true, "ToolServiceInterface"))
            using (var ui = new UiThread())
            {
                var main = typeof(FormMain).Assembly.GetType("ToolServiceInterface.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                ui.Invoke(() => main.Invoke(null, null));

                Assert.Equal(new[] { "The program is already open!" }, ui.Messages);
            }
        }

        /// <summary>
        /// Runs ToolServiceInterface.exe as its own process from a copy of the test output whose
        /// config points WebApiUrl at url, with a temp home for its log, and presses Return on each
        /// message box (its window is named by the caption alone) until the program ends. Windows
        /// open before the start belong to others. Returns the exit code, the names of the
        /// program's windows seen and its log, of the last run: afterRun is called with the folder
        /// after each run and starts the program again, with the same folder and home, while it
        /// returns true.
        /// </summary>
        internal static (int ExitCode, string[] Windows, string Log) RunProgram(string url, Func<string, bool> afterRun = null)
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                var config = Path.Combine(folder, "ToolServiceInterface.exe.config");
                var xml = XDocument.Load(config);
                xml.Descendants("setting").Single(s => (string)s.Attribute("name") == "WebApiUrl").Element("value").Value = url;
                xml.Save(config);

                var start = new ProcessStartInfo("mono", "ToolServiceInterface.exe") { UseShellExecute = false, WorkingDirectory = folder };
                start.EnvironmentVariables["HOME"] = folder;
                start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
                start.EnvironmentVariables.Remove("XDG_DATA_HOME");
                (int, string[], string) Run()
                {
                    var windows = new HashSet<string>();
                    var before = Xdotool("search --name \"Tool Service Interface\"");
                    using (var program = Process.Start(start))
                    {
                        var end = DateTime.Now.AddSeconds(60);
                        while (!program.WaitForExit(500))
                        {
                            if (DateTime.Now > end)
                            {
                                program.Kill();
                                throw new TimeoutException("The program did not end. Windows: " + string.Join(" | ", windows));
                            }
                            foreach (var window in Xdotool("search --name \"Tool Service Interface\"").Except(before))
                            {
                                var name = Xdotool($"getwindowname {window}").FirstOrDefault();
                                if (name == null)
                                    continue;
                                windows.Add(name);
                                if (name == "Tool Service Interface")
                                    Xdotool($"windowfocus --sync {window} key Return");
                            }
                        }
                        var log = string.Concat(Directory.GetFiles(folder, "Log_*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
                        return (program.ExitCode, windows.ToArray(), log);
                    }
                }

                var run = Run();
                while (afterRun != null && afterRun(folder))
                    run = Run();
                return run;
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static string[] Xdotool(string arguments)
        {
            using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                var output = xdotool.StandardOutput.ReadToEndAsync();
                if (!xdotool.WaitForExit(5000))
                    xdotool.Kill();
                return output.Result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}

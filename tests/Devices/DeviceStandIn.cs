using System;
using System.Diagnostics;
using System.IO;

namespace ToolServiceInterface.Tests.Devices
{
    /// <summary>
    /// Runs one device stand-in of stubs/devices on a temp image file; Address is the pty path of
    /// a serial stand-in or the TCP port of the TELDEVIA one. Dispose stops it and deletes the image.
    /// </summary>
    internal sealed class DeviceStandIn : IDisposable
    {
        private readonly Process m_Process;

        public string Image { get; }
        public string Address { get; }

        public static DeviceStandIn Serial(string kind, byte[] image, string options = "")
        {
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, image);
            return new DeviceStandIn("serialdev.py", file, $"--kind {kind} {options}");
        }

        public static DeviceStandIn Teldevia(string imageJson, string options = "")
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, imageJson);
            return new DeviceStandIn("teldevia.py", file, $"--port 0 {options}");
        }

        private DeviceStandIn(string script, string image, string arguments)
        {
            Image = image;
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "stubs", "devices")))
                folder = Path.GetDirectoryName(folder);
            var start = new ProcessStartInfo("python3", $"\"{Path.Combine(folder, "stubs", "devices", script)}\" --image \"{image}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            m_Process = Process.Start(start);
            // "ready <pty>" or "listening <port>" once it serves
            var line = m_Process.StandardOutput.ReadLine() ?? throw new InvalidOperationException(script + " did not start");
            Address = line.Split(' ')[1];
        }

        public void Dispose()
        {
            m_Process.Kill();
            m_Process.WaitForExit();
            File.Delete(Image);
        }
    }
}

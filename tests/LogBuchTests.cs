/*
 * Tests the logging library's file output. Through Microsoft.Extensions.Logging,
 * ZallenixLogProvider writes lines at or above its configured level into one Log_*.log file. Used
 * directly, LogBuch starts a new file past the size limit and keeps only MaxFiles files.
 */
using System.IO;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Xunit;
using ZALLENIX.MelnoFen;

namespace ToolServiceInterface.Tests
{
    public class LogBuchTests
    {
        [Fact]
        public void ProviderWritesLinesAtTheConfiguredLevel()
        {
            // Each test logs into its own fresh temp folder, so the file counts below see only
            // that test's files.
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var options = new ZallenixLogOptions { LogPath = folder, LogLevel = LogLevelEnum.LogInfo };
            var factory = new LoggerFactory();
            factory.AddProvider(new ZallenixLogProvider(Options.Create(options)));
            var logger = factory.CreateLogger("Test");

            logger.LogInformation("info line");
            logger.LogDebug("debug line");
            logger.LogCritical("critical line");
            logger.LogError(new System.InvalidOperationException("port closed"), "error line");

            var files = Directory.GetFiles(folder, "Log_*.log");
            Assert.Single(files);
            var text = File.ReadAllText(files[0]);
            Assert.Contains("INFO    info line", text);
            // Critical entries are expected under the ERROR label, like LogError, and an exception
            // gets its own ERROR line with its type and message.
            Assert.Contains("ERROR   critical line", text);
            Assert.Contains("ERROR   error line", text);
            Assert.Contains("ERROR   System.InvalidOperationException: port closed", text);
            Assert.DoesNotContain("debug line", text);
        }

        [Fact]
        public void NewFileAfterSizeLimitAndOnlyMaxFilesKept()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var log = new LogBuch(new ZallenixLogOptions { LogPath = folder, MaxSizeInMB = 1, MaxFiles = 2 });
            // Each entry is 600 KB, so two of them already pass the 1 MB limit, and five entries
            // must roll over more than once.
            var big = new string('x', 600 * 1024);
            for (var i = 0; i < 5; i++)
            {
                log.Log(big + i, LogLevelEnum.Error);
            }
            log.Log(null as System.Exception);

            var files = Directory.GetFiles(folder, "Log_*.log");
            Assert.Equal(2, files.Length);
            // The greatest file name is taken as the newest file, which must hold the last entry,
            // ending in x4.
            Assert.Contains("x4", File.ReadAllText(System.Linq.Enumerable.Max(files)));
        }
    }
}

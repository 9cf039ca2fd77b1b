using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ZALLENIX.MelnoFen
{
    /// <summary>
    /// The log book: writes one line per message into the files of a folder, named from the
    /// prefix and the date, and starts a new file when the current one reaches the size limit.
    /// Only the newest files are kept. Errors while writing are swallowed, so logging never
    /// breaks the caller.
    /// </summary>
    public class LogBuch
    {
        private readonly object m_Lock = new object();
        private readonly string m_LogPath;
        private readonly string m_FileNamePrefix;
        private readonly long m_MaxSize;
        private readonly int m_MaxFiles;
        private string m_FileName;

        public LogLevelEnum LogLevel { get; set; } = LogLevelEnum.LogDebug;

        /// <summary>
        /// A log book with the defaults: the company and application folder under the common
        /// documents, "Log" as prefix, 30 MB and 30 files.
        /// </summary>
        public LogBuch() : this(new ZallenixLogOptions())
        {
        }

        public LogBuch(ZallenixLogOptions options)
        {
            m_LogPath = string.IsNullOrEmpty(options.LogPath) ? DefaultLogPath() : options.LogPath;
            m_FileNamePrefix = string.IsNullOrEmpty(options.FileNamePrefix) ? "Log" : options.FileNamePrefix;
            m_MaxSize = (options.MaxSizeInMB > 0 ? options.MaxSizeInMB : 30) * 1024L * 1024L;
            m_MaxFiles = options.MaxFiles > 0 ? options.MaxFiles : 30;
            if (options.LogLevel != LogLevelEnum.LogNothing)
            {
                LogLevel = options.LogLevel;
            }
        }

        public string LogPath => m_LogPath;

        public void Log(string message, LogLevelEnum level = LogLevelEnum.LogInfo, string extra = "")
        {
            if (level == LogLevelEnum.LogNothing || level > LogLevel)
            {
                return;
            }

            var line = $"{System.DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {LevelText(level)} {message}{extra}";
            lock (m_Lock)
            {
                try
                {
                    Directory.CreateDirectory(m_LogPath);
                    if (m_FileName == null || !File.Exists(m_FileName) || new FileInfo(m_FileName).Length >= m_MaxSize)
                    {
                        m_FileName = Path.Combine(m_LogPath, $"{m_FileNamePrefix}_{System.DateTime.Now:yyyyMMdd_HHmmss_fff}.log");
                        RemoveOldFiles();
                    }
                    File.AppendAllText(m_FileName, line + Environment.NewLine);
                }
                catch (Exception)
                {
                    // A log line that cannot be written is lost.
                }
            }
        }

        public void Log(Exception ex, LogLevelEnum level = LogLevelEnum.LogError)
        {
            if (ex != null)
            {
                Log(ex.ToString(), level);
            }
        }

        private void RemoveOldFiles()
        {
            var files = new DirectoryInfo(m_LogPath).GetFiles(m_FileNamePrefix + "_*.log")
                .OrderByDescending(f => f.Name).Skip(m_MaxFiles - 1);
            foreach (var file in files)
            {
                file.Delete();
            }
        }

        private static string LevelText(LogLevelEnum level)
        {
            switch (level)
            {
                case LogLevelEnum.LogError:
                    return "ERROR  ";
                case LogLevelEnum.LogWarning:
                    return "WARNING";
                case LogLevelEnum.LogInfo:
                    return "INFO   ";
                default:
                    return "DEBUG  ";
            }
        }

        /// <summary>
        /// The common documents folder, or where it is empty (Mono) the application data folder
        /// or the temp folder, with the company and application name below.
        /// </summary>
        private static string DefaultLogPath()
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            if (string.IsNullOrEmpty(root))
            {
                root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            if (string.IsNullOrEmpty(root))
            {
                root = Path.GetTempPath();
            }
            var company = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";
            string appName;
            try
            {
                appName = Allgemein.AppName() ?? "";
            }
            catch (Exception)
            {
                appName = "";
            }
            return Path.Combine(root, company, appName);
        }
    }
}

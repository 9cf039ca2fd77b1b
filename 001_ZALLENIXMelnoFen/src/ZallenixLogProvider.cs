using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ZALLENIX.MelnoFen
{
    [ProviderAlias("MelnoFenLogger")]
    public class ZallenixLogProvider : ILoggerProvider
    {
        public readonly ZallenixLogOptions Options;

        internal readonly LogBuch m_LogBuch;

        public ZallenixLogProvider(IOptions<ZallenixLogOptions> options)
        {
            // Unset values get defaults: the prefix "Log", the company and app-name folder under
            // CommonDocuments, and 30 MB and 30 files. The shared options object itself is
            // changed.
            if (string.IsNullOrEmpty(options.Value.FileNamePrefix)) options.Value.FileNamePrefix = "Log";
            if (string.IsNullOrEmpty(options.Value.LogPath)) options.Value.LogPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments) + "\\" + Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCompanyAttribute>()?.Company + "\\" + Allgemein.AppName();
            if (options.Value.MaxSizeInMB == 0) options.Value.MaxSizeInMB = 30;
            if (options.Value.MaxFiles == 0) options.Value.MaxFiles = 30;

            Options = options.Value;
            m_LogBuch = new LogBuch(options.Value);
        }

        /// <summary>
        /// This constructor leaves Options null and uses a LogBuch from outside.
        /// </summary>
        public ZallenixLogProvider(LogBuch lb)
        {
            m_LogBuch = lb;
        }

        public ILogger CreateLogger(string categoryName)
        {
            // The category name is ignored. Every logger shares the one LogBuch of this provider.
            return new ZallenixLogWrapper(this);
        }

        public void Dispose()
        {
        }
    }
}

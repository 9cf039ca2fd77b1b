using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ZALLENIX.MelnoFen
{
    public static class ZallenixLogExtensions
    {
        /// <summary>
        /// This registers the file logger as a singleton provider and binds the configure callback
        /// to ZallenixLogOptions.
        /// </summary>
        public static ILoggingBuilder MelnoFenLogger(this ILoggingBuilder builder, System.Action<ZallenixLogOptions> configure)
        {
            builder.Services.AddSingleton<ILoggerProvider, ZallenixLogProvider>();
            builder.Services.Configure(configure);

            return builder;
        }
    }
}

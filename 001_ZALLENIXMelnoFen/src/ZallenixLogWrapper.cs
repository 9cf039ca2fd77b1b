using System;
using Microsoft.Extensions.Logging;

namespace ZALLENIX.MelnoFen
{
    public class ZallenixLogWrapper : ILogger
    {
        protected readonly ZallenixLogProvider m_LogProvider;

        public ZallenixLogWrapper(ZallenixLogProvider zallenixLogProvider)
        {
            m_LogProvider = zallenixLogProvider;
        }

        public IDisposable BeginScope<TState>(TState state) => null;

        /// <summary>
        /// The filter comes from the LogBuch level, not from the standard logging filters. An
        /// unknown level throws.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            var retval = false;
            switch (m_LogProvider.m_LogBuch.LogLevel)
            {
                case LogLevelEnum.LogNothing:
                    {
                        break;
                    }

                case LogLevelEnum.LogDebug:
                    {
                        retval = true;
                        break;
                    }

                case LogLevelEnum.LogInfo:
                    {
                        if (!(logLevel < LogLevel.Information))
                        {
                            retval = true;
                        }

                        break;
                    }

                case LogLevelEnum.LogWarning:
                    {
                        if (!(logLevel < LogLevel.Warning))
                        {
                            retval = true;
                        }

                        break;
                    }

                case LogLevelEnum.LogError:
                    {
                        if (!(logLevel < LogLevel.Error))
                        {
                            retval = true;
                        }

                        break;
                    }

                default:
                    {
                        throw new ArgumentOutOfRangeException(nameof(logLevel));
                    }
            }
            return retval;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            if (formatter == null)
            {
                throw new ArgumentNullException(nameof(formatter));
            }

            var message = formatter(state, exception);
            // An empty message is still written if an exception is given, and the exception is
            // written after the message at the same level.
            if (!string.IsNullOrEmpty(message) || exception != null)
            {
                switch (logLevel)
                {
                    case LogLevel.Trace:
                    case LogLevel.Debug:
                        m_LogProvider.m_LogBuch.Log(message, LogLevelEnum.LogDebug);
                        m_LogProvider.m_LogBuch.Log(exception, LogLevelEnum.LogDebug);
                        break;

                    // Critical has no level of its own and is written as an error.
                    case LogLevel.Error:
                    case LogLevel.Critical:
                        m_LogProvider.m_LogBuch.Log(message, LogLevelEnum.LogError);
                        m_LogProvider.m_LogBuch.Log(exception, LogLevelEnum.LogError);
                        break;

                    case LogLevel.Information:
                        m_LogProvider.m_LogBuch.Log(message, LogLevelEnum.LogInfo);
                        m_LogProvider.m_LogBuch.Log(exception, LogLevelEnum.LogInfo);
                        break;

                    case LogLevel.Warning:
                        m_LogProvider.m_LogBuch.Log(message, LogLevelEnum.LogWarning);
                        m_LogProvider.m_LogBuch.Log(exception, LogLevelEnum.LogWarning);
                        break;

                    // This branch only runs for levels outside the known ones, for example
                    // LogLevel.None. It writes a warning and then the message.
                    default:
                        m_LogProvider.m_LogBuch.Log($"Encountered unknown log level {logLevel}, writing out as Info.", LogLevelEnum.LogWarning);
                        m_LogProvider.m_LogBuch.Log(message, LogLevelEnum.LogInfo);
                        m_LogProvider.m_LogBuch.Log(exception, LogLevelEnum.LogInfo);
                        break;
                }

            }
        }
    }
}

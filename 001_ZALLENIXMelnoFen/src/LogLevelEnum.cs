namespace ZALLENIX.MelnoFen
{
    /// <summary>
    /// Log levels of the LogBuch, by rising detail. The other names are aliases used by the
    /// different callers; they share the values of the five levels.
    /// </summary>
    public enum LogLevelEnum
    {
        LogNothing = 0,
        LogError = 1,
        LogWarning = 2,
        LogInfo = 3,
        LogDebug = 4,

        Error = LogError,
        LOG_ERROR = LogError,
        lvError = LogError,
        ERROR = LogError,
        Warning = LogWarning,
        LOG_WARNING = LogWarning,
        Info = LogInfo,
        lvInfo = LogInfo,
        LOG_DETAILED = LogInfo,
        Debug = LogDebug,
        lvDebug = LogDebug,
        LOG_TRACE = LogDebug
    }
}

namespace SupportCollector
{
    /// <summary>
    /// The level written in front of each log entry.
    /// </summary>
    enum LogLevel
    {
        Info,
        Warn,
        Error
    }
}

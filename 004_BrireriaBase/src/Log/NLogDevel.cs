namespace Brireria.Base.Log
{
    /// <summary>
    /// Lowest level written to the log file.
    /// </summary>
    public enum NLogDevel
    {
        Debug,
        Info,
        Warn,
        Error
    }
}

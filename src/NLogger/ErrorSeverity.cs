namespace NLogger
{
    /// <summary>
    /// Severity of a log entry.
    /// </summary>
    public enum ErrorSeverity
    {
        Low, Critical
    }

}

namespace NLogger
{
    /// <summary>
    /// Kind of a log entry: Custom for the query log, Database for a failed database call.
    /// </summary>
    public enum ErrorType
    {
        Custom, Database
    }

}

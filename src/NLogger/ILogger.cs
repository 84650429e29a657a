using System;

namespace NLogger
{
    /// <summary>
    /// A logger that a caller hands in; it gets every entry of the ExceptionHandler that holds it.
    /// </summary>
    public interface ILogger
    {
        void Log(Exception e, ErrorType errortype, ErrorSeverity errorSeverity, string custommessage);
    }

}

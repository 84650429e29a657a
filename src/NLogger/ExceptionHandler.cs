using System;
using System.Collections.Generic;

namespace NLogger
{
    /// <summary>
    /// Hands log entries to its loggers: an entry with an exception only while logError is on,
    /// an entry without one (the query log) always.
    /// </summary>
    public class ExceptionHandler : IDisposable
    {
        private bool _logError = false;
        private List<ILogger> _loggers = new List<ILogger>();

        public bool logError
        {
            get
            {
                return _logError;
            }
            set
            {
                _logError = value;
            }
        }

        public void AddLoggerList(List<ILogger> loggers)
        {
            _loggers.AddRange(loggers);
        }

        public void LogError(Exception e, ErrorType errortype, ErrorSeverity errorSeverity, string custommessage)
        {
            if (e != null && !logError)
                return;
            foreach (ILogger logger in _loggers)
                logger.Log(e, errortype, errorSeverity, custommessage);
        }

        public void Dispose()
        {
            _loggers.Clear();
        }
    }

}

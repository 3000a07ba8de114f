/*
 * Puts log4net behind ILogger. GetLogger wraps log4net's logger for T, and each wrapper method
 * forwards its arguments unchanged to the matching ILog call.
 */
using System;
using log4net;

namespace IXSALIA.Journal.PM25.Utils.Logging
{
    /// <summary>
    /// Hands out loggers that write through log4net's logger for the given type.
    /// </summary>
    public static class LoggingFactory
    {
        public static ILogger GetLogger<T>()
        {
            // A new wrapper is made on every call, but LogManager returns the same logger for the
            // same type, so all wrappers for one type share its configuration.
            return new Log4NetLogger(LogManager.GetLogger(typeof(T)));
        }

        private class Log4NetLogger : ILogger
        {
            private readonly ILog log;

            public Log4NetLogger(ILog log)
            {
                this.log = log;
            }

            public void Debug(object message)
            {
                log.Debug(message);
            }

            public void Info(object message)
            {
                log.Info(message);
            }

            public void Error(object message)
            {
                log.Error(message);
            }

            public void Error(string message, Exception exception)
            {
                log.Error(message, exception);
            }
        }
    }
}

/*
 * Logging interface with debug, info and error levels; errors may carry an exception.
 */
using System;

namespace IXSALIA.Journal.PM25.Utils.Logging
{
    public interface ILogger
    {
        void Debug(object message);

        void Info(object message);

        void Error(object message);

        void Error(string message, Exception exception);
    }
}

/*
 * Abstracts the logger so components log at five levels, each with or without an exception.
 * Log4NetLogger implements it over log4net.
 */
using System;

namespace TELVOVIO.OpenCloudPrint.Interfaces
{
    /// <summary>
    /// A logger with the log4net-shaped calls the components make.
    /// </summary>
    public interface ILog
    {
        void Debug(object message);
        void Debug(object message, Exception exception);
        void Info(object message);
        void Info(object message, Exception exception);
        /// <summary>
        /// InfoFormat is the only formatted call. The other calls take a message object that is
        /// already built.
        /// </summary>
        void InfoFormat(string format, params object[] args);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);
    }
}

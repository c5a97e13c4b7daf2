/*
 * Adapts a log4net logger to ILog. A constructor picks the log4net logger once, and each ILog call
 * passes its arguments unchanged to the log4net call of the same name.
 */
using System;
using TELVOVIO.OpenCloudPrint.Interfaces;

namespace TELVOVIO.OpenCloudPrint.Logging.Log4Net
{
    /// <summary>
    /// ILog on a log4net logger, taken by type or by name.
    /// </summary>
    public class Log4NetLogger : ILog
    {
        /// <summary>
        /// Set once by either constructor; every method writes through it.
        /// </summary>
        private readonly log4net.ILog log;

        public Log4NetLogger(Type type)
        {
            // By type, log4net names the logger after the type's full name and takes the
            // repository of the type's assembly.
            log = log4net.LogManager.GetLogger(type);
        }

        public Log4NetLogger(string typeName)
        {
            // By name, log4net also needs a repository. GetCallingAssembly gives the assembly of
            // the code that called this constructor, so loggers made from different assemblies can
            // use different repositories.
            log = log4net.LogManager.GetLogger(System.Reflection.Assembly.GetCallingAssembly(), typeName);
        }

        public void Debug(object message) => log.Debug(message);
        public void Debug(object message, Exception exception) => log.Debug(message, exception);
        public void Info(object message) => log.Info(message);
        public void Info(object message, Exception exception) => log.Info(message, exception);
        public void InfoFormat(string format, params object[] args) => log.InfoFormat(format, args);
        public void Warn(object message) => log.Warn(message);
        public void Warn(object message, Exception exception) => log.Warn(message, exception);
        public void Error(object message) => log.Error(message);
        public void Error(object message, Exception exception) => log.Error(message, exception);
        public void Fatal(object message) => log.Fatal(message);
        public void Fatal(object message, Exception exception) => log.Fatal(message, exception);
    }
}

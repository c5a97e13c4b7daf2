using System;
using System.IO;
using TELVOVIO.OpenCloudPrint.Interfaces;
using log4net;
using log4net.Config;

namespace TELVOVIO.OpenCloudPrint.Logging.Log4Net
{
    /// <summary>
    /// Provides log4net logger instances.
    /// <see href="http://logging.apache.org/log4net/"/>
    /// </summary>
    public class Log4NetFactory : ILogFactory
    {
        /// <summary>
        /// ctor.
        /// </summary>
        public Log4NetFactory() : this(false)
        { }

        /// <summary>
        /// ctor.
        /// </summary>
        /// <param name="configureLog4Net">Whether to configure log4net with the default configuration.</param>
        public Log4NetFactory(bool configureLog4Net)
        {
            // If the user wants us to configure log4net then apply the default configuration
            if (configureLog4Net)
                XmlConfigurator.Configure();
        }

        /// <summary>
        /// ctor that specifies a log4net configuration file, which is watched for configuration changes.
        /// </summary>
        /// <param name="log4NetConfigurationFile">The log4net configuration filename.</param>
        public Log4NetFactory(string log4NetConfigurationFile)
        {
            // The callers write Windows separators; this platform's paths take its own.
            log4NetConfigurationFile = log4NetConfigurationFile.Replace('\\', Path.DirectorySeparatorChar);
            // Shutdown the existing logger repository if there is one
            LogManager.GetRepository()?.Shutdown();

            // Load the log4net configuration file and watch for file changes if the file exists.
            if (File.Exists(log4NetConfigurationFile))
                XmlConfigurator.ConfigureAndWatch(new FileInfo(log4NetConfigurationFile));
            else
                XmlConfigurator.Configure();
        }

        /// <summary>
        /// ctor that specifies a log4net configuration file, which is watched for configuration changes, and the name of the application.
        /// </summary>
        /// <param name="log4NetConfigurationFile">The log4net configuration filename.</param>
        /// <param name="logAppName">The application name to attach to log entries.</param>
        public Log4NetFactory(string log4NetConfigurationFile, string logAppName)
        {
            log4NetConfigurationFile = log4NetConfigurationFile.Replace('\\', Path.DirectorySeparatorChar);
            // Shutdown the existing logger repository if there is one
            LogManager.GetRepository()?.Shutdown();

            // Load the log4net configuration file and watch for file changes
            if (File.Exists(log4NetConfigurationFile))
                XmlConfigurator.ConfigureAndWatch(new FileInfo(log4NetConfigurationFile));
            else
                XmlConfigurator.Configure();

            // Set after configuration so the value lives in the global context that every logger
            // reads; layouts can reference it as %property{LogAppName}. A null name leaves the
            // property set to null for all entries.
            GlobalContext.Properties["LogAppName"] = logAppName;
        }


        /// <summary>
        /// Get the logger instance via type.
        /// </summary>
        /// <param name="type">The Type associated with the log entries.</param>
        /// <returns>An ILog instance.</returns>
        public Interfaces.ILog GetLogger(Type type)
        {
            // Each call returns a new wrapper rather than a cached one; the underlying log4net
            // logger for the same type is still shared by the repository.
            return new Log4NetLogger(type);
        }

        /// <summary>
        /// Get the logger instance via type name.
        /// </summary>
        /// <param name="typeName">The name of the type associated with the log entries.</param>
        /// <returns>An ILog instance.</returns>
        public Interfaces.ILog GetLogger(string typeName)
        {
            // Loggers obtained by name and by type share one log4net logger when the name equals
            // the type's full name, so they log under the same configured level and appenders.
            return new Log4NetLogger(typeName);
        }
    }
}

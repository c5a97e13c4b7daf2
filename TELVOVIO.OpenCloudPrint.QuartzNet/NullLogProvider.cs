/*
 * Gives Quartz a log provider that discards everything: each logger drops its message, and no
 * context scope is created.
 */
using System;
using Quartz.Logging;

namespace TELVOVIO.OpenCloudPrint.QuartzNet
{
    /// <summary>
    /// Null logger implementation.
    /// </summary>
    internal class NullLogProvider : ILogProvider

    {
        public Logger GetLogger(string name)
        {
            // Returning true tells Quartz the entry was handled, even though nothing is written.
            return (level, func, exception, parameters) =>
            {
                return true;
            };
        }


        /// <summary>
        /// Returns null rather than a scope, so there is nothing to dispose.
        /// </summary>
        public IDisposable OpenNestedContext(string message)
        {
            return null;
        }

        public IDisposable OpenMappedContext(string key, object value, bool destructure = false)
        {
            return null;
        }
    }
}

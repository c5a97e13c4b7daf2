using System;

namespace TELVOVIO.OpenCloudPrint.Interfaces
{
    /// <summary>
    /// Hands out loggers by type or by name.
    /// </summary>
    public interface ILogFactory
    {
        ILog GetLogger(Type type);
        ILog GetLogger(string typeName);
    }
}

using Autofac;

namespace TELVOVIO.OpenCloudPrint.IOC
{
    /// <summary>
    /// The print queues: one IPrintWrapperService per installed printer, named by the printer,
    /// and an unnamed one for the default printer. The start builds it.
    /// </summary>
    public static class PrintContainer
    {
        public static IContainer Container { get; set; }
    }

    /// <summary>
    /// The started IFleckWebSocketService.
    /// </summary>
    public static class FleckContainer
    {
        public static IContainer Container { get; set; }
    }

    /// <summary>
    /// The started ISecureWebSocketSharpServer, a single instance.
    /// </summary>
    public static class WebSocketSharpSecureServerContainer
    {
        public static IContainer Container { get; set; }
    }

    /// <summary>
    /// Shared services such as the jobs' implementations.
    /// </summary>
    public static class CommonContainer
    {
        public static IContainer Container { get; set; }
    }
}

namespace TELVOVIO.OpenCloudPrint.IOC.MediatorContainer
{
    /// <summary>
    /// The mediator and the notification handlers bound to the main window.
    /// </summary>
    public static class MediatRContainer
    {
        public static IContainer Container { get; set; }
    }
}

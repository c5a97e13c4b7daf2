/*
 * Finds each renderer class in the running assembly, registers it in an Autofac container under
 * its class name, and then looks renderers up by that name to draw one element of a page.
 * LoadGraphicsElementAsync must finish before any ExecuteRenderGraphicsElement call, because the
 * container field stays null until the build step and a lookup made earlier throws. Each lookup
 * assigns the caller's PageEntity to the resolved renderer and then hands it the Graphics and the
 * element's JSON.
 */
using System;
using System.Threading.Tasks;
using System.Reflection;
using System.Drawing;
using Newtonsoft.Json.Linq;

using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using Autofac;


namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.Elements.Bases
{
    public class GraphicsElementLocator
    {
        public  static long GlobalTransactionID = 0;
        public  static ContainerBuilder containerBuilder = new ContainerBuilder();
        private  static ILogFactory log4NetFactory = new Log4NetFactory(@"Config\log4net.config", AppDescriptor.AppName);
        private  static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Null until LoadGraphicsElementAsync builds it at the end of the scan.
        /// </summary>
        public static IContainer container;

        public static Task<Boolean> LoadGraphicsElementAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                Type[] types = asm.GetTypes();
                foreach (Type item in types)
                {
                    // Matches on the interface's simple name, so Text and Water qualify through
                    // RenderElementBase; the abstract base itself is skipped below.
                    if (item.GetInterface("IRenderGraphicsElement") != null)
                    {
                        if (item.Name.Contains("RenderElementBase") || item.Name.Contains("IRenderGraphicsElement"))
                        {
                            continue;
                        }
                        // Each resolve gives a new renderer, so the PageEntity set per call is
                        // not shared between concurrent renders.
                        containerBuilder.RegisterType(item).Named<IRenderGraphicsElement>(item.Name);
                    }
                }
                // Build runs only after every type is registered; anything thrown during the scan
                // or the build, such as a type that fails to load, reaches the continuation.
                container = containerBuilder.Build();

            }).ContinueWith(task =>
            {
                // A fault is logged and turned into false rather than rethrown, so callers must
                // check the result to know whether renderers are available.
                if (task.IsFaulted)
                {
                    logger.Error(task.Exception);
                    return false;
                }
                else
                {
                    return true;
                }
            });
        }

        public static JObject ExecuteRenderGraphicsElement(string graphicsElementName, Graphics graphics, JObject jObject, PageEntity pageEntity)
        {

            // Autofac throws when no renderer is registered under the name, so the name must match
            // a class name exactly, e.g. "Text".
            var instance = container.ResolveNamed<IRenderGraphicsElement>(graphicsElementName);
            if (instance != null)
            {
                // PageEntity is set before rendering because renderers read the page offsets and
                // the watermark opacity from it.
                instance.PageEntity = pageEntity;
                return instance.ExecuteRender(graphics, jObject);
            }
            return null;
        }

        public static void ExecuteRenderGraphicsElement(string graphicsElementName, Graphics graphics, JObject jObject, PageEntity pageEntity, float pX, float pY, float trHeight, float tdWidth)
        {
            var instance = container.ResolveNamed<IRenderGraphicsElement>(graphicsElementName);
            if (instance != null)
            {
                instance.PageEntity = pageEntity;
                instance.ExecuteRender(graphics, jObject, pX, pY, trHeight, tdWidth);
            }
        }


        /// <summary>
        /// Runs the same lookup and render on a thread-pool task; the JSON that ExecuteRender
        /// returns is dropped, and exceptions surface through the returned Task.
        /// </summary>
        public static Task ExecuteRenderGraphicsElementAsync(string graphicsElementName, Graphics graphics, JObject jObject, PageEntity pageEntity)
        {
            return Task.Factory.StartNew(() =>
            {
             
                var instance = container.ResolveNamed<IRenderGraphicsElement>(graphicsElementName);
                if (instance != null)
                {
                    instance.PageEntity = pageEntity;
                    instance.ExecuteRender(graphics, jObject);
                }
            });
        }



    }
}

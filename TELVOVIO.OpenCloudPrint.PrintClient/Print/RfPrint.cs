/*
 * Holds the shared logger for the RfPrint partial class.
 */
using TELVOVIO.OpenCloudPrint.Interfaces;
using TELVOVIO.OpenCloudPrint.Logging.Log4Net;
using TELVOVIO.OpenCloudPrint.Model;
using TELVOVIO.OpenCloudPrint.Model.BillDto;
using TELVOVIO.OpenCloudPrint.Model.BillPrint.StarPosPrint;
using TELVOVIO.OpenCloudPrint.Model.ENUM;
using TELVOVIO.OpenCloudPrint.Model.Requests;
using TELVOVIO.OpenCloudPrint.PrintClient.Common;
using TELVOVIO.OpenCloudPrint.PrintClient.Common.Commond;
using PdfiumPrinter;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    partial class RfPrint
    {
        /// <summary>
        /// The logger reads its settings from Config\log4net.config under the application's base
        /// directory.
        /// </summary>
        private static ILogFactory log4NetFactory = new Log4NetFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\log4net.config"), AppDescriptor.AppName);
        /// <summary>
        /// In a static field initializer the current method is the static constructor, so
        /// DeclaringType resolves to RfPrint.
        /// </summary>
        private static ILog logger = log4NetFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    }
}

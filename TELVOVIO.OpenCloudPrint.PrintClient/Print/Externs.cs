/*
 * Declares the Windows spooler call that makes a named printer the system default.
 */
using System;
using System.Runtime.InteropServices;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print
{
    class Externs
    {
        [DllImport("winspool.drv")]

        public static extern bool SetDefaultPrinter(String Name);
    }
}

/*
 * An exception type for print failures whose message can be built from a code and an argument in
 * the form "code:arg"; for example, "E01" and "x" give "E01:x".
 */
using System;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.exception
{
    [Serializable]
    class PrintException : ApplicationException
    {
        public PrintException()
        {
        }

        public PrintException(string message)
            : base(message)
        {
        }

        public PrintException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public PrintException(string code, string arg) : base(code + ":" + arg)
        {
            
        }

        public PrintException(string code, string arg, Exception inner) : base(code + ":" + arg, inner)
        {
        }
    }
}

// Part of the System.Printing stand-in: the IPP requests to the CUPS server, through libcups (mapped
// to libcups.so.2 by Mono's own config). cupsDoRequest with no connection uses the server libcups is
// set up for (CUPS_SERVER, client.conf, else the local one).
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace System.Printing
{
    internal static class Ipp
    {
        internal const int GetJobs = 0x000A;
        internal const int GetPrinterAttributes = 0x000B;

        private const int TagOperation = 0x01, TagJob = 0x02, TagPrinter = 0x04;
        private const int TagInteger = 0x21, TagBoolean = 0x22, TagEnum = 0x23;
        private const int TagName = 0x42, TagKeyword = 0x44, TagUri = 0x45;

        [DllImport("libcups")] private static extern IntPtr ippNewRequest(int op);
        [DllImport("libcups")] private static extern IntPtr ippAddString(IntPtr ipp, int group, int valueTag, string name, string language, string value);
        [DllImport("libcups")] private static extern IntPtr cupsDoRequest(IntPtr http, IntPtr request, string resource);
        [DllImport("libcups")] private static extern int ippGetStatusCode(IntPtr ipp);
        [DllImport("libcups")] private static extern IntPtr ippFirstAttribute(IntPtr ipp);
        [DllImport("libcups")] private static extern IntPtr ippNextAttribute(IntPtr ipp);
        [DllImport("libcups")] private static extern IntPtr ippGetName(IntPtr attr);
        [DllImport("libcups")] private static extern int ippGetGroupTag(IntPtr attr);
        [DllImport("libcups")] private static extern int ippGetValueTag(IntPtr attr);
        [DllImport("libcups")] private static extern int ippGetCount(IntPtr attr);
        [DllImport("libcups")] private static extern int ippGetInteger(IntPtr attr, int element);
        [DllImport("libcups")] private static extern int ippGetBoolean(IntPtr attr, int element);
        [DllImport("libcups")] private static extern IntPtr ippGetString(IntPtr attr, int element, IntPtr language);
        [DllImport("libcups")] private static extern void ippDelete(IntPtr ipp);
        [DllImport("libcups")] private static extern IntPtr cupsLastErrorString();

        /// <summary>
        /// Sends the operation for the named queue and returns the printer or job groups of the
        /// answer, each as attribute name to value (several values joined by ",").
        /// </summary>
        internal static List<Dictionary<string, string>> Request(int operation, string printer)
        {
            IntPtr request = ippNewRequest(operation);
            ippAddString(request, TagOperation, TagUri, "printer-uri", null, "ipp://localhost/printers/" + Uri.EscapeDataString(printer ?? ""));
            ippAddString(request, TagOperation, TagName, "requesting-user-name", null, Environment.UserName);
            ippAddString(request, TagOperation, TagKeyword, "requested-attributes", null, "all");
            IntPtr response = cupsDoRequest(IntPtr.Zero, request, "/");
            if (response == IntPtr.Zero)
                throw new InvalidOperationException("CUPS: " + Marshal.PtrToStringAnsi(cupsLastErrorString()));
            try
            {
                var groups = new List<Dictionary<string, string>>();
                // Status codes above 0x00FF are errors, e.g. client-error-not-found for an unknown queue.
                if (ippGetStatusCode(response) > 0x00FF)
                    return groups;
                Dictionary<string, string> group = null;
                int groupTag = 0;
                for (IntPtr attr = ippFirstAttribute(response); attr != IntPtr.Zero; attr = ippNextAttribute(response))
                {
                    string name = Marshal.PtrToStringAnsi(ippGetName(attr));
                    int tag = ippGetGroupTag(attr);
                    // A nameless attribute separates two groups of the same kind.
                    if (name == null || tag != groupTag)
                    {
                        group = null;
                        groupTag = tag;
                    }
                    if (name == null || (tag != TagJob && tag != TagPrinter))
                        continue;
                    if (group == null)
                    {
                        group = new Dictionary<string, string>();
                        groups.Add(group);
                    }
                    group[name] = Value(attr);
                }
                return groups;
            }
            finally
            {
                ippDelete(response);
            }
        }

        private static string Value(IntPtr attr)
        {
            int tag = ippGetValueTag(attr);
            var values = new string[ippGetCount(attr)];
            for (int i = 0; i < values.Length; i++)
            {
                if (tag == TagInteger || tag == TagEnum)
                    values[i] = ippGetInteger(attr, i).ToString();
                else if (tag == TagBoolean)
                    values[i] = (ippGetBoolean(attr, i) != 0).ToString();
                else
                    values[i] = Marshal.PtrToStringAnsi(ippGetString(attr, i, IntPtr.Zero));
            }
            return string.Join(",", values);
        }

        internal static string Str(Dictionary<string, string> group, string name)
        {
            return group.TryGetValue(name, out string value) ? value : null;
        }

        internal static int Int(Dictionary<string, string> group, string name)
        {
            return int.TryParse(Str(group, name), out int value) ? value : 0;
        }
    }
}

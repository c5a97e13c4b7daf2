/*
 * Maps lowercase element-type keys to capitalized drawer names; both "html" and "stable" resolve
 * to "Stable".
 */
using System.Collections.Generic;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Common
{
    internal class PrintItemDictMap
    {
        /// <summary>
        /// Uses the default ordinal, case-sensitive comparer, so looking up "Text" misses while
        /// "text" finds "Text". The field is public and not readonly, so any caller can replace or
        /// extend it.
        /// </summary>
        public static Dictionary<string, string> ElementDrawerDict = new Dictionary<string, string>()
        {
            {"backgroundtext", "BackgroundText" },
            {"backgroundwhite", "BackgroundWhite" },
            {"water", "Water" },
            {"line", "Line" },
            {"rect", "Rect" },
            { "image", "Image" },
            { "ellipse", "Ellipse" },
            { "html", "Stable" },
            { "stable", "Stable" },
            { "jtable", "Jtable" },
            { "jtext", "Jtext" },
            { "text", "Text" },
            { "paging", "Paging" },
            { "qrcode", "Qrcode" },
            { "barcode", "Barcode" },
            { "logo", "Logo" },
            { "arrow", "Arrow" }
        };

    }
}

using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// Icon pictures that image elements name by key instead of giving base64 content. The
    /// pictures themselves are not part of this source: a known key stands for a blank (transparent)
    /// placeholder, and the lists of flag and print icons are empty.
    /// </summary>
    public class SfIcons
    {
        private static readonly string Blank = CreateBlank();

        public static Dictionary<string, string> CodAmountDict = new Dictionary<string, string>()
        {
            { "CodAmount", Blank }
        };

        public static Dictionary<string, string> AbFlagDict = new Dictionary<string, string>();

        public static Dictionary<string, string> PrintIconDict = new Dictionary<string, string>();

        public static Dictionary<string, string> XbFlagDict = new Dictionary<string, string>();

        private static string CreateBlank()
        {
            using (var bitmap = new Bitmap(1, 1))
            {
                return ImageChangeUtile.ImgToBase64String(bitmap, ImageFormat.Png);
            }
        }
    }
}

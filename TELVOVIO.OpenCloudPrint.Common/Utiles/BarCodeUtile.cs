using System;
using System.Collections.Generic;
using System.Drawing;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// Barcode and QR code pictures, drawn with ZXing.Net.
    /// </summary>
    public class BarCodeUtile
    {
        /// <summary>
        /// A QR code of the text (UTF-8, no quiet zone) in which every module is size pixels wide.
        /// </summary>
        public static Bitmap Create_ImgCode(string content, int size)
        {
            var hints = new Dictionary<EncodeHintType, object>
            {
                { EncodeHintType.CHARACTER_SET, "UTF-8" },
                { EncodeHintType.MARGIN, 0 }
            };
            // Width and height 0 give the smallest matrix, one pixel a module.
            BitMatrix matrix = new QRCodeWriter().encode(content, BarcodeFormat.QR_CODE, 0, 0, hints);
            var bitmap = new Bitmap(matrix.Width * size, matrix.Height * size);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                for (int y = 0; y < matrix.Height; y++)
                    for (int x = 0; x < matrix.Width; x++)
                        if (matrix[x, y])
                            g.FillRectangle(Brushes.Black, x * size, y * size, size, size);
            }
            return bitmap;
        }

        /// <summary>
        /// A width by height barcode of the content. format names the symbology ("CODE128",
        /// "CODE_39", "EAN13", ...). barWidth is the narrowest bar in pixels: the picture is made
        /// wider when the bars need it. With isText "true" the content is written under the bars.
        /// aspectRatio and labelLocation are taken as given; the text always stands below the
        /// bars.
        /// </summary>
        public static Bitmap GetBarcodeForLib(string content, RotateFlipType rotate, int width, int height, string format, string barWidth, string aspectRatio, string isText, string labelLocation)
        {
            BarcodeFormat barcodeFormat = ParseFormat(format);
            bool pure = !"true".Equals(isText, StringComparison.OrdinalIgnoreCase);
            var writer = new BarcodeWriter
            {
                Format = barcodeFormat,
                Options = new EncodingOptions { Width = 0, Height = Math.Max(height, 1), Margin = 0, PureBarcode = pure }
            };
            // The smallest code, one pixel a module, tells how many modules the content needs.
            int modules = writer.Encode(content).Width;
            int module = 1;
            if (int.TryParse(barWidth, out int bw) && bw > 0)
                module = bw;
            writer.Options.Width = Math.Max(width, modules * module);
            Bitmap bitmap;
            // Under Mono, libgdiplus crashes (double free) when it turns the bitmap that ZXing
            // returns; a copy of it turns fine.
            using (Bitmap written = writer.Write(content))
            {
                bitmap = new Bitmap(written);
            }
            bitmap.RotateFlip(rotate);
            return bitmap;
        }

        private static BarcodeFormat ParseFormat(string format)
        {
            string name = (format ?? "CODE128").Replace("_", "").Replace("-", "").ToUpperInvariant();
            foreach (BarcodeFormat f in Enum.GetValues(typeof(BarcodeFormat)))
            {
                if (f.ToString().Replace("_", "") == name)
                    return f;
            }
            throw new ArgumentException("Unknown barcode format: " + format);
        }
    }
}

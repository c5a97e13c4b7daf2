/*
 * Draws the print task's pages into bitmaps instead of sending them to a printer, then stacks them
 * into one image and returns it as base64 text. The constructor copies the summary's request id,
 * page size, filter, printer and documents into the inherited fields. GetRenderImageBase64Data
 * then calls the inherited print-page handler with a hand-built PrintPageEventArgs, once per page,
 * until the handler reports no more pages. Each page is drawn under a scale transform, so the
 * drawing code works in print units while the bitmap has ratio times as many pixels.
 */
using TELVOVIO.OpenCloudPrint.Common.Utiles;
using TELVOVIO.OpenCloudPrint.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;

namespace TELVOVIO.OpenCloudPrint.PrintClient.Print.impl
{
    /// <summary>
    /// Draws the documents of a V3 print task into one picture instead of printing them: the
    /// pages that printing would give (RenderMultiPrintServiceImp's), one under the other,
    /// ratio times the print units in pixels.
    /// </summary>
    class RenderImageServiceImp : RenderMultiPrintServiceImp
    {
        /// <summary>
        /// Pixels per print unit; the constructor turns zero or a negative value into 1.
        /// </summary>
        private readonly int ratio;

        /// <summary>
        /// The picture's format: "png", "jpeg", "bmp" or "gif".
        /// </summary>
        public string ImageType { get; }

        public RenderImageServiceImp(int ratio, string imageType, DocumentSummaryEntiy dse)
        {
            this.ratio = ratio < 1 ? 1 : ratio;
            ImageType = imageType;
            requestId = dse.requestId ?? "";
            documentWidth = dse.pageWidth;
            documentHeight = dse.pageHeight;
            pageFilter = string.IsNullOrEmpty(dse.pageFilter) ? "0" : dse.pageFilter;
            printer = dse.printer ?? "";
            // The documents are set here rather than through StartRender, so no print job is run.
            documents = dse.printDocuments;
        }

        /// <summary>
        /// The base64 text of the picture of all pages.
        /// </summary>
        public string GetRenderImageBase64Data()
        {
            pageSize = documents.Count;
            pageIndex = 0;
            // Printer options are applied only when a printer is named; unlike StartRender, no
            // default printer is looked up.
            if (!string.IsNullOrEmpty(printer))
            {
                UsePrintOptions(0, 0);
            }
            // Example: a 400 by 300 page at ratio 2 gives an 800 by 600 bitmap; Ceiling rounds a
            // fractional page size up.
            int width = (int)Math.Ceiling(documentWidth * ratio);
            int height = (int)Math.Ceiling(documentHeight * ratio);
            var pageImages = new List<Bitmap>();
            PrintPageEventArgs page;
            // Each pass draws one page; the handler sets HasMorePages when another page follows,
            // such as a page a table runs onto.
            do
            {
                var bitmap = new Bitmap(width, height);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.Clear(Color.White);
                    // The handler draws in print units, and this scale turns them into pixels.
                    g.ScaleTransform(ratio, ratio);
                    var bounds = new Rectangle(0, 0, (int)documentWidth, (int)documentHeight);
                    page = new PrintPageEventArgs(g, bounds, bounds, null);
                    docToPrint_PrintPage(this, page);
                }
                // The page bitmaps stay alive until they are copied into the combined image, where
                // each is disposed.
                pageImages.Add(bitmap);
            } while (page.HasMorePages);

            // The pages stand one under the other, 5 units apart.
            int gap = 5 * ratio;
            // Example: 3 pages 600 pixels high at ratio 2 give a gap of 10 and a height of 3 × 610
            // − 10 = 1820; no gap follows the last page.
            using (var image = new Bitmap(width, pageImages.Count * (height + gap) - gap))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                    for (int i = 0; i < pageImages.Count; i++)
                    {
                        // Page i starts at i × (height + gap), so 0, 610 and 1220 in that example.
                        g.DrawImage(pageImages[i], 0, i * (height + gap), width, height);
                        pageImages[i].Dispose();
                    }
                }
                return ImageChangeUtile.ImgToBase64String(image, Format(ImageType));
            }
        }

        /// <summary>
        /// "jpg" is also accepted; a null or unknown type gives PNG.
        /// </summary>
        private static ImageFormat Format(string imageType)
        {
            switch ((imageType ?? "").ToLower())
            {
                case "jpg":
                case "jpeg":
                    return ImageFormat.Jpeg;
                case "bmp":
                    return ImageFormat.Bmp;
                case "gif":
                    return ImageFormat.Gif;
                default:
                    return ImageFormat.Png;
            }
        }
    }
}

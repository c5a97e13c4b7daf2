using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;

namespace TELVOVIO.OpenCloudPrint.Common.Utiles
{
    /// <summary>
    /// Images to and from base64 text, image content of the templates, and resizing.
    /// </summary>
    public class ImageChangeUtile
    {
        /// <summary>
        /// The base64 text of the image saved as JPEG.
        /// </summary>
        public static string ImgToBase64String(Image image)
        {
            return ImgToBase64String(image, ImageFormat.Jpeg);
        }

        public static string ImgToBase64String(Image image, ImageFormat format)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, format);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// The image that the base64 text holds; a "data:image/...;base64," prefix is allowed.
        /// </summary>
        public static Bitmap Base64StringToImage(string base64)
        {
            int comma = base64.StartsWith("data:") ? base64.IndexOf(',') : -1;
            byte[] bytes = Convert.FromBase64String(base64.Substring(comma + 1).Trim());
            // Bitmap keeps reading its stream, so it is copied off a stream it does not hold.
            using (var ms = new MemoryStream(bytes))
            using (var image = new Bitmap(ms))
            {
                return new Bitmap(image);
            }
        }

        /// <summary>
        /// The encoder of the MIME type, e.g. "image/jpeg"; null when there is none.
        /// </summary>
        public static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            return ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.MimeType == mimeType);
        }

        /// <summary>
        /// The image of an element's content: base64 (with or without a data: prefix) or an
        /// http(s) address; in shades of grey when gray is true.
        /// </summary>
        public static Image GetImage(string content, bool gray)
        {
            Bitmap image;
            if (content.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || content.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                using (var client = new WebClient())
                using (var ms = new MemoryStream(client.DownloadData(content)))
                using (var downloaded = new Bitmap(ms))
                {
                    image = new Bitmap(downloaded);
                }
            }
            else
            {
                image = Base64StringToImage(content);
            }
            return gray ? ToGray(image) : image;
        }

        private static Bitmap ToGray(Bitmap image)
        {
            var result = new Bitmap(image.Width, image.Height);
            // Luminance weights; alpha is kept.
            var matrix = new ColorMatrix(new[]
            {
                new[] { .299f, .299f, .299f, 0, 0 },
                new[] { .587f, .587f, .587f, 0, 0 },
                new[] { .114f, .114f, .114f, 0, 0 },
                new[] { 0f, 0, 0, 1, 0 },
                new[] { 0f, 0, 0, 0, 1 }
            });
            using (var attributes = new ImageAttributes())
            using (var g = Graphics.FromImage(result))
            {
                attributes.SetColorMatrix(matrix);
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
            image.Dispose();
            return result;
        }

        /// <summary>
        /// A width by height picture with the image scaled into it whole, keeping its proportions,
        /// and centred; the rest stays transparent.
        /// </summary>
        public static Image GetThumbnail2(Image image, int height, int width)
        {
            var result = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
            float scale = Math.Min((float)result.Width / image.Width, (float)result.Height / image.Height);
            float w = image.Width * scale;
            float h = image.Height * scale;
            using (var g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, (result.Width - w) / 2, (result.Height - h) / 2, w, h);
            }
            return result;
        }
    }
}

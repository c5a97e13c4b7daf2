using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TELVOVIO.OpenCloudPrint.PrintClient.UI
{
    /// <summary>
    /// Shows a preview image, given as the path of an image file (the reply's imgpath) or as
    /// base64 image data (its imgdata).
    /// </summary>
    public class PictureViewerWin : Form
    {
        private PictureBox pictureBox;

        public PictureViewerWin(string image)
        {
            byte[] data = File.Exists(image) ? File.ReadAllBytes(image) : Convert.FromBase64String(image);
            pictureBox = new PictureBox
            {
                Dock = DockStyle.Fill,
                SizeMode = PictureBoxSizeMode.Zoom,
                Image = Image.FromStream(new MemoryStream(data)),
            };
            Controls.Add(pictureBox);
            ClientSize = new Size(800, 600);
            StartPosition = FormStartPosition.CenterParent;
            Text = "预览";
        }
    }
}

/*
 * Builds a fixed-size dialog in code, whose OK and Cancel buttons close it with those dialog
 * results.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TELVOVIO.OpenCloudPrint.PrintClient.UI
{
    /// <summary>
    /// The dialog shown when a print fails: a title, the error text in a fixed-size label (the
    /// caller shrinks its font until the text fits), and OK / Cancel.
    /// </summary>
    public class ErrorForm : Form
    {
        /// <summary>
        /// Public so the caller can set both texts.
        /// </summary>
        public Label lbTitle;
        public Label lbErrorMsg;
        private Button btnOK;
        private Button btnCancel;

        public ErrorForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lbTitle = new Label();
            this.lbErrorMsg = new Label();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // lbTitle
            this.lbTitle.Font = new Font(SystemFonts.DefaultFont.FontFamily, 14F, FontStyle.Bold);
            this.lbTitle.ForeColor = Color.Firebrick;
            this.lbTitle.Location = new Point(12, 12);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new Size(376, 30);
            this.lbTitle.TextAlign = ContentAlignment.MiddleCenter;
            // lbErrorMsg
            this.lbErrorMsg.Font = new Font(SystemFonts.DefaultFont.FontFamily, 11F);
            this.lbErrorMsg.Location = new Point(12, 50);
            this.lbErrorMsg.Name = "lbErrorMsg";
            this.lbErrorMsg.Size = new Size(376, 100);
            // btnOK
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(212, 162);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(85, 28);
            this.btnOK.Text = "确定";
            // btnCancel
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(303, 162);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(85, 28);
            this.btnCancel.Text = "取消";
            // ErrorForm
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(400, 202);
            this.Controls.Add(this.lbTitle);
            this.Controls.Add(this.lbErrorMsg);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "打印失败";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}

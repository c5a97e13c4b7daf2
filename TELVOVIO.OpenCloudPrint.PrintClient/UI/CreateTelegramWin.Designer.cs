namespace TELVOVIO.OpenCloudPrint.PrintClient.UI
{
    partial class CreateTelegramWin
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateTelegramWin));
            this.label3 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.cbbPriners = new System.Windows.Forms.ComboBox();
            this.txtStandardTemplateURL = new System.Windows.Forms.TextBox();
            this.txtPrintData = new System.Windows.Forms.TextBox();
            this.txtCustomTemplateURL = new System.Windows.Forms.TextBox();
            this.txtCustmonData = new System.Windows.Forms.TextBox();
            this.btnCreateTelegram = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.btnDemo = new System.Windows.Forms.Button();
            this.label14 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // cbbPriners
            // 
            this.cbbPriners.FormattingEnabled = true;
            resources.ApplyResources(this.cbbPriners, "cbbPriners");
            this.cbbPriners.Name = "cbbPriners";
            // 
            // txtStandardTemplateURL
            // 
            resources.ApplyResources(this.txtStandardTemplateURL, "txtStandardTemplateURL");
            this.txtStandardTemplateURL.Name = "txtStandardTemplateURL";
            // 
            // txtPrintData
            // 
            resources.ApplyResources(this.txtPrintData, "txtPrintData");
            this.txtPrintData.Name = "txtPrintData";
            // 
            // txtCustomTemplateURL
            // 
            resources.ApplyResources(this.txtCustomTemplateURL, "txtCustomTemplateURL");
            this.txtCustomTemplateURL.Name = "txtCustomTemplateURL";
            // 
            // txtCustmonData
            // 
            resources.ApplyResources(this.txtCustmonData, "txtCustmonData");
            this.txtCustmonData.Name = "txtCustmonData";
            // 
            // btnCreateTelegram
            // 
            resources.ApplyResources(this.btnCreateTelegram, "btnCreateTelegram");
            this.btnCreateTelegram.Name = "btnCreateTelegram";
            this.btnCreateTelegram.UseVisualStyleBackColor = true;
            this.btnCreateTelegram.Click += new System.EventHandler(this.btnCreateTelegram_Click);
            // 
            // label10
            // 
            this.label10.ForeColor = System.Drawing.Color.Red;
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // btnDemo
            // 
            resources.ApplyResources(this.btnDemo, "btnDemo");
            this.btnDemo.Name = "btnDemo";
            this.btnDemo.UseVisualStyleBackColor = true;
            this.btnDemo.Click += new System.EventHandler(this.btnDemo_Click);
            // 
            // label14
            // 
            this.label14.ForeColor = System.Drawing.Color.Red;
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // CreateTelegramWin
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnDemo);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.btnCreateTelegram);
            this.Controls.Add(this.txtCustmonData);
            this.Controls.Add(this.txtCustomTemplateURL);
            this.Controls.Add(this.txtPrintData);
            this.Controls.Add(this.txtStandardTemplateURL);
            this.Controls.Add(this.cbbPriners);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.Name = "CreateTelegramWin";
            this.Load += new System.EventHandler(this.CreateTelegramWin_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cbbPriners;
        private System.Windows.Forms.TextBox txtStandardTemplateURL;
        private System.Windows.Forms.TextBox txtPrintData;
        private System.Windows.Forms.TextBox txtCustomTemplateURL;
        private System.Windows.Forms.TextBox txtCustmonData;
        private System.Windows.Forms.Button btnCreateTelegram;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Button btnDemo;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Button btnClose;
    }
}

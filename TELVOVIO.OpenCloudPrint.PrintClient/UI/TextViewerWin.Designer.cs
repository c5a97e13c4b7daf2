namespace TELVOVIO.OpenCloudPrint.PrintClient.UI
{
    partial class TextViewerWin
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TextViewerWin));
            this.btnPrint = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtText = new System.Windows.Forms.RichTextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txtMsg = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbbPriners = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.rbtnPrint = new System.Windows.Forms.RadioButton();
            this.rbtnPreview = new System.Windows.Forms.RadioButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.nudTimes = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.ccbDemo = new System.Windows.Forms.ComboBox();
            this.btnCreateTelegram = new System.Windows.Forms.Button();
            this.btnServiceStatus = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudTimes)).BeginInit();
            this.SuspendLayout();
            // 
            // btnPrint
            // 
            resources.ApplyResources(this.btnPrint, "btnPrint");
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.UseVisualStyleBackColor = true;
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.groupBox1.Controls.Add(this.txtText);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // txtText
            // 
            resources.ApplyResources(this.txtText, "txtText");
            this.txtText.Name = "txtText";
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.groupBox2.Controls.Add(this.txtMsg);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // txtMsg
            // 
            resources.ApplyResources(this.txtMsg, "txtMsg");
            this.txtMsg.Name = "txtMsg";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // cbbPriners
            // 
            this.cbbPriners.FormattingEnabled = true;
            resources.ApplyResources(this.cbbPriners, "cbbPriners");
            this.cbbPriners.Name = "cbbPriners";
            this.cbbPriners.TextChanged += new System.EventHandler(this.cbbPriners_TextChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.rbtnPrint);
            this.groupBox3.Controls.Add(this.rbtnPreview);
            this.groupBox3.Controls.Add(this.cbbPriners);
            this.groupBox3.Controls.Add(this.label2);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // rbtnPrint
            // 
            resources.ApplyResources(this.rbtnPrint, "rbtnPrint");
            this.rbtnPrint.Name = "rbtnPrint";
            this.rbtnPrint.UseVisualStyleBackColor = true;
            this.rbtnPrint.CheckedChanged += new System.EventHandler(this.rbtnPrint_CheckedChanged);
            // 
            // rbtnPreview
            // 
            resources.ApplyResources(this.rbtnPreview, "rbtnPreview");
            this.rbtnPreview.Checked = true;
            this.rbtnPreview.Name = "rbtnPreview";
            this.rbtnPreview.TabStop = true;
            this.rbtnPreview.UseVisualStyleBackColor = true;
            this.rbtnPreview.CheckedChanged += new System.EventHandler(this.rbtnPreview_CheckedChanged);
            // 
            // groupBox4
            // 
            this.groupBox4.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.groupBox4.Controls.Add(this.nudTimes);
            this.groupBox4.Controls.Add(this.label3);
            this.groupBox4.Controls.Add(this.ccbDemo);
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // nudTimes
            // 
            resources.ApplyResources(this.nudTimes, "nudTimes");
            this.nudTimes.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudTimes.Name = "nudTimes";
            this.nudTimes.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // ccbDemo
            // 
            this.ccbDemo.FormattingEnabled = true;
            this.ccbDemo.Items.AddRange(new object[] {
            resources.GetString("ccbDemo.Items"),
            resources.GetString("ccbDemo.Items1"),
            resources.GetString("ccbDemo.Items2"),
            resources.GetString("ccbDemo.Items3"),
            resources.GetString("ccbDemo.Items4"),
            resources.GetString("ccbDemo.Items5"),
            resources.GetString("ccbDemo.Items6")});
            resources.ApplyResources(this.ccbDemo, "ccbDemo");
            this.ccbDemo.Name = "ccbDemo";
            this.ccbDemo.SelectedIndexChanged += new System.EventHandler(this.ccbDemo_SelectedIndexChanged);
            // 
            // btnCreateTelegram
            // 
            resources.ApplyResources(this.btnCreateTelegram, "btnCreateTelegram");
            this.btnCreateTelegram.Name = "btnCreateTelegram";
            this.btnCreateTelegram.UseVisualStyleBackColor = true;
            this.btnCreateTelegram.Click += new System.EventHandler(this.btnCreateTelegram_Click);
            // 
            // btnServiceStatus
            // 
            resources.ApplyResources(this.btnServiceStatus, "btnServiceStatus");
            this.btnServiceStatus.Name = "btnServiceStatus";
            this.btnServiceStatus.UseVisualStyleBackColor = true;
            this.btnServiceStatus.Click += new System.EventHandler(this.btnServiceStatus_Click);
            // 
            // TextViewerWin
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnServiceStatus);
            this.Controls.Add(this.btnCreateTelegram);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.groupBox3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.Name = "TextViewerWin";
            this.Load += new System.EventHandler(this.TextViewerWin_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudTimes)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnPrint;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        public System.Windows.Forms.TextBox txtMsg;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbbPriners;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton rbtnPrint;
        private System.Windows.Forms.RadioButton rbtnPreview;
        private System.Windows.Forms.Button btnCreateTelegram;
        public System.Windows.Forms.RichTextBox txtText;
        private System.Windows.Forms.ComboBox ccbDemo;
        private System.Windows.Forms.Button btnServiceStatus;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown nudTimes;
    }
}

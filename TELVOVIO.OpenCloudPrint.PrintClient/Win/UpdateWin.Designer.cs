namespace TELVOVIO.OpenCloudPrint.PrintClient.Win
{
    partial class UpdateWin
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateWin));
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.buttonUpdateCnacel = new System.Windows.Forms.Button();
            this.progressBarUpdate = new System.Windows.Forms.ProgressBar();
            this.labelComplate = new System.Windows.Forms.Label();
            this.textBoxInfo = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // buttonUpdate
            // 
            resources.ApplyResources(this.buttonUpdate, "buttonUpdate");
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // buttonUpdateCnacel
            // 
            resources.ApplyResources(this.buttonUpdateCnacel, "buttonUpdateCnacel");
            this.buttonUpdateCnacel.Name = "buttonUpdateCnacel";
            this.buttonUpdateCnacel.UseVisualStyleBackColor = true;
            this.buttonUpdateCnacel.Click += new System.EventHandler(this.buttonUpdateCnacel_Click);
            // 
            // progressBarUpdate
            // 
            resources.ApplyResources(this.progressBarUpdate, "progressBarUpdate");
            this.progressBarUpdate.Name = "progressBarUpdate";
            // 
            // labelComplate
            // 
            resources.ApplyResources(this.labelComplate, "labelComplate");
            this.labelComplate.Name = "labelComplate";
            // 
            // textBoxInfo
            // 
            resources.ApplyResources(this.textBoxInfo, "textBoxInfo");
            this.textBoxInfo.Name = "textBoxInfo";
            this.textBoxInfo.ReadOnly = true;
            // 
            // UpdateWin
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBoxInfo);
            this.Controls.Add(this.labelComplate);
            this.Controls.Add(this.progressBarUpdate);
            this.Controls.Add(this.buttonUpdateCnacel);
            this.Controls.Add(this.buttonUpdate);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateWin";
            this.Load += new System.EventHandler(this.Update_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button buttonUpdate;
        private System.Windows.Forms.Button buttonUpdateCnacel;
        private System.Windows.Forms.ProgressBar progressBarUpdate;
        private System.Windows.Forms.Label labelComplate;
        private System.Windows.Forms.TextBox textBoxInfo;
    }
}

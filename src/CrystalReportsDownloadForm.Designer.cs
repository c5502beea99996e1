namespace SolraBex.Startup {
    partial class CrystalReportsDownloadForm {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblCrystalReportsMessage;
        private System.Windows.Forms.LinkLabel lnkCrystalReports;
        private System.Windows.Forms.Button btnOK;

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CrystalReportsDownloadForm));
            this.lblCrystalReportsMessage = new System.Windows.Forms.Label();
            this.lnkCrystalReports = new System.Windows.Forms.LinkLabel();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblCrystalReportsMessage
            // 
            this.lblCrystalReportsMessage.BackColor = System.Drawing.Color.Transparent;
            this.lblCrystalReportsMessage.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCrystalReportsMessage.ForeColor = System.Drawing.Color.FromArgb(87, 65, 150);
            this.lblCrystalReportsMessage.Location = new System.Drawing.Point(35, 18);
            this.lblCrystalReportsMessage.Name = "lblCrystalReportsMessage";
            this.lblCrystalReportsMessage.Size = new System.Drawing.Size(369, 149);
            this.lblCrystalReportsMessage.TabIndex = 3;
            this.lblCrystalReportsMessage.Text = resources.GetString("lblCrystalReportsMessage.Text");
            this.lblCrystalReportsMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lnkCrystalReports
            // 
            this.lnkCrystalReports.AutoSize = true;
            this.lnkCrystalReports.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lnkCrystalReports.Location = new System.Drawing.Point(131, 179);
            this.lnkCrystalReports.Name = "lnkCrystalReports";
            this.lnkCrystalReports.Size = new System.Drawing.Size(176, 16);
            this.lnkCrystalReports.TabIndex = 7;
            this.lnkCrystalReports.TabStop = true;
            this.lnkCrystalReports.Text = "Download Crystal Reports";
            this.lnkCrystalReports.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lnkCrystalReports.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkCrystalReports_LinkClicked);
            // 
            // btnOK
            // 
            this.btnOK.BackColor = System.Drawing.Color.FromArgb(87, 65, 150);
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(166, 206, 255);
            this.btnOK.FlatAppearance.BorderSize = 0;
            this.btnOK.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(166, 206, 255);
            this.btnOK.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(43, 138, 255);
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOK.ForeColor = System.Drawing.Color.White;
            this.btnOK.Location = new System.Drawing.Point(352, 200);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 21);
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = false;
            // 
            // CrystalReportsDownloadForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(439, 233);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lnkCrystalReports);
            this.Controls.Add(this.lblCrystalReportsMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CrystalReportsDownloadForm";
            this.Text = "Reports May Not Work";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

namespace dropCopy
{
    partial class frmUpdateLic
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblLicNo = new System.Windows.Forms.Label();
            this.txtLicNo = new System.Windows.Forms.TextBox();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblLicNo
            // 
            this.lblLicNo.AutoSize = true;
            this.lblLicNo.Location = new System.Drawing.Point(12, 15);
            this.lblLicNo.Name = "lblLicNo";
            this.lblLicNo.Text = "Licence No";
            // 
            // txtLicNo
            // 
            this.txtLicNo.Location = new System.Drawing.Point(90, 12);
            this.txtLicNo.Name = "txtLicNo";
            this.txtLicNo.Size = new System.Drawing.Size(200, 20);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(300, 10);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(80, 24);
            this.btnUpdate.Text = "Update";
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.ForeColor = System.Drawing.Color.Red;
            this.lblMessage.Location = new System.Drawing.Point(12, 44);
            this.lblMessage.Name = "lblMessage";
            // 
            // frmUpdateLic
            // 
            this.ClientSize = new System.Drawing.Size(392, 70);
            this.Controls.Add(this.lblLicNo);
            this.Controls.Add(this.txtLicNo);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmUpdateLic";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Update Licence";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblLicNo;
        private System.Windows.Forms.TextBox txtLicNo;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.Label lblMessage;
    }
}

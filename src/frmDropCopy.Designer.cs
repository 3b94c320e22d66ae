namespace dropCopy
{
    partial class frmDropCopy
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
            this.components = new System.ComponentModel.Container();
            this.lblUserId = new System.Windows.Forms.Label();
            this.txtUserId = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblBrokerId = new System.Windows.Forms.Label();
            this.txtBrokerId = new System.Windows.Forms.TextBox();
            this.lblIP = new System.Windows.Forms.Label();
            this.txtIP = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.lblSegment = new System.Windows.Forms.Label();
            this.cmbSegment = new System.Windows.Forms.ComboBox();
            this.btnConnect = new System.Windows.Forms.Button();
            this.lstMessages = new System.Windows.Forms.ListBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblLicence = new System.Windows.Forms.Label();
            this.tmrStatus = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblUserId
            // 
            this.lblUserId.AutoSize = true;
            this.lblUserId.Location = new System.Drawing.Point(12, 15);
            this.lblUserId.Name = "lblUserId";
            this.lblUserId.Text = "User Id";
            // 
            // txtUserId
            // 
            this.txtUserId.Location = new System.Drawing.Point(90, 12);
            this.txtUserId.Name = "txtUserId";
            this.txtUserId.Size = new System.Drawing.Size(150, 20);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(12, 41);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "Password";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(90, 38);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(150, 20);
            // 
            // lblBrokerId
            // 
            this.lblBrokerId.AutoSize = true;
            this.lblBrokerId.Location = new System.Drawing.Point(12, 67);
            this.lblBrokerId.Name = "lblBrokerId";
            this.lblBrokerId.Text = "Broker Id";
            // 
            // txtBrokerId
            // 
            this.txtBrokerId.Location = new System.Drawing.Point(90, 64);
            this.txtBrokerId.Name = "txtBrokerId";
            this.txtBrokerId.Size = new System.Drawing.Size(150, 20);
            // 
            // lblIP
            // 
            this.lblIP.AutoSize = true;
            this.lblIP.Location = new System.Drawing.Point(260, 15);
            this.lblIP.Name = "lblIP";
            this.lblIP.Text = "Exchange IP";
            // 
            // txtIP
            // 
            this.txtIP.Location = new System.Drawing.Point(340, 12);
            this.txtIP.Name = "txtIP";
            this.txtIP.Size = new System.Drawing.Size(150, 20);
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(260, 41);
            this.lblPort.Name = "lblPort";
            this.lblPort.Text = "Port";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(340, 38);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(150, 20);
            // 
            // lblSegment
            // 
            this.lblSegment.AutoSize = true;
            this.lblSegment.Location = new System.Drawing.Point(260, 67);
            this.lblSegment.Name = "lblSegment";
            this.lblSegment.Text = "Segment";
            // 
            // cmbSegment
            // 
            this.cmbSegment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSegment.Items.AddRange(new object[] { "NSEFO", "NSECM", "NSECD", "NSECOM" });
            this.cmbSegment.Location = new System.Drawing.Point(340, 64);
            this.cmbSegment.Name = "cmbSegment";
            this.cmbSegment.Size = new System.Drawing.Size(150, 21);
            this.cmbSegment.SelectedIndexChanged += new System.EventHandler(this.cmbSegment_SelectedIndexChanged);
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(510, 62);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(90, 24);
            this.btnConnect.Text = "Connect";
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // lstMessages
            // 
            this.lstMessages.Location = new System.Drawing.Point(12, 96);
            this.lstMessages.Name = "lstMessages";
            this.lstMessages.Size = new System.Drawing.Size(588, 238);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 342);
            this.lblStatus.Name = "lblStatus";
            // 
            // lblLicence
            // 
            this.lblLicence.AutoSize = true;
            this.lblLicence.ForeColor = System.Drawing.Color.Red;
            this.lblLicence.Location = new System.Drawing.Point(12, 364);
            this.lblLicence.Name = "lblLicence";
            // 
            // tmrStatus
            // 
            this.tmrStatus.Interval = 1000;
            this.tmrStatus.Tick += new System.EventHandler(this.tmrStatus_Tick);
            // 
            // frmDropCopy
            // 
            this.ClientSize = new System.Drawing.Size(612, 390);
            this.Controls.Add(this.lblUserId);
            this.Controls.Add(this.txtUserId);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblBrokerId);
            this.Controls.Add(this.txtBrokerId);
            this.Controls.Add(this.lblIP);
            this.Controls.Add(this.txtIP);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.lblSegment);
            this.Controls.Add(this.cmbSegment);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.lstMessages);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblLicence);
            this.Name = "frmDropCopy";
            this.Text = "Drop Copy";
            this.Load += new System.EventHandler(this.frmDropCopy_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDropCopy_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblUserId;
        private System.Windows.Forms.TextBox txtUserId;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblBrokerId;
        private System.Windows.Forms.TextBox txtBrokerId;
        private System.Windows.Forms.Label lblIP;
        private System.Windows.Forms.TextBox txtIP;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.Label lblSegment;
        private System.Windows.Forms.ComboBox cmbSegment;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.ListBox lstMessages;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblLicence;
        private System.Windows.Forms.Timer tmrStatus;
    }
}

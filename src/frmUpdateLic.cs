/*
 * Dialog that asks the licence server for the licence of the typed number. On a non-empty answer
 * it stores both the number and the licence in the app settings, then closes.
 */
using System;
using System.Windows.Forms;

namespace dropCopy
{
    public partial class frmUpdateLic : Form
    {
        public frmUpdateLic(string licno)
        {
            InitializeComponent();
            txtLicNo.Text = licno;
        }

        // The licence server answers the licence for this number; an empty answer changes nothing.
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            string licence = Variables.SendRequest(txtLicNo.Text);
            if (licence == string.Empty)
            {
                lblMessage.Text = "The licence was not updated";
                return;
            }
            Variables.AddUpdateAppSettings("LICNO", txtLicNo.Text);
            Variables.AddUpdateAppSettings("LICENCE", licence);
            // The dialog closes only on success; on failure it stays open showing its message.
            Close();
        }
    }
}

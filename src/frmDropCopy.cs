/*
 * Main window of the drop-copy client. On load it creates the licence object, picks the first
 * segment and starts a one-second status timer. Changing the segment enables Connect only when the
 * licence allows that segment. Connect builds a DC_CLIENT from the text boxes and lists its
 * messages, and closing the form disposes the client.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dropCopy
{
    public partial class frmDropCopy : Form
    {
        LicenseManager _licence;
        DC_CLIENT _client;

        public frmDropCopy()
        {
            InitializeComponent();
        }

        private void frmDropCopy_Load(object sender, EventArgs e)
        {
            _licence = new LicenseManager();
            // This raises the segment handler, which reads _licence, so the licence must exist
            // first; it also sets the initial state of Connect.
            cmbSegment.SelectedIndex = 0;
            tmrStatus.Start();
        }

        // Connect is allowed only for a valid licence that covers the chosen segment.
        private void cmbSegment_SelectedIndexChanged(object sender, EventArgs e)
        {
            // NSECOM has no branch of its own, so for it only the licence's validity counts.
            bool allowed = _licence.IsValid;
            if (cmbSegment.Text == "NSECM")
            {
                allowed = allowed && _licence.IsCashMarket;
            }
            else if (cmbSegment.Text == "NSEFO")
            {
                allowed = allowed && _licence.IsFoSegment;
            }
            else if (cmbSegment.Text == "NSECD")
            {
                allowed = allowed && _licence.IsCurrencyDerivatives;
            }
            btnConnect.Enabled = allowed;
            lblLicence.Text = allowed ? string.Empty : "The licence is not valid for " + cmbSegment.Text;
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            // Convert.ToInt32 throws on a user id or port that is not a whole number, before any
            // client is made.
            _client = new DC_CLIENT(Convert.ToInt32(txtUserId.Text), txtPassword.Text, txtBrokerId.Text, txtIP.Text,
                Convert.ToInt32(txtPort.Text), cmbSegment.Text);
            _client.clMessage += Client_clMessage;
            _client.connect();
        }

        // DC_CLIENT raises its messages on socket and timer threads.
        private void Client_clMessage(string message)
        {
            // BeginInvoke needs a window handle, so messages that arrive before the handle exists
            // or after the form is disposed are dropped.
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(new Action(() =>
                {
                    lstMessages.Items.Add(message);
                    // Scrolls so the newest message is visible.
                    lstMessages.TopIndex = lstMessages.Items.Count - 1;
                }));
            }
        }

        private void tmrStatus_Tick(object sender, EventArgs e)
        {
            string trades = "0";
            if (DC_CLIENT.TradeFileName != null && File.Exists(DC_CLIENT.TradeFileName))
            {
                // Only the first '~'-separated field of the count result is shown as the trade
                // count.
                trades = Variables.CountrecordInFile(DC_CLIENT.TradeFileName).Split('~')[0];
            }
            lblStatus.Text = "Received : " + Variables.Received + "    Trades : " + trades;
        }

        private void frmDropCopy_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_client != null)
            {
                _client.Dispose();
            }
        }
    }
}

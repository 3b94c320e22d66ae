/*
 * Checks the application's licence when the object is built. It reads the LICNO and LICENCE app
 * settings, passes the licence to Variables.Decrypt and splits the result on commas. From the
 * field count it sets IsValid, Variables.MemberId and the three segment flags exposed by
 * IsCashMarket, IsFoSegment and IsCurrencyDerivatives. Field 1 holds an expiry in dd-MMM-yyyy
 * form, which checkvalidity turns into a day count through ValidateDate, storing the parsed date
 * in Variables.Validity. When a setting is missing, parsing throws or fewer than two days remain,
 * the constructor shows frmUpdateLic and then calls getlic, which runs the same parse once more
 * without calling itself.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace dropCopy
{
    /// <summary>
    /// All licence state lives in instance fields, so the segment flags and IsValid mean nothing
    /// until the constructor has finished its parse and any update-form round trip.
    /// </summary>
    public class LicenseManager
    {
        bool _IsValid;
        /// <summary>
        /// Raw expiry text from field 1 of the decrypted licence; it stays null until a licence
        /// with two, five or six fields has been read.
        /// </summary>
        string Validity;
        /// <summary>
        /// Upper-cased LICNO setting; the value "N" or an empty string skips decryption and goes
        /// straight to the update form.
        /// </summary>
        string licno;
        string licence;
        /// <summary>
        /// Invariant culture so the three-letter month in the expiry parses the same way on any
        /// machine locale.
        /// </summary>
        System.Globalization.CultureInfo Provider = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Segment flags start false and are turned on only by a passing licence parse or by the
        /// public setters below.
        /// </summary>
        bool _CM = false;
        bool _FO = false;
        bool _CD = false;

        /// <summary>
        /// Comma-separated fields of the decrypted licence: index 0 becomes Variables.MemberId,
        /// index 1 the expiry, and in the five- and six-field forms indexes 2, 3 and 4 are "Y"
        /// switches for _CM, _FO and _CD.
        /// </summary>
        string[] TokniseString;

        public LicenseManager()
        {

            try
            {
                // A missing key makes AppSettings return null, so ToString throws; the catch logs
                // it and falls back to an empty string, which later routes to the update form.
                licno = ConfigurationManager.AppSettings["LICNO"].ToString().ToUpper();
            }
            catch (Exception Ex) { LogWriter.WriteLog(Ex); licno = string.Empty; }
            try
            {
                // Same missing-key fallback for the licence text, except the failure is shown to
                // the user in a message box instead of being logged.
                licence = ConfigurationManager.AppSettings["LICENCE"].ToString();
            }
            catch (Exception Ex) { licence = string.Empty; MessageBox.Show(" INCORRECT  lICENCE" + Ex.Message); }

            // Decryption is attempted only when a licence number other than "N" and a licence
            // string are both present; otherwise the else branch asks for a licence.
            if ((licno != "N") && (licno != string.Empty) && (licence != string.Empty))
            {
                try
                {
                    // Text of five characters or fewer is not decrypted; Validity then stays null
                    // on first use, ValidateDate shows an error and returns -1, and the update
                    // form opens below.
                    if (licence != null && licence.Length > 5)
                    {
                        // Any exception from decryption or splitting lands in the outer catch,
                        // which logs it and opens the update form.
                        TokniseString = Variables.Decrypt(licence).Split(',');

                        // Two fields carry only member id and expiry; a passing expiry check turns
                        // on all three segments.
                        if (TokniseString.Length == 2)
                        {
                            Validity = TokniseString[1];

                            // checkvalidity reads the Validity field assigned just above, so that
                            // assignment has to come first.
                            if (!checkvalidity())
                            {
                                IsValid = false;
                                _CM = false;
                                _FO = false;
                                _CD = false;
                            }
                            else
                            {
                                // MemberId is published to Variables only when the expiry check
                                // passes.
                                Variables.MemberId = TokniseString[0];
                                IsValid = true;
                                _CM = true;
                                _FO = true;
                                _CD = true;
                            }
                        }
                        else if (TokniseString.Length == 5)
                        {
                            Validity = TokniseString[1];

                            if (!checkvalidity())
                            {
                                IsValid = false;
                                _CM = false;
                                _FO = false;
                                _CD = false;
                            }
                            else
                            {
                                Variables.MemberId = TokniseString[0];
                                IsValid = true;

                                if (TokniseString[2] == "Y")
                                {
                                    _CM = true;
                                }

                                if (TokniseString[3] == "Y")
                                {
                                    _FO = true;
                                }

                                if (TokniseString[4] == "Y")
                                {
                                    _CD = true;
                                }
                            }
                        }
                        else if (TokniseString.Length == 6)
                        {
                            Validity = TokniseString[1];

                            if (!checkvalidity())
                            {
                                IsValid = false;
                                _CM = false;
                                _FO = false;
                                _CD = false;
                            }
                            else
                            {
                                Variables.MemberId = TokniseString[0];
                                IsValid = true;

                                if (TokniseString[2] == "Y")
                                {
                                    _CM = true;
                                }

                                if (TokniseString[3] == "Y")
                                {
                                    _FO = true;
                                }

                                if (TokniseString[4] == "Y")
                                {
                                    _CD = true;
                                }
                            }
                        }
                        else
                        {
                            IsValid = false;
                        }
                    }

                    // Fewer than two whole days left, or -1 for a past or unreadable date, opens
                    // the update form and then re-parses through getlic. Example: with the clock
                    // at 15:00 and an expiry two days ahead, 33 hours remain, TimeSpan.Days gives
                    // 1, and the form opens.
                    if (ValidateDate(Validity) < 2)
                    {
                        var frmUpdateLic = new frmUpdateLic(licno);
                        frmUpdateLic.ShowDialog();
                        getlic();
                    }
                    else if (TokniseString.Length == 2)
                    {
                        var frmUpdateLic = new frmUpdateLic(licno);
                        frmUpdateLic.ShowDialog();
                    }

                }
                catch (Exception Ex)
                {
                    // Any failure while decrypting or checking is logged and then handled like a
                    // missing licence: form first, then a fresh parse.
                    LogWriter.WriteLog(Ex);
                    var frmUpdateLic = new frmUpdateLic(licno);
                    frmUpdateLic.ShowDialog();
                    getlic();
                }
            }
            else
            {
                // No usable LICNO or LICENCE: ask for one, then parse whatever the settings hold
                // once the form closes.
                var frmUpdateLic = new frmUpdateLic(licno);
                frmUpdateLic.ShowDialog();
                getlic();
            }
        }

        /// <summary>
        /// Re-reads both settings and repeats the constructor's parse and day-count checks; unlike
        /// the constructor it never calls getlic after showing the update form, so one call shows
        /// the form at most once and cannot recurse.
        /// </summary>
        public void getlic()
        {
            try
            {
                licno = ConfigurationManager.AppSettings["LICNO"].ToString().ToUpper();
            }
            catch (Exception Ex) { LogWriter.WriteLog(Ex); licno = string.Empty; }
            try
            {
                licence = ConfigurationManager.AppSettings["LICENCE"].ToString();
            }
            catch (Exception Ex) { licence = string.Empty; MessageBox.Show(" INCORRECT  lICENCE" + Ex.Message); }

            if ((licno != "N" && licno != string.Empty && licence != string.Empty))
            {
                try
                {
                    if (licence != null && licence.Length > 5)
                    {
                        TokniseString = Variables.Decrypt(licence).Split(',');

                        if (TokniseString.Length == 2)
                        {
                            Validity = TokniseString[1];

                            if (!checkvalidity())
                            {
                                IsValid = false;
                                _CM = false;
                                _FO = false;
                                _CD = false;
                            }
                            else
                            {
                                Variables.MemberId = TokniseString[0];
                                IsValid = true;
                                _CM = true;
                                _FO = true;
                                _CD = true;
                            }
                        }
                        else if (TokniseString.Length == 5)
                        {
                            Validity = TokniseString[1];

                            if (!checkvalidity())
                            {
                                IsValid = false;
                                _CM = false;
                                _FO = false;
                                _CD = false;
                            }
                            else
                            {
                                Variables.MemberId = TokniseString[0];
                                IsValid = true;

                                if (TokniseString[2] == "Y")
                                {
                                    _CM = true;
                                }

                                if (TokniseString[3] == "Y")
                                {
                                    _FO = true;
                                }

                                if (TokniseString[4] == "Y")
                                {
                                    _CD = true;
                                }
                            }
                        }
                        else if (TokniseString.Length == 6)
                        {
                            Validity = TokniseString[1];

                            if (!checkvalidity())
                            {
                                IsValid = false;
                                _CM = false;
                                _FO = false;
                                _CD = false;
                            }
                            else
                            {
                                Variables.MemberId = TokniseString[0];
                                IsValid = true;

                                if (TokniseString[2] == "Y")
                                {
                                    _CM = true;
                                }

                                if (TokniseString[3] == "Y")
                                {
                                    _FO = true;
                                }

                                if (TokniseString[4] == "Y")
                                {
                                    _CD = true;
                                }
                            }
                        }
                        else
                        {
                            IsValid = false;
                        }
                    }

                    // Same two-day threshold as the constructor, but the form is shown without a
                    // follow-up re-read.
                    if (ValidateDate(Validity) < 2)
                    {
                        var frmUpdateLic = new frmUpdateLic(licno);
                        frmUpdateLic.ShowDialog();
                    }
                    else if (TokniseString.Length == 2)
                    {
                        // As in the constructor, a passing two-field licence still shows the
                        // update form.
                        var frmUpdateLic = new frmUpdateLic(licno);
                        frmUpdateLic.ShowDialog();
                    }

                }
                catch (Exception Ex)
                {
                    LogWriter.WriteLog(Ex);
                    var frmUpdateLic = new frmUpdateLic(licno);
                    frmUpdateLic.ShowDialog();
                }
            }
            else
            {
                var frmUpdateLic = new frmUpdateLic(licno);
                frmUpdateLic.ShowDialog();
            }
        }
        /// <summary>
        /// Exposes _CM; the setter lets callers change what the licence parse granted.
        /// </summary>
        public bool IsCashMarket
        {
            get
            {
                return _CM;
            }
            set
            {
                _CM = value;
            }
        }
        public bool IsFoSegment
        {
            get
            {
                return _FO;
            }
            set
            {
                _FO = value;
            }
        }
        public bool IsCurrencyDerivatives
        {
            get
            {
                return _CD;
            }
            set
            {
                _CD = value;
            }
        }

        /// <summary>
        /// The equality check only skips redundant writes, so the effect is the same as a plain
        /// assignment.
        /// </summary>
        public bool IsValid
        {
            get { return _IsValid; }
            set
            {
                if (_IsValid == value)
                    return;
                _IsValid = value;
            }
        }

        /// <summary>
        /// Parses dd-MMM-yyyy with the invariant culture, stores the date in Variables.Validity and
        /// returns whole days until it, truncated toward zero. A date before today gives -1; text
        /// that fails to parse, including null, also gives -1 after an error box, leaving
        /// Variables.Validity unchanged. Example: at 15:00, an expiry of today is today's midnight,
        /// still &gt;= Now.Date, and its -15 hour span truncates to 0.
        /// </summary>
        private int ValidateDate(string date)
        {
            int dayDif = -1;
            try
            {
                Variables.Validity = DateTime.ParseExact(date, "dd-MMM-yyyy", Provider);
                if (Variables.Validity >= DateTime.Now.Date)
                {
                    // Subtracting DateTime.Now rather than today's date makes the count depend on
                    // the hour; TimeSpan.Days drops the fraction, so tomorrow at 15:00 gives 9
                    // hours and 0 days.
                    TimeSpan ts = Variables.Validity.Subtract(DateTime.Now);
                    return ts.Days;
                }
                else
                {
                    return dayDif = -1;
                }
            }
            catch (Exception E)
            {
                MessageBox.Show("Error : " + E.Message);

            }

            return dayDif;

        }
        /// <summary>
        /// Turns Validity into pass or fail. The fixed sentinel date fails with a not-activated
        /// message, and a negative day count fails with an expiry message. From 1 to 10 days it
        /// passes with a warning naming the count; 0 or more than 10 days passes silently.
        /// </summary>
        public bool checkvalidity()
        {
            int dayDif=-1;
            // ValidateDate runs before the sentinel test, so Variables.Validity is updated even
            // when the sentinel date then fails the check.
            dayDif = ValidateDate(Validity);

            if (Validity == "01-JAN-2000")
            {
                MessageBox.Show("Exapi NOT ACTIVATED ON THIS LICENCE");
                return false;
            }

            if (dayDif < 0)
            {
                MessageBox.Show("Validity Expire Please Contact Vendor for Validity");
                return false;
            }
            else if (dayDif <= 10 && dayDif > 0)
            {
                // Zero is excluded from the warning range, so a licence ending within the next day
                // passes with no message.
                MessageBox.Show("Your Validity will Expire after " + dayDif + " days. Please Contact Vendor for Validity");
                return true;
            }
            return true;
        }

        /// <summary>
        /// Writes the current licence text to the LICENCE app setting through
        /// Variables.AddUpdateAppSettings.
        /// </summary>
        private void SetRegistrySetting()
        {
            Variables.AddUpdateAppSettings("LICENCE", licence);
        }
    }
}

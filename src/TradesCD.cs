/*
 * Builds the same comma-separated trade line as Trades from a DC_FO_TRADE_CONFIRMATION message,
 * with identical columns and padding. The difference is that strike and fill prices are divided by
 * 10,000,000 and printed with four decimals. Like the other trade classes, it overwrites the
 * shared Variables.TimeStamp1 buffer with the header timestamp and sets TradeTime, leaving seqNo
 * to the caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Net;


namespace dropCopy {
    public class TradesCD {
        CultureInfo provider = CultureInfo.InvariantCulture;
        public string TradeTime { get; set; }

        public TradesCD(byte[] messagedata) {

            DC_FO_TRADE_CONFIRMATION tr = Variables.RawDeserialize<DC_FO_TRADE_CONFIRMATION>(messagedata);
            StringBuilder sb = new StringBuilder();





            // Widths come from PadRight and PadLeft, which never cut text, so longer values widen
            // their column.
            sb.Append((IPAddress.NetworkToHostOrder(tr.FillNumber)).ToString().PadRight(8, ' ') + ",");
            // Only transaction code 2222 maps to "11"; every other code becomes "12".
            if (IPAddress.NetworkToHostOrder(tr.hd.TransactionCode) == 2222) { sb.Append("11" + ","); } else { sb.Append("12" + ","); }
            sb.Append(Encoding.ASCII.GetString(tr.SEC_INFO.InstrumentName) + ",");
            sb.Append((Encoding.ASCII.GetString(tr.SEC_INFO.Symbol)).PadRight(10, ' ') + ",");
            sb.Append((Variables.jiffy(IPAddress.NetworkToHostOrder(tr.SEC_INFO.ExpiryDate).ToString(), "ddMMMyyyy")).ToUpper()  + ",");
            // An option type of exactly "XX" blanks the strike column, and the Replace below
            // blanks the option-type column to two spaces.
            if (Encoding.ASCII.GetString(tr.SEC_INFO.OptionType) == "XX") {
                sb.Append(("".PadLeft(10, ' ')) + ",");
            } else {
                // Strike keeps four decimals at this scale: 825000000 / 10,000,000 gives 82.5000,
                // right-aligned in 10.
                sb.Append((Convert.ToDouble(IPAddress.NetworkToHostOrder(tr.SEC_INFO.StrikePrice)) / 10000000.00).ToString("0.0000", provider).PadLeft(10, ' ') + ",");

            }

            sb.Append((Encoding.ASCII.GetString(tr.SEC_INFO.OptionType)).Replace("XX", "").PadLeft(2, ' ') +",");
            sb.Append("".PadRight(25, ' ') + ",");
            // book type
            sb.Append(Convert.ToChar(tr.BookType).ToString().PadRight(2, ' ') + ",");
            string book = string.Empty;
            // Book characters '1' to '7' get a two-letter code; any other value gives three
            // spaces. The raw character is written before and after the code.
            if (Convert.ToChar(tr.BookType) == '1') { book = "RL"; }
            if (Convert.ToChar(tr.BookType) == '2') { book = "ST"; }
            if (Convert.ToChar(tr.BookType) == '3') { book = "SL"; }
            if (Convert.ToChar(tr.BookType) == '4') { book = "NO"; }
            if (Convert.ToChar(tr.BookType) == '5') { book = "OO"; }
            if (Convert.ToChar(tr.BookType) == '6') { book = "SO"; }
            if (Convert.ToChar(tr.BookType) == '7') { book = "AO"; }
            sb.Append(book.PadRight(3, ' ') + ",");
                sb.Append(Convert.ToChar(tr.BookType).ToString().PadRight(2, ' ') + ",");
            sb.Append((IPAddress.NetworkToHostOrder(tr.TraderNum)).ToString().PadLeft(5, ' ') + ",");
            sb.Append("".PadRight(3, ' ') + ",");
            sb.Append(IPAddress.NetworkToHostOrder(tr.BuySell).ToString() + ",");
            sb.Append(IPAddress.NetworkToHostOrder(tr.FillQty).ToString().PadRight(9) + ",");
            // Fill price uses the same scale in 12 characters and rounds to four places: 1234567
            // becomes 0.1235.
            sb.Append((Convert.ToDouble(IPAddress.NetworkToHostOrder(tr.FillPrice)) / 10000000.00).ToString("0.0000", provider).PadLeft(12, ' ') + ",");
            // proclient indicator - 1:Custodian 2:Self
            //added one space extra apart from ,  as per new format
            if (Encoding.ASCII.GetString(tr.AccountNum).Trim() == Encoding.ASCII.GetString(tr.Participant).Trim()) {
                sb.Append(" 2" + ",");
            } else {
                sb.Append(" 1" + ",");
            }

            sb.Append(Encoding.ASCII.GetString(tr.AccountNum).PadRight(10, ' ') + ",");
            sb.Append(Encoding.ASCII.GetString(tr.Participant).PadRight(12, ' ') + ",");
            sb.Append(("OPEN ") + ",");
            sb.Append(("UNCOVER") + ",");
            sb.Append((Variables.jiffy(IPAddress.NetworkToHostOrder(tr.ActivityTime).ToString(), "dd MMM yyyy HH:mm:ss")).ToUpper() + ",");
            sb.Append((Variables.jiffy(IPAddress.NetworkToHostOrder(tr.ActivityTime).ToString(), "dd MMM yyyy HH:mm:ss")).ToUpper() + ",");
            // The order number is converted by Variables.ReverseBytes and Convert.ToInt64 rather
            // than by NetworkToHostOrder.
            sb.Append(Convert.ToInt64(Variables.ReverseBytes(tr.ResponseOrderNumber1)).ToString() + ",");
            sb.Append(Encoding.ASCII.GetString(tr.BrokerId).PadRight(5, ' ') + ",");
            sb.Append((Variables.jiffy(IPAddress.NetworkToHostOrder(tr.ActivityTime).ToString(), "dd MMM yyyy HH:mm:ss")).ToUpper() + ",");
            sb.Append((Variables.ReverseBytes(tr.NnfField1)).ToString(provider));
            Trade = sb.ToString();
            // The shared timestamp buffer is created once at 8 bytes and reused by every later
            // trade.
            if (Variables.TimeStamp1.TimeStamp1 == null) {
                Variables.TimeStamp1.TimeStamp1 = new byte[8];
            }
            // BlockCopy throws if the header timestamp exceeds the 8-byte buffer.
            Buffer.BlockCopy(tr.hd.TimeStamp1, 0, Variables.TimeStamp1.TimeStamp1, 0, tr.hd.TimeStamp1.Length);
            // TradeTime repeats the activity-time text already written in three columns.
            TradeTime = (Variables.jiffy(IPAddress.NetworkToHostOrder(tr.ActivityTime).ToString(), "dd MMM yyyy HH:mm:ss")).ToUpper();
        }

        public long seqNo { get; set; }
        public string Trade { get; set; }
    }
}

/*
 * Formats a DC_CM_TRADE_CONFIRMATION message into a comma-separated trade line with its own column
 * layout. It writes symbol and series instead of contract details, uses a numeric book type, and
 * puts constant filler values where the other trade classes write account-derived markers. Numbers
 * are converted from network byte order and prices are scaled by 100. The header timestamp is
 * copied into the shared Variables.TimeStamp1 buffer, and seqNo is left for the caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Net;


namespace dropCopy {
    public class TradesCM {
        CultureInfo provider = CultureInfo.InvariantCulture;
        public string TradeTime { get; set; }

        public TradesCM(byte[] messagedata) {

            DC_CM_TRADE_CONFIRMATION tr = Variables.RawDeserialize<DC_CM_TRADE_CONFIRMATION>(messagedata);
            StringBuilder sb = new StringBuilder();




            // Fill number is left-aligned in 16 here rather than 8.
            sb.Append((IPAddress.NetworkToHostOrder(tr.FillNumber)).ToString().PadRight(16, ' ') + ",");
            // Transaction code 2222 becomes "11", any other code "12".
            if (IPAddress.NetworkToHostOrder(tr.hd.TransactionCode) == 2222) { sb.Append("11" + ","); } else { sb.Append("12" + ","); }
            sb.Append(Encoding.ASCII.GetString(tr.Symbol) + ",");
            sb.Append((Encoding.ASCII.GetString(tr.Series)).PadRight(2, ' ') + ",");
            sb.Append(("".PadRight(25, ' ')) + ",");
            sb.Append(("0".PadRight(2, ' ')) + ",");
            // Book type here is a network-order number, not a character; the next column rewrites
            // 7 as 4.
            sb.Append(IPAddress.NetworkToHostOrder(tr.BookType).ToString().PadRight(2, ' ') + ",");
            if (IPAddress.NetworkToHostOrder(tr.BookType) == 7) {
                sb.Append(("4".PadRight(2, ' ')) + ",");
            } else {
                sb.Append(IPAddress.NetworkToHostOrder(tr.BookType).ToString().PadRight(2, ' ') + ",");
            }

            sb.Append(IPAddress.NetworkToHostOrder(tr.TraderNum).ToString().PadRight(5, ' ') + ",");
            sb.Append(("".PadRight(3, ' ')) + ",");
            sb.Append(IPAddress.NetworkToHostOrder(tr.BuySell).ToString() + ",");
            sb.Append(IPAddress.NetworkToHostOrder(tr.FillQty).ToString().PadRight(9, ' ') + ",");
            // Book type 7 gets a fixed 0.00 right-aligned in 12. Other types print FillPrice / 100
            // left-aligned in 10, so 123450 becomes 1234.50 padded on the right.
            if (IPAddress.NetworkToHostOrder(tr.BookType) == 7) {
                sb.Append(("0.00".PadLeft(12, ' ')) + ",");
            } else {
                sb.Append((Convert.ToDouble(IPAddress.NetworkToHostOrder(tr.FillPrice)) / 100.00).ToString("0.00", provider).PadRight(10, ' ') + ",");
            }

            // The book type is written once more after the price, without padding.
            sb.Append(IPAddress.NetworkToHostOrder(tr.BookType).ToString() + ",");
            sb.Append(Encoding.ASCII.GetString(tr.AccountNum).PadRight(10, ' ') + ",");
            sb.Append(Encoding.ASCII.GetString(tr.BrokerNumber).PadRight(12, ' ') + ",");
            // Constant filler columns, each padded to a fixed width.
            sb.Append(("N").PadRight(2, ' ') + ",");
            sb.Append(("0").PadRight(4, ' ') + ",");
            sb.Append("2".PadRight(4, ' ') + ",");
            sb.Append((Variables.jiffy(IPAddress.NetworkToHostOrder(tr.ActivityTime).ToString(), "dd MMM yyyy HH:mm:ss")).ToUpper() + ",");
            sb.Append((Variables.jiffy(IPAddress.NetworkToHostOrder(tr.ActivityTime).ToString(), "dd MMM yyyy HH:mm:ss")).ToUpper() + ",");
            // Order number and the final field go through Variables.ReverseBytes; the final field
            // has no trailing comma.
            sb.Append(Convert.ToInt64(Variables.ReverseBytes(tr.ResponseOrderNumber)).ToString() + ",");
            sb.Append(("Nil").PadRight(5, ' ') + ",");
            sb.Append((Variables.jiffy(IPAddress.NetworkToHostOrder(tr.ActivityTime).ToString(), "dd MMM yyyy HH:mm:ss")).ToUpper() + ",");
            sb.Append((Variables.ReverseBytes(tr.NnfField)).ToString(provider));
            Trade = sb.ToString();
            // The shared 8-byte timestamp buffer is allocated on first use and then overwritten by
            // each trade.
            if (Variables.TimeStamp1.TimeStamp1 == null) {
                Variables.TimeStamp1.TimeStamp1 = new byte[8];
            }
            // BlockCopy throws if the header timestamp is longer than the 8-byte buffer.
            Buffer.BlockCopy(tr.hd.TimeStamp1, 0, Variables.TimeStamp1.TimeStamp1, 0, tr.hd.TimeStamp1.Length);
            TradeTime = (Variables.jiffy(IPAddress.NetworkToHostOrder(tr.ActivityTime).ToString(), "dd MMM yyyy HH:mm:ss")).ToUpper();
        }

        public long seqNo { get; set; }
        public string Trade { get; set; }
    }
}

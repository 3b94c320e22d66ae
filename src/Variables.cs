/*
 * Holds process-wide static state (validity, flags, sequence counters, trade lists and a table of
 * sign-on error texts) together with shared helpers. The helpers encrypt and decrypt strings with
 * TripleDES under a key hashed from sSecKey, and POST requests to a licence server, falling back
 * to a second address. They also edit the application's config file, turn counts of seconds since
 * 1 January 1980 into formatted dates, and copy structs to and from byte arrays through unmanaged
 * memory. The rest compute MD5 checksums and reverse the byte order of doubles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace dropCopy
{
  /// <summary>
  /// To store member properties
  /// </summary>
  public class Variables
  {
    public static DateTime Validity;
    public static bool WriteFile = false;
    public static bool WriteDump = false;
    public static bool started = false;

    public static string MemberId;
    public static string sSecKey = "YOUR_SECRET_KEY";
    /// <summary>
    /// Volatile makes each read see the latest write from any thread, but an increment is still a
    /// separate read and write.
    /// </summary>
    public volatile static int seq = 0;
    public volatile static int dSeq = 0;
    public static List<Trades> NseFOTrade;
    public static List<TradesCM> NseCMTrade;
    public static List<TradesCD> NseCDTrade;
    public static List<TradesCOM> NseCOMTrade;
    public static TimeStamp TimeStamp1;
    public static long Received = 0;

    /// <summary>
    /// Keys are short, so any code added here must fit in 32767; all codes listed are in the
    /// 16000s.
    /// </summary>
    public static Dictionary<short, string> Errors = new Dictionary<short, string>() 
    { 
      { 16001,"ERR_INVALID_USER_TYPE Invalid User Type"},
      { 16004,"ERR_USER_ALREADY_SIGNED_ON User already signed on"},
      { 16006,"ERR_INVALID_SIGNON Invalid sign-on, Please try again"},
      { 16007,"ERR_SIGNON_NOT_POSSIBLE Signing on to the trading system is restricted. Please try later on"},
      { 16041,"ERR_INVALID_BROKER_OR_BRANCH Trading Member does not exist in the system."},
      { 16042,"ERR_USER_NOT_FOUND Dealer does not exist in the system."},
      { 16056,"ERR_PROGRAM_ERROR Program error."},
      { 16104,"ERR_SYSTEM_ERROR System could not complete your transaction - ADMIN notified."},
      { 16123,"ERR_CANT_COMPLETE_YOUR_REQUEST System not able to complete your request. Please try again."},
      { 16134,"ERR_USER_IS_DISABLED This Dealer is disabled. Please call the Exchange."},
      { 16148,"ERR_INVALID_USER_ID Invalid Dealer ID entered."},
      { 16154,"ERR_INVALID_TRADER_ID Invalid Trader ID entered."},
      { 16285,"ERR_BROKER_NOT_ACTIVE The broker is not active"}
    };

    #region StaticCommonApi
    /// <summary>
    /// Encrypts the UTF-8 bytes of the input with TripleDES in ECB mode with PKCS7 padding and
    /// returns Base64. Decrypt must use the same key derivation, mode and padding to reverse it.
    /// </summary>
    public static string Encrypt(string toEncrypt)
    {

      byte[] keyArray;
      byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);
      MD5CryptoServiceProvider ho1 = new MD5CryptoServiceProvider();

      // The MD5 hash of sSecKey is 16 bytes, a valid TripleDES key length, so changing sSecKey
      // makes all earlier ciphertexts undecryptable.
      keyArray = ho1.ComputeHash(UTF8Encoding.UTF8.GetBytes(sSecKey));
      ho1.Clear();

      TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
      tdes.Key = keyArray;
      tdes.Mode = CipherMode.ECB;
      tdes.Padding = PaddingMode.PKCS7;

      ICryptoTransform cTransform = tdes.CreateEncryptor();
      // PKCS7 pads to the 8-byte block: a 5-byte input gives 8 bytes and 12 Base64 characters, and
      // an 8-byte input gives 16 bytes, because a whole block of padding is added.
      byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
      tdes.Clear();

      return Convert.ToBase64String(resultArray, 0, resultArray.Length);
    }

    public static string Decrypt(string cipherString)
    {
      // An empty string comes back empty without any decoding.
      if (cipherString == "")
        return "";
      byte[] keyArray;
      byte[] toEncryptArray = Convert.FromBase64String(cipherString);
      MD5CryptoServiceProvider ho1 = new MD5CryptoServiceProvider();

      keyArray = ho1.ComputeHash(UTF8Encoding.UTF8.GetBytes(sSecKey));
      ho1.Clear();

      TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
      tdes.Key = keyArray;
      tdes.Mode = CipherMode.ECB;
      tdes.Padding = PaddingMode.PKCS7;

      ICryptoTransform cTransform = tdes.CreateDecryptor();
      byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
      tdes.Clear();

      return UTF8Encoding.UTF8.GetString(resultArray);
    }

    /// <summary>
    /// GetEncrypt and GetDecrypt return their input unchanged, so SendRequest sends ReqString as is
    /// and returns the reply text as is.
    /// </summary>
    public static string GetEncrypt(string instr)
    {
      return instr;
    }

    public static string GetDecrypt(string instr)
    {
      return instr;
    }

    /// <summary>
    /// Reads every line, counts them and keeps the first comma field of the last line, returning
    /// "count~field". Lines "5,a" and "7,b" give "2~7", and an empty file gives "0~0".
    /// </summary>
    public static string CountrecordInFile(string f)
    {
      long noOfRecords = 0;
      string seq = "0";//last sequence no. in the file
      string line;
      using (StreamReader reader = new StreamReader(f))
      {
        while ((line = reader.ReadLine()) != null)
        {
          // A line without a comma yields the whole line as the field.
          seq = line.Split(',')[0];
          noOfRecords++;
        }
      }

      return noOfRecords.ToString() + "~" + seq;
    }
    #endregion

    public static string SendRequest(string ReqString)
    {
      string ResStr = string.Empty;
      try
      {
        // Uses the LICSERVER app setting when present, otherwise the built-in address.
        HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(ConfigurationManager.AppSettings["LICSERVER"] ?? "http://login.example:8089");
        http.Method = "POST";
        http.ContentType = "application/x-www-form-urlencoded";
        http.Accept = "Accept=text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
        using (StreamWriter writer = new StreamWriter(http.GetRequestStream(), Encoding.ASCII))
        {
          writer.Write(GetEncrypt(ReqString));
        }
        // The answer is read from the HTTP status description, not the body, and is the part after
        // the first "&&&". "OK&&&abc" gives "abc" and "a&&&b&&&c" gives "b". Without a separator,
        // index 1 throws and control goes to the catch.
        ResStr = ((HttpWebResponse)http.GetResponse()).StatusDescription.Split(new string[] { "&&&" }, StringSplitOptions.None)[1];
      }
      catch (Exception ex)
      {
        // Any failure here, including a reply without the separator, resends the same request
        // through SendRequestip and returns its result; the first error is logged after that retry
        // finishes.
        ResStr = SendRequestip(ReqString);
        LogWriter.WriteLog(ex);
      }
      return GetDecrypt(ResStr);
    }

    public static string SendRequestip(string ReqString)
    {
      string ResStr = string.Empty;
      try
      {
        // Uses the LICSERVERIP app setting when present, otherwise the built-in address.
        HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(ConfigurationManager.AppSettings["LICSERVERIP"] ?? "http://203.0.113.10:8089");
        http.Method = "POST";
        http.ContentType = "application/x-www-form-urlencoded";
        http.Accept = "Accept=text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
        using (StreamWriter writer = new StreamWriter(http.GetRequestStream(), Encoding.ASCII))
        {
          writer.Write(GetEncrypt(ReqString));
        }
        ResStr = ((HttpWebResponse)http.GetResponse()).StatusDescription.Split(new string[] { "&&&" }, StringSplitOptions.None)[1];
      }
      catch (Exception ex)
      {
        LogWriter.WriteLog(ex);
        // On failure the calling thread waits on this message box, and then an empty string is
        // returned.
        MessageBox.Show("Connectivity issue pls check your internet connection");
      }
      return ResStr;
    }

    /// <summary>
    /// Adds the key or overwrites its value in the executable's config file. RefreshSection makes
    /// later AppSettings reads see the new value without a restart. Only
    /// ConfigurationErrorsException is caught; any other exception reaches the caller.
    /// </summary>
    public static void AddUpdateAppSettings(string key, string value)
    {
      try
      {
        var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        var settings = configFile.AppSettings.Settings;

        if (settings[key] == null)
        {
          settings.Add(key, value);
        }
        else
        {
          settings[key].Value = value;
        }

        configFile.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
      }
      catch (ConfigurationErrorsException)
      {
        LogWriter.WriteLog("Error writing app settings");
      }
    }
    /// <summary>
    /// Unlike AddUpdateAppSettings, an existing key keeps its old value, though the file is still
    /// saved.
    /// </summary>
    public static void AddAppSettings(string key, string value)
    {
      try
      {
        var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        var settings = configFile.AppSettings.Settings;

        if (settings[key] == null)
        {
          settings.Add(key, value);
        }

        configFile.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
      }
      catch (ConfigurationErrorsException)
      {
        LogWriter.WriteLog("Error writing app settings");
      }
    }

    /// <summary>
    /// Treats jiff as seconds since 1 January 1980 and formats with the invariant culture, so
    /// "86400" with "dd-MM-yyyy" gives "02-01-1980".
    /// </summary>
    public static string jiffy(string jiff, string format)
    {
      System.Globalization.CultureInfo cultureinfo = System.Globalization.CultureInfo.InvariantCulture;
      DateTime date1 = DateTime.ParseExact("01-01-1980", "dd-MM-yyyy", cultureinfo);
      date1 = date1.AddSeconds(Convert.ToDouble(jiff));
      return date1.ToString(format, cultureinfo);
    }

    public static string tradeTime(string jiff, string format)
    {
      System.Globalization.CultureInfo cultureinfo = System.Globalization.CultureInfo.InvariantCulture;
      DateTime date1 = DateTime.ParseExact("01-01-1980", "dd-MM-yyyy", cultureinfo);
      // The value is divided by 65536 first, so 5662310400 (86400 × 65536) gives 2 January 1980.
      // Formatting here uses the current culture, unlike jiffy.
      return date1.AddSeconds(Convert.ToDouble(jiff) / 65536d).ToString(format);
    }

    #region RawSerializeDeserialize
    /// <summary>
    /// Reference - StackOverflow.com - Marshal data from a byte[] to a struct)
    /// http://stackoverflow.com/questions/2623761/marshal-data-from-a-byte-to-a-struct)
    /// Anyone still looking for a better answer... if you want the byte[]'s value to exactly explode into your struct, this will do it.*that is if you know what you're doing with the struct.
    /// </summary>
    public static byte[] RawSerialize(object anything)
    {
      //Gets a blob of memory
      int rawsize = Marshal.SizeOf(anything);
      // The unmanaged block must be freed on every path: the catch frees it before rethrowing, and
      // the normal path frees it after copying.
      IntPtr Resultptr = Marshal.AllocHGlobal(rawsize);
      try
      {
        //struct copied to the blob
        Marshal.StructureToPtr(anything, Resultptr, false);
      }
      catch (Exception ex)
      {
        LogWriter.Log(ex);
        //The blob holds no struct, so it is freed and the failure goes to the caller
        Marshal.FreeHGlobal(Resultptr);
        // A bare throw keeps the original stack trace for the caller.
        throw;
      }

      //A byte array is created
      byte[] rawdatas = new byte[rawsize];
      //Copy the data in the blob to the newly created byte[]
      Marshal.Copy(Resultptr, rawdatas, 0, rawsize);
      //Free the blob
      Marshal.FreeHGlobal(Resultptr);
      return rawdatas;
    }

    /// <summary>
    /// Pins the array so the garbage collector cannot move it while PtrToStructure reads it. The
    /// caller must pass at least the marshaled size of T in bytes.
    /// </summary>
    public static T RawDeserialize<T>(byte[] bytes) where T : struct
    {
      GCHandle gch = GCHandle.Alloc(bytes, GCHandleType.Pinned);
      T structure = (T)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(T));
      gch.Free();
      return structure;
    }

    /// <summary>
    /// Reference - StackOverflow.com - Marshal data from a byte to a struct)
    /// http://stackoverflow.com/questions/2623761/marshal-data-from-a-byte-to-a-struct)
    /// Anyone still looking for a better answer... if you want the byte[]'s value to exactly explode into your struct, this will do it.*that is if you know what you're doing with the struct.
    /// </summary>
    private static object RawDeserialize(Byte[] rawData, int position, Type anyType)
    {
      object anything = null;

      try
      {
        int rawsize = Marshal.SizeOf(anyType);
        // Compares the size with the whole array, not with what lies after position; a copy
        // running past the end throws, is logged by the catch, and null is returned.
        if (rawsize > rawData.Length)
          return null;

        IntPtr buffer = Marshal.AllocHGlobal(rawsize);
        Marshal.Copy(rawData, position, buffer, rawsize);
        anything = Marshal.PtrToStructure(buffer, anyType);
        Marshal.FreeHGlobal(buffer);
      }
      catch (Exception ex)
      {
        LogWriter.WriteLog(ex);
      }
      return anything;
    }
    #endregion RawSerializeDeserialize

    #region Hashing
    /// <summary>
    /// Returns the raw 16-byte MD5 hash.
    /// </summary>
    public static byte[] GetCheckSum(byte[] arr)
    {
      using (MD5 md5 = System.Security.Cryptography.MD5.Create())
      {
        return md5.ComputeHash(arr);
      }
    }

    /// <summary>
    /// Returns the MD5 hash as 32 lowercase hex characters; BitConverter gives "0A-FF-…", so the
    /// dashes are removed and bytes 0x0A, 0xFF become "0aff".
    /// </summary>
    public static string GetMD5checksum(byte[] inputData)
    {
      MemoryStream output = new MemoryStream();
      output.Write(inputData, 0, inputData.Length);
      output.Seek(0, SeekOrigin.Begin);

      using (MD5 md5 = System.Security.Cryptography.MD5.Create())
        return BitConverter.ToString(md5.ComputeHash(output)).Replace("-", "").ToLowerInvariant();
    }
    #endregion

    #region HelperMethod
    /// <summary>
    /// Reverses the eight bytes of the IEEE 754 form, swapping between little-endian and big-endian
    /// order.
    /// </summary>
    public static double ReverseBytes(double val)
    {
      byte[] intAsBytes = BitConverter.GetBytes(val);

      Array.Reverse(intAsBytes);

      return BitConverter.ToDouble(intAsBytes, 0);
    }

    /// <summary>
    /// Same reversal, returning the reversed bytes instead of a double.
    /// </summary>
    public static byte[] ReverseByte(double val)
    {
      byte[] intAsBytes = BitConverter.GetBytes(val);

      Array.Reverse(intAsBytes);

      return intAsBytes;
    }

    /// <summary>
    /// Reads the first eight bytes as an Int64 in host order, without reversing, and returns that
    /// integer's numeric value as a double, not the bit pattern as a double.
    /// </summary>
    public static double ReverseBytes(byte[] intAsBytes)
    {
      return BitConverter.ToInt64(intAsBytes, 0);
    }
    #endregion HelperMethod
  }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Diagnostics;
using System.Text;

namespace dropCopy
{
  /// <summary>
  /// Public static utility class for writing to log file.
  /// </summary>
  public static class LogWriter
  {
    // Private static Object for Synchronisation/Lock ...
    static private Object _syncObject;

    /// <summary>
    /// Private members
    /// </summary>
    static private string vsLogFileName;
    static FileStream fs;
    static byte[] bt;
    static string sLine;
    static string Segment;


    /// <summary>
    /// This runs once, before first use, so the file name is fixed by the time of the first log
    /// call. Every write in the run appends to that file until a segment change clears it.
    /// </summary>
    static LogWriter()
    {
      _syncObject = new Object();//synch lock
      Segment = string.Empty;
      //Create log file with current time name such as HHmmss.log
      vsLogFileName = GetLogFileName();
    }

    /// <summary>
    /// Builds the log file name
    /// </summary>
    private static string GetLogFileName()
    {
      string vsFilename;
      // The name is the time of building under today's date folder. For example, 14:05:09 gives
      // "logs\dd-MM-yyyy\140509.log". Two names built in the same second share one file.
      vsFilename = GetLogPath() + "\\" + DateTime.Now.ToString("HHmmss") + ".log";
      return vsFilename;
    }

    /// <summary>
    /// This creates "logs", then the optional segment folder, then a date folder, as a side effect.
    /// Everything is relative to the working directory at call time, and the returned path has no
    /// trailing separator.
    /// </summary>
    public static string GetLogPath()
    {
      string spath = Directory.GetCurrentDirectory();
      //Create logs folder if missing
      if (Segment == string.Empty)
      {
        spath = spath + "\\logs";
      }
      else
      {
        spath = spath + "\\logs\\" + Segment;
      }

      if (!Directory.Exists(spath))
      {
        Directory.CreateDirectory(spath);
      }

      //Create current date folder  
      spath = spath + "\\" + DateTime.Now.ToString("dd-MM-yyyy");
      if (!Directory.Exists(spath))
      {
        Directory.CreateDirectory(spath);
      }

      return spath;
    }

    // A new segment starts a new log file in that segment's folder.
    private static void SetSegment(string seg)
    {
      // Only a real change clears the name. Repeating the same segment keeps appending to the
      // current file. Overloads without a segment keep writing to whatever segment was set last.
      if (Segment != seg)
        vsLogFileName = null;
      Segment = seg;
    }

    public static string GetDataPath()
    {
      string spath = Directory.GetCurrentDirectory();

      spath += "\\Data";
      if (!Directory.Exists(spath))
      {
        Directory.CreateDirectory(spath);
      }
      return spath;
    }

    public static void WriteLog(object sender, Exception ex)
    {
      // The lock serialises writers, because fs, bt and sLine are shared static fields that
      // concurrent calls would otherwise overwrite mid-write.
      lock (_syncObject)
      {
        //If filename is empty then create new log file.
        if (vsLogFileName == null)
          vsLogFileName = GetLogFileName();

        //Open file and write message and call stack in file.

        fs = File.Open(vsLogFileName, FileMode.Append, FileAccess.Write);
        // Fields are separated by runs of spaces, and each entry ends in CRLF. A message or stack
        // trace containing newlines spans several lines.
        sLine = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "            " + sender.ToString() +
                 "                    " + ex.Message + "         " + ex.StackTrace + "\r\n";
        bt = System.Text.Encoding.UTF8.GetBytes(sLine);
        fs.Write(bt, 0, bt.Length);
        fs.Close();
      }
    }
    public static void WriteLog(object sender, Exception ex, string seg)
    {
      lock (_syncObject)
      {
        // The segment is set before the null check, so a changed segment gets a fresh file name
        // built under its own folder.
        SetSegment(seg);
        //If filename is empty then create new log file.
        if (vsLogFileName == null)
          vsLogFileName = GetLogFileName();

        //Open file and write message and call stack in file.

        fs = File.Open(vsLogFileName, FileMode.Append, FileAccess.Write);
        sLine = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "            " + sender.ToString() +
                 "                    " + ex.Message + "         " + ex.StackTrace + "\r\n";
        bt = System.Text.Encoding.UTF8.GetBytes(sLine);
        fs.Write(bt, 0, bt.Length);
        fs.Close();
      }
    }

    public static void WriteLog(Exception ex)
    {
      lock (_syncObject)
      {
        //If filename is empty then create new log file.
        if (vsLogFileName == null)
          vsLogFileName = GetLogFileName();

        //Open file and write message and call stack in file.

        fs = File.Open(vsLogFileName, FileMode.Append, FileAccess.Write);
        // This is the same layout without the sender field.
        sLine = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") +
                 "                    " + ex.Message + "         " + ex.StackTrace + "\r\n";
        bt = System.Text.Encoding.UTF8.GetBytes(sLine);
        fs.Write(bt, 0, bt.Length);
        fs.Close();
      }
    }

    public static void WriteLog(Exception ex, string seg)
    {
      lock (_syncObject)
      {
        SetSegment(seg);
        //If filename is empty then create new log file.
        if (vsLogFileName == null)
          vsLogFileName = GetLogFileName();

        //Open file and write message and call stack in file.

        fs = File.Open(vsLogFileName, FileMode.Append, FileAccess.Write);
        sLine = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") +
                 "                    " + ex.Message + "         " + ex.StackTrace + "\r\n";
        bt = System.Text.Encoding.UTF8.GetBytes(sLine);
        fs.Write(bt, 0, bt.Length);
        fs.Close();
      }
    }

    public static void WriteLog(string message)
    {
      lock (_syncObject)
      {
        //If filename is empty then create new log file.
        if (vsLogFileName == null)
          vsLogFileName = GetLogFileName();

        //Open file and write message in file.

        fs = File.Open(vsLogFileName, FileMode.Append, FileAccess.Write);
        sLine = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") +
                 "                    " + message + "\r\n";
        bt = System.Text.Encoding.UTF8.GetBytes(sLine);
        fs.Write(bt, 0, bt.Length);
        fs.Close();
      }
    }

    public static void WriteLog(string message, string seg)
    {
      lock (_syncObject)
      {
        SetSegment(seg);
        //If filename is empty then create new log file.
        if (vsLogFileName == null)
          vsLogFileName = GetLogFileName();

        //Open file and write message in file.

        fs = File.Open(vsLogFileName, FileMode.Append, FileAccess.Write);
        sLine = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") +
                 "                    " + message + "\r\n";
        bt = System.Text.Encoding.UTF8.GetBytes(sLine);
        fs.Write(bt, 0, bt.Length);
        fs.Close();
      }
    }

    /// <summary>
    /// The common method for writing exceptionReoport to the log file.
    /// </summary>
    /// <param name="exception"></param>
    public static void Log(Exception exception)
    {
      // A failure while building or writing the report never reaches the caller; only its message
      // goes to the console.
      try
      {
        if (exception != null)
        {
          StringBuilder lstrException = new StringBuilder();
          lstrException.Append("Exception Type" + Environment.NewLine);
          lstrException.Append(exception.GetType().Name);
          lstrException.Append(Environment.NewLine + Environment.NewLine);
          lstrException.Append("Message" + Environment.NewLine);
          lstrException.Append(exception.Message + Environment.NewLine +
            Environment.NewLine);
          lstrException.Append("Stack Trace" + Environment.NewLine);
          lstrException.Append(exception.StackTrace + Environment.NewLine +
            Environment.NewLine);

          Exception innerException = exception.InnerException;
          // This walks the whole inner chain, outermost first, each exception in the same
          // three-section layout.
          while (innerException != null)
          {
            lstrException.Append("Exception Type" + Environment.NewLine);
            lstrException.Append(innerException.GetType().Name);
            lstrException.Append(Environment.NewLine + Environment.NewLine);
            lstrException.Append("Message" + Environment.NewLine);
            lstrException.Append(innerException.Message + Environment.NewLine +
              Environment.NewLine);
            lstrException.Append("Stack Trace" + Environment.NewLine);
            lstrException.Append(innerException.StackTrace +
              Environment.NewLine + Environment.NewLine);
            innerException = innerException.InnerException;
          } // while

          // The report is written as one entry to the file of the current segment.
          WriteLog(lstrException.ToString());
        } // if
      } // try
      catch (Exception ex)
      {
        Console.Write(ex.Message);
      } // catch
    }//End Log
  }//End Class
}//End Namespace

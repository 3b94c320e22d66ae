/*
 * Starts the WinForms application with frmDropCopy as its main form, after routing unhandled
 * exceptions from the UI thread and from other threads to LogWriter.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace dropCopy
{
    static class Program
    {
        /// <summary>
        /// Main routine
        /// </summary>
        [STAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            // CatchException sends UI-thread exceptions to Application_ThreadException instead of
            // the default error dialog; it must be set before any form is created, so it stays
            // ahead of Application.Run.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);



            Application.Run(new frmDropCopy());
        }


        /// <summary>
        /// UI-thread errors are logged twice, once as the full exception and once as a message
        /// line, and the application keeps running.
        /// </summary>
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            LogWriter.Log(e.Exception);
            LogWriter.WriteLog("Unhandled Exception by DropCopy     " + e.Exception.Message);
        }

        /// <summary>
        /// Logging here does not stop the runtime from ending the process after an unhandled
        /// exception on a non-UI thread.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogWriter.Log((Exception)e.ExceptionObject);
            LogWriter.WriteLog("Unhandled Exception by DropCopy     " + e.ExceptionObject.ToString());
        }

    }


}

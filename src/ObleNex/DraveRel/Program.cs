/*
 * Sets up Windows Forms, hooks two handlers for unhandled exceptions, then runs
 * SingleInstanceApplication with one empty argument. AppDomain errors are only shown in a message
 * box. UI-thread errors offer Abort, Retry or Ignore, and only Abort, or a failure to show the
 * dialog, exits.
 */
using System;
using System.Windows.Forms;

namespace ObleNex.DraveRel
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both calls come before any form is created, as SetCompatibleTextRenderingDefault
            // requires.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);

            // Hooked before Run, so exceptions on the Windows Forms UI thread come here rather
            // than to OnUnhandledException.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            SingleInstanceApplication app = new SingleInstanceApplication();
            app.Run(new string[] { "" });
        }

        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;

            // When there is an inner exception, its message and stack trace are shown in place of
            // the outer one's.
            if (e.InnerException != null)
            {
                MessageBox.Show("Unhandled Exception caught : " + e.InnerException.Message + e.InnerException.StackTrace, "DraveRel",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show("Unhandled Exception caught : " + e.Message + e.StackTrace, "DraveRel",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Stays Cancel if the dialog throws, so the Abort check below cannot fire by accident.
            DialogResult result = DialogResult.Cancel;
            try
            {
                string errorMsg = "Unhandled thread exception: " + e.Exception.Message + "\n\nStack Trace:\n" + e.Exception.StackTrace;
                // Retry and Ignore both just return, leaving the application running.
                result = MessageBox.Show(errorMsg, "DraveRel Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
            }
            catch
            {
                // Fallback when the detailed dialog fails: the button pressed is ignored and the
                // application exits either way.
                try
                {
                    MessageBox.Show("Fatal Error", "Fatal Error", MessageBoxButtons.AbortRetryIgnore,
                    MessageBoxIcon.Error);
                }
                finally
                {

                    Application.Exit();
                }
            }

            // Exits the program when the user clicks Abort.  
            if (result == DialogResult.Abort)
            {
                Application.Exit();
            }
        }//end void
    }//end Program
}//end ObleNex.DraveRel

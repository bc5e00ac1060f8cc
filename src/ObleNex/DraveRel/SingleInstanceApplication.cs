using Microsoft.VisualBasic.ApplicationServices;
using ObleNex.DraveRel.UI;

namespace ObleNex.DraveRel
{
    /// <summary>
    /// Runs Finder as the only instance; a second start shows the first one's Finder window.
    /// </summary>
    class SingleInstanceApplication : WindowsFormsApplicationBase
    {
        public SingleInstanceApplication()
        {
            IsSingleInstance = true;
        }

        protected override void OnCreateMainForm()
        {
            MainForm = new Finder();
            // Finder_Load hides the window to the tray, but Mono shows the main form once Load has
            // returned; hiding it again when first shown keeps the program in the tray.
            MainForm.Shown += delegate { MainForm.Hide(); };
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            ((Finder)MainForm).ShowFinderWindow();
        }
    }
}

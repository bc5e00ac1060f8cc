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
            // Finder_Load hides the window to the tray, but Mono maps the main form once Load has
            // returned and then activates it, and a window manager may map it again while the form
            // counts itself hidden. Such a window, once activated, is hidden for real.
            MainForm.Activated += delegate
            {
                if (!MainForm.Visible)
                {
                    MainForm.Visible = true;
                    MainForm.Hide();
                }
            };
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            ((Finder)MainForm).ShowFinderWindow();
        }
    }
}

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
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            ((Finder)MainForm).ShowFinderWindow();
        }
    }
}

namespace ObleNex.DraveRel.UI
{
    /// <summary>
    /// One entry of the popup timeout list in Preferences.
    /// </summary>
    public class PopupTimeOut
    {
        private readonly int timeOut;
        private readonly string displayString;

        public PopupTimeOut(int timeOut, string displayString)
        {
            this.timeOut = timeOut;
            this.displayString = displayString;
        }

        public int TimeOut
        {
            get { return timeOut; }
        }

        public string DisplayString
        {
            get { return displayString; }
        }
    }
}

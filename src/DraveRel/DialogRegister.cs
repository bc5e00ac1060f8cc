using System;
using System.Windows.Forms;

namespace DraveRel
{
    /// <summary>
    /// Registration dialog. Skeleton: filled by issue 4.
    /// </summary>
    public class DialogRegister : Form
    {
        public TextBox txtDraveRelPassword;
        public CheckBox connCamera;
        public CheckBox connControlSys;
        public TextBox txtFilePath;
        public RadioButton radioButtonAlways;

        public DialogRegister(bool generalProtectionOn)
        {
            throw new NotImplementedException("issue 4");
        }
    }
}

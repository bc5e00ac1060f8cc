// Stand-in for the third-party IPAddressControlLib address box: a text box for an IPv4 address.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace IPAddressControlLib
{
    public class IPAddressControl : UserControl
    {
        private readonly TextBox textBox;
        private bool autoHeight;

        public IPAddressControl()
        {
            textBox = new TextBox();
            textBox.BorderStyle = BorderStyle.None;
            textBox.Dock = DockStyle.Fill;
            Controls.Add(textBox);
        }

        /// <summary>The control's height follows its text box's.</summary>
        public bool AutoHeight
        {
            get { return autoHeight; }
            set
            {
                autoHeight = value;
                if (value)
                {
                    Height = textBox.PreferredHeight + (Height - ClientSize.Height);
                }
            }
        }

        public bool ReadOnly
        {
            get { return textBox.ReadOnly; }
            set { textBox.ReadOnly = value; }
        }

        /// <summary>The typed address.</summary>
        [Browsable(true)]
        public override string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        /// <summary>The four bytes of the typed address, first octet first; 0.0.0.0 when blank or not an address.</summary>
        public byte[] GetAddressBytes()
        {
            byte[] bytes = new byte[4];
            string[] parts = textBox.Text.Trim().Split('.');
            if (parts.Length != 4)
            {
                return bytes;
            }
            for (int i = 0; i < 4; i++)
            {
                if (!Byte.TryParse(parts[i].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return new byte[4];
                }
            }
            return bytes;
        }
    }
}

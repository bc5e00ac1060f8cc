// Stand-in for the third-party IPAddressControlLib address box. Skeleton: filled by issue 3.
using System;
using System.Windows.Forms;

namespace IPAddressControlLib
{
    public class IPAddressControl : UserControl
    {
        public bool AutoHeight { get; set; }
        public bool ReadOnly { get; set; }
        public byte[] GetAddressBytes() { throw new NotImplementedException("issue 3"); }
    }
}

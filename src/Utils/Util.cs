/*
 * Converts MAC and IPv4 addresses between byte, string and integer forms, and shows error message
 * boxes. Each IPv4 integer keeps the first octet in its lowest byte, so every converter here and
 * GetIPString agree with each other.
 */
using System;
using System.Windows.Forms;

namespace ObleNex.DraveRel.Utils
{
    public class Util
    {

        /// <summary>
        /// Return the MAC string as AA:BB:CC:DD:EE:FF
        /// </summary>
        public static string GetMACString(byte[] MACAddr)
        {
            string MACString = "{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}";
            return string.Format(MACString, MACAddr[0], MACAddr[1], MACAddr[2], MACAddr[3], MACAddr[4], MACAddr[5]);
        }

        public static byte[] MACStringToBytes(string MAC)
        {
            byte[] MACAddr = new byte[6];
            for (int i = 0; i < 6; i++)
                MACAddr[i] = Byte.Parse(MAC.Substring(i * 3, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            return MACAddr;
        }
        /// <summary>
        /// Convert an IP string into an integer
        /// </summary>
        public static UInt32 IPStringToInt(string IP)
        {
            UInt32 IPAddress = 0;
            string[] IPParts = IP.Split(".".ToCharArray());
            // A string without exactly four dot-separated parts yields 0 rather than an error.
            if (IPParts.Length != 4)
            {
                return IPAddress;
            }
            for (int i = 0; i < 4; i++)
            {
                IPAddress |= (UInt32)(Byte.Parse(IPParts[i])) << (i * 8);
            }
            return IPAddress;
        }

        /// <summary>
        /// Return the human readable version of IP.
        /// </summary>
        public static string GetIPString(UInt32 IPAddr)
        {
            string IPString = "{0:D}.{1:D}.{2:D}.{3:D}";
            return string.Format(IPString, (IPAddr & 0x000000FF), ((IPAddr & 0x0000FF00) >> 8),
                ((IPAddr & 0x00FF0000) >> 16), ((IPAddr & 0xFF000000) >> 24));
        }

        public static UInt32 AddressBytesToUInt32(byte[] Address)
        {
            UInt32 Val = 0;
            for (int i = 0; i < 4; i++)
                Val |= ((UInt32)Address[i]) << (i * 8);
            return Val;
        }

        public static void DisplayError(string s)
        {
            MessageBox.Show(s, "DraveRel Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

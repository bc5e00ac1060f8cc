using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DraveRel
{
    /// <summary>
    /// Contains the settings and information about an Access Control device.
    /// </summary>
    public class AccessControl
    {
        #region Member Variables
        #region const
        /// <summary>
        /// Token pair naming a 16-bit packet length as low byte, then high byte.
        /// </summary>
        private const string PayloadLenToken = "{PktLen16BitLSB}{PktLen16BitMSB}";
        #endregion

        /// <summary>
        /// Plain flags set by callers; nothing in this class changes them when a connection drops.
        /// </summary>
        private bool connectedToCamera;
        private bool connectedToAccessControl;
        private string filePath;
        private string protocol;
        private IPAddress ipAddress;
        private int port;
        private string userName;
        private string password;
        private string doorAddress;
        private string commandNumber;
        private string auth;
        /// <summary>
        /// Holds "DraveRel" until a caller sets Source.
        /// </summary>
        private string source = "DraveRel";

        private List<string> commands;
        #endregion


        #region Constructor

        /// <summary>
        /// Constructor of AccessControl.
        /// </summary>
        public AccessControl()
        {
            // Created here and never replaced, so Commands is never null; callers fill it through
            // the getter since there is no setter.
            commands = new List<string>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Indicates wheter the input has been parsed for correct values.
        /// </summary>
        internal bool InfoParsed
        {
            get
            {
                // Only the IP address is checked; port, login and door values may still be unset
                // when this is true.
                return ipAddress != null;
            }
        }
        /// <summary>
        /// Indicates wheter the IPAccess has been connected to the camera.
        /// </summary>
        internal bool ConnectedToCamera
        {
            get { return connectedToCamera; }
            set { connectedToCamera = value; }
        }
        /// <summary>
        /// Indicates wheter the IPAccess has been connected to the Access Control device.
        /// </summary>
        internal bool ConnectedToAccessControl
        {
            get { return connectedToAccessControl; }
            set { connectedToAccessControl = value; }
        }
        /// <summary>
        /// The .dcf file used to create this Access Control unit
        /// </summary>
        internal string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }
        /// <summary>
        /// The protocol for communicating with the Access Control device.  This is usually set from the .dcf file
        /// but can be hard coded if the protocol isn't know.
        /// </summary>
        internal string Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }
        /// <summary>
        /// The IP Adddress of the Access Control device.  This is usually set from the .dcf file.
        /// </summary>
        internal IPAddress IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }
        /// <summary>
        /// The port to connect to on the Access Control device.  This is usually set from the .dcf file.
        /// </summary>
        internal int Port
        {
            get { return port; }
            set { port = value; }
        }
        /// <summary>
        /// The username for the Access Control device.  Thisis typically used when an authentication
        /// is needed.
        /// </summary>
        internal string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        /// <summary>
        /// The password for the Access Control device.  Thisis typically used when an authentication
        /// is needed.
        /// </summary>
        internal string Password
        {
            get { return password; }
            set { password = value; }
        }
        /// <summary>
        /// The door address to use when typing to open, close, etc.
        /// </summary>
        internal string DoorAddress
        {
            get { return doorAddress; }
            set { doorAddress = value; }
        }
        /// <summary>
        /// The command number to be typed on the Access Control device.
        /// </summary>
        internal string CommandNumber
        {
            get { return commandNumber; }
            set { commandNumber = value; }
        }
        /// <summary>
        /// The soruce of the command.
        /// </summary>
        internal string Source
        {
            get { return source; }
            set { source = value; }
        }
        /// <summary>
        /// The authentication string to be typed to the Access Control device.
        /// </summary>
        internal string Auth
        {
            // Write-only; the value is read back only as bytes through AuthBytes.
            set { auth = value; }
        }
        /// <summary>
        /// The list of commands, from the .DCF file, to type to the Access Control device.
        /// </summary>
        internal List<string> Commands
        {
            get { return commands; }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Encodes as ASCII, one byte per character: "OPEN" gives the four bytes 4F 50 45 4E.
        /// Characters above 127 become '?' (0x3F), and a null string throws ArgumentNullException.
        /// </summary>
        internal byte[] GetCmdBytes(string cmd)
        {
            // Convert a string to a byte array
            System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
            return ascii.GetBytes(cmd);
        }

        internal byte[] AuthBytes
        {
            // Throws ArgumentNullException if Auth was never set. Each read builds a new array.
            get { return GetCmdBytes(auth);}
        }

        /// <summary>
        /// An Auth or Command text as sent: {UserName}, {Password}, {DoorAddress},
        /// {CommandNumber} and {Source} replaced by their values, and PayloadLenToken by the two
        /// bytes of the whole packet's length, low byte first. Built byte by byte, since ASCII
        /// encoding would turn length bytes above 127 into '?'.
        /// </summary>
        internal byte[] GetPacketBytes(string text)
        {
            string replaced = text.Replace("{UserName}", userName ?? "")
                                  .Replace("{Password}", password ?? "")
                                  .Replace("{DoorAddress}", doorAddress ?? "")
                                  .Replace("{CommandNumber}", commandNumber ?? "")
                                  .Replace("{Source}", source ?? "");
            string[] parts = replaced.Split(new string[] { PayloadLenToken }, StringSplitOptions.None);
            List<byte> packet = new List<byte>();
            List<int> lengthAt = new List<int>();
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                {
                    lengthAt.Add(packet.Count);
                    packet.Add(0);
                    packet.Add(0);
                }
                packet.AddRange(GetCmdBytes(parts[i]));
            }
            foreach (int at in lengthAt)
            {
                packet[at] = (byte)(packet.Count & 0xFF);
                packet[at + 1] = (byte)((packet.Count >> 8) & 0xFF);
            }
            return packet.ToArray();
        }

        /// <summary>
        /// Releases the door through the access control system: connects by Protocol (TCP or
        /// UDP) to IpAddress:Port, sends the Auth packet when Auth was given, then each command,
        /// waiting Settings.WaitSecAfterSendCmd s after each. Errors are logged.
        /// </summary>
        internal void SendCommands()
        {
            int waitMs = ObleNex.DraveRel.Properties.Settings.Default.WaitSecAfterSendCmd * 1000;
            List<byte[]> packets = new List<byte[]>();
            if (!string.IsNullOrEmpty(auth))
            {
                packets.Add(GetPacketBytes(auth));
            }
            foreach (string cmd in commands)
            {
                packets.Add(GetPacketBytes(cmd));
            }
            try
            {
                if (string.Compare(protocol, "UDP", true) == 0)
                {
                    using (UdpClient udp = new UdpClient(ipAddress.AddressFamily))
                    {
                        udp.Connect(ipAddress, port);
                        foreach (byte[] packet in packets)
                        {
                            udp.Send(packet, packet.Length);
                            Thread.Sleep(waitMs);
                        }
                    }
                }
                else
                {
                    using (TcpClient tcp = new TcpClient(ipAddress.AddressFamily))
                    {
                        tcp.Connect(ipAddress, port);
                        NetworkStream stream = tcp.GetStream();
                        foreach (byte[] packet in packets)
                        {
                            stream.Write(packet, 0, packet.Length);
                            stream.Flush();
                            Thread.Sleep(waitMs);
                        }
                    }
                }
                Logger.WriteMessage("Door release sent to the access control system at " + ipAddress + ":" + port + ".");
            }
            catch (Exception ex)
            {
                Logger.WriteMessage("Error sending to the access control system at " + ipAddress + ":" + port + " (" + filePath + "): " + ex.Message);
            }
        }
        #endregion
    }
}

// Stand-in for the camera vendor's discovery library (IQDeviceDll): discovers cameras over UDP.
// Sends "discover" to UDP port 10001 of IQDEVICE_DISCOVERY_ADDRESS (unset: 127.0.0.1), gathers the
// answers for one second; each answer is one datagram of key=value lines (name, product, platform,
// mac, ip, http, license as hex bytes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IQDeviceDll
{
    public enum ERROR_CODE
    {
        SUCCESS = 0,
        FAILURE = 1,
    }

    public struct DEVICE_INFO
    {
        public string name;
        public string product;
        public uint platform;
        public byte[] macAddr;
        /// <summary>First octet in the low byte (the order of Util.IPStringToInt).</summary>
        public uint ipAddr;
        public uint httpPort;
        public byte[] licenseBytes;
    }

    public static class IQDeviceApi
    {
        private const int DiscoveryPort = 10001;
        private const string AddressVariable = "IQDEVICE_DISCOVERY_ADDRESS";
        private const int GatherMs = 1000;

        private static readonly Dictionary<ulong, List<DEVICE_INFO>> handles = new Dictionary<ulong, List<DEVICE_INFO>>();
        private static ulong nextHandle = 1;

        public static ERROR_CODE InitDiscovery(out ulong handle)
        {
            lock (handles)
            {
                handle = nextHandle++;
                handles[handle] = new List<DEVICE_INFO>();
            }
            return ERROR_CODE.SUCCESS;
        }

        public static ERROR_CODE ReinitDiscovery(ulong handle)
        {
            lock (handles)
            {
                if (!handles.ContainsKey(handle))
                {
                    return ERROR_CODE.FAILURE;
                }
                handles[handle] = new List<DEVICE_INFO>();
            }
            return ERROR_CODE.SUCCESS;
        }

        public static ERROR_CODE DiscoverCameras(ulong handle, out uint count)
        {
            count = 0;
            lock (handles)
            {
                if (!handles.ContainsKey(handle))
                {
                    return ERROR_CODE.FAILURE;
                }
            }
            List<DEVICE_INFO> found = new List<DEVICE_INFO>();
            try
            {
                IPEndPoint target = new IPEndPoint(DiscoveryAddress(), DiscoveryPort);
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.EnableBroadcast = true;
                    socket.Bind(new IPEndPoint(IPAddress.Any, 0));
                    socket.SendTo(Encoding.ASCII.GetBytes("discover"), target);
                    byte[] buffer = new byte[2048];
                    DateTime end = DateTime.UtcNow.AddMilliseconds(GatherMs);
                    TimeSpan left;
                    while ((left = end - DateTime.UtcNow) > TimeSpan.Zero)
                    {
                        if (!socket.Poll((int)left.TotalMilliseconds * 1000, SelectMode.SelectRead))
                        {
                            continue;
                        }
                        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        int n;
                        try
                        {
                            n = socket.ReceiveFrom(buffer, ref from);
                        }
                        catch (SocketException)
                        {
                            continue; // e.g. port unreachable reported for the datagram sent
                        }
                        DEVICE_INFO info;
                        if (ParseAnswer(Encoding.UTF8.GetString(buffer, 0, n), out info))
                        {
                            found.Add(info);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return ERROR_CODE.FAILURE;
            }
            lock (handles)
            {
                handles[handle] = found;
            }
            count = (uint)found.Count;
            return ERROR_CODE.SUCCESS;
        }

        public static ERROR_CODE GetCameraProperties(ulong handle, uint index, ref DEVICE_INFO info)
        {
            lock (handles)
            {
                List<DEVICE_INFO> found;
                if (!handles.TryGetValue(handle, out found) || index >= found.Count)
                {
                    return ERROR_CODE.FAILURE;
                }
                info = found[(int)index];
            }
            return ERROR_CODE.SUCCESS;
        }

        private static IPAddress DiscoveryAddress()
        {
            string text = Environment.GetEnvironmentVariable(AddressVariable);
            if (String.IsNullOrEmpty(text))
            {
                return IPAddress.Loopback;
            }
            IPAddress address;
            if (IPAddress.TryParse(text.Trim(), out address))
            {
                return address;
            }
            foreach (IPAddress a in Dns.GetHostAddresses(text.Trim()))
            {
                if (a.AddressFamily == AddressFamily.InterNetwork)
                {
                    return a;
                }
            }
            throw new ArgumentException("no IPv4 address for " + text);
        }

        /// <summary>
        /// An answer without a readable mac or ip is not a camera's and is dropped; a missing or
        /// unreadable licence reads as one zero byte (not licensed), other missing fields as empty.
        /// </summary>
        private static bool ParseAnswer(string text, out DEVICE_INFO info)
        {
            info = new DEVICE_INFO();
            info.name = "";
            info.product = "";
            info.licenseBytes = new byte[] { 0x00 };
            bool haveMac = false, haveIp = false;
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                int eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                string key = line.Substring(0, eq).Trim().ToLowerInvariant();
                string value = line.Substring(eq + 1).Trim();
                uint number;
                switch (key)
                {
                    case "name": info.name = value; break;
                    case "product": info.product = value; break;
                    case "platform":
                        if (UInt32.TryParse(value, out number)) info.platform = number;
                        break;
                    case "http":
                        if (UInt32.TryParse(value, out number)) info.httpPort = number;
                        break;
                    case "mac":
                        byte[] mac = HexBytes(value);
                        if (mac != null && mac.Length == 6)
                        {
                            info.macAddr = mac;
                            haveMac = true;
                        }
                        break;
                    case "ip":
                        IPAddress ip;
                        if (IPAddress.TryParse(value, out ip) && ip.AddressFamily == AddressFamily.InterNetwork && value.Split('.').Length == 4)
                        {
                            byte[] b = ip.GetAddressBytes();
                            info.ipAddr = (uint)(b[0] | (b[1] << 8) | (b[2] << 16) | (b[3] << 24));
                            haveIp = true;
                        }
                        break;
                    case "license":
                        byte[] lic = HexBytes(value);
                        if (lic != null && lic.Length > 0)
                        {
                            info.licenseBytes = lic;
                        }
                        break;
                }
            }
            return haveMac && haveIp;
        }

        /// <summary>"AA:BB:CC", "AA BB CC", "AABBCC" -> bytes; null when not hex.</summary>
        private static byte[] HexBytes(string text)
        {
            string hex = text.Replace(":", "").Replace("-", "").Replace(" ", "");
            if (hex.Length % 2 != 0)
            {
                return null;
            }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!Byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return null;
                }
            }
            return bytes;
        }
    }
}

// Stand-in for a door-station camera on 127.0.0.1: HTTP (OIDs, MJPEG stream at /now.jpg, web page)
// and the DraveRel channel (register, hours, trigger, listen audio, talk audio, relay).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CameraStandIn
{
    public class StandInCamera : IDisposable
    {
        private const string Model = "DS-100", Firmware = "1.0.0", Boundary = "standinframe";
        private const uint ProductCode = 100;
        private const string AudioHeader = "audio: 800 ulaw ";
        private const int AudioBytes = 800;

        private static readonly Random random = new Random();
        private static readonly object drawLock = new object();
        private static int instances;

        private readonly string draveRelPassword, generalPassword;
        private readonly object sync = new object();
        private readonly List<Channel> channels = new List<Channel>();
        private readonly List<Socket> httpSockets = new List<Socket>();
        private readonly List<string> received = new List<string>();
        private TcpListener httpListener, channelListener;
        private Thread[] acceptThreads;
        private volatile bool running;
        private byte[] licenseBytes = { 0x00 };

        public StandInCamera(string name, string draveRelPassword, string generalPassword)
        {
            Name = name;
            this.draveRelPassword = draveRelPassword;
            this.generalPassword = generalPassword;
            byte[] mac = new byte[6];
            lock (random) random.NextBytes(mac);
            mac[0] = 0x02; // locally administered
            mac[5] = (byte)Interlocked.Increment(ref instances);
            MacAddress = mac;
            HoursOn = true;
        }

        public string Name { get; private set; }
        public byte[] MacAddress { get; private set; }
        public string MacString { get { return BitConverter.ToString(MacAddress).Replace('-', ':'); } }
        public int HttpPort { get; private set; }
        public int ChannelPort { get; private set; }
        /// <summary>Not licensed ({ 0x00 }) unless a test sets it (0x40 = licensed).</summary>
        public byte[] LicenseBytes
        {
            get { return licenseBytes; }
            set { licenseBytes = value ?? new byte[] { 0x00 }; }
        }
        public bool HoursOn { get; private set; }
        public string TalkAudioFile { get; set; }
        public string ListenAudioFile { get; set; }
        public event Action<string> Log;
        internal bool Running { get { return running; } }
        public List<string> Received { get { lock (received) return new List<string>(received); } }

        public void Start(int httpPort = 0)
        {
            lock (sync)
            {
                if (running) throw new InvalidOperationException(Name + " is already started");
                httpListener = Listen(httpPort);
                // the same channel port again after a Stop when it is free
                try { channelListener = Listen(ChannelPort); }
                catch (SocketException) { channelListener = Listen(0); }
                HttpPort = ((IPEndPoint)httpListener.LocalEndpoint).Port;
                ChannelPort = ((IPEndPoint)channelListener.LocalEndpoint).Port;
                running = true;
                TcpListener h = httpListener, c = channelListener;
                acceptThreads = new[] { Run(() => Accept(h, ServeHttp)), Run(() => Accept(c, ServeChannel)) };
            }
        }

        /// <summary>The camera is unplugged: listeners closed, open connections reset.</summary>
        public void Stop()
        {
            lock (sync)
            {
                if (!running) return;
                running = false;
                httpListener.Stop();
                channelListener.Stop();
                foreach (Socket s in httpSockets) Reset(s);
                httpSockets.Clear();
                foreach (Channel ch in channels)
                {
                    ch.Listening = false;
                    Reset(ch.Client.Client);
                }
                channels.Clear();
            }
            // the listening sockets are closed once their accept loops end
            foreach (Thread t in acceptThreads) t.Join(1000);
        }

        public void Dispose() { Stop(); }

        public void Ring()
        {
            OnLog("ring: trigger sent on " + SendToRegistered("trigger\n") + " channel(s)");
        }

        public void SetHours(bool on)
        {
            HoursOn = on;
            string line = "hours: " + (on ? "on" : "off");
            OnLog(line + " sent on " + SendToRegistered(line + "\n") + " channel(s)");
        }

        public bool WaitForLine(string prefix, int timeoutMs)
        {
            Stopwatch sw = Stopwatch.StartNew();
            do
            {
                lock (received)
                {
                    if (received.Exists(l => l.StartsWith(prefix, StringComparison.Ordinal))) return true;
                }
                Thread.Sleep(20);
            } while (sw.ElapsedMilliseconds < timeoutMs);
            return false;
        }

        /// <summary>This camera's answer to a discovery datagram.</summary>
        internal string DiscoveryAnswer()
        {
            return "name=" + Name + "\nproduct=" + Model + "\nplatform=" + ProductCode + "\nmac=" + MacString +
                "\nip=127.0.0.1\nhttp=" + HttpPort + "\nlicense=" + Hex(LicenseBytes) + "\n";
        }

        private void OnLog(string message)
        {
            Action<string> handler = Log;
            if (handler != null) handler(message);
        }

        private static TcpListener Listen(int port)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, port);
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start();
            return l;
        }

        private static Thread Run(ThreadStart work)
        {
            Thread t = new Thread(work);
            t.IsBackground = true;
            t.Start();
            return t;
        }

        private static void Reset(Socket s)
        {
            try
            {
                s.LingerState = new LingerOption(true, 0);
                s.Close();
            }
            catch (Exception) { }
        }

        private static string Hex(byte[] bytes) { return BitConverter.ToString(bytes).Replace("-", ""); }

        private void Accept(TcpListener listener, Action<TcpClient> serve)
        {
            try
            {
                while (running)
                {
                    if (listener.Server.Poll(200000, SelectMode.SelectRead))
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        Run(() => serve(client));
                    }
                }
            }
            catch (Exception) { } // stopped
        }

        // ---- HTTP ----

        private void ServeHttp(TcpClient client)
        {
            Socket socket = client.Client;
            lock (sync)
            {
                if (!running) { Reset(socket); return; }
                httpSockets.Add(socket);
            }
            try
            {
                NetworkStream ns = client.GetStream();
                ns.ReadTimeout = 10000;
                // the request head; a GET has no body
                StreamReader reader = new StreamReader(ns, Encoding.ASCII);
                List<string> lines = new List<string>();
                string l;
                while (!String.IsNullOrEmpty(l = reader.ReadLine())) lines.Add(l);
                if (lines.Count == 0) return;
                string[] request = lines[0].Split(' ');
                string target = request.Length > 1 ? request[1] : "/";
                int q = target.IndexOf('?');
                string path = q < 0 ? target : target.Substring(0, q);
                string query = q < 0 ? "" : target.Substring(q + 1);
                string value;
                if (path != "/oid" && !Authorized(lines))
                    Respond(ns, "401 Unauthorized", "text/plain", "Unauthorized", "WWW-Authenticate: Basic realm=\"camera\"\r\n");
                else if (path == "/oid" && (value = Oid(Uri.UnescapeDataString(query).Trim())) != null)
                    Respond(ns, "200 OK", "text/plain", value, "");
                else if (path == "/now.jpg")
                    Stream(ns, query);
                else if (path == "/")
                {
                    string name = WebUtility.HtmlEncode(Name);
                    Respond(ns, "200 OK", "text/html; charset=utf-8", "<html><head><title>" + name + "</title></head><body><h1>" + name +
                        "</h1><p>Stand-in door-station camera " + Model + ", MAC " + MacString + "</p></body></html>", "");
                }
                else
                    Respond(ns, "404 Not Found", "text/plain", "Not found", "");
            }
            catch (Exception) { } // client gone or camera stopped
            finally
            {
                lock (sync) httpSockets.Remove(socket);
                client.Close();
            }
        }

        /// <summary>With general protection on, the video and the page need Basic credentials root and the general password.</summary>
        private bool Authorized(List<string> headLines)
        {
            if (String.IsNullOrEmpty(generalPassword)) return true;
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("root:" + generalPassword));
            foreach (string line in headLines)
            {
                if (line.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase))
                    return line.Substring(14).Trim() == expected;
            }
            return false;
        }

        private string Oid(string oid)
        {
            switch (oid)
            {
                case "1.1": return Name;
                case "1.2": return Model;
                case "1.3": return ProductCode.ToString(CultureInfo.InvariantCulture);
                case "1.4": return MacString;
                case "2.4": return Firmware;
                case "3.1": return Hex(LicenseBytes);
                case "3.2": return String.IsNullOrEmpty(generalPassword) ? "0" : "1";
                case "3.3": return ChannelPort.ToString(CultureInfo.InvariantCulture);
                default: return null;
            }
        }

        private static void Respond(NetworkStream ns, string status, string contentType, string body, string extraHeaders)
        {
            byte[] content = Encoding.UTF8.GetBytes(body);
            Write(ns, "HTTP/1.0 " + status + "\r\nContent-Type: " + contentType + "\r\nContent-Length: " + content.Length +
                "\r\n" + extraHeaders + "Connection: close\r\n\r\n");
            ns.Write(content, 0, content.Length);
        }

        private static void Write(NetworkStream ns, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            ns.Write(bytes, 0, bytes.Length);
        }

        /// <summary>snap=spushN anywhere in the query: a JPEG part every N seconds until the client leaves.</summary>
        private void Stream(NetworkStream ns, string query)
        {
            Match m = Regex.Match(query, @"spush(\d*\.?\d+)");
            int intervalMs = m.Success ? Math.Max(40, (int)(Double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * 1000)) : 1000;
            Write(ns, "HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=" + Boundary +
                "\r\nCache-Control: no-cache\r\nConnection: close\r\n\r\n");
            Stopwatch sw = Stopwatch.StartNew();
            for (int n = 1; running; n++)
            {
                byte[] jpeg = Frame(n);
                Write(ns, "--" + Boundary + "\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                ns.Write(jpeg, 0, jpeg.Length);
                Write(ns, "\r\n");
                long wait = (long)n * intervalMs - sw.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
            }
        }

        /// <summary>A 320x240 JPEG showing the camera's name and the frame count.</summary>
        private byte[] Frame(int count)
        {
            lock (drawLock)
            {
                using (Bitmap bmp = new Bitmap(320, 240, PixelFormat.Format24bppRgb))
                using (Graphics g = Graphics.FromImage(bmp))
                using (Font big = new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold))
                using (Font small = new Font(FontFamily.GenericSansSerif, 11))
                using (MemoryStream ms = new MemoryStream())
                {
                    g.Clear(Color.FromArgb(20, 40 + (count * 5) % 80, 80));
                    g.FillEllipse(Brushes.Orange, 20 + (count * 12) % 260, 170, 40, 40);
                    g.DrawString(Name, big, Brushes.White, 10, 15);
                    g.DrawString("frame " + count, small, Brushes.Yellow, 10, 70);
                    g.DrawString(DateTime.Now.ToString("HH:mm:ss.f", CultureInfo.InvariantCulture), small, Brushes.LightGray, 10, 95);
                    g.DrawString(Model + "  " + MacString, small, Brushes.LightGray, 10, 120);
                    bmp.Save(ms, ImageFormat.Jpeg);
                    return ms.ToArray();
                }
            }
        }

        // ---- DraveRel channel ----

        private class Channel
        {
            public TcpClient Client;
            public string ClientId = "";
            public volatile bool Registered, Listening;

            public void Send(string text) { Send(Encoding.ASCII.GetBytes(text)); }

            public void Send(byte[] data)
            {
                lock (this) Client.GetStream().Write(data, 0, data.Length);
            }
        }

        private int SendToRegistered(string text)
        {
            Channel[] list;
            lock (sync) list = channels.ToArray();
            int sent = 0;
            foreach (Channel ch in list)
            {
                try
                {
                    if (ch.Registered)
                    {
                        ch.Send(text);
                        sent++;
                    }
                }
                catch (Exception) { }
            }
            return sent;
        }

        private void ServeChannel(TcpClient client)
        {
            Channel ch = new Channel();
            ch.Client = client;
            lock (sync)
            {
                if (!running) { Reset(client.Client); return; }
                channels.Add(ch);
            }
            OnLog("channel connected");
            long talkBytes = 0;
            byte[] header = Encoding.ASCII.GetBytes(AudioHeader);
            try
            {
                NetworkStream ns = client.GetStream();
                byte[] data = new byte[65536];
                int len = 0, n;
                while ((n = ns.Read(data, len, data.Length - len)) > 0)
                {
                    len += n;
                    int pos = 0;
                    while (true)
                    {
                        int avail = len - pos, k = 0, want = Math.Min(avail, header.Length);
                        // The 16-byte audio header is checked before looking for "\n".
                        while (k < want && data[pos + k] == header[k]) k++;
                        if (k == want)
                        {
                            if (avail < header.Length + AudioBytes) break;
                            if (talkBytes == 0) OnLog("talk audio receiving" + (TalkAudioFile == null ? " (dropped)" : " -> " + TalkAudioFile));
                            AppendTalk(data, pos + header.Length);
                            talkBytes += AudioBytes;
                            pos += header.Length + AudioBytes;
                            continue;
                        }
                        int nl = Array.IndexOf(data, (byte)'\n', pos, avail);
                        if (nl < 0) break;
                        string line = Encoding.UTF8.GetString(data, pos, nl - pos).TrimEnd('\r');
                        pos = nl + 1;
                        HandleLine(ch, line);
                    }
                    Buffer.BlockCopy(data, pos, data, 0, len - pos);
                    len -= pos;
                    if (len == data.Length) len = 0; // an overlong line without "\n" is dropped
                }
            }
            catch (Exception) { } // reset by the PC or by Stop
            finally
            {
                ch.Listening = false;
                lock (sync) channels.Remove(ch);
                client.Close();
                OnLog("channel closed" + (talkBytes > 0 ? ", talk audio received: " + talkBytes + " bytes" : ""));
            }
        }

        private void AppendTalk(byte[] data, int offset)
        {
            string file = TalkAudioFile;
            if (file == null) return;
            using (FileStream fs = new FileStream(file, FileMode.Append, FileAccess.Write))
                fs.Write(data, offset, AudioBytes);
        }

        private void HandleLine(Channel ch, string line)
        {
            if (line.Length == 0) return;
            if (line.StartsWith("register:", StringComparison.Ordinal))
            {
                string rest = line.Substring(9).TrimStart(' ');
                int tab = rest.IndexOf('\t');
                string id = tab < 0 ? rest : rest.Substring(0, tab);
                lock (received) received.Add("register: " + id);
                ch.Registered = tab >= 0 && rest.Substring(tab + 1) == draveRelPassword;
                if (ch.Registered)
                {
                    ch.ClientId = id;
                    ch.Send("ok\nhours: " + (HoursOn ? "on" : "off") + "\n");
                    OnLog("registered " + id);
                }
                else
                {
                    ch.Send("denied\n");
                    OnLog("denied " + id + " (wrong DraveRel password)");
                }
                return;
            }
            lock (received) received.Add(line);
            if (line == "unregister")
            {
                ch.Registered = false;
                OnLog("unregistered " + ch.ClientId);
            }
            else if (line == "listen: on" && ch.Registered)
            {
                bool already = ch.Listening;
                ch.Listening = true;
                if (!already) Run(() => SendListenAudio(ch));
                OnLog("listen on");
            }
            else if (line == "listen: off")
            {
                ch.Listening = false;
                OnLog("listen off");
            }
            else if (line == "relay: open" && ch.Registered)
                OnLog("relay open");
            else
                OnLog("received: " + line + (ch.Registered ? "" : " (not registered: ignored)"));
        }

        /// <summary>An audio packet every 100 ms: ListenAudioFile looped, or a 440 Hz tone.</summary>
        private void SendListenAudio(Channel ch)
        {
            byte[] source = null;
            string file = ListenAudioFile;
            try
            {
                if (file != null) source = File.ReadAllBytes(file);
            }
            catch (Exception ex)
            {
                OnLog("listen file unreadable, sending a tone: " + ex.Message);
            }
            if (source == null || source.Length == 0)
            {
                // 200 samples at 8 kHz hold 11 whole cycles of 440 Hz
                source = new byte[200];
                for (int i = 0; i < source.Length; i++) source[i] = MuLaw((int)Math.Round(8000 * Math.Sin(2 * Math.PI * 440 * i / 8000.0)));
            }
            byte[] packet = new byte[AudioHeader.Length + AudioBytes];
            Encoding.ASCII.GetBytes(AudioHeader).CopyTo(packet, 0);
            int pos = 0;
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                for (long n = 1; ch.Listening && running; n++)
                {
                    for (int i = 0; i < AudioBytes; i++, pos = (pos + 1) % source.Length) packet[AudioHeader.Length + i] = source[pos];
                    ch.Send(packet);
                    long wait = n * 100 - sw.ElapsedMilliseconds;
                    if (wait > 0) Thread.Sleep((int)wait);
                }
            }
            catch (Exception) { } // channel gone
        }

        /// <summary>G.711 mu-law encoding of a 16-bit sample.</summary>
        private static byte MuLaw(int sample)
        {
            int sign = sample < 0 ? 0x80 : 0;
            sample = Math.Min(Math.Abs(sample), 32635) + 0x84;
            int exponent = 7;
            for (int mask = 0x4000; (sample & mask) == 0 && exponent > 0; mask >>= 1) exponent--;
            int mantissa = (sample >> (exponent + 3)) & 0x0F;
            return (byte)~(sign | (exponent << 4) | mantissa);
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DraveRel;
using Microsoft.DirectX.DirectSound;
using ObleNex.DraveRel.Properties;
using ObleNex.DraveRel.UI;
using ObleNex.DraveRel.Utils;

namespace ObleNex.DraveRel
{
    public delegate void UpdateCameraCallback(Camera camera);
    public delegate void StartNotifyDelegate(Camera camera);
    public delegate void StopNotifyDelegate();

    /// <summary>
    /// 0 is left out on purpose: Finder treats a status of 0 as "not registered".
    /// </summary>
    public enum CameraStatus
    {
        NotRegistered = 1,
        Connected,
        OffHours,
        Reconnecting,
        ConnectionLost,
        AuthFailed,
    }

    public class CameraInfoEx
    {
        public bool bRemote;
        /// <summary>
        /// "Alert 24/7": triggers are taken even while the camera is off hours.
        /// </summary>
        public bool triggerAlertAlways;
        public string DraveRelPassword;
        /// <summary>
        /// The camera's general password, sent as HTTP credentials of the user root.
        /// </summary>
        public string GeneralPassword;
    }

    public class CameraLayout
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;
    }

    /// <summary>
    /// A door-station camera: its identity and licence read over HTTP (OIDs), and the DraveRel
    /// channel that registers this PC, receives hours, triggers and audio, and sends listen,
    /// relay and unregister.
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// Bit 6 of the first licence byte, the bit Finder.IsDraveRelLicensed tests.
        /// </summary>
        private const byte DraveRelOptionMask = 1 << 6;
        private const int HttpTimeoutMs = 3000;
        private const int ChannelTimeoutMs = 3000;
        private const int AudioSamples = 800;
        private static readonly byte[] AudioHeader = Encoding.ASCII.GetBytes("audio: 800 ulaw ");

        private readonly Finder finder;

        public string Name;
        public string Model;
        public uint ProductCode;
        public byte[] MacAddr;
        public string IpAddressStr;
        public int HttpPort;
        public bool DraveRelLicensed;
        public CameraStatus Status;
        public CameraInfoEx InfoEx = new CameraInfoEx();
        public CameraLayout Layout = new CameraLayout();
        public AccessControl accessControl;
        public Socket SocketConnection;

        /// <summary>
        /// The open channel; replaced on each OpenConnection, null after UnRegister.
        /// </summary>
        private Channel channel;
        private readonly object sendLock = new object();
        private readonly object audioLock = new object();
        private bool listening;
        private SecondaryBuffer speaker;
        private bool speakerPlaying;
        /// <summary>
        /// The popup of this camera; touched only on the UI thread.
        /// </summary>
        private ImageStream popup;

        /// <summary>
        /// Outcome of one HTTP request to the camera.
        /// </summary>
        private enum HttpAnswer
        {
            NoAnswer,
            Answered,
        }

        public Camera(Finder finder)
        {
            this.finder = finder;
        }

        public override string ToString()
        {
            return Name;
        }

        public string MacAddressStr
        {
            get { return Util.GetMACString(MacAddr); }
        }

        /// <summary>
        /// OID 3.2 is "1": the camera's video and web page need the general password.
        /// </summary>
        public bool GeneralProtectionOn
        {
            get { return GetOID("3.2") == "1"; }
        }

        #region Identity and licence

        /// <summary>
        /// The OID's value as text, null on any failure.
        /// </summary>
        public string GetOID(string oid)
        {
            string value;
            RequestOID(oid, out value);
            return value;
        }

        private HttpAnswer RequestOID(string oid, out string value)
        {
            value = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}/oid?{2}", IpAddressStr, HttpPort, oid));
                request.Timeout = HttpTimeoutMs;
                request.ReadWriteTimeout = HttpTimeoutMs;
                request.Proxy = null;
                if (!string.IsNullOrEmpty(InfoEx.GeneralPassword))
                {
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " +
                        Convert.ToBase64String(Encoding.UTF8.GetBytes("root:" + InfoEx.GeneralPassword));
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    value = reader.ReadToEnd().Trim();
                    return HttpAnswer.Answered;
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    response.Close();
                    return HttpAnswer.Answered;
                }
                return HttpAnswer.NoAnswer;
            }
            catch (Exception)
            {
                return HttpAnswer.NoAnswer;
            }
        }

        /// <summary>
        /// The DraveRel licence bit of OID 3.1. While the camera does not answer, retries
        /// Settings.CheckDraveRelLicenseNumRetry times, CheckDraveRelLicenseIntervalSec apart.
        /// False when unreachable or unlicensed.
        /// </summary>
        public bool CheckDraveRelLicense()
        {
            return ReadLicense(true) == true;
        }

        /// <summary>
        /// true or false as the camera's licence bit says; null when the camera did not answer.
        /// </summary>
        private bool? ReadLicense(bool retry)
        {
            int attempts = 1 + (retry ? Math.Max(0, Settings.Default.CheckDraveRelLicenseNumRetry) : 0);
            for (int i = 0; i < attempts; i++)
            {
                if (i > 0)
                {
                    Thread.Sleep(Settings.Default.CheckDraveRelLicenseIntervalSec * 1000);
                }
                string value;
                HttpAnswer answer = RequestOID("3.1", out value);
                if (answer == HttpAnswer.Answered)
                {
                    byte[] licenseBytes = ParseHex(value);
                    return licenseBytes.Length > 0 && (licenseBytes[0] & DraveRelOptionMask) != 0;
                }
            }
            return null;
        }

        /// <summary>
        /// "40", "40 00", "4000" or "40:00" -> the bytes; nothing readable -> no bytes.
        /// </summary>
        private static byte[] ParseHex(string text)
        {
            if (text == null)
            {
                return new byte[0];
            }
            StringBuilder digits = new StringBuilder();
            foreach (char ch in text)
            {
                if (Uri.IsHexDigit(ch))
                {
                    digits.Append(ch);
                }
                else if (ch != ' ' && ch != ':' && ch != '-')
                {
                    return new byte[0];
                }
            }
            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Reads name, model, product code and MAC (OIDs 1.1 to 1.4); true when all answered.
        /// </summary>
        public bool VerifyRemote()
        {
            string name = GetOID("1.1");
            string model = GetOID("1.2");
            string productCode = GetOID("1.3");
            string mac = GetOID("1.4");
            uint code;
            if (name == null || model == null || productCode == null || mac == null ||
                !uint.TryParse(productCode, out code) || mac.Length < 17)
            {
                return false;
            }
            try
            {
                MacAddr = Util.MACStringToBytes(mac);
            }
            catch (Exception)
            {
                return false;
            }
            Name = name;
            Model = model;
            ProductCode = code;
            if (Status == 0)
            {
                // A camera added by address that answered: not registered yet.
                Status = CameraStatus.NotRegistered;
            }
            return true;
        }

        /// <summary>
        /// Runs on its own thread at load (Finder joins it when its window closes): waits up to
        /// Settings.DelaySecDuringAppStart s for the camera to answer, refreshes a remote camera's
        /// identity and sets DraveRelLicensed. It never waits on the UI thread; what the window
        /// must show is queued with BeginInvoke.
        /// </summary>
        public void Initialize()
        {
            try
            {
                bool registered = !string.IsNullOrEmpty(InfoEx.DraveRelPassword);
                if (registered && Status == 0)
                {
                    Status = CameraStatus.Reconnecting;
                }
                DateTime end = DateTime.Now.AddSeconds(Settings.Default.DelaySecDuringAppStart);
                bool? licensed = ReadLicense(false);
                // Exit (bForceClose) ends the wait, so that closing the program is not held up.
                while (licensed == null && DateTime.Now < end && !finder.bForceClose)
                {
                    Thread.Sleep(1000);
                    licensed = ReadLicense(false);
                }
                if (licensed != null)
                {
                    if (licensed.Value && InfoEx.bRemote)
                    {
                        VerifyRemote();
                    }
                    DraveRelLicensed = licensed.Value;
                }
                else
                {
                    // Not reachable: a registered camera keeps its registration, and its licence
                    // is read again before its channel opens.
                    DraveRelLicensed = registered;
                    Logger.WriteMessage(Name + " did not answer at start.");
                }
                if (!registered)
                {
                    Status = CameraStatus.NotRegistered;
                    return;
                }
                if (licensed != true)
                {
                    // Unreachable: kept and shown as lost. Unlicensed: Finder drops it.
                    Status = CameraStatus.ConnectionLost;
                }
                if (finder.bForceClose || !finder.IsHandleCreated)
                {
                    return;
                }
                // The search at start opens the channels of the cameras licensed by then; one that
                // answered later is opened here, on the UI thread.
                finder.BeginInvoke((MethodInvoker)delegate
                {
                    if (Status == CameraStatus.Reconnecting && DraveRelLicensed)
                    {
                        OpenConnection(false);
                    }
                    else
                    {
                        finder.UpdateCamera(this);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.WriteMessage("Camera " + Name + " initialization error: " + ex.Message);
            }
        }

        #endregion

        #region The DraveRel channel

        /// <summary>
        /// Registers this PC on the camera's DraveRel channel (TCP port of OID 3.3) with the
        /// DraveRel password. ok -> Connected (OffHours once the camera says hours: off, unless
        /// the alert is 24/7), denied -> AuthFailed (NotRegistered when the camera was being
        /// registered, so that nothing is saved for it), no answer -> ConnectionLost. Reports the
        /// status to the Finder and saves the configuration. True when connected.
        /// </summary>
        public bool OpenConnection(bool showErrors)
        {
            bool registering = Status == CameraStatus.NotRegistered || Status == 0;
            Channel current = channel;
            if (current != null && !current.Closed && (Status == CameraStatus.Connected || Status == CameraStatus.OffHours))
            {
                return true;
            }
            CloseChannel();

            bool? licensed = ReadLicense(false);
            string answer = null;
            Channel opened = null;
            if (licensed == true)
            {
                DraveRelLicensed = true;
                int port;
                if (int.TryParse(GetOID("3.3"), out port))
                {
                    opened = Channel.Connect(IpAddressStr, port);
                }
                if (opened != null)
                {
                    answer = opened.Register(finder.ClientID, InfoEx.DraveRelPassword);
                }
            }
            else if (licensed == false)
            {
                // The DraveRel option is gone: Finder drops the camera.
                DraveRelLicensed = false;
            }

            bool connected = false;
            if (answer == "ok")
            {
                lock (sendLock)
                {
                    channel = opened;
                    SocketConnection = opened.Socket;
                }
                Status = CameraStatus.Connected;
                connected = true;
                Thread reader = new Thread(ReadChannel);
                reader.IsBackground = true;
                reader.Name = "DraveRel channel " + Name;
                reader.Start(opened);
            }
            else
            {
                if (opened != null)
                {
                    opened.Close();
                }
                if (answer == "denied")
                {
                    Status = registering ? CameraStatus.NotRegistered : CameraStatus.AuthFailed;
                }
                else
                {
                    Status = CameraStatus.ConnectionLost;
                }
            }
            Logger.WriteMessage(Name + ": " + Status);
            Report(true);
            if (answer == "denied" && showErrors)
            {
                MessageBox.Show("The camera " + Name + " refused the DraveRel password.", "DraveRel Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return connected;
        }

        /// <summary>
        /// Handles the camera's lines and audio packets until the channel closes. A channel that
        /// drops while in use is reopened after the licence check, or ends in ConnectionLost.
        /// </summary>
        private void ReadChannel(object state)
        {
            Channel ch = (Channel)state;
            try
            {
                while (true)
                {
                    byte[] audio;
                    string line = ch.Next(out audio);
                    if (ch != channel || ch.Closed)
                    {
                        return;
                    }
                    if (finder.IsDisposed)
                    {
                        // The program's window is gone: nothing to report to any more.
                        CloseChannel();
                        return;
                    }
                    if (audio != null)
                    {
                        PlayAudio(audio);
                    }
                    else if (line == null)
                    {
                        break;
                    }
                    else if (line == "hours: off")
                    {
                        if (Status == CameraStatus.Connected && !InfoEx.triggerAlertAlways)
                        {
                            Status = CameraStatus.OffHours;
                            Report(false);
                        }
                    }
                    else if (line == "hours: on")
                    {
                        if (Status == CameraStatus.OffHours)
                        {
                            Status = CameraStatus.Connected;
                            Report(false);
                        }
                    }
                    else if (line == "trigger")
                    {
                        if (Status == CameraStatus.Connected)
                        {
                            finder.StartNotify(this);
                            finder.BeginInvoke((MethodInvoker)ShowPopup);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(Name + " channel error: " + ex.Message);
            }
            if (ch != channel || ch.Closed)
            {
                return;
            }
            if (finder.IsDisposed)
            {
                CloseChannel();
                return;
            }
            // The camera dropped the channel.
            ch.Close();
            StopSpeaker();
            Status = CameraStatus.Reconnecting;
            Logger.WriteMessage(Name + ": channel dropped, reconnecting.");
            Report(false);
            bool? licensed = ReadLicense(true);
            if (ch != channel || finder.IsDisposed)
            {
                // Unregistered or reopened meanwhile.
                return;
            }
            if (licensed == true)
            {
                OpenConnection(false);
                return;
            }
            if (licensed == false)
            {
                DraveRelLicensed = false;
            }
            Status = CameraStatus.ConnectionLost;
            Logger.WriteMessage(Name + ": " + Status);
            Report(true);
        }

        private void ShowPopup()
        {
            try
            {
                if (popup == null || popup.IsDisposed)
                {
                    popup = new ImageStream(finder, this);
                    popup.Show();
                }
                else
                {
                    popup.WindowState = FormWindowState.Normal;
                    popup.Show();
                    popup.BringToFront();
                    popup.Activate();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteMessage("Popup error for " + Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Sends "unregister", closes the channel, forgets the DraveRel password, NotRegistered;
        /// reports and saves.
        /// </summary>
        public void UnRegister(bool showErrors)
        {
            bool sent = Send("unregister\n");
            if (!sent && showErrors && channel != null)
            {
                MessageBox.Show("The camera " + Name + " could not be told of the unregistration.", "DraveRel Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            CloseChannel();
            InfoEx.DraveRelPassword = null;
            Status = CameraStatus.NotRegistered;
            Logger.WriteMessage(Name + ": unregistered.");
            Report(true);
        }

        private void CloseChannel()
        {
            Channel old;
            lock (sendLock)
            {
                old = channel;
                channel = null;
                SocketConnection = null;
            }
            if (old != null)
            {
                old.Close();
            }
            listening = false;
            StopSpeaker();
        }

        private bool Send(string text)
        {
            return Send(Encoding.ASCII.GetBytes(text));
        }

        private bool Send(byte[] data)
        {
            lock (sendLock)
            {
                if (channel == null || channel.Closed)
                {
                    return false;
                }
                try
                {
                    channel.Socket.Send(data);
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.WriteMessage(Name + " send error: " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// UpdateCamera (synchronous on the UI thread) and, when asked, the save. Called with no
        /// lock held.
        /// </summary>
        private void Report(bool save)
        {
            try
            {
                if (finder.InvokeRequired)
                {
                    finder.Invoke((MethodInvoker)delegate { ReportOnUIThread(save); });
                }
                else
                {
                    ReportOnUIThread(save);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteMessage(Name + " status report error: " + ex.Message);
            }
        }

        private void ReportOnUIThread(bool save)
        {
            finder.UpdateCamera(this);
            if (save)
            {
                finder.SaveDraveRelConfiguration();
            }
        }

        #endregion

        #region Listen and door

        /// <summary>
        /// Asks the camera for its audio ("listen: on"); the reader plays it on the speaker.
        /// </summary>
        public void StartListening()
        {
            lock (audioLock)
            {
                if (speaker == null)
                {
                    try
                    {
                        Device device = new Device();
                        device.SetCooperativeLevel(finder, CooperativeLevel.Priority);
                        WaveFormat format = new WaveFormat();
                        format.FormatTag = WaveFormatTag.Pcm;
                        format.Channels = 1;
                        format.SamplesPerSecond = 8000;
                        format.BitsPerSample = 16;
                        format.BlockAlign = 2;
                        format.AverageBytesPerSecond = 16000;
                        BufferDescription description = new BufferDescription(format);
                        description.BufferBytes = AudioSamples * 2;
                        description.GlobalFocus = true;
                        speaker = new SecondaryBuffer(description, device);
                        speakerPlaying = false;
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteMessage(Name + " speaker error: " + ex.Message);
                    }
                }
                listening = true;
            }
            Send("listen: on\n");
        }

        /// <summary>
        /// "listen: off" and the speaker stops.
        /// </summary>
        public void StopListening()
        {
            Send("listen: off\n");
            listening = false;
            StopSpeaker();
        }

        private void StopSpeaker()
        {
            lock (audioLock)
            {
                if (speaker != null)
                {
                    try
                    {
                        speaker.Stop();
                        speaker.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteMessage(Name + " speaker error: " + ex.Message);
                    }
                    speaker = null;
                }
            }
        }

        private void PlayAudio(byte[] muLaw)
        {
            lock (audioLock)
            {
                if (!listening || speaker == null)
                {
                    return;
                }
                short[] samples = new short[muLaw.Length];
                for (int i = 0; i < muLaw.Length; i++)
                {
                    samples[i] = MuLawEncoder.muLawToPcmMap[muLaw[i]];
                }
                try
                {
                    speaker.Write(0, samples, LockFlag.EntireBuffer);
                    if (!speakerPlaying)
                    {
                        speaker.Play(0, BufferPlayFlags.Default);
                        speakerPlaying = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteMessage(Name + " speaker error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Releases the door: "relay: open" through the camera, and/or the .dcf commands to the
        /// access control system (on a thread of their own, since they wait between commands).
        /// </summary>
        public void ReleaseDoor()
        {
            AccessControl ac = accessControl;
            if (ac == null)
            {
                return;
            }
            if (ac.ConnectedToCamera)
            {
                if (!Send("relay: open\n"))
                {
                    Logger.WriteMessage(Name + ": no channel to release the door through the camera relay.");
                }
            }
            if (ac.ConnectedToAccessControl)
            {
                Thread sender = new Thread(delegate()
                {
                    if (!ac.InfoParsed)
                    {
                        XMLReader.Parse(ac);
                    }
                    ac.SendCommands();
                });
                sender.IsBackground = true;
                sender.Start();
            }
        }

        #endregion

        #region Credentials

        /// <summary>
        /// Both passwords, protected for this machine (ProtectedData, LocalMachine), as Base64.
        /// </summary>
        public string EncryptCredentials()
        {
            string plain = (InfoEx.DraveRelPassword ?? "") + "\0" + (InfoEx.GeneralPassword ?? "");
            byte[] secret = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(secret);
        }

        /// <summary>
        /// The inverse of EncryptCredentials; credentials that do not decrypt leave both passwords
        /// empty and are logged.
        /// </summary>
        public void DecryptCredentials(string credentials)
        {
            try
            {
                byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(credentials), null, DataProtectionScope.LocalMachine);
                string[] parts = Encoding.UTF8.GetString(plain).Split('\0');
                InfoEx.DraveRelPassword = parts[0];
                InfoEx.GeneralPassword = parts.Length > 1 ? parts[1] : "";
            }
            catch (Exception ex)
            {
                InfoEx.DraveRelPassword = null;
                InfoEx.GeneralPassword = null;
                Logger.WriteMessage("Cannot decrypt the credentials of " + Name + ": " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// A TCP channel to the camera with its read buffer: text lines and audio packets.
        /// </summary>
        private class Channel
        {
            public readonly Socket Socket;
            private volatile bool closed;
            private byte[] buffer = new byte[8192];
            private int count;

            private Channel(Socket socket)
            {
                Socket = socket;
            }

            public bool Closed
            {
                get { return closed; }
            }

            /// <summary>
            /// Connects within a few seconds; null when the camera does not take the connection.
            /// </summary>
            public static Channel Connect(string ip, int port)
            {
                Socket socket = null;
                try
                {
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    IAsyncResult pending = socket.BeginConnect(IPAddress.Parse(ip), port, null, null);
                    if (!pending.AsyncWaitHandle.WaitOne(ChannelTimeoutMs))
                    {
                        socket.Close();
                        return null;
                    }
                    socket.EndConnect(pending);
                    socket.NoDelay = true;
                    return new Channel(socket);
                }
                catch (Exception)
                {
                    if (socket != null)
                    {
                        socket.Close();
                    }
                    return null;
                }
            }

            /// <summary>
            /// Sends "register:" and returns the camera's answer line ("ok", "denied"), null
            /// when none came within a few seconds.
            /// </summary>
            public string Register(string clientID, string password)
            {
                try
                {
                    Socket.ReceiveTimeout = ChannelTimeoutMs;
                    Socket.Send(Encoding.UTF8.GetBytes("register: " + clientID + "\t" + password + "\n"));
                    byte[] audio;
                    string line = Next(out audio);
                    while (line == null && audio != null)
                    {
                        line = Next(out audio);
                    }
                    Socket.ReceiveTimeout = 0;
                    return line;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            /// <summary>
            /// The next line (without "\n"), or an audio packet's 800 mu-law bytes in audio; null
            /// and no audio when the channel closed.
            /// </summary>
            public string Next(out byte[] audio)
            {
                audio = null;
                while (true)
                {
                    int header = Math.Min(count, AudioHeader.Length);
                    bool audioPrefix = header > 0;
                    for (int i = 0; i < header && audioPrefix; i++)
                    {
                        audioPrefix = buffer[i] == AudioHeader[i];
                    }
                    if (audioPrefix && count >= AudioHeader.Length + AudioSamples)
                    {
                        audio = new byte[AudioSamples];
                        Array.Copy(buffer, AudioHeader.Length, audio, 0, AudioSamples);
                        Consume(AudioHeader.Length + AudioSamples);
                        return null;
                    }
                    if (!audioPrefix)
                    {
                        int newline = Array.IndexOf(buffer, (byte)'\n', 0, count);
                        if (newline >= 0)
                        {
                            string line = Encoding.UTF8.GetString(buffer, 0, newline).TrimEnd('\r');
                            Consume(newline + 1);
                            return line;
                        }
                    }
                    if (count == buffer.Length)
                    {
                        Array.Resize(ref buffer, buffer.Length * 2);
                    }
                    int read = Socket.Receive(buffer, count, buffer.Length - count, SocketFlags.None);
                    if (read <= 0)
                    {
                        return null;
                    }
                    count += read;
                }
            }

            private void Consume(int n)
            {
                Array.Copy(buffer, n, buffer, 0, count - n);
                count -= n;
            }

            public void Close()
            {
                closed = true;
                try
                {
                    Socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                Socket.Close();
            }
        }
    }
}

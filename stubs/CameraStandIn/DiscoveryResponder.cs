// Stand-in for the cameras' discovery service: answers "discover" datagrams on UDP 127.0.0.1:10001
// with one datagram of key=value lines per started camera.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CameraStandIn
{
    public class DiscoveryResponder : IDisposable
    {
        public const int Port = 10001;

        private readonly List<StandInCamera> cameras = new List<StandInCamera>();
        private Socket socket;
        private Thread thread;

        public void Add(StandInCamera camera)
        {
            lock (cameras) cameras.Add(camera);
        }

        /// <summary>Throws SocketException when the port is taken (another responder runs).</summary>
        public void Start()
        {
            if (socket != null) return;
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                s.Bind(new IPEndPoint(IPAddress.Loopback, Port));
            }
            catch (SocketException)
            {
                s.Close();
                throw;
            }
            socket = s;
            thread = new Thread(() => Serve(s));
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            Socket s = socket;
            socket = null;
            if (s != null)
            {
                s.Close();
                thread.Join(1000); // the socket is closed once the loop ends
            }
        }

        public void Dispose() { Stop(); }

        private void Serve(Socket s)
        {
            byte[] buffer = new byte[512];
            while (socket == s)
            {
                try
                {
                    if (!s.Poll(200000, SelectMode.SelectRead)) continue;
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int n = s.ReceiveFrom(buffer, ref from);
                    if (Encoding.ASCII.GetString(buffer, 0, n).Trim() != "discover") continue;
                    StandInCamera[] list;
                    lock (cameras) list = cameras.ToArray();
                    foreach (StandInCamera camera in list)
                    {
                        if (camera.Running) s.SendTo(Encoding.UTF8.GetBytes(camera.DiscoveryAnswer()), from);
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { return; }
            }
        }
    }
}

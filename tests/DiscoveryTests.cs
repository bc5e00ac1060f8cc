using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using IQDeviceDll;
using NUnit.Framework;
using ObleNex.DraveRel.UI;
using ObleNex.DraveRel.Utils;

namespace DraveRel.Tests
{
    /// <summary>
    /// The discovery replacement reading camera answers that Finder then uses as they are: the
    /// licence bytes go to Finder.IsDraveRelLicensed, the MAC to Util.GetMACString.
    /// </summary>
    [TestFixture]
    public class DiscoveryTests
    {
        [Test]
        public void AnswerWithoutLicenceReadsUnlicensedAndAnswerWithoutMacIsDropped()
        {
            string saved = Environment.GetEnvironmentVariable("IQDEVICE_DISCOVERY_ADDRESS");
            // A hand-made camera on another loopback address, so a running stand-in does not answer.
            using (UdpClient camera = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 10001)))
            {
                camera.Client.ReceiveTimeout = 5000;
                Thread answer = new Thread(() =>
                {
                    IPEndPoint from = null;
                    if (Encoding.ASCII.GetString(camera.Receive(ref from)) != "discover")
                    {
                        return;
                    }
                    foreach (string text in new[] {
                        "name=No licence\nproduct=DS-100\nplatform=100\nmac=02:00:00:00:00:01\nip=127.0.0.1\nhttp=8080\n",
                        "name=No MAC\nproduct=DS-100\nip=127.0.0.1\nhttp=8081\nlicense=40\n" })
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(text);
                        camera.Send(bytes, bytes.Length, from);
                    }
                });
                answer.Start();
                try
                {
                    Environment.SetEnvironmentVariable("IQDEVICE_DISCOVERY_ADDRESS", "127.0.0.2");
                    ulong handle;
                    uint count;
                    Assert.AreEqual(ERROR_CODE.SUCCESS, IQDeviceApi.InitDiscovery(out handle));
                    Assert.AreEqual(ERROR_CODE.SUCCESS, IQDeviceApi.DiscoverCameras(handle, out count));
                    Assert.AreEqual(1, count, "the answer without a MAC is no camera");
                    DEVICE_INFO info = new DEVICE_INFO();
                    Assert.AreEqual(ERROR_CODE.SUCCESS, IQDeviceApi.GetCameraProperties(handle, 0, ref info));
                    Assert.AreEqual("No licence", info.name);
                    Assert.AreEqual("02:00:00:00:00:01", Util.GetMACString(info.macAddr));
                    Assert.AreEqual(Util.IPStringToInt("127.0.0.1"), info.ipAddr);
                    MethodInfo licensed = typeof(Finder).GetMethod("IsDraveRelLicensed", BindingFlags.NonPublic | BindingFlags.Static);
                    Assert.IsFalse((bool)licensed.Invoke(null, new object[] { info.licenseBytes }));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("IQDEVICE_DISCOVERY_ADDRESS", saved);
                    answer.Join(6000);
                }
            }
        }
    }
}

/*
 * Checks Camera.CheckDraveRelLicense against two local servers. One is a StandInCamera whose
 * licence bytes are changed between calls. The other is a bare TCP listener that accepts and drops
 * each connection, so the number of tries and the total time of the check can be measured.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CameraStandIn;
using NUnit.Framework;
using ObleNex.DraveRel;

namespace DraveRel.Tests
{
    /// <summary>
    /// Issue 3: the camera's licence check.
    /// </summary>
    [TestFixture]
    public class CameraTests
    {
        /// <summary>
        /// Builds a Camera aimed at the loopback address on the given HTTP port; the tests set only
        /// the address and the port before calling the licence check.
        /// </summary>
        static Camera At(int port)
        {
            Camera c = new Camera(null);
            c.IpAddressStr = "127.0.0.1";
            c.HttpPort = port;
            return c;
        }

        [Test]
        public void Licence_Bit6OfTheFirstByte()
        {
            using (StandInCamera s = new StandInCamera("Front door", "pw", null))
            {
                s.Start();
                Camera c = At(s.HttpPort);
                Assert.IsFalse(c.CheckDraveRelLicense(), "the stand-in as started is not licensed");
                // Only bit 6 of the first byte decides. 0x40 sets it. 0xBF sets every bit but that
                // one, so the check is false. 0x00 0x40 puts the bit in the second byte, which is
                // ignored.
                s.LicenseBytes = new byte[] { 0x40 };
                Assert.IsTrue(c.CheckDraveRelLicense());
                s.LicenseBytes = new byte[] { 0xBF, 0xFF };
                Assert.IsFalse(c.CheckDraveRelLicense());
                s.LicenseBytes = new byte[] { 0x00, 0x40 };
                Assert.IsFalse(c.CheckDraveRelLicense());
            }
        }

        [Test]
        public void Licence_RetriesFromSettingsWhileNoAnswer_ThenFalse()
        {
            // A "camera" that takes each connection and drops it without an answer.
            TcpListener mute = new TcpListener(IPAddress.Loopback, 0);
            mute.Start();
            int accepted = 0;
            // Counts each accepted connection; once mute.Stop() runs in the finally block,
            // AcceptTcpClient throws and the empty catch ends the thread.
            Thread t = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        mute.AcceptTcpClient().Close();
                        Interlocked.Increment(ref accepted);
                    }
                }
                catch (Exception) { }
            });
            // A background thread does not keep the test process alive while it is still blocked
            // in AcceptTcpClient.
            t.IsBackground = true;
            t.Start();
            try
            {
                // App.config: 2 retries, 1 s apart.
                Camera c = At(((IPEndPoint)mute.LocalEndpoint).Port);
                Stopwatch sw = Stopwatch.StartNew();
                Assert.IsFalse(c.CheckDraveRelLicense());
                // Two 1 s waits between three tries come to about 2000 ms; the lower bound leaves
                // 100 ms of slack for the timer.
                Assert.That(sw.ElapsedMilliseconds, Is.InRange(1900, 5000));
                Assert.AreEqual(3, accepted, "one try and two retries");
            }
            finally
            {
                mute.Stop();
            }
        }
    }
}

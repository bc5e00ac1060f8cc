/*
 * Exercises the door release through the access control system. XMLReader.Parse reads a temporary
 * .dcf file into an AccessControl. Camera.ReleaseDoor or AccessControl.SendCommands then sends the
 * Auth line and each command, with its tokens filled in, to a local TCP listener or UDP socket.
 * SetUp creates the file and zeroes the global WaitSecAfterSendCmd setting; TearDown restores that
 * setting and deletes the file. Expected() builds by hand the byte stream that both transports
 * must deliver.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CameraStandIn;
using NUnit.Framework;
using ObleNex.DraveRel;
using ObleNex.DraveRel.Properties;
using ObleNex.DraveRel.UI;

namespace DraveRel.Tests
{
    /// <summary>
    /// Issue 7, the release backends: the .dcf file, the access control system over TCP and UDP.
    /// </summary>
    [TestFixture]
    public class DoorTests
    {
        string dcf;
        /// <summary>
        /// Holds the WaitSecAfterSendCmd value from before the test so TearDown can put it back; it
        /// is kept as object because the settings indexer returns object.
        /// </summary>
        object wait;

        [SetUp]
        public void SetUp()
        {
            dcf = Path.GetTempFileName();
            wait = Settings.Default["WaitSecAfterSendCmd"];
            // Zeroed for every test and restored in TearDown, since Settings.Default is shared by
            // all tests.
            Settings.Default["WaitSecAfterSendCmd"] = 0;
        }

        [TearDown]
        public void TearDown()
        {
            Settings.Default["WaitSecAfterSendCmd"] = wait;
            File.Delete(dcf);
        }

        // The command is long enough for its length byte to be above 127.
        static readonly string LongText = new string('x', 150);

        /// <summary>
        /// Writes one Auth element and two Command elements. The &amp;#13;&amp;#10; character
        /// references decode to CR LF, and the {…} tokens are left for the sender to replace. The
        /// OPEN command asks for a two-byte length prefix and CLOSE has none.
        /// </summary>
        void WriteDcf(string protocol, int port)
        {
            File.WriteAllText(dcf,
                "<?xml version=\"1.0\"?>\n<AccessControl>\n" +
                "  <Protocol>" + protocol + "</Protocol>\n  <IpAddress>127.0.0.1</IpAddress>\n  <Port>" + port + "</Port>\n" +
                "  <UserName>admin</UserName>\n  <Password>secret</Password>\n  <DoorAddress>7</DoorAddress>\n" +
                "  <CommandNumber>42</CommandNumber>\n  <Auth>LOGIN {UserName} {Password}&#13;&#10;</Auth>\n" +
                "  <Command>{PktLen16BitLSB}{PktLen16BitMSB}OPEN {DoorAddress} {CommandNumber} {Source} " + LongText + "</Command>\n" +
                "  <Command>CLOSE {DoorAddress}&#13;&#10;</Command>\n</AccessControl>\n");
        }

        static byte[] Expected()
        {
            List<byte> all = new List<byte>(Encoding.ASCII.GetBytes("LOGIN admin secret\r\n"));
            // {Source} is expected to become DraveRel, {DoorAddress} 7 and {CommandNumber} 42,
            // taken from the file.
            byte[] open = Encoding.ASCII.GetBytes("OPEN 7 42 DraveRel " + LongText);
            // The length counts the two length bytes themselves. "OPEN 7 42 DraveRel " is 19
            // characters; with the 150 x's that makes 169, so length is 171 = 0xAB, sent as LSB
            // 0xAB and then MSB 0x00.
            int length = open.Length + 2;
            all.Add((byte)(length & 0xFF));
            all.Add((byte)(length >> 8));
            all.AddRange(open);
            all.AddRange(Encoding.ASCII.GetBytes("CLOSE 7\r\n"));
            return all.ToArray();
        }

        /// <summary>
        /// A camera registered with the .dcf file, as loaded from DraveRel.xml (not parsed yet).
        /// </summary>
        Camera CameraWithDcf()
        {
            Camera c = new Camera(null);
            c.accessControl = new global::DraveRel.AccessControl();
            c.accessControl.ConnectedToAccessControl = true;
            c.accessControl.FilePath = dcf;
            return c;
        }

        [Test]
        public void Parse_ReadsEveryElementInOrder()
        {
            WriteDcf("udp", 5000);
            global::DraveRel.AccessControl ac = new global::DraveRel.AccessControl();
            ac.FilePath = dcf;
            global::DraveRel.XMLReader.Parse(ac);
            // Parse upper-cases the protocol ("udp" becomes "UDP"), turns the address into an
            // IPAddress and the port into an int, and keeps DoorAddress and CommandNumber as
            // strings.
            Assert.AreEqual(new object[] { "UDP", IPAddress.Loopback, 5000, "admin", "secret", "7", "42", 2 },
                new object[] { ac.Protocol, ac.IpAddress, ac.Port, ac.UserName, ac.Password, ac.DoorAddress, ac.CommandNumber, ac.Commands.Count });
            StringAssert.StartsWith("{PktLen16BitLSB}{PktLen16BitMSB}OPEN", ac.Commands[0]);
            // Commands are stored with their tokens unexpanded but with the character references
            // already decoded to CR LF.
            Assert.AreEqual("CLOSE {DoorAddress}\r\n", ac.Commands[1]);
        }

        [Test]
        public void ReleaseDoor_Tcp_AuthThenCommandsTokensAndLengthBytes()
        {
            // Port 0 lets the OS choose a free port, which is then written into the .dcf.
            TcpListener system = new TcpListener(IPAddress.Loopback, 0);
            system.Start();
            try
            {
                WriteDcf("TCP", ((IPEndPoint)system.LocalEndpoint).Port);
                // ReleaseDoor runs before AcceptTcpClient. The listener is already started, so the
                // connection can wait in its backlog until it is accepted.
                CameraWithDcf().ReleaseDoor();
                byte[] expected = Expected();
                List<byte> got = new List<byte>();
                system.Server.ReceiveTimeout = 5000;
                using (TcpClient client = system.AcceptTcpClient())
                {
                    client.ReceiveTimeout = 5000;
                    byte[] buffer = new byte[1024];
                    int n;
                    // TCP may split or merge the sends, so bytes are gathered across reads until
                    // the expected count arrives or the peer closes the stream.
                    while (got.Count < expected.Length && (n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    {
                        got.AddRange(new ArraySegment<byte>(buffer, 0, n));
                    }
                }
                CollectionAssert.AreEqual(expected, got);
            }
            finally
            {
                system.Stop();
            }
        }

        [Test]
        public void ReleaseDoor_Udp_OneDatagramPerPacket()
        {
            using (UdpClient system = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // With a receive timeout, a datagram that never arrives makes Receive throw
                // instead of hanging.
                system.Client.ReceiveTimeout = 5000;
                WriteDcf("UDP", ((IPEndPoint)system.Client.LocalEndPoint).Port);
                CameraWithDcf().ReleaseDoor();
                IPEndPoint from = null;
                List<byte> got = new List<byte>();
                got.AddRange(system.Receive(ref from));
                // The first datagram must hold the authentication line alone, so each packet
                // travels as its own datagram; the next two are OPEN and CLOSE.
                Assert.AreEqual("LOGIN admin secret\r\n", Encoding.ASCII.GetString(got.ToArray()));
                got.AddRange(system.Receive(ref from));
                got.AddRange(system.Receive(ref from));
                CollectionAssert.AreEqual(Expected(), got);
            }
        }

        [Test]
        public void Unreachable_System_IsLoggedNotThrown()
        {
            Harness.ResetFiles();
            // Port 1 on loopback is used as an address where no access control system is expected
            // to answer.
            WriteDcf("TCP", 1);
            global::DraveRel.AccessControl ac = new global::DraveRel.AccessControl();
            ac.FilePath = dcf;
            global::DraveRel.XMLReader.Parse(ac);
            // SendCommands must return normally; the failure shows only as a log line that names
            // the address and port.
            ac.SendCommands();
            StringAssert.Contains("Error sending to the access control system at 127.0.0.1:1", File.ReadAllText(global::DraveRel.Logger.LogFile));
        }
    }
}

/*
 * Drives the Finder window through Harness against StandInCamera HTTP servers, with one shared
 * DiscoveryResponder answering discovery for the cameras marked discoverable. Each test starts the
 * cameras it needs, then starts Finder and calls its private click handlers by name. It reads
 * Finder's state back from private fields: the listViewCameras rows, the status strip and the
 * cameras dictionary keyed by MAC string. Saved cameras are prepared by writing
 * Harness.UserCamerasFile before Finder starts. TearDown exits Finder first and then stops the
 * responder and every camera.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CameraStandIn;
using NUnit.Framework;
using ObleNex.DraveRel;
using ObleNex.DraveRel.UI;
using ObleNex.DraveRel.Utils;

namespace DraveRel.Tests
{
    /// <summary>
    /// Issue 3: finding cameras by discovery and by address, deleting them, their web page, and the
    /// saved cameras at start.
    /// </summary>
    [TestFixture]
    public class FindTests
    {
        Finder finder;
        List<StandInCamera> cameras = new List<StandInCamera>();
        /// <summary>
        /// Created by the first discoverable camera and shared by the rest; it stays null while no
        /// camera in the test is discoverable.
        /// </summary>
        DiscoveryResponder responder;

        [SetUp]
        public void SetUp()
        {
            Harness.ResetFiles();
            // Writes a preferences file, since these tests register no handler for the first-start
            // client ID dialog.
            Harness.WritePreferences();
        }

        [TearDown]
        public void TearDown()
        {
            if (finder != null)
            {
                Harness.Exit(finder);
                finder = null;
            }
            if (responder != null)
            {
                responder.Stop();
                responder = null;
            }
            cameras.ForEach(c => c.Stop());
            cameras.Clear();
        }

        StandInCamera Camera(string name, bool licensed, bool discoverable, string generalPassword = null)
        {
            StandInCamera camera = new StandInCamera(name, "door", generalPassword);
            if (licensed)
            {
                camera.LicenseBytes = new byte[] { 0x40 };
            }
            camera.Start();
            cameras.Add(camera);
            if (discoverable)
            {
                if (responder == null)
                {
                    responder = new DiscoveryResponder();
                    responder.Start();
                }
                responder.Add(camera);
            }
            return camera;
        }

        ListView List()
        {
            return (ListView)Harness.Field(finder, "listViewCameras");
        }

        string[][] Rows()
        {
            // Each row becomes an array of its sub-item texts, column by column, so whole rows can
            // be compared at once.
            return List().Items.Cast<ListViewItem>()
                .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
        }

        string StatusText()
        {
            return ((StatusStrip)Harness.Field(finder, "Status")).Items[0].Text;
        }

        [Test]
        public void RefreshListsLicensedCamerasOnly()
        {
            StandInCamera front = Camera("Front door", true, true, "general");
            Camera("Unlicensed", false, true);
            finder = Harness.StartFinder();
            // Only the licensed camera is listed; the unlicensed one also answers discovery but
            // gets no row. The columns are name, model, MAC, address, registration status and one
            // empty column.
            CollectionAssert.AreEqual(new[] { new[] { "Front door", "DS-100", front.MacString, "127.0.0.1", "Not registered", "" } }, Rows());

            StandInCamera back = Camera("Back door", true, true);
            // Back door became discoverable only after Finder started, so a refresh is needed to
            // list it. The status text changes at once and returns to Ready when the search ends.
            Harness.Call(finder, "buttonRefresh_Click", null, EventArgs.Empty);
            Assert.AreEqual("Searching for cameras...", StatusText());
            Assert.IsTrue(Harness.Pump(() => StatusText() == "Ready", 10000));
            // Compared as equivalent rather than equal, because the code does not fix the order of
            // the rows after a refresh.
            CollectionAssert.AreEquivalent(new[] { "Front door", "Back door" }, Rows().Select(r => r[0]).ToArray());
            // The Camera kept by Finder takes its HTTP port from the discovery answer.
            Assert.AreEqual(back.HttpPort, finder_Camera(back.MacString).HttpPort);
        }

        Camera finder_Camera(string mac)
        {
            // Throws KeyNotFoundException when Finder holds no camera with that MAC.
            return ((Dictionary<string, Camera>)Harness.Field(finder, "cameras"))[mac];
        }

        List<string> AddRemote(string host, int port, string generalPassword)
        {
            List<string> messages = new List<string>();
            // The handler is registered before the click, because the click shows DialogAddRemote
            // modally and does not return until the dialog is closed.
            Harness.OnModal<DialogAddRemote>(d =>
            {
                d.hostNameRemote.Text = host;
                d.textBoxPort.Text = port.ToString();
                d.txtGeneralPassword.Text = generalPassword;
                d.DialogResult = DialogResult.OK;
            });
            // Collects the text of each message box shown during the click and answers it; the
            // timer is stopped once the click returns.
            Timer answering = Harness.AnswerMessageBoxes(messages);
            Harness.Call(finder, "buttonAddRemote_Click", null, EventArgs.Empty);
            answering.Stop();
            return messages;
        }

        [Test]
        public void AddRemoteAddsOnlyALicensedReachableNewCamera()
        {
            finder = Harness.StartFinder();
            StandInCamera remote = Camera("Remote gate", true, false);
            StandInCamera unlicensed = Camera("Remote shed", false, false);
            StandInCamera guarded = Camera("Guarded", true, false, "general");

            // A host name is accepted: the row shows the loopback address, and the camera is
            // flagged as remote.
            CollectionAssert.IsEmpty(AddRemote("localhost", remote.HttpPort, ""));
            CollectionAssert.AreEqual(new[] { new[] { "Remote gate", "DS-100", remote.MacString, "127.0.0.1", "Not registered", "" } }, Rows());
            Assert.IsTrue(finder_Camera(remote.MacString).InfoEx.bRemote);

            // Three refusals, each with one message: the same camera added again by address, an
            // unlicensed camera, and a port where nothing listens.
            foreach (int port in new[] { remote.HttpPort, unlicensed.HttpPort, FreePort() })
            {
                List<string> messages = AddRemote("127.0.0.1", port, "");
                Assert.AreEqual(1, messages.Count, "port " + port);
                StringAssert.Contains("Unable to locate remote camera!", messages[0]);
            }
            // A camera guarded by a general password is added when that password is given and is
            // marked as protected, which brings the list to two rows.
            CollectionAssert.IsEmpty(AddRemote("127.0.0.1", guarded.HttpPort, "general"));
            Assert.AreEqual(2, List().Items.Count);
            Assert.IsTrue(finder_Camera(guarded.MacString).GeneralProtectionOn);
        }

        static int FreePort()
        {
            // The port is released at once, so nothing listens there, though another process could
            // take it later.
            System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Test]
        public void DeleteRemovesTheCameraFromTheListAndTheSavedFile()
        {
            finder = Harness.StartFinder();
            StandInCamera remote = Camera("Remote gate", true, false);
            AddRemote("127.0.0.1", remote.HttpPort, "");
            Camera c = finder_Camera(remote.MacString);
            // With the password set the connection succeeds, and the saved cameras file then holds
            // the camera's MAC.
            c.InfoEx.DraveRelPassword = "door";
            Assert.IsTrue(c.OpenConnection(false));
            StringAssert.Contains(remote.MacString, File.ReadAllText(Harness.UserCamerasFile));

            List().Items[0].Selected = true;
            // Delete acts on the row selected just before.
            Harness.Call(finder, "buttonDeleteRemote_Click", null, EventArgs.Empty);
            Assert.AreEqual(0, List().Items.Count);
            Assert.IsFalse(((Dictionary<string, Camera>)Harness.Field(finder, "cameras")).ContainsKey(remote.MacString));
            // A missing file also counts as the camera not being saved.
            Assert.IsFalse(File.Exists(Harness.UserCamerasFile) && File.ReadAllText(Harness.UserCamerasFile).Contains(remote.MacString));
            Harness.Exit(finder);
            finder = null;
            // Checked again after Exit, so the deleted camera must not come back when Finder shuts
            // down.
            Assert.IsFalse(File.Exists(Harness.UserCamerasFile) && File.ReadAllText(Harness.UserCamerasFile).Contains(remote.MacString));
        }

        [Test]
        public void WebPageOpensTheSelectedCamerasAddressWithTheHostsBrowser()
        {
            Camera("Front door", true, true);
            finder = Harness.StartFinder();
            // The first click happens with nothing selected and must return without an exception.
            Harness.Call(finder, "buttonWebPage_Click", null, EventArgs.Empty);
            List().Items[0].Selected = true;
            // No browser is installed here: the code's Process.Start ends in Win32Exception, which
            // the program's thread exception handler reports.
            Assert.Throws<Win32Exception>(() => Harness.Call(finder, "buttonWebPage_Click", null, EventArgs.Empty));
        }

        [Test]
        public void SavedCamerasInitialiseOnTheirOwnThreadsWithoutBlocking()
        {
            StandInCamera saved = Camera("Saved door", true, false);
            StandInCamera gone = Camera("Gone door", true, false);
            // The port is read before Stop, so the saved entry points at a port that no longer
            // answers.
            int goneHttpPort = gone.HttpPort;
            gone.Stop();
            WriteSavedCameras(Tuple.Create(saved.Name, saved.MacString, saved.HttpPort), Tuple.Create(gone.Name, gone.MacString, goneHttpPort));

            Stopwatch watch = Stopwatch.StartNew();
            finder = Harness.StartFinder();
            // StartFinder must return quickly even though one saved camera cannot be reached.
            Assert.Less(watch.ElapsedMilliseconds, 3000, "the window does not wait for the cameras");
            Assert.IsTrue(Harness.Pump(() => finder_Camera(saved.MacString).Status == CameraStatus.Connected, 10000));
            // The unreachable camera is still loaded from the file, with its password recovered
            // from the saved credentials.
            Assert.AreEqual("door", finder_Camera(gone.MacString).InfoEx.DraveRelPassword);

            watch = Stopwatch.StartNew();
            Harness.Exit(finder);
            finder = null;
            // Exit must also return within 3 s while that camera is unreachable.
            Assert.Less(watch.ElapsedMilliseconds, 3000, "Exit does not wait for an unreachable camera");
            StringAssert.Contains(gone.MacString, File.ReadAllText(Harness.UserCamerasFile), "a registered camera stays saved");
        }

        static void WriteSavedCameras(params Tuple<string, string, int>[] saved)
        {
            Directory.CreateDirectory(Harness.UserFolder);
            using (StreamWriter w = new StreamWriter(Harness.UserCamerasFile))
            {
                w.WriteLine("<DraveRel>");
                foreach (Tuple<string, string, int> s in saved)
                {
                    // A throwaway Camera with the password "door" produces the Credentials value
                    // through EncryptCredentials, so every saved entry carries the same password.
                    Camera c = new Camera(null);
                    c.InfoEx.DraveRelPassword = "door";
                    // The placeholders fill in the name, MAC, HTTP port and credentials; the other
                    // attributes are fixed, with IsCameraConnected set to true.
                    w.WriteLine("<camera Name=\"{0}\" Model=\"DS-100\" ProductCode=\"100\" MAC=\"{1}\" IP=\"127.0.0.1\" HttpPort=\"{2}\" Credentials=\"{3}\" Onhours=\"false\" IsRemote=\"false\" Left=\"0\" Top=\"0\" Width=\"0\" Height=\"0\" IsCameraConnected=\"true\" IsAccessControl=\"false\" />",
                        s.Item1, s.Item2, s.Item3, c.EncryptCredentials());
                }
                w.WriteLine("</DraveRel>");
            }
        }

        [Test]
        public void DiscoveryRefreshesAKnownCameraInPlaceKeepingItsPassword()
        {
            StandInCamera moved = Camera("New name", true, true);
            // The saved entry has the old name and an unused port, so only the discovery answer
            // can supply the new name and port.
            WriteSavedCameras(Tuple.Create("Old name", moved.MacString, FreePort()));
            // The MAC string must survive a round trip through Util's byte conversion, so the
            // string written to the file is already in the form Util produces.
            Assert.AreEqual(moved.MacString, Util.GetMACString(Util.MACStringToBytes(moved.MacString)));

            finder = Harness.StartFinder();
            Camera c = finder_Camera(moved.MacString);
            Assert.IsTrue(Harness.Pump(() => c.Status == CameraStatus.Connected, 10000));
            // The same Camera object is updated in place rather than replaced, so the password it
            // loaded from the saved file survives.
            Assert.AreSame(c, finder_Camera(moved.MacString));
            Assert.AreEqual(moved.HttpPort, c.HttpPort);
            Assert.AreEqual("New name", c.Name);
            Assert.AreEqual("door", c.InfoEx.DraveRelPassword);
        }
    }
}

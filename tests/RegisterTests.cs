using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CameraStandIn;
using NUnit.Framework;
using ObleNex.DraveRel;
using ObleNex.DraveRel.Properties;
using ObleNex.DraveRel.UI;

namespace DraveRel.Tests
{
    /// <summary>
    /// Issue 4: Connect, statuses, reconnect, unregister and the saved registrations, driven
    /// through Finder's handlers with the camera stand-in.
    /// </summary>
    [TestFixture]
    public class RegisterTests
    {
        /// <summary>
        /// Null unless a test starts Finder through Harness; tests that create Finder themselves
        /// dispose it.
        /// </summary>
        Finder finder;
        List<StandInCamera> standIns = new List<StandInCamera>();
        /// <summary>
        /// Holds the text of each message box that boxes closed during the test.
        /// </summary>
        List<string> messages = new List<string>();
        Timer boxes;

        [SetUp]
        public void SetUp()
        {
            Harness.ResetFiles();
            Harness.WritePreferences();
            // Started before each test, because connect errors and load warnings appear as message
            // boxes that would otherwise block the pump.
            boxes = Harness.AnswerMessageBoxes(messages);
        }

        [TearDown]
        public void TearDown()
        {
            if (finder != null)
            {
                Harness.Exit(finder);
                finder = null;
            }
            foreach (StandInCamera s in standIns)
            {
                s.Dispose();
            }
            standIns.Clear();
            // Stopped after Finder exits, so boxes raised while closing are still answered.
            boxes.Stop();
            messages.Clear();
        }

        internal static StandInCamera LicensedStandIn(List<StandInCamera> list, string name, string generalPassword = null)
        {
            // The DraveRel password is "pw-" plus the name, so "Front door" gives "pw-Front door",
            // which the tests pass to Connect.
            StandInCamera s = new StandInCamera(name, "pw-" + name, generalPassword);
            s.LicenseBytes = new byte[] { 0x40 };
            s.Start();
            list.Add(s);
            return s;
        }

        // The stand-in as a remote camera, through Finder's own AddRemoteCamera.
        internal static Camera AddRemote(Finder f, StandInCamera s)
        {
            Camera c = new Camera(f);
            // Marked remote before Finder adds it.
            c.InfoEx.bRemote = true;
            c.IpAddressStr = "127.0.0.1";
            c.HttpPort = s.HttpPort;
            Harness.Call(f, "AddRemoteCamera", c);
            return c;
        }

        // Selects the camera, clicks Connect (offered) and answers DialogRegister.
        internal static void Connect(Finder f, Camera c, string password, bool always, bool relay)
        {
            Select(f, c);
            Button register = (Button)Harness.Field(f, "buttonRegister");
            // The button reads Connect only for a selected camera that is not registered, so a
            // second Connect also needs the camera to be unregistered.
            Assert.IsTrue(register.Enabled && register.Text == "Connect", "Connect offered");
            // Registered before the click, because buttonRegister_Click shows DialogRegister
            // modally and blocks until the dialog closes.
            Harness.OnModal<global::DraveRel.DialogRegister>(d =>
            {
                d.txtDraveRelPassword.Text = password;
                // Checking Always is what later loads back as triggerAlertAlways true.
                d.radioButtonAlways.Checked = always;
                // Chooses relay through the camera.
                d.connCamera.Checked = relay;
                Harness.Call(d, "buttonOK_Click", null, EventArgs.Empty);
            });
            Harness.Call(f, "buttonRegister_Click", null, EventArgs.Empty);
        }

        static ListViewItem Select(Finder f, Camera c)
        {
            ListView list = (ListView)Harness.Field(f, "listViewCameras");
            foreach (ListViewItem item in list.Items)
            {
                // Selects only the item whose Tag is this camera and clears every other item, so
                // the handlers act on that camera alone.
                item.Selected = item.Tag == c;
            }
            // Throws if the camera has no item in the list.
            return list.SelectedItems[0];
        }

        static bool WaitStatus(Camera c, CameraStatus status, int timeoutMs)
        {
            return Harness.Pump(() => c.Status == status, timeoutMs);
        }

        static string SavedCredentials(string file, string mac)
        {
            // A missing file returns null, just as a missing camera does, so tests can assert "not
            // saved" either way.
            if (!File.Exists(file))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // Finds the entry by a MAC written like "02:AB:03:04:05:06".
            XmlElement e = (XmlElement)doc.SelectSingleNode("/DraveRel/camera[@MAC='" + mac + "']");
            return e == null ? null : e.GetAttribute("Credentials");
        }

        [Test]
        public void Connect_ConnectsAndSavesEncryptedCredentials_BothFiles()
        {
            StandInCamera s = LicensedStandIn(standIns, "Front door");
            finder = Harness.StartFinder();
            Camera c = AddRemote(finder, s);
            Connect(finder, c, "pw-Front door", false, true);

            Assert.AreEqual(CameraStatus.Connected, c.Status);
            Assert.IsTrue(s.WaitForLine("register: Default", 2000));
            foreach (string file in new string[] { Harness.UserCamerasFile, Harness.AdminCamerasFile })
            {
                string credentials = SavedCredentials(file, s.MacString);
                Assert.IsNotNull(credentials, file);
                // The plain password must not appear anywhere in either file.
                StringAssert.DoesNotContain("pw-Front", File.ReadAllText(file));
                Camera back = new Camera(finder);
                // Decrypting the saved attribute must give the password back, which shows that it
                // is stored encrypted.
                back.DecryptCredentials(credentials);
                Assert.AreEqual("pw-Front door", back.InfoEx.DraveRelPassword);
            }
        }

        // General protection on, no general password given: the OIDs still answer.
        [Test]
        public void Connect_WrongPassword_SaysSoStaysUnregisteredUnsaved_ThenRightPasswordConnects()
        {
            StandInCamera s = LicensedStandIn(standIns, "Back door", "general");
            finder = Harness.StartFinder();
            Camera c = AddRemote(finder, s);
            // Connects with a wrong DraveRel password and without relay.
            Connect(finder, c, "wrong", false, false);

            Assert.AreEqual(CameraStatus.NotRegistered, c.Status);
            // Waits because the refusal is shown through a message box that the timer picks up on
            // a later tick.
            Assert.IsTrue(Harness.Pump(() => messages.Exists(m => m.Contains("refused the DraveRel password")), 3000));
            Assert.IsNull(SavedCredentials(Harness.UserCamerasFile, s.MacString));
            // Works on the same camera, because NotRegistered keeps the button offering Connect.
            Connect(finder, c, "pw-Back door", false, false);
            Assert.AreEqual(CameraStatus.Connected, c.Status);
        }

        [Test]
        public void Hours_AlwaysShowsY_OnHoursOnlyFollowsTheCamera()
        {
            StandInCamera always = LicensedStandIn(standIns, "Gate");
            StandInCamera onHours = LicensedStandIn(standIns, "Door");
            finder = Harness.StartFinder();
            Camera a = AddRemote(finder, always);
            Camera h = AddRemote(finder, onHours);
            Connect(finder, a, "pw-Gate", true, false);
            Connect(finder, h, "pw-Door", false, false);
            // Column 5 shows "Y" for a camera registered with Always.
            Assert.AreEqual("Y", Select(finder, a).SubItems[5].Text);

            always.SetHours(false);
            onHours.SetHours(false);
            // The status is set before the list is updated on the UI thread: wait for the list.
            Assert.IsTrue(Harness.Pump(() => Select(finder, h).SubItems[4].Text == Resources.OffHours, 3000));
            // The Always camera ignores the camera's hours and stays Connected.
            Assert.AreEqual(CameraStatus.Connected, a.Status);
            onHours.SetHours(true);
            Assert.IsTrue(WaitStatus(h, CameraStatus.Connected, 3000));
        }

        [Test]
        public void StandInStopped_ReconnectingThenLost_ReconnectOnceBack_AlsoAfterAuthFailed()
        {
            StandInCamera s = LicensedStandIn(standIns, "Porch");
            finder = Harness.StartFinder();
            Camera c = AddRemote(finder, s);
            Connect(finder, c, "pw-Porch", false, false);
            Assert.AreEqual(CameraStatus.Connected, c.Status);

            // App.config: two licence retries one second apart.
            int port = s.HttpPort;
            s.Stop();
            Assert.IsTrue(WaitStatus(c, CameraStatus.Reconnecting, 3000));
            // Waits up to 6 seconds for the retries to run out.
            Assert.IsTrue(WaitStatus(c, CameraStatus.ConnectionLost, 6000));
            // Losing the connection does not remove a registered camera from the saved file.
            Assert.IsNotNull(SavedCredentials(Harness.UserCamerasFile, s.MacString), "a registered camera stays saved");

            s.Start(port);
            // The camera is still selected from Connect, and Reconnect completes inside the
            // handler, so the status is checked right away.
            Harness.Call(finder, "buttonRegister_Click", null, EventArgs.Empty);
            Assert.AreEqual(CameraStatus.Connected, c.Status);

            // Refused on a reconnect: AuthFailed, and Reconnect tries again.
            c.InfoEx.DraveRelPassword = "wrong";
            s.Stop();
            s.Start(port);
            // Waits up to 6 seconds for the refused reconnect to set AuthFailed.
            Assert.IsTrue(WaitStatus(c, CameraStatus.AuthFailed, 6000));
            c.InfoEx.DraveRelPassword = "pw-Porch";
            Harness.Call(finder, "buttonRegister_Click", null, EventArgs.Empty);
            Assert.AreEqual(CameraStatus.Connected, c.Status);
        }

        [Test]
        public void Unregister_NotRegisteredAndForgotten()
        {
            StandInCamera s = LicensedStandIn(standIns, "Garage");
            finder = Harness.StartFinder();
            Camera c = AddRemote(finder, s);
            Connect(finder, c, "pw-Garage", false, false);
            Assert.IsNotNull(SavedCredentials(Harness.UserCamerasFile, s.MacString));

            Select(finder, c);
            Harness.Call(finder, "buttonUnregister_Click", null, EventArgs.Empty);

            Assert.AreEqual(CameraStatus.NotRegistered, c.Status);
            Assert.IsNull(c.InfoEx.DraveRelPassword);
            Assert.IsTrue(s.WaitForLine("unregister", 2000));
            Assert.IsNull(SavedCredentials(Harness.UserCamerasFile, s.MacString));
            Assert.IsNull(SavedCredentials(Harness.AdminCamerasFile, s.MacString));
        }

        [Test]
        public void Restart_RegisteredCameraComesBackAndReconnects()
        {
            StandInCamera s = LicensedStandIn(standIns, "Side door");
            finder = Harness.StartFinder();
            Connect(finder, AddRemote(finder, s), "pw-Side door", true, false);
            Harness.Exit(finder);

            // The new Finder must load the registration from the files it saved when it exited.
            finder = Harness.StartFinder();
            Dictionary<string, Camera> cameras = (Dictionary<string, Camera>)Harness.Field(finder, "cameras");
            Assert.IsTrue(cameras.ContainsKey(s.MacString));
            Camera c = cameras[s.MacString];
            Assert.IsTrue(WaitStatus(c, CameraStatus.Connected, 5000));
            Assert.AreEqual("pw-Side door", c.InfoEx.DraveRelPassword);
            Assert.IsTrue(c.InfoEx.triggerAlertAlways);
            // Two registrations: one from Connect and one from the automatic reconnect after the
            // restart.
            Assert.AreEqual(2, s.Received.FindAll(l => l.StartsWith("register:")).Count);
        }

        // Indented as saveConfiguration writes it (the loader skips the node right after the root).
        static void WriteCameras(string file, string cameraXml)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Puts each camera on its own line, so "<camera A/><camera B/>" becomes "<camera A/>\n
            // <camera B/>" between the root tags.
            File.WriteAllText(file, "<DraveRel>\n  " + cameraXml.Replace("/><", "/>\n  <") + "\n</DraveRel>");
        }

        [Test]
        public void SavedFile_RoundTripsEveryAttribute_LowerCaseBooleans()
        {
            // A temp file gives an access-control path that exists, so the loader keeps the
            // access-control settings.
            string dcf = Path.GetTempFileName();
            // Finder is never shown, so Finder_Load and the search at start do not run.
            Finder f = new Finder();
            Camera c = new Camera(f);
            c.Name = "Hall"; c.Model = "DS-100"; c.ProductCode = 100;
            c.MacAddr = new byte[] { 2, 0xAB, 3, 4, 5, 6 };
            c.IpAddressStr = "127.0.0.1"; c.HttpPort = 8080;
            c.InfoEx.DraveRelPassword = "secret"; c.InfoEx.GeneralPassword = "general";
            c.InfoEx.triggerAlertAlways = true; c.InfoEx.bRemote = false;
            c.Layout.Left = 1; c.Layout.Top = 2; c.Layout.Width = 300; c.Layout.Height = 200;
            c.accessControl = new global::DraveRel.AccessControl();
            c.accessControl.ConnectedToCamera = true;
            c.accessControl.ConnectedToAccessControl = true;
            c.accessControl.FilePath = dcf;
            c.Status = CameraStatus.ConnectionLost;
            ((Dictionary<string, Camera>)Harness.Field(f, "cameras")).Add(c.MacAddressStr, c);
            f.SaveDraveRelConfiguration();

            // The save wrote this file, which the assertions read back.
            string text = File.ReadAllText(Harness.UserCamerasFile);
            StringAssert.Contains("Onhours=\"true\"", text);
            StringAssert.Contains("IsRemote=\"false\"", text);
            StringAssert.Contains("IsCameraConnected=\"true\"", text);
            StringAssert.DoesNotContain("secret", text);

            Finder g = new Finder();
            Harness.Call(g, "LoadDraveRelConfiguration");
            // The bytes { 2, 0xAB, 3, 4, 5, 6 } produce the key "02:AB:03:04:05:06", in upper-case
            // two-digit hex joined by colons.
            Camera b = ((Dictionary<string, Camera>)Harness.Field(g, "cameras"))["02:AB:03:04:05:06"];
            // ProductCode is compared as 100u because the property is unsigned.
            Assert.AreEqual(new object[] { "Hall", "DS-100", 100u, "127.0.0.1", 8080, "secret", "general", true, false, 1, 2, 300, 200, true, true, dcf },
                new object[] { b.Name, b.Model, b.ProductCode, b.IpAddressStr, b.HttpPort, b.InfoEx.DraveRelPassword, b.InfoEx.GeneralPassword,
                    b.InfoEx.triggerAlertAlways, b.InfoEx.bRemote, b.Layout.Left, b.Layout.Top, b.Layout.Width, b.Layout.Height,
                    b.accessControl.ConnectedToCamera, b.accessControl.ConnectedToAccessControl, b.accessControl.FilePath });
            f.Dispose();
            g.Dispose();
            File.Delete(dcf);
        }

        [Test]
        public void Load_UserEntryOverridesMachineWide_MissingDcfClearsAccessControl()
        {
            // A null Finder is enough here, because the camera is used only to encrypt
            // credentials.
            Camera enc = new Camera(null);
            enc.InfoEx.DraveRelPassword = "pw";
            string credentials = enc.EncryptCredentials();
            WriteCameras(Harness.AdminCamerasFile,
                "<camera Name=\"Admin\" MAC=\"02:00:00:00:00:01\" Credentials=\"" + credentials + "\" />" +
                "<camera Name=\"Other\" MAC=\"02:00:00:00:00:02\" IsAccessControl=\"true\" accessControlXmlFile=\"/nonexistent/door.dcf\" />");
            // The user file repeats MAC 01 under a different name, so the test can show which
            // entry wins.
            WriteCameras(Harness.UserCamerasFile, "<camera Name=\"User\" MAC=\"02:00:00:00:00:01\" Credentials=\"" + credentials + "\" />");

            Finder f = new Finder();
            Harness.Call(f, "LoadDraveRelConfiguration");
            Dictionary<string, Camera> cameras = (Dictionary<string, Camera>)Harness.Field(f, "cameras");
            // Two cameras: entries are merged by MAC, so the two 01 entries count once.
            Assert.AreEqual(2, cameras.Count);
            Assert.AreEqual("User", cameras["02:00:00:00:00:01"].Name);
            Assert.AreEqual("pw", cameras["02:00:00:00:00:01"].InfoEx.DraveRelPassword);
            // The missing file turns the access-control connection off, even though the saved
            // entry had it on.
            Assert.IsFalse(cameras["02:00:00:00:00:02"].accessControl.ConnectedToAccessControl);
            Assert.IsTrue(messages.Exists(m => m.Contains("/nonexistent/door.dcf")));
            f.Dispose();
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CameraStandIn;
using NUnit.Framework;
using ObleNex.DraveRel;
using ObleNex.DraveRel.UI;

namespace DraveRel.Tests
{
    /// <summary>
    /// Issue 5 (incoming call: notification and the popup) and the popup's side of issue 7 (the
    /// password asked before the door opens).
    /// </summary>
    [TestFixture]
    public class PopupTests
    {
        internal const string Password = "door-pw";

        private StandInCamera standIn;
        /// <summary>
        /// Stays null until a test calls Register, and TearDown only exits Finder when it is set.
        /// </summary>
        private Finder finder;

        [SetUp]
        public void SetUp()
        {
            // Deletes the preferences, both camera lists and the log, so nothing saved by an
            // earlier test is loaded by this Finder.
            Harness.ResetFiles();
            // The third argument is null here, while RegisterTests passes a general password in
            // that place.
            standIn = new StandInCamera("Front door", Password, null);
            standIn.LicenseBytes = new byte[] { 0x40 };
            standIn.Start();
        }

        [TearDown]
        public void TearDown()
        {
            if (finder != null)
            {
                // Iterates over a copy, because closing a popup removes it from ActiveStream, as
                // the closing test asserts.
                foreach (ImageStream popup in new List<ImageStream>(finder.ActiveStream))
                {
                    popup.Close();
                }
                Harness.Exit(finder);
                finder = null;
            }
            // Runs whether or not a test ever created Finder.
            standIn.Dispose();
        }

        /// <summary>
        /// Starts the program with the given preferences and registers the stand-in as Finder's
        /// Register does (a remote camera, relay through the camera).
        /// </summary>
        internal static Camera Register(StandInCamera standIn, out Finder finder, Action<UserPreferences> preferences)
        {
            // A null action saves the defaults with IsFirstRun false.
            Harness.WritePreferences(preferences);
            // StartFinder returns only after the search at start has ended, so the added camera
            // does not race with it.
            finder = Harness.StartFinder();
            Camera c = new Camera(finder);
            c.IpAddressStr = "127.0.0.1";
            c.HttpPort = standIn.HttpPort;
            Harness.Call(finder, "AddRemoteCamera", c);
            // An AccessControl connected to the camera is what makes the popup offer Open door.
            c.accessControl = new global::DraveRel.AccessControl();
            c.accessControl.ConnectedToCamera = true;
            c.InfoEx.DraveRelPassword = Password;
            // False means ringing follows the camera's hours, and OffHoursCameraIgnoresTrigger
            // relies on that.
            c.InfoEx.triggerAlertAlways = false;
            Assert.IsTrue(c.OpenConnection(false), "registered");
            return c;
        }

        /// <summary>
        /// Rings the stand-in and returns the popup that opens.
        /// </summary>
        internal static ImageStream Ring(StandInCamera standIn, Finder finder)
        {
            standIn.Ring();
            // Requires exactly one popup; it fails after 5 seconds if none opens or if a second
            // one is also open.
            Assert.IsTrue(Harness.Pump(() => finder.ActiveStream.Count == 1 && finder.ActiveStream[0].Visible, 5000), "popup opened");
            return finder.ActiveStream[0];
        }

        private static Timer BlinkTimer(Finder f)
        {
            return (Timer)Harness.Field(f, "blinkTimer");
        }

        [Test]
        public void RingShowsPopupWithChangingFramesOnTopAndBlinks()
        {
            Camera camera = Register(standIn, out finder, null);
            ImageStream popup = Ring(standIn, finder);

            Assert.AreEqual("DraveRel - Front door", popup.Text);
            Assert.IsTrue(popup.TopMost, "WindowOnFocus puts the popup on top");
            Assert.IsTrue(BlinkTimer(finder).Enabled, "tray icon blinks");

            // The multipart stream's frames arrive as images and replace each other.
            PictureBox picture = (PictureBox)Harness.Field(Harness.Field(popup, "userControlMJpegStreaming"), "pictureBoxImage");
            Assert.IsTrue(Harness.Pump(() => picture.Image != null, 5000), "first frame");
            Image first = picture.Image;
            // Compares object references, so this passes only once a new Image object replaces the
            // first one.
            Assert.IsTrue(Harness.Pump(() => picture.Image != first, 5000), "next frame");
            Assert.AreEqual(320, picture.Image.Width);
            // A disposed System.Drawing Image throws ArgumentException from Width, so this proves
            // the old frame was disposed when it was replaced.
            Assert.Throws<ArgumentException>(() => first.Width.ToString(), "the replaced frame is released");
        }

        [Test]
        public void StreamWaitsForAStoppedCameraAndResumesWhenItIsBack()
        {
            Register(standIn, out finder, null);
            ImageStream popup = Ring(standIn, finder);
            PictureBox picture = (PictureBox)Harness.Field(Harness.Field(popup, "userControlMJpegStreaming"), "pictureBoxImage");
            Assert.IsTrue(Harness.Pump(() => picture.Image != null, 5000), "first frame");
            int port = standIn.HttpPort;
            standIn.Stop();
            // Gives the stream a second to notice the dropped connection before the last frame is
            // taken.
            Harness.Pump(() => false, 1000);
            Image last = picture.Image;
            standIn.Start(port);
            // Allows 10 seconds, which is longer than the other waits, for the stream to reconnect
            // and deliver a new frame.
            Assert.IsTrue(Harness.Pump(() => picture.Image != last, 10000), "frames resume");
        }

        [Test]
        public void WithoutWindowOnFocusAndNotificationsThePopupJustOpens()
        {
            Register(standIn, out finder, p => { p.WindowOnFocus = false; p.EnableNotification = false; });
            ImageStream popup = Ring(standIn, finder);

            Assert.IsFalse(popup.TopMost);
            Assert.IsFalse(BlinkTimer(finder).Enabled, "no blinking");
        }

        [Test]
        public void ClosingStoresLayoutStopsStreamAndBlinkingAndNextPopupUsesIt()
        {
            Camera camera = Register(standIn, out finder, null);
            ImageStream popup = Ring(standIn, finder);
            // The popup's streaming control reads frames on this worker.
            BackgroundWorker worker = StreamWorker(popup);
            // Waits until the stream is running, so the close below is shown to stop a live
            // stream.
            Assert.IsTrue(Harness.Pump(() => worker.IsBusy, 2000));
            popup.Bounds = new Rectangle(40, 50, 500, 420);
            Harness.Pump(() => false, 200);
            // Reads the bounds back after pumping, so the comparisons use what the form applied
            // rather than the rectangle that was requested.
            Rectangle bounds = popup.Bounds;

            Harness.Call(popup, "buttonClose_Click", null, EventArgs.Empty);
            Assert.IsTrue(Harness.Pump(() => finder.ActiveStream.Count == 0 && !worker.IsBusy, 3000), "closed, stream stopped");
            Assert.IsFalse(BlinkTimer(finder).Enabled, "blinking stopped");
            Assert.AreEqual(bounds.Width, camera.Layout.Width);
            string saved = File.ReadAllText(Harness.AdminCamerasFile);
            // For bounds (40, 50, 500, 420), this expects Left="40" Top="50" Width="500"
            // Height="420" in the machine-wide camera file.
            StringAssert.Contains("Left=\"" + bounds.Left + "\" Top=\"" + bounds.Top + "\" Width=\"" + bounds.Width + "\" Height=\"" + bounds.Height + "\"", saved);

            popup = Ring(standIn, finder);
            Assert.AreEqual(bounds, popup.Bounds, "the next popup takes the stored layout");
        }

        [Test]
        public void PopupClosesItselfAfterTimeoutUnlessCloseManually()
        {
            // ReadPreferences takes any number of seconds: one keeps the test short.
            Register(standIn, out finder, p => p.PopupTimeOutSeconds = 1);
            ImageStream popup = Ring(standIn, finder);
            // Allows 4 seconds for a one-second timeout to dispose the popup and remove it from
            // ActiveStream.
            Assert.IsTrue(Harness.Pump(() => popup.IsDisposed && finder.ActiveStream.Count == 0, 4000), "closed by the timeout");
            // The second Register starts another Finder with new preferences, so the first one is
            // exited and the files are reset.
            Harness.Exit(finder);

            Harness.ResetFiles();
            // A value of -1 stands for Close manually, so timerClose must not run.
            Register(standIn, out finder, p => p.PopupTimeOutSeconds = -1);
            popup = Ring(standIn, finder);
            Assert.IsFalse(((Timer)Harness.Field(popup, "timerClose")).Enabled, "Close manually");
        }

        [Test]
        public void BalloonClickRestoresPopups()
        {
            // The popup opens not topmost, so the TopMost asserted below comes from the balloon
            // click itself.
            Register(standIn, out finder, p => p.WindowOnFocus = false);
            ImageStream popup = Ring(standIn, finder);
            popup.WindowState = FormWindowState.Minimized;
            // Lets the minimize take effect before the balloon handler runs.
            Harness.Pump(() => false, 100);

            Harness.Call(finder, "notifyIcon_BalloonTipClicked", null, EventArgs.Empty);
            Assert.AreEqual(FormWindowState.Normal, popup.WindowState);
            Assert.IsTrue(popup.TopMost);
            Assert.IsFalse(BlinkTimer(finder).Enabled);
        }

        [Test]
        public void OffHoursCameraIgnoresTrigger()
        {
            Camera camera = Register(standIn, out finder, null);
            standIn.SetHours(false);
            Assert.IsTrue(Harness.Pump(() => camera.Status == CameraStatus.OffHours, 3000));
            standIn.Ring();
            // Gives a popup 1.5 seconds to appear, so the count of zero that follows is
            // meaningful.
            Harness.Pump(() => finder.ActiveStream.Count > 0, 1500);
            Assert.AreEqual(0, finder.ActiveStream.Count);
            Assert.IsFalse(BlinkTimer(finder).Enabled);
        }

        [Test]
        public void PasswordOnReleaseOpensOnlyWithTheRightPassword()
        {
            Register(standIn, out finder, p => p.PasswordRequiredOnRelease = true);
            ImageStream popup = Ring(standIn, finder);
            Button openDoor = (Button)Harness.Field(popup, "buttonOpenDoor");
            Assert.IsTrue(openDoor.Visible, "relay through the camera offers Open door");
            List<string> seen = new List<string>();
            // Records the text of each message box and closes it; the finally block stops it so it
            // cannot outlive the test.
            Timer boxes = Harness.AnswerMessageBoxes(seen);
            try
            {
                // An empty box keeps the dialog open; then a wrong password releases nothing.
                bool keptOpen = false;
                // Registered before the click, because PerformClick blocks in the dialog's modal
                // loop and only the timer inside that loop can answer it.
                Harness.OnModal<global::DraveRel.DialogDraveRelPassword>(d =>
                {
                    Harness.Call(d, "buttonOK_Click", null, EventArgs.Empty);
                    // Captured after the first OK with the box still empty.
                    keptOpen = d.Visible && d.DialogResult == DialogResult.None;
                    ((TextBox)Harness.Field(d, "txtDraveRelPassword")).Text = "wrong";
                    Harness.Call(d, "buttonOK_Click", null, EventArgs.Empty);
                });
                openDoor.PerformClick();
                Assert.IsTrue(keptOpen, "empty password keeps the dialog open");
                Assert.IsTrue(Harness.Pump(() => seen.Count == 1, 3000), "message shown");
                StringAssert.Contains("Wrong DraveRel password", seen[0]);
                Assert.IsFalse(standIn.WaitForLine("relay: open", 500), "wrong password releases nothing");

                // A second handler is needed for the dialog that the next click opens, because
                // OnModal fires only once.
                Harness.OnModal<global::DraveRel.DialogDraveRelPassword>(d =>
                {
                    ((TextBox)Harness.Field(d, "txtDraveRelPassword")).Text = Password;
                    Harness.Call(d, "buttonOK_Click", null, EventArgs.Empty);
                });
                openDoor.PerformClick();
                Assert.IsTrue(standIn.WaitForLine("relay: open", 3000), "right password releases");
                // Still one message, so the right password raised no new box.
                Assert.AreEqual(1, seen.Count);
            }
            finally
            {
                boxes.Stop();
            }
        }

        /// <summary>
        /// Returns the worker that the popup's streaming control reads frames on.
        /// </summary>
        internal static BackgroundWorker StreamWorker(ImageStream popup)
        {
            return (BackgroundWorker)Harness.Field(Harness.Field(popup, "userControlMJpegStreaming"), "imageStreamWorker");
        }
    }
}

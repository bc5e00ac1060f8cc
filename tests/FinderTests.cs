/*
 * Tests Finder's start-up, tray icon, menus and preferences. Most tests run in process through
 * Harness, which starts and exits Finder, answers modal dialogs registered beforehand with
 * OnModal, and reaches private handlers and fields by name. Preferences are checked by reading
 * Harness.PreferencesFile with a fresh UserPreferences, not taken from Finder's memory. One test
 * runs the built DraveRel.exe twice under mono and looks for its window with xdotool; another
 * writes to the Run key under HKLM and restores what it found. SetUp resets the files, so each
 * test starts as a first start unless it writes preferences itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;
using ObleNex.DraveRel;
using ObleNex.DraveRel.UI;

namespace DraveRel.Tests
{
    /// <summary>
    /// Issue 2: the start, the tray, the Finder window's menus and the preferences.
    /// </summary>
    [TestFixture]
    public class FinderTests
    {
        /// <summary>
        /// The Finder under test. TearDown exits it if the test did not; tests that exit it
        /// themselves set it to null.
        /// </summary>
        Finder finder;

        [SetUp]
        public void SetUp()
        {
            Harness.ResetFiles();
        }

        [TearDown]
        public void TearDown()
        {
            if (finder != null)
            {
                Harness.Exit(finder);
                finder = null;
            }
        }

        static UserPreferences SavedPreferences()
        {
            // Reads the file afresh, so the result shows what was written to disk.
            UserPreferences p = new UserPreferences();
            p.ReadPreferences(Harness.PreferencesFile);
            return p;
        }

        [Test]
        public void FirstStartAsksForTheClientIdOnce()
        {
            bool finderShownDuringDialog = false;
            Harness.OnModal<DialogClientID>(d =>
            {
                // Records whether Finder is already visible while the client ID dialog is up.
                finderShownDuringDialog = Application.OpenForms.OfType<Finder>().Single().Visible;
                d.textBoxClientID.Text = "Reception PC";
                d.DialogResult = DialogResult.OK;
            });
            finder = Harness.StartFinder();
            Assert.IsTrue(finderShownDuringDialog);
            Assert.AreEqual("Reception PC", SavedPreferences().ClientID);
            Assert.IsFalse(SavedPreferences().IsFirstRun);
            // Exiting writes the preferences, and the second start reads them back.
            Harness.Exit(finder);

            bool askedAgain = false;
            // Registered only to notice a second prompt; it would cancel the dialog if one
            // appeared.
            Harness.OnModal<DialogClientID>(d => { askedAgain = true; d.DialogResult = DialogResult.Cancel; });
            finder = Harness.StartFinder();
            // Pumps messages for 300 ms, so a dialog posted after start-up would have time to
            // show.
            Harness.Pump(() => false, 300);
            Assert.IsFalse(askedAgain);
            Assert.AreEqual("Reception PC", finder.ClientID);
        }

        [Test]
        public void FirstStartCancelledKeepsTheDefaultIdAndClearsFirstRun()
        {
            // Cancel discards the typed text and leaves the ID as Default, yet the first-run flag
            // is still cleared.
            Harness.OnModal<DialogClientID>(d => { d.textBoxClientID.Text = "ignored"; d.DialogResult = DialogResult.Cancel; });
            finder = Harness.StartFinder();
            Assert.AreEqual("Default", SavedPreferences().ClientID);
            Assert.IsFalse(SavedPreferences().IsFirstRun);
        }

        [Test]
        public void TrayIconDoubleClickAndOpenShowTheWindow()
        {
            Harness.WritePreferences();
            finder = Harness.StartFinder();
            finder.Hide();
            // A left double-click on the tray icon shows the window and restores it to Normal.
            Harness.Call(finder, "notifyIcon_MouseDoubleClick", null, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
            Assert.IsTrue(finder.Visible);
            Assert.AreEqual(FormWindowState.Normal, finder.WindowState);

            finder.Hide();
            Harness.Call(finder, "toolStripMenuItemOpenFinder_Click", null, EventArgs.Empty);
            Assert.IsTrue(finder.Visible);

            ContextMenuStrip menu = (ContextMenuStrip)Harness.Field(finder, "contextMenuStrip");
            // The tray menu's items in order; the same strip is also the NotifyIcon's context
            // menu.
            CollectionAssert.AreEqual(new[] { "Open", "Preferences...", "About", "Exit", "Help" },
                menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
            Assert.AreSame(menu, ((NotifyIcon)Harness.Field(finder, "notifyIcon")).ContextMenuStrip);
        }

        [Test]
        public void SecondStartShowsTheFirstInstancesWindow()
        {
            Harness.WritePreferences();
            // Runs the built program from the test output folder instead of the in-process Finder,
            // because a second start needs two separate processes.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DraveRel.exe");
            Process first = StartProgram(exe);
            try
            {
                // The log line shows that the first instance has finished starting; after that its
                // window must be hidden, leaving only the tray icon.
                Assert.IsTrue(Harness.Pump(() => File.Exists(Logger.LogFile) && File.ReadAllText(Logger.LogFile).Contains("DraveRel started."), 20000));
                Assert.IsTrue(Harness.Pump(() => VisibleFinderWindows().Length == 0, 10000), "the program goes to the tray");

                Process second = StartProgram(exe);
                // The second process must end by itself within 20 s and make the first show its
                // window, while the first keeps running.
                Assert.IsTrue(second.WaitForExit(20000), "the second start ends by itself");
                Assert.IsTrue(Harness.Pump(() => VisibleFinderWindows().Length > 0, 10000), "the first instance shows its window");
                Assert.IsFalse(first.HasExited);
            }
            finally
            {
                // The first instance runs until it is killed, so it is stopped here whatever the
                // outcome.
                if (!first.HasExited)
                {
                    first.Kill();
                }
            }
        }

        static Process StartProgram(string exe)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"");
            info.UseShellExecute = false;
            // MONO_IOMAP=all makes mono map Windows-style paths and letter case onto the host file
            // system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        static string[] VisibleFinderWindows()
        {
            // Lists the ids of visible windows whose title is DraveRel, a space and a digit, one
            // id per line. Standard output is read before WaitForExit so the call cannot block on
            // a full pipe.
            ProcessStartInfo info = new ProcessStartInfo("xdotool", "search --onlyvisible --name \"^DraveRel [0-9]\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Empty entries are dropped, so no match gives a zero-length array.
                return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Test]
        public void CloseAndMinimizeHideToTheTrayAndExitSaves()
        {
            Harness.WritePreferences();
            finder = Harness.StartFinder();
            finder.ShowFinderWindow();
            // Close only hides the window to the tray; the form is not disposed.
            finder.Close();
            Assert.IsFalse(finder.IsDisposed);
            Assert.IsFalse(finder.Visible);

            finder.ShowFinderWindow();
            Harness.Call(finder, "mainMenuClose_Click", null, EventArgs.Empty);
            Assert.IsFalse(finder.IsDisposed);
            Assert.IsFalse(finder.Visible);

            ((UserPreferences)Harness.Field(finder, "userPreferences")).ClientID = "changed in memory";
            File.Delete(Harness.PreferencesFile);
            Harness.Exit(finder);
            Assert.IsTrue(finder.IsDisposed);
            Assert.IsFalse(((NotifyIcon)Harness.Field(finder, "notifyIcon")).Visible, "no tray icon left behind");
            Assert.AreEqual("changed in memory", SavedPreferences().ClientID);
            finder = null;
        }

        [Test]
        public void PreferencesOkSavesEveryFieldAndCancelSavesNothing()
        {
            // Starts with non-default ClientID, EnableListen and timeout, so the dialog can be
            // checked for showing the saved values.
            Harness.WritePreferences(p => { p.ClientID = "Desk"; p.EnableListen = false; p.PopupTimeOutSeconds = 30; });
            finder = Harness.StartFinder();
            bool shownAsSaved = false;
            Harness.OnModal<Preferences>(d =>
            {
                // The dialog must open with the saved values, with EnableTalk at its default of
                // true, before any box is changed.
                shownAsSaved = d.ClientId == "Desk" && d.EnableTalk && !d.EnableListen && d.PopupTimeoutSeconds == 30;
                Check(d, "checkBoxOnRelease", true);
                Check(d, "checkBoxEnableTalk", false);
                Check(d, "checkBoxEnableListen", true);
                Check(d, "checkBoxOnFocus", false);
                Check(d, "checkBoxBlinkTip", false);
                ComboBox combo = (ComboBox)Harness.Field(d, "comboPopupCloseOptions");
                // The last entry of the popup close options is saved as a timeout of -1, both in
                // the file and in Finder.
                combo.SelectedIndex = combo.Items.Count - 1;
                d.DialogResult = DialogResult.OK;
            });
            Harness.Call(finder, "toolStripMenuItemPreferences_Click", null, EventArgs.Empty);
            Assert.IsTrue(shownAsSaved);
            UserPreferences saved = SavedPreferences();
            Assert.AreEqual("Desk", saved.ClientID);
            Assert.IsTrue(saved.PasswordRequiredOnRelease);
            Assert.IsFalse(saved.EnableTalk);
            Assert.IsTrue(saved.EnableListen);
            Assert.IsFalse(saved.WindowOnFocus);
            Assert.IsFalse(saved.EnableNotification);
            Assert.AreEqual(-1, saved.PopupTimeOutSeconds);
            Assert.AreEqual(-1, finder.PopupTimeOutSeconds);

            // A snapshot that shows Cancel writes nothing.
            string before = File.ReadAllText(Harness.PreferencesFile);
            Harness.OnModal<Preferences>(d => { Check(d, "checkBoxEnableTalk", true); d.DialogResult = DialogResult.Cancel; });
            // The settings menu's opening handler runs first, as the menu would run it before its
            // item is clicked.
            Harness.Call(finder, "mainMenuSettings_DropDownOpening", null, EventArgs.Empty);
            Harness.Call(finder, "toolStripMenuItemPreferences_Click", null, EventArgs.Empty);
            Assert.AreEqual(before, File.ReadAllText(Harness.PreferencesFile));
            // Finder's in-memory EnableTalk also stays false from the earlier OK; the cancelled
            // dialog's true is not taken.
            Assert.IsFalse(finder.EnableTalk);
        }

        [Test]
        public void StartAutomaticallyWritesAndDeletesTheRunValueWhereTheRunKeyExists()
        {
            const string Run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            // Remembers whether the Run key existed, so the finally block deletes the key only if
            // this test created it.
            bool existed = Registry.LocalMachine.OpenSubKey(Run) != null;
            RegistryKey run = Registry.LocalMachine.CreateSubKey(Run);
            try
            {
                Harness.WritePreferences();
                finder = Harness.StartFinder();
                // Each pass captures its own autoStart for the modal handler. When checked, the
                // DraveRel value is the executable path; when unchecked, the value is removed and
                // GetValue returns null.
                foreach (bool autoStart in new[] { true, false })
                {
                    Harness.OnModal<Preferences>(d => { Check(d, "checkBoxStartAutomatically", autoStart); d.DialogResult = DialogResult.OK; });
                    Harness.Call(finder, "toolStripMenuItemPreferences_Click", null, EventArgs.Empty);
                    Assert.AreEqual(autoStart ? Application.ExecutablePath : null, Registry.LocalMachine.OpenSubKey(Run).GetValue("DraveRel"));
                }
            }
            finally
            {
                // Passing false lets the delete succeed even when the value is already gone.
                run.DeleteValue("DraveRel", false);
                if (!existed)
                {
                    Registry.LocalMachine.DeleteSubKey(Run, false);
                }
            }
        }

        /// <summary>
        /// Sets a private check box on the open dialog, found by its field name.
        /// </summary>
        static void Check(Form form, string checkBox, bool value)
        {
            ((CheckBox)Harness.Field(form, checkBox)).Checked = value;
        }

        [Test]
        public void AboutShowsTheNameAndVersion()
        {
            Harness.WritePreferences();
            finder = Harness.StartFinder();
            string shown = null;
            Harness.OnModal<DialogAbout>(d =>
            {
                // The texts of all the About box's controls are joined, so the name and version
                // can be found wherever they appear.
                shown = string.Join(" ", d.Controls.Cast<Control>().Select(c => c.Text).ToArray());
                // Closing the modal dialog lets the click return.
                d.Close();
            });
            Harness.Call(finder, "toolStripMenuItemAbout_Click", null, EventArgs.Empty);
            StringAssert.Contains("DraveRel", shown);
            StringAssert.Contains(typeof(Finder).Assembly.GetName().Version.ToString(), shown);
        }

        [Test]
        public void ColumnClickSortsTheListByThatColumn()
        {
            Harness.WritePreferences();
            finder = Harness.StartFinder();
            ListView list = (ListView)Harness.Field(finder, "listViewCameras");
            list.Items.Add(new ListViewItem(new[] { "Back door", "DS-100", "00:00:00:00:00:02", "10.0.0.9" }));
            list.Items.Add(new ListViewItem(new[] { "Gate", "DS-100", "00:00:00:00:00:03", "10.0.0.1" }));
            list.Items.Add(new ListViewItem(new[] { "Armory", "DS-100", "00:00:00:00:00:01", "10.0.0.5" }));
            Harness.Call(finder, "listViewCameras_ColumnClick", null, new ColumnClickEventArgs(3));
            CollectionAssert.AreEqual(new[] { "Gate", "Armory", "Back door" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
            Harness.Call(finder, "listViewCameras_ColumnClick", null, new ColumnClickEventArgs(0));
            CollectionAssert.AreEqual(new[] { "Armory", "Back door", "Gate" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
        }

        [Test]
        public void HelpWithoutHelpFileEndsInTheCodesMessage()
        {
            Harness.WritePreferences();
            finder = Harness.StartFinder();
            List<string> seen = new List<string>();
            Timer answering = Harness.AnswerMessageBoxes(seen);
            // With no help file, the handler shows exactly one message box, which the timer
            // answers so the call can return.
            Harness.Call(finder, "toolStripMenuItemHelp_Click", null, EventArgs.Empty);
            answering.Stop();
            Assert.AreEqual(1, seen.Count);
            StringAssert.Contains("Help file does not exist.", seen[0]);
        }

        [Test]
        public void PreferencesReadingRules()
        {
            UserPreferences p = new UserPreferences();
            p.ReadPreferences(Harness.PreferencesFile);
            // With no file, the reader keeps the defaults.
            Assert.IsTrue(p.IsFirstRun, "a missing file keeps the defaults");
            Assert.AreEqual(UserPreferences.DefaultPopupTimeoutSeconds, p.PopupTimeOutSeconds);

            Directory.CreateDirectory(Harness.CommonFolder);
            // ClientID and PasswordOnDoorRelease come before the bad FirstRun value and are read;
            // "True" with a capital letter parses. EnableTalk and PopupTimeoutSeconds come after
            // it and are never applied, so EnableTalk stays true and the timeout stays at its
            // default.
            File.WriteAllText(Harness.PreferencesFile, "<DraveRelPreferences><ClientID>Hall</ClientID><PasswordOnDoorRelease>True</PasswordOnDoorRelease>"
                + "<FirstRun>maybe</FirstRun><EnableTalk>false</EnableTalk><PopupTimeoutSeconds>10</PopupTimeoutSeconds></DraveRelPreferences>");
            p = new UserPreferences();
            p.ReadPreferences(Harness.PreferencesFile);
            Assert.AreEqual("Hall", p.ClientID);
            Assert.IsTrue(p.PasswordRequiredOnRelease);
            Assert.IsTrue(p.IsFirstRun, "a bad boolean stops the reading");
            Assert.IsTrue(p.EnableTalk);
            Assert.AreEqual(UserPreferences.DefaultPopupTimeoutSeconds, p.PopupTimeOutSeconds);

            // A timeout of 0 is not kept: it is read as 5.
            File.WriteAllText(Harness.PreferencesFile, "<DraveRelPreferences><PopupTimeoutSeconds>0</PopupTimeoutSeconds></DraveRelPreferences>");
            p = new UserPreferences();
            p.ReadPreferences(Harness.PreferencesFile);
            Assert.AreEqual(5, p.PopupTimeOutSeconds);
        }
    }
}

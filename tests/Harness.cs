using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ObleNex.DraveRel;
using ObleNex.DraveRel.UI;

namespace DraveRel.Tests
{
    /// <summary>
    /// Shared test helpers: the program's files, Finder as the program creates it, the UI pump and
    /// the dialogs a test answers.
    /// </summary>
    public static class Harness
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static readonly string CommonFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ObleNex\DraveRel");
        public static readonly string UserFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"ObleNex\DraveRel");
        public static readonly string PreferencesFile = Path.Combine(CommonFolder, "DraveRelPreferences.config");
        public static readonly string AdminCamerasFile = Path.Combine(CommonFolder, "DraveRel.xml");
        public static readonly string UserCamerasFile = Path.Combine(UserFolder, "DraveRel.xml");

        public static void ResetFiles()
        {
            foreach (string f in new string[] { PreferencesFile, AdminCamerasFile, UserCamerasFile, Logger.LogFile })
            {
                if (File.Exists(f))
                {
                    File.Delete(f);
                }
            }
        }

        /// <summary>
        /// Saves preferences as a configured program has them (FirstRun false), with the test's changes.
        /// </summary>
        public static void WritePreferences(Action<UserPreferences> change = null)
        {
            Directory.CreateDirectory(CommonFolder);
            UserPreferences p = new UserPreferences();
            p.IsFirstRun = false;
            if (change != null)
            {
                change(p);
            }
            p.SavePreferences(PreferencesFile);
        }

        /// <summary>
        /// Creates Finder as SingleInstanceApplication does and shows it, so that Finder_Load runs,
        /// then waits for the search at start to end.
        /// </summary>
        public static Finder StartFinder()
        {
            Finder finder = new Finder();
            finder.Show();
            Pump(() => !((System.ComponentModel.BackgroundWorker)Field(finder, "myWorker")).IsBusy, 10000);
            return finder;
        }

        public static void Exit(Finder finder)
        {
            if (!finder.IsDisposed)
            {
                Call(finder, "toolStripMenuItemClose_Click", null, EventArgs.Empty);
            }
            Pump(() => false, 50);
        }

        public static bool Pump(Func<bool> until, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (true)
            {
                Application.DoEvents();
                if (until())
                {
                    return true;
                }
                if (DateTime.Now > end)
                {
                    return false;
                }
                System.Threading.Thread.Sleep(10);
            }
        }

        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, Any).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, Any).GetValue(target);
        }

        /// <summary>
        /// Once a form of type T is open, runs act on it on the UI thread; works inside a modal loop.
        /// </summary>
        public static void OnModal<T>(Action<T> act) where T : Form
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f is T && f.Visible)
                    {
                        timer.Stop();
                        timer.Dispose();
                        act((T)f);
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Closes every message box that opens from now on and records its text in seen; Stop with
        /// the returned timer.
        /// </summary>
        public static Timer AnswerMessageBoxes(List<string> seen)
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType().Name == "MessageBoxForm" && f.Visible)
                    {
                        seen.Add(MessageBoxText(f));
                        f.DialogResult = DialogResult.OK;
                        f.Close();
                        return;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        static string MessageBoxText(Form box)
        {
            foreach (FieldInfo fi in box.GetType().GetFields(Any))
            {
                if (fi.FieldType == typeof(string) && fi.Name.IndexOf("text", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return box.Text + ": " + fi.GetValue(box);
                }
            }
            return box.Text;
        }
    }
}

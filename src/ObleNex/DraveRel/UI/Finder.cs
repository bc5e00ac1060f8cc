/*
 * Keeps a tray-resident window that finds licensed cameras on the network, lists them and lets an
 * administrator connect, reconnect, unregister, add or delete them. Every camera lives in one
 * dictionary keyed by its MAC string. On load that dictionary is filled first from the saved XML
 * camera files (system-wide, then per-user), and a background discovery run then merges in what
 * the network reports; the list view is rebuilt from the dictionary each time. Cameras report back
 * through UpdateCamera, StartNotify and StopNotify from other threads, and these re-enter
 * themselves on the UI thread with Invoke. A plain close only hides the window; ExitDraveRel or a
 * session end sets bForceClose, so the close goes through and saves the camera files, the
 * preferences file and the autostart Run value.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Net;
using ObleNex.DraveRel.Utils;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using ObleNex.DraveRel.Properties;
using System.Xml;
using DraveRel;

namespace ObleNex.DraveRel.UI
{
    public partial class Finder : System.Windows.Forms.Form
    {

        #region Fields

        /// <summary>
        /// Per-user camera list under the user's Documents folder. It is written on every save and
        /// read after the system-wide file, so its entries override that file's entries for the
        /// same MAC.
        /// </summary>
        readonly string DraveRelFile;
        /// <summary>
        /// System-wide camera list under common application data. It is written only when running
        /// as administrator and is read first on load.
        /// </summary>
        readonly string AdminDraveRelFile;
        /// <summary>
        /// Preferences for all users, stored next to AdminDraveRelFile; read in the constructor and
        /// written by SaveSettings.
        /// </summary>
        readonly string PreferencesFile;
        /// <summary>
        /// Threads started in Finder_Load to run Camera.Initialize. Finder_FormClosing joins each
        /// one, so every close, even one that only hides the window, waits for all of them.
        /// </summary>
        private List<Thread> threadPool = new List<Thread>();

        #endregion

        #region Public Members

        /// <summary>
        /// When true, Finder_FormClosing lets the form close and saves state instead of cancelling
        /// and hiding to the tray. ExitDraveRel and WndProc set it.
        /// </summary>
        public bool bForceClose;
        /// <summary>
        /// Stream windows that notifyIcon_BalloonTipClicked restores; the first entry is also made
        /// TopMost.
        /// </summary>
        public List<ImageStream> ActiveStream = new List<ImageStream>();

        #endregion

        #region Data

        const int OPTION_DRAVEREL = 6;
        /// <summary>
        /// Windows message sent when the session is ending, for example at logoff or shutdown;
        /// WndProc watches for it.
        /// </summary>
        const int WM_QUERYENDSESSION = 0x11;

        /// <summary>
        /// 0 means no discovery handle exists yet; see FindDraveRelCameras.
        /// </summary>
        private ulong HandleSearch = 0;
        /// <summary>
        /// Every known camera, keyed by MacAddressStr. Loading, discovery, adding and deleting all
        /// change this dictionary, and PopulateListView and saveConfiguration read it, so a key
        /// must equal its camera's MacAddressStr or lookups and removals miss.
        /// </summary>
        private readonly Dictionary<string, Camera> cameras = new Dictionary<string, Camera>();
        /// <summary>
        /// Cached delegate that UpdateCamera hands to Invoke when it is called off the UI thread.
        /// </summary>
        private readonly UpdateCameraCallback UpdateCamDelegate;

        /// <summary>
        /// Normal tray icon. Both .ico files must sit in the startup folder, because they are
        /// loaded when the form is constructed. StopNotify and blinkTimer_Tick put this one back.
        /// </summary>
        Icon icon = new Icon(Application.StartupPath + "\\DraveRel.ico");
        /// <summary>
        /// Alternate icon that blinkTimer_Tick swaps in on even tick counts to make the tray icon
        /// blink.
        /// </summary>
        Icon icon2 = new Icon(Application.StartupPath + "\\DraveRel2.ico");

        /// <summary>
        /// Cached delegates that let StartNotify and StopNotify re-enter themselves on the UI
        /// thread through Invoke.
        /// </summary>
        StartNotifyDelegate startNotifyDelegate;
        StopNotifyDelegate stopNotifyDelegate;
        /// <summary>
        /// Static, so shared by any Finder instance. tick_count holds the blink ticks left;
        /// StartNotify sets it and blinkTimer_Tick counts it down.
        /// </summary>
        static bool timer_started = false;
        static int tick_count;
        /// <summary>
        /// Help viewer process. ShowHelp starts a new one only when this is null or the previous
        /// one has exited, so at most one viewer it started is open at a time.
        /// </summary>
        System.Diagnostics.Process helpProc = null;

        /// <summary>
        /// In-memory preferences. The read-only properties below read through to it, and
        /// SaveSettings writes it back to PreferencesFile.
        /// </summary>
        private UserPreferences userPreferences;
        #endregion


        #region Constructor
        public Finder()
        {
            InitializeComponent();
            // Must exist before ReadAutoStartFromRegistry, which sets StartAutomatically on it.
            userPreferences = new UserPreferences();
            // Allow only admin users to auto start
            if (IsAdminUser())
            {
                ReadAutoStartFromRegistry();
            }
            // Built once here so UpdateCamera does not allocate a delegate on every cross-thread
            // call.
            UpdateCamDelegate = new UpdateCameraCallback(UpdateCamera);
            // Shared folder for the admin camera file and preferences; the per-user folder below
            // holds the user's own camera file. Each ends in ObleNex\DraveRel under its special
            // folder.
            string CommonLocalAppDataFolder = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        @"ObleNex\DraveRel");
            string AppDataFolder = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        @"ObleNex\DraveRel");
            // CreateDirectory also creates the missing ObleNex parent folder.
            if (!System.IO.Directory.Exists(CommonLocalAppDataFolder))
            {
                System.IO.Directory.CreateDirectory(CommonLocalAppDataFolder);
            }
            if (!System.IO.Directory.Exists(AppDataFolder))
            {
                System.IO.Directory.CreateDirectory(AppDataFolder);
            }
            // Both camera files share the name DraveRel.xml and differ only by folder, so the
            // admin copy and the per-user copy stay separate.
            DraveRelFile = System.IO.Path.Combine(AppDataFolder, "DraveRel.xml");
            AdminDraveRelFile = System.IO.Path.Combine(CommonLocalAppDataFolder, "DraveRel.xml");
            PreferencesFile = System.IO.Path.Combine(CommonLocalAppDataFolder, "DraveRelPreferences.config");
            // Read only after the registry autostart value has been applied to userPreferences.
            userPreferences.ReadPreferences(PreferencesFile);

            // Created once so StartNotify and StopNotify can pass them to Invoke from camera
            // threads.
            startNotifyDelegate = new StartNotifyDelegate(StartNotify);
            stopNotifyDelegate = new StopNotifyDelegate(StopNotify);
        }
        #endregion
     
        #region Private Members
        /// <summary>
        /// Writes to Items[0], the only item in the Status strip (toolStripStatusLbl), and sets the
        /// form cursor, for example a wait cursor while searching.
        /// </summary>
        private void SetStatus(string StatusText, Cursor StatusCursor)
        {
            Status.Items[0].Text = StatusText;
            this.Cursor = StatusCursor;
        }
        /// <summary>
        /// Linear scan of the rows. MACs are compared ignoring case, so "00:40:8C:AA" matches
        /// "00:40:8c:aa". Rows whose Tag is null are skipped, and the method returns null when no
        /// row matches.
        /// </summary>
        private ListViewItem GetListViewItem(Camera c)
        {
            foreach (ListViewItem item in listViewCameras.Items)
            {
                Camera itemCamera = (Camera)item.Tag;
                // Find the camera
                if (itemCamera != null)
                {
                    if (String.Compare(itemCamera.MacAddressStr, c.MacAddressStr, true) == 0)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The list has MultiSelect off, so the first selected item is the only one. Returns null
        /// when nothing is selected, which callers treat as nothing to do.
        /// </summary>
        private Camera GetSelectedCamera()
        {
            if (listViewCameras.SelectedItems.Count > 0)
            {
                Camera camera = (Camera)listViewCameras.SelectedItems[0].Tag;
                return camera;
            }
            return null;
        }

        /// <summary>
        /// Starts discovery on myWorker. isAppStart travels through DoWork as e.Result to
        /// RunWorkerCompleted, which opens connections only when it is true. If a search is already
        /// running, RunWorkerAsync throws; the catch only logs, and the running search later sets
        /// the status back to ready.
        /// </summary>
        private void RefreshList(bool isAppStart)
        {
            try
            {
                SetStatus(ObleNex.DraveRel.Properties.Resources.StatusSearching, Cursors.WaitCursor);
                myWorker.RunWorkerAsync(isAppStart);
            }
            catch(Exception ex)
            {
                Logger.WriteMessage(ex.Message);
            }
        }

        #endregion

        #region User Preferences
        /// <summary>
        /// These properties read userPreferences on every access, so they reflect changes made in
        /// the Preferences dialog without reloading anything.
        /// </summary>
        public bool EnableTalk
        {
            get
            {
                return userPreferences.EnableTalk;
            }
        }

        public bool EnableListen
        {
            get
            {
                return userPreferences.EnableListen;
            }
        }

        public bool PasswordRequiredOnRelease
        {
            get
            {
                return userPreferences.PasswordRequiredOnRelease;
            }
        }

        public bool WindowOnFocus
        {
            get
            {
                return userPreferences.WindowOnFocus;
            }
        }

        public bool EnableNotification
        {
            get
            {
                return userPreferences.EnableNotification;
            }
        }

        public string ClientID
        {
            get
            {
                return userPreferences.ClientID;
            }
        }

        public int PopupTimeOutSeconds
        {
            get
            {
                return userPreferences.PopupTimeOutSeconds;
            }
        }
        #endregion

        // Add DraveRel cameras to the list
        #region Find DraveRel Cameras

        /// <summary>
        /// Add remote camera manually
        /// </summary>
        private void AddRemoteCamera(Camera c)
        {
            //check to see if the camera is DraveRel licensed
            if (c.CheckDraveRelLicense() && c.VerifyRemote() && !cameras.ContainsKey(c.MacAddressStr))
            {
                // Reached only when the license check, the remote check and the duplicate-MAC
                // check all pass, in that order. A camera whose MAC is already in the list gets
                // the same error message as one that cannot be reached.
                c.DraveRelLicensed = true;
                c.InfoEx.bRemote = true;
                cameras.Add(c.MacAddressStr, c);
                // Builds the same six columns as PopulateListView: status starts as not registered
                // and the last column starts empty.
                ListViewItem item = new ListViewItem(
                    new String[]{c.Name, c.Model, c.MacAddressStr, c.IpAddressStr, ObleNex.DraveRel.Properties.Resources.Notregistered,""}
                    );
                item.Tag = c;
                listViewCameras.Items.Add(item);
            }
            else
            {
                MessageBox.Show("Unable to locate remote camera!", "DraveRel Error");
            }
        }

        /// <summary>
        /// Whether the camera is DraveRel licensed
        /// </summary>
        private static bool IsDraveRelLicensed(byte[] licBytes)
        {
            // Tests bit 6 of the license bytes: the byte index is 6 / 8 = 0 and the mask is 1 <<
            // (6 & 7) = 0x40. So licBytes[0] = 0x40 gives true and 0x3F gives false; the array
            // needs at least one element.
            int bit = 7;
            int bits_per_byte = 8;
            return ((licBytes[6 / bits_per_byte] &
                    (1 << (6 & bit))) != 0) ? true : false;
        }

        /// <summary>
        /// Runs on myWorker's thread. It merges a network discovery into cameras: known MACs have
        /// their fields refreshed in place, new devices with the license bit are added as
        /// NotRegistered, and new devices without it are left out. It does not touch the list view;
        /// RunWorkerCompleted repaints that.
        /// </summary>
        private void FindDraveRelCameras()
        {
            // Starting at zero keeps the retry loop going until some pass finds at least one
            // camera.
            uint nCameras = 0;
            IQDeviceDll.ERROR_CODE ec = IQDeviceDll.ERROR_CODE.FAILURE;
            Dictionary<String, Camera> newCameras = new Dictionary<string, Camera>();

            // Initial Discovery Init a couple more times if it reports an error
            for (int i = 0; (i < 2) && (nCameras == 0); ++i)
            {
                // Example: on the first refresh HandleSearch is 0, so InitDiscovery stores a
                // handle. If that pass finds 0 cameras, the second pass reuses the handle through
                // ReinitDiscovery. Every later refresh starts with ReinitDiscovery.
                if (HandleSearch == 0)
                {
                    ec = IQDeviceDll.IQDeviceApi.InitDiscovery(out HandleSearch);
                }
                else
                {
                    ec = IQDeviceDll.IQDeviceApi.ReinitDiscovery(HandleSearch);
                }

                if (ec == IQDeviceDll.ERROR_CODE.SUCCESS)
                {
                    ec = IQDeviceDll.IQDeviceApi.DiscoverCameras(HandleSearch, out nCameras);
                }
            }
            // ec and nCameras describe the last pass only, so cameras are read only when that
            // pass's discovery succeeded.
            if ((nCameras > 0) && (ec == IQDeviceDll.ERROR_CODE.SUCCESS))
            {
                IQDeviceDll.DEVICE_INFO dInfo;
                String strMAC;

                // Devices are addressed by index 0 to nCameras - 1 on the search handle. A failed
                // property read skips only that device.
                for (uint i = 0; i < nCameras; ++i)
                {
                    dInfo = new IQDeviceDll.DEVICE_INFO();
                    ec = IQDeviceDll.IQDeviceApi.GetCameraProperties(HandleSearch, i, ref dInfo);
                    if (ec == IQDeviceDll.ERROR_CODE.SUCCESS)
                    {
                        // This string is the key into cameras and newCameras.
                        strMAC = Util.GetMACString(dInfo.macAddr);

                        bool licensed = IsDraveRelLicensed(dInfo.licenseBytes);

                        // A camera already known, from the config files or an earlier refresh, is
                        // updated in place, so its registration state and connection survive a
                        // refresh; only its name, address, product, port and license flag change.
                        if (cameras.ContainsKey(strMAC))
                        {
                            Camera o = cameras[strMAC];
                            o.Name = dInfo.name;
                            o.IpAddressStr = Util.GetIPString(dInfo.ipAddr);
                            o.ProductCode = dInfo.platform;
                            o.Model = dInfo.product;
                            o.HttpPort = (int)dInfo.httpPort;
                            o.DraveRelLicensed = true;
                        }
                        else
                        {
                            // Unknown devices are added only when their license bit is set.
                            if (licensed)
                            {
                                Camera o = new Camera(this);
                                o.Name = dInfo.name;
                                o.IpAddressStr = Util.GetIPString(dInfo.ipAddr);
                                o.MacAddr = dInfo.macAddr;
                                o.ProductCode = dInfo.platform;
                                o.Model = dInfo.product;
                                o.HttpPort = (int)dInfo.httpPort;
                                // Added to both dictionaries: cameras makes it visible to
                                // PopulateListView, and newCameras limits the follow-up license
                                // probe to this run's additions.
                                cameras.Add(strMAC, o);
                                newCameras.Add(strMAC, o);
                                o.Status = CameraStatus.NotRegistered;
                                o.DraveRelLicensed = true;
                            }
                        }
                    }
                }
            }
            // The second pass asks each newly added camera itself. A camera that fails the check
            // stays in the list as ConnectionLost instead of being removed.
            if (newCameras != null && newCameras.Count > 0)
            {
                foreach (KeyValuePair<String, Camera> kv in newCameras)
                {
                    Camera c = kv.Value;
                    // On connection error, mark this cam from connection lost
                    if (!c.CheckDraveRelLicense())
                    {
                        c.Status = CameraStatus.ConnectionLost;
                        continue;
                    }
                    else
                    {
                        c.DraveRelLicensed = true;
                    }
                    if (c.InfoEx.bRemote)
                    {
                        c.VerifyRemote();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds every row from cameras in dictionary order and replaces the whole list, so the
        /// current selection is cleared.
        /// </summary>
        private void PopulateListView()
        {
            ListViewItem[] items = new ListViewItem[cameras.Count];
            int index = 0;
            foreach (KeyValuePair<String, Camera> kv in cameras)
            {
                Camera c = kv.Value;
                // The column order must match the designer's headers: name, type, MAC, IP, status,
                // 24/7. UpdateCamera writes the status at subitem 4 and the flag at 5. The flag is
                // "Y" only for a Connected camera with triggerAlertAlways set.
                items[index] = new ListViewItem(new String[]{c.Name,
                                                             c.Model,
                                                             c.MacAddressStr,
                                                             c.IpAddressStr,
                                                             GetStatusStr(c.Status),
                                                             c.Status == CameraStatus.Connected && c.InfoEx.triggerAlertAlways ? "Y" : ""});
                items[index].Tag = c;
                index++;
            }
            // Rows are built first and added in one AddRange call, so the list goes from cleared
            // to full in a single step.
            listViewCameras.Items.Clear();
            listViewCameras.Items.AddRange(items);
        }

        /// <summary>
        /// Any status without its own case, such as AuthFailed or 0, shows the not-registered text.
        /// </summary>
        private static String GetStatusStr(CameraStatus status)
        {
            String strStatus;
            switch (status)
            {
                case CameraStatus.Connected:
                    strStatus = ObleNex.DraveRel.Properties.Resources.Connected;
                    break;
                case CameraStatus.NotRegistered:
                    strStatus = ObleNex.DraveRel.Properties.Resources.Notregistered;
                    break;
                case CameraStatus.OffHours:
                    strStatus = ObleNex.DraveRel.Properties.Resources.OffHours;
                    break;
                case CameraStatus.Reconnecting:
                    strStatus = ObleNex.DraveRel.Properties.Resources.Reconnecting;
                    break;
                case CameraStatus.ConnectionLost:
                    strStatus = ObleNex.DraveRel.Properties.Resources.ConnectionLost;
                    break;
                default:
                    strStatus = ObleNex.DraveRel.Properties.Resources.Notregistered;
                    break;
            }
            return strStatus;
        }

        /// <summary>
        /// Update a camera by the unique MAC address
        /// </summary>
        public void UpdateCamera(Camera c)
        {
            // The null check runs before any marshalling, so a null camera throws on the caller's
            // own thread.
            if (c == null)
            {
                throw new System.ArgumentNullException();
            }
            // Cameras call this from their own threads. Off the UI thread the method re-enters
            // itself through Invoke, which blocks the caller until the UI thread has run it.
            if (!InvokeRequired)
            {
                // A camera that is no longer licensed is dropped from the dictionary unless it is
                // Reconnecting, so a reconnect in progress keeps its entry and its row.
                if (!c.DraveRelLicensed && cameras.ContainsKey(c.MacAddressStr))
                {
                    if (c.Status != CameraStatus.Reconnecting)
                    {
                        cameras.Remove(c.MacAddressStr);
                    }
                }
                // The row is found by MAC rather than by reference, so this works even when the
                // row was rebuilt by PopulateListView.
                ListViewItem item = GetListViewItem(c);
                if (item != null)
                {
                    // The row is kept and refreshed when the camera is licensed or reconnecting;
                    // otherwise it is removed from the list.
                    if (c.DraveRelLicensed || c.Status == CameraStatus.Reconnecting)
                    {
                        item.SubItems[4].Text = GetStatusStr(c.Status);
                        // Rows built here and in AddRemoteCamera have six subitems. The else
                        // branch adds the sixth when a row has fewer, so index 5 exists for later
                        // updates.
                        if (item.SubItems.Count >= 6)
                        {
                            item.SubItems[5].Text = (c.Status == CameraStatus.Connected && c.InfoEx.triggerAlertAlways) ? "Y" : "";
                        }
                        else
                        {
                            item.SubItems.Add((c.Status == CameraStatus.Connected && c.InfoEx.triggerAlertAlways) ? "Y" : "");
                        }
                        // Re-running the selection handler updates the button states and the
                        // Connect/Reconnect label for the new status of the selected camera.
                        if (item.Selected)
                        {
                            listViewCameras.Select();
                            listViewCameras_SelectedIndexChanged(null, null);
                        }
                    }
                    else
                    {
                        // DraveRel option is removed
                        listViewCameras.Items.Remove(item);
                    }
                }
            }
            else
            {
                // The same camera object is passed back in; the UI-thread branch above does the
                // work.
                this.Invoke(UpdateCamDelegate, new object[] { c });
            }
        }
        #endregion

        #region Misc
        /// <summary>
        /// The buttons that change registration are enabled only for administrators;
        /// listViewCameras_SelectedIndexChanged refines them per selected camera.
        /// </summary>
        internal void ShowFinderWindow()
        {
            bool isAdmin = IsAdminUser();
            buttonRegister.Enabled = isAdmin;
            buttonUnregister.Enabled = isAdmin;
            buttonAddRemote.Enabled = isAdmin;
            buttonDeleteRemote.Enabled = isAdmin;
            Show();
            WindowState = FormWindowState.Normal;
            // ShowInTaskbar stays false (Finder.resx): changing it recreates the window handle,
            // which under Mono runs Finder_Load again and can hang the message loop.
        }

        #endregion

        #region Finder Form Event Handlers
        /// <summary>
        /// bForceClose is set before the message is passed on, so the FormClosing raised by the
        /// session end saves everything and closes instead of being cancelled into the tray.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_QUERYENDSESSION)
            {
                bForceClose = true;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Order matters: first-run setup, then loading the camera files, then the initialize
        /// threads, the list, discovery, and finally hiding to the tray.
        /// </summary>
        private void Finder_Load(object sender, EventArgs e)
        {
            Assembly thisAndOnlyAssembly = Assembly.GetEntryAssembly();
            Version ver = thisAndOnlyAssembly.GetName().Version;

            this.Text = "DraveRel " + (ver.Revision > 0 ? "B" + ver : ver.ToString(3));

            Logger.WriteMessage("DraveRel started.");
            if (userPreferences.IsFirstRun)
            {
                // A non-admin user cannot complete the first-run setup, so the application exits
                // through ExitDraveRel.
                if (!IsAdminUser())
                {
                    MessageBox.Show(ObleNex.DraveRel.Properties.Resources.NonAdminFirstRun, "Please Configure DraveRel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    toolStripMenuItemClose_Click(null, null);
                }
                else
                {
                    WindowState = FormWindowState.Normal;
                    Show();
                    // If the dialog is cancelled, the old ClientID is kept, but the first run is
                    // still marked done and saved, so the dialog does not come back.
                    DialogClientID dlg = new DialogClientID(userPreferences.ClientID);
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        userPreferences.ClientID = dlg.textBoxClientID.Text;
                    }
                    userPreferences.IsFirstRun = false;
                    SaveSettings();
                }
            }
            // Must come before the loop below and PopulateListView, because both read cameras.
            LoadDraveRelConfiguration();

            foreach (KeyValuePair<String, Camera> kv in cameras)
            {
                Camera c = kv.Value;
                // On load, just initialize the camera in a different thread
                Thread t = new Thread(c.Initialize);
                // Each thread is kept so Finder_FormClosing can join it before the form goes away.
                threadPool.Add(t);
                t.Start();
            }

            PopulateListView();

            // Discovery runs with isAppStart true, so when it completes every licensed camera with
            // a stored password gets OpenConnection.
            RefreshList(true);

            // Runs as soon as RunWorkerAsync returns, so the window is hidden while discovery is
            // still running.
            WindowState = FormWindowState.Minimized;
            Hide();
            ShowInTaskbar = false;

        }
        /// <summary>
        /// The form is disabled while the joins block, so the user cannot act on it during the
        /// wait.
        /// </summary>
        private void Finder_FormClosing(object sender, FormClosingEventArgs e)
        {
            Enabled = false;
            foreach (Thread t in threadPool)
            {
                t.Join();
            }

            // A normal close only hides the window. Only ExitDraveRel or a session end, which set
            // bForceClose, really close and persist the cameras and settings.
            if (!bForceClose)
            {
                // Minimize to system tray
                e.Cancel = true;
                Enabled = true;
                WindowState = FormWindowState.Minimized;
                Hide();
            }
            else
            {
                // Cameras are written before preferences; both run only on a forced close.
                SaveDraveRelConfiguration();
                SaveSettings();
                // Hidden before the form disposes it: under Mono a tray icon disposed while shown is
                // shown again and left to its finalizer, which hangs the process after the loop ends.
                notifyIcon.Visible = false;
            }
        }
        /// <summary>
        /// Minimizing hides the window and leaves only the tray icon. A tray double-click or the
        /// Open menu item brings it back through ShowFinderWindow.
        /// </summary>
        private void Finder_Resize(object sender, EventArgs e)
        {
             if (WindowState == FormWindowState.Minimized)
             {
                 Hide();
             }
        }

        #endregion

        #region Worker Thread
        /// <summary>
        /// Runs on the UI thread because the worker was started from it, so the list view can be
        /// rebuilt here.
        /// </summary>
        private void myWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            PopulateListView();
            bool isAppStart = (bool)e.Result;
            if (isAppStart)
            {
                // On app start, make sure DraveRel channel opens for every camera
                foreach (KeyValuePair<String, Camera> kv in cameras)
                {
                    Camera c = kv.Value;
                    // Logs only whether a password is present, never the password itself.
                    Logger.WriteMessage($"{c.Name} licensed: {c.DraveRelLicensed}, has password: {!String.IsNullOrEmpty(c.InfoEx.DraveRelPassword)}");
                    // Only licensed cameras that already hold a password, in practice ones
                    // restored from a camera file, connect on their own. A manual refresh never
                    // opens connections.
                    if (c.DraveRelLicensed && !String.IsNullOrEmpty(c.InfoEx.DraveRelPassword))
                    {
                        c.OpenConnection(true);
                    }
                }
            }
            SetStatus(ObleNex.DraveRel.Properties.Resources.StatusReady, Cursors.Default);
        }
        /// <summary>
        /// Runs on a thread-pool thread, so this method must not touch controls. The argument is
        /// passed back unchanged as Result.
        /// </summary>
        private void myWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool isAppStart = (bool)e.Argument;
            FindDraveRelCameras();
            e.Result = isAppStart;
        }
        #endregion

        #region UI Event Handlers

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            RefreshList(false);
        }

        private void buttonAddRemote_Click(object sender, EventArgs e)
        {
            DialogAddRemote dlgAdd = new DialogAddRemote();
            if (dlgAdd.ShowDialog() == DialogResult.OK)
            {
                Camera c = new Camera(this);
                c.InfoEx.bRemote = true;
                // The typed IP is the default. If a host name was entered, its first DNS address
                // replaces the IP; a failed lookup is ignored and the typed IP stays.
                c.IpAddressStr = Util.GetIPString(Util.AddressBytesToUInt32(dlgAdd.ipAddressRemote.GetAddressBytes()));
                // If hostname is available, resolve it as IP address
                String host = dlgAdd.hostNameRemote.Text;
                try
                {
                    if (host != "")
                    {
                        IPAddress[] ipAddresses = Dns.GetHostAddresses(host);
                        c.IpAddressStr = ipAddresses[0].ToString();
                    }
                }
                catch (Exception)
                {
                }
                
                c.HttpPort = int.Parse(dlgAdd.textBoxPort.Text);
                c.InfoEx.GeneralPassword = dlgAdd.txtGeneralPassword.Text;

                SetStatus(ObleNex.DraveRel.Properties.Resources.StatusSearching, Cursors.WaitCursor);
                // Repaints the strip now, because AddRemoteCamera runs on the UI thread and blocks
                // painting until it returns.
                Status.Refresh();
                AddRemoteCamera(c);

                SetStatus(ObleNex.DraveRel.Properties.Resources.StatusReady, Cursors.Arrow);
            }
            dlgAdd.Dispose();
        }

        /// <summary>
        /// Unregisters first, then removes the camera from the list and the dictionary. The camera
        /// files change only at the next save, which then leaves this camera out.
        /// </summary>
        private void buttonDeleteRemote_Click(object sender, EventArgs e)
        {
            if (listViewCameras.SelectedItems.Count > 0)
            {
                ListViewItem item = listViewCameras.SelectedItems[0];
                Camera c = (Camera)item.Tag;
                if (c != null)
                {
                    c.UnRegister(false);
                    listViewCameras.Items.Remove(item);
                    cameras.Remove(c.MacAddressStr);
                }
            }
        }

        private void buttonWebPage_Click(object sender, EventArgs e)
        {
            Camera c = GetSelectedCamera();
            if (c != null && c.IpAddressStr != null)
            {
                String url = "http://" + c.IpAddressStr + ":" + c.HttpPort;
                System.Diagnostics.Process.Start(url);
            }
        }
        private void buttonRegister_Click(object sender, EventArgs e)
        {
            Camera c = GetSelectedCamera();
            if (c != null)
            {
                Boolean bStarted = false;
                // Status 0 is treated like NotRegistered, for example a camera whose status was
                // never set.
                if (c.Status == CameraStatus.NotRegistered || c.Status == 0)
                {
                    // Register
                    DialogRegister dlg = new DialogRegister(c.GeneralProtectionOn);
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // A fresh AccessControl replaces any earlier one. The third-party file
                        // path is taken and parsed only when that option is checked.
                        c.accessControl = new AccessControl();
                        c.accessControl.ConnectedToCamera = dlg.connCamera.Checked;
                        c.accessControl.ConnectedToAccessControl = dlg.connControlSys.Checked;
                        if (c.accessControl.ConnectedToAccessControl)
                        {
                            c.accessControl.FilePath = dlg.txtFilePath.Text;
                            XMLReader.Parse(c.accessControl);
                        }
                        c.InfoEx.DraveRelPassword = dlg.txtDraveRelPassword.Text;
                        c.InfoEx.triggerAlertAlways = dlg.radioButtonAlways.Checked;
                        bStarted = c.OpenConnection(true);
                    }
                    dlg.Dispose();
                }
                else if ((c.Status == CameraStatus.ConnectionLost || c.Status == CameraStatus.AuthFailed) && !String.IsNullOrEmpty(c.InfoEx.DraveRelPassword))
                {
                    // Reconnect
                    bStarted = c.OpenConnection(true);
                }
                // The camera files are saved only when OpenConnection reports success, so a
                // cancelled dialog or a failed reconnect writes nothing.
                if (bStarted)
                {
                    SaveDraveRelConfiguration();
                }
            }
        }
        /// <summary>
        /// The camera stays in the list and the dictionary; only buttonDeleteRemote_Click removes
        /// it.
        /// </summary>
        private void buttonUnregister_Click(object sender, EventArgs e)
        {
            Camera c = GetSelectedCamera();
            if (c != null)
            {
                c.UnRegister(false);
            }
        }
        private void listViewCameras_SelectedIndexChanged(object sender, EventArgs e)
        {
            Camera c = GetSelectedCamera();
            if (c != null)
            {
                // Example for an administrator: a Connected camera disables Register and enables
                // Unregister; a ConnectionLost camera enables Register, labelled Reconnect.
                // Non-administrators get neither button.
                buttonRegister.Enabled = IsAdminUser() && ((c.Status == CameraStatus.NotRegistered) ||
                                                           (c.Status == CameraStatus.ConnectionLost) ||
                                                           (c.Status == CameraStatus.AuthFailed));
                if (buttonRegister.Enabled)
                {
                    // Connect is shown for a first registration, NotRegistered or 0, and Reconnect
                    // for ConnectionLost or AuthFailed, matching the two branches in
                    // buttonRegister_Click.
                    buttonRegister.Text = ((c.Status == CameraStatus.NotRegistered) || (c.Status == 0)) ? ObleNex.DraveRel.Properties.Resources.Connect : ObleNex.DraveRel.Properties.Resources.Reconnect;
                }
                buttonUnregister.Enabled = IsAdminUser() && !buttonRegister.Enabled;
                buttonWebPage.Enabled = true;
                buttonDeleteRemote.Enabled = IsAdminUser();
            }
            else
            {
                // Disable all buttons if no item in the list is selected
                buttonRegister.Enabled = false;
                buttonUnregister.Enabled = false;
                buttonWebPage.Enabled = false;
                buttonDeleteRemote.Enabled = false;
            }
        }
        /// <summary>
        /// Each click installs a new comparer for the clicked column index. Assigning
        /// ListViewItemSorter makes the list sort right away.
        /// </summary>
        private void listViewCameras_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Create an instance of a ListView column sorter and assign it 
            // to the ListView.
            this.listViewCameras.ListViewItemSorter = new ListViewItemComparer(e.Column);
        }
        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ShowFinderWindow();
        }
        /// <summary>
        /// Every field is copied back only on OK. SaveSettings then writes the preferences file
        /// and, for administrators, the Run value.
        /// </summary>
        private void toolStripMenuItemPreferences_Click(object sender, EventArgs e)
        {
            Preferences preference = new Preferences(userPreferences);
            if (preference.ShowDialog() == DialogResult.OK)
            {
                userPreferences.StartAutomatically = preference.AutoStart;
                userPreferences.PasswordRequiredOnRelease = preference.PasswordOnDoorRelease;
                userPreferences.ClientID = preference.ClientId;
                userPreferences.EnableTalk = preference.EnableTalk;
                userPreferences.EnableListen = preference.EnableListen;
                userPreferences.WindowOnFocus = preference.WindowOnFocus;
                userPreferences.EnableNotification = preference.EnableNotification;
                userPreferences.PopupTimeOutSeconds = preference.PopupTimeoutSeconds;
                SaveSettings();
            }
            preference.Dispose();
        }
        private void toolStripMenuItemAbout_Click(object sender, EventArgs e)
        {
            DialogAbout d = new DialogAbout();
            d.ShowDialog();
            d.Dispose();
        }
        private void toolStripMenuItemOpenFinder_Click(object sender, EventArgs e)
        {
            ShowFinderWindow();
        }
        /// <summary>
        /// Shared by both Exit items and by the first-run path for non-administrators in
        /// Finder_Load.
        /// </summary>
        private void toolStripMenuItemClose_Click(object sender, EventArgs e)
        {
            ExitDraveRel();
        }
        private void toolStripMenuItemHelp_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }
        #endregion

        #region Context Menu
        ///
        /// Checks if the running user is admin
        ///
        internal static bool IsAdminUser()
        {
            // Checks the current process token. Under UAC a non-elevated administrator's token is
            // filtered, so this returns false until the process runs elevated.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        #endregion

        #region Context Menu
        private void ShowHelp()
        {
            // When a viewer started earlier is still running, nothing happens, not even bringing
            // it forward.
            if ((helpProc == null)|| helpProc.HasExited)
            {
                // The help file is looked up next to the executing assembly, not in the current
                // directory.
                String f = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                String helpFilename = System.IO.Path.Combine(f, "DraveRelHelp.chm");
                if (System.IO.File.Exists(helpFilename))
                {
                    helpProc = new System.Diagnostics.Process();
                    Logger.WriteMessage("Help file full path: " + helpFilename);
                    String windir = Environment.GetEnvironmentVariable("SystemRoot");
                    String path = null;
                    if (windir != null)
                    {
                        // The help file path is passed as the only argument to hh.exe in the
                        // Windows folder.
                        path = System.IO.Path.Combine(windir, "hh.exe");
                    }
                    else
                    {
                        // Should never hit this case in theory
                        path = @"c:\windows\hh.exe";
                    }
                    
                    if (System.IO.File.Exists(path))
                    {
                        helpProc.StartInfo.FileName = path;
                        helpProc.StartInfo.Arguments = helpFilename;
                        helpProc.Start();
                    }
                    else
                    {
                        MessageBox.Show("Cannot locate hh.exe to launch DraveRelHelp", "DraveRel", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Help file does not exist.", "DraveRel", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        private void ExitDraveRel()
        {
            // bForceClose must be set before Close so Finder_FormClosing saves and lets the form
            // close instead of hiding it.
            bForceClose = true;
            this.Close();
        }
        #endregion

        #region Registry
        /// <summary>
        /// Opened read-only; if the key is missing, CreateSubKey makes it, which needs write access
        /// to HKEY_LOCAL_MACHINE. Callers close the returned key.
        /// </summary>
        private static RegistryKey GetDraveRelRegKey()
        {
            const string DraveRelPolicy = @"SOFTWARE\ObleNex\DraveRel";
            RegistryKey keyDraveRel = Registry.LocalMachine.OpenSubKey(DraveRelPolicy);
            if (keyDraveRel == null)
            {
                keyDraveRel = Registry.LocalMachine.CreateSubKey(DraveRelPolicy);
            }
            return keyDraveRel;
        }
        /// <summary>
        /// Picks the Run key under HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER from the AllUsers value,
        /// opened writable. Returns null when the Run key does not exist, and callers check for
        /// that.
        /// </summary>
        private static RegistryKey GetAutoRunSubkey(RegistryKey keyDraveRel)
        {
            String allUsers = null;
            try
            {
                // A missing value defaults to "True". A value that is not a string makes the cast
                // throw; the catch leaves allUsers null, and the per-user Run key is used.
                allUsers = (string)keyDraveRel.GetValue("AllUsers", "True");
            }
            catch (Exception)
            {
            }
            // The comparison ignores case, so "TRUE" or "true" selects the machine-wide key; null
            // or any other text selects the per-user key.
            bool all_users = (String.Compare(allUsers, "true", true) == 0);
            RegistryKey keyRunApp = null;
            if (all_users)
            {
                keyRunApp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
                    true);
            }
            else
            {
                keyRunApp = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
                    true);
            }
            return keyRunApp;
        }
        /// <summary>
        /// The admin check is repeated here even though the constructor already checks, so the
        /// method stays safe to call from elsewhere.
        /// </summary>
        private void ReadAutoStartFromRegistry()
        {
            if (!IsAdminUser())
            {
                return;
            }
            RegistryKey keyDraveRel = GetDraveRelRegKey();
            RegistryKey keyRunApp = GetAutoRunSubkey(keyDraveRel);
            if (keyRunApp != null)
            {
                Object value = null;
                try
                {
                    value = keyRunApp.GetValue("DraveRel");
                }
                catch (Exception)
                {
                }
                // Only the presence of the "DraveRel" value counts; its path is not checked.
                userPreferences.StartAutomatically = (value != null);
                keyRunApp.Close();
            }
            keyDraveRel.Close();
        }

        /// <summary>
        /// Only administrators touch the Run key. Everyone writes the preferences file, which lives
        /// in the shared folder.
        /// </summary>
        void SaveSettings()
        {
            if (IsAdminUser())
            {
                SetAutoRun();
            }
            userPreferences.SavePreferences(PreferencesFile);
        }
        void SetAutoRun()
        {
            RegistryKey keyDraveRel = GetDraveRelRegKey();
            RegistryKey keyRunApp = GetAutoRunSubkey(keyDraveRel);
            if (keyRunApp != null)
            {
                if (userPreferences.StartAutomatically)
                {
                    // Stores the full path of the running executable, so moving the program leaves
                    // a stale entry until the next save.
                    keyRunApp.SetValue("DraveRel", Application.ExecutablePath);
                }
                else
                {
                    // Passing false means no exception is thrown when the value is already absent.
                    keyRunApp.DeleteValue("DraveRel", false);
                }
                keyRunApp.Close();
            }
            keyDraveRel.Close();

        }
        #endregion
        #region Configuration
        // Remember the configurations for each camera, so that DraveRel can automatically re-try to connect

        /// <summary>
        /// Save the DraveRel configurations
        /// 
        /// This may be called from DraveRel to indicate a configuration update
        /// </summary>
        internal void SaveDraveRelConfiguration()
        {
            // The per-user file is always written. Administrators also write the system-wide file,
            // so both end up with the same content.
            saveConfiguration(DraveRelFile);
            if (IsAdminUser())
            {
                // Save to system wide configuration if DraveRel runs as an administrator
                saveConfiguration(AdminDraveRelFile);
            }
        }

        /// <summary>
        /// Writes one camera element per registered camera under a DraveRel root. Cameras that are
        /// NotRegistered or 0 are left out, so discovered but unregistered cameras are found again
        /// by discovery instead of being restored.
        /// </summary>
        private void saveConfiguration(String path)
        {
            int numCameras = 0;
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartElement("DraveRel");
                foreach (KeyValuePair<String, Camera> kv in cameras)
                {
                    Camera c = kv.Value;
                    if (c.Status != CameraStatus.NotRegistered && c.Status != 0)
                    {
                        writer.WriteStartElement("camera");
                        writer.WriteAttributeString("Name", c.Name);
                        writer.WriteAttributeString("Model", c.Model);
                        writer.WriteAttributeString("ProductCode", c.ProductCode.ToString());
                        writer.WriteAttributeString("MAC", c.MacAddressStr);
                        writer.WriteAttributeString("IP", c.IpAddressStr);
                        writer.WriteAttributeString("HttpPort", c.HttpPort.ToString());
                        // Credentials go through the camera's own encryption. DecryptCredentials
                        // in LoadDraveRelConfiguration reverses it.
                        writer.WriteAttributeString("Credentials", c.EncryptCredentials());
                        // Lower-cased because Boolean.ToString gives "True", while
                        // ReadContentAsBoolean on load accepts only the xs:boolean forms true,
                        // false, 1 and 0.
                        writer.WriteAttributeString("Onhours", c.InfoEx.triggerAlertAlways.ToString().ToLower());
                        writer.WriteAttributeString("IsRemote", c.InfoEx.bRemote.ToString().ToLower());
                        writer.WriteAttributeString("Left", c.Layout.Left.ToString());
                        writer.WriteAttributeString("Top", c.Layout.Top.ToString());
                        writer.WriteAttributeString("Width", c.Layout.Width.ToString());
                        writer.WriteAttributeString("Height", c.Layout.Height.ToString());
                        // The access-control attributes are written only when an AccessControl
                        // exists. On load each camera starts with a new AccessControl, so a
                        // missing attribute means its default.
                        if (c.accessControl != null)
                        {
                            writer.WriteAttributeString("IsCameraConnected", c.accessControl.ConnectedToCamera.ToString().ToLower());
                            writer.WriteAttributeString("IsAccessControl", c.accessControl.ConnectedToAccessControl.ToString().ToLower());
                            if (c.accessControl.ConnectedToAccessControl)
                            {
                                writer.WriteAttributeString("accessControlXmlFile", c.accessControl.FilePath);
                            }
                        }
                        writer.WriteEndElement();
                        numCameras++;
                    }
                }
                writer.WriteEndElement();
            }
            // The file is created by the writer first and then deleted when it holds no camera, so
            // no empty root-only file is left behind.
            if ((numCameras == 0) && File.Exists(path))
            {
                // Delete the file if there is no registered cameras
                File.Delete(path);
            }
        }

        /// <summary>
        /// Reads the system-wide file, then the per-user file, into cameras. An error in either
        /// file is logged and stops reading that file; cameras already added from it stay.
        /// </summary>
        private void LoadDraveRelConfiguration()
        {
            // Read the xml file for camera properties
            XmlReaderSettings settings = new XmlReaderSettings();
            Camera c;
            int i;

            // A missing admin file is skipped, and the per-user file is still read.
            if (File.Exists(AdminDraveRelFile))
            {
                try
                {
                    using (XmlReader reader = XmlReader.Create(AdminDraveRelFile, settings))
                    {
                        // Consumes the root start tag; any other root throws and is logged, and
                        // nothing is read from the admin file.
                        reader.ReadStartElement("DraveRel");
                        // Walks every remaining node; only elements named "camera" are handled,
                        // and everything else is skipped.
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    switch (reader.Name)
                                    {
                                        case "camera":
                                            c = new Camera(this);
                                            c.accessControl = new AccessControl();
                                            // Attributes are visited by position. Unknown names
                                            // fall through the switch and are ignored.
                                            for (i = 0; i < reader.AttributeCount; ++i)
                                            {
                                                reader.MoveToNextAttribute();
                                                switch (reader.Name)
                                                {
                                                    case "Name":
                                                        c.Name = reader.Value;
                                                        break;
                                                    case "Model":
                                                        c.Model = reader.Value;
                                                        break;
                                                    case "ProductCode":
                                                        // A value that fails to parse throws out of the
                                                        // whole reader; the catch logs it, and the cameras
                                                        // after this one in the file are not loaded.
                                                        c.ProductCode = uint.Parse(reader.Value);
                                                        break;
                                                    case "MAC":
                                                        c.MacAddr = Util.MACStringToBytes(reader.Value);
                                                        break;
                                                    case "IP":
                                                        c.IpAddressStr = reader.Value;
                                                        break;
                                                    case "HttpPort":
                                                        c.HttpPort = Int32.Parse(reader.Value);
                                                        break;
                                                    case "Credentials":
                                                        c.DecryptCredentials(reader.Value);
                                                        break;
                                                    case "Onhours":
                                                        // ReadContentAsBoolean works on the current
                                                        // attribute node, so it needs the lower-case forms
                                                        // written by saveConfiguration.
                                                        c.InfoEx.triggerAlertAlways = reader.ReadContentAsBoolean();
                                                        break;
                                                    case "IsRemote":
                                                        c.InfoEx.bRemote = reader.ReadContentAsBoolean();
                                                        break;
                                                    case "IsCameraConnected":
                                                        c.accessControl.ConnectedToCamera = reader.ReadContentAsBoolean();
                                                        break;
                                                    case "IsAccessControl":
                                                        c.accessControl.ConnectedToAccessControl = reader.ReadContentAsBoolean();
                                                        break;
                                                    case "accessControlXmlFile":
                                                        c.accessControl.FilePath = reader.Value;
                                                        break;
                                                    case "Left":
                                                        c.Layout.Left = System.Convert.ToInt32(reader.Value);
                                                        break;
                                                    case "Top":
                                                        c.Layout.Top = System.Convert.ToInt32(reader.Value);
                                                        break;
                                                    case "Width":
                                                        c.Layout.Width = System.Convert.ToInt32(reader.Value);
                                                        break;
                                                    case "Height":
                                                        c.Layout.Height = System.Convert.ToInt32(reader.Value);
                                                        break;
                                                }
                                            }
                                            // The check runs after all attributes are read, so the
                                            // order of IsAccessControl and accessControlXmlFile in
                                            // the file does not matter.
                                            if (c.accessControl.ConnectedToAccessControl && !System.IO.File.Exists(c.accessControl.FilePath))
                                            {
                                                // XML file for 3rd party system cannot be found, shut down the connection
                                                c.accessControl.ConnectedToAccessControl = false;
                                                MessageBox.Show(c.Name + " is configured to send signal to 3rd Party system," + Environment.NewLine + "but the 3rd party system config file does not exsit at \"" + c.accessControl.FilePath + "\"." + Environment.NewLine + "No signals will be send to 3rd party system.",
                                                    "Load Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                
                                            }
                                            // Add throws when the same MAC appears twice in this
                                            // file, which ends the read the same way as a parse
                                            // error.
                                            cameras.Add(c.MacAddressStr, c);
                                            break;
                                    }
                                    break;
                            }
                        }
                        reader.Close();
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteMessage("Error loading DraveRel config file: " + ex.Message);
                }
            }
            // Without a per-user file, only the admin file's cameras are kept.
            if (!File.Exists(DraveRelFile))
            {
                return;
            }
            try
            {
                using (XmlReader reader = XmlReader.Create(DraveRelFile, settings))
                {
                    // Throws if the root element is not DraveRel. The catch below logs it, and no
                    // camera is read from this file.
                    reader.ReadStartElement("DraveRel");
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (reader.Name)
                                {
                                    case "camera":
                                        c = new Camera(this);
                                        c.accessControl = new AccessControl();
                                        for (i = 0; i < reader.AttributeCount; ++i)
                                        {
                                            reader.MoveToNextAttribute();
                                            switch (reader.Name)
                                            {
                                                case "Name":
                                                    c.Name = reader.Value;
                                                    break;
                                                case "Model":
                                                    c.Model = reader.Value;
                                                    break;
                                                case "ProductCode":
                                                    c.ProductCode = uint.Parse(reader.Value);
                                                    break;
                                                case "MAC":
                                                    c.MacAddr = Util.MACStringToBytes(reader.Value);
                                                    break;
                                                case "IP":
                                                    c.IpAddressStr = reader.Value;
                                                    break;
                                                case "HttpPort":
                                                    c.HttpPort = Int32.Parse(reader.Value);
                                                    break;
                                                case "Credentials":
                                                    c.DecryptCredentials(reader.Value);
                                                    break;
                                                case "Onhours":
                                                    c.InfoEx.triggerAlertAlways = reader.ReadContentAsBoolean();
                                                    break;
                                                case "IsRemote":
                                                    c.InfoEx.bRemote = reader.ReadContentAsBoolean();
                                                    break;
                                                case "IsCameraConnected":
                                                    c.accessControl.ConnectedToCamera = reader.ReadContentAsBoolean();
                                                    break;
                                                case "IsAccessControl":
                                                    c.accessControl.ConnectedToAccessControl = reader.ReadContentAsBoolean();
                                                    break;
                                                case "accessControlXmlFile":
                                                    c.accessControl.FilePath = reader.Value;
                                                    break;
                                                case "Left":
                                                    c.Layout.Left = System.Convert.ToInt32(reader.Value);
                                                    break;
                                                case "Top":
                                                    c.Layout.Top = System.Convert.ToInt32(reader.Value);
                                                    break;
                                                case "Width":
                                                    c.Layout.Width = System.Convert.ToInt32(reader.Value);
                                                    break;
                                                case "Height":
                                                    c.Layout.Height = System.Convert.ToInt32(reader.Value);
                                                    break;
                                            }
                                        }
                                        if (c.accessControl.ConnectedToAccessControl && !System.IO.File.Exists(c.accessControl.FilePath))
                                        {
                                            // XML file for 3rd party system cannot be found, shut down the connection
                                            c.accessControl.ConnectedToAccessControl = false;
                                            MessageBox.Show(c.Name + " is configured to send signal to 3rd Party system," + Environment.NewLine + "but the 3rd party system config file does not exsit at \"" + c.accessControl.FilePath + "\"." + Environment.NewLine + "No signals will be send to 3rd party system.",
                                                "Load Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                                        }
                                        // Example: when both files list the same MAC, the admin
                                        // entry is removed and the per-user Camera takes its
                                        // place, so the per-user file wins.
                                        if (cameras.ContainsKey(c.MacAddressStr))
                                        {
                                            cameras.Remove(c.MacAddressStr);
                                        }
                                        cameras.Add(c.MacAddressStr, c);
                                        break;
                                }
                                break;
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteMessage("Error loading DraveRel config file: " + ex.Message);
            }
        }
        #endregion

        #region Context Menu Event Handlers
        private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Re-checked every time the tray menu opens, so Preferences follows the current
            // process's rights.
            toolStripMenuItemPreferences.Enabled = IsAdminUser();
        }
        private void mainMenuSettings_DropDownOpening(object sender, EventArgs e)
        {
            toolStripMenuItemPreferences.Enabled = IsAdminUser();
        }
        /// <summary>
        /// Wired to File &gt; Minimize. A plain Close leaves bForceClose false, so
        /// Finder_FormClosing cancels it and hides the window to the tray.
        /// </summary>
        private void mainMenuClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
     
        #endregion

        #region Notification
        /// <summary>
        /// Called from camera threads when a trigger arrives. It does nothing when notifications
        /// are turned off; otherwise it shows a balloon and starts the icon blinking on the UI
        /// thread.
        /// </summary>
        public void StartNotify(Camera camera)
        {
            if (!EnableNotification)
            {
                return;
            }
            if (!InvokeRequired)
            {
                // 40 ticks at blinkTimer's 250 ms interval make 10 seconds, the same as the 10000
                // ms balloon timeout. A new trigger during blinking restarts the count at 40.
                tick_count = 40;
                notifyIcon.ShowBalloonTip(10000, "DraveRel", "Incoming trigger from " + camera.Name, ToolTipIcon.Info);
                if (!timer_started)
                {
                    blinkTimer.Start();
                }
            }
            else
            {
                this.Invoke(startNotifyDelegate, new object[] { camera });
            }
        }

        /// <summary>
        /// When notifications are off it returns early, so a balloon click then also leaves the
        /// icon and timer as they are.
        /// </summary>
        public void StopNotify()
        {
            if (!EnableNotification)
            {
                return;
            }

            if (!InvokeRequired)
            {
                // The normal icon is restored before the timer stops, so a stop between ticks
                // never leaves the alternate icon showing.
                notifyIcon.Icon = icon;
                blinkTimer.Stop();

                // Toggle the system tray icon, to remove the notification indicator
                notifyIcon.Visible = false;
                // Hiding and showing again clears the balloon the shell is still showing for this
                // icon.
                notifyIcon.Visible = true;

                // reset timer for the next tick
                timer_started = false;
            }
            else
            {
                this.Invoke(stopNotifyDelegate, new object[] { });
            }
        }

        /// <summary>
        /// Trace from 40: 40 is even, so icon2 shows; 39 shows icon; this alternates down to 1,
        /// which shows icon. At 0 the normal icon is set and the timer stops.
        /// </summary>
        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            // Stop when tick_count is zero, to make sure the system icon is set back to normal.
            if (tick_count == 0)
            {
                notifyIcon.Icon = icon;
                blinkTimer.Stop();
                // reset timer for the next tick
                timer_started = false;
            }
            else
            {
                if (tick_count % 2 == 1)
                {
                    notifyIcon.Icon = icon;
                }
                else
                {
                    notifyIcon.Icon = icon2;
                }
                tick_count--;
            }
        }

        /// <summary>
        /// Clicking the balloon restores every active stream window from minimized, brings the
        /// first one to the front and ends the blinking.
        /// </summary>
        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            foreach(ImageStream stream in ActiveStream)
            {
                stream.WindowState = FormWindowState.Normal;
            }
            // The check prevents indexing an empty list when no stream is open.
            if (ActiveStream.Count > 0)
            {
                ActiveStream[0].TopMost = true;
            }
            StopNotify();
        }

        #endregion



    }
}

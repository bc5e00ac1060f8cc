namespace ObleNex.DraveRel.UI
{
    partial class Finder
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Panel panel1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Finder));
            System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
            System.Windows.Forms.ToolStripMenuItem mainMenuFile;
            System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
            this.btnHelp = new System.Windows.Forms.Button();
            this.buttonRegister = new System.Windows.Forms.Button();
            this.buttonWebPage = new System.Windows.Forms.Button();
            this.buttonDeleteRemote = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.buttonAddRemote = new System.Windows.Forms.Button();
            this.buttonUnregister = new System.Windows.Forms.Button();
            this.listViewCameras = new System.Windows.Forms.ListView();
            this.clmnHeaderCamName = new System.Windows.Forms.ColumnHeader();
            this.clmnHeaderType = new System.Windows.Forms.ColumnHeader();
            this.clmnHeaderMac = new System.Windows.Forms.ColumnHeader();
            this.clmnHeaderIP = new System.Windows.Forms.ColumnHeader();
            this.clmnHeaderDraveRel = new System.Windows.Forms.ColumnHeader();
            this.clmHeader24_7 = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.mainMenuMinimize = new System.Windows.Forms.ToolStripMenuItem();
            this.mainMenuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.mainMenuDraveRelHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.mainMenuAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.Status = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLbl = new System.Windows.Forms.ToolStripStatusLabel();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemOpenFinder = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPreferences = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.myWorker = new System.ComponentModel.BackgroundWorker();
            this.mainMenu = new System.Windows.Forms.MenuStrip();
            this.mainMenuSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.mainMenuPreferences = new System.Windows.Forms.ToolStripMenuItem();
            this.blinkTimer = new System.Windows.Forms.Timer(this.components);
            panel1 = new System.Windows.Forms.Panel();
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            mainMenuFile = new System.Windows.Forms.ToolStripMenuItem();
            helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            panel1.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            this.Status.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            this.mainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            panel1.Controls.Add(this.btnHelp);
            panel1.Controls.Add(this.buttonRegister);
            panel1.Controls.Add(this.buttonWebPage);
            panel1.Controls.Add(this.buttonDeleteRemote);
            panel1.Controls.Add(this.buttonRefresh);
            panel1.Controls.Add(this.buttonAddRemote);
            panel1.Controls.Add(this.buttonUnregister);
            resources.ApplyResources(panel1, "panel1");
            panel1.Name = "panel1";
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.toolStripMenuItemHelp_Click);
            // 
            // buttonRegister
            // 
            resources.ApplyResources(this.buttonRegister, "buttonRegister");
            this.buttonRegister.Name = "buttonRegister";
            this.buttonRegister.UseVisualStyleBackColor = true;
            this.buttonRegister.Click += new System.EventHandler(this.buttonRegister_Click);
            // 
            // buttonWebPage
            // 
            resources.ApplyResources(this.buttonWebPage, "buttonWebPage");
            this.buttonWebPage.Name = "buttonWebPage";
            this.buttonWebPage.UseVisualStyleBackColor = true;
            this.buttonWebPage.Click += new System.EventHandler(this.buttonWebPage_Click);
            // 
            // buttonDeleteRemote
            // 
            resources.ApplyResources(this.buttonDeleteRemote, "buttonDeleteRemote");
            this.buttonDeleteRemote.Name = "buttonDeleteRemote";
            this.buttonDeleteRemote.UseVisualStyleBackColor = true;
            this.buttonDeleteRemote.Click += new System.EventHandler(this.buttonDeleteRemote_Click);
            // 
            // buttonRefresh
            // 
            resources.ApplyResources(this.buttonRefresh, "buttonRefresh");
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // buttonAddRemote
            // 
            resources.ApplyResources(this.buttonAddRemote, "buttonAddRemote");
            this.buttonAddRemote.Name = "buttonAddRemote";
            this.buttonAddRemote.UseVisualStyleBackColor = true;
            this.buttonAddRemote.Click += new System.EventHandler(this.buttonAddRemote_Click);
            // 
            // buttonUnregister
            // 
            resources.ApplyResources(this.buttonUnregister, "buttonUnregister");
            this.buttonUnregister.Name = "buttonUnregister";
            this.buttonUnregister.UseVisualStyleBackColor = true;
            this.buttonUnregister.Click += new System.EventHandler(this.buttonUnregister_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(panel1, 0, 1);
            tableLayoutPanel1.Controls.Add(this.listViewCameras, 0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // listViewCameras
            // 
            this.listViewCameras.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clmnHeaderCamName,
            this.clmnHeaderType,
            this.clmnHeaderMac,
            this.clmnHeaderIP,
            this.clmnHeaderDraveRel,
            this.clmHeader24_7});
            resources.ApplyResources(this.listViewCameras, "listViewCameras");
            this.listViewCameras.FullRowSelect = true;
            this.listViewCameras.GridLines = true;
            this.listViewCameras.MultiSelect = false;
            this.listViewCameras.Name = "listViewCameras";
            this.listViewCameras.SmallImageList = this.imageList1;
            this.listViewCameras.UseCompatibleStateImageBehavior = false;
            this.listViewCameras.View = System.Windows.Forms.View.Details;
            this.listViewCameras.SelectedIndexChanged += new System.EventHandler(this.listViewCameras_SelectedIndexChanged);
            this.listViewCameras.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewCameras_ColumnClick);
            // 
            // clmnHeaderCamName
            // 
            resources.ApplyResources(this.clmnHeaderCamName, "clmnHeaderCamName");
            // 
            // clmnHeaderType
            // 
            resources.ApplyResources(this.clmnHeaderType, "clmnHeaderType");
            // 
            // clmnHeaderMac
            // 
            resources.ApplyResources(this.clmnHeaderMac, "clmnHeaderMac");
            // 
            // clmnHeaderIP
            // 
            resources.ApplyResources(this.clmnHeaderIP, "clmnHeaderIP");
            // 
            // clmnHeaderDraveRel
            // 
            resources.ApplyResources(this.clmnHeaderDraveRel, "clmnHeaderDraveRel");
            // 
            // clmHeader24_7
            // 
            resources.ApplyResources(this.clmHeader24_7, "clmHeader24_7");
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            resources.ApplyResources(this.imageList1, "imageList1");
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // mainMenuFile
            // 
            mainMenuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mainMenuMinimize,
            this.mainMenuExit});
            mainMenuFile.Name = "mainMenuFile";
            resources.ApplyResources(mainMenuFile, "mainMenuFile");
            // 
            // mainMenuMinimize
            // 
            this.mainMenuMinimize.Name = "mainMenuMinimize";
            resources.ApplyResources(this.mainMenuMinimize, "mainMenuMinimize");
            this.mainMenuMinimize.Click += new System.EventHandler(this.mainMenuClose_Click);
            // 
            // mainMenuExit
            // 
            this.mainMenuExit.Name = "mainMenuExit";
            resources.ApplyResources(this.mainMenuExit, "mainMenuExit");
            this.mainMenuExit.Click += new System.EventHandler(this.toolStripMenuItemClose_Click);
            // 
            // helpToolStripMenuItem
            // 
            helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mainMenuDraveRelHelp,
            this.mainMenuAbout});
            helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // mainMenuDraveRelHelp
            // 
            this.mainMenuDraveRelHelp.Name = "mainMenuDraveRelHelp";
            resources.ApplyResources(this.mainMenuDraveRelHelp, "mainMenuDraveRelHelp");
            this.mainMenuDraveRelHelp.Click += new System.EventHandler(this.toolStripMenuItemHelp_Click);
            // 
            // mainMenuAbout
            // 
            this.mainMenuAbout.Name = "mainMenuAbout";
            resources.ApplyResources(this.mainMenuAbout, "mainMenuAbout");
            this.mainMenuAbout.Click += new System.EventHandler(this.toolStripMenuItemAbout_Click);
            // 
            // Status
            // 
            this.Status.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLbl});
            resources.ApplyResources(this.Status, "Status");
            this.Status.Name = "Status";
            // 
            // toolStripStatusLbl
            // 
            this.toolStripStatusLbl.Name = "toolStripStatusLbl";
            resources.ApplyResources(this.toolStripStatusLbl, "toolStripStatusLbl");
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            resources.ApplyResources(this.notifyIcon, "notifyIcon");
            this.notifyIcon.BalloonTipClicked += new System.EventHandler(this.notifyIcon_BalloonTipClicked);
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemOpenFinder,
            this.toolStripMenuItemPreferences,
            this.toolStripMenuItemAbout,
            this.toolStripMenuItemExit,
            this.toolStripMenuItemHelp});
            this.contextMenuStrip.Name = "contextMenuStrip";
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // toolStripMenuItemOpenFinder
            // 
            this.toolStripMenuItemOpenFinder.Name = "toolStripMenuItemOpenFinder";
            resources.ApplyResources(this.toolStripMenuItemOpenFinder, "toolStripMenuItemOpenFinder");
            this.toolStripMenuItemOpenFinder.Click += new System.EventHandler(this.toolStripMenuItemOpenFinder_Click);
            // 
            // toolStripMenuItemPreferences
            // 
            this.toolStripMenuItemPreferences.Name = "toolStripMenuItemPreferences";
            resources.ApplyResources(this.toolStripMenuItemPreferences, "toolStripMenuItemPreferences");
            this.toolStripMenuItemPreferences.Click += new System.EventHandler(this.toolStripMenuItemPreferences_Click);
            // 
            // toolStripMenuItemAbout
            // 
            this.toolStripMenuItemAbout.Name = "toolStripMenuItemAbout";
            resources.ApplyResources(this.toolStripMenuItemAbout, "toolStripMenuItemAbout");
            this.toolStripMenuItemAbout.Click += new System.EventHandler(this.toolStripMenuItemAbout_Click);
            // 
            // toolStripMenuItemExit
            // 
            this.toolStripMenuItemExit.Name = "toolStripMenuItemExit";
            resources.ApplyResources(this.toolStripMenuItemExit, "toolStripMenuItemExit");
            this.toolStripMenuItemExit.Click += new System.EventHandler(this.toolStripMenuItemClose_Click);
            // 
            // toolStripMenuItemHelp
            // 
            this.toolStripMenuItemHelp.Name = "toolStripMenuItemHelp";
            resources.ApplyResources(this.toolStripMenuItemHelp, "toolStripMenuItemHelp");
            this.toolStripMenuItemHelp.Click += new System.EventHandler(this.toolStripMenuItemHelp_Click);
            // 
            // myWorker
            // 
            this.myWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.myWorker_DoWork);
            this.myWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.myWorker_RunWorkerCompleted);
            // 
            // mainMenu
            // 
            this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            mainMenuFile,
            this.mainMenuSettings,
            helpToolStripMenuItem});
            resources.ApplyResources(this.mainMenu, "mainMenu");
            this.mainMenu.Name = "mainMenu";
            // 
            // mainMenuSettings
            // 
            this.mainMenuSettings.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mainMenuPreferences});
            this.mainMenuSettings.Name = "mainMenuSettings";
            resources.ApplyResources(this.mainMenuSettings, "mainMenuSettings");
            this.mainMenuSettings.DropDownOpening += new System.EventHandler(this.mainMenuSettings_DropDownOpening);
            // 
            // mainMenuPreferences
            // 
            this.mainMenuPreferences.Name = "mainMenuPreferences";
            resources.ApplyResources(this.mainMenuPreferences, "mainMenuPreferences");
            this.mainMenuPreferences.Click += new System.EventHandler(this.toolStripMenuItemPreferences_Click);
            // 
            // blinkTimer
            // 
            this.blinkTimer.Interval = 250;
            this.blinkTimer.Tick += new System.EventHandler(this.blinkTimer_Tick);
            // 
            // Finder
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(tableLayoutPanel1);
            this.Controls.Add(this.Status);
            this.Controls.Add(this.mainMenu);
            this.MainMenuStrip = this.mainMenu;
            this.Name = "Finder";
            this.Load += new System.EventHandler(this.Finder_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Finder_FormClosing);
            this.Resize += new System.EventHandler(this.Finder_Resize);
            panel1.ResumeLayout(false);
            tableLayoutPanel1.ResumeLayout(false);
            this.Status.ResumeLayout(false);
            this.Status.PerformLayout();
            this.contextMenuStrip.ResumeLayout(false);
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView listViewCameras;
        private System.Windows.Forms.StatusStrip Status;
        private System.Windows.Forms.Button buttonRegister;
        private System.Windows.Forms.Button buttonWebPage;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemPreferences;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemExit;
        private System.Windows.Forms.Button buttonUnregister;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemOpenFinder;
        private System.Windows.Forms.Button buttonAddRemote;
        private System.Windows.Forms.Button buttonDeleteRemote;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemAbout;
        private System.Windows.Forms.ColumnHeader clmnHeaderCamName;
        private System.Windows.Forms.ColumnHeader clmnHeaderType;
        private System.Windows.Forms.ColumnHeader clmnHeaderMac;
        private System.Windows.Forms.ColumnHeader clmnHeaderDraveRel;
        private System.Windows.Forms.ColumnHeader clmnHeaderIP;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLbl;
        private System.ComponentModel.BackgroundWorker myWorker;
        private System.Windows.Forms.ColumnHeader clmHeader24_7;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemHelp;
        private System.Windows.Forms.MenuStrip mainMenu;
        private System.Windows.Forms.ToolStripMenuItem mainMenuMinimize;
        private System.Windows.Forms.ToolStripMenuItem mainMenuExit;
        private System.Windows.Forms.ToolStripMenuItem mainMenuDraveRelHelp;
        private System.Windows.Forms.ToolStripMenuItem mainMenuAbout;
        private System.Windows.Forms.ToolStripMenuItem mainMenuSettings;
        private System.Windows.Forms.ToolStripMenuItem mainMenuPreferences;
        private System.Windows.Forms.Timer blinkTimer;
    }
}

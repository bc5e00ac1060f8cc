/*
 * Shows one camera's live video in a popup where the user can talk, listen or release the door.
 * Load registers the form in Finder.ActiveStream, applies any saved bounds from camera.Layout,
 * starts streaming and arms the auto-close timer. FormClosed undoes that: it stops the timer, the
 * stream and any audio, writes the window bounds back into camera.Layout, saves the configuration,
 * removes the form from ActiveStream and calls Finder.StopNotify. Talk and Listen both start the
 * camera's listening, so while either is on the other button is disabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DraveRel;

namespace ObleNex.DraveRel.UI
{
    /// <summary>
    /// The popup window of an incoming call: the camera's live video with Talk, Listen, Open door
    /// and Close. It closes itself after Finder.PopupTimeOutSeconds unless that is -1.
    /// </summary>
    public class ImageStream : Form
    {
        private readonly Finder finder;
        private readonly Camera camera;

        private IContainer components;
        private UserControlMJpegStreaming userControlMJpegStreaming;
        private Panel panelButtons;
        private FlowLayoutPanel flowLayoutPanelButtons;
        private Button buttonTalk;
        private Button buttonListen;
        private Button buttonOpenDoor;
        private Button buttonClose;
        private Timer timerClose;

        /// <summary>
        /// Set while Talk is on: the microphone capture sending to the camera.
        /// </summary>
        private AudioCapture audioCapture;
        /// <summary>
        /// True only while Listen is on; Talk tracks its state through audioCapture instead, so
        /// FormClosed checks the two separately.
        /// </summary>
        private bool listening;

        public ImageStream(Finder finder, Camera camera)
        {
            this.finder = finder;
            this.camera = camera;
            InitializeComponent();
            this.Text = "DraveRel - " + camera.Name;
            this.Icon = finder.Icon;
            buttonTalk.Visible = finder.EnableTalk;
            buttonListen.Visible = finder.EnableListen;
            // The door can be released through the camera's relay or an access control system.
            buttonOpenDoor.Visible = camera.accessControl != null
                && (camera.accessControl.ConnectedToCamera || camera.accessControl.ConnectedToAccessControl);
            // A width of 0 means no bounds have been saved for this camera, so the CenterScreen
            // position set in InitializeComponent is kept; otherwise Manual lets the bounds
            // applied in Load take effect.
            if (camera.Layout.Width > 0)
            {
                this.StartPosition = FormStartPosition.Manual;
            }
        }

        private void ImageStream_Load(object sender, EventArgs e)
        {
            finder.ActiveStream.Add(this);
            if (camera.Layout.Width > 0)
            {
                this.Bounds = new Rectangle(camera.Layout.Left, camera.Layout.Top, camera.Layout.Width, camera.Layout.Height);
            }
            if (finder.WindowOnFocus)
            {
                this.TopMost = true;
            }
            // Started here on the UI thread, so the frames are shown on it.
            userControlMJpegStreaming.StartMJpegStreaming(camera);
            // -1 turns the auto-close off; any other value is in seconds, so 30 gives an interval
            // of 30000 ms.
            if (finder.PopupTimeOutSeconds != -1)
            {
                timerClose.Interval = finder.PopupTimeOutSeconds * 1000;
                timerClose.Start();
            }
        }

        private void ImageStream_Shown(object sender, EventArgs e)
        {
            if (finder.WindowOnFocus)
            {
                this.Activate();
            }
        }

        private void timerClose_Tick(object sender, EventArgs e)
        {
            // Stopped before closing so that it does not tick again.
            timerClose.Stop();
            this.Close();
        }

        private void buttonTalk_Click(object sender, EventArgs e)
        {
            // A null audioCapture means Talk is off, so each click toggles between starting and
            // stopping it.
            if (audioCapture == null)
            {
                // Talking is two-way: the microphone goes to the camera and the camera's audio
                // is played.
                audioCapture = new AudioCapture(camera, this);
                audioCapture.StartAudioCapture();
                camera.StartListening();
                buttonTalk.Text = "Stop talking";
                // Listen is disabled while talking because Talk already plays the camera's audio.
                buttonListen.Enabled = false;
            }
            else
            {
                StopTalking();
            }
        }

        /// <summary>
        /// Resets the Talk state so that the next click on Talk starts it again.
        /// </summary>
        private void StopTalking()
        {
            audioCapture.StopAudio();
            audioCapture = null;
            camera.StopListening();
            buttonTalk.Text = "Talk";
            buttonListen.Enabled = true;
        }

        private void buttonListen_Click(object sender, EventArgs e)
        {
            if (!listening)
            {
                camera.StartListening();
                listening = true;
                buttonListen.Text = "Stop listening";
                buttonTalk.Enabled = false;
            }
            else
            {
                StopListening();
            }
        }

        private void StopListening()
        {
            camera.StopListening();
            listening = false;
            buttonListen.Text = "Listen";
            buttonTalk.Enabled = true;
        }

        private void buttonOpenDoor_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog or entering a password different from
            // camera.InfoEx.DraveRelPassword returns without releasing the door; with no password
            // required, the door is released at once.
            if (finder.PasswordRequiredOnRelease)
            {
                using (DialogDraveRelPassword dialog = new DialogDraveRelPassword())
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    if (dialog.DraveRelPassword != camera.InfoEx.DraveRelPassword)
                    {
                        MessageBox.Show(this, "Wrong DraveRel password. The door was not opened.", "DraveRel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
            }
            camera.ReleaseDoor();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Audio is stopped here before the form goes away, so the camera does not keep listening
        /// after the window is closed.
        /// </summary>
        private void ImageStream_FormClosed(object sender, FormClosedEventArgs e)
        {
            timerClose.Stop();
            userControlMJpegStreaming.StopMJpegStreaming();
            if (audioCapture != null)
            {
                StopTalking();
            }
            if (listening)
            {
                StopListening();
            }
            // A minimized or maximized window keeps its normal bounds in RestoreBounds.
            Rectangle bounds = this.WindowState == FormWindowState.Normal ? this.Bounds : this.RestoreBounds;
            // Stored before SaveDraveRelConfiguration, so the next popup for this camera opens
            // with these bounds through the constructor and Load.
            camera.Layout.Left = bounds.Left;
            camera.Layout.Top = bounds.Top;
            camera.Layout.Width = bounds.Width;
            camera.Layout.Height = bounds.Height;
            finder.SaveDraveRelConfiguration();
            finder.ActiveStream.Remove(this);
            finder.StopNotify();
        }

        /// <summary>
        /// components owns timerClose, which was created with it as container, so disposing
        /// components also disposes the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.userControlMJpegStreaming = new UserControlMJpegStreaming();
            this.panelButtons = new Panel();
            this.flowLayoutPanelButtons = new FlowLayoutPanel();
            this.buttonTalk = new Button();
            this.buttonListen = new Button();
            this.buttonOpenDoor = new Button();
            this.buttonClose = new Button();
            this.timerClose = new Timer(this.components);
            this.panelButtons.SuspendLayout();
            this.flowLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // userControlMJpegStreaming
            // 
            this.userControlMJpegStreaming.Dock = DockStyle.Fill;
            this.userControlMJpegStreaming.Location = new Point(0, 0);
            this.userControlMJpegStreaming.Name = "userControlMJpegStreaming";
            this.userControlMJpegStreaming.Size = new Size(640, 480);
            this.userControlMJpegStreaming.TabIndex = 0;
            // 
            // buttonTalk
            // 
            this.buttonTalk.Margin = new Padding(6, 0, 6, 0);
            this.buttonTalk.Name = "buttonTalk";
            this.buttonTalk.Size = new Size(100, 29);
            this.buttonTalk.TabIndex = 0;
            this.buttonTalk.Text = "Talk";
            this.buttonTalk.UseVisualStyleBackColor = true;
            this.buttonTalk.Click += new EventHandler(this.buttonTalk_Click);
            // 
            // buttonListen
            // 
            this.buttonListen.Margin = new Padding(6, 0, 6, 0);
            this.buttonListen.Name = "buttonListen";
            this.buttonListen.Size = new Size(100, 29);
            this.buttonListen.TabIndex = 1;
            this.buttonListen.Text = "Listen";
            this.buttonListen.UseVisualStyleBackColor = true;
            this.buttonListen.Click += new EventHandler(this.buttonListen_Click);
            // 
            // buttonOpenDoor
            // 
            this.buttonOpenDoor.Margin = new Padding(6, 0, 6, 0);
            this.buttonOpenDoor.Name = "buttonOpenDoor";
            this.buttonOpenDoor.Size = new Size(100, 29);
            this.buttonOpenDoor.TabIndex = 2;
            this.buttonOpenDoor.Text = "Open door";
            this.buttonOpenDoor.UseVisualStyleBackColor = true;
            this.buttonOpenDoor.Click += new EventHandler(this.buttonOpenDoor_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonClose.Location = new Point(528, 9);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(100, 29);
            this.buttonClose.TabIndex = 3;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            // 
            // flowLayoutPanelButtons
            // 
            // The buttons the preferences hide leave no gap.
            this.flowLayoutPanelButtons.Controls.Add(this.buttonTalk);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonListen);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonOpenDoor);
            this.flowLayoutPanelButtons.AutoSize = true;
            this.flowLayoutPanelButtons.Dock = DockStyle.Left;
            this.flowLayoutPanelButtons.Name = "flowLayoutPanelButtons";
            this.flowLayoutPanelButtons.TabIndex = 0;
            this.flowLayoutPanelButtons.WrapContents = false;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.flowLayoutPanelButtons);
            this.panelButtons.Controls.Add(this.buttonClose);
            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.Location = new Point(0, 480);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Padding = new Padding(6, 9, 0, 9);
            this.panelButtons.Size = new Size(640, 47);
            this.panelButtons.TabIndex = 1;
            // 
            // timerClose
            // 
            this.timerClose.Tick += new EventHandler(this.timerClose_Tick);
            // 
            // ImageStream
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(640, 527);
            // Fill is added first so that it takes the room the bottom panel leaves.
            this.Controls.Add(this.userControlMJpegStreaming);
            this.Controls.Add(this.panelButtons);
            this.MinimumSize = new Size(500, 300);
            this.Name = "ImageStream";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new EventHandler(this.ImageStream_Load);
            this.Shown += new EventHandler(this.ImageStream_Shown);
            this.FormClosed += new FormClosedEventHandler(this.ImageStream_FormClosed);
            this.flowLayoutPanelButtons.ResumeLayout(false);
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}

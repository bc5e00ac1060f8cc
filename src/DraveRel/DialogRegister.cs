/*
 * The dialog collects a camera's registration choices in public controls, which the caller reads
 * after ShowDialog returns OK. The .dcf path box and the Browse button are usable only while
 * connControlSys is checked. They start disabled because the box starts unchecked. OK is accepted
 * only through buttonOK_Click, which checks the input first. Cancel and Escape close the dialog
 * with DialogResult.Cancel. The general-protection warning shows only when the constructor is told
 * that protection is on.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DraveRel
{
    /// <summary>
    /// Registration of a camera: its DraveRel password, how the door is released (camera relay
    /// and/or an access control system described by a .dcf file) and when alerts are taken.
    /// </summary>
    public class DialogRegister : Form
    {
        private IContainer components;
        public TextBox txtDraveRelPassword;
        public CheckBox connCamera;
        public CheckBox connControlSys;
        public TextBox txtFilePath;
        public RadioButton radioButtonAlways;
        public RadioButton radioButtonOnHours;
        private Button buttonBrowse;
        private Button buttonCancel;
        private Button buttonOK;
        private Label lblGeneralProtection;

        public DialogRegister(bool generalProtectionOn)
        {
            InitializeComponent();
            lblGeneralProtection.Visible = generalProtectionOn;
            // CheckedChanged does not fire for the unchecked starting state, so these controls are
            // disabled by hand to match it.
            txtFilePath.Enabled = false;
            buttonBrowse.Enabled = false;
        }

        /// <summary>
        /// An empty password, or a .dcf file that does not exist while the access control system
        /// is chosen, keeps the dialog open with focus on the box; DialogResult is set only here
        /// because buttonOK has none.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtDraveRelPassword.Text.Trim()))
            {
                txtDraveRelPassword.Focus();
                return;
            }
            // The file is checked only while the access control system is chosen. With that box
            // unchecked, an empty or stale path is accepted.
            if (connControlSys.Checked && !File.Exists(txtFilePath.Text))
            {
                txtFilePath.SelectAll();
                txtFilePath.Focus();
                return;
            }
            // Setting DialogResult closes the modal dialog.
            DialogResult = DialogResult.OK;
        }

        private void connControlSys_CheckedChanged(object sender, EventArgs e)
        {
            txtFilePath.Enabled = connControlSys.Checked;
            buttonBrowse.Enabled = connControlSys.Checked;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "Access control files (*.dcf)|*.dcf|All files (*.*)|*.*";
                dlg.CheckFileExists = true;
                // The picker starts on the typed path only when that file exists.
                if (File.Exists(txtFilePath.Text))
                {
                    dlg.FileName = txtFilePath.Text;
                }
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    txtFilePath.Text = dlg.FileName;
                }
            }
        }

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
            Label lblDraveRelPw;
            GroupBox groupRelease;
            GroupBox groupAlert;
            this.components = new Container();
            this.txtDraveRelPassword = new TextBox();
            this.connCamera = new CheckBox();
            this.connControlSys = new CheckBox();
            this.txtFilePath = new TextBox();
            this.buttonBrowse = new Button();
            this.radioButtonAlways = new RadioButton();
            this.radioButtonOnHours = new RadioButton();
            this.lblGeneralProtection = new Label();
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            lblDraveRelPw = new Label();
            groupRelease = new GroupBox();
            groupAlert = new GroupBox();
            groupRelease.SuspendLayout();
            groupAlert.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblDraveRelPw
            // 
            lblDraveRelPw.AutoSize = true;
            lblDraveRelPw.Location = new Point(12, 17);
            lblDraveRelPw.Name = "lblDraveRelPw";
            lblDraveRelPw.Size = new Size(104, 13);
            lblDraveRelPw.TabIndex = 0;
            lblDraveRelPw.Text = "DraveRel Password:";
            // 
            // txtDraveRelPassword
            // 
            this.txtDraveRelPassword.Location = new Point(140, 14);
            this.txtDraveRelPassword.Name = "txtDraveRelPassword";
            this.txtDraveRelPassword.Size = new Size(220, 20);
            this.txtDraveRelPassword.TabIndex = 1;
            this.txtDraveRelPassword.UseSystemPasswordChar = true;
            // 
            // lblGeneralProtection
            // 
            this.lblGeneralProtection.Location = new Point(12, 40);
            this.lblGeneralProtection.Name = "lblGeneralProtection";
            this.lblGeneralProtection.Size = new Size(350, 30);
            this.lblGeneralProtection.TabIndex = 2;
            this.lblGeneralProtection.ForeColor = Color.DarkRed;
            this.lblGeneralProtection.Text = "General protection is on for this camera: its live video needs the general protection to be turned off in the camera's settings.";
            // 
            // connCamera
            // 
            this.connCamera.AutoSize = true;
            this.connCamera.Location = new Point(12, 20);
            this.connCamera.Name = "connCamera";
            this.connCamera.TabIndex = 0;
            this.connCamera.Text = "Release door through camera relay";
            this.connCamera.UseVisualStyleBackColor = true;
            // 
            // connControlSys
            // 
            this.connControlSys.AutoSize = true;
            this.connControlSys.Location = new Point(12, 44);
            this.connControlSys.Name = "connControlSys";
            this.connControlSys.TabIndex = 1;
            this.connControlSys.Text = "Send to access control system";
            this.connControlSys.UseVisualStyleBackColor = true;
            this.connControlSys.CheckedChanged += new EventHandler(this.connControlSys_CheckedChanged);
            // 
            // txtFilePath
            // 
            this.txtFilePath.Location = new Point(30, 68);
            this.txtFilePath.Name = "txtFilePath";
            this.txtFilePath.Size = new Size(240, 20);
            this.txtFilePath.TabIndex = 2;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new Point(276, 66);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new Size(70, 24);
            this.buttonBrowse.TabIndex = 3;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new EventHandler(this.buttonBrowse_Click);
            // 
            // groupRelease
            // 
            groupRelease.Controls.Add(this.connCamera);
            groupRelease.Controls.Add(this.connControlSys);
            groupRelease.Controls.Add(this.txtFilePath);
            groupRelease.Controls.Add(this.buttonBrowse);
            groupRelease.Location = new Point(12, 74);
            groupRelease.Name = "groupRelease";
            groupRelease.Size = new Size(356, 100);
            groupRelease.TabIndex = 3;
            groupRelease.TabStop = false;
            groupRelease.Text = "Door release";
            // 
            // radioButtonAlways
            // 
            this.radioButtonAlways.AutoSize = true;
            this.radioButtonAlways.Location = new Point(12, 20);
            this.radioButtonAlways.Name = "radioButtonAlways";
            this.radioButtonAlways.TabIndex = 0;
            this.radioButtonAlways.Text = "Alert 24/7";
            this.radioButtonAlways.UseVisualStyleBackColor = true;
            // 
            // radioButtonOnHours
            // 
            this.radioButtonOnHours.AutoSize = true;
            this.radioButtonOnHours.Checked = true;
            this.radioButtonOnHours.Location = new Point(150, 20);
            this.radioButtonOnHours.Name = "radioButtonOnHours";
            this.radioButtonOnHours.TabIndex = 1;
            this.radioButtonOnHours.TabStop = true;
            this.radioButtonOnHours.Text = "Alert on hours only";
            this.radioButtonOnHours.UseVisualStyleBackColor = true;
            // 
            // groupAlert
            // 
            groupAlert.Controls.Add(this.radioButtonAlways);
            groupAlert.Controls.Add(this.radioButtonOnHours);
            groupAlert.Location = new Point(12, 182);
            groupAlert.Name = "groupAlert";
            groupAlert.Size = new Size(356, 50);
            groupAlert.TabIndex = 4;
            groupAlert.TabStop = false;
            groupAlert.Text = "Alerts";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(200, 244);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(67, 29);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new Point(113, 244);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(67, 29);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // DialogRegister
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(380, 285);
            this.Controls.Add(lblDraveRelPw);
            this.Controls.Add(this.txtDraveRelPassword);
            this.Controls.Add(this.lblGeneralProtection);
            this.Controls.Add(groupRelease);
            this.Controls.Add(groupAlert);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogRegister";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Register with Camera";
            groupRelease.ResumeLayout(false);
            groupRelease.PerformLayout();
            groupAlert.ResumeLayout(false);
            groupAlert.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

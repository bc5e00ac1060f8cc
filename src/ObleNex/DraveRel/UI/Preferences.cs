/*
 * A preferences dialog that copies a UserPreferences object into its controls and exposes the
 * edited values through read-only properties. The parameterless constructor builds the controls
 * and binds a fixed list of popup-close timeouts to the combo box. The UserPreferences constructor
 * chains to it and then fills in the stored values. The OK and Cancel buttons set the dialog
 * result, and callers read the properties afterwards.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ObleNex.DraveRel;


namespace ObleNex.DraveRel.UI
{
    /// <summary>
    /// Dialog for editing the user preferences.
    /// </summary>
    public class Preferences : System.Windows.Forms.Form
    {
        /// <summary>
        /// Returned by PopupTimeoutSeconds only when the combo has no PopupTimeOut selected; 5 is
        /// not one of the listed options.
        /// </summary>
        private const int DefaultPopupTimeoutSeconds = 5;
        private System.Windows.Forms.CheckBox checkBoxStartAutomatically;
        private System.Windows.Forms.Label labelPasswordRequired;
        private System.Windows.Forms.CheckBox checkBoxOnRelease;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.TextBox textBoxClientID;
        private System.Windows.Forms.CheckBox checkBoxEnableTalk;
        private System.Windows.Forms.CheckBox checkBoxEnableListen;
        private System.Windows.Forms.ComboBox comboPopupCloseOptions;
        private CheckBox checkBoxOnFocus;
        private Label label2;
        private CheckBox checkBoxBlinkTip;

        public Preferences()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // The order of this list matters, because the first entry (300 seconds) is the
            // fallback selection in the UserPreferences constructor. The -1 entry stands for
            // closing the popup manually.
            List<PopupTimeOut> options = new List<PopupTimeOut>();
            options.Add(new PopupTimeOut(5 * 60, "Close after " + 5 * 60 + " seconds"));
            options.Add(new PopupTimeOut(2 * 60, "Close after " + 2 * 60 + " seconds"));
            options.Add(new PopupTimeOut(1 * 60, "Close after " + 1 * 60 + " seconds"));
            options.Add(new PopupTimeOut(30, "Close after " + 30 + " seconds"));
            options.Add(new PopupTimeOut(10, "Close after " + 10 + " seconds"));
            options.Add(new PopupTimeOut(-1, "Close manually"));
            // DataSource must be set before any SelectedItem assignment; the combo shows each
            // item's DisplayString member.
            this.comboPopupCloseOptions.DataSource = options;
            this.comboPopupCloseOptions.DisplayMember = "DisplayString";
        }

        /// <summary>
        /// Chaining to this() fills the combo's Items before the stored timeout is matched against
        /// them.
        /// </summary>
        public Preferences(UserPreferences userPreferences)
            : this()
        {
            this.textBoxClientID.Text = userPreferences.ClientID;
            checkBoxStartAutomatically.Checked = userPreferences.StartAutomatically;
            checkBoxOnRelease.Checked = userPreferences.PasswordRequiredOnRelease;
            checkBoxEnableTalk.Checked = userPreferences.EnableTalk;
            checkBoxEnableListen.Checked = userPreferences.EnableListen;

            checkBoxOnFocus.Checked = userPreferences.WindowOnFocus;
            checkBoxBlinkTip.Checked = userPreferences.EnableNotification;

            // If no option matches the stored PopupTimeOutSeconds, the combo stays on the first
            // entry. For example, a stored 45 leaves "Close after 300 seconds" selected.
            this.comboPopupCloseOptions.SelectedItem = comboPopupCloseOptions.Items[0];
            // The loop does not break, so if several items share the stored value the last one
            // wins. A stored 30 selects the 30-second entry.
            foreach (object popupOption in comboPopupCloseOptions.Items)
            {
                PopupTimeOut timeOptions = popupOption as PopupTimeOut;
                // The `as` cast skips any item that is not a PopupTimeOut instead of throwing.
                if (null != timeOptions && timeOptions.TimeOut == userPreferences.PopupTimeOutSeconds)
                {
                    this.comboPopupCloseOptions.SelectedItem = popupOption;
                }
            }
        }

        /// <summary>
        /// These properties read the controls live, so their values reflect the user's edits
        /// whenever they are read, including after the dialog is cancelled.
        /// </summary>
        public bool AutoStart
        {
            get { return this.checkBoxStartAutomatically.Checked; }
        }

        public bool PasswordOnDoorRelease
        {
            get { return this.checkBoxOnRelease.Checked; }
        }

        public string ClientId
        {
            get { return this.textBoxClientID.Text; }
        }

        public bool EnableTalk
        {
            get { return this.checkBoxEnableTalk.Checked; }
        }

        public bool WindowOnFocus
        {
            get { return this.checkBoxOnFocus.Checked; }
        }

        public bool EnableNotification
        {
            get { return this.checkBoxBlinkTip.Checked; }
        }

        public bool EnableListen
        {
            get { return this.checkBoxEnableListen.Checked; }
        }

        /// <summary>
        /// Yields the selected option's TimeOut, so it is -1 when "Close manually" is chosen.
        /// </summary>
        public int PopupTimeoutSeconds
        {
            get
            {
                PopupTimeOut selectedItem = this.comboPopupCloseOptions.SelectedItem as PopupTimeOut;
                return (selectedItem == null) ? DefaultPopupTimeoutSeconds : selectedItem.TimeOut;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components can be null because the constructors never assign it.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label labelStartup;
            System.Windows.Forms.Label labelClientID;
            System.Windows.Forms.Label labelAudioOptions;
            System.Windows.Forms.Label label1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Preferences));
            this.checkBoxStartAutomatically = new System.Windows.Forms.CheckBox();
            this.labelPasswordRequired = new System.Windows.Forms.Label();
            this.checkBoxOnRelease = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBoxClientID = new System.Windows.Forms.TextBox();
            this.checkBoxEnableTalk = new System.Windows.Forms.CheckBox();
            this.checkBoxEnableListen = new System.Windows.Forms.CheckBox();
            this.comboPopupCloseOptions = new System.Windows.Forms.ComboBox();
            this.checkBoxOnFocus = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxBlinkTip = new System.Windows.Forms.CheckBox();
            labelStartup = new System.Windows.Forms.Label();
            labelClientID = new System.Windows.Forms.Label();
            labelAudioOptions = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelStartup
            // 
            resources.ApplyResources(labelStartup, "labelStartup");
            labelStartup.Name = "labelStartup";
            // 
            // labelClientID
            // 
            resources.ApplyResources(labelClientID, "labelClientID");
            labelClientID.Name = "labelClientID";
            // 
            // labelAudioOptions
            // 
            resources.ApplyResources(labelAudioOptions, "labelAudioOptions");
            labelAudioOptions.Name = "labelAudioOptions";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // checkBoxStartAutomatically
            // 
            resources.ApplyResources(this.checkBoxStartAutomatically, "checkBoxStartAutomatically");
            this.checkBoxStartAutomatically.Name = "checkBoxStartAutomatically";
            this.checkBoxStartAutomatically.UseVisualStyleBackColor = true;
            // 
            // labelPasswordRequired
            // 
            resources.ApplyResources(this.labelPasswordRequired, "labelPasswordRequired");
            this.labelPasswordRequired.Name = "labelPasswordRequired";
            // 
            // checkBoxOnRelease
            // 
            resources.ApplyResources(this.checkBoxOnRelease, "checkBoxOnRelease");
            this.checkBoxOnRelease.Name = "checkBoxOnRelease";
            this.checkBoxOnRelease.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // textBoxClientID
            // 
            resources.ApplyResources(this.textBoxClientID, "textBoxClientID");
            this.textBoxClientID.Name = "textBoxClientID";
            this.textBoxClientID.ReadOnly = true;
            // 
            // checkBoxEnableTalk
            // 
            resources.ApplyResources(this.checkBoxEnableTalk, "checkBoxEnableTalk");
            this.checkBoxEnableTalk.Name = "checkBoxEnableTalk";
            this.checkBoxEnableTalk.UseVisualStyleBackColor = true;
            // 
            // checkBoxEnableListen
            // 
            resources.ApplyResources(this.checkBoxEnableListen, "checkBoxEnableListen");
            this.checkBoxEnableListen.Name = "checkBoxEnableListen";
            this.checkBoxEnableListen.UseVisualStyleBackColor = true;
            // 
            // comboPopupCloseOptions
            // 
            this.comboPopupCloseOptions.FormattingEnabled = true;
            resources.ApplyResources(this.comboPopupCloseOptions, "comboPopupCloseOptions");
            this.comboPopupCloseOptions.Name = "comboPopupCloseOptions";
            // 
            // checkBoxOnFocus
            // 
            resources.ApplyResources(this.checkBoxOnFocus, "checkBoxOnFocus");
            this.checkBoxOnFocus.Name = "checkBoxOnFocus";
            this.checkBoxOnFocus.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // checkBoxBlinkTip
            // 
            resources.ApplyResources(this.checkBoxBlinkTip, "checkBoxBlinkTip");
            this.checkBoxBlinkTip.Name = "checkBoxBlinkTip";
            this.checkBoxBlinkTip.UseVisualStyleBackColor = true;
            // 
            // Preferences
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxBlinkTip);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkBoxOnFocus);
            this.Controls.Add(this.comboPopupCloseOptions);
            this.Controls.Add(label1);
            this.Controls.Add(this.checkBoxEnableListen);
            this.Controls.Add(this.checkBoxEnableTalk);
            this.Controls.Add(labelAudioOptions);
            this.Controls.Add(this.textBoxClientID);
            this.Controls.Add(labelClientID);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.checkBoxOnRelease);
            this.Controls.Add(this.labelPasswordRequired);
            this.Controls.Add(this.checkBoxStartAutomatically);
            this.Controls.Add(labelStartup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Preferences";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}

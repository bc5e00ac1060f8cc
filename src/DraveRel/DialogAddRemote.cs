/*
 * Modal form that collects a remote's IP address, host name, port and masked password in public
 * fields that the code showing it can read. OK and Cancel close it with DialogResult.OK or Cancel
 * and check nothing, and Enter presses OK.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IPAddressControlLib;

namespace DraveRel
{
    public class DialogAddRemote : Form
    {
        private IContainer components;
        public IPAddressControl ipAddressRemote;
        private Button buttonCancel;
        private Button buttonOK;
        public TextBox textBoxPort;
        private Label labelPort;
        private Label label1;
        public TextBox txtGeneralPassword;
        private Label label2;
        private Label label3;
        public TextBox hostNameRemote;

        public DialogAddRemote()
        {
            InitializeComponent();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DialogAddRemote));
            this.ipAddressRemote = new IPAddressControl();
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.textBoxPort = new TextBox();
            this.labelPort = new Label();
            this.label1 = new Label();
            this.txtGeneralPassword = new TextBox();
            this.label2 = new Label();
            this.label3 = new Label();
            this.hostNameRemote = new TextBox();
            this.SuspendLayout();
            // 
            // ipAddressRemote
            // 
            this.ipAddressRemote.AutoHeight = true;
            this.ipAddressRemote.BackColor = SystemColors.Window;
            this.ipAddressRemote.BorderStyle = BorderStyle.Fixed3D;
            resources.ApplyResources(this.ipAddressRemote, "ipAddressRemote");
            this.ipAddressRemote.MinimumSize = new Size(87, 20);
            this.ipAddressRemote.Name = "ipAddressRemote";
            this.ipAddressRemote.ReadOnly = false;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = DialogResult.OK;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // textBoxPort
            // 
            resources.ApplyResources(this.textBoxPort, "textBoxPort");
            this.textBoxPort.Name = "textBoxPort";
            // 
            // labelPort
            // 
            resources.ApplyResources(this.labelPort, "labelPort");
            this.labelPort.Name = "labelPort";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // txtGeneralPassword
            // 
            resources.ApplyResources(this.txtGeneralPassword, "txtGeneralPassword");
            this.txtGeneralPassword.Name = "txtGeneralPassword";
            this.txtGeneralPassword.UseSystemPasswordChar = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // hostNameRemote
            // 
            resources.ApplyResources(this.hostNameRemote, "hostNameRemote");
            this.hostNameRemote.Name = "hostNameRemote";
            // 
            // DialogAddRemote
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.hostNameRemote);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtGeneralPassword);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.ipAddressRemote);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogAddRemote";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

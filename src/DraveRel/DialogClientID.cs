/*
 * A modal prompt, prefilled with the Client ID passed in. Enter acts as OK and Escape as Cancel,
 * and the caller reads the public textBoxClientID once ShowDialog returns OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DraveRel
{
    /// <summary>
    /// Asks for this PC's Client ID at the first start; the caller reads textBoxClientID after OK.
    /// </summary>
    public class DialogClientID : Form
    {
        private IContainer components;
        public TextBox textBoxClientID;
        private Button buttonCancel;
        private Button buttonOK;

        public DialogClientID(string clientID)
        {
            InitializeComponent();
            // The box is filled after InitializeComponent has created it, and nothing checks what
            // the user types.
            textBoxClientID.Text = clientID;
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
            Label lblClientID;
            this.textBoxClientID = new TextBox();
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            lblClientID = new Label();
            this.SuspendLayout();
            // 
            // lblClientID
            // 
            lblClientID.AutoSize = true;
            lblClientID.Location = new Point(12, 27);
            lblClientID.Name = "lblClientID";
            lblClientID.Size = new Size(104, 13);
            lblClientID.TabIndex = 21;
            lblClientID.Text = "Client ID:";
            // 
            // textBoxClientID
            // 
            this.textBoxClientID.Location = new Point(140, 24);
            this.textBoxClientID.Name = "textBoxClientID";
            this.textBoxClientID.Size = new Size(171, 20);
            this.textBoxClientID.TabIndex = 18;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(185, 69);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(67, 29);
            this.buttonCancel.TabIndex = 20;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(98, 69);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(67, 29);
            this.buttonOK.TabIndex = 19;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // DialogClientID
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(330, 116);
            this.Controls.Add(lblClientID);
            this.Controls.Add(this.textBoxClientID);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogClientID";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "DraveRel Client ID";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

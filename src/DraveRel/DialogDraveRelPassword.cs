/*
 * Asks for one masked password and exposes it through DraveRelPassword. OK closes the dialog only
 * when the trimmed text is not empty; otherwise focus returns to the box. Enter in the box runs
 * the same check and then clicks OK, while Cancel closes with DialogResult.Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DraveRel
{
    public class DialogDraveRelPassword : Form
    {
        private IContainer components;
        private TextBox txtDraveRelPassword;
        private Button buttonCancel;
        private Button buttonOK;

        public DialogDraveRelPassword()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the text as typed, so surrounding spaces are kept even though the checks trim; "
        /// ab " comes back with its spaces.
        /// </summary>
        internal string DraveRelPassword
        {
            get
            {
                return txtDraveRelPassword.Text;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtDraveRelPassword.Text.Trim()))
            {
                txtDraveRelPassword.Focus();
                return;
            }
            // buttonOK has no DialogResult of its own, so this line is what closes the form.
            DialogResult = DialogResult.OK;
        }

        private void textBoxPassword_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                if (string.IsNullOrEmpty(txtDraveRelPassword.Text.Trim()))
                {
                    txtDraveRelPassword.SelectAll();
                    txtDraveRelPassword.Focus();
                    return;
                }
                e.Handled = true;
                buttonOK.PerformClick();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DialogDraveRelPassword));
            this.txtDraveRelPassword = new TextBox();
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            lblDraveRelPw = new Label();
            this.SuspendLayout();
            // 
            // lblDraveRelPw
            // 
            lblDraveRelPw.AutoSize = true;
            lblDraveRelPw.ImeMode = ImeMode.NoControl;
            lblDraveRelPw.Location = new Point(12, 27);
            lblDraveRelPw.Name = "lblDraveRelPw";
            lblDraveRelPw.Size = new Size(104, 13);
            lblDraveRelPw.TabIndex = 21;
            lblDraveRelPw.Text = "DraveRel Password:";
            // 
            // txtDraveRelPassword
            // 
            this.txtDraveRelPassword.Location = new Point(140, 24);
            this.txtDraveRelPassword.Name = "txtDraveRelPassword";
            this.txtDraveRelPassword.Size = new Size(171, 20);
            this.txtDraveRelPassword.TabIndex = 18;
            this.txtDraveRelPassword.UseSystemPasswordChar = true;
            this.txtDraveRelPassword.KeyPress += new KeyPressEventHandler(this.textBoxPassword_KeyPress);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.ImeMode = ImeMode.NoControl;
            this.buttonCancel.Location = new Point(185, 69);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(67, 29);
            this.buttonCancel.TabIndex = 20;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.ImeMode = ImeMode.NoControl;
            this.buttonOK.Location = new Point(98, 69);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(67, 29);
            this.buttonOK.TabIndex = 19;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // DialogDraveRelPassword
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(330, 116);
            this.Controls.Add(lblDraveRelPw);
            this.Controls.Add(this.txtDraveRelPassword);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogDraveRelPassword";
            this.Text = "DraveRel Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

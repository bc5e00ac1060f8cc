/*
 * A fixed dialog shows the version of the assembly that holds this class, and its OK button closes
 * it with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DraveRel
{
    /// <summary>
    /// Shows the program's name and version.
    /// </summary>
    public class DialogAbout : Form
    {
        private IContainer components;
        private Label labelVersion;
        private Button buttonOK;

        public DialogAbout()
        {
            InitializeComponent();
            // This runs after InitializeComponent, because labelVersion exists only once that
            // method has created it.
            labelVersion.Text = "DraveRel version " + typeof(DialogAbout).Assembly.GetName().Version;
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
            this.labelVersion = new Label();
            this.buttonOK = new Button();
            this.SuspendLayout();
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new Point(12, 27);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.TabIndex = 0;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(131, 69);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(67, 29);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // DialogAbout
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(330, 116);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogAbout";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "About DraveRel";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

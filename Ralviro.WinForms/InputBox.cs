/*
 * Asks the user for one line of text in a modal dialog and returns it. Show builds the form with a
 * title, message and optional default, and waits on ShowDialog. It reads the text box before
 * disposing the form and returns the text only for an OK result. The constructor measures the
 * message to grow the label and the form. The text box's TextChanged handler turns OK on or off
 * depending on whether the text has any non-whitespace character.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Ralviro.WinForms
{
    public class InputBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOk;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Read by Show after the dialog closes but before Dispose.
        /// </summary>
        private TextBox textBox1;

        /// <summary>
        /// Returns the entered text on OK, and null when the dialog is cancelled or closed.
        /// </summary>
        public static String Show(Form owner, String title, String message)
        {
            // Passes null as the default value.
            return Show(owner, title, message, null);
        }

        public static String Show(Form owner, String title, String message, String defaultValue)
        {
            InputBox ibox = new InputBox(owner, title, message, defaultValue);
            DialogResult dialogResult = ibox.ShowDialog(owner);
            // Read before Dispose, while the text box still exists.
            String text = ibox.textBox1.Text;
            ibox.Dispose();

            // Null means OK was not the result. An empty string is a possible OK result only if
            // the text never changed.
            return (dialogResult == DialogResult.OK) ? text : null;
        }

        private InputBox(Form owner, String title, String message, String defaultValue)
        {
            InitializeComponent();

            this.Text = title;
            this.labelMessage.Text = message;
            // When the default differs from the current text this raises TextChanged, so a default
            // with non-whitespace text enables OK.
            this.textBox1.Text = defaultValue;

            Graphics gfx = this.CreateGraphics();
            SizeF size = gfx.MeasureString(message, labelMessage.Font, labelMessage.Width);
            gfx.Dispose();

            // Adds 8 to the measured height, then rounds down to a multiple of 8. For example, 37
            // gives 45, which becomes 40, so the label is 56 tall and the form grows by 40.
            int height = (int)size.Height + 8;
            height = (height >> 3) << 3;
            labelMessage.Height = height + 16;

            // The form grows by the rounded height, not by the label's new height. In the 37-pixel
            // example it grows by 40.
            this.Height += height;

            this.textBox1.Focus();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputBox));
            this.labelMessage = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOk = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            resources.ApplyResources(this.labelMessage, "labelMessage");
            this.labelMessage.MaximumSize = new System.Drawing.Size(456, 400);
            this.labelMessage.Name = "labelMessage";
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOk
            // 
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.Cursor = System.Windows.Forms.Cursors.Hand;
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // InputBox
            // 
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputBox";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            // Replaces the Cancel result the designer gives this button, so Show returns the text.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            // OK is enabled only while the text contains a non-whitespace character.
            this.buttonOk.Enabled = this.textBox1.Text.Trim().Length > 0;
        }
    }
}

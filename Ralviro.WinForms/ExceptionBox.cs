/*
 * Shows an exception in a modal dialog that opens collapsed and can expand to the full exception
 * text. Show builds the form, runs it modally against the owner and disposes it afterwards. The
 * constructor builds the visible message, adding SOAP fault detail or web status, and measures it
 * to size the message label. It then places the details controls below that label.
 * AdjustDialogHeight places the divider and buttons from the label height and showDetails, and the
 * details button flips that flag and calls it again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Web.Services.Protocols;

namespace Ralviro.WinForms
{
    /// <summary>
    /// Modal error dialog that shows the message and can expand to show the full exception text.
    /// </summary>
    public class ExceptionBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.Label labelMessageTextHeader;
        private System.Windows.Forms.Button buttonDetails;
        private System.Windows.Forms.Button buttonOk;
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Label labelDivider;
        private System.Windows.Forms.Label labelDetailsHeader;
        private System.Windows.Forms.TextBox textBoxException;
        /// <summary>
        /// Kept for the dialog's lifetime; its ToString text fills the details text box.
        /// </summary>
        private Exception exception;
        /// <summary>
        /// Starts false so the dialog opens collapsed; only buttonDetails_Click flips it, and
        /// AdjustDialogHeight reads it.
        /// </summary>
        private bool showDetails = false;

        public static void Show(Form owner, Exception exception)
        {
            // A null header keeps labelHeader's resource text, because the constructor ignores
            // null and empty headers.
            Show(owner, exception, null);
        }

        public static void Show(Form owner, Exception exception, String headerText)
        {
            ExceptionBox eform = new ExceptionBox(owner, exception, headerText);
            eform.ShowDialog(owner);
            // A form shown with ShowDialog is not disposed by closing it, so it is released here
            // once ShowDialog returns.
            eform.Dispose();
        }

        private ExceptionBox(Form owner, Exception exception, String headerText)
        {
            // Must run first, because every later line reads or sets the controls it creates.
            InitializeComponent();

            // The caption is copied from the owner, or left empty when there is no owner.
            this.Text = owner != null ? owner.Text : String.Empty;
            this.exception = exception;
            if (headerText != null && headerText != String.Empty)
            {
                this.labelHeader.Text = headerText;
            }

            // The exception must not be null, because it is dereferenced here.
            String message = exception.Message;
            if (exception is SoapException)
            {
                // SOAP faults append the fault's detail XML (empty for a fault without detail) and
                // web exceptions append their status, so the visible message carries them.
                message += "\r\n:Details: " + (exception as SoapException).Detail?.InnerXml;
            }
            else if (exception is WebException)
            {
                message += "\r\n:Status: " + (exception as WebException).Status;
            }

            Graphics gfx = this.CreateGraphics();
            // The text wraps at the label's width, so the returned height grows with the number of
            // wrapped lines.
            SizeF size = gfx.MeasureString(message, labelMessage.Font, labelMessage.Width);
            gfx.Dispose();

            // Same rounding as the input dialog: 37 becomes 40, giving a label 56 tall. The
            // offsets below subtract 24, so a 24-pixel label leaves the details controls at 112
            // and 136.
            int height = (int) size.Height + 8;
            height = (height >> 3) << 3;
            labelMessage.Height = height + 16;
            // With a 56-pixel label the details header sits at 144 and the text box at 168, 32
            // pixels below their base positions.
            this.labelDetailsHeader.Top = 112 + this.labelMessage.Height - 24;
            this.textBoxException.Top = 136 + this.labelMessage.Height - 24;

            // The text is measured before it is assigned, so the label height is fixed first.
            this.labelMessage.Text = message;
            this.textBoxException.Text = exception.ToString();


            // Runs after the label height is set, because every position it computes depends on
            // it; with showDetails still false the details controls stay hidden.
            AdjustDialogHeight();
            this.buttonOk.Focus();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExceptionBox));
            this.labelMessage = new System.Windows.Forms.Label();
            this.labelHeader = new System.Windows.Forms.Label();
            this.labelMessageTextHeader = new System.Windows.Forms.Label();
            this.buttonDetails = new System.Windows.Forms.Button();
            this.labelDivider = new System.Windows.Forms.Label();
            this.buttonOk = new System.Windows.Forms.Button();
            this.labelDetailsHeader = new System.Windows.Forms.Label();
            this.textBoxException = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            resources.ApplyResources(this.labelMessage, "labelMessage");
            this.labelMessage.MaximumSize = new System.Drawing.Size(456, 400);
            this.labelMessage.Name = "labelMessage";
            // 
            // labelHeader
            // 
            resources.ApplyResources(this.labelHeader, "labelHeader");
            this.labelHeader.Name = "labelHeader";
            // 
            // labelMessageTextHeader
            // 
            resources.ApplyResources(this.labelMessageTextHeader, "labelMessageTextHeader");
            this.labelMessageTextHeader.Name = "labelMessageTextHeader";
            // 
            // buttonDetails
            // 
            this.buttonDetails.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.buttonDetails, "buttonDetails");
            this.buttonDetails.Name = "buttonDetails";
            this.buttonDetails.Click += new System.EventHandler(this.buttonDetails_Click);
            // 
            // labelDivider
            // 
            this.labelDivider.BackColor = System.Drawing.SystemColors.WindowText;
            resources.ApplyResources(this.labelDivider, "labelDivider");
            this.labelDivider.Name = "labelDivider";
            // 
            // buttonOk
            // 
            this.buttonOk.Cursor = System.Windows.Forms.Cursors.Hand;
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // labelDetailsHeader
            // 
            resources.ApplyResources(this.labelDetailsHeader, "labelDetailsHeader");
            this.labelDetailsHeader.Name = "labelDetailsHeader";
            // 
            // textBoxException
            // 
            resources.ApplyResources(this.textBoxException, "textBoxException");
            this.textBoxException.Name = "textBoxException";
            this.textBoxException.ReadOnly = true;
            // 
            // ExceptionBox
            // 
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonOk;
            this.Controls.Add(this.textBoxException);
            this.Controls.Add(this.labelDetailsHeader);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.labelDivider);
            this.Controls.Add(this.buttonDetails);
            this.Controls.Add(this.labelMessageTextHeader);
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.labelMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExceptionBox";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Recomputes the form height and the divider and button rows from the current label height
        /// and showDetails. The constructor calls it once, and each details click calls it again.
        /// </summary>
        private void AdjustDialogHeight()
        {
            // Showing details adds 186 pixels. Every position is shifted by the label's height
            // beyond its 24-pixel base.
            int detailsHeight = showDetails ? 186 : 0;

            // With a 56-pixel label the form is 190 + 32 = 222 tall when collapsed, and 408 when
            // details are shown.
            this.Height = 190 + labelMessage.Height - 24 + detailsHeight;
            this.labelDivider.Top = 104 + labelMessage.Height - 24 + detailsHeight;
            this.buttonDetails.Top = 120 + labelMessage.Height - 24 + detailsHeight;
            // The OK button always sits on the same row as the details button.
            this.buttonOk.Top = buttonDetails.Top;
            this.labelDetailsHeader.Visible = this.showDetails;
            this.textBoxException.Visible = this.showDetails;
        }

        private void buttonDetails_Click(object sender, System.EventArgs e)
        {
            this.showDetails = !this.showDetails;
            // Calling it again is what moves the buttons and shows or hides the details controls;
            // the flag alone changes nothing on screen.
            AdjustDialogHeight();
        }

        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            // Setting OK here replaces the Cancel result the designer gives this button.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}

/*
 * A fixed-size error dialog that shows a title, a message and optional details. The dialog opens
 * collapsed. The toggle button shows or hides the details box and the send button, moves the OK
 * button and resizes the form. The send button builds a mailto URL containing the dialog texts and
 * opens it with Process.Start.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace Nordalix.TemplateManager.Addin {
    public partial class OopsBox : Form {
        private IContainer components;
        private Button okButton;
        private Button toggleDetailsButton;
        private TextBox detailsTextBox;
        private PictureBox pictureBox1;
        private Button sendButton;
        private TextBox messageTextBox;

        /// <summary>
        /// Passes empty details, which hides the toggle button, so the dialog stays collapsed.
        /// </summary>
        public OopsBox(string title, string text) {
            this.InitializeComponent();
            this.InitializeLayout(title, text, "");
        }

        public OopsBox(string title, string text, string details) {
            this.InitializeComponent();
            this.InitializeLayout(title, text, details);
        }

        private void InitializeLayout(string title, string text, string details) {
            this.Text = title;
            this.messageTextBox.Text = text;

            // Collapsing first means the dialog always opens without the details box.
            this.hideDetails();
            if (String.IsNullOrEmpty(details)) {
                this.toggleDetailsButton.Visible = false;
            }
            else {
                this.detailsTextBox.Text = details;
            }
        }

        private void toggleDetailsButton_Click(object sender, EventArgs e) {

            this.toggleDetails();

        }

        private void toggleDetails() {
            if (this.detailsTextBox.Visible) {
                this.hideDetails();
            }
            else {
                this.showDetails();
            }
        }

        private void showDetails() {
            this.detailsTextBox.Visible = true;
            this.sendButton.Visible = true;
            // OK moves onto the row of the lowest visible button.
            this.okButton.Top = this.sendButton.Top;
            this.toggleDetailsButton.Text = "<< Hide details";
            // Form height is the bottom of the send button plus 48, for example 398 + 23 + 48 =
            // 469 with the designer layout. When collapsed it is 156 + 23 + 48 = 227.
            this.Height = this.sendButton.Top + this.sendButton.Height + 48;
        }

        private void hideDetails() {
            this.detailsTextBox.Visible = false;
            this.sendButton.Visible = false;
            this.okButton.Top = this.toggleDetailsButton.Top;
            this.toggleDetailsButton.Text = "Show details >>";
            this.Height = this.toggleDetailsButton.Top + this.toggleDetailsButton.Height + 48;

        }

        private void sendButton_Click(object sender, EventArgs e) {
            //Lime's technical support address.
            String to = "error.reports@support.example";
            String subject = "Lime CRM Error report";
            // %0A is a URL-encoded line feed in the mailto body. Each line feed in the details
            // becomes two, so every line is followed by a blank line. The texts are URL-encoded.
            String body = "ERROR REPORT%0A%0A" +
                 Uri.EscapeDataString(this.Text) + "%0A%0A" +
                 Uri.EscapeDataString(this.messageTextBox.Text) + "%0A%0A" +
                 Uri.EscapeDataString(this.detailsTextBox.Text.Replace("\n", "\n\n"));
            // The mailto URL goes to the system's registered mail handler, which opens a draft
            // that the user sends.
            Process.Start(
                String.Format(
                    "mailto:{0}?subject={1}&body={2}",
                    to, subject, body));
        }
		
		/// <summary>
		/// Disposes the components container only on explicit disposal, then lets the form release
		/// its own resources.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && this.components != null) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
    }
}

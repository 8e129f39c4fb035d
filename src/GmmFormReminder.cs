/*
 * Dialog that asks for the account's primary e-mail address and sends a reminder to it through the
 * data manager. Send trims the address and rejects an empty one; on success it confirms and closes
 * with DialogResult.OK, on failure it shows the error and stays open.
 */
using System;
using System.Windows.Forms;

namespace TormeRa
{
    public class GmmFormReminder : Form
    {
        #region Designer members

        private TextBox emailField;
        private LinkLabel helpLink;
        private Button sendButton;
        private Button cancelButton;

        private void InitializeComponent()
        {
            System.Windows.Forms.Label instructionText = new System.Windows.Forms.Label();
            System.Windows.Forms.Label emailLabel = new System.Windows.Forms.Label();
            this.emailField = new System.Windows.Forms.TextBox();
            this.helpLink = new System.Windows.Forms.LinkLabel();
            this.sendButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // instructionText
            // 
            instructionText.Location = new System.Drawing.Point(12, 12);
            instructionText.Name = "instructionText";
            instructionText.Size = new System.Drawing.Size(300, 32);
            instructionText.Text = "Enter the primary e-mail address of your TormeRa account.  Your user name and a " +
                "temporary password will be sent to it.";
            // 
            // emailLabel
            // 
            emailLabel.Location = new System.Drawing.Point(12, 50);
            emailLabel.Name = "emailLabel";
            emailLabel.Size = new System.Drawing.Size(90, 20);
            emailLabel.Text = "E-mail address:";
            emailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // emailField
            // 
            this.emailField.Location = new System.Drawing.Point(108, 50);
            this.emailField.Name = "emailField";
            this.emailField.Size = new System.Drawing.Size(204, 20);
            this.emailField.TabIndex = 0;
            // 
            // helpLink
            // 
            this.helpLink.AutoSize = true;
            this.helpLink.Location = new System.Drawing.Point(12, 95);
            this.helpLink.Name = "helpLink";
            this.helpLink.TabIndex = 3;
            this.helpLink.TabStop = true;
            this.helpLink.Text = "Help";
            this.helpLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.helpLink_LinkClicked);
            // 
            // sendButton
            // 
            this.sendButton.Location = new System.Drawing.Point(156, 90);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(75, 23);
            this.sendButton.TabIndex = 1;
            this.sendButton.Text = "&Send";
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(237, 90);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "&Cancel";
            // 
            // GmmFormReminder
            // 
            this.AcceptButton = this.sendButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(324, 125);
            this.Controls.Add(instructionText);
            this.Controls.Add(emailLabel);
            this.Controls.Add(this.emailField);
            this.Controls.Add(this.helpLink);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::TormeRa.Properties.Resources.TormeRaIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GmmFormReminder";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Send Password Reminder";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public GmmFormReminder()
        {
            InitializeComponent();
        }

        private void sendButton_Click(object sender, EventArgs e)
        {
            string email = emailField.Text.Trim();
            if (email.Length == 0)
            {
                MessageBox.Show(this, "Please enter the primary e-mail address of your account.", "TormeRa");
                return;
            }
            try
            {
                // The same trimmed address is sent and shown in the confirmation.
                GmmDataManager.sendReminder(email);
                MessageBox.Show(this, "A reminder has been sent to " + email + ".  Start TormeRa again and log in with the temporary password it holds.", "TormeRa");
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }

        private void helpLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Program.ShowHelp(HelpContextID.RequestReminderDialog);
        }
    }
}

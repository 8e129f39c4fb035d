/*
 * Dialog for replacing a temporary password. The constructor keeps the user name and temporary
 * password and names the user in the instructions. OK checks that the new password is non-empty
 * and typed the same twice, then passes all three values to the data manager's reset; success
 * confirms and closes with DialogResult.OK, failure shows the error and keeps the dialog open.
 */
using System;
using System.Windows.Forms;

namespace TormeRa
{
    public class GmmFormResetPassword : Form
    {
        #region Designer members

        /// <summary>
        /// Kept as a field, unlike the other labels, because the constructor sets its text after
        /// InitializeComponent.
        /// </summary>
        private Label instructionText;
        private TextBox newPasswordField;
        private TextBox confirmPasswordField;
        private LinkLabel helpLink;
        private Button okButton;
        private Button cancelButton;

        private void InitializeComponent()
        {
            System.Windows.Forms.Label newPasswordLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label confirmPasswordLabel = new System.Windows.Forms.Label();
            this.instructionText = new System.Windows.Forms.Label();
            this.newPasswordField = new System.Windows.Forms.TextBox();
            this.confirmPasswordField = new System.Windows.Forms.TextBox();
            this.helpLink = new System.Windows.Forms.LinkLabel();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // instructionText
            // 
            this.instructionText.Location = new System.Drawing.Point(12, 12);
            this.instructionText.Name = "instructionText";
            this.instructionText.Size = new System.Drawing.Size(300, 32);
            // 
            // newPasswordLabel
            // 
            newPasswordLabel.Location = new System.Drawing.Point(12, 50);
            newPasswordLabel.Name = "newPasswordLabel";
            newPasswordLabel.Size = new System.Drawing.Size(100, 20);
            newPasswordLabel.Text = "New password:";
            newPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // newPasswordField
            // 
            this.newPasswordField.Location = new System.Drawing.Point(118, 50);
            this.newPasswordField.Name = "newPasswordField";
            this.newPasswordField.Size = new System.Drawing.Size(194, 20);
            this.newPasswordField.TabIndex = 0;
            this.newPasswordField.UseSystemPasswordChar = true;
            // 
            // confirmPasswordLabel
            // 
            confirmPasswordLabel.Location = new System.Drawing.Point(12, 76);
            confirmPasswordLabel.Name = "confirmPasswordLabel";
            confirmPasswordLabel.Size = new System.Drawing.Size(100, 20);
            confirmPasswordLabel.Text = "Confirm password:";
            confirmPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // confirmPasswordField
            // 
            this.confirmPasswordField.Location = new System.Drawing.Point(118, 76);
            this.confirmPasswordField.Name = "confirmPasswordField";
            this.confirmPasswordField.Size = new System.Drawing.Size(194, 20);
            this.confirmPasswordField.TabIndex = 1;
            this.confirmPasswordField.UseSystemPasswordChar = true;
            // 
            // helpLink
            // 
            this.helpLink.AutoSize = true;
            this.helpLink.Location = new System.Drawing.Point(12, 121);
            this.helpLink.Name = "helpLink";
            this.helpLink.TabIndex = 4;
            this.helpLink.TabStop = true;
            this.helpLink.Text = "Help";
            this.helpLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.helpLink_LinkClicked);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(156, 116);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(237, 116);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "&Cancel";
            // 
            // GmmFormResetPassword
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(324, 151);
            this.Controls.Add(this.instructionText);
            this.Controls.Add(newPasswordLabel);
            this.Controls.Add(this.newPasswordField);
            this.Controls.Add(confirmPasswordLabel);
            this.Controls.Add(this.confirmPasswordField);
            this.Controls.Add(this.helpLink);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::TormeRa.Properties.Resources.TormeRaIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GmmFormResetPassword";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reset Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private string username;
        private string tempPassword;

        public GmmFormResetPassword(string argUsername, string argTempPassword)
        {
            InitializeComponent();
            username = argUsername;
            tempPassword = argTempPassword;
            instructionText.Text = "Choose a new password for " + argUsername + ", and type it twice.";
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string mistake = null;
            // Only one problem is reported: emptiness is checked before the match, so two empty
            // fields give the empty-password message.
            if (newPasswordField.Text.Length == 0)
                mistake = "Please enter a new password.";
            else if (newPasswordField.Text != confirmPasswordField.Text)
                mistake = "The passwords do not match.  Please type the new password twice.";
            if (mistake != null)
            {
                MessageBox.Show(this, mistake, "TormeRa");
                return;
            }
            try
            {
                // The temporary password given to the constructor is sent along with the new one.
                GmmDataManager.resetPassword(username, tempPassword, newPasswordField.Text);
                MessageBox.Show(this, "Your password has been changed.  Start TormeRa again and log in with your new password.", "TormeRa");
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }

        private void helpLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Program.ShowHelp(HelpContextID.ResetPasswordDialog);
        }
    }
}

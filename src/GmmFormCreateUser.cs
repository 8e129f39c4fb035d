/*
 * Dialog for creating a TormeRa account. OK runs findMistake and either shows the first problem
 * found or adds the user with the licence order number and the trimmed primary e-mail, then closes
 * with DialogResult.OK. Callers read the entered name and password back through the getters.
 */
using System;
using System.Windows.Forms;

namespace TormeRa
{
    public class GmmFormCreateUser : Form
    {
        #region Designer members

        private TextBox usernameField;
        private TextBox passwordField;
        private TextBox confirmPasswordField;
        private TextBox emailField;
        private LinkLabel helpLink;
        private Button okButton;
        private Button cancelButton;

        private void InitializeComponent()
        {
            System.Windows.Forms.Label instructionText = new System.Windows.Forms.Label();
            System.Windows.Forms.Label usernameLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label passwordLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label confirmPasswordLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label emailLabel = new System.Windows.Forms.Label();
            this.usernameField = new System.Windows.Forms.TextBox();
            this.passwordField = new System.Windows.Forms.TextBox();
            this.confirmPasswordField = new System.Windows.Forms.TextBox();
            this.emailField = new System.Windows.Forms.TextBox();
            this.helpLink = new System.Windows.Forms.LinkLabel();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // instructionText
            // 
            instructionText.Location = new System.Drawing.Point(12, 12);
            instructionText.Name = "instructionText";
            instructionText.Size = new System.Drawing.Size(300, 44);
            instructionText.Text = "Create your TormeRa account.  Your e-mail accounts forward to your primary e-mail " +
                "address, and password reminders are sent to it.";
            // 
            // usernameLabel
            // 
            usernameLabel.Location = new System.Drawing.Point(12, 62);
            usernameLabel.Name = "usernameLabel";
            usernameLabel.Size = new System.Drawing.Size(100, 20);
            usernameLabel.Text = "User name:";
            usernameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // usernameField
            // 
            this.usernameField.Location = new System.Drawing.Point(118, 62);
            this.usernameField.Name = "usernameField";
            this.usernameField.Size = new System.Drawing.Size(194, 20);
            this.usernameField.TabIndex = 0;
            // 
            // passwordLabel
            // 
            passwordLabel.Location = new System.Drawing.Point(12, 88);
            passwordLabel.Name = "passwordLabel";
            passwordLabel.Size = new System.Drawing.Size(100, 20);
            passwordLabel.Text = "Password:";
            passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // passwordField
            // 
            this.passwordField.Location = new System.Drawing.Point(118, 88);
            this.passwordField.Name = "passwordField";
            this.passwordField.Size = new System.Drawing.Size(194, 20);
            this.passwordField.TabIndex = 1;
            this.passwordField.UseSystemPasswordChar = true;
            // 
            // confirmPasswordLabel
            // 
            confirmPasswordLabel.Location = new System.Drawing.Point(12, 114);
            confirmPasswordLabel.Name = "confirmPasswordLabel";
            confirmPasswordLabel.Size = new System.Drawing.Size(100, 20);
            confirmPasswordLabel.Text = "Confirm password:";
            confirmPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // confirmPasswordField
            // 
            this.confirmPasswordField.Location = new System.Drawing.Point(118, 114);
            this.confirmPasswordField.Name = "confirmPasswordField";
            this.confirmPasswordField.Size = new System.Drawing.Size(194, 20);
            this.confirmPasswordField.TabIndex = 2;
            this.confirmPasswordField.UseSystemPasswordChar = true;
            // 
            // emailLabel
            // 
            emailLabel.Location = new System.Drawing.Point(12, 140);
            emailLabel.Name = "emailLabel";
            emailLabel.Size = new System.Drawing.Size(100, 20);
            emailLabel.Text = "Primary e-mail:";
            emailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // emailField
            // 
            this.emailField.Location = new System.Drawing.Point(118, 140);
            this.emailField.Name = "emailField";
            this.emailField.Size = new System.Drawing.Size(194, 20);
            this.emailField.TabIndex = 3;
            // 
            // helpLink
            // 
            this.helpLink.AutoSize = true;
            this.helpLink.Location = new System.Drawing.Point(12, 185);
            this.helpLink.Name = "helpLink";
            this.helpLink.TabIndex = 6;
            this.helpLink.TabStop = true;
            this.helpLink.Text = "Help";
            this.helpLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.helpLink_LinkClicked);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(156, 180);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(237, 180);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "&Cancel";
            // 
            // GmmFormCreateUser
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(324, 215);
            this.Controls.Add(instructionText);
            this.Controls.Add(usernameLabel);
            this.Controls.Add(this.usernameField);
            this.Controls.Add(passwordLabel);
            this.Controls.Add(this.passwordField);
            this.Controls.Add(confirmPasswordLabel);
            this.Controls.Add(this.confirmPasswordField);
            this.Controls.Add(emailLabel);
            this.Controls.Add(this.emailField);
            this.Controls.Add(this.helpLink);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::TormeRa.Properties.Resources.TormeRaIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GmmFormCreateUser";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Create TormeRa Account";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public GmmFormCreateUser()
        {
            InitializeComponent();
        }

        public string getUsername()
        {
            return usernameField.Text;
        }

        public string getPassword()
        {
            return passwordField.Text;
        }

        /// <summary>
        /// Returns the message for the first failed check, in the order written, or null when all
        /// pass; the lookup of an existing user name runs last, after the local field checks. User
        /// name and password are used untrimmed, unlike the e-mail.
        /// </summary>
        private string findMistake()
        {
            if (usernameField.Text.Length == 0)
                return "Please enter a user name.";
            if (passwordField.Text.Length == 0)
                return "Please enter a password.";
            if (passwordField.Text != confirmPasswordField.Text)
                return "The passwords do not match.  Please type the password twice.";
            // Only an @ anywhere is required, so for example "a@" passes.
            if (!emailField.Text.Contains("@"))
                return "Please enter your primary e-mail address.";
            if (GmmDataManager.checkUserExists(usernameField.Text))
                return "The user name \"" + usernameField.Text + "\" is already taken.  Please choose another.";
            return null;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // findMistake sits inside the try, so an exception from the existing-user lookup is
            // shown the same way as one from addUser, and the dialog stays open.
            try
            {
                string mistake = findMistake();
                if (mistake != null)
                {
                    MessageBox.Show(this, mistake, "TormeRa");
                    return;
                }
                GmmDataManager.addUser(getUsername(), getPassword(), Program.Inst.License.RegOrderNumber, emailField.Text.Trim());
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }

        private void helpLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Program.ShowHelp(HelpContextID.CreateUserDialog);
        }
    }
}

/*
 * Modal log-in dialog that tells its caller how it closed through DialogResult: OK once
 * GmmDataManager.userLogin accepts the typed name and password, Retry when the user asks to choose
 * a new password, No from Send Reminder, and Cancel from Cancel or Escape. The caller then reads
 * getUsername and getPassword to act on the result.
 */
using System;
using System.Windows.Forms;

namespace TormeRa
{
    public class GmmLogin : Form
    {
        #region Designer members

        private PictureBox bannerPicture;
        private TextBox usernameField;
        private TextBox passwordField;
        private Label instructionText;
        private Button forgotPasswordButton;
        private Button sendReminderButton;
        private Button loginButton;
        private Button cancelButton;

        private void InitializeComponent()
        {
            System.Windows.Forms.Label usernameLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label passwordLabel = new System.Windows.Forms.Label();
            this.bannerPicture = new System.Windows.Forms.PictureBox();
            this.usernameField = new System.Windows.Forms.TextBox();
            this.passwordField = new System.Windows.Forms.TextBox();
            this.instructionText = new System.Windows.Forms.Label();
            this.forgotPasswordButton = new System.Windows.Forms.Button();
            this.sendReminderButton = new System.Windows.Forms.Button();
            this.loginButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.bannerPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // bannerPicture
            // 
            this.bannerPicture.Image = global::TormeRa.Properties.Resources.TormeRa_login;
            this.bannerPicture.Location = new System.Drawing.Point(12, 12);
            this.bannerPicture.Name = "bannerPicture";
            this.bannerPicture.Size = new System.Drawing.Size(300, 60);
            this.bannerPicture.TabStop = false;
            // 
            // usernameLabel
            // 
            usernameLabel.Location = new System.Drawing.Point(12, 86);
            usernameLabel.Name = "usernameLabel";
            usernameLabel.Size = new System.Drawing.Size(90, 20);
            usernameLabel.Text = "User name:";
            usernameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // usernameField
            // 
            this.usernameField.Location = new System.Drawing.Point(108, 86);
            this.usernameField.Name = "usernameField";
            this.usernameField.Size = new System.Drawing.Size(204, 20);
            this.usernameField.TabIndex = 0;
            // 
            // passwordLabel
            // 
            passwordLabel.Location = new System.Drawing.Point(12, 112);
            passwordLabel.Name = "passwordLabel";
            passwordLabel.Size = new System.Drawing.Size(90, 20);
            passwordLabel.Text = "Password:";
            passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // passwordField
            // 
            this.passwordField.Location = new System.Drawing.Point(108, 112);
            this.passwordField.Name = "passwordField";
            this.passwordField.Size = new System.Drawing.Size(204, 20);
            this.passwordField.TabIndex = 1;
            this.passwordField.UseSystemPasswordChar = true;
            // 
            // instructionText
            // 
            this.instructionText.Location = new System.Drawing.Point(12, 142);
            this.instructionText.Name = "instructionText";
            this.instructionText.Size = new System.Drawing.Size(300, 44);
            this.instructionText.Text = "Forgot your password?  Click \"Send Reminder\" to have a temporary password e-mailed " +
                "to you, then enter it above and click \"Forgot My Password\" to choose a new one.";
            // 
            // forgotPasswordButton
            // 
            this.forgotPasswordButton.Location = new System.Drawing.Point(12, 192);
            this.forgotPasswordButton.Name = "forgotPasswordButton";
            this.forgotPasswordButton.Size = new System.Drawing.Size(130, 23);
            this.forgotPasswordButton.TabIndex = 4;
            this.forgotPasswordButton.Text = "&Forgot My Password";
            this.forgotPasswordButton.Click += new System.EventHandler(this.forgotPasswordButton_Click);
            // 
            // sendReminderButton
            // 
            this.sendReminderButton.DialogResult = System.Windows.Forms.DialogResult.No;
            this.sendReminderButton.Location = new System.Drawing.Point(148, 192);
            this.sendReminderButton.Name = "sendReminderButton";
            this.sendReminderButton.Size = new System.Drawing.Size(110, 23);
            this.sendReminderButton.TabIndex = 5;
            this.sendReminderButton.Text = "Send &Reminder";
            // 
            // loginButton
            // 
            this.loginButton.Location = new System.Drawing.Point(156, 226);
            this.loginButton.Name = "loginButton";
            this.loginButton.Size = new System.Drawing.Size(75, 23);
            this.loginButton.TabIndex = 2;
            this.loginButton.Text = "&Log In";
            this.loginButton.Click += new System.EventHandler(this.loginButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(237, 226);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "&Cancel";
            // 
            // GmmLogin
            // 
            this.AcceptButton = this.loginButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(324, 261);
            this.Controls.Add(this.bannerPicture);
            this.Controls.Add(usernameLabel);
            this.Controls.Add(this.usernameField);
            this.Controls.Add(passwordLabel);
            this.Controls.Add(this.passwordField);
            this.Controls.Add(this.instructionText);
            this.Controls.Add(this.forgotPasswordButton);
            this.Controls.Add(this.sendReminderButton);
            this.Controls.Add(this.loginButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::TormeRa.Properties.Resources.TormeRaIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GmmLogin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TormeRa Log In";
            ((System.ComponentModel.ISupportInitialize)(this.bannerPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public GmmLogin()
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
        /// Shows argMessage and returns false unless both fields hold at least one character; a
        /// field of spaces counts as filled.
        /// </summary>
        private bool checkFieldsFilled(string argMessage)
        {
            if (usernameField.Text.Length > 0 && passwordField.Text.Length > 0)
                return true;
            MessageBox.Show(this, argMessage, "TormeRa");
            return false;
        }

        private void loginButton_Click(object sender, EventArgs e)
        {
            if (!checkFieldsFilled("Please enter your user name and password."))
                return;
            try
            {
                // An exception from userLogin goes to the catch, and only a true result closes the
                // dialog with OK.
                if (GmmDataManager.userLogin(getUsername(), getPassword()))
                    DialogResult = DialogResult.OK;
                else
                    MessageBox.Show(this, "The user name or password is incorrect.  Please try again.", "TormeRa");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }

        private void forgotPasswordButton_Click(object sender, EventArgs e)
        {
            // Retry closes the dialog without checking the password here, so the typed temporary
            // password is left for the caller to use.
            if (checkFieldsFilled("Please enter your user name and the temporary password from your reminder e-mail."))
                DialogResult = DialogResult.Retry;
        }
    }
}

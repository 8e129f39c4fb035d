/*
 * A dialog collects an e-mail address, order number and mailing opt-in, then hands them to the
 * program's license object for either a retail unlock or a trial. The flag passed to the public
 * constructor puts the Load handler into an expired mode: it rewrites the texts, prefills fields
 * from the stored registration, swaps the purchase link for the extension link and replaces Trial
 * with Don't Remind Me Again. The unlock and trial handlers validate the e-mail first and close
 * with OK only when the license check succeeds. Link handlers pick purchase and help targets from
 * the same flag and registration mode.
 */
#region Using directives

using System;
using System.Windows.Forms;
using TormeRa.Properties;
using System.ComponentModel;
using System.Drawing;

#endregion

namespace TormeRa
{
    public class UnlockDlg : Form
	{
		// --------------------------------------------------
		#region Designer members

		private IContainer components;
		private Button unlockButton;
		private Button cancelButton;
		private Label headerText;
		private TextBox licenseKeyField;
		private Label instructionText1;
		private TextBox emailField;
		private PictureBox pictureBox1;
		private LinkLabel privacyPolicyLink;
		private CheckBox optInCheckbox;
		private LinkLabel purcahseLink;
		private LinkLabel purchaseExtensionLink;
		private Button trialButton;
		private Button dontRemindButton;
		private LinkLabel helpLink;
		/// <summary>
		/// Set once by the public constructor and read by the Load, purchase-link and help-link
		/// handlers, so it must be fixed before the form is shown.
		/// </summary>
		private bool showExpired;

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();

			base.Dispose( disposing );
		}

		/// <summary>
		/// The Unlock button starts disabled and only licenseKeyField_TextChanged enables it. The
		/// extension link and Don't Remind button start hidden until Load reveals them in expired
		/// mode, where the extension link sits in the same area as the purchase link it replaces.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.Label emailLabel;
			System.Windows.Forms.Label label2;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnlockDlg));
			this.unlockButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.headerText = new System.Windows.Forms.Label();
			this.licenseKeyField = new System.Windows.Forms.TextBox();
			this.instructionText1 = new System.Windows.Forms.Label();
			this.emailField = new System.Windows.Forms.TextBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.privacyPolicyLink = new System.Windows.Forms.LinkLabel();
			this.optInCheckbox = new System.Windows.Forms.CheckBox();
			this.purcahseLink = new System.Windows.Forms.LinkLabel();
			this.purchaseExtensionLink = new System.Windows.Forms.LinkLabel();
			this.trialButton = new System.Windows.Forms.Button();
			this.dontRemindButton = new System.Windows.Forms.Button();
			this.helpLink = new System.Windows.Forms.LinkLabel();
			emailLabel = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// emailLabel
			// 
			emailLabel.Location = new System.Drawing.Point(15, 206);
			emailLabel.Name = "emailLabel";
			emailLabel.Size = new System.Drawing.Size(95, 19);
			emailLabel.TabIndex = 6;
			emailLabel.Text = "E-mail Address:";
			emailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			label2.Location = new System.Drawing.Point(15, 180);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(95, 19);
			label2.TabIndex = 7;
			label2.Text = "Order Number:";
			label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// unlockButton
			// 
			this.unlockButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.unlockButton.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.unlockButton.Enabled = false;
			this.unlockButton.Location = new System.Drawing.Point(200, 304);
			this.unlockButton.Name = "unlockButton";
			this.unlockButton.Size = new System.Drawing.Size(75, 23);
			this.unlockButton.TabIndex = 4;
			this.unlockButton.Text = "&Unlock";
			this.unlockButton.UseVisualStyleBackColor = false;
			this.unlockButton.Click += new System.EventHandler(this.unlockButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(284, 304);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "&Cancel";
			this.cancelButton.UseVisualStyleBackColor = false;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// headerText
			// 
			this.headerText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.headerText.Location = new System.Drawing.Point(69, 12);
			this.headerText.Name = "headerText";
			this.headerText.Size = new System.Drawing.Size(290, 47);
			this.headerText.TabIndex = 7;
			this.headerText.Text = "In order to use TormeRa, you must first unlock it with a valid license key.  " +
				"Your subscription period will start once you unlock.";
			// 
			// licenseKeyField
			// 
			this.licenseKeyField.Location = new System.Drawing.Point(116, 179);
			this.licenseKeyField.Name = "licenseKeyField";
			this.licenseKeyField.Size = new System.Drawing.Size(191, 20);
			this.licenseKeyField.TabIndex = 0;
			this.licenseKeyField.TextChanged += new System.EventHandler(this.licenseKeyField_TextChanged);
			// 
			// instructionText1
			// 
			this.instructionText1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.instructionText1.Location = new System.Drawing.Point(12, 68);
			this.instructionText1.Name = "instructionText1";
			this.instructionText1.Size = new System.Drawing.Size(347, 32);
			this.instructionText1.TabIndex = 4;
			this.instructionText1.Text = "Please enter your e-mail address and the Order Number that came with your product" +
				" purchase.";
			// 
			// emailField
			// 
			this.emailField.Location = new System.Drawing.Point(116, 206);
			this.emailField.Name = "emailField";
			this.emailField.Size = new System.Drawing.Size(191, 20);
			this.emailField.TabIndex = 1;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::TormeRa.Properties.Resources.shield_mideto;
			this.pictureBox1.Location = new System.Drawing.Point(12, 12);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(51, 50);
			this.pictureBox1.TabIndex = 8;
			this.pictureBox1.TabStop = false;
			// 
			// privacyPolicyLink
			// 
			this.privacyPolicyLink.AutoSize = true;
			this.privacyPolicyLink.Location = new System.Drawing.Point(34, 274);
			this.privacyPolicyLink.Name = "privacyPolicyLink";
			this.privacyPolicyLink.Size = new System.Drawing.Size(118, 13);
			this.privacyPolicyLink.TabIndex = 8;
			this.privacyPolicyLink.TabStop = true;
			this.privacyPolicyLink.Text = "View our privacy policy.";
			this.privacyPolicyLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.privacyPolicyLink_LinkClicked);
			// 
			// optInCheckbox
			// 
			this.optInCheckbox.Checked = true;
			this.optInCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.optInCheckbox.Location = new System.Drawing.Point(37, 238);
			this.optInCheckbox.Name = "optInCheckbox";
			this.optInCheckbox.Size = new System.Drawing.Size(316, 33);
			this.optInCheckbox.TabIndex = 7;
			this.optInCheckbox.Text = "Yes, inform me about software updates, available downloads and customer news.";
			this.optInCheckbox.UseVisualStyleBackColor = true;
			// 
			// purcahseLink
			// 
			this.purcahseLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.purcahseLink.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(85)))), ((int)(((byte)(85)))));
			this.purcahseLink.LinkArea = new System.Windows.Forms.LinkArea(42, 16);
			this.purcahseLink.Location = new System.Drawing.Point(15, 104);
			this.purcahseLink.Name = "purcahseLink";
			this.purcahseLink.Size = new System.Drawing.Size(344, 44);
			this.purcahseLink.TabIndex = 6;
			this.purcahseLink.TabStop = true;
			this.purcahseLink.Text = "If you don\'t have an Order Number you can purchase one now, or click \"Trial\" to " +
				"try the full version of TormeRa for a limited time.";
			this.purcahseLink.UseCompatibleTextRendering = true;
			this.purcahseLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.purcahseOrExtendLink_LinkClicked);
			// 
			// purchaseExtensionLink
			// 
			this.purchaseExtensionLink.AutoSize = true;
			this.purchaseExtensionLink.LinkArea = new System.Windows.Forms.LinkArea(39, 26);
			this.purchaseExtensionLink.Location = new System.Drawing.Point(15, 112);
			this.purchaseExtensionLink.Name = "purchaseExtensionLink";
			this.purchaseExtensionLink.Size = new System.Drawing.Size(327, 17);
			this.purchaseExtensionLink.TabIndex = 9;
			this.purchaseExtensionLink.TabStop = true;
			this.purchaseExtensionLink.Text = "If you don\'t have a license extension, click here to purchase one.";
			this.purchaseExtensionLink.UseCompatibleTextRendering = true;
			this.purchaseExtensionLink.Visible = false;
			this.purchaseExtensionLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.purcahseOrExtendLink_LinkClicked);
			// 
			// trialButton
			// 
			this.trialButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.trialButton.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.trialButton.Location = new System.Drawing.Point(116, 304);
			this.trialButton.Name = "trialButton";
			this.trialButton.Size = new System.Drawing.Size(75, 23);
			this.trialButton.TabIndex = 3;
			this.trialButton.Text = "&Trial";
			this.trialButton.UseVisualStyleBackColor = false;
			this.trialButton.Click += new System.EventHandler(this.trialButton_Click);
			// 
			// dontRemindButton
			// 
			this.dontRemindButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.dontRemindButton.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.dontRemindButton.Location = new System.Drawing.Point(15, 304);
			this.dontRemindButton.Name = "dontRemindButton";
			this.dontRemindButton.Size = new System.Drawing.Size(146, 23);
			this.dontRemindButton.TabIndex = 10;
			this.dontRemindButton.TabStop = false;
			this.dontRemindButton.Text = "Don\'t Remind Me Again";
			this.dontRemindButton.UseVisualStyleBackColor = false;
			this.dontRemindButton.Visible = false;
			this.dontRemindButton.Click += new System.EventHandler(this.dontRemindButton_Click);
			// 
			// helpLink
			// 
			this.helpLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.helpLink.AutoSize = true;
			this.helpLink.Location = new System.Drawing.Point(321, 280);
			this.helpLink.Name = "helpLink";
			this.helpLink.Size = new System.Drawing.Size(29, 13);
			this.helpLink.TabIndex = 9;
			this.helpLink.TabStop = true;
			this.helpLink.Text = "Help";
			this.helpLink.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			this.helpLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.helpLink_LinkClicked);
			// 
			// UnlockDlg
			// 
			this.AcceptButton = this.unlockButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(376, 336);
			this.Controls.Add(this.helpLink);
			this.Controls.Add(this.purcahseLink);
			this.Controls.Add(this.purchaseExtensionLink);
			this.Controls.Add(this.optInCheckbox);
			this.Controls.Add(this.privacyPolicyLink);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(label2);
			this.Controls.Add(emailLabel);
			this.Controls.Add(this.emailField);
			this.Controls.Add(this.instructionText1);
			this.Controls.Add(this.licenseKeyField);
			this.Controls.Add(this.headerText);
			this.Controls.Add(this.trialButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.unlockButton);
			this.Controls.Add(this.dontRemindButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
			this.MaximizeBox = false;
			this.Name = "UnlockDlg";
			this.ShowIcon = false;
			this.Text = "Unlock TormeRa";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.UnlockDlg_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion
		// --------------------------------------------------
		#region Constructors

		private UnlockDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

        /// <summary>
        /// Chains to the private constructor so the controls exist before the flag is stored; the
        /// flag only takes effect when Load runs.
        /// </summary>
        public UnlockDlg(bool expired)
            : this()
        {
            this.showExpired = expired;
        }
		#endregion
		// --------------------------------------------------
		#region Member functions

        private void UnlockDlg_Load(object sender, EventArgs e)
        {
            // Outside expired mode, Load leaves every designer text and visibility unchanged.
            if (showExpired)
            {
                this.Text = "TormeRa";
                // A RegMode of "2" gets the trial-expired wording; any other value, including
                // null, gets the license-expired wording.
                if (Program.Inst.License.RegMode == "2")
                {
                    this.headerText.Text = "Your free trial of TormeRa has expired.  Unlock now to continue your protection beyond the trial period.";
                }
                else
                {
                    this.headerText.Text = "Your TormeRa license has expired.";
                }
                this.instructionText1.Text = "Please enter your e-mail address and the Order Number for your license extension.";
                this.purchaseExtensionLink.Visible = true;
                this.purcahseLink.Visible = false;

                if (Program.Inst.License.RegEmail != null)
                    this.emailField.Text = Program.Inst.License.RegEmail;
                // Assigning Text raises TextChanged, so a prefilled order number also enables
                // Unlock. After a mode "2" registration the field stays empty and Unlock stays
                // disabled until the user types one.
                if (Program.Inst.License.RegOrderNumber != null &&
                    Program.Inst.License.RegMode != "2")
                    this.licenseKeyField.Text = Program.Inst.License.RegOrderNumber;

                this.trialButton.Visible = false;
                this.dontRemindButton.Visible = true;
            }

        }

		// --------------------------------------------------
		// ValidateEmail
		// --------------------------------------------------
		private bool ValidateEmail()
		{
			String argMessage = null;

            // check for valid data in email address field
            if (String.IsNullOrEmpty(emailField.Text))
                argMessage = "You must enter an email address.";
            else if (!emailField.Text.Contains("@") || !emailField.Text.Contains("."))
                argMessage = "You must enter an email address.  \"" + emailField.Text + "\" does not appear to be a valid e-mail address.";

			if ( argMessage != null )
			{
				MessageBox.Show( this, argMessage, "TormeRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

            // An unticked opt-in asks for confirmation with No as the default button, and any
            // answer but Yes stops the unlock or trial.
            if (!optInCheckbox.Checked)
            {
                argMessage = "Are you sure you don't want to receive important product information by e-mail?";
                DialogResult keepGoing = MessageBox.Show(this, argMessage, "TormeRa", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (keepGoing != DialogResult.Yes)
                    return false;
            }

			return true;
		}

		// --------------------------------------------------
		// ValidateLicenseKey
		// --------------------------------------------------
		private Boolean ValidateLicenseKey()
		{
            // Only emptiness is checked here; surrounding spaces are trimmed later in
            // unlockButton_Click.
            if (String.IsNullOrEmpty(this.licenseKeyField.Text))
                return false;

            return true;
		}

        // --------------------------------------------------
        // PrivacyPolicyLink_LinkClicked
        // --------------------------------------------------
        private void privacyPolicyLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                string url = "http://www.mailvendor.example/corporate/privacy-policy.php";
                AssocQuery.LaunchBrowser(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Error accessing privacy policy page.  Please visit www.mailvendor.example to view our privacy policy." + ex.Message, "TormeRa");
            }
        }

		// --------------------------------------------------
		// UnlockButton_Click
		// --------------------------------------------------
		private void unlockButton_Click(object sender, System.EventArgs e)
		{
			String argMessage;

			// The e-mail is checked before the order number, so its error message appears first.
			if ( !ValidateEmail() )
				return;

            if (!this.ValidateLicenseKey())
            {
                argMessage = "You must enter your Order Number to activate TormeRa.  The order number should be included with your order information.";
                MessageBox.Show(this, argMessage);
                this.licenseKeyField.Focus();
                return;
            }

            // Both values are lowercased, and the order number trimmed, before the license check;
            // the opt-in is sent as "1" or "0".
            string email = this.emailField.Text.ToLower();
            string licCode = this.licenseKeyField.Text.ToLower().Trim();
            string optIn = this.optInCheckbox.Checked ? "1" : "0";
            // A false result returns without closing, leaving the entered values in place for
            // another attempt.
            if (!Program.Inst.License.CheckLicenseRetail(licCode, email, optIn, true))
                return;

			DialogResult = DialogResult.OK;
			Close();
		}

        private void trialButton_Click(object sender, System.EventArgs e)
        {
            // On a failed check the e-mail text is selected and focused so it can be retyped at
            // once.
            if (!this.ValidateEmail())
            {
                this.emailField.SelectAll();
                this.emailField.Focus();
                return;
            }

            String email = this.emailField.Text.ToLower();
            // The order number field goes to the trial check as well and may be empty here.
            String licCode = this.licenseKeyField.Text.ToLower().Trim();
            String optIn = this.optInCheckbox.Checked ? "1" : "0";
            if (Program.Inst.License.CheckLicenseTrial(licCode, email, optIn))
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

		// --------------------------------------------------
		// CancelButton_Click
		// --------------------------------------------------
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

        private void dontRemindButton_Click(object sender, EventArgs e)
        {
            // Stores DateTime.MaxValue as the last warning date and saves the settings right away,
            // then closes with Cancel just as the Cancel button does.
            Program.MySettings.LicenseLastWarnDate = DateTime.MaxValue;
            Program.MySettings.Save();

            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void licenseKeyField_TextChanged(object sender, EventArgs e)
        {
            // Keeps Unlock enabled exactly while the field holds any text, including whitespace
            // only.
            unlockButton.Enabled = !String.IsNullOrEmpty(licenseKeyField.Text);
        }

        /// <summary>
        /// Both purchase links share this handler. In expired mode, RegMode "2" opens
        /// purchaseFromTrialUrl and any other mode opens purchaseExtensionUrl; outside expired mode
        /// it opens purchaseLicenseUrl.
        /// </summary>
        private void purcahseOrExtendLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                string url;
                if (showExpired)
                {
                    if (Program.Inst.License.RegMode == "2")
                    {
                        url = Settings.Default.purchaseFromTrialUrl;
                    }
                    else
                    {
                        url = Settings.Default.purchaseExtensionUrl;
                    }
                }
                else
                {
                    url = Settings.Default.purchaseLicenseUrl;

                }
                AssocQuery.LaunchBrowser(url);
            }
            catch (Exception ex)
            {
                // A launch failure only shows this message; the dialog stays open.
                MessageBox.Show(this, "Error attempting to access purchase page.  " + ex.Message + "\n\nPlease go to \"www.mailvendor.example\" to purchase TormeRa.");
            }
        }

        private void helpLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            int topicId;
            // The help topic follows the same expired flag that Load uses to switch the dialog's
            // texts.
            if (showExpired)
            {
                topicId = 13;
            }
            else
            {
                topicId = 14;
            }
            Program.ShowHelp(topicId);
        }

		#endregion

    }
}

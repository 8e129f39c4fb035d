/*
 * About panel that shows the product version and the license held in Program.Inst.License, opens a
 * purchase page, and extends the license with an order number. initPanel must run first, because
 * it stores the data manager that extendButton_Click uses to record an extension. An extension is
 * checked by the license object, stored through the data manager, passed to the license object's
 * updateLicense, and then shown again by showLicense.
 */
using System;
using System.Windows.Forms;
using TormeRa.Properties;

namespace TormeRa
{
    public class GmmPanelAbout : GMMPanel
    {
        #region Private Data Members
            private System.Windows.Forms.Label versionLabel;
            private System.Windows.Forms.Label orderNumberLabel;
            private System.Windows.Forms.Label licenseTypeLabel;
            private System.Windows.Forms.Label daysLeftLabel;
            private System.Windows.Forms.LinkLabel purchaseLink;
            private System.Windows.Forms.TextBox orderNumberField;
            private System.Windows.Forms.Button extendButton;
            private GmmDataManager dataManager;
        #endregion

        public GmmPanelAbout()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.Windows.Forms.PictureBox logoPicture = new System.Windows.Forms.PictureBox();
            System.Windows.Forms.Label extendLabel = new System.Windows.Forms.Label();
            this.versionLabel = new System.Windows.Forms.Label();
            this.orderNumberLabel = new System.Windows.Forms.Label();
            this.licenseTypeLabel = new System.Windows.Forms.Label();
            this.daysLeftLabel = new System.Windows.Forms.Label();
            this.purchaseLink = new System.Windows.Forms.LinkLabel();
            this.orderNumberField = new System.Windows.Forms.TextBox();
            this.extendButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(logoPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // logoPicture
            // 
            logoPicture.Image = global::TormeRa.Properties.Resources.TormeRaLogo;
            logoPicture.Location = new System.Drawing.Point(20, 20);
            logoPicture.Name = "logoPicture";
            logoPicture.Size = new System.Drawing.Size(150, 50);
            logoPicture.TabIndex = 0;
            logoPicture.TabStop = false;
            // 
            // versionLabel
            // 
            this.versionLabel.AutoSize = true;
            this.versionLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
            this.versionLabel.Location = new System.Drawing.Point(20, 85);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.TabIndex = 1;
            // 
            // orderNumberLabel
            // 
            this.orderNumberLabel.AutoSize = true;
            this.orderNumberLabel.Location = new System.Drawing.Point(20, 120);
            this.orderNumberLabel.Name = "orderNumberLabel";
            this.orderNumberLabel.TabIndex = 2;
            // 
            // licenseTypeLabel
            // 
            this.licenseTypeLabel.AutoSize = true;
            this.licenseTypeLabel.Location = new System.Drawing.Point(20, 145);
            this.licenseTypeLabel.Name = "licenseTypeLabel";
            this.licenseTypeLabel.TabIndex = 3;
            // 
            // daysLeftLabel
            // 
            this.daysLeftLabel.AutoSize = true;
            this.daysLeftLabel.Location = new System.Drawing.Point(20, 170);
            this.daysLeftLabel.Name = "daysLeftLabel";
            this.daysLeftLabel.TabIndex = 4;
            // 
            // purchaseLink
            // 
            this.purchaseLink.AutoSize = true;
            this.purchaseLink.Location = new System.Drawing.Point(20, 205);
            this.purchaseLink.Name = "purchaseLink";
            this.purchaseLink.TabIndex = 5;
            this.purchaseLink.TabStop = true;
            this.purchaseLink.Text = "Purchase a TormeRa license";
            this.purchaseLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.purchaseLink_LinkClicked);
            // 
            // extendLabel
            // 
            extendLabel.Location = new System.Drawing.Point(20, 250);
            extendLabel.Name = "extendLabel";
            extendLabel.Size = new System.Drawing.Size(398, 36);
            extendLabel.TabIndex = 6;
            extendLabel.Text = "To extend your license, enter the Order Number of your license extension:";
            // 
            // orderNumberField
            // 
            this.orderNumberField.Location = new System.Drawing.Point(20, 292);
            this.orderNumberField.Name = "orderNumberField";
            this.orderNumberField.Size = new System.Drawing.Size(200, 22);
            this.orderNumberField.TabIndex = 7;
            // 
            // extendButton
            // 
            this.extendButton.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.extendButton.Location = new System.Drawing.Point(230, 291);
            this.extendButton.Name = "extendButton";
            this.extendButton.Size = new System.Drawing.Size(75, 24);
            this.extendButton.TabIndex = 8;
            this.extendButton.Text = "&Extend";
            this.extendButton.UseVisualStyleBackColor = false;
            this.extendButton.Click += new System.EventHandler(this.extendButton_Click);
            // 
            // GmmPanelAbout
            // 
            this.Controls.Add(logoPicture);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.orderNumberLabel);
            this.Controls.Add(this.licenseTypeLabel);
            this.Controls.Add(this.daysLeftLabel);
            this.Controls.Add(this.purchaseLink);
            this.Controls.Add(extendLabel);
            this.Controls.Add(this.orderNumberField);
            this.Controls.Add(this.extendButton);
            this.Name = "GmmPanelAbout";
            this.Size = new System.Drawing.Size(438, 452);
            ((System.ComponentModel.ISupportInitialize)(logoPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Keeps the data manager for later extensions and fills the labels at once.
        /// </summary>
        public override void initPanel(GmmDataManager argDataManager)
        {
            dataManager = argDataManager;
            showLicense();
        }

        private void showLicense()
        {
            GmmLicense license = Program.Inst.License;
            versionLabel.Text = "TormeRa version " + Application.ProductVersion;
            orderNumberLabel.Text = "Order Number: " + license.RegOrderNumber;
            // IsTrial picks the text, so the label reads either "License: trial" or "License:
            // full".
            licenseTypeLabel.Text = license.IsTrial ? "License: trial" : "License: full";
            daysLeftLabel.Text = "Days left: " + license.DaysLeft;
        }

        private void purchaseLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Trial users get a different purchase address from the settings than licensed
                // users, and a browser failure is shown in a message box rather than thrown.
                AssocQuery.LaunchBrowser(Program.Inst.License.IsTrial ? Settings.Default.purchaseFromTrialUrl : Settings.Default.purchaseLicenseUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Error attempting to access purchase page.  " + ex.Message, "TormeRa");
            }
        }

        private void extendButton_Click(object sender, EventArgs e)
        {
            // The order number is lower-cased and trimmed before any check, so " ABC12 " is sent
            // as "abc12", and a field of spaces counts as empty.
            string orderNumber = orderNumberField.Text.ToLower().Trim();
            if (String.IsNullOrEmpty(orderNumber))
            {
                MessageBox.Show(this, "You must enter the Order Number of your license extension.", "TormeRa");
                orderNumberField.Focus();
                return;
            }

            try
            {
                // When CheckLicenseRetail returns false, nothing is stored and the field keeps its
                // text.
                if (!Program.Inst.License.CheckLicenseRetail(orderNumber, true))
                    return;
                dataManager.updateLicense(orderNumber);
                // The data manager records the order number first, then the license object's
                // updateLicense runs, and only after both is the field cleared and the labels
                // redrawn; an exception from either leaves the typed number in place.
                Program.Inst.License.updateLicense();
                orderNumberField.Text = "";
                showLicense();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }
    }
}

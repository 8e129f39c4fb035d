/*
 * Dialog that collects a new e-mail account's name, domain, receiving address, category,
 * forwarding flag, optional expiration date and description, and hands it to the data manager. On
 * load it fills the three lists from the data manager and presets the expiration picker from the
 * default amount and unit. OK checks the name, builds a GmmEmailAccount and sets DialogResult.OK
 * only when adding succeeds; any error is shown and leaves the dialog open.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace TormeRa
{
    public class GmmFormCreateEmailAccount : Form
    {
        #region Designer members

        private TextBox nameField;
        private ComboBox domainCombo;
        private ComboBox targetCombo;
        private ComboBox categoryCombo;
        private CheckBox forwardCheckbox;
        private CheckBox expirationCheckbox;
        private DateTimePicker expirationPicker;
        private TextBox descriptionField;
        private LinkLabel helpLink;
        private Button okButton;
        private Button cancelButton;

        private void InitializeComponent()
        {
            System.Windows.Forms.Label instructionText = new System.Windows.Forms.Label();
            System.Windows.Forms.Label nameLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label domainLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label targetLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label categoryLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label descriptionLabel = new System.Windows.Forms.Label();
            this.nameField = new System.Windows.Forms.TextBox();
            this.domainCombo = new System.Windows.Forms.ComboBox();
            this.targetCombo = new System.Windows.Forms.ComboBox();
            this.categoryCombo = new System.Windows.Forms.ComboBox();
            this.forwardCheckbox = new System.Windows.Forms.CheckBox();
            this.expirationCheckbox = new System.Windows.Forms.CheckBox();
            this.expirationPicker = new System.Windows.Forms.DateTimePicker();
            this.descriptionField = new System.Windows.Forms.TextBox();
            this.helpLink = new System.Windows.Forms.LinkLabel();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // instructionText
            // 
            instructionText.Location = new System.Drawing.Point(12, 12);
            instructionText.Name = "instructionText";
            instructionText.Size = new System.Drawing.Size(336, 32);
            instructionText.Text = "Choose a name and domain for the new e-mail account.  Mail sent to it goes to " +
                "the receiving address.";
            // 
            // nameLabel
            // 
            nameLabel.Location = new System.Drawing.Point(12, 50);
            nameLabel.Name = "nameLabel";
            nameLabel.Size = new System.Drawing.Size(110, 21);
            nameLabel.Text = "Name:";
            nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // nameField
            // 
            this.nameField.Location = new System.Drawing.Point(128, 50);
            this.nameField.Name = "nameField";
            this.nameField.Size = new System.Drawing.Size(220, 20);
            this.nameField.TabIndex = 0;
            // 
            // domainLabel
            // 
            domainLabel.Location = new System.Drawing.Point(12, 77);
            domainLabel.Name = "domainLabel";
            domainLabel.Size = new System.Drawing.Size(110, 21);
            domainLabel.Text = "Domain:";
            domainLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // domainCombo
            // 
            this.domainCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.domainCombo.Location = new System.Drawing.Point(128, 77);
            this.domainCombo.Name = "domainCombo";
            this.domainCombo.Size = new System.Drawing.Size(220, 21);
            this.domainCombo.TabIndex = 1;
            // 
            // targetLabel
            // 
            targetLabel.Location = new System.Drawing.Point(12, 104);
            targetLabel.Name = "targetLabel";
            targetLabel.Size = new System.Drawing.Size(110, 21);
            targetLabel.Text = "Receiving address:";
            targetLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // targetCombo
            // 
            this.targetCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.targetCombo.Location = new System.Drawing.Point(128, 104);
            this.targetCombo.Name = "targetCombo";
            this.targetCombo.Size = new System.Drawing.Size(220, 21);
            this.targetCombo.TabIndex = 2;
            // 
            // categoryLabel
            // 
            categoryLabel.Location = new System.Drawing.Point(12, 131);
            categoryLabel.Name = "categoryLabel";
            categoryLabel.Size = new System.Drawing.Size(110, 21);
            categoryLabel.Text = "Category:";
            categoryLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // categoryCombo
            // 
            this.categoryCombo.Location = new System.Drawing.Point(128, 131);
            this.categoryCombo.Name = "categoryCombo";
            this.categoryCombo.Size = new System.Drawing.Size(220, 21);
            this.categoryCombo.TabIndex = 3;
            // 
            // forwardCheckbox
            // 
            this.forwardCheckbox.Checked = true;
            this.forwardCheckbox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.forwardCheckbox.Location = new System.Drawing.Point(128, 158);
            this.forwardCheckbox.Name = "forwardCheckbox";
            this.forwardCheckbox.Size = new System.Drawing.Size(220, 21);
            this.forwardCheckbox.TabIndex = 4;
            this.forwardCheckbox.Text = "Forward mail to the receiving address";
            // 
            // expirationCheckbox
            // 
            this.expirationCheckbox.Location = new System.Drawing.Point(30, 185);
            this.expirationCheckbox.Name = "expirationCheckbox";
            this.expirationCheckbox.Size = new System.Drawing.Size(92, 21);
            this.expirationCheckbox.TabIndex = 5;
            this.expirationCheckbox.Text = "Expires on:";
            this.expirationCheckbox.CheckedChanged += new System.EventHandler(this.expirationCheckbox_CheckedChanged);
            // 
            // expirationPicker
            // 
            this.expirationPicker.Enabled = false;
            this.expirationPicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.expirationPicker.Location = new System.Drawing.Point(128, 185);
            this.expirationPicker.Name = "expirationPicker";
            this.expirationPicker.Size = new System.Drawing.Size(220, 20);
            this.expirationPicker.TabIndex = 6;
            // 
            // descriptionLabel
            // 
            descriptionLabel.Location = new System.Drawing.Point(12, 212);
            descriptionLabel.Name = "descriptionLabel";
            descriptionLabel.Size = new System.Drawing.Size(110, 21);
            descriptionLabel.Text = "Description:";
            descriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // descriptionField
            // 
            this.descriptionField.Location = new System.Drawing.Point(128, 212);
            this.descriptionField.Name = "descriptionField";
            this.descriptionField.Size = new System.Drawing.Size(220, 20);
            this.descriptionField.TabIndex = 7;
            // 
            // helpLink
            // 
            this.helpLink.AutoSize = true;
            this.helpLink.Location = new System.Drawing.Point(12, 257);
            this.helpLink.Name = "helpLink";
            this.helpLink.TabIndex = 10;
            this.helpLink.TabStop = true;
            this.helpLink.Text = "Help";
            this.helpLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.helpLink_LinkClicked);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(192, 252);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 8;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(273, 252);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 9;
            this.cancelButton.Text = "&Cancel";
            // 
            // GmmFormCreateEmailAccount
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(360, 287);
            this.Controls.Add(instructionText);
            this.Controls.Add(nameLabel);
            this.Controls.Add(this.nameField);
            this.Controls.Add(domainLabel);
            this.Controls.Add(this.domainCombo);
            this.Controls.Add(targetLabel);
            this.Controls.Add(this.targetCombo);
            this.Controls.Add(categoryLabel);
            this.Controls.Add(this.categoryCombo);
            this.Controls.Add(this.forwardCheckbox);
            this.Controls.Add(this.expirationCheckbox);
            this.Controls.Add(this.expirationPicker);
            this.Controls.Add(descriptionLabel);
            this.Controls.Add(this.descriptionField);
            this.Controls.Add(this.helpLink);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = global::TormeRa.Properties.Resources.TormeRaIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GmmFormCreateEmailAccount";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Add E-mail Account";
            this.Load += new System.EventHandler(this.GmmFormCreateEmailAccount_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private GmmDataManager dataManager;

        public GmmFormCreateEmailAccount(GmmDataManager argDataManager)
        {
            InitializeComponent();
            dataManager = argDataManager;
        }

        private void GmmFormCreateEmailAccount_Load(object sender, EventArgs e)
        {
            int expiration = dataManager.getDefaultExpiration();
            // Unit matching ignores case and any unrecognised unit counts as days; e.g. an amount
            // of 3 with "Months" gives today plus three months, with "fortnights" today plus three
            // days.
            switch (dataManager.getDefaultExpirationUnits().ToLower())
            {
                case "weeks":
                    expirationPicker.Value = DateTime.Today.AddDays(7 * expiration);
                    break;
                case "months":
                    expirationPicker.Value = DateTime.Today.AddMonths(expiration);
                    break;
                case "years":
                    expirationPicker.Value = DateTime.Today.AddYears(expiration);
                    break;
                default:
                    expirationPicker.Value = DateTime.Today.AddDays(expiration);
                    break;
            }
            // An amount of zero or less leaves the box unchecked and the picker disabled, so no
            // date is stored; a positive amount checks it, and the CheckedChanged handler enables
            // the picker.
            expirationCheckbox.Checked = expiration > 0;

            try
            {
                domainCombo.Items.AddRange(dataManager.getDomainNames());
                targetCombo.Items.AddRange(dataManager.getTargetAddresses(true).ToArray());
                // The category box is editable, unlike domain and target, so a typed category not
                // in the list is accepted as its text.
                categoryCombo.Items.AddRange(dataManager.getCategoryNames());
                // Selecting index 0 throws when a list is empty; the message is shown and any
                // later selection in this block is skipped.
                domainCombo.SelectedIndex = 0;
                targetCombo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }

        private void expirationCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            expirationPicker.Enabled = expirationCheckbox.Checked;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (nameField.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Please enter a name for the new e-mail account.", "TormeRa");
                return;
            }
            GmmEmailAccount account = new GmmEmailAccount();
            account.name = nameField.Text.Trim();
            // Domain and target are drop-down lists, so their Text is the selected item.
            account.domain = domainCombo.Text;
            account.targetEmail = targetCombo.Text;
            account.categoryName = categoryCombo.Text.Trim();
            account.forward = forwardCheckbox.Checked;
            if (expirationCheckbox.Checked)
                account.expirationDate = expirationPicker.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            account.description = descriptionField.Text;
            try
            {
                dataManager.addEmailAccount(account);
                // Setting DialogResult closes the modal dialog, which happens only after the add
                // returns without throwing.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }

        private void helpLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Program.ShowHelp(HelpContextID.AddEmailAccountDialog);
        }
    }
}

/*
 * Edits account preferences held by a GmmDataManager: default expiration, the auto-update flag,
 * the primary address, other receiving addresses, categories and the password. initPanel stores
 * the manager and loads the values. After that, the page reloads each time it becomes visible,
 * which refills both lists and their trackers. Add, Change and Remove edit a list box and a
 * parallel list of GmmEditTracker old/new pairs in step, and nothing reaches the server until
 * Save. Save sends the settings in a fixed order and then reloads, while a password change is sent
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TormeRa
{
    public class GmmPanelPreferences : GMMPanel
    {
        #region Designer members

        private TextBox primaryAddressField;
        private ListBox addressList;
        private TextBox addressField;
        private Button addAddressButton;
        private Button changeAddressButton;
        private Button removeAddressButton;
        private ListBox categoryList;
        private TextBox categoryField;
        private Button addCategoryButton;
        private Button changeCategoryButton;
        private Button removeCategoryButton;
        private TextBox currentPasswordField;
        private TextBox newPasswordField;
        private TextBox confirmPasswordField;
        private Button changePasswordButton;
        /// <summary>
        /// Limited by the designer to 1 through 999 and starting at 30; loadPreferences overwrites
        /// it with the stored default.
        /// </summary>
        private NumericUpDown expirationField;
        /// <summary>
        /// Drop-down-list style, so only the four fixed unit words can be picked; the selected
        /// string goes as is to setDefaultExpiration.
        /// </summary>
        private ComboBox expirationUnitsField;
        private CheckBox autoUpdateCheckBox;
        private Button saveButton;

        /// <summary>
        /// Labels are locals because no other method reads them; tab indexes 0 to 18 follow the
        /// layout from top to bottom, left column before right.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label primaryAddressLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label addressLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label categoryLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label currentPasswordLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label newPasswordLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label confirmPasswordLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label expirationLabel = new System.Windows.Forms.Label();
            this.primaryAddressField = new System.Windows.Forms.TextBox();
            this.addressList = new System.Windows.Forms.ListBox();
            this.addressField = new System.Windows.Forms.TextBox();
            this.addAddressButton = new System.Windows.Forms.Button();
            this.changeAddressButton = new System.Windows.Forms.Button();
            this.removeAddressButton = new System.Windows.Forms.Button();
            this.categoryList = new System.Windows.Forms.ListBox();
            this.categoryField = new System.Windows.Forms.TextBox();
            this.addCategoryButton = new System.Windows.Forms.Button();
            this.changeCategoryButton = new System.Windows.Forms.Button();
            this.removeCategoryButton = new System.Windows.Forms.Button();
            this.currentPasswordField = new System.Windows.Forms.TextBox();
            this.newPasswordField = new System.Windows.Forms.TextBox();
            this.confirmPasswordField = new System.Windows.Forms.TextBox();
            this.changePasswordButton = new System.Windows.Forms.Button();
            this.expirationField = new System.Windows.Forms.NumericUpDown();
            this.expirationUnitsField = new System.Windows.Forms.ComboBox();
            this.autoUpdateCheckBox = new System.Windows.Forms.CheckBox();
            this.saveButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.expirationField)).BeginInit();
            this.SuspendLayout();
            primaryAddressLabel.Location = new System.Drawing.Point(10, 10);
            primaryAddressLabel.Name = "primaryAddressLabel";
            primaryAddressLabel.Size = new System.Drawing.Size(418, 18);
            primaryAddressLabel.Text = "Primary e-mail address:";
            this.primaryAddressField.Location = new System.Drawing.Point(10, 28);
            this.primaryAddressField.Name = "primaryAddressField";
            this.primaryAddressField.Size = new System.Drawing.Size(418, 22);
            this.primaryAddressField.TabIndex = 0;
            addressLabel.Location = new System.Drawing.Point(10, 60);
            addressLabel.Name = "addressLabel";
            addressLabel.Size = new System.Drawing.Size(205, 18);
            addressLabel.Text = "Other receiving addresses:";
            this.addressList.IntegralHeight = false;
            this.addressList.Location = new System.Drawing.Point(10, 78);
            this.addressList.Name = "addressList";
            this.addressList.Size = new System.Drawing.Size(205, 84);
            this.addressList.TabIndex = 1;
            this.addressList.SelectedIndexChanged += new System.EventHandler(this.addressList_SelectedIndexChanged);
            this.addressField.Location = new System.Drawing.Point(10, 166);
            this.addressField.Name = "addressField";
            this.addressField.Size = new System.Drawing.Size(205, 22);
            this.addressField.TabIndex = 2;
            this.addAddressButton.Location = new System.Drawing.Point(10, 192);
            this.addAddressButton.Name = "addAddressButton";
            this.addAddressButton.Size = new System.Drawing.Size(65, 25);
            this.addAddressButton.TabIndex = 3;
            this.addAddressButton.Text = "Add";
            this.addAddressButton.Click += new System.EventHandler(this.addAddressButton_Click);
            this.changeAddressButton.Location = new System.Drawing.Point(80, 192);
            this.changeAddressButton.Name = "changeAddressButton";
            this.changeAddressButton.Size = new System.Drawing.Size(65, 25);
            this.changeAddressButton.TabIndex = 4;
            this.changeAddressButton.Text = "Change";
            this.changeAddressButton.Click += new System.EventHandler(this.changeAddressButton_Click);
            this.removeAddressButton.Location = new System.Drawing.Point(150, 192);
            this.removeAddressButton.Name = "removeAddressButton";
            this.removeAddressButton.Size = new System.Drawing.Size(65, 25);
            this.removeAddressButton.TabIndex = 5;
            this.removeAddressButton.Text = "Remove";
            this.removeAddressButton.Click += new System.EventHandler(this.removeAddressButton_Click);
            categoryLabel.Location = new System.Drawing.Point(223, 60);
            categoryLabel.Name = "categoryLabel";
            categoryLabel.Size = new System.Drawing.Size(205, 18);
            categoryLabel.Text = "Categories:";
            this.categoryList.IntegralHeight = false;
            this.categoryList.Location = new System.Drawing.Point(223, 78);
            this.categoryList.Name = "categoryList";
            this.categoryList.Size = new System.Drawing.Size(205, 84);
            this.categoryList.TabIndex = 6;
            this.categoryList.SelectedIndexChanged += new System.EventHandler(this.categoryList_SelectedIndexChanged);
            this.categoryField.Location = new System.Drawing.Point(223, 166);
            this.categoryField.Name = "categoryField";
            this.categoryField.Size = new System.Drawing.Size(205, 22);
            this.categoryField.TabIndex = 7;
            this.addCategoryButton.Location = new System.Drawing.Point(223, 192);
            this.addCategoryButton.Name = "addCategoryButton";
            this.addCategoryButton.Size = new System.Drawing.Size(65, 25);
            this.addCategoryButton.TabIndex = 8;
            this.addCategoryButton.Text = "Add";
            this.addCategoryButton.Click += new System.EventHandler(this.addCategoryButton_Click);
            this.changeCategoryButton.Location = new System.Drawing.Point(293, 192);
            this.changeCategoryButton.Name = "changeCategoryButton";
            this.changeCategoryButton.Size = new System.Drawing.Size(65, 25);
            this.changeCategoryButton.TabIndex = 9;
            this.changeCategoryButton.Text = "Change";
            this.changeCategoryButton.Click += new System.EventHandler(this.changeCategoryButton_Click);
            this.removeCategoryButton.Location = new System.Drawing.Point(363, 192);
            this.removeCategoryButton.Name = "removeCategoryButton";
            this.removeCategoryButton.Size = new System.Drawing.Size(65, 25);
            this.removeCategoryButton.TabIndex = 10;
            this.removeCategoryButton.Text = "Remove";
            this.removeCategoryButton.Click += new System.EventHandler(this.removeCategoryButton_Click);
            currentPasswordLabel.Location = new System.Drawing.Point(10, 240);
            currentPasswordLabel.Name = "currentPasswordLabel";
            currentPasswordLabel.Size = new System.Drawing.Size(160, 22);
            currentPasswordLabel.Text = "Current password:";
            currentPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.currentPasswordField.Location = new System.Drawing.Point(175, 240);
            this.currentPasswordField.Name = "currentPasswordField";
            this.currentPasswordField.Size = new System.Drawing.Size(130, 22);
            this.currentPasswordField.TabIndex = 11;
            this.currentPasswordField.UseSystemPasswordChar = true;
            newPasswordLabel.Location = new System.Drawing.Point(10, 267);
            newPasswordLabel.Name = "newPasswordLabel";
            newPasswordLabel.Size = new System.Drawing.Size(160, 22);
            newPasswordLabel.Text = "New password:";
            newPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.newPasswordField.Location = new System.Drawing.Point(175, 267);
            this.newPasswordField.Name = "newPasswordField";
            this.newPasswordField.Size = new System.Drawing.Size(130, 22);
            this.newPasswordField.TabIndex = 12;
            this.newPasswordField.UseSystemPasswordChar = true;
            confirmPasswordLabel.Location = new System.Drawing.Point(10, 294);
            confirmPasswordLabel.Name = "confirmPasswordLabel";
            confirmPasswordLabel.Size = new System.Drawing.Size(160, 22);
            confirmPasswordLabel.Text = "Confirm new password:";
            confirmPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.confirmPasswordField.Location = new System.Drawing.Point(175, 294);
            this.confirmPasswordField.Name = "confirmPasswordField";
            this.confirmPasswordField.Size = new System.Drawing.Size(130, 22);
            this.confirmPasswordField.TabIndex = 13;
            this.confirmPasswordField.UseSystemPasswordChar = true;
            this.changePasswordButton.Location = new System.Drawing.Point(313, 293);
            this.changePasswordButton.Name = "changePasswordButton";
            this.changePasswordButton.Size = new System.Drawing.Size(115, 25);
            this.changePasswordButton.TabIndex = 14;
            this.changePasswordButton.Text = "Change &Password";
            this.changePasswordButton.Click += new System.EventHandler(this.changePasswordButton_Click);
            expirationLabel.Location = new System.Drawing.Point(10, 340);
            expirationLabel.Name = "expirationLabel";
            expirationLabel.Size = new System.Drawing.Size(160, 22);
            expirationLabel.Text = "Default expiration:";
            expirationLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.expirationField.Location = new System.Drawing.Point(175, 340);
            this.expirationField.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
            this.expirationField.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.expirationField.Name = "expirationField";
            this.expirationField.Size = new System.Drawing.Size(55, 22);
            this.expirationField.TabIndex = 15;
            this.expirationField.Value = new decimal(new int[] { 30, 0, 0, 0 });
            this.expirationUnitsField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.expirationUnitsField.Items.AddRange(new object[] { "days", "weeks", "months", "years" });
            this.expirationUnitsField.Location = new System.Drawing.Point(235, 340);
            this.expirationUnitsField.Name = "expirationUnitsField";
            this.expirationUnitsField.Size = new System.Drawing.Size(70, 24);
            this.expirationUnitsField.TabIndex = 16;
            this.autoUpdateCheckBox.Location = new System.Drawing.Point(10, 372);
            this.autoUpdateCheckBox.Name = "autoUpdateCheckBox";
            this.autoUpdateCheckBox.Size = new System.Drawing.Size(418, 22);
            this.autoUpdateCheckBox.TabIndex = 17;
            this.autoUpdateCheckBox.Text = "Check for new versions of TormeRa automatically";
            this.saveButton.Location = new System.Drawing.Point(343, 417);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(85, 25);
            this.saveButton.TabIndex = 18;
            this.saveButton.Text = "&Save";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            this.Controls.Add(primaryAddressLabel);
            this.Controls.Add(this.primaryAddressField);
            this.Controls.Add(addressLabel);
            this.Controls.Add(this.addressList);
            this.Controls.Add(this.addressField);
            this.Controls.Add(this.addAddressButton);
            this.Controls.Add(this.changeAddressButton);
            this.Controls.Add(this.removeAddressButton);
            this.Controls.Add(categoryLabel);
            this.Controls.Add(this.categoryList);
            this.Controls.Add(this.categoryField);
            this.Controls.Add(this.addCategoryButton);
            this.Controls.Add(this.changeCategoryButton);
            this.Controls.Add(this.removeCategoryButton);
            this.Controls.Add(currentPasswordLabel);
            this.Controls.Add(this.currentPasswordField);
            this.Controls.Add(newPasswordLabel);
            this.Controls.Add(this.newPasswordField);
            this.Controls.Add(confirmPasswordLabel);
            this.Controls.Add(this.confirmPasswordField);
            this.Controls.Add(this.changePasswordButton);
            this.Controls.Add(expirationLabel);
            this.Controls.Add(this.expirationField);
            this.Controls.Add(this.expirationUnitsField);
            this.Controls.Add(this.autoUpdateCheckBox);
            this.Controls.Add(this.saveButton);
            this.Name = "GmmPanelPreferences";
            this.Size = new System.Drawing.Size(438, 452);
            ((System.ComponentModel.ISupportInitialize)(this.expirationField)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Null until initPanel runs; OnVisibleChanged checks for that, but the handlers use it
        /// directly.
        /// </summary>
        private GmmDataManager dataManager;
        /// <summary>
        /// The address as last read from the server; Save pairs it with the field's text as the old
        /// and new values of one tracker.
        /// </summary>
        private string primaryAddress;

        // one tracker for each item shown, in list order, then one for each item removed
        private List<GmmEditTracker> addressEdits = new List<GmmEditTracker>();
        /// <summary>
        /// Kept in the same layout as addressEdits, for the category list.
        /// </summary>
        private List<GmmEditTracker> categoryEdits = new List<GmmEditTracker>();

        public GmmPanelPreferences()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the page is used, since loading and every handler go through the
        /// manager.
        /// </summary>
        public override void initPanel(GmmDataManager argDataManager)
        {
            dataManager = argDataManager;
            loadPreferences();
        }

        // other pages add categories, so the page reads the server again when it is shown
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible && dataManager != null)
            {
                loadPreferences();
            }
        }

        private void loadPreferences()
        {
            // Expiration and auto-update are set outside the try, so a failure in the account
            // calls below still leaves them shown.
            expirationField.Value = dataManager.getDefaultExpiration();
            expirationUnitsField.SelectedItem = dataManager.getDefaultExpirationUnits();
            autoUpdateCheckBox.Checked = Program.AutoUpdateApp;
            try
            {
                primaryAddress = dataManager.getAccountDetail().accountEmail;
                primaryAddressField.Text = primaryAddress;
                // Refilling replaces the items and trackers, so any unsaved additions, changes or
                // removals are dropped.
                fillList(addressList, addressEdits, dataManager.getTargetAddresses(false));
                fillList(categoryList, categoryEdits, dataManager.getCategoryNames());
            }
            catch (Exception ex)
            {
                // A failure part way leaves earlier fields updated and later ones showing their
                // previous values.
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }

        private void fillList(ListBox argList, List<GmmEditTracker> argEdits, IEnumerable<string> argValues)
        {
            argList.Items.Clear();
            argEdits.Clear();
            foreach (string value in argValues)
            {
                argList.Items.Add(value);
                // Equal old and new values mark a loaded item as unchanged.
                argEdits.Add(new GmmEditTracker(value, value));
            }
        }

        // the trimmed text of a field, or null after telling the user that it is empty
        private string readValue(TextBox argField, string argEmptyMessage)
        {
            // Trimmed, so text of only spaces counts as empty; the caller gets the trimmed text.
            string value = argField.Text.Trim();
            if (value == "")
            {
                MessageBox.Show(this, argEmptyMessage, "TormeRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                argField.Focus();
                return null;
            }
            return value;
        }

        private void addItem(ListBox argList, List<GmmEditTracker> argEdits, TextBox argField, string argEmptyMessage)
        {
            string value = readValue(argField, argEmptyMessage);
            if (value == null)
            {
                return;
            }
            // Inserted at Items.Count so it lands after the shown items and before removed ones:
            // with trackers [a, b, removed] it goes to index 2. An empty old value marks it as
            // new.
            argEdits.Insert(argList.Items.Count, new GmmEditTracker("", value));
            argList.Items.Add(value);
        }

        private void changeItem(ListBox argList, List<GmmEditTracker> argEdits, TextBox argField, string argEmptyMessage)
        {
            int index = argList.SelectedIndex;
            // With nothing selected the click does nothing and shows no message.
            string value = index < 0 ? null : readValue(argField, argEmptyMessage);
            if (value == null)
            {
                return;
            }
            // Only the new value changes; the old value keeps what the server had, or stays empty
            // for an item added since loading.
            argEdits[index].newValue = value;
            argList.Items[index] = value;
        }

        private void removeItem(ListBox argList, List<GmmEditTracker> argEdits)
        {
            int index = argList.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            // Moving the tracker past the shown items keeps tracker indexes equal to list indexes,
            // and an empty new value marks it removed; an item added and removed before saving
            // leaves both values empty.
            GmmEditTracker removed = argEdits[index];
            removed.newValue = "";
            argEdits.RemoveAt(index);
            argEdits.Add(removed);
            argList.Items.RemoveAt(index);
        }

        // removals are sent first, so a value removed and then given to another item stays
        private static List<GmmEditTracker> removalsFirst(List<GmmEditTracker> argEdits)
        {
            // OrderBy is stable and false sorts before true, so [b→c, a→"", ""→x] becomes [a→"",
            // b→c, ""→x].
            return argEdits.OrderBy(edit => edit.newValue != "").ToList();
        }

        private void addressList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection leaves the field's text as it was.
            if (addressList.SelectedItem != null)
            {
                addressField.Text = (string)addressList.SelectedItem;
            }
        }

        private void categoryList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (categoryList.SelectedItem != null)
            {
                categoryField.Text = (string)categoryList.SelectedItem;
            }
        }

        /// <summary>
        /// Addresses and categories share the list helpers, differing only in the list, tracker
        /// list, field and message.
        /// </summary>
        private void addAddressButton_Click(object sender, EventArgs e)
        {
            addItem(addressList, addressEdits, addressField, "Please enter an e-mail address.");
        }

        private void changeAddressButton_Click(object sender, EventArgs e)
        {
            changeItem(addressList, addressEdits, addressField, "Please enter an e-mail address.");
        }

        private void removeAddressButton_Click(object sender, EventArgs e)
        {
            removeItem(addressList, addressEdits);
        }

        private void addCategoryButton_Click(object sender, EventArgs e)
        {
            addItem(categoryList, categoryEdits, categoryField, "Please enter a category name.");
        }

        private void changeCategoryButton_Click(object sender, EventArgs e)
        {
            changeItem(categoryList, categoryEdits, categoryField, "Please enter a category name.");
        }

        private void removeCategoryButton_Click(object sender, EventArgs e)
        {
            removeItem(categoryList, categoryEdits);
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // An empty primary address cancels the whole save before anything is sent.
            string address = readValue(primaryAddressField, "Please enter your primary e-mail address.");
            if (address == null)
            {
                return;
            }

            try
            {
                // The calls run in order and the first exception skips the rest: a refused address
                // change leaves categories unsent while the expiration is already stored.
                dataManager.setDefaultExpiration((int)expirationField.Value, (string)expirationUnitsField.SelectedItem);
                // setting it again would put the next upgrade check off
                if (autoUpdateCheckBox.Checked != Program.AutoUpdateApp)
                {
                    Program.AutoUpdateApp = autoUpdateCheckBox.Checked;
                }
                // If the text matches the loaded address, old and new values are equal.
                dataManager.modifyPrimaryAddress(new GmmEditTracker(primaryAddress, address));
                dataManager.modifyAlternateAddresses(removalsFirst(addressEdits));
                dataManager.modifyCategories(removalsFirst(categoryEdits));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }

            // the page shows what the server holds now, also after a part was refused
            loadPreferences();
        }

        private void changePasswordButton_Click(object sender, EventArgs e)
        {
            string message = null;
            // Only the first failed check is reported, and the current password is checked through
            // the manager before the new ones; password text is used as typed, without the
            // trimming readValue does.
            if (!dataManager.checkPassword(currentPasswordField.Text))
            {
                message = "The current password is not correct.";
            }
            else if (newPasswordField.Text == "")
            {
                message = "Please enter a new password.";
            }
            else if (newPasswordField.Text != confirmPasswordField.Text)
            {
                message = "The new passwords do not match.";
            }

            if (message != null)
            {
                MessageBox.Show(this, message, "TormeRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                dataManager.modifyPassword(newPasswordField.Text);
                // Logged only after modifyPassword returned without throwing.
                Program.Inst.EventLogger.LogChangePassword();
                // Cleared only on success; after a failure the fields keep what was typed.
                currentPasswordField.Text = newPasswordField.Text = confirmPasswordField.Text = "";
                MessageBox.Show(this, "Your password has been changed.", "TormeRa");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }
    }
}

/*
 * Lists the user's e-mail accounts from GmmDataManager, narrowed by a status filter and a category
 * filter, and edits one account at a time in a detail group. initPanel fills the status filter,
 * subscribes to the data manager's change events and calls loadLists. loadLists rebuilds the
 * category filter and the receiving-address and category choices, then calls refreshList, which
 * reloads the list and reselects the account by its name@domain address. Selecting a row fetches
 * full detail into selectedAccount, which saveButton_Click writes back. The filling flag stops
 * filter change events from reloading the list while filter items are rebuilt.
 */
using System;
using System.Windows.Forms;

namespace TormeRa
{
    /// <summary>
    /// The user's e-mail accounts, filtered by status and category, with the chosen account's
    /// details to change and save.
    /// </summary>
    public class GmmPanelAccounts : GMMPanel
    {
        #region Designer members
        private ComboBox statusFilter;
        private ComboBox categoryFilter;
        private ListView accountList;
        private Button addButton;
        private GroupBox detailGroup;
        private ComboBox targetCombo;
        private ComboBox categoryCombo;
        private TextBox expirationField;
        private CheckBox forwardCheck;
        private TextBox descriptionField;
        private Label lastSentLabel;
        private Label lastReceivedLabel;
        private Button saveButton;
        #endregion

        /// <summary>
        /// First item of both filters; filterValue turns index 0 into null, meaning no filter.
        /// </summary>
        private const string allItem = "All";
        private GmmDataManager dataManager;
        /// <summary>
        /// Detail fetched for the single selected row, or null; the detail group is enabled only
        /// while it is set.
        /// </summary>
        private GmmEmailAccount selectedAccount;
        /// <summary>
        /// True while filter items are rebuilt, so filter_SelectedIndexChanged skips refreshList.
        /// </summary>
        private bool filling;

        public GmmPanelAccounts()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.Windows.Forms.Label headerLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label statusLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label categoryFilterLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label targetLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label categoryLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label expirationLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label expirationHint = new System.Windows.Forms.Label();
            System.Windows.Forms.Label descriptionLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.ColumnHeader addressColumn = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.ColumnHeader targetColumn = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.ColumnHeader categoryColumn = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.ColumnHeader expirationColumn = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.ColumnHeader statusColumn = new System.Windows.Forms.ColumnHeader();
            this.statusFilter = new System.Windows.Forms.ComboBox();
            this.categoryFilter = new System.Windows.Forms.ComboBox();
            this.accountList = new System.Windows.Forms.ListView();
            this.addButton = new System.Windows.Forms.Button();
            this.detailGroup = new System.Windows.Forms.GroupBox();
            this.targetCombo = new System.Windows.Forms.ComboBox();
            this.categoryCombo = new System.Windows.Forms.ComboBox();
            this.expirationField = new System.Windows.Forms.TextBox();
            this.forwardCheck = new System.Windows.Forms.CheckBox();
            this.descriptionField = new System.Windows.Forms.TextBox();
            this.lastSentLabel = new System.Windows.Forms.Label();
            this.lastReceivedLabel = new System.Windows.Forms.Label();
            this.saveButton = new System.Windows.Forms.Button();
            this.detailGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // headerLabel
            // 
            headerLabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            headerLabel.Location = new System.Drawing.Point(10, 10);
            headerLabel.Name = "headerLabel";
            headerLabel.Size = new System.Drawing.Size(300, 22);
            headerLabel.Text = "E-mail Accounts";
            // 
            // statusLabel
            // 
            statusLabel.Location = new System.Drawing.Point(10, 43);
            statusLabel.Name = "statusLabel";
            statusLabel.Size = new System.Drawing.Size(48, 19);
            statusLabel.Text = "Status:";
            // 
            // statusFilter
            // 
            this.statusFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.statusFilter.Location = new System.Drawing.Point(60, 40);
            this.statusFilter.Name = "statusFilter";
            this.statusFilter.Size = new System.Drawing.Size(110, 24);
            this.statusFilter.TabIndex = 0;
            this.statusFilter.SelectedIndexChanged += new System.EventHandler(this.filter_SelectedIndexChanged);
            // 
            // categoryFilterLabel
            // 
            categoryFilterLabel.Location = new System.Drawing.Point(185, 43);
            categoryFilterLabel.Name = "categoryFilterLabel";
            categoryFilterLabel.Size = new System.Drawing.Size(66, 19);
            categoryFilterLabel.Text = "Category:";
            // 
            // categoryFilter
            // 
            this.categoryFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.categoryFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.categoryFilter.Location = new System.Drawing.Point(253, 40);
            this.categoryFilter.Name = "categoryFilter";
            this.categoryFilter.Size = new System.Drawing.Size(175, 24);
            this.categoryFilter.TabIndex = 1;
            this.categoryFilter.SelectedIndexChanged += new System.EventHandler(this.filter_SelectedIndexChanged);
            // 
            // accountList
            // 
            addressColumn.Text = "Address";
            addressColumn.Width = 118;
            targetColumn.Text = "Receiving address";
            targetColumn.Width = 108;
            categoryColumn.Text = "Category";
            categoryColumn.Width = 62;
            expirationColumn.Text = "Expiration";
            expirationColumn.Width = 70;
            statusColumn.Text = "Status";
            statusColumn.Width = 55;
            this.accountList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.accountList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { addressColumn, targetColumn, categoryColumn, expirationColumn, statusColumn });
            this.accountList.FullRowSelect = true;
            this.accountList.HideSelection = false;
            this.accountList.Location = new System.Drawing.Point(10, 72);
            this.accountList.MultiSelect = false;
            this.accountList.Name = "accountList";
            this.accountList.Size = new System.Drawing.Size(418, 136);
            this.accountList.TabIndex = 2;
            this.accountList.View = System.Windows.Forms.View.Details;
            this.accountList.SelectedIndexChanged += new System.EventHandler(this.accountList_SelectedIndexChanged);
            // 
            // addButton
            // 
            this.addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.addButton.Location = new System.Drawing.Point(10, 214);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(75, 25);
            this.addButton.TabIndex = 3;
            this.addButton.Text = "&Add...";
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // detail fields
            // 
            targetLabel.Location = new System.Drawing.Point(10, 23);
            targetLabel.Size = new System.Drawing.Size(120, 19);
            targetLabel.Text = "Receiving address:";
            this.targetCombo.Location = new System.Drawing.Point(135, 20);
            this.targetCombo.Name = "targetCombo";
            this.targetCombo.Size = new System.Drawing.Size(270, 24);
            this.targetCombo.TabIndex = 0;
            categoryLabel.Location = new System.Drawing.Point(10, 51);
            categoryLabel.Size = new System.Drawing.Size(120, 19);
            categoryLabel.Text = "Category:";
            this.categoryCombo.Location = new System.Drawing.Point(135, 48);
            this.categoryCombo.Name = "categoryCombo";
            this.categoryCombo.Size = new System.Drawing.Size(170, 24);
            this.categoryCombo.TabIndex = 1;
            expirationLabel.Location = new System.Drawing.Point(10, 79);
            expirationLabel.Size = new System.Drawing.Size(120, 19);
            expirationLabel.Text = "Expiration:";
            this.expirationField.Location = new System.Drawing.Point(135, 76);
            this.expirationField.Name = "expirationField";
            this.expirationField.Size = new System.Drawing.Size(100, 22);
            this.expirationField.TabIndex = 2;
            expirationHint.Location = new System.Drawing.Point(240, 79);
            expirationHint.Size = new System.Drawing.Size(170, 19);
            expirationHint.Text = "yyyy-mm-dd, blank: never";
            this.forwardCheck.Location = new System.Drawing.Point(135, 102);
            this.forwardCheck.Name = "forwardCheck";
            this.forwardCheck.Size = new System.Drawing.Size(270, 22);
            this.forwardCheck.TabIndex = 3;
            this.forwardCheck.Text = "Forward to the receiving address";
            descriptionLabel.Location = new System.Drawing.Point(10, 131);
            descriptionLabel.Size = new System.Drawing.Size(120, 19);
            descriptionLabel.Text = "Description:";
            this.descriptionField.Location = new System.Drawing.Point(135, 128);
            this.descriptionField.Name = "descriptionField";
            this.descriptionField.Size = new System.Drawing.Size(270, 22);
            this.descriptionField.TabIndex = 4;
            this.lastSentLabel.Location = new System.Drawing.Point(10, 160);
            this.lastSentLabel.Name = "lastSentLabel";
            this.lastSentLabel.Size = new System.Drawing.Size(310, 18);
            this.lastReceivedLabel.Location = new System.Drawing.Point(10, 178);
            this.lastReceivedLabel.Name = "lastReceivedLabel";
            this.lastReceivedLabel.Size = new System.Drawing.Size(310, 18);
            this.saveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.saveButton.Location = new System.Drawing.Point(330, 168);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 25);
            this.saveButton.TabIndex = 5;
            this.saveButton.Text = "&Save";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // detailGroup
            // 
            this.detailGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.detailGroup.Controls.AddRange(new System.Windows.Forms.Control[] { targetLabel, this.targetCombo, categoryLabel, this.categoryCombo, expirationLabel, this.expirationField, expirationHint, this.forwardCheck, descriptionLabel, this.descriptionField, this.lastSentLabel, this.lastReceivedLabel, this.saveButton });
            this.detailGroup.Enabled = false;
            this.detailGroup.Location = new System.Drawing.Point(10, 245);
            this.detailGroup.Name = "detailGroup";
            this.detailGroup.Size = new System.Drawing.Size(418, 202);
            this.detailGroup.TabIndex = 4;
            this.detailGroup.TabStop = false;
            this.detailGroup.Text = "Account details";
            // 
            // GmmPanelAccounts
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.AddRange(new System.Windows.Forms.Control[] { headerLabel, statusLabel, this.statusFilter, categoryFilterLabel, this.categoryFilter, this.accountList, this.addButton, this.detailGroup });
            this.Name = "GmmPanelAccounts";
            this.Size = new System.Drawing.Size(438, 452);
            this.detailGroup.ResumeLayout(false);
            this.detailGroup.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        public override void initPanel(GmmDataManager argDataManager)
        {
            // filling stays true until loadLists clears it before its own refreshList; without it,
            // setting SelectedIndex below would refresh the list before dataManager is assigned.
            filling = true;
            statusFilter.Items.Add(allItem);
            statusFilter.Items.AddRange(argDataManager.getStatusValues());
            statusFilter.SelectedIndex = 0;
            dataManager = argDataManager;
            // Both events rebuild the choices and the list through loadLists.
            dataManager.EmailAccountsChanged += new EventHandler(dataManager_Changed);
            dataManager.AccountInformationChanged += new EventHandler(dataManager_Changed);
            loadLists();
        }

        #region Event Handlers

        private void dataManager_Changed(object sender, EventArgs e)
        {
            loadLists();
        }

        private void filter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!filling)
                refreshList();
        }

        private void accountList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Cleared first, so an empty selection or a failed fetch leaves the detail group
            // disabled.
            selectedAccount = null;
            if (accountList.SelectedItems.Count == 1)
            {
                // The Tag holds the list entry built in refreshList, and the full record is
                // fetched again by name and domain.
                GmmEmailAccount account = (GmmEmailAccount)accountList.SelectedItems[0].Tag;
                try
                {
                    selectedAccount = dataManager.getEmailAccountDetail(account.name, account.domain);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "TormeRa");
                }
            }
            // A new GmmEmailAccount stands in when nothing is selected, so the fields show its
            // default values.
            GmmEmailAccount shown = selectedAccount ?? new GmmEmailAccount();
            targetCombo.Text = shown.targetEmail;
            categoryCombo.Text = shown.categoryName;
            expirationField.Text = shown.expirationDate;
            forwardCheck.Checked = shown.forward;
            descriptionField.Text = shown.description;
            lastSentLabel.Text = "Last sent: " + (shown.dateLastSent ?? "never");
            lastReceivedLabel.Text = "Last received: " + (shown.dateLastReceived ?? "never");
            detailGroup.Enabled = selectedAccount != null;
        }

        /// <summary>
        /// Nothing here reloads the list; it changes only through the data manager's change events.
        /// </summary>
        private void addButton_Click(object sender, EventArgs e)
        {
            new GmmFormCreateEmailAccount(dataManager).ShowDialog();
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // Only reachable while detailGroup is enabled, which is when selectedAccount is set.
            selectedAccount.targetEmail = targetCombo.Text.Trim();
            selectedAccount.categoryName = categoryCombo.Text.Trim();
            // A blank expiration is stored as null, which refreshList shows as "Never"; other text
            // is passed on trimmed, as typed.
            selectedAccount.expirationDate = expirationField.Text.Trim().Length > 0 ? expirationField.Text.Trim() : null;
            selectedAccount.forward = forwardCheck.Checked;
            // Description, unlike the other fields, is not trimmed.
            selectedAccount.description = descriptionField.Text;
            try
            {
                dataManager.updateEmailAccount(selectedAccount);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }

        #endregion

        #region Methods

        // Refills the category filter and the detail choices, keeping the chosen filter, then the list.
        private void loadLists()
        {
            filling = true;
            try
            {
                string[] categories = dataManager.getCategoryNames();
                string[] targets = dataManager.getTargetAddresses(true).ToArray();
                targetCombo.Items.Clear();
                targetCombo.Items.AddRange(targets);
                categoryCombo.Items.Clear();
                categoryCombo.Items.AddRange(categories);
                // The chosen category is read before Clear so it can be selected again; if it no
                // longer exists, IndexOf gives -1 and Math.Max falls back to 0, the All item.
                string category = categoryFilter.Text;
                categoryFilter.Items.Clear();
                categoryFilter.Items.Add(allItem);
                categoryFilter.Items.AddRange(categories);
                categoryFilter.SelectedIndex = Math.Max(0, categoryFilter.Items.IndexOf(category));
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
            // filling is cleared even after an error, so the filters respond again and the list
            // still refreshes.
            filling = false;
            refreshList();
        }

        // Lists the accounts that pass the filters, keeping the chosen account chosen.
        private void refreshList()
        {
            // The chosen account is captured as name@domain before Clear, because clearing the
            // list can deselect the row and reset selectedAccount through
            // accountList_SelectedIndexChanged.
            string chosen = selectedAccount == null ? null : selectedAccount.name + "@" + selectedAccount.domain;
            try
            {
                GmmEmailAccountList accounts = dataManager.getEmailAccounts(filterValue(statusFilter), filterValue(categoryFilter));
                string[] statusValues = dataManager.getStatusValues();
                accountList.BeginUpdate();
                accountList.Items.Clear();
                foreach (GmmEmailAccount account in accounts)
                {
                    string address = account.name + "@" + account.domain;
                    // A null expiration shows as "Never", and the status column takes status value
                    // 1 for expired accounts and value 0 otherwise.
                    ListViewItem item = new ListViewItem(new string[] { address, account.targetEmail, account.categoryName, account.expirationDate ?? "Never", statusValues[account.expired ? 1 : 0] });
                    item.Tag = account;
                    accountList.Items.Add(item);
                    // Selecting the matching row raises accountList_SelectedIndexChanged, which
                    // fetches the detail again; when no row matches, nothing stays selected.
                    item.Selected = address == chosen;
                }
                accountList.EndUpdate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }

        private static string filterValue(ComboBox argFilter)
        {
            // Index 0 is the All item, so it yields null and the data manager gets no filter for
            // that field; otherwise the selected text is passed.
            return argFilter.SelectedIndex > 0 ? (string)argFilter.SelectedItem : null;
        }

        #endregion
    }
}

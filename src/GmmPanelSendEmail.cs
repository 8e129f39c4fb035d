/*
 * Fills a From list with the user's accounts as name@domain strings and sends the typed message
 * through the data manager when Send is clicked. initPanel must run before any send or reload,
 * since it supplies the data manager, subscribes loadAccounts to account changes and does the
 * first load. Send checks From and To, passes an optional attachment path and its bare file name,
 * logs the send, and clears the message and attachment; any exception from loading or sending is
 * shown in a message box instead.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace TormeRa
{
    /// <summary>
    /// Sends a message, with an optional attachment, from one of the user's e-mail accounts.
    /// </summary>
    public class GmmPanelSendEmail : GMMPanel
    {
        #region Designer members
        /// <summary>
        /// DropDownList style means Text is either one of the loaded name@domain items or empty
        /// when nothing is selected.
        /// </summary>
        private ComboBox fromCombo;
        private TextBox toField;
        private TextBox subjectField;
        private TextBox messageField;
        private TextBox attachmentField;
        private Button browseButton;
        private Button sendButton;
        private OpenFileDialog attachmentDialog;
        #endregion

        private GmmDataManager dataManager;

        public GmmPanelSendEmail()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.Windows.Forms.Label headerLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label fromLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label toLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label subjectLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label messageLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label attachmentLabel = new System.Windows.Forms.Label();
            this.fromCombo = new System.Windows.Forms.ComboBox();
            this.toField = new System.Windows.Forms.TextBox();
            this.subjectField = new System.Windows.Forms.TextBox();
            this.messageField = new System.Windows.Forms.TextBox();
            this.attachmentField = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.sendButton = new System.Windows.Forms.Button();
            this.attachmentDialog = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // headerLabel
            // 
            headerLabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
            headerLabel.Location = new System.Drawing.Point(10, 10);
            headerLabel.Name = "headerLabel";
            headerLabel.Size = new System.Drawing.Size(300, 22);
            headerLabel.Text = "Send E-mail";
            // 
            // labels
            // 
            fromLabel.Location = new System.Drawing.Point(10, 45);
            fromLabel.Size = new System.Drawing.Size(80, 19);
            fromLabel.Text = "From:";
            toLabel.Location = new System.Drawing.Point(10, 75);
            toLabel.Size = new System.Drawing.Size(80, 19);
            toLabel.Text = "To:";
            subjectLabel.Location = new System.Drawing.Point(10, 105);
            subjectLabel.Size = new System.Drawing.Size(80, 19);
            subjectLabel.Text = "Subject:";
            messageLabel.Location = new System.Drawing.Point(10, 135);
            messageLabel.Size = new System.Drawing.Size(80, 19);
            messageLabel.Text = "Message:";
            attachmentLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            attachmentLabel.Location = new System.Drawing.Point(10, 375);
            attachmentLabel.Size = new System.Drawing.Size(80, 19);
            attachmentLabel.Text = "Attachment:";
            // 
            // fromCombo
            // 
            this.fromCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.fromCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fromCombo.Location = new System.Drawing.Point(95, 42);
            this.fromCombo.Name = "fromCombo";
            this.fromCombo.Size = new System.Drawing.Size(333, 24);
            this.fromCombo.TabIndex = 0;
            // 
            // toField
            // 
            this.toField.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.toField.Location = new System.Drawing.Point(95, 72);
            this.toField.Name = "toField";
            this.toField.Size = new System.Drawing.Size(333, 22);
            this.toField.TabIndex = 1;
            // 
            // subjectField
            // 
            this.subjectField.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.subjectField.Location = new System.Drawing.Point(95, 102);
            this.subjectField.Name = "subjectField";
            this.subjectField.Size = new System.Drawing.Size(333, 22);
            this.subjectField.TabIndex = 2;
            // 
            // messageField
            // 
            this.messageField.AcceptsReturn = true;
            this.messageField.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.messageField.Location = new System.Drawing.Point(95, 132);
            this.messageField.Multiline = true;
            this.messageField.Name = "messageField";
            this.messageField.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.messageField.Size = new System.Drawing.Size(333, 228);
            this.messageField.TabIndex = 3;
            // 
            // attachmentField
            // 
            this.attachmentField.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.attachmentField.Location = new System.Drawing.Point(95, 372);
            this.attachmentField.Name = "attachmentField";
            this.attachmentField.Size = new System.Drawing.Size(248, 22);
            this.attachmentField.TabIndex = 4;
            // 
            // browseButton
            // 
            this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.browseButton.Location = new System.Drawing.Point(353, 371);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 25);
            this.browseButton.TabIndex = 5;
            this.browseButton.Text = "&Browse...";
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // sendButton
            // 
            this.sendButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.sendButton.Location = new System.Drawing.Point(353, 412);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(75, 25);
            this.sendButton.TabIndex = 6;
            this.sendButton.Text = "&Send";
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // attachmentDialog
            // 
            this.attachmentDialog.Title = "Choose an attachment";
            // 
            // GmmPanelSendEmail
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.AddRange(new System.Windows.Forms.Control[] { headerLabel, fromLabel, this.fromCombo, toLabel, this.toField, subjectLabel, this.subjectField, messageLabel, this.messageField, attachmentLabel, this.attachmentField, this.browseButton, this.sendButton });
            this.Name = "GmmPanelSendEmail";
            this.Size = new System.Drawing.Size(438, 452);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        public override void initPanel(GmmDataManager argDataManager)
        {
            dataManager = argDataManager;
            dataManager.EmailAccountsChanged += new EventHandler(dataManager_EmailAccountsChanged);
            loadAccounts();
        }

        #region Event Handlers

        private void dataManager_EmailAccountsChanged(object sender, EventArgs e)
        {
            loadAccounts();
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            if (attachmentDialog.ShowDialog(this) == DialogResult.OK)
                attachmentField.Text = attachmentDialog.FileName;
        }

        private void sendButton_Click(object sender, EventArgs e)
        {
            string from = fromCombo.Text;
            string to = toField.Text.Trim();
            // From is tested first, so with both fields empty only the account message appears.
            if (from.Length == 0 || to.Length == 0)
            {
                MessageBox.Show(this, from.Length == 0 ? "Please choose the account to send from." : "Please enter the address to send to.", "TormeRa");
                return;
            }
            // A blank or all-space attachment box becomes null, and Path.GetFileName(null) gives
            // null too, so no file name is passed either.
            string attachmentPath = attachmentField.Text.Trim().Length > 0 ? attachmentField.Text.Trim() : null;
            try
            {
                dataManager.sendEmail(from, to, subjectField.Text, messageField.Text, attachmentPath, Path.GetFileName(attachmentPath));
                Program.Inst.EventLogger.LogSendEmail(from, to);
                MessageBox.Show(this, "Your message was sent.", "TormeRa");
                // Only the message and attachment are cleared; From, To and Subject stay for a
                // follow-up message, and nothing is cleared when sending throws.
                messageField.Text = "";
                attachmentField.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }

        #endregion

        // Lists the user's accounts to send from, keeping the chosen one.
        private void loadAccounts()
        {
            try
            {
                GmmEmailAccountList accounts = dataManager.getEmailAccounts(null, null);
                string from = fromCombo.Text;
                fromCombo.Items.Clear();
                foreach (GmmEmailAccount account in accounts)
                    fromCombo.Items.Add(account.name + "@" + account.domain);
                int index = fromCombo.Items.IndexOf(from);
                // Keeps the earlier choice if it is still listed, otherwise picks the first item,
                // or leaves -1 when there are no accounts. Example: the selected account is
                // removed, IndexOf gives -1, so item 0 becomes selected.
                fromCombo.SelectedIndex = index < 0 && fromCombo.Items.Count > 0 ? 0 : index;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "TormeRa");
            }
        }
    }
}

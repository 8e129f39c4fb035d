/*
 * Builds, for each test, a fresh user with two accounts on one domain: work1 in category work, and
 * home1 in home with a 2000-01-01 expiration. It then shows a main form and closes it in Dispose.
 * The tests drive the accounts and send pages through their private controls, collect message-box
 * texts through Ui.Run, and check results against the data manager, the outbox and the event log.
 * Accounts added or changed through the data manager after the form is up must show on both pages
 * without any reload call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TormeRa.Tests
{
    [Collection("App")]
    public class AccountsAndSendPageTests : IDisposable
    {
        const string Domain = "alias.example";
        readonly AppFixture app;
        readonly GmmDataManager data;
        readonly MainForm form;

        public AccountsAndSendPageTests(AppFixture app)
        {
            this.app = app;
            data = app.NewUser();
            Add("work1", "work", null);
            Add("home1", "home", "2000-01-01");
            form = new MainForm();
            form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Close();
        }

        void Add(string name, string category, string expiration)
        {
            // Every account forwards to the user's first target address, and names get the user
            // name as a suffix, matching the full address that A builds.
            string target = data.getTargetAddresses(true)[0];
            data.addEmailAccount(new GmmEmailAccount { name = name + "." + data.getUsername(), domain = Domain, targetEmail = target, categoryName = category, expirationDate = expiration, description = "" });
        }

        string A(string name)
        {
            return name + "." + data.getUsername() + "@" + Domain;
        }

        T Page<T>(string name)
        {
            // Pages are private fields of MainForm and are read by reflection.
            return (T)AppFixture.GetField(form, name);
        }

        static List<string> Messages(Action action)
        {
            List<string> messages = new List<string>();
            Ui.Run(action, f => { if (Ui.IsMessageBox(f)) Ui.Answer(f, messages); });
            return messages;
        }

        static string[] Listed(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        [Fact]
        public void AccountsPageListsFiltersSavesAndFollowsChanges()
        {
            form.GotoPage_Accounts();
            GmmPanelAccounts page = Page<GmmPanelAccounts>("panelAccounts");
            ListView list = Ui.Control<ListView>(page, "accountList");
            ComboBox status = Ui.Control<ComboBox>(page, "statusFilter"), category = Ui.Control<ComboBox>(page, "categoryFilter");
            // work1 was added first but home1 is listed first, so the list is ordered by address.
            Assert.Equal(new[] { A("home1"), A("work1") }, Listed(list));

            status.SelectedItem = "Disabled";
            // Only home1, whose expiration date is past, counts as Disabled.
            Assert.Equal(new[] { A("home1") }, Listed(list));
            status.SelectedIndex = 0;
            category.SelectedItem = "work";
            Assert.Equal(new[] { A("work1") }, Listed(list));
            category.SelectedIndex = 0;

            // With both filters reset to index 0, item 1 is work1, and selecting it loads its
            // category into the editor.
            list.Items[1].Selected = true;
            Assert.Equal("work", Ui.Control<ComboBox>(page, "categoryCombo").Text);
            Ui.SetText(page, "categoryCombo", "travel");
            Ui.SetText(page, "expirationField", "2099-12-31");
            Ui.SetText(page, "descriptionField", "trips");
            Ui.Click(page, "saveButton");
            GmmEmailAccount saved = data.getEmailAccountDetail("work1." + data.getUsername(), Domain);
            Assert.Equal(new[] { "travel", "2099-12-31", "trips" }, new[] { saved.categoryName, saved.expirationDate, saved.description });
            Assert.Contains("travel", category.Items.Cast<string>());
            // SubItems[3] is the expiration column, and SubItems[2], checked below, is the
            // category column.
            Assert.Equal("2099-12-31", list.Items[1].SubItems[3].Text);

            Add("new1", "home", null);
            // new1, added through the data manager, appears in sorted place without touching the
            // page.
            Assert.Equal(new[] { A("home1"), A("new1"), A("work1") }, Listed(list));
            data.modifyCategories(new List<GmmEditTracker> { new GmmEditTracker("travel", "trips") });
            Assert.Equal("trips", list.Items[2].SubItems[2].Text);
            Assert.Contains("trips", category.Items.Cast<string>());

            bool opened = false;
            // Any form other than the main one is recorded and closed at once, so the click does
            // not block the test.
            Ui.Run(() => Ui.Click(page, "addButton"), f => { if (f != form) { opened = f is GmmFormCreateEmailAccount; f.Close(); } });
            Assert.True(opened);
        }

        [Fact]
        public void SendPageSendsWithAttachmentAndLogs()
        {
            GmmPanelSendEmail page = Page<GmmPanelSendEmail>("panelSendEmail");
            ComboBox from = Ui.Control<ComboBox>(page, "fromCombo");
            // late1 is added after the form is shown, so finding it in From proves that the send
            // page reloads on account changes.
            Add("late1", "work", null);
            Assert.Contains(A("late1"), from.Items.Cast<string>());

            // 411 copies of a three-byte group make the 1233-byte file that attachment_size must
            // report.
            string file = Path.GetTempFileName();
            // base64 of these bytes is all "+"
            File.WriteAllBytes(file, Enumerable.Repeat(new byte[] { 0xFB, 0xEF, 0xBE }, 411).SelectMany(b => b).ToArray());
            from.SelectedItem = A("work1");
            Ui.SetText(page, "toField", "friend@mail.example");
            Ui.SetText(page, "subjectField", "Hello");
            Ui.SetText(page, "messageField", "See the file: 1+1=2 & 50% off, caf\u00e9");
            // the file as Browse puts it in: Mono's own file dialog is left out, since it can hang on a busy folder
            Ui.SetText(page, "attachmentField", file);
            List<string> messages = Messages(() => Ui.Click(page, "sendButton"));
            File.Delete(file);

            Assert.Equal(new[] { "Your message was sent." }, messages);
            Assert.Equal("", Ui.Control<TextBox>(page, "messageField").Text);
            string sent = app.OutboxLines().Last();
            // filename is the bare file name, not the full temp path typed into the field.
            Assert.Contains("\"from\": \"" + A("work1") + "\", \"to\": \"friend@mail.example\", \"subject\": \"Hello\", \"message\": \"See the file: 1+1=2 & 50% off, caf\\u00e9\", \"filename\": \"" + Path.GetFileName(file) + "\", \"attachment_size\": 1233", sent);
            Assert.Contains("Sent email from " + A("work1") + " to friend@mail.example", app.LogEntries().Last().Text);
        }

        [Fact]
        public void MistakesAreRefusedWithAMessage()
        {
            GmmPanelSendEmail send = Page<GmmPanelSendEmail>("panelSendEmail");
            GmmPanelAccounts accounts = Page<GmmPanelAccounts>("panelAccounts");
            // The outbox size is noted so the test can show below that none of the mistakes sent
            // anything.
            int outbox = app.OutboxLines().Length;
            List<string> messages = Messages(() =>
            {
                // From already holds the first account from loadAccounts, so this first click
                // fails on the empty To field.
                Ui.Click(send, "sendButton");
                Ui.SetText(send, "toField", "friend@mail.example");
                // Clearing the selection leaves From empty; with To now set, the account message
                // comes next.
                Ui.Control<ComboBox>(send, "fromCombo").SelectedIndex = -1;
                Ui.Click(send, "sendButton");
                form.GotoPage_Accounts();
                // Item 0 is home1; the unknown target is refused, and the final assert shows that
                // its target was left as the first target address.
                Ui.Control<ListView>(accounts, "accountList").Items[0].Selected = true;
                Ui.SetText(accounts, "targetCombo", "nobody@mail.example");
                Ui.Click(accounts, "saveButton");
            });

            Assert.Equal(new[] { "Please enter the address to send to.", "Please choose the account to send from.", "Unknown receiving address" }, messages);
            Assert.Equal(outbox, app.OutboxLines().Length);
            Assert.Equal(data.getTargetAddresses(true)[0], data.getEmailAccountDetail("home1." + data.getUsername(), Domain).targetEmail);
        }
    }
}

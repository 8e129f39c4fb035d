/*
 * Tests the Preferences page against the stub server. Edits made through the page's fields and
 * buttons must reach the server or the settings file, and input mistakes and server errors must
 * appear as message boxes. Each test signs in a new user, sets text fields and raises button
 * clicks by reflection, and uses Ui.Run to catch the modal boxes, keeping only those captioned
 * TormeRa. The results are then checked through the user's data manager, not only on the page.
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
    public class PreferencesTests
    {
        readonly AppFixture app;

        public PreferencesTests(AppFixture app)
        {
            this.app = app;
        }

        static GmmPanelPreferences Page(MainForm form)
        {
            form.Show();
            // The form is shown and switched to Preferences before the panel is read from its
            // private field.
            form.GotoPage_Preferences();
            return (GmmPanelPreferences)AppFixture.GetField(form, "panelPreferences");
        }

        GmmAppScheduleManager Schedule(GmmDataManager dm)
        {
            GmmAppScheduleManager sm = new GmmAppScheduleManager(dm);
            // The manager is put in Program's static scheduleManager before open. Each test that
            // makes one closes it before finishing.
            AppFixture.SetField(typeof(Program), app.Program, "scheduleManager", sm);
            sm.open();
            return sm;
        }

        // a message box with another caption is left out of messages
        static void Answer(Form f, List<string> messages)
        {
            // Forms that are not message boxes, such as the main window that Ui.Run also sees, are
            // left alone. Every message box is closed either way, so the code under test carries
            // on.
            if (Ui.IsMessageBox(f))
                Ui.Answer(f, f.Text == "TormeRa" ? messages : new List<string>());
        }

        static void Edit(object page, string list, string item, string field, string value, string button)
        {
            // A null item keeps the current selection, which is how the Add buttons are used.
            if (item != null)
                Ui.Control<ListBox>(page, list).SelectedItem = item;
            Ui.SetText(page, field, value);
            Ui.Click(page, button);
        }

        [Fact]
        public void AddressesAndCategoriesAreSavedOnTheServer()
        {
            GmmDataManager dm = app.NewUser();
            // Starting state on the server: alternate address old@, category Gone, and an alias on
            // alias.example in category Old that forwards to old@.
            dm.modifyAlternateAddresses(new List<GmmEditTracker> { new GmmEditTracker("", "old@mail.example") });
            dm.modifyCategories(new List<GmmEditTracker> { new GmmEditTracker("", "Gone") });
            dm.addEmailAccount(new GmmEmailAccount { name = dm.getUsername(), domain = "alias.example", categoryName = "Old", targetEmail = "old@mail.example" });
            using (MainForm form = new MainForm())
            {
                GmmPanelPreferences page = Page(form);
                // The page loads the alternate addresses from the server.
                Assert.Equal(new[] { "old@mail.example" }, Ui.Control<ListBox>(page, "addressList").Items.Cast<string>());
                Ui.SetText(page, "primaryAddressField", "me@mail.example");
                // Renames old@ to new@, adds extra@, renames Old to New, removes Gone and then
                // adds Gone back.
                Edit(page, "addressList", "old@mail.example", "addressField", "new@mail.example", "changeAddressButton");
                Edit(page, "addressList", null, "addressField", "extra@mail.example", "addAddressButton");
                Edit(page, "categoryList", "Old", "categoryField", "New", "changeCategoryButton");
                Edit(page, "categoryList", "Gone", "categoryField", "", "removeCategoryButton");
                Edit(page, "categoryList", null, "categoryField", "Gone", "addCategoryButton");
                Ui.Click(page, "saveButton");
                Assert.Equal(new[] { "extra@mail.example", "new@mail.example" }, Ui.Control<ListBox>(page, "addressList").Items.Cast<string>());
            }
            // The server has taken every edit.
            Assert.Equal("me@mail.example", dm.getAccountDetail().accountEmail);
            // getTargetAddresses(true) includes the primary address too, so three come back.
            Assert.Equal(new[] { "extra@mail.example", "me@mail.example", "new@mail.example" }, dm.getTargetAddresses(true));
            Assert.Equal(new[] { "Gone", "New" }, dm.getCategoryNames().OrderBy(c => c));
            GmmEmailAccount account = dm.getEmailAccounts(null, null).Single();
            // The existing alias follows both renames: its category becomes New and its target
            // becomes new@.
            Assert.Equal("New", account.categoryName);
            Assert.Equal("new@mail.example", account.targetEmail);
        }

        [Fact]
        public void ChangedPasswordSignsIn()
        {
            GmmDataManager dm = app.NewUser("secret");
            List<string> messages = new List<string>();
            using (MainForm form = new MainForm())
            {
                GmmPanelPreferences page = Page(form);
                Ui.SetText(page, "currentPasswordField", "secret");
                Ui.SetText(page, "newPasswordField", "fresh1");
                Ui.SetText(page, "confirmPasswordField", "fresh1");
                // The click shows a modal confirmation, so it runs inside Ui.Run, which records
                // the text and closes the box.
                Ui.Run(() => Ui.Click(page, "changePasswordButton"), f => Answer(f, messages));
            }
            Assert.Equal(new[] { "Your password has been changed." }, messages);
            Assert.True(GmmDataManager.userLogin(dm.getUsername(), "fresh1"));
            // Only the new password is accepted from now on.
            Assert.False(GmmDataManager.userLogin(dm.getUsername(), "secret"));
            // The change is also the most recent entry in the event log.
            Assert.Equal("Changed account password Name=", app.LogEntries().Last().Text);
        }

        [Fact]
        public void ExpirationAndAutoUpdateAreSavedInTheSettingsFile()
        {
            GmmDataManager dm = app.NewUser();
            GmmAppScheduleManager sm = Schedule(dm);
            using (MainForm form = new MainForm())
            {
                GmmPanelPreferences page = Page(form);
                // Sets three weeks and turns auto update off; the Save button then writes these to
                // the settings file in the app data folder.
                Ui.Control<NumericUpDown>(page, "expirationField").Value = 3;
                Ui.Control<ComboBox>(page, "expirationUnitsField").SelectedItem = "weeks";
                Ui.Control<CheckBox>(page, "autoUpdateCheckBox").Checked = false;
                Ui.Click(page, "saveButton");
            }
            // The file is read before the resets below, so the assertions see what Save wrote. The
            // resets put back 30 days and auto update on, because AutoUpdateApp is static and
            // stays in place for the rest of the test process.
            GmmSettings saved = new GmmSettings(Path.Combine(Program.AppDataFolder, "TormeRa.exe.settings"));
            Program.AutoUpdateApp = true;
            dm.setDefaultExpiration(30, "days");
            sm.close();
            Assert.Equal(3, saved.DefaultExpiration);
            Assert.Equal("weeks", saved.DefaultExpirationUnits);
            Assert.False(saved.AutoUpdateApp);
        }

        [Fact]
        public void MistakesAndServerErrorsAreShown()
        {
            GmmDataManager dm = app.NewUser("secret");
            // Old is the category the page will later try to rename after the server has already
            // renamed it.
            dm.modifyCategories(new List<GmmEditTracker> { new GmmEditTracker("", "Old") });
            List<string> messages = new List<string>();
            using (MainForm form = new MainForm())
            {
                GmmPanelPreferences page = Page(form);
                Ui.Run(() =>
                {
                    // Wrong current password, mismatched confirmation, then an empty new password.
                    // Each is refused with its own message, and the password does not change.
                    foreach (string[] p in new[] { new[] { "wrong", "a", "a" }, new[] { "secret", "a", "b" }, new[] { "secret", "", "" } })
                    {
                        Ui.SetText(page, "currentPasswordField", p[0]);
                        Ui.SetText(page, "newPasswordField", p[1]);
                        Ui.SetText(page, "confirmPasswordField", p[2]);
                        Ui.Click(page, "changePasswordButton");
                    }
                    // A category name of one space is refused like an empty one. The empty address
                    // and the save with an empty primary address are refused next.
                    Edit(page, "categoryList", null, "categoryField", " ", "addCategoryButton");
                    Edit(page, "addressList", null, "addressField", "", "addAddressButton");
                    Ui.SetText(page, "primaryAddressField", "");
                    Ui.Click(page, "saveButton");
                    // Renames Old to Elsewhere on the server without the page knowing. The page's
                    // own rename of Old then fails with the server's Unknown category message.
                    dm.modifyCategories(new List<GmmEditTracker> { new GmmEditTracker("Old", "Elsewhere") });
                    Edit(page, "categoryList", "Old", "categoryField", "New", "changeCategoryButton");
                    Ui.SetText(page, "primaryAddressField", "me@mail.example");
                    Ui.Click(page, "saveButton");
                }, f => Answer(f, messages));
                // After the failed save, the page shows the server's list, which only has
                // Elsewhere.
                Assert.Equal(new[] { "Elsewhere" }, Ui.Control<ListBox>(page, "categoryList").Items.Cast<string>());
            }
            // Seven messages, in order: three password checks, three field checks and one server
            // error.
            Assert.Equal(new[] { "The current password is not correct.", "The new passwords do not match.", "Please enter a new password.",
                "Please enter a category name.", "Please enter an e-mail address.", "Please enter your primary e-mail address.", "Unknown category" }, messages);
            Assert.True(GmmDataManager.userLogin(dm.getUsername(), "secret"));
            Assert.Equal(new[] { "Elsewhere" }, dm.getCategoryNames());
        }

        [Fact]
        public void UpgradeCheckIsLoggedAndANewerVersionIsShown()
        {
            GmmDataManager dm = app.NewUser();
            List<string> messages = new List<string>();
            using (MainForm form = new MainForm())
            {
                form.Show();
                GmmAppScheduleManager sm = Schedule(dm);
                // The number of log entries before a check; each check waits for this count to
                // change.
                int logged = app.LogEntries().Count;
                Action check = () =>
                {
                    // Schedules the upgrade check for now, then pumps messages until a new log
                    // entry appears or 20 seconds pass. The new count is kept for the next run.
                    sm.setNextUpgradeCheck(DateTime.Now);
                    DateTime deadline = DateTime.Now.AddSeconds(20);
                    while (app.LogEntries().Count == logged && DateTime.Now < deadline)
                        Application.DoEvents();
                    logged = app.LogEntries().Count;
                };
                Ui.Run(check, f => Answer(f, messages));
                Assert.Equal("Upgrade check performed - result=version 1.1.0.0 is available, installed 1.0.0.0", app.LogEntries().Last().Text);
                Assert.Equal(new[] { "A new version of TormeRa (1.1.0.0) is available.  You have version 1.0.0.0." }, messages);

                string url = Properties.Settings.Default.upgradeCheckUrl;
                // Replacing "version" in the URL makes the check fail. The URL is put back before
                // the manager closes, so later tests get the original.
                Properties.Settings.Default["upgradeCheckUrl"] = url.Replace("version", "none");
                Ui.Run(check, f => Answer(f, messages));
                Properties.Settings.Default["upgradeCheckUrl"] = url;
                sm.close();
            }
            Assert.StartsWith("Upgrade check performed - result=failed: ", app.LogEntries().Last().Text);
            // The failed check adds no TormeRa message, so only the first message remains.
            Assert.Single(messages);
        }
    }
}

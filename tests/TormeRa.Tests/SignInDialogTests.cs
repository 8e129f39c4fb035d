/*
 * Tests the sign-in dialogs by showing each one modally and working its controls from inside its
 * own message loop through Drive. Any message box that appears is answered, and its text is added
 * to said, so a test can check both the DialogResult the dialog left and the exact messages shown.
 * The App fixture supplies new users, sent mail, log entries and checks on the browser. Tests that
 * change shared settings, such as the licence order number or the default expiration, restore them
 * in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace TormeRa.Tests
{
    /// <summary>
    /// Tests in the App collection share one AppFixture, and xUnit does not run them in parallel
    /// with each other.
    /// </summary>
    [Collection("App")]
    public class SignInDialogTests
    {
        readonly AppFixture app;
        /// <summary>
        /// xUnit builds a new instance for each test, so said starts empty and then gathers
        /// message-box texts in the order they appear, across every Drive call in that test.
        /// </summary>
        readonly List<string> said = new List<string>();

        public SignInDialogTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Shows the dialog as Program does; from its own message loop each step sets "field=text" or
        /// clicks a control, while message boxes are answered into said. Returns the DialogResult the
        /// steps left: None when the dialog stayed open.
        /// </summary>
        DialogResult Drive(Form dialog, params string[] steps)
        {
            // Abort comes back only if the step callback never ran, so a test expecting any other
            // result cannot pass by accident.
            DialogResult left = DialogResult.Abort;
            Exception error = null;
            Ui.Run(() => dialog.ShowDialog(), f =>
            {
                // Message boxes are answered at once. Any other form gets the steps posted with
                // BeginInvoke, so they run after the modal loop starts pumping messages rather
                // than before the dialog is shown.
                if (Ui.IsMessageBox(f))
                    Ui.Answer(f, said);
                else
                    f.BeginInvoke((Action)delegate
                    {
                        try
                        {
                            foreach (string step in steps)
                            {
                                // The limit of 2 keeps any later '=' in the text, so
                                // "descriptionField=a=b" sets "a=b". A click step has no '=', so
                                // it splits to one part.
                                string[] s = step.Split(new[] { '=' }, 2);
                                if (s.Length == 2)
                                    Ui.SetText(dialog, s[0], s[1]);
                                else if (step.EndsWith("Link"))
                                {
                                    LinkLabel link = Ui.Control<LinkLabel>(dialog, step);
                                    // The protected OnLinkClicked is called by reflection with the
                                    // control's first link, which raises LinkClicked as a user
                                    // click would.
                                    typeof(LinkLabel).GetMethod("OnLinkClicked", AppFixture.Any).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                                }
                                else
                                    Ui.Click(dialog, step);
                            }
                            // The result is read before Close, so it reflects what the steps did
                            // rather than the closing. A dialog that refused every step still
                            // reads None.
                            left = dialog.DialogResult;
                        }
                        catch (Exception e)
                        {
                            // The exception is kept and rethrown after Ui.Run returns, so the test
                            // fails on its own thread instead of inside the message loop.
                            error = e;
                        }
                        // The dialog is closed in every case, so ShowDialog returns even when the
                        // dialog stayed open or a step threw.
                        dialog.Close();
                    });
            });
            if (error != null)
                throw error;
            return left;
        }

        [Fact]
        public void LoginChecksThePasswordOrAsksForResetOrReminder()
        {
            string name = app.NewUser("pw1").getUsername();
            GmmLogin login = new GmmLogin();
            Assert.Equal(DialogResult.OK, Drive(login, "usernameField=" + name, "passwordField=pw1", "loginButton"));
            Assert.Equal(name, login.getUsername());
            Assert.Equal("pw1", login.getPassword());

            login = new GmmLogin();
            // Retry keeps the typed password, which the reset dialog then uses as the temporary
            // one.
            Assert.Equal(DialogResult.Retry, Drive(login, "usernameField=" + name, "passwordField=temp", "forgotPasswordButton"));
            Assert.Equal("temp", login.getPassword());
            Assert.Equal(DialogResult.No, Drive(new GmmLogin(), "sendReminderButton"));
            Assert.Equal(DialogResult.Cancel, Drive(new GmmLogin(), "cancelButton"));
            Assert.Empty(said);
        }

        [Fact]
        public void ReminderMailsATemporaryPasswordThatResetReplaces()
        {
            string name = app.NewUser("pw1").getUsername();
            Assert.Equal(DialogResult.OK, Drive(new GmmFormReminder(), "emailField=" + name + "@mail.example", "sendButton"));
            // The mail is stored with "\n" written out as a backslash and n, so the stored line
            // holds the literal pair. The last matching line is the newest reminder for this user.
            string mail = app.OutboxLines().Last(line => line.Contains("User name: " + name + "\\n"));
            // The temporary password is the run of word characters after the label.
            string temp = Regex.Match(mail, @"Temporary password: (\w+)").Groups[1].Value;

            Assert.Equal(DialogResult.OK, Drive(new GmmFormResetPassword(name, temp), "newPasswordField=pw2", "confirmPasswordField=pw2", "okButton"));
            Assert.True(GmmDataManager.userLogin(name, "pw2"));
            // The reminder and the reset each raise one message box; only the count is checked.
            Assert.Equal(2, said.Count);
        }

        [Fact]
        public void CreateUserAddsTheUserWithTheLicenceOrderNumber()
        {
            GmmLicense licence = Program.Inst.License;
            // TickCount makes the new user name vary between runs.
            string old = licence.RegOrderNumber, name = "new" + Environment.TickCount;
            GmmFormCreateUser form = new GmmFormCreateUser();
            // The order number is swapped for this test and restored in finally, so the next test
            // sees the old value even if the drive fails.
            licence.RegOrderNumber = "ORDER-" + name;
            try
            {
                Assert.Equal(DialogResult.OK, Drive(form, "usernameField=" + name, "passwordField=pw1", "confirmPasswordField=pw1", "emailField=" + name + "@mail.example", "okButton"));
            }
            finally
            {
                licence.RegOrderNumber = old;
            }
            // The new account is looked up by the order number set above.
            Assert.True(GmmDataManager.checkAccountExists("ORDER-" + name));
            // The test logs in as the new user to read back the e-mail address stored on the
            // account.
            GmmUser user = new GmmUser { username = form.getUsername(), password = form.getPassword() };
            Assert.Equal(name + "@mail.example", new GmmDataManager(user).getAccountDetail().accountEmail);
            Assert.Empty(said);
        }

        [Fact]
        public void CreateEmailAccountAddsItOnTheServerAndLogsIt()
        {
            GmmDataManager dm = app.NewUser();
            string name = dm.getUsername() + "shop";
            int expiration = dm.getDefaultExpiration();
            string units = dm.getDefaultExpirationUnits();
            // With a default of 2 weeks, the check below expects today plus 14 days. The old
            // default is restored afterwards.
            dm.setDefaultExpiration(2, "weeks");
            try
            {
                Assert.Equal(DialogResult.OK, Drive(new GmmFormCreateEmailAccount(dm), "nameField=" + name, "domainCombo=alias.example",
                    "categoryCombo=Shops", "forwardCheckbox", "descriptionField=for shops", "okButton"));
            }
            finally
            {
                dm.setDefaultExpiration(expiration, units);
            }
            GmmEmailAccount account = dm.getEmailAccountDetail(name, "alias.example");
            // The new alias forwards to the user's own primary address.
            Assert.Equal(dm.getUsername() + "@mail.example", account.targetEmail);
            Assert.Equal("Shops", account.categoryName);
            Assert.False(account.forward);
            Assert.Equal(DateTime.Today.AddDays(14).ToString("yyyy-MM-dd"), account.expirationDate);
            Assert.Equal("for shops", account.description);
            Assert.StartsWith("Created new email account: Name=" + name + "@alias.example", app.LogEntries().Last().Text);

            // After a cancel, the user still has exactly one e-mail account.
            Assert.Equal(DialogResult.Cancel, Drive(new GmmFormCreateEmailAccount(dm), "nameField=other", "cancelButton"));
            Assert.Single(dm.getEmailAccounts(null, null));
            Assert.Empty(said);
        }

        [Fact]
        public void MistakesAreRefusedWhileTheDialogStays()
        {
            GmmDataManager dm = app.NewUser("pw1");
            string name = dm.getUsername();
            // Each chain of steps is built to be refused at every point. The expected texts below
            // follow the steps in order, and every dialog stays open, leaving None.
            Assert.Equal(DialogResult.None, Drive(new GmmLogin(), "loginButton", "forgotPasswordButton", "usernameField=" + name, "passwordField=bad", "loginButton"));
            Assert.Equal(DialogResult.None, Drive(new GmmFormResetPassword(name, "bad"), "okButton", "newPasswordField=a", "confirmPasswordField=b", "okButton", "confirmPasswordField=a", "okButton"));
            Assert.Equal(DialogResult.None, Drive(new GmmFormReminder(), "sendButton", "emailField=nobody@mail.example", "sendButton"));
            Assert.Equal(DialogResult.None, Drive(new GmmFormCreateUser(), "okButton", "usernameField=" + name, "passwordField=a", "okButton",
                "confirmPasswordField=a", "okButton", "emailField=a@mail.example", "okButton"));
            Assert.Equal(DialogResult.None, Drive(new GmmFormCreateEmailAccount(dm), "okButton", "nameField=a b", "okButton"));
            // The fourteen messages arrive in step order. "Invalid user name or password" is the
            // reset dialog rejecting the bad temporary password once the two new passwords match.
            Assert.Equal(new[] {
                "Please enter your user name and password.",
                "Please enter your user name and the temporary password from your reminder e-mail.",
                "The user name or password is incorrect.  Please try again.",
                "Please enter a new password.",
                "The passwords do not match.  Please type the new password twice.",
                "Invalid user name or password",
                "Please enter the primary e-mail address of your account.",
                "No account uses the e-mail address nobody@mail.example",
                "Please enter a user name.",
                "The passwords do not match.  Please type the password twice.",
                "Please enter your primary e-mail address.",
                "The user name \"" + name + "\" is already taken.  Please choose another.",
                "Please enter a name for the new e-mail account.",
                "Invalid address name" }, said);
            // The refused attempts did not change the original password.
            Assert.True(GmmDataManager.userLogin(name, "pw1"));
        }

        [Fact]
        public void HelpLinksOpenTheirPages()
        {
            // The results are ignored. Only the help pages opened are checked, in this order, each
            // URL built by formatting helpUrl with the dialog's context ID.
            Drive(new GmmFormResetPassword("x", "y"), "helpLink");
            Drive(new GmmFormReminder(), "helpLink");
            Drive(new GmmFormCreateUser(), "helpLink");
            Drive(new GmmFormCreateEmailAccount(app.NewUser()), "helpLink");
            app.AssertBrowserOpens(new[] { HelpContextID.ResetPasswordDialog, HelpContextID.RequestReminderDialog, HelpContextID.CreateUserDialog, HelpContextID.AddEmailAccountDialog }
                .Select(id => string.Format(Properties.Settings.Default.helpUrl, id)).ToArray());
        }
    }
}

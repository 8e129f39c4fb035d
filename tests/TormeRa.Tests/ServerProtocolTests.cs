/*
 * Tests GmmDataManager's calls to the stub server: creating users, signing in and handling
 * passwords, alias accounts with categories, expiry and forwarding targets, and sending mail with
 * an attachment. Each test makes its own user through the fixture, so names never clash. Mail sent
 * by the server is read back from the outbox file that the stub writes.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TormeRa.Tests
{
    [Collection("App")]
    public class ServerProtocolTests
    {
        readonly AppFixture app;

        public ServerProtocolTests(AppFixture app)
        {
            this.app = app;
        }

        static GmmEmailAccount Alias(string name, string category, string expiration, string target = null)
        {
            // Builds an alias on tormera.example. The expiration is a yyyy-MM-dd string or null; a
            // null target leaves the choice to the server, which uses the primary address, as the
            // listing test shows.
            return new GmmEmailAccount { name = name, domain = "tormera.example", categoryName = category, expirationDate = expiration, targetEmail = target, description = "for " + name };
        }

        [Fact]
        public void UserIsCreatedSignsInAndChangesRemindsAndResetsPassword()
        {
            GmmDataManager dm = app.NewUser("first");
            string name = dm.getUsername();
            // NewUser registered the name and the order ORDER-name, so both exist, while a name
            // with a suffix does not.
            Assert.True(GmmDataManager.checkUserExists(name));
            Assert.False(GmmDataManager.checkUserExists(name + "free"));
            Assert.True(GmmDataManager.checkAccountExists("ORDER-" + name));
            Assert.False(GmmDataManager.checkAccountExists("ORDER-unknown"));
            Assert.True(GmmDataManager.userLogin(name, "first"));
            Assert.False(GmmDataManager.userLogin(name, "wrong"));
            Assert.Equal(name + "@mail.example", dm.getAccountDetail().accountEmail);

            dm.modifyPassword("second");
            Assert.True(dm.checkPassword("second"));
            Assert.True(GmmDataManager.userLogin(name, "second"));

            GmmDataManager.sendReminder(name + "@mail.example");
            // The reminder mail holds the temporary password after "Temporary password: ", up to
            // the next quote. It is then used to set a third password.
            string temp = app.OutboxLines().Last().Split(new[] { "Temporary password: " }, StringSplitOptions.None)[1].Split('"')[0];
            GmmDataManager.resetPassword(name, temp, "third");
            Assert.True(GmmDataManager.userLogin(name, "third"));
            Assert.False(GmmDataManager.userLogin(name, "second"));

            // A data manager that still holds an old password fails on its next call with the
            // server's message.
            Exception ex = Assert.Throws<Exception>(() => new GmmDataManager(new GmmUser { username = name, password = "second" }).getEmailAccounts(null, null));
            Assert.Equal("Invalid user name or password", ex.Message);
            Assert.Throws<Exception>(() => GmmDataManager.sendReminder("nobody@mail.example"));
        }

        [Fact]
        public void AccountsAreCreatedListedSearchedDetailedAndModified()
        {
            GmmDataManager dm = app.NewUser();
            string primary = dm.getUsername() + "@mail.example";
            Assert.Equal(new[] { "tormera.example", "alias.example" }, dm.getDomainNames());
            // One alias expires in 9 days and the other has a past date, so the listing shows
            // expired as false, then true.
            dm.addEmailAccount(Alias(dm.getUsername() + "a", "Shops", DateTime.Today.AddDays(9).ToString("yyyy-MM-dd")));
            dm.addEmailAccount(Alias(dm.getUsername() + "b", "News", "2001-01-01"));
            Assert.Contains(app.LogEntries(), e => e.Text.StartsWith("Created new email account: Name=" + dm.getUsername() + "a@tormera.example"));

            GmmEmailAccountList all = dm.getEmailAccounts(null, null);
            Assert.Equal(2, all.Count);
            Assert.Equal(new[] { false, true }, all.Select(a => a.expired));
            // The first alias was made without a target, so it forwards to the primary address.
            Assert.Equal(primary, all[0].targetEmail);
            Assert.Equal(new[] { "Shops", "News" }, dm.getCategoryNames());
            // Disabled selects expired aliases and Active the others. The second argument narrows
            // the result by category, so Active with News is empty.
            Assert.Equal(dm.getUsername() + "b", dm.getEmailAccounts("Disabled", null).Single().name);
            Assert.Equal(dm.getUsername() + "a", dm.getEmailAccounts("Active", "Shops").Single().name);
            Assert.Empty(dm.getEmailAccounts("Active", "News"));

            GmmEmailAccount detail = dm.getEmailAccountDetail(dm.getUsername() + "a", "tormera.example");
            // A new alias has never sent or received mail and does not forward.
            Assert.Equal(new object[] { "Shops", "for " + dm.getUsername() + "a", null, null, false },
                         new object[] { detail.categoryName, detail.description, detail.dateLastSent, detail.dateLastReceived, detail.forward });
            detail.forward = true;
            detail.description = "changed";
            // Setting the expiration to null clears it, as the read-back shows.
            detail.expirationDate = null;
            dm.updateEmailAccount(detail);
            detail = dm.getEmailAccountDetail(dm.getUsername() + "a", "tormera.example");
            Assert.Equal(new object[] { true, "changed", null }, new object[] { detail.forward, detail.description, detail.expirationDate });

            // An unchanged pair such as News to News is allowed. Renaming Shops moves its alias to
            // Stores.
            dm.modifyCategories(new[] { new GmmEditTracker("Shops", "Stores"), new GmmEditTracker("News", "News") }.ToList());
            Assert.Equal("Stores", dm.getEmailAccounts(null, null)[0].categoryName);
            dm.modifyAlternateAddresses(new[] { new GmmEditTracker("", "other@mail.example") }.ToList());
            // Changing the primary address also changes the target of the alias that was created
            // without one.
            dm.modifyPrimaryAddress(new GmmEditTracker(primary, "new@mail.example"));
            Assert.Equal(new[] { "new@mail.example", "other@mail.example" }, dm.getTargetAddresses(true));
            Assert.Equal("new@mail.example", dm.getAccountDetail().accountEmail);
            Assert.Equal("new@mail.example", dm.getEmailAccounts(null, null)[0].targetEmail);

            Assert.Equal("Unknown address: nobody@tormera.example", Assert.Throws<Exception>(() => dm.getEmailAccountDetail("nobody", "tormera.example")).Message);
        }

        [Fact]
        public void MailWithAttachmentIsSentFromAnAccount()
        {
            GmmDataManager dm = app.NewUser();
            string from = dm.getUsername() + "@alias.example";
            dm.addEmailAccount(new GmmEmailAccount { name = dm.getUsername(), domain = "alias.example" });
            string file = Path.GetTempFileName();
            // 3000 bytes counting 0 to 255 and repeating.
            File.WriteAllBytes(file, Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());

            // The file at this path is sent under the name data.bin, and the stub records its
            // size.
            dm.sendEmail(from, "friend@mail.example", "Hello", "See the file", file, "data.bin");

            string mail = app.OutboxLines().Last();
            Assert.Contains("\"from\": \"" + from + "\", \"to\": \"friend@mail.example\", \"subject\": \"Hello\", \"message\": \"See the file\", \"filename\": \"data.bin\", \"attachment_size\": 3000", mail);
            // Sending sets dateLastSent on the alias it was sent from.
            Assert.NotNull(dm.getEmailAccountDetail(dm.getUsername(), "alias.example").dateLastSent);
            // Sending from an address that has no account throws.
            Assert.Throws<Exception>(() => dm.sendEmail("someone@alias.example", "friend@mail.example", "Hello", "x", null, null));
            File.Delete(file);
        }
    }
}

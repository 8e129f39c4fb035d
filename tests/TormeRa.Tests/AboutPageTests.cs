/*
 * Drives the about page on a shown main form through the shared App fixture, starting each test
 * from a fresh user. One test checks the version, order number, licence mode and days left on
 * screen, and that the purchase link opens a different settings URL for full and trial licences.
 * The other checks that an empty or unknown extension order number is refused with a message and
 * changes neither the licence, its files nor the server accounts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TormeRa.Tests
{
    /// <summary>
    /// The App collection gives these tests one shared AppFixture, and xUnit runs a collection's
    /// tests one at a time, so licence changes made here must be undone.
    /// </summary>
    [Collection("App")]
    public class AboutPageTests
    {
        readonly AppFixture app;

        public AboutPageTests(AppFixture app)
        {
            this.app = app;
        }

        static string Shown(GmmPanelAbout page)
        {
            // Joins the text of the page's direct child controls, one per line, so a Contains
            // check can find a label's text anywhere on the page.
            return string.Join("\n", page.Controls.Cast<Control>().Select(c => c.Text));
        }

        static void Purchase(GmmPanelAbout page)
        {
            LinkLabel link = Ui.Control<LinkLabel>(page, "purchaseLink");
            // OnLinkClicked is protected, so it is found and called by reflection with the link's
            // first Link, as a real click on it would do.
            link.GetType().GetMethod("OnLinkClicked", AppFixture.Any).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        static void Extend(GmmPanelAbout page, List<string> messages)
        {
            // Message boxes opened during the click are answered and their text is added to
            // messages, which builds up across calls.
            Ui.Run(() => Ui.Click(page, "extendButton"), f => { if (Ui.IsMessageBox(f)) Ui.Answer(f, messages); });
        }

        [Fact]
        public void PageShowsLicenceStateAndPurchaseLinkOpensThePurchasePage()
        {
            app.NewUser();
            GmmLicense license = app.Program.License;
            using (MainForm form = new MainForm())
            {
                form.Show();
                GmmPanelAbout page = Ui.Control<GmmPanelAbout>(form, "panelAbout");
                string shown = Shown(page);
                Assert.Contains("TormeRa version " + typeof(Program).Assembly.GetName().Version.ToString(3), shown);
                Assert.Contains("Order Number: " + license.RegOrderNumber, shown);
                Assert.Contains("License: full", shown);
                Assert.Contains("Days left: " + license.DaysLeft, shown);
                Purchase(page);
                app.AssertBrowserOpens(Properties.Settings.Default.purchaseLicenseUrl);

                // Setting regMode to "2" by reflection and re-running initPanel redraws the page
                // as for a trial licence; the finally block sets "0" back even when an assert
                // fails.
                AppFixture.SetField(typeof(GmmLicense), license, "regMode", "2");
                try
                {
                    page.initPanel(Program.DataManager);
                    Assert.Contains("License: trial", Shown(page));
                    Purchase(page);
                    app.AssertBrowserOpens(Properties.Settings.Default.purchaseFromTrialUrl);
                }
                finally
                {
                    AppFixture.SetField(typeof(GmmLicense), license, "regMode", "0");
                }
            }
        }

        [Fact]
        public void ExtensionIsRefusedWhenEmptyAndByTheLicenceServer()
        {
            GmmDataManager dataManager = app.NewUser();
            GmmLicense license = app.Program.License;
            string order = license.RegOrderNumber;
            int days = license.DaysLeft;
            List<string> messages = new List<string>();
            using (MainForm form = new MainForm())
            {
                form.Show();
                GmmPanelAbout page = Ui.Control<GmmPanelAbout>(form, "panelAbout");
                Extend(page, messages);
                Assert.Equal(new[] { "You must enter the Order Number of your license extension." }, messages);

                Ui.SetText(page, "orderNumberField", " NEW-77 ");
                Extend(page, messages);
                // The padded, upper-case entry comes back as new-77 in the refusal, so the number
                // is trimmed and lower-cased before the server lookup.
                Assert.Equal("Invalid order number: \"new-77\" was not found in the database.", messages.Last());
                // Two messages in all: one per refused attempt.
                Assert.Equal(2, messages.Count);
                Assert.Contains("Order Number: " + order, Shown(page));
            }
            // After both refusals the licence keeps its order number and days, no licence files
            // appear in the app data folder, and the server still has the old order's account and
            // none for new-77.
            Assert.Equal(order, license.RegOrderNumber);
            Assert.Equal(days, license.DaysLeft);
            Assert.False(File.Exists(Path.Combine(Program.AppDataFolder, "gmm.lic")));
            Assert.False(File.Exists(Path.Combine(Program.AppDataFolder, "gmm.001")));
            Assert.False(GmmDataManager.checkAccountExists("new-77"));
            Assert.True(GmmDataManager.checkAccountExists("ORDER-" + dataManager.getUsername()));
        }
    }
}

/*
 * Tests the main window: switching pages through the navigation panel, the title-bar buttons the
 * form draws itself, moving and resizing by mouse, and the help and purchase links. Mouse input is
 * faked by calling the form's protected OnMouse methods with client coordinates. Button states are
 * checked by drawing the form to a bitmap and reading single pixels, so the tests depend on exact
 * coordinates and colours.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TormeRa.Tests
{
    [Collection("App")]
    public class MainWindowTests
    {
        /// <summary>
        /// The expected colours of a title button: at rest, under the pointer, pressed, and
        /// disabled.
        /// </summary>
        static readonly Color Normal = Color.FromArgb(154, 165, 177), Hilite = Color.FromArgb(192, 202, 213),
            Pressed = Color.FromArgb(90, 101, 112), Disabled = Color.FromArgb(74, 90, 111);
        readonly AppFixture app;

        public MainWindowTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>The main window as Program.Run makes it, behind the licence check.</summary>
        MainForm Open()
        {
            app.NewUser();
            MainForm form = new MainForm();
            AppFixture.SetField(typeof(Program), null, "mainForm", form);
            // Show followed by DoEvents lets the pending layout messages run before the test reads
            // bounds and visibility.
            form.Show();
            Application.DoEvents();
            return form;
        }

        static void Mouse(Form form, string what, int x, int y)
        {
            // MethodInfo.Invoke dispatches virtually, so the form's own overrides run. Each gets a
            // left-button event at client point (x, y).
            typeof(Control).GetMethod("OnMouse" + what, AppFixture.Any).Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        static void ClickAt(Form form, int x, int y)
        {
            // The move comes first so the form tracks the pointer over a button before the press,
            // as a real click would.
            Mouse(form, "Move", x, y);
            Mouse(form, "Down", x, y);
            Mouse(form, "Up", x, y);
        }

        static Color Pixel(Form form, int x, int y)
        {
            using (Bitmap shot = new Bitmap(form.Width, form.Height))
            {
                // The form is drawn off screen, so this also works on a form that was never shown.
                // The colour is rebuilt from its ARGB value so it can be compared with the
                // FromArgb constants above.
                form.DrawToBitmap(shot, new Rectangle(Point.Empty, form.Size));
                return Color.FromArgb(shot.GetPixel(x, y).ToArgb());
            }
        }

        [Fact]
        public void OpensOnSendPageAndEachTabShowsItsPageInsideTheFrame()
        {
            MainForm form = Open();
            GmmNavigationPanel nav = Ui.Control<GmmNavigationPanel>(form, "navPanel");
            string[] pages = { "panelSendEmail", "panelAccounts", "panelPreferences", "panelAbout" };
            string[] tabs = { "sendemailDead", "accountsDead", "preferencesDead", "aboutDead" };
            // For a page index: only that page is visible, only its tab's Dead control is hidden,
            // and the page fills the frame from (161, 78) to 4 pixels inside the right and bottom
            // edges.
            Action<int> shows = page =>
            {
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal(i == page, Ui.Control<Control>(form, pages[i]).Visible);
                    Assert.Equal(i != page, Ui.Control<Control>(nav, tabs[i]).Visible);
                }
                Assert.Equal(Rectangle.FromLTRB(161, 78, form.Width - 4, form.Height - 4), Ui.Control<Control>(form, pages[page]).Bounds);
            };
            shows(0);
            // Visits every page once, out of order, and ends back on the send page, so each page
            // is both shown and hidden at least once.
            foreach (int page in new[] { 2, 1, 3, 0 })
            {
                Ui.Click(nav, tabs[page]);
                shows(page);
            }
            // x = 4 plus width 157 gives 161, the page's left edge. y = 78 plus height Height - 82
            // gives Height - 4, the page's bottom edge.
            Assert.Equal(new Rectangle(4, 78, 157, form.Height - 82), nav.Bounds);
            form.Close();
        }

        [Fact]
        public void TitleButtonsHiliteWhenPressedAndDoTheirJobs()
        {
            app.NewUser();
            // Not shown: with no window manager, X would ignore the window state a button asks for.
            MainForm form = new MainForm();
            // Buttons are found by their offset from the right edge. As the steps below show, w -
            // 15 closes, w - 38 toggles maximize and w - 60 minimizes.
            int w = form.Width;
            Assert.Equal(Normal, Pixel(form, w - 15, 10));
            Mouse(form, "Move", w - 15, 10);
            Assert.Equal(Hilite, Pixel(form, w - 15, 10));
            Mouse(form, "Down", w - 15, 10);
            Assert.Equal(Pressed, Pixel(form, w - 15, 10));
            // Pressing close and then releasing somewhere else must not close the form.
            Mouse(form, "Move", 300, 40);
            Mouse(form, "Up", 300, 40);
            Assert.False(form.IsDisposed);

            ClickAt(form, w - 38, 10);
            Assert.Equal(FormWindowState.Maximized, form.WindowState);
            ClickAt(form, w - 38, 10);
            Assert.Equal(FormWindowState.Normal, form.WindowState);

            // Dragging from (300, 40) to (310, 60), away from the buttons, moves the window by the
            // pointer's offset of (10, 20).
            Point at = form.Location;
            Mouse(form, "Down", 300, 40);
            Mouse(form, "Move", 310, 60);
            Mouse(form, "Up", 310, 60);
            Assert.Equal(at + new Size(10, 20), form.Location);
            // Dragging the right edge at w - 2 by 50 pixels widens the window by 50; the assertion
            // expects a height of 600. After that, w is updated so the button offsets follow the
            // new edge.
            Mouse(form, "Down", w - 2, 300);
            Mouse(form, "Move", w + 48, 300);
            Mouse(form, "Up", w + 48, 300);
            Assert.Equal(new Size(w + 50, 600), form.Size);
            w = form.Width;

            ClickAt(form, w - 60, 10);
            Assert.Equal(FormWindowState.Minimized, form.WindowState);
            form.WindowState = FormWindowState.Normal;
            // With MaximizeBox off, the maximize button is drawn in the disabled colour and
            // clicking it leaves the state unchanged.
            form.MaximizeBox = false;
            Assert.Equal(Disabled, Pixel(form, w - 38, 10));
            ClickAt(form, w - 38, 10);
            Assert.Equal(FormWindowState.Normal, form.WindowState);

            ClickAt(form, w - 15, 10);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void HelpButtonOpensThePageTopicAndUnlockLinksOpenTheirPages()
        {
            MainForm form = Open();
            // Clicks the help button at (Width - 35, 60) on two different pages.
            ClickAt(form, form.Width - 35, 60);
            Ui.Click(Ui.Control<GmmNavigationPanel>(form, "navPanel"), "accountsDead");
            ClickAt(form, form.Width - 35, 60);
            form.Close();

            UnlockDlg unlock = new UnlockDlg(false);
            foreach (string name in new[] { "helpLink", "purcahseLink", "privacyPolicyLink" })
            {
                LinkLabel link = Ui.Control<LinkLabel>(unlock, name);
                // Raises LinkClicked through the protected OnLinkClicked with each label's first
                // link.
                typeof(LinkLabel).GetMethod("OnLinkClicked", AppFixture.Any).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            }
            string help = Properties.Settings.Default.helpUrl;
            app.AssertBrowserOpens(string.Format(help, 1), string.Format(help, 2), string.Format(help, 14),
                Properties.Settings.Default.purchaseLicenseUrl, "http://www.mailvendor.example/corporate/privacy-policy.php");
        }
    }
}

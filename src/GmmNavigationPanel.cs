/*
 * Builds a vertical menu of four tabs from stacked picture boxes and keeps their look in step with
 * the page being shown. Each tab has a narrow left strip and a wider clickable part lying over a
 * full-width selected image, and hiding the two upper boxes reveals the selected image beneath.
 * Clicks call the main form's page methods, while the highlight moves only when GotoNav is called,
 * with curPage remembering which tab is open.
 */
using System;
using System.Windows.Forms;

namespace TormeRa
{
    public class GmmNavigationPanel : UserControl
        {
            #region Private Data Members
                private System.ComponentModel.IContainer components;
                private System.Windows.Forms.PictureBox accountsSel;
                private System.Windows.Forms.PictureBox sendemailSel;
                private System.Windows.Forms.PictureBox preferencesSel;
                private System.Windows.Forms.PictureBox aboutSel;
                private System.Windows.Forms.PictureBox accountsSpace;
                private System.Windows.Forms.PictureBox accountsDead;
                private System.Windows.Forms.PictureBox sendemailDead;
                private System.Windows.Forms.PictureBox sendemailSpace;
                private System.Windows.Forms.PictureBox preferencesSpace;
                private System.Windows.Forms.PictureBox aboutSpace;
                private System.Windows.Forms.PictureBox preferencesDead;
                private System.Windows.Forms.PictureBox aboutDead;
                /// <summary>
                /// Index of the tab shown as selected; it starts at 0 by default, so the first
                /// GotoNav to another tab shows tab 0's strip and clickable part again.
                /// </summary>
                private UInt32 curPage;
                /// <summary>
                /// One row per tab, with column 0 the left strip and column 1 the clickable part;
                /// rows use the same tab indexes as selTab.
                /// </summary>
                private PictureBox[,] unselTab;
                /// <summary>
                /// Full-width selected image per tab, indexed by the page number given to GotoNav
                /// and passed to MainForm.GotoPage.
                /// </summary>
                private PictureBox[] selTab;
            #endregion
                protected override void Dispose(bool disposing)
                {
                    if (disposing && (components != null))
                    {
                        components.Dispose();
                    }
                    base.Dispose(disposing);
                }
            #region Windows Form Designer generated code
            /// <summary>
            /// Tabs are 43 px tall (0x2b) from y=26: 26, 69, 112 and 155, so the background starts
            /// at 26 + 4 × 43 = 198 and the logo at 198 + 228 = 426, ending at the panel height of
            /// 452. Strip and clickable part are 21 + 136 = 157 px wide, the selected image's
            /// width. Each selected box is added to Controls after its strip and clickable part,
            /// which puts it lower in the Z-order, so it starts covered.
            /// </summary>
            private void InitializeComponent()
            {
              System.Windows.Forms.PictureBox navPanelTop = new System.Windows.Forms.PictureBox();
              System.Windows.Forms.PictureBox navPanelMiddle = new System.Windows.Forms.PictureBox();
              System.Windows.Forms.PictureBox navPanelBottom = new System.Windows.Forms.PictureBox();
              System.ComponentModel.ComponentResourceManager resources;
              resources = new System.ComponentModel.ComponentResourceManager(typeof(GmmNavigationPanel));
              this.accountsSpace = new System.Windows.Forms.PictureBox();
              this.accountsDead = new System.Windows.Forms.PictureBox();
              this.accountsSel = new System.Windows.Forms.PictureBox();
              this.sendemailSpace = new System.Windows.Forms.PictureBox();
              this.sendemailDead = new System.Windows.Forms.PictureBox();
              this.sendemailSel = new System.Windows.Forms.PictureBox();
              this.preferencesSpace = new System.Windows.Forms.PictureBox();
              this.preferencesDead = new System.Windows.Forms.PictureBox();
              this.preferencesSel = new System.Windows.Forms.PictureBox();
              this.aboutSpace = new System.Windows.Forms.PictureBox();
              this.aboutDead = new System.Windows.Forms.PictureBox();
              this.aboutSel = new System.Windows.Forms.PictureBox();
              ((System.ComponentModel.ISupportInitialize)(navPanelTop)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(navPanelMiddle)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(navPanelBottom)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(this.accountsSpace)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(this.accountsDead)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(this.accountsSel)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(this.sendemailSpace)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(this.sendemailDead)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(this.sendemailSel)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(this.preferencesSpace)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(this.preferencesDead)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(this.preferencesSel)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(this.aboutSpace)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(this.aboutDead)).BeginInit();
              ((System.ComponentModel.ISupportInitialize)(this.aboutSel)).BeginInit();
              this.SuspendLayout();
              // Top of Panel (Background Gradient)
              //
              navPanelTop.Image = ((System.Drawing.Image)(Properties.Resources.nav_top));
              navPanelTop.Location = new System.Drawing.Point(0, 0);
              navPanelTop.Name = "navPanelTop";
              navPanelTop.Size = new System.Drawing.Size(157, 26);
              navPanelTop.TabIndex = 2;
              navPanelTop.TabStop = false;
              // Middle of Panel (Background)
              //
              navPanelMiddle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
              navPanelMiddle.BackgroundImage = ((System.Drawing.Image)(Properties.Resources.nav_bottom));
              navPanelMiddle.Location = new System.Drawing.Point(0, 198);
              navPanelMiddle.Name = "navPanelMiddle";
              navPanelMiddle.Size = new System.Drawing.Size(157, 228);
              navPanelMiddle.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
              navPanelMiddle.TabIndex = 1;
              navPanelMiddle.TabStop = false;
              // Logo
              //
              navPanelBottom.AccessibleDescription = "Mideto, a Sample Holdings Company";
              navPanelBottom.AccessibleName = "Mideto Logo";
              navPanelBottom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
              navPanelBottom.Image = ((System.Drawing.Image)(Properties.Resources.mideto_psc));
              navPanelBottom.Location = new System.Drawing.Point(0, 426);
              navPanelBottom.Name = "navPanelBottom";
              navPanelBottom.Size = new System.Drawing.Size(157, 26);
              navPanelBottom.TabIndex = 0;
              navPanelBottom.TabStop = false;
              // Sendemail Tab
              //
              this.sendemailSpace.Image = ((System.Drawing.Image)(Properties.Resources.sendemail_space));
              this.sendemailSpace.Location = new System.Drawing.Point(0, 26);
              this.sendemailSpace.Name = "sendemailSpace";
              this.sendemailSpace.Size = new System.Drawing.Size(0x15, 0x2b);
              this.sendemailSpace.TabIndex = 12;
              this.sendemailSpace.TabStop = false;
              this.sendemailDead.Cursor = System.Windows.Forms.Cursors.Hand;
              this.sendemailDead.Image = ((System.Drawing.Image)(Properties.Resources.sendemail_dead));
              this.sendemailDead.Location = new System.Drawing.Point(0x15, 26);
              this.sendemailDead.Name = "sendemailDead";
              this.sendemailDead.Size = new System.Drawing.Size(0x88, 0x2b);
              this.sendemailDead.TabIndex = 11;
              this.sendemailDead.TabStop = false;
              this.sendemailDead.MouseLeave += new System.EventHandler(this.sendemailDead_MouseLeave);
              this.sendemailDead.Click += new System.EventHandler(this.sendemailDead_Click);
              this.sendemailDead.MouseEnter += new System.EventHandler(this.sendemailDead_MouseEnter);
              this.sendemailSel.Image = ((System.Drawing.Image)(Properties.Resources.sendemail_sel));
              this.sendemailSel.Location = new System.Drawing.Point(0, 26);
              this.sendemailSel.Name = "sendemailSel";
              this.sendemailSel.Size = new System.Drawing.Size(0x9d, 0x2b);
              this.sendemailSel.TabIndex = 4;
              this.sendemailSel.TabStop = false;
              this.sendemailSel.Click += new System.EventHandler(this.selTab_Click);
              // Accounts Tab
              //
              this.accountsSpace.Image = ((System.Drawing.Image)(Properties.Resources.accounts_sp));
              this.accountsSpace.Location = new System.Drawing.Point(0, 69);
              this.accountsSpace.Name = "accountsSpace";
              this.accountsSpace.Size = new System.Drawing.Size(0x15, 0x2b);
              this.accountsSpace.TabIndex = 9;
              this.accountsSpace.TabStop = false;
              this.accountsDead.Cursor = System.Windows.Forms.Cursors.Hand;
              this.accountsDead.Image = ((System.Drawing.Image)(Properties.Resources.accounts_dead));
              this.accountsDead.Location = new System.Drawing.Point(0x15, 69);
              this.accountsDead.Name = "accountsDead";
              this.accountsDead.Size = new System.Drawing.Size(0x88, 0x2b);
              this.accountsDead.TabIndex = 10;
              this.accountsDead.TabStop = false;
              this.accountsDead.MouseLeave += new System.EventHandler(this.accountsDead_MouseLeave);
              this.accountsDead.Click += new System.EventHandler(this.accountsDead_Click);
              this.accountsDead.MouseEnter += new System.EventHandler(this.accountsDead_MouseEnter);
              this.accountsSel.Cursor = System.Windows.Forms.Cursors.Default;
              this.accountsSel.Image = ((System.Drawing.Image)(Properties.Resources.accounts_on));
              this.accountsSel.Location = new System.Drawing.Point(0, 69);
              this.accountsSel.Name = "accountsSel";
              this.accountsSel.Size = new System.Drawing.Size(0x9d, 0x2b);
              this.accountsSel.TabIndex = 3;
              this.accountsSel.TabStop = false;
              this.accountsSel.Click += new System.EventHandler(this.selTab_Click);
              // Preferences Tab
              //
              this.preferencesSpace.Image = ((System.Drawing.Image)(Properties.Resources.preferences_space));
              this.preferencesSpace.Location = new System.Drawing.Point(0, 112);
              this.preferencesSpace.Name = "preferencesSpace";
              this.preferencesSpace.Size = new System.Drawing.Size(0x15, 0x2b);
              this.preferencesSpace.TabIndex = 13;
              this.preferencesSpace.TabStop = false;
              this.preferencesDead.Cursor = System.Windows.Forms.Cursors.Hand;
              this.preferencesDead.Image = ((System.Drawing.Image)(Properties.Resources.preferences_dead));
              this.preferencesDead.Location = new System.Drawing.Point(0x15, 112);
              this.preferencesDead.Name = "preferencesDead";
              this.preferencesDead.Size = new System.Drawing.Size(0x88, 0x2b);
              this.preferencesDead.TabIndex = 0x11;
              this.preferencesDead.TabStop = false;
              this.preferencesDead.MouseLeave += new System.EventHandler(this.preferencesDead_MouseLeave);
              this.preferencesDead.Click += new System.EventHandler(this.preferencesDead_Click);
              this.preferencesDead.MouseEnter += new System.EventHandler(this.preferencesDead_MouseEnter);
              this.preferencesSel.Image = ((System.Drawing.Image)(Properties.Resources.preferences_sel));
              this.preferencesSel.Location = new System.Drawing.Point(0, 112);
              this.preferencesSel.Name = "preferencesSel";
              this.preferencesSel.Size = new System.Drawing.Size(0x9d, 0x2b);
              this.preferencesSel.TabIndex = 5;
              this.preferencesSel.TabStop = false;
              this.preferencesSel.Click += new System.EventHandler(this.selTab_Click);
              // ABout Tab
              //
              this.aboutSpace.Image = ((System.Drawing.Image)(Properties.Resources.about_sp));
              this.aboutSpace.Location = new System.Drawing.Point(0, 0x9b);
              this.aboutSpace.Name = "aboutSpace";
              this.aboutSpace.Size = new System.Drawing.Size(0x15, 0x2b);
              this.aboutSpace.TabIndex = 0x10;
              this.aboutSpace.TabStop = false;
              this.aboutDead.Cursor = System.Windows.Forms.Cursors.Hand;
              this.aboutDead.Image = ((System.Drawing.Image)(Properties.Resources.about_dead));
              this.aboutDead.Location = new System.Drawing.Point(0x15, 0x9b);
              this.aboutDead.Name = "aboutDead";
              this.aboutDead.Size = new System.Drawing.Size(0x88, 0x2b);
              this.aboutDead.TabIndex = 0x14;
              this.aboutDead.TabStop = false;
              this.aboutDead.MouseLeave += new System.EventHandler(this.aboutDead_MouseLeave);
              this.aboutDead.Click += new System.EventHandler(this.aboutDead_Click);
              this.aboutDead.MouseEnter += new System.EventHandler(this.aboutDead_MouseEnter);
              this.aboutSel.Image = ((System.Drawing.Image)(Properties.Resources.about_on));
              this.aboutSel.Location = new System.Drawing.Point(0, 0x9b);
              this.aboutSel.Name = "aboutSel";
              this.aboutSel.Size = new System.Drawing.Size(0x9d, 0x2b);
              this.aboutSel.TabIndex = 8;
              this.aboutSel.TabStop = false;
              this.aboutSel.Click += new System.EventHandler(this.selTab_Click);

              // Parent
              //
              this.AccessibleDescription = "Tabs to go to TormeRa function pages";
              this.AccessibleName = "Menu Tabs";
              this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
              this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
              this.Controls.Add(navPanelTop);
              this.Controls.Add(this.sendemailSpace);
              this.Controls.Add(this.sendemailDead);
              this.Controls.Add(this.sendemailSel);
              this.Controls.Add(this.accountsSpace);
              this.Controls.Add(this.accountsDead);
              this.Controls.Add(this.accountsSel);
              this.Controls.Add(this.preferencesSpace);
              this.Controls.Add(this.preferencesDead);
              this.Controls.Add(this.preferencesSel);
              this.Controls.Add(this.aboutSpace);
              this.Controls.Add(this.aboutDead);
              this.Controls.Add(this.aboutSel);
              this.Controls.Add(navPanelMiddle);
              this.Controls.Add(navPanelBottom);
              this.Margin = new System.Windows.Forms.Padding(0);
              this.Name = "GmmNavigationPanel";
              this.Size = new System.Drawing.Size(157, 452);
              ((System.ComponentModel.ISupportInitialize)(navPanelTop)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(navPanelMiddle)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(navPanelBottom)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(this.sendemailSpace)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(this.sendemailDead)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(this.sendemailSel)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(this.accountsSpace)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(this.accountsDead)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(this.accountsSel)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(this.preferencesSpace)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(this.preferencesDead)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(this.preferencesSel)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(this.aboutSpace)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(this.aboutDead)).EndInit();
              ((System.ComponentModel.ISupportInitialize)(this.aboutSel)).EndInit();
              this.ResumeLayout(false);
            }
            #endregion
            #region Constructor
                public GmmNavigationPanel()
                {
                    InitializeComponent();
                    // Must follow InitializeComponent, since it reads the picture box fields that
                    // method creates.
                    InitNavigationArrays();
                }
                // The picturebox names aren't predictable,
                // so the tabs are collected here.
                //
                private void InitNavigationArrays()
                {
                    unselTab = new PictureBox[4,2];
                    // ORDER IS IMPORTANT!  PictureBoxes should go in decreasing
                    // Z-order (ie, in the order of their menu selection button).
                    unselTab[0, 0] = this.sendemailSpace;
                    unselTab[1, 0] = this.accountsSpace;
                    unselTab[2, 0] = this.preferencesSpace;
                    unselTab[3, 0] = this.aboutSpace;
                    unselTab[0, 1] = this.sendemailDead;
                    unselTab[1, 1] = this.accountsDead;
                    unselTab[2, 1] = this.preferencesDead;
                    unselTab[3, 1] = this.aboutDead;

                    // These only need to be in the same order as the page codes.
                    selTab = new PictureBox[4];
                    selTab[0] = this.sendemailSel;
                    selTab[1] = this.accountsSel;
                    selTab[2] = this.preferencesSel;
                    selTab[3] = this.aboutSel;
                }
            #endregion
            #region Navigation
                /// <summary>
                /// Moves the highlight to tab panel: going from curPage 1 to panel 3 hides tab 3's
                /// strip and clickable part to uncover its selected image, shows tab 1's two boxes
                /// again to cover its own, and sets curPage to 3. Called with the current tab, it
                /// only hides that tab's boxes.
                /// </summary>
                public void GotoNav(UInt32 panel)
                {
                    // Indexes of 4 or more are ignored and leave the current tab as it was; being
                    // unsigned, no negative index can reach the arrays.
                    if (panel >= unselTab.GetLength(0))
                        return;

                    // Hide the unselected tab of the page being opened.
                    unselTab[panel, 0].Hide();         // the SPACE panel
                    unselTab[panel, 1].Hide();         // the DEAD panel

                    // Show the unselected tab (SPACE + DEAD) of the page being left.
                    //
                    if (this.curPage != panel)
                    {
                        unselTab[curPage, 0].Show();
                        unselTab[curPage, 1].Show();
                    }
                    // The open tab's selected image gets the normal arrow cursor, unlike the hand
                    // cursor on clickable parts.
                    selTab[panel].Cursor = Cursors.Default;

                    // Remember you've changed pages.
                    curPage = panel;
                }

            #endregion
            #region Menu Button Events
                /// <summary>
                /// Hover handlers swap a clickable part's image to its hover version on enter and
                /// back to its normal one on leave.
                /// </summary>
                private void accountsDead_MouseEnter(object sender, EventArgs e)
                {
                    this.accountsDead.Image = Properties.Resources.accounts_hov;
                }
                private void accountsDead_MouseLeave(object sender, EventArgs e)
                {
                    this.accountsDead.Image = Properties.Resources.accounts_dead;
                }
                private void sendemailDead_MouseEnter(object sender, EventArgs e)
                {
                    this.sendemailDead.Image = Properties.Resources.sendemail_hov;
                }
                private void sendemailDead_MouseLeave(object sender, EventArgs e)
                {
                    this.sendemailDead.Image = Properties.Resources.sendemail_dead;
                }
                private void preferencesDead_MouseEnter(object sender, EventArgs e)
                {
                    this.preferencesDead.Image = Properties.Resources.preferences_hov;
                }
                private void preferencesDead_MouseLeave(object sender, EventArgs e)
                {
                    this.preferencesDead.Image = Properties.Resources.preferences_dead;
                }
                private void aboutDead_MouseEnter(object sender, EventArgs e)
                {
                    this.aboutDead.Image = Properties.Resources.about_hov;
                }
                private void aboutDead_MouseLeave(object sender, EventArgs e)
                {
                    this.aboutDead.Image = Properties.Resources.about_dead;
                }

            #endregion
            #region Menu Button Clicks
                /// <summary>
                /// A click on an unselected tab only asks the main form to change page; the tab
                /// highlight itself changes through GotoNav.
                /// </summary>
                private void accountsDead_Click(object sender, EventArgs e)
                {
                    Program.MainForm.GotoPage_Accounts();
                }
                private void sendemailDead_Click(object sender, EventArgs e)
                {
                    Program.MainForm.GotoPage_SendEmail();
                }
                private void preferencesDead_Click(object sender, EventArgs e)
                {
                    Program.MainForm.GotoPage_Preferences();
                }
                private void aboutDead_Click(object sender, EventArgs e)
                {
                    Program.MainForm.GotoPage_About();
                }
                /// <summary>
                /// Shared by all four selected images; it finds the clicked box's position in
                /// selTab and passes it to the main form as the page index.
                /// </summary>
                private void selTab_Click(object sender, EventArgs e)
                {
                    // Note that this really only is called if the picture
                    // for the current page is shown, so this function might
                    // not need to do much.  But just in case someone figures
                    // out how to click it when it's uncovered, you can ignore
                    // things right here.
                    //
                    PictureBox pb = sender as PictureBox;
                    if (pb == null) return;

                    UInt32 index = 0;
                    foreach (PictureBox pb2 in selTab)
                    {
                        if (pb == pb2)
                        {
                            Program.MainForm.GotoPage(index);
                        }
                        ++index;
                    }
                }
            #endregion
        }
}

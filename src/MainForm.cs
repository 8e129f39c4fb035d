/*
 * The main window places four page panels at the same spot beside a navigation strip and shows one
 * of them at a time. The constructor builds the controls, fills the panels array indexed by the
 * page constants, then applies the skinned frame images; if skinning throws, it shows a message
 * and keeps the standard window. On load, each panel is given Program.DataManager and the window
 * opens on the send-email page. GotoPage moves the strip's selection, swaps the visible panel and
 * records currentPanel, which the help button reads to pick a help context id.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TormeRa
{
	public class MainForm : SkinnedForm {

		#region MainWindow Form Designer generated code
        
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit Dispose call, when disposing is
			// true.
			if ( disposing )
			{
				if ( components != null )
					components.Dispose();
			}
			// The base form's cleanup runs whether or not disposing is set.
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));

            this.panelAccounts = new TormeRa.GmmPanelAccounts();
            this.panelSendEmail = new TormeRa.GmmPanelSendEmail();
            this.panelPreferences = new TormeRa.GmmPanelPreferences();
            this.panelAbout = new TormeRa.GmmPanelAbout();
            this.navPanel = new TormeRa.GmmNavigationPanel();

            this.SuspendLayout();
            this.panelAccounts.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
            this.panelAccounts.BackColor = System.Drawing.Color.White;
            this.panelAccounts.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelAccounts.Location = new System.Drawing.Point(157, 0);
            this.panelAccounts.Margin = new System.Windows.Forms.Padding(0);
            this.panelAccounts.Name = "panelAccounts";
            this.panelAccounts.Size = new System.Drawing.Size(438, 452);
            this.panelAccounts.TabIndex = 9;
            this.panelAccounts.Visible = false;
            this.panelSendEmail.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
            this.panelSendEmail.BackColor = System.Drawing.Color.White;
            this.panelSendEmail.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelSendEmail.Location = new System.Drawing.Point(157, 0);
            this.panelSendEmail.Margin = new System.Windows.Forms.Padding(0);
            this.panelSendEmail.Name = "panelSendEmail";
            this.panelSendEmail.Size = new System.Drawing.Size(438, 452);
            this.panelSendEmail.TabIndex = 8;
            this.panelSendEmail.Visible = false;
            this.panelPreferences.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
            this.panelPreferences.BackColor = System.Drawing.Color.White;
            this.panelPreferences.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelPreferences.Location = new System.Drawing.Point(157, 0);
            this.panelPreferences.Margin = new System.Windows.Forms.Padding(0);
            this.panelPreferences.Name = "panelPreferences";
            this.panelPreferences.Size = new System.Drawing.Size(438, 452);
            this.panelPreferences.TabIndex = 7;
            this.panelPreferences.Visible = false;
            this.panelAbout.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
            this.panelAbout.BackColor = System.Drawing.Color.White;
            this.panelAbout.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelAbout.Location = new System.Drawing.Point(157, 0);
            this.panelAbout.Margin = new System.Windows.Forms.Padding(0);
            this.panelAbout.Name = "panelAbout";
            this.panelAbout.Size = new System.Drawing.Size(438, 452);
            this.panelAbout.TabIndex = 7;
            this.panelAbout.Visible = false;
            this.navPanel.AccessibleDescription = "Tabs to go to TormeRa function pages";
            this.navPanel.AccessibleName = "Navigation Panel";
            this.navPanel.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left);
            this.navPanel.Location = new System.Drawing.Point(0, 0);
            this.navPanel.Margin = new System.Windows.Forms.Padding(0);
            this.navPanel.Name = "navPanel";
            this.navPanel.Size = new System.Drawing.Size(157, 452);
            this.navPanel.TabIndex = 0;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(595, 452);
            this.Controls.Add(this.panelAccounts);
            this.Controls.Add(this.panelSendEmail);
            this.Controls.Add(this.panelPreferences);
            this.Controls.Add(this.panelAbout);
            this.Controls.Add(this.navPanel);
            this.HelpButton = true;
            this.Icon = TormeRa.Properties.Resources.TormeRaIcon;
            this.MinimumSize = new System.Drawing.Size(603, 479);
            this.Name = "MainForm";
            this.ShowIcon = true;
            this.ShowInTaskbar = true;
            this.Text = "TormeRa Main Window";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
        }
		#endregion

        #region Constructors

        public MainForm() : base()
		{
			//Required for Windows Form Designer support
            InitializeComponent();

            // When DesignMode is set, this return skips the panel array and the skinning, leaving
            // only the designer-built controls.
            if (this.DesignMode) { return; }

            //Init the dynamic panel lists...
            InitPanelLists();

            // A skinning failure is reported but not rethrown, so the form still opens with the
            // plain frame and the 603x479 minimum size set above.
            try
            {
                InitSkinning();
            }
            catch (Exception)
            {
                MessageBox.Show("Error initializing custom window graphics. Using standard window.", "TormeRa");
            }
        }

        #endregion

        #region Variables
        //Enums
        //Panels to which to navigate
        private const uint Page_SendEmail = 0;
        /// <summary>
        /// Each page value is also the panel's index in panels, so the values must stay within 0..3
        /// to fit the four-slot array.
        /// </summary>
        private const uint Page_Accounts = 1;
        private const uint Page_Preferences = 2;
        private const uint Page_About = 3;

        //Components
        private System.ComponentModel.IContainer components;
        private GmmNavigationPanel navPanel;
        private GmmPanelAccounts panelAccounts;
        private GmmPanelSendEmail panelSendEmail;
        private GmmPanelPreferences panelPreferences;
        private GmmPanelAbout panelAbout;

        //Page Nav.
        private GMMPanel[] panels;
        /// <summary>
        /// currentPanel starts at 0 (Page_SendEmail), so the first switch hides the send-email
        /// panel, which is already hidden.
        /// </summary>
        private uint currentPanel;

        //Jumping History Array
        private uint[,] history;
        #endregion


        #region Event Handlers

        private void MainForm_Load(object sender, EventArgs e)
        {
            if (this.DesignMode) { return; }

            //Initialize the panels (they were created with the InitializeComponent() ).
            panelAccounts.initPanel(Program.DataManager);
            panelSendEmail.initPanel(Program.DataManager);
            panelPreferences.initPanel(Program.DataManager);
            panelAbout.initPanel(Program.DataManager);

            // The first page is shown only after every panel has received the data manager.
            GotoPage_SendEmail();
        }

        #endregion

        #region Methods

        protected override void OnHelpButtonClicked(CancelEventArgs e)
        {
            // Cancelling stops the default help-cursor mode, so a click on the button opens help
            // for the current page straight away.
            e.Cancel = true;
            int helpContextId = this.GetHelpContextId(currentPanel);

            Program.ShowHelp(helpContextId);
        }

        /// <summary>
        /// Each page maps to its value plus one: send-email 0 gives 1, accounts 1 gives 2,
        /// preferences 2 gives 3 and about 3 gives 4.
        /// </summary>
        private int GetHelpContextId(uint currentPanel)
        {
            // A page value outside the four constants falls through the switch and returns 0.
            int helpContextId = 0;
            switch(currentPanel)
            {
                case Page_Accounts:
                    helpContextId = 2;
                    break;
                case Page_SendEmail:
                    helpContextId = 1;
                    break;
                case Page_Preferences:
                    helpContextId = 3;
                    break;
                case Page_About:
                    helpContextId = 4;
                    break;
            }

            return helpContextId;
        }

        private void InitSkinning()
        {
            //Set Main Window graphics
            SetFrameImages(
                Skin_Main.top_1,
                Skin_Main.top_2,
                Skin_Main.top_3,
                Skin_Main.left,
                Skin_Main.right,
                Skin_Main.bot_1,
                Skin_Main.bot_2,
                Skin_Main.bot_3);

            SetCloseBoxImages(
                Skin_Main.closebox,
                Skin_Main.closebox_pressed,
                Skin_Main.closebox_hilite,
                Skin_Main.closebox_disabled);

            SetMinBoxImages(
                Skin_Main.minbox,
                Skin_Main.minbox_pressed,
                Skin_Main.minbox_hilite,
                Skin_Main.minbox_disabled);

            SetMaxBoxImages(
                Skin_Main.maxbox,
                Skin_Main.maxbox_pressed,
                Skin_Main.maxbox_hilite,
                Skin_Main.maxbox_disabled);

            SetRestoreBoxImages(
                Skin_Main.restorebox,
                Skin_Main.restorebox_pressed,
                Skin_Main.restorebox_hilite,
                Skin_Main.restorebox_disabled);

            SetHelpButtonImages(
            Skin_Main.helpbtn,
            Skin_Main.helpbtn_pressed,
            Skin_Main.helpbtn_hilite,
            Skin_Main.helpbtn_disabled);

            //Set border thickness
            BorderThickness = 4;

            //Set title button offsets
            closeBoxOffset = new Point(-25, 5);
            minBoxOffset = new Point(-70, 5);
            maxBoxOffset = new Point(-48, 5);

            helpBtnOffset = new Point(-60, 51);

            // The larger minimum size is set only when every image setter above has run without
            // throwing.
            this.MinimumSize = new Size(830, 600);
        }

        public void GotoPage_Accounts()
        {
            GotoPage(Page_Accounts);
        }

        public void GotoPage_SendEmail()
        {
            GotoPage(Page_SendEmail);
        }

        public void GotoPage_Preferences()
        {
            GotoPage(Page_Preferences);
        }

        public void GotoPage_About()
        {
            GotoPage(Page_About);
        }

        //Switches the window between panels as defined by page
        public void GotoPage(uint page)
        {
            //Update the panel on the Nav Panel to reflect current page
            navPanel.GotoNav(page);

            //Get the panel we are switching to from the panel list
            GMMPanel panelToShow = panels[page];

            //Switch the panels, first hiding the currently displayed panel,
            // and then showing the new panel
            SwitchToPanel(panelToShow);

            //Update currentPanel
            currentPanel = page;
        }

        private void SwitchToPanel(GMMPanel panelToShow)
        {
            // If the target slot is null, the current panel stays visible and nothing is shown.
            if (panelToShow == null) { return; }

            //get the panel that's currently being displayed
            GMMPanel panelToHide = panels[currentPanel];

            //Hide the current panel
            panelToHide.Hide();

            // Mono leaves hidden anchored controls out of layout, so the page is fitted beside the
            // navigation panel as it is shown.
            panelToShow.Bounds = Rectangle.FromLTRB(navPanel.Right, navPanel.Top, ClientSize.Width - navPanel.Left, navPanel.Bottom);
            // With the designer sizes, the strip's right edge is 157, its top is 0 and its bottom
            // is 452, and the client width is 595 minus the strip's left of 0. The page therefore
            // spans 157,0 to 595,452, which is 438 by 452, the same as its designer size.
            panelToShow.Show();
        }

        private void InitPanelLists()
        {
            //initialize panel list
            panels = new GMMPanel[4];
            // The slot order here must follow the page constants, because GotoPage and
            // SwitchToPanel index this array by page number.
            panels[Page_SendEmail] = panelSendEmail;
            panels[Page_Accounts] = panelAccounts;
            panels[Page_Preferences] = panelPreferences;
            panels[Page_About] = panelAbout;

            history = new uint[128,2];
        }

        #endregion

    }
}

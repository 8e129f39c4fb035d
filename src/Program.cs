/*
 * Starts the application as a single instance, signs the user in against the server, and then runs
 * the main window until a quit signal arrives. A named event detects an instance that is already
 * running; later launches can ask it to quit with /q or delete data files with /u, and then exit
 * silently. Run creates the log and checks the license. It then picks login or account creation by
 * whether the server knows the registered order number, opens MainForm and the scheduler, and
 * pumps messages with no main form. Static fields expose the instance, data manager, settings and
 * form to other classes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Net;
using TormeRa.Properties;

namespace TormeRa
{
    class Program : IDisposable
    {
        /// <summary>
        /// The first handle is held in a field so the named event stays open while this instance
        /// runs, and later launches see firstInst false. scQuitEvent is shared by name across
        /// instances to request a quit.
        /// </summary>
        EventWaitHandle gmmEventWaitHandle, scQuitEvent;

        /// <summary>
        /// This thread blocks on scQuitEvent and calls Application.Exit when the event fires. It is
        /// created in the constructor but started only once the main form is shown.
        /// </summary>
        Thread waitsForQuit;

        static MainForm mainForm = null;
        static Program inst;
        static GmmDataManager dataManager;
        static GmmSettings mySettings = null;

        GmmLicense gmmLicense;
        GmmAppScheduleManager scheduleManager;

        GmmEventLogger eventLogger;

        #region Init and App entry

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // If the constructor throws, inst stays null and the finally block skips Dispose.
                inst = new Program(args);
                inst.Run();
            }
            catch (GMMException ex)
            {
                // These codes are special return values for GMMException on Main, not real custom exceptions
                if (ex.Error != GMMException.ErrorType.InstanceAlreadyRunning && ex.Error != GMMException.ErrorType.LaunchedToQuit)
                {
                    // These two codes mark a normal early exit, so the process ends without a
                    // message.
                    MessageBox.Show("TormeRa: " + ex.Message);
                }
			}
            catch (Exception ex)
            {
                MessageBox.Show("System Exception: " + ex.Message, "TormeRa");
            }
            finally
            {
                if (inst != null)
                {
                    inst.Dispose();
                }
            }
        }

        private Program(string[] args)
        {
            // Only the first argument counts. Anything other than /q or /u starts normally in a
            // first instance and is ignored in a later one.
            string cmdLineArg = args.Length > 0 ? args[0] : "";

            bool firstInst;
            // firstInst is true only when this call created the named event, meaning no other
            // instance holds it.
            gmmEventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, "Mideto/TormeRa", out firstInst);
            scQuitEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "Mideto/GMMQE");

            if (firstInst)
            {
                // With nothing running to quit, the handle is closed here and the launch ends;
                // Dispose will not run, because inst is never assigned.
                if (cmdLineArg == "/q")
                {
                    scQuitEvent.Close();
                    throw new GMMException(GMMException.ErrorType.LaunchedToQuit);
                }
                else if (cmdLineArg == "/u")
                {
                    // Removes the log, license and settings files, then ends the launch.
                    RemoveDataFiles();
                    throw new GMMException(GMMException.ErrorType.LaunchedToQuit);
                }
                else
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    
                    Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

                    // The thread is only created here. Run starts it after the main form is up, so
                    // early returns leave it unstarted.
                    waitsForQuit = new System.Threading.Thread(new ThreadStart(waitForQuitThreadProc));
                }
            }
            else
            {
                switch (cmdLineArg)
                {
                    case "/q":
                        // Wakes the running instance's waitForQuitThreadProc, which calls
                        // Application.Exit in that process.
                        scQuitEvent.Set();
                        break;
                    case "/u":
                        // Deletes the data files while the other instance keeps running.
                        RemoveDataFiles();
                        break;
                }

                // Every later launch ends here, whatever its argument.
                throw new GMMException(GMMException.ErrorType.InstanceAlreadyRunning);
            }
        }

        ~Program()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // Finalization is suppressed first, so the finalizer cannot call Dispose(false) after
            // an explicit Dispose.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                scQuitEvent.Close();
            }
        }

        private void Run()
        {
            // This runs first so that EventLogger is set before any code logs. On failure a
            // message is shown and EventLogger stays null.
            InitLogFile();

            // Get license info from registry.
            gmmLicense = new GmmLicense();

            // If licensing fails, Run returns and the process ends without a window.
            if (gmmLicense.CheckLicensing())
            {
                string orderNum = gmmLicense.RegOrderNumber;
                
                // Queries the server with no user attached, as no one is signed in yet.
                bool orderExists = GmmDataManager.checkAccountExists(orderNum);
                
                // set flag to start main form later
                bool startMainForm = false;

                // Create a user record
                GmmUser user = new GmmUser();
                
                // Order number found in accounts database
                if (orderExists)
                {                        
                    // Password forms - login, change password, ask for email of primary address.
                    GmmLogin login = new GmmLogin();
                    // Only OK leads to the main form. Retry opens the password reset form, No
                    // opens the reminder form, and any other result ends Run after the dialog.
                    DialogResult res = login.ShowDialog();


                    if (res.Equals(DialogResult.OK))
                    {
                        // user entered valid username and password
                        user.username = login.getUsername();
                        user.password = login.getPassword();
                        // Sets the static data manager that Program.DataManager hands to other
                        // classes.
                        dataManager = new GmmDataManager(user);

                        // get all the info from the server and store it in user object
                        dataManager.getAccountDetail();

                        // flag to run main form
                        startMainForm = true;
                    }
                    else if (res.Equals(DialogResult.Retry))
                    {
                        // Retry means the user clicked the 'Forgot my password' button
                        string user_name = login.getUsername();
                        string temp_password = login.getPassword();
                        // The value from the password box is passed on as the temporary password
                        // for the reset.
                        GmmFormResetPassword resetPasswordForm = new GmmFormResetPassword(user_name, temp_password);
                        resetPasswordForm.ShowDialog();
                    }
                    else if (res.Equals(DialogResult.No))
                    {
                        // user wants reminder email sent
                        GmmFormReminder reminder = new GmmFormReminder();
                        reminder.ShowDialog();
                    }                    
                }                                            
                // Else no order number found in accounts database
                else
                {   
                    // Ask for userid
                    GmmFormCreateUser newUser = new GmmFormCreateUser();
                    // OK from account creation is treated like a successful login.
                    DialogResult res = newUser.ShowDialog();

                    if (res.Equals(DialogResult.OK))
                    {
                        // username is unique, so create account on server
                        user.username = newUser.getUsername();
                        user.password = newUser.getPassword();
                        dataManager = new GmmDataManager(user);

                        // get all the info from the server and store it in user object
                        dataManager.getAccountDetail();

                        // flag to run main form
                        startMainForm = true;              
                    }

                }
                                            
                if (startMainForm)
                {
                    // ask server for list of accounts
                    GmmEmailAccountList acctList = dataManager.getEmailAccounts(null, null);

                    // With no accounts, the user must create one first. Only Cancel ends Run here,
                    // before any window or scheduler starts.
                    if (acctList.Count == 0)
                    {
                        // user has no accounts - show form that lets them start making one
                        GmmFormCreateEmailAccount sf = new GmmFormCreateEmailAccount(dataManager);
                        sf.ShowDialog();
                        
                        // if user didn't click 'ok', don't create any accts and return
                        if (sf.DialogResult.Equals(DialogResult.Cancel))
                        {
                            return ;
                        }
                    }

                    mainForm = new MainForm();
                    // Closing the form sets scQuitEvent, which is what ends the message pump
                    // below.
                    mainForm.FormClosed += new FormClosedEventHandler(mainForm_FormClosed);
                    mainForm.Show();

                    if (mainForm.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                    {
                        // Restores a minimized window so that Activate brings a visible form
                        // forward.
                        mainForm.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    }
                    mainForm.Activate();                                        
                    
                    // create an application scheduler (not shown in UI)
                    scheduleManager = new GmmAppScheduleManager(dataManager);
                    scheduleManager.open();
                    
                    // The thread is started only now, so an early return above never leaves it
                    // blocked waiting.
                    waitsForQuit.Start();

                    // start message pump
                    Application.Run();
                }
            }            

        }

        #endregion

        /// <summary>
        /// Closing the window does not end Application.Run by itself, since the pump has no main
        /// form. Instead this sets scQuitEvent; waitForQuitThreadProc wakes and calls
        /// Application.Exit; and Application_ApplicationExit then closes the scheduler.
        /// </summary>
        private void mainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (scQuitEvent != null)
            {
                // Fire the event for the /q cmd-line arg handling in other GMM instances
                scQuitEvent.Set();                
            }
        }


        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            // Setting the event also releases this process's own waitForQuitThreadProc if it is
            // still blocked in WaitOne, which lets that thread finish.
            if (scQuitEvent != null)
            {
                // Fire the event for the /q cmd-line arg handling in other GMM instances
                scQuitEvent.Set();
            }

            if (scheduleManager != null)
            {
                // Shuts the scheduler down only if Run got far enough to create it.
                scheduleManager.close();
            }
        }

        // Thread proc to wait quit event set by a second instance of GMM.exe launched with the /q cmd-line arg
        private void waitForQuitThreadProc()
        {
            if (scQuitEvent == null)
            {
                return ;
            }
            // The event is auto-reset, so a single Set releases this one waiter.
            scQuitEvent.WaitOne();
            Application.Exit();
        }

        // Properties
        public GmmLicense License 
        { 
            get { return gmmLicense; } 
        }

        public static Program Inst
        { 
            get { return inst; } 
        }

        public static GmmDataManager DataManager
        {
            get { return dataManager; }
        }

        public GmmAppScheduleManager ScheduleManager
        {
            get { return scheduleManager; }
        }

        public GmmEventLogger EventLogger
        {
            get { return eventLogger; }
        }

        public static MainForm MainForm
        {
            get { return mainForm; }
        }

        public static void ShowHelp(int contextId)
        {
            Thread showHelpThread = new Thread(new ParameterizedThreadStart(DoShowHelp));
            // The connectivity checks and the browser launch are blocking network and process
            // calls, so they run on a separate thread rather than the caller's.
            showHelpThread.Start(contextId);
        }

        static void DoShowHelp(object data)
        {
            int contextId = (int)data;

            if (!CheckConnection())
            {
                MessageBox.Show("There is a problem connecting to the internet, so online help is not available.  Please ensure that your internet connection is enabled, and try again.", "TormeRa");
                return;
            }

            try
            {
                string helpUrl = TormeRa.Properties.Settings.Default.helpUrl;
                // The helpUrl setting is a format string; for example, a template ending in
                // ?id={0} with contextId 42 gives a URL ending in ?id=42.
                string fullUrl = String.Format(helpUrl, contextId);
                AssocQuery.LaunchBrowser(fullUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error attempting to launch your web browser to show Help: \"" + ex.Message + "\"  Online help is available at www.mideto.com.", "TormeRa");
            }
        }

        /// <summary>
        /// Tries a primary site and then a fallback site, and returns true as soon as one of them
        /// can be opened.
        /// </summary>
        public static bool CheckConnection()
        {
            // try mideto web
            if (CheckConnection("http://www.mideto.com"))
            {
                return true;
            }

            // try Microsoft web
            if (CheckConnection("http://www.microsoft.com"))
            {
                return true;
            }

            // Could not get to either
            return false;
        }

        public static bool CheckConnection(string url)
        {
            WebClient w = null;
            try
            {
                w = new WebClient();
                // Opening and immediately closing the response stream is enough to show there is a
                // connection. Any exception, web-related or not, counts as no connection.
                w.OpenRead(url).Close();
                return true;
            }
            catch (WebException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (w != null)
                {
                    w.Dispose();
                }
            }
        }



		public static GmmSettings MySettings
		{
			get
			{
            // The settings file is loaded on first access, and the same object is returned
            // afterwards.
            if (mySettings == null)
            {
               InitMySettings();
            }
				return mySettings;
			}
		}

		private static void InitMySettings()
		{
			try
			{
				string path = Path.Combine(AppDataFolder, "TormeRa.exe.settings");
				// GmmSettings recovers from an unreadable file itself, so errors that reach here
				// come from writing the file or from resolving AppDataFolder.
				mySettings = new GmmSettings(path);
			}
			catch (Exception ex)
			{
				// This fallback object has no path, so its Save does nothing and changes last only
				// for this run.
				mySettings = new GmmSettings();
				MessageBox.Show("Error creating or loading Settings file: " + ex.Message + "  Using Defaults.", "TormeRa");
			}

		}

        public static string AppDataFolder
        {
            get
            {
                try
                {
                    // CSIDL_COMMON_APPDATA
                    string GMMFolder = Win32Api.GetSpecialFolderPath(0x23);
                    // Appends a fixed two-level subfolder to the common application data folder.
                    string path = Path.Combine(GMMFolder, "Mideto\\TormeRa");
                    return path;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }




        // auto update is on or off, kept in the settings file
        public static bool AutoUpdateApp
        {
            get
            {
                return Program.MySettings.AutoUpdateApp;
            }
            set
            {
                Program.MySettings.AutoUpdateApp = value;
                Program.MySettings.Save();

                // Requires Run to have created scheduleManager, which happens only after the main
                // form opens; earlier use throws. Enabling also schedules the next check
                // upgradeCheckDelayMinutes ahead, so a value of 60 gives one hour from now.
                // Disabling leaves the scheduled time as it was.
                Program.Inst.scheduleManager.setNextUpgradeCheckEnabled(value);

                // enable/disable reminder timer
                if (value)
                    {
                    // user enabled it, then set timer to the configured delay
                    Program.Inst.scheduleManager.setNextUpgradeCheck(DateTime.Now.AddMinutes(Properties.Settings.Default.upgradeCheckDelayMinutes));
                    }


            }
        }

        void InitLogFile()
        {
            try
            {
                string path = buildLogFilePath();
                // The logger constructor creates the file or culls entries older than 31 days, and
                // the time is then recorded and saved in settings. This is also the first use of
                // MySettings, so the settings file is loaded here.
                eventLogger = new GmmEventLogger(path);
                Program.MySettings.LogFileLastCull = DateTime.Now;
                Program.MySettings.Save();
            }
            catch( Exception ex )
            {
				// A failure here leaves eventLogger null, and Run still continues.
				MessageBox.Show("Error creating log file: " + ex.Message, "TormeRa");
            }
        }

        private string buildLogFilePath()
        {
            string filename = Settings.Default.logFileRelativePath;
            // The relative path comes from the application's Settings and is placed under
            // AppDataFolder.
            return Path.Combine(AppDataFolder, filename);            
        }

        private void RemoveDataFiles()
        {
            // The log and settings deletes skip files that are missing.
            GmmLogger.deleteLog(buildLogFilePath());
            GmmLicense.removeFiles();
            GmmSettings.deleteFile(Path.Combine(AppDataFolder, "TormeRa.exe.settings"));
        }
    }
}

/*
 * Decides whether TormeRa may run and handles unlocking against an online license server.
 * CheckLicensing reads an order number and e-mail from gmm.lic and a mode, packed expiry date and
 * machine key from gmm.001 in the app data folder. When format.dll sits beside the executable, it
 * reads these from a suite data file through GSLicense instead. It compares the stored key with
 * GenLocalKey and branches on DaysLeft, opening UnlockDlg when nothing usable is stored or an
 * expired license allows it. The public Check*License methods run CheckLicense: LookupLicense
 * queries the server, ProcResp or ProcTrialResp parse the comma-separated reply into regMode and
 * regExpDate, and SaveIt writes both files back.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml;

namespace TormeRa
    {
    class GmmLicense
        {
        /// <summary>
        /// Mode code of the current license. "2" is treated as trial by IsTrial, CheckExpiring and
        /// CheckExpired, "0" gets the temporary-unlock message in CheckExpired, and "3" is set by
        /// updateLicense and by the suite reader.
        /// </summary>
        string regMode = "0";
        /// <summary>
        /// Mode requested by the current unlock attempt. The public Check*License methods set it
        /// before CheckLicense; LookupLicense uses it to pick the endpoint, and ProcessResponse
        /// uses it to pick the parser and the mode to adopt.
        /// </summary>
        string regModeAttempted = "3";
        /// <summary>
        /// Expiry date that DaysLeft is computed from; it starts 15 days ahead until a stored or
        /// server-supplied date replaces it.
        /// </summary>
        DateTime regExpDate = DateTime.Today.AddDays(15);
        string regEmail = "none";
        string regOrderNumber = "none";
        /// <summary>
        /// Set by CheckSuite; it switches the registration and date readers to the suite data file
        /// and makes DaysLeft report one day fewer.
        /// </summary>
        bool partOfSuite = false;
        bool haveInfo = false;
        /// <summary>
        /// Set only by CheckExpired for modes other than "0" and passed to UnlockDlg.
        /// </summary>
        bool expired = false;
        /// <summary>
        /// Set by ProcessResponse after any reply has been parsed, whether or not the license was
        /// accepted.
        /// </summary>
        bool isNewOrder = false;
        /// <summary>
        /// XOR mask applied to the packed date by PutOthInfo and applied again by GetOthInfo;
        /// XOR-ing twice with the same value restores the original integer.
        /// </summary>
        private const int xor = 1234567890;
		
        /// <summary>
        /// Check whether license info has been stored
        /// </summary>
        /// <returns>true if the license is valid</returns>
        public bool CheckLicensing()
            {
            // Must run first, because partOfSuite decides whether the readers below use local
            // files or the suite data file.
            CheckSuite();
            bool have = GetRegistrationInfo(out regOrderNumber, out regEmail);
            // A suite install without readable registration gets no online unlock here; the result
            // comes only from the registry trial state.
            if (!have && partOfSuite)
                {
                // product is on license file no more keys can be unlocked
                bool ret = CheckSuiteTrial();
                if (!ret)
                    {
                    MessageBox.Show("Please open the Privacy Control Center and unlock the product before running TormeRa");
                    }
                return ret;
                }
            string[] s;
            int[] i;
            // If either read fails, control skips to the connection check and unlock dialog at the
            // bottom.
            if (have && GetOthInfo(out s, out i))
                {
                // Undoes the left shifts applied by SaveIt or GetOthInfo_S. With pos at 1, i[1]
                // shifts right by 2 (day). i[2] shifts by 1 while pos becomes 2 (year). i[0]
                // shifts by 3 after pos is set to 3 (month). A stored day 15 arrives as 60 and
                // comes back as 15.
                int pos = 1;
                i[pos] >>= pos + 1;
                i[2] >>= pos++;
                i[0] >>= pos = pos + 1;
                string key = GenLocalKey();
                pos = 0;
                // Argument order is year, month, day. Out-of-range unpacked values make the
                // DateTime constructor throw, and this method has no catch around it.
                regExpDate = new DateTime(i[pos+2], i[pos], i[pos+1]);
                // The stored key must equal the key derived from this machine's volume serial, so
                // files carried to a volume with another serial land in the mismatch branch. In
                // suite mode s[0] is GenLocalKey itself.
                if (CompareKeys(key, s[0]))
                    {
                    haveInfo = true;
                    regMode = s[1];
                    // DaysLeft is clamped at 0, so this branch covers both a past expiry and one
                    // falling today.
                    if (DaysLeft <= 0)
                        {
                        // CheckExpired returns true when the user should be offered a new unlock;
                        // falling through leads to the connection check and UnlockDlg.
                        if (!CheckExpired())
                            {
                            return false;
                            }
                        // otherwise fall through to check online just in case they renewed
                        }
                    else if (DaysLeft <= 30)
                        {
                        // check for expiration warning
                        return CheckExpiring();
                        }
                    else
                        {
                        // > 30 days left, valid license
                        return true;
                        }
                    }
                else
                    {
                    MessageBox.Show("License appears to be not valid for this machine.",
                        "TormeRa", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                    }
                }

            // Reached when no registration is stored, the stored date info is unreadable, or
            // CheckExpired let an expired license through.
            if (!CheckConnection())
                {
                MessageBox.Show("Cannot connect to Mideto's licensing server.  Please make " +
                    "sure your internet connection is working, and launch TormeRa again.", 
                    "TormeRa");
                return false;
                }
            // The expired flag set by CheckExpired is handed to the dialog; only an OK result
            // counts as licensed.
            UnlockDlg reg = new UnlockDlg(expired);
            reg.StartPosition = FormStartPosition.CenterScreen;
            DialogResult res = reg.ShowDialog();
            if (res != DialogResult.OK)
                {
                return false;
                }
            return true;
            }

        public bool isPartOfSuite()
            {
            return partOfSuite;
            }

        /// <summary>
        /// The suite is detected only by format.dll existing in the executable's folder; any
        /// exception while building the path counts as standalone.
        /// </summary>
        private void CheckSuite()
            {
            try
                {
                string exe = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                exe = Path.Combine(exe, "format.dll");
                partOfSuite = File.Exists(exe);
                }
            catch (Exception)
                {
                partOfSuite = false;
                }
            }

        /// <summary>
        /// Reads two length-prefixed UTF-8 strings in the order PutRegInfo writes them. Returns
        /// false when the file is missing or reading fails. On failure the outputs keep "(none)" or
        /// whatever was read before the error.
        /// </summary>
        private bool GetRegistrationInfo(out string orderNum, out string email)
            {
            // returns false if nothing to be found.
            if (partOfSuite)
                {
                return GetSuiteRegistrationInfo(out orderNum, out email);
                }

            bool ret = false;
            orderNum = "(none)";
            email = "(none)";

			FileStream fs = null;
			BinaryReader br = null;

			try
				{
                string path = Path.Combine(Program.AppDataFolder, "gmm.lic");
                if (!File.Exists(path))
                    {
                    return ret;
                    }
                else
                    {
				    fs = File.Open(path, FileMode.Open, FileAccess.Read);
				    br = new BinaryReader(fs, System.Text.Encoding.UTF8);
				    orderNum = br.ReadString();
				    email = br.ReadString();
				    ret = true;
                    }
				}
			catch (Exception)
				{
				}
			finally
				{
				// Closing the reader also closes its stream, so the stream is closed directly only
				// when the reader was never created.
				if (br != null)
					br.Close();
				else if (fs != null)
					fs.Close();
				}
            return ret;
            }


        /// <summary>
        /// Gets the order number and e-mail through GSLicense from the suite data file. Format1
        /// must succeed before Format5 and Format6 are called. Returns true only when both strings
        /// were read.
        /// </summary>
        private bool GetSuiteRegistrationInfo(out string orderNum, out string email)
            {
            orderNum = "(none)";
            email = "(none)";

            if (!partOfSuite)
                return false;

            // returns false if nothing to be found.
            bool ret = false;

			// Zero means no unmanaged buffer is held. It is reset after every free so the catch
			// never frees the same buffer twice.
			IntPtr pString = (System.IntPtr) 0;

            try
                {
                // GetDirectoryName yields the parent of the app data folder, so the data file is
                // looked for in a sibling GhostSurf\3.0 folder.
                string path = Path.GetDirectoryName(Program.AppDataFolder);
                path = Path.Combine(path, "GhostSurf\\3.0\\datapl.dat");
                // Any nonzero result is treated as failure to load the file.
                uint err = GSLicense.Format1(path);
                if (err != 0)
                    {
                    // error - file not loaded.
                    return false;
                    }

                // The order number is read as ANSI text into a fixed 128-byte buffer.
                int size = 128;
                uint arraysize = 0;
                pString = Marshal.AllocHGlobal(size);
                if (!GSLicense.Format5(pString, (uint)size, ref arraysize))
                    {
                    // error
                    return false;
                    }

                orderNum = Marshal.PtrToStringAnsi(pString);
                Marshal.FreeHGlobal(pString);
                pString = (System.IntPtr)0;

                // Two-step size query: the first call passes a null buffer and size zero. When it
                // returns false, arraysize holds the byte count used for the real call. If the
                // first call returns true, email stays "(none)" and the method returns false.
                if (!GSLicense.Format6((IntPtr)0, 0, ref arraysize))
                    {
                    pString = Marshal.AllocHGlobal((int)arraysize);
                    if (GSLicense.Format6(pString, arraysize, ref arraysize))
                        {
                        // success
                        email = Marshal.PtrToStringAnsi(pString);
                        ret = true;
                        }
                    Marshal.FreeHGlobal(pString);
                    pString = (System.IntPtr) 0;
                    }
                }
            catch (Exception)
                {
                if (pString != (System.IntPtr)0)
                    {
                    Marshal.FreeHGlobal(pString);
                    }
                }

            return ret;
            }


        /// <summary>
        /// Reads Mode and Status under HKLM\SOFTWARE\Mideto\GS. Returns false when Mode is anything
        /// but "trial", or when a trial's Status is "expired". Returns true when the key or either
        /// value is missing, or when a trial has another status.
        /// </summary>
        private bool CheckSuiteTrial()
            {
            // Check suite trial
			RegistryKey KeyCU = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Mideto\\GS");

            if (KeyCU != null)
				{
                string Mode = (string) KeyCU.GetValue("Mode");
                string Status = (string) KeyCU.GetValue("Status");
                if (Mode != null && Status != null)
                    {
                    if (Mode != "trial")
                        {
                        return false;
                        }
                    else if (Status == "expired")
                        {
                        string prompt = "Your GhostSurf Platinum license has expired.  Click OK to launch the Privacy Control Center for information on extending your license.";
                        DialogResult res = MessageBox.Show(prompt, "GhostSurf Platinum", 
                            MessageBoxButtons.OKCancel);
                        if (res == DialogResult.OK)
                            {
                            string path = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                            path = Path.Combine(path, "Privacy Control Center.exe");
                            }
                        return false;
                        }
                    }
				}
            return true;
            }


        /// <summary>
        /// Both keys must be non-empty and match exactly, including case; GenLocalKey always
        /// produces lowercase hex.
        /// </summary>
        private bool CompareKeys(string key1, string key2)
            {
            if (string.IsNullOrEmpty(key1) || string.IsNullOrEmpty(key2))
                return false;

            if (key1 != key2)
                return false;

            return true;
            }

        /// <summary>
        /// Reads gmm.001 in the order PutOthInfo writes it: mode string, packed date integer, key
        /// string. Returns false when the file is missing. On a read error it shows a message and
        /// returns false, leaving s and i at defaults or partly filled.
        /// </summary>
        private bool GetOthInfo(out string[] s, out int[] i)
            {
            // puts key, mode, and expiration into two fields. s[0] = key, s[1] = mode,
            // i[0] = month, i[1] = day, i[2] = year (shifted), for expiration date
            if (partOfSuite)
                {
                return GetOthInfo_S(out s, out i);
                }

            bool ok = false;
            // Defaults: mode "1" and an empty key, so CompareKeys fails if the key was never read.
            s = new string[] {"", ""};
            i = new int[] {0, 0, 0 };
            s[1] = "1";
            s[0] = "";

            string path = Path.Combine(Program.AppDataFolder, "gmm.001");

            if (!File.Exists(path))
                {
                return ok;
                }

			FileStream fs = null;
			BinaryReader br = null;

			try
				{
				fs = File.Open(path, FileMode.Open, FileAccess.Read);
				br = new BinaryReader(fs, System.Text.Encoding.UTF8);

                s[1] = br.ReadString();

                // After undoing the XOR, three fields are unpacked. The low 7 bits give day<<2 (at
                // most 124 for day 31). The masked bits shifted right by 8 give year<<1. The top
                // field shifted by 24 gives month<<3 (at most 96 for month 12).
                int j = br.ReadInt32();
                j ^= xor;
                int shift = 0;
                // The shift is 0 here, and the post-increment makes it 1 for the next line, whose
                // shift is 8*1 = 8.
                i[1] = (((j) & (127)) >> shift++);
                i[2] = (((j) & (8388352)) >> 8 * shift++);
                // Takes shift from 2 to 3, so the month shift below is 3<<3 = 24.
                shift++;
                i[0] = (((j) & (2130706432)) >> (shift << shift));

                s[0] = br.ReadString();
				ok = true;
				}
			catch (Exception ex)
				{
                MessageBox.Show("Error reading license info: " + ex.Message, "SpyCatcher");
				}
			finally
				{
				if (br != null)
					br.Close();
				else if (fs != null)
					fs.Close();
				}
            return ok;
            }

        /// <summary>
        /// Builds the same fields from the suite file rather than gmm.001. The key is this
        /// machine's own GenLocalKey, so the comparison in CheckLicensing matches. The mode is "3".
        /// The expiry comes from Format2, shifted as SaveIt does it, so month 6 becomes 48, day 15
        /// becomes 60 and the year is doubled.
        /// </summary>
        private bool GetOthInfo_S(out string[] s, out int[] i)
            {
            s = new string[] { "", "" };
            i = new int[] { 0, 0, 0 };

            if (!partOfSuite)
                return false;

            // puts key, mode, and expiration into two fields. s[0] = key, s[1] = mode, 
            // i[0] = month, i[1] = day, i[2] = year (shifted), for expiration date

            bool ok = false;

            try
                {
                s[0] = GenLocalKey();
                s[1] = "3";
                string path = Path.GetDirectoryName(Program.AppDataFolder);
                path = Path.Combine(path, "GhostSurf\\3.0\\datapl.dat");
                uint err = GSLicense.Format1(path);
                if (err != 0)
                    {
                    // error - file not loaded.
                    return false;
                    }
                double realDate = GSLicense.Format2();
                // FromOADate treats the double as an OLE Automation date; a value outside its
                // supported range throws, and the catch below turns that into false.
                DateTime date = DateTime.FromOADate(realDate);
                i[0] = (date.Month << 3);
                i[1] = (date.Day << 2);
                i[2] = (date.Year << 1);

                ok = true;
                }
            catch (Exception)
                {
                }
            return ok;
            }

        /// <summary>
        /// Returns false to stop startup and true to send the user on to online unlocking. A
        /// last-warn setting at or beyond DateTime.MaxValue.Date makes it return false without a
        /// message. Suite installs always get a message and false. Standalone installs get a
        /// message chosen by regMode, then true.
        /// </summary>
        private bool CheckExpired()
            {
            DateTime lastWarned = Program.MySettings.LicenseLastWarnDate;
            if (lastWarned >= DateTime.MaxValue.Date)
                return false;

            string str = "";
            if (partOfSuite)
                {
                str = "Your GhostSurf Platinum license has expired.  Click OK to launch the Privacy Control Center for information on extending your license.";
                System.Windows.Forms.DialogResult res = MessageBox.Show(str, "GhostSurf Platinum", MessageBoxButtons.OKCancel);
                if (res == System.Windows.Forms.DialogResult.OK)
                    {
                    string path = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                    path = Path.Combine(path, "Privacy Control Center.exe");
                    }

                return false;
                }
            else
                {
                // Mode "0" shows only the re-unlock notice; other modes also set expired, which
                // UnlockDlg receives.
                if (regMode == "0")
                    {
                    str = "Your temporary unlock period has expired; you must unlock again now.";
                    MessageBox.Show(str, "TormeRa");
                    }
                else
                    {
                    if (regMode == "2")
                        {
                        str = "Your free trial period has expired.  ";
                        }
                    else
                        {
                        str = "Your license has expired.  ";
                        }
                    str += "To continue using TormeRa, you must unlock it with a new or extended license key.";
                    MessageBox.Show(str, "TormeRa");
                    expired = true;
                    }

                return true;
                }
            }

        /// <summary>
        /// Always returns true; it only decides whether to show a warning now. A warning is due
        /// when at least limit days have passed since the last one: 3 for trial mode "2", 7
        /// otherwise. Example: last warned 5 days ago, a trial is warned but a paid license is not.
        /// </summary>
        private bool CheckExpiring()
            {
            const int trialWarnLimit = 3, retailWarnLimit = 7;
            DateTime lastWarned = Program.MySettings.LicenseLastWarnDate;
            // A last-warn setting at or beyond DateTime.MaxValue.Date suppresses expiry warnings.
            if (lastWarned >= DateTime.MaxValue.Date)
                return true;

            int limit = retailWarnLimit;
            if (regMode == "2")
                {
                limit = trialWarnLimit;
                }

            // Only the date part is compared, so several launches on one day produce at most one
            // warning.
            DateTime now = DateTime.Now.Date;
            if (now >= lastWarned.AddDays(limit))
                {
                string str;
                string title = "TormeRa";
                if (partOfSuite)
                    {
                    str = string.Format("Your GhostSurf license will expire in {0} day{1}.",
                        DaysLeft, DaysLeft == 1 ? "" : "s");
                    str += "  To purchase an extension, open GhostSurf and launch the Privacy Control Center.";
                    title = "GhostSurf Platinum";
                    }
                else if (regMode == "2")
                    {
                    str = string.Format("You have {0} day{1} left in your TormeRa free trial.  ",
                        DaysLeft, DaysLeft == 1 ? "" : "s");
                    str += "After that, you will need to purchase a license to continue using it.  To purchase a license, go to the About page.";
                    }
                else
                    {
                    str = string.Format("Your TormeRa license will expire in {0} day{1}.", 
                        DaysLeft, DaysLeft == 1 ? "" : "s");
                    str += "  To purchase an extension, go to the About page.";
                    }
                MessageBox.Show(str, title);
                // Saving today's date restarts the limit-day wait before the next warning.
                Program.MySettings.LicenseLastWarnDate = now;
                Program.MySettings.Save();
                }
            return true;
            }

        /// <summary>
        /// Writes gmm.lic, replacing any existing file, as two length-prefixed UTF-8 strings. Nulls
        /// become empty strings because BinaryWriter.Write(string) throws on null. Errors are
        /// swallowed, so callers get no sign of failure.
        /// </summary>
        public static void PutRegInfo(string orderNum, string email)
            {
			FileStream fs = null;
			BinaryWriter bw = null;

			try
				{
                string path = Path.Combine(Program.AppDataFolder, "gmm.lic");

				// Opened with full-control rights and the FileSecurity from
				// OSUtils.EveryoneAllowFullControl, a 512-byte buffer, and no sharing while open.
				fs = new FileStream(path, FileMode.Create, System.Security.AccessControl.FileSystemRights.FullControl,
                    FileShare.None, 0x200, FileOptions.None, OSUtils.EveryoneAllowFullControl());
				bw = new BinaryWriter(fs, System.Text.Encoding.UTF8);

                if (orderNum == null)
                    orderNum = "";
				bw.Write(orderNum);
                if (email == null)
                    email = "";
				bw.Write(email);
				}
			catch (Exception)
				{
				}
			finally
				{
				if (bw != null)
					bw.Close();
				else if (fs != null)
					fs.Close();
				}
            return;
            }

        /// <summary>
        /// Packs the three shifted date parts into one integer and writes s[0], the integer, then
        /// s[1]. GetOthInfo reads the first string as mode and the last as key, so callers pass
        /// mode in s[0] and key in s[1], as SaveIt does.
        /// </summary>
        public static void PutOthInfo(string[] s, int[] i)
            {
            // shift >> shift++ reads 1 >> 1 = 0 and leaves shift at 2, so i[2] (day<<2) sits
            // unshifted in the low bits.
            int shift = 1;
            int j = (i[2] << (shift >> shift++));
			FileStream fs = null;
			BinaryWriter bw = null;

			try
				{
                // shift becomes 3 and 1<<3 = 8, so i[0] (year<<1) starts at bit 8.
                j += (i[0] << (1 << (shift = shift+1)));

                string path = Path.Combine(Program.AppDataFolder, "gmm.001");
				fs = new FileStream(path, FileMode.Create, System.Security.AccessControl.FileSystemRights.FullControl,
					FileShare.None, 0x200, FileOptions.None, OSUtils.EveryoneAllowFullControl());

                // 3<<3 = 24, so i[1] (month<<3) starts at bit 24, matching the masks and shifts in
                // GetOthInfo.
                j += (i[1] << (shift << shift));
                bw = new BinaryWriter(fs, System.Text.Encoding.UTF8);

                bw.Write(s[0]);
                j ^= xor;
				bw.Write(j);
				bw.Write(s[1]);
				}
			catch (Exception)
				{
				}
			finally
				{
				if (bw != null)
					bw.Close();
				else if (fs != null)
					fs.Close();
				}
            return;
            }

        /// <summary>
        /// Succeeds if either site can be opened; a failure on the first is followed by a try of
        /// the second.
        /// </summary>
        public static bool CheckConnection()
            {
            if (CheckConnection("http://www.mideto.example"))
                {
                return true;
                }
            if (CheckConnection("http://www.microsoft.com"))
                {
                return true;
                }
            return false;
            }

        /// <summary>
        /// Any exception while opening the URL counts as no connection.
        /// </summary>
        public static bool CheckConnection(string url)
            {
            WebClient wc = null;
            try
                {
                wc = new WebClient();
                wc.OpenRead(url);
                return true;
                }
            catch (System.Net.WebException)
                {
                return false;
                }
            catch (Exception)
                {
                return false;
                }
            }

        /// <summary>
        /// Records the attempt as trial mode "2", which makes LookupLicense use the trial endpoint
        /// and ProcessResponse use ProcTrialResp.
        /// </summary>
        public bool CheckLicenseTrial(string orderNum, string email, string optIn)
            {
            regModeAttempted = "2";
            return CheckLicense(orderNum, email, optIn);
            }

        /// <summary>
        /// Records the attempt as mode "1"; a valid reply is parsed by ProcResp and adopts mode
        /// "1".
        /// </summary>
        public bool CheckExpressLicense(string orderNum, string email, string optIn)
            {
            regModeAttempted = "1";
            return CheckLicense(orderNum, email, optIn);
            }
        /// <summary>
        /// Always saves a valid result to disk.
        /// </summary>
        private bool CheckLicense(string orderNum, string email, string optIn)
            {
            return CheckLicense(orderNum, email, optIn, true);
            }

        /// <summary>
        /// Computes the machine key, queries the server and processes the reply. Any exception,
        /// including the blank or unexpected-reply exceptions thrown by ProcessResponse, is turned
        /// into a message box and a false result. A rejection such as code "1" returns false
        /// without an exception, with its message shown by ProcessResponse.
        /// </summary>
        private bool CheckLicense(string orderNum, string email, string optIn, bool saveIfValid)
            {
            string errMsg = null;
            try
                {
                string hash = GenLocalKey();
                string msg = LookupLicense(orderNum, email, optIn, hash);
                return ProcessResponse(msg, email, saveIfValid);
                }
            catch (WebException ex)
                {
                switch (ex.Status)
                    {
                    // A DNS failure gets the connection advice; every other web status gets the
                    // generic server message.
                    case WebExceptionStatus.NameResolutionFailure:
                        errMsg = "Cannot connect to Mideto's licensing server: " + ex.Message + "  Please make sure your internet connection is working, and try again.";
                        break;
                    default:
                        errMsg = "Problem contacting Mideto's licensing server: " + ex.Message;
                        break;
                    }
                }
            catch (Exception ex)
                {
                errMsg = "Problem attempting to get license information: " + ex.Message;
                }
            MessageBox.Show(errMsg, "TormeRa");
            return false;
            }

        /// <summary>
        /// Whole days from today to regExpDate, less one for suite installs, never below 0.
        /// Example: expiry 10 days ahead gives 10 (9 in a suite); yesterday gives -1, reported as
        /// 0. The setter maps 0 or less to yesterday so the getter reports 0; n above 0 sets today
        /// plus n.
        /// </summary>
        public int DaysLeft
            {
            get 
                {
                TimeSpan ts = regExpDate - DateTime.Today;
                int ret = ts.Days;
                if (partOfSuite)
                    {
                    ret -= 1;
                    }
                if (ret < 0)
                    {
                    return 0;
                    }
                else
                    {
                    return ret;
                    }
                }
            set 
                { 
                if (value <= 0)
                    {
                    regExpDate = DateTime.Today.AddDays(-1);
                    }
                else
                    {
                    regExpDate = DateTime.Today.AddDays(value);
                    }
                }
            }

        public string RegOrderNumber
            {
            get
                {
                return regOrderNumber;
                }
            set
                {
                regOrderNumber = value;
                }
            }

        public string RegEmail
            {
            get { return regEmail; }
            set { regEmail = value; }
            }

        public bool IsNewOrder
            {
            get { return isNewOrder; }
            }

        /// <summary>
        /// Deletes both license files if present; exceptions from File.Delete are not caught here.
        /// </summary>
        public static void removeFiles()
            {
            string othPath = Path.Combine(Program.AppDataFolder, "gmm.001");
            if (File.Exists(othPath))
                {
                File.Delete(othPath);
                }
            string regPath = Path.Combine(Program.AppDataFolder, "gmm.lic");
            if (File.Exists(regPath))
                {
                File.Delete(regPath);
                }
            }

        /// <summary>
        /// Stores the attempted order number and e-mail in the properties before the request, so
        /// they hold these values even when the request fails. Sends product, version, order,
        /// e-mail, optional opt-in and machine key as query parameters and returns the raw reply
        /// text.
        /// </summary>
        private string LookupLicense(string orderNum, string emailAddr, string wantEmail, string hash)
            {
            RegOrderNumber = orderNum;
            RegEmail = emailAddr;

            string msg;

            WebClient wc = new WebClient();
            wc.QueryString.Add("productFamily", "TormeRa");
            wc.QueryString.Add("version", Application.ProductVersion);
            wc.QueryString.Add("orderNumber", orderNum);
            wc.QueryString.Add("email", emailAddr);
            // The optIn parameter is sent only when a value was supplied.
            if (!string.IsNullOrEmpty(wantEmail))
                {
                wc.QueryString.Add("optIn", wantEmail);
                }
            wc.QueryString.Add("hash", hash);

            // Only trial attempts use the trial endpoint; modes "1" and "3" share the other one.
            if (regModeAttempted == "2")
                {
                // trial
                msg = wc.DownloadString("http://data.mideto.example:8080/ldb3/query3trial");
                }
            else
                {
                msg = wc.DownloadString("http://data.mideto.example:8080/ldb3/query3");
                }

            return msg;
            }

		/// <summary>
		/// Persists the current order number, e-mail, mode, expiry and machine key to both files. i
		/// starts at 1: iArr[0] = year&lt;&lt;1 and i becomes 2, then iArr[2] = day&lt;&lt;2, then
		/// iArr[1] = month&lt;&lt;3 once i is 3. This is the same layout GetOthInfo_S produces and
		/// CheckLicensing unshifts. Errors are swallowed.
		/// </summary>
		private void SaveIt()
			{
            try {
                PutRegInfo(RegOrderNumber, RegEmail);
                int[] iArr = new int[3];
                int i = 1;
                iArr[0] = regExpDate.Year << i++;
                iArr[i] = regExpDate.Day << i;
                iArr[2 - 1] = regExpDate.Month << (i = i + 1);
                string[] sa = new string[2];
                // Mode goes first and key second, matching PutOthInfo's write order and
                // GetOthInfo's read order.
                sa[0] = regMode;
                sa[1] = GenLocalKey();
                PutOthInfo(sa, iArr);
                }
            catch (Exception)
                {
                }
			}

		/// <summary>
		/// Derives a per-machine key from the volume serial of the drive holding the app data
		/// folder. The serial is written as "dsn: " plus 8 lowercase hex digits. Each character
		/// becomes one byte, the bytes are hashed with MD5, and the 16-byte hash is returned as 32
		/// lowercase hex characters. Example: serial 0x1A2B becomes "dsn: 00001a2b" before hashing.
		/// </summary>
		public string GenLocalKey()
			{
            string rootPath = Path.GetPathRoot(Program.AppDataFolder);

			// find volume serial number
			uint volSerial = 0, maxCompLen = 0, fsFlags = 0;
			Win32Api.GetVolumeInformation(rootPath, new IntPtr(0), 0, ref volSerial, ref maxCompLen, ref fsFlags, new IntPtr(0), 0);

			string s = String.Format("dsn: {0:x8}", volSerial);
			byte[] key = new byte[s.Length];
			int i = 0;
			foreach (char c in s)
				{
				// Convert.ToByte(char) throws for values above 255; this string holds only ASCII
				// characters, so each maps to one byte.
				key[i++] = Convert.ToByte(c);
				}

			MD5 hasher = new MD5CryptoServiceProvider();

			byte[] result = hasher.ComputeHash(key);

			string str = "";
			foreach (byte b in result)
				{
				string str2 = string.Format("{0:x2}", b);
				str += str2;
				}

            return str;
			}

        /// <summary>
        /// Routes the reply to the trial or non-trial parser and updates regMode. It saves to disk
        /// only when the parser allows saving and saveIfValid is set, then shows any message. A
        /// blank reply throws, and CheckLicense reports it.
        /// </summary>
        private bool ProcessResponse(string resp, string email, bool saveIfValid)
            {
            if (string.IsNullOrEmpty(resp))
                {
                throw new Exception("Blank response received from server.");
                }

            bool valid = true;
            bool save;
            string msg;
            if (regModeAttempted == "2")
                {
                // A valid trial adopts mode "2" even when saveIfValid is false.
                valid = ProcTrialResp(resp, out msg, out save);
                if (valid)                    
                    regMode = "2";
                }
            else
                {
                // A valid non-trial reply adopts the attempted mode only when saving, so a dry run
                // leaves regMode unchanged.
                valid = ProcResp(resp, out msg, out save);
                if (valid)
                    if (saveIfValid)
                        regMode = regModeAttempted;
                }
            if (save)
                {
                if (saveIfValid)
                    SaveIt();
                }

            isNewOrder = true;
            if (!string.IsNullOrEmpty(msg))
                MessageBox.Show(msg, "TormeRa");

            return valid;
            }

        /// <summary>
        /// Parses a non-trial reply: the first comma-separated field is a status code. "0" accepts
        /// and sets regExpDate from items[2] or, failing that, from the day count in items[1].
        /// Codes "1", "2", "3" and "5" reject with DaysLeft 0 and no save. Any other code throws.
        /// </summary>
        private bool ProcResp(string resp, out string msg, out bool save)
            {
            bool valid = true;
            save = true;
            msg = "";

            string[] items = resp.Split(',');

            switch (items[0])
                {
                case "0": // key match
                    try
                        {
                        // FromSqlDate writes regExpDate directly. When it fails, regExpDate is
                        // left at yesterday, and the day count in items[1] then replaces it.
                        if (items.Length >= 3 && FromSqlDate(items[2], out regExpDate))
                            {
                            // done
                            }
                        else
                            {
                            DaysLeft = Int32.Parse(items[1]);
                            }
                        // Jumps to the expired branch, which reports expiry and clears valid and
                        // save.
                        if (DaysLeft <= 0)
                            {
                            goto case "2"; // expired
                            }
                        msg = string.Format("The order number has been verified. Your license is valid for {0} days.", DaysLeft);
                        }
                    catch (Exception)
                        {
                        // If parsing throws, the license is still accepted with at least 367 days.
                        // Example: reply "0,abc" has two items, Int32.Parse throws, and DaysLeft
                        // is raised to 367 if it was lower.
                        if (DaysLeft < 367)
                            {
                            DaysLeft = 367;
                            }
                        msg = string.Format("The order number has been verified. Your license is valid for {0} days.", DaysLeft);
                        }
                    break;
                case "1": // order number not found
                    DaysLeft = 0;
                    msg = string.Format("Invalid order number: \"{0}\" was not found in the database.", RegOrderNumber);
                    valid = false;
                    save = false;
                    break;
                case "2": // expired
                    DaysLeft = 0;
                    msg = string.Format("The license for order number \"{0}\" has expired.", RegOrderNumber);
                    valid = false;
                    save = false;
                    break;
                case "3": // order online surf only
                    DaysLeft = 0;
                    msg = "No more products can be unlocked with this license.";
                    valid = false;
                    save = false;
                    break;
                case "5": // bad code
                    DaysLeft = 0;
                    msg = "Cannot unlock product.  ";
                    if (items.Length > 1)
                        {
                        msg += items[1];
                        }
                    valid = false;
                    save = false;
                    break;
                // The exception carries the message up to CheckLicense, which displays it.
                default: // error - should never get here
                    msg = "Unexpected response received from server: " + items[0];
                    if (items.Length > 1)
                        {
                        msg += ", " + items[1];
                        }
                    throw new Exception(msg);
                }
            return valid;
            }

        /// <summary>
        /// Parses a trial reply. Code "0" accepts unless the resulting day count is 0 or less.
        /// Codes "1" through "4" reject without saving. Unknown codes throw.
        /// </summary>
        private bool ProcTrialResp(string resp, out string msg, out bool save)
            {
            bool valid = true;
            save = true;
            msg = "";
            string[] items = resp.Split(',');

            switch (items[0])
                {
                case "0": // success
                    try
                        {
                        // The date path needs four fields and takes the order number from
                        // items[3], replacing the one entered. Example: reply "0,15" has two
                        // fields, so the trial gets 15 days from items[1].
                        if (items.Length >= 4 && FromSqlDate(items[2], out regExpDate))
                            {
                            // got date
                            regOrderNumber = items[3].Trim();
                            }
                        else
                            {
                            DaysLeft = Int32.Parse(items[1]);
                            }
                        if (DaysLeft <= 0)
                            {
                            valid = false;
                            save = false;
                            msg = "This trial license has expired.";
                            }
                        else
                            {
                            msg = string.Format("TormeRa has been successfully unlocked for a trial period of {0} days.", DaysLeft);
                            }
                        }
                    catch (Exception)
                        {
                        // A bad day count rejects the trial here rather than granting a default.
                        msg = "Error processing response from license server";
                        valid = false;
                        save = false;
                        }
                    break;
                case "1": // trial has been used on this computer
                    DaysLeft = 0;
                    {
                        // The purchase address comes from application settings and falls back to
                        // the vendor site when empty.
                        string purchaseUrl = TormeRa.Properties.Settings.Default.purchaseLicenseUrl;
                        msg = "A trial license has already been used on this machine.  To unlock TormeRa, you must purchase a new license from ";
                        if (string.IsNullOrEmpty(purchaseUrl))
                            {
                            msg += "www.mideto.example.";
                            }
                        else
                            {
                            msg += purchaseUrl;
                            }
                    }
                    valid = false;
                    save = false;
                    break;
                case "2": // email address is blank or bogus
                    DaysLeft = 0;
                    msg = "The e-mail address you entered is not valid.  To enable your trial, you must supply a valid e-mail address when you unlock.";
                    valid = false;
                    save = false;
                    break;
                case "3": // previously generated valid key for exact same product
                    DaysLeft = 0;
                    msg = "Cannot unlock product.  ";
                    if (items.Length > 1)
                        {
                        msg += items[1];
                        }
                    valid = false;
                    save = false;
                    break;
                case "4": // fake code, not valid
                    // Unlike the other rejections, this branch leaves DaysLeft as it was.
                    msg = "The order number you entered is not recognized.  If you have a trial code, please enter it again.  Otherwise, please leave the order number blank.";
                    valid = false;
                    save = false;
                    break;
                default: // error - should never get here
                    msg = "Unexpected response received from server: " + items[0];
                    if (items.Length > 1)
                        {
                        msg += ", " + items[1];
                        }
                    throw new Exception(msg);
                }
            return valid;
            }

        // format at returned date as "yyyy-mm-dd" (e.g. "2007-05-01" as used in mysql). Hmmmmpf. No 
        // XML Date Time support in the .NET XmlConvert for SQL style date strings.
        private bool FromSqlDate(string sqlDate, out DateTime date)
            {
            // Preset to yesterday, so a caller passing regExpDate ends up with an already expired
            // date whenever parsing fails. Input needs exactly three dash-separated integer parts;
            // a non-numeric part or an impossible date such as month 13 throws and is caught,
            // returning false.
            date = DateTime.Today.AddDays(-1);
            if (string.IsNullOrEmpty(sqlDate))
                return false;
            string s = sqlDate.Trim();
            string[] items = s.Split('-');

            if (items.Length != 3)
                return false;
            bool ret;
            try
                {
                int y = Int32.Parse(items[0]);
                int m = Int32.Parse(items[1]);
                int d = Int32.Parse(items[2]);
                date = new DateTime(y, m, d);
                ret = true;
                }
            catch (Exception)
                {
                ret = false;
                }
            return ret;
            }

        public string RegMode
            {
            get
                {
                return regMode;
                }
            }

        public bool IsTrial
            {
            get
                {
                return (regMode == "2");
                }
            }

        /// <summary>
        /// Checks a retail order number using the current e-mail. When the check fails or
        /// saveIfValid is false, the previous order number and DaysLeft are restored, so a dry run
        /// leaves those fields as they were.
        /// </summary>
        public bool CheckLicenseRetail(string orderNum, bool saveIfValid)
            {
            const string optIn = "";
            string prevOrderNum = regOrderNumber;
            int prevDaysLeft = DaysLeft;

            bool ret = CheckLicenseRetail(orderNum, RegEmail, optIn, saveIfValid);
            if (!ret || !saveIfValid)
                {
                regOrderNumber = prevOrderNum;
                DaysLeft = prevDaysLeft;
                }

            return ret;
            }

        public bool CheckLicenseRetail(string orderNum, string email, string optIn, bool saveIfValid)
            {
            regModeAttempted = "3";
            // The optIn argument is not forwarded; the literal empty string makes LookupLicense
            // omit the optIn parameter.
            return CheckLicense(orderNum, email, "", saveIfValid);
            }


        /// <summary>
        /// Forces mode "3" and persists it together with the current order number, e-mail and
        /// expiry.
        /// </summary>
        public void updateLicense()
            {
            regMode = "3";
            this.SaveIt();
            return;
            }
        }
    }

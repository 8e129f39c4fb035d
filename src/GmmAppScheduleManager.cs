/*
 * Polls once a second with a Windows Forms timer and, once the scheduled time has passed,
 * downloads a version string from a configured URL and tells the user by message box if it is
 * newer than the installed version. open() schedules the first check after a configured delay in
 * minutes and enables the timer only if the auto-update setting is on; close() stops it. Each due
 * tick moves the next check one day ahead before checking, so a finished or failed check is not
 * repeated until then. Every outcome, including failure, is written to the event logger.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace TormeRa
{
    class GmmAppScheduleManager
    {
        Timer timer;
        DateTime nextUpgradeCheck;

        public GmmAppScheduleManager(GmmDataManager argDataManager)
        {
            timer = new Timer();
            // With a 1000 ms interval, a due check starts at most about a second after its
            // scheduled time.
            timer.Interval = 1000;
            timer.Tick += new EventHandler(timer_Tick);
        }

        public void open()
        {
            setNextUpgradeCheck(DateTime.Now.AddMinutes(Properties.Settings.Default.upgradeCheckDelayMinutes));
            setNextUpgradeCheckEnabled(Program.MySettings.AutoUpdateApp);
        }

        public void close()
        {
            timer.Stop();
        }

        public void setNextUpgradeCheckEnabled(bool argEnabled)
        {
            timer.Enabled = argEnabled;
        }

        public void setNextUpgradeCheck(DateTime argTime)
        {
            nextUpgradeCheck = argTime;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (DateTime.Now < nextUpgradeCheck)
            {
                return;
            }

            // the next check is set first, so ticks during the message box below do nothing
            setNextUpgradeCheck(DateTime.Now.AddDays(1));
            checkForUpgrade();
        }

        private void checkForUpgrade()
        {
            Version newest, installed = new Version(Application.ProductVersion);
            try
            {
                // The downloaded text is trimmed and parsed as a Version, so a download error and
                // a malformed string both land in the catch, are logged, and end this check.
                newest = new Version(new WebClient().DownloadString(Properties.Settings.Default.upgradeCheckUrl).Trim());
            }
            catch (Exception ex)
            {
                Program.Inst.EventLogger.LogUpgradeCheck("failed: " + ex.Message);
                return;
            }

            if (newest <= installed)
            {
                Program.Inst.EventLogger.LogUpgradeCheck("version " + installed + " is up to date");
                return;
            }

            Program.Inst.EventLogger.LogUpgradeCheck("version " + newest + " is available, installed " + installed);
            MessageBox.Show("A new version of TormeRa (" + newest + ") is available.  You have version " + installed + ".", "TormeRa", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}

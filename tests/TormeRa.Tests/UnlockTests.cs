/*
 * Drives the unlock dialog that CheckLicensing shows when no licence files exist. Each time a form
 * appears, whether the dialog or a message box, the next queued action is posted to the dialog.
 * The test then checks the refusal texts, the cancel result and that no licence file was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace TormeRa.Tests
{
    [Collection("App")]
    public class UnlockTests
    {
        readonly AppFixture app;

        public UnlockTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void LicenceServerRefusesUnlockAndTrialAndCancelEndsTheCheck()
        {
            // Removing the licence files makes CheckLicensing show the unlock dialog.
            GmmLicense.removeFiles();
            List<string> messages = new List<string>();
            UnlockDlg dlg = null;
            // There are four actions for four forms: the dialog, then three message boxes. A form
            // beyond those would find the queue empty.
            Queue<Action> steps = new Queue<Action>(new Action[]
            {
                () => Ui.Click(dlg, "trialButton"),
                () => { Ui.SetText(dlg, "emailField", "Me@Mail.example"); Ui.SetText(dlg, "licenseKeyField", "ABC-123 "); Ui.Click(dlg, "unlockButton"); },
                () => Ui.Click(dlg, "trialButton"),
                () => Ui.Click(dlg, "cancelButton"),
            });
            // unlocked starts true, so the false asserted below must have come from
            // CheckLicensing.
            bool unlocked = true;

            Ui.Run(() => unlocked = app.Program.License.CheckLicensing(), form =>
            {
                if (Ui.IsMessageBox(form))
                    Ui.Answer(form, messages);
                else
                    dlg = Assert.IsType<UnlockDlg>(form);
                dlg.BeginInvoke(steps.Dequeue());
            });

            Assert.False(unlocked);
            Assert.Equal(new[]
            {
                "You must enter an email address.",
                "Invalid order number: \"abc-123\" was not found in the database.",
                "A trial license has already been used on this machine.  To unlock TormeRa, you must purchase a new license from " + Properties.Settings.Default.purchaseLicenseUrl,
            }, messages);
            Assert.Equal(DialogResult.Cancel, dlg.DialogResult);
            // Neither licence file is written after the refusals and the cancel.
            Assert.False(File.Exists(Path.Combine(Program.AppDataFolder, "gmm.lic")));
            Assert.False(File.Exists(Path.Combine(Program.AppDataFolder, "gmm.001")));
        }
    }
}

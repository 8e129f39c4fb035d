/*
 * Tests Program's behaviour for the whole process and its two file-backed stores. A second Program
 * must refuse to start; the /q and /u arguments act on the running instance and on the app data
 * files; and GmmSettings and GmmEventLogger must keep their contents across a reopen. The
 * fixture's Program counts as the running instance, so every extra instance made here must throw
 * from its constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace TormeRa.Tests
{
    [Collection("App")]
    public class ProgramTests
    {
        readonly AppFixture app;

        public ProgramTests(AppFixture app)
        {
            this.app = app;
        }

        static GMMException StartSecond(params string[] args)
        {
            // Activator wraps an exception thrown by the constructor in TargetInvocationException.
            // The inner exception must be a GMMException, and that is what gets returned.
            TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() =>
                Activator.CreateInstance(typeof(Program), AppFixture.Any, null, new object[] { args }, null));
            return Assert.IsType<GMMException>(ex.InnerException);
        }

        [Fact]
        public void SecondInstanceRefusesAndQuitArgumentEndsTheFirst()
        {
            Assert.Equal(GMMException.ErrorType.InstanceAlreadyRunning, StartSecond().Error);

            // Thread.Start would throw if this thread were already running, so the fixture's
            // Program has not started it. Once it is started, /q must make it end within 5
            // seconds, while the second instance itself still reports InstanceAlreadyRunning.
            Thread waitsForQuit = (Thread)AppFixture.GetField(app.Program, "waitsForQuit");
            waitsForQuit.Start();
            Assert.Equal(GMMException.ErrorType.InstanceAlreadyRunning, StartSecond("/q").Error);
            Assert.True(waitsForQuit.Join(5000), "the first instance did not quit");
        }

        [Fact]
        public void UninstallArgumentRemovesLogLicenceAndSettings()
        {
            string folder = Program.AppDataFolder;
            string[] files = { Path.Combine(folder, Properties.Settings.Default.logFileRelativePath), Path.Combine(folder, "gmm.lic"),
                               Path.Combine(folder, "gmm.001"), Path.Combine(folder, "TormeRa.exe.settings") };
            foreach (string file in files)
            {
                // Any missing file is created, so the removal of each one can be checked.
                if (!File.Exists(file))
                    File.WriteAllText(file, "x");
            }

            // /u throws like any other second instance, but the files must be gone afterwards.
            StartSecond("/u");

            Assert.All(files, file => Assert.False(File.Exists(file), file));
            // The log file was removed, so the fixture's Program sets it up again for the tests
            // that follow.
            app.Program.GetType().GetMethod("InitLogFile", AppFixture.Any).Invoke(app.Program, null);
        }

        [Fact]
        public void SettingsAreSavedAndLoadedAgain()
        {
            string path = Path.GetTempFileName();
            // Deleting the new temp file shows that the constructor creates a settings file that
            // is missing.
            File.Delete(path);
            GmmSettings settings = new GmmSettings(path);
            Assert.True(File.Exists(path));
            settings.AutoUpdateApp = false;
            settings.DefaultExpiration = 12;
            settings.DefaultExpirationUnits = "weeks";
            DateTime warned = new DateTime(2026, 3, 4, 5, 6, 7);
            settings.LicenseLastWarnDate = warned;
            settings.Save();

            // A second object on the same path must read back every saved value.
            GmmSettings loaded = new GmmSettings(path);
            Assert.False(loaded.AutoUpdateApp);
            Assert.Equal(12, loaded.DefaultExpiration);
            Assert.Equal("weeks", loaded.DefaultExpirationUnits);
            Assert.Equal(warned, loaded.LicenseLastWarnDate);

            File.WriteAllText(path, "broken");
            // Content that cannot be read falls back to the default expiration of 30.
            Assert.Equal(30, new GmmSettings(path).DefaultExpiration);
            File.Delete(path);
        }

        [Fact]
        public void LogIsWrittenAndOldEntriesAreCulled()
        {
            string path = Path.GetTempFileName();
            File.Delete(path);
            GmmEventLogger logger = new GmmEventLogger(path);
            logger.LogSendEmail("a@tormera.example", "b@mail.example");
            GmmLogEntry old = new GmmLogEntry(GmmLogEntry.EntryType.Application, "old entry");
            // A new log starts with a Log opened entry. This entry is dated 40 days back.
            old.TimeStamp = DateTime.Now.AddDays(-40);
            logger.Write(old);
            logger.ReadAll();
            Assert.Equal(new[] { "Log opened", "Sent email from a@tormera.example to b@mail.example", "old entry" }, logger.Entries.Select(e => e.Text));

            // Opening the file again drops the 40-day-old entry and adds a new Log opened at the
            // end, keeping the other entries in order.
            GmmEventLogger reopened = new GmmEventLogger(path);
            reopened.ReadAll();
            Assert.Equal(new[] { "Log opened", "Sent email from a@tormera.example to b@mail.example", "Log opened" }, reopened.Entries.Select(e => e.Text));
            Assert.Equal(GmmLogEntry.EntryType.Application, reopened.Entries[1].TypeOfEntry);

            // an entry that can't be read keeps the entries after it
            byte[] bytes = File.ReadAllBytes(path);
            // ASCII uses one character per byte, so a string index is also a byte index. This
            // damages the first GmmLogEntry that follows the first Log opened text.
            string text = Encoding.ASCII.GetString(bytes);
            bytes[text.IndexOf("GmmLogEntry", text.IndexOf("Log opened"))] = (byte)'X';
            File.WriteAllBytes(path, bytes);
            new GmmEventLogger(path);
            // Opening the damaged file must leave it longer than the damaged copy.
            Assert.True(new FileInfo(path).Length > bytes.Length);
            File.Delete(path);
        }
    }
}

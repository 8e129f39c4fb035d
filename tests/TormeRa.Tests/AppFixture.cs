using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TormeRa.Tests
{
    /// <summary>
    /// Binds the name App to AppFixture. Every class tagged [Collection("App")] gets the same
    /// instance, which is made before the first of them runs and disposed after the last.
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// Starts stubs/server.py, points serverUrl, the proxy and the browser at the stand-ins, and
    /// makes the one Program object of this process as Main does, behind the licence check.
    /// </summary>
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// These flags are used for every reflective lookup here, so private, protected and static
        /// members are all found.
        /// </summary>
        public const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        public static readonly string Top = FindTop();
        /// <summary>
        /// Both files exist from the start, so OutboxLines and BrowserUrls can read them before
        /// anything has been written.
        /// </summary>
        public readonly string Outbox = Path.GetTempFileName();
        public readonly string BrowserLog = Path.GetTempFileName();
        internal readonly Program Program;
        readonly Process server;
        static int userCount;

        public AppFixture()
        {
            // With --port 0 the stub picks a free port and reports it on the first line of its
            // standard output.
            server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Top, "stubs", "server.py") + "\" --port 0 --outbox \"" + Outbox + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string address = server.StandardOutput.ReadLine().Replace("listening on ", "").Trim();
            Properties.Settings.Default["serverUrl"] = "http://" + address + "/tormera/";
            // Every WebRequest without a proxy of its own now goes to the stub, so requests to
            // hosts other than serverUrl reach it too; the true argument lets local addresses
            // bypass it.
            WebRequest.DefaultWebProxy = new WebProxy("http://" + address + "/", true);
            Environment.SetEnvironmentVariable("BROWSER", Path.Combine(Top, "stubs", "browser"));
            Environment.SetEnvironmentVariable("BROWSER_LOG", BrowserLog);
            Directory.CreateDirectory(Program.AppDataFolder);

            // The constructor is not public, so it is reached through Activator with an empty
            // argument array.
            Program = (Program)Activator.CreateInstance(typeof(Program), Any, null, new object[] { new string[0] }, null);
            SetField(typeof(Program), null, "inst", Program);
            typeof(Program).GetMethod("InitLogFile", Any).Invoke(Program, null);
            SetField(typeof(Program), Program, "gmmLicense", new GmmLicense());
        }

        public void Dispose()
        {
            // Kill on a process that has already exited would throw, hence the check.
            if (!server.HasExited)
                server.Kill();
        }

        static string FindTop()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until it finds a folder holding
            // stubs/server.py. TrimEnd stops a trailing slash from counting as a level.
            while (!File.Exists(Path.Combine(dir, "stubs", "server.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public static object GetField(object target, string name)
        {
            // The field is looked up on the runtime type of target. An unknown name gives a null
            // FieldInfo, and so a NullReferenceException.
            return target.GetType().GetField(name, Any).GetValue(target);
        }

        public static void SetField(Type type, object target, string name, object value)
        {
            // The type is passed in explicitly so that static fields such as inst and dataManager
            // can be set with a null target.
            type.GetField(name, Any).SetValue(target, value);
        }

        /// <summary>A new user on the server, signed in as Program does after a log in.</summary>
        public GmmDataManager NewUser(string password = "secret")
        {
            // A counter plus the tick count modulo 100000. For example, the third call at tick
            // count 123456789 gives "user3x56789".
            string name = "user" + (++userCount) + "x" + Environment.TickCount % 100000;
            GmmDataManager.addUser(name, password, "ORDER-" + name, name + "@mail.example");
            GmmDataManager dataManager = new GmmDataManager(new GmmUser { username = name, password = password });
            // Replaces Program's static dataManager, so each test works as its own new user.
            SetField(typeof(Program), null, "dataManager", dataManager);
            return dataManager;
        }

        public string[] OutboxLines()
        {
            return File.ReadAllLines(Outbox);
        }

        public string[] BrowserUrls()
        {
            return File.ReadAllLines(BrowserLog);
        }

        /// <summary>Waits for the browser stand-in, started by another process, to log the URLs.</summary>
        public void AssertBrowserOpens(params string[] urls)
        {
            // Polls every 100 ms for up to 10 seconds. Except works on sets, so order, extra
            // logged URLs and repeats in urls do not matter.
            for (DateTime end = DateTime.Now.AddSeconds(10); urls.Except(BrowserUrls()).Any() && DateTime.Now < end; )
                System.Threading.Thread.Sleep(100);
            Assert.Empty(urls.Except(BrowserUrls()));
        }

        internal List<GmmLogEntry> LogEntries()
        {
            GmmLogger reader = (GmmLogger)GetField(Program, "eventLogger");
            // ReadAll reloads the log, so Entries includes the lines written since the last read.
            reader.ReadAll();
            return reader.Entries;
        }
    }

    /// <summary>
    /// Drives forms as a user does: a WinForms timer hands every newly opened form (dialogs and
    /// message boxes) to a handler while the code under test blocks in ShowDialog or MessageBox.
    /// </summary>
    public static class Ui
    {
        public static void Run(Action action, Action<Form> onForm, int timeoutMs = 30000)
        {
            // A form is passed to onForm only once: the first time it is seen visible.
            HashSet<Form> seen = new HashSet<Form>();
            DateTime deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            bool timedOut = false;
            // A WinForms timer ticks on this thread only while messages are pumped, as ShowDialog,
            // MessageBox and DoEvents do. If the action never pumps messages, its forms are never
            // handled.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // OpenForms is copied to an array because onForm may close forms while the list is
                // walked. Forms already open before Run, such as a shown main window, are passed
                // over too.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form.Visible && seen.Add(form))
                        onForm(form);
                }
                // Past the deadline, every open form is closed so that a blocked ShowDialog
                // returns and the action can finish. The failure is reported only after the timer
                // has stopped.
                if (DateTime.Now > deadline)
                {
                    timedOut = true;
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                        form.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // The timer is stopped in finally so that an action that throws does not leave it
                // firing into later tests.
                timer.Stop();
                timer.Dispose();
            }
            Assert.False(timedOut, "a form was left open");
        }

        public static bool IsMessageBox(Form form)
        {
            return form.GetType().Name == "MessageBoxForm";
        }

        /// <summary>The text of a message box: Mono's MessageBoxForm keeps it in msgbox_text.</summary>
        public static string MessageText(Form form)
        {
            return (string)form.GetType().GetField("msgbox_text", AppFixture.Any).GetValue(form);
        }

        /// <summary>Records a message box's text and closes it.</summary>
        public static void Answer(Form form, List<string> messages)
        {
            // The text is recorded first. Closing the box then lets the blocked MessageBox call
            // return to the code under test.
            messages.Add(MessageText(form));
            form.Close();
        }

        public static T Control<T>(object owner, string name) where T : Control
        {
            return (T)AppFixture.GetField(owner, name);
        }

        public static void SetText(object owner, string name, string text)
        {
            Control<Control>(owner, name).Text = text;
        }

        /// <summary>Clicks a control as a user does, shown or not.</summary>
        public static void Click(object owner, string name)
        {
            // Calling the protected OnClick raises Click without needing a visible window or real
            // mouse input.
            Control<Control>(owner, name).GetType().GetMethod("OnClick", AppFixture.Any).Invoke(Control<Control>(owner, name), new object[] { EventArgs.Empty });
        }
    }
}

/*
 * Test base. Every test instance gets its own temporary folder and writes a window script there.
 * It then points USER32_WINDOWS at the script and USER32_LOG at a log, finds the application
 * window and calls Init. A test runs one worker step and then checks the logged messages or the
 * ZeusEvent texts. Host must come before any step, and changes to options must come before Host.
 * TestowyPracownik only re-exposes protected members so each step can be called alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;
using Zeus.Logic.Example;
using Zeus.Logic.Items;

namespace Zeus.Logic.Tests
{
    /// <summary>
    /// The example worker with the protected steps that the tests start.
    /// </summary>
    public class TestowyPracownik : Pracownik
    {
        /// <summary>
        /// Write-only; sets the date that PobierzDaneZus types. Left unset, it stays null.
        /// </summary>
        public DateTime? Data { set => dataPowstaniaObow = value; }
        /// <summary>
        /// Becomes true once a background check has recorded an error, which is why tests poll it
        /// with Czekaj before calling Validate.
        /// </summary>
        public bool BladZapisany => errorItem.IsError;
        /// <summary>
        /// These members use new, so they are reached only through a TestowyPracownik reference; a
        /// Pracownik reference still binds to the base member.
        /// </summary>
        public new void PobierzDaneZus() => base.PobierzDaneZus();
        public new void PodpiszDodForm(bool throwExt) => base.PodpiszDodForm(throwExt);
        public new void RunCheckFunctions() => base.RunCheckFunctions();
        public new void StartyCheckPlatnikErrorTask() => base.StartyCheckPlatnikErrorTask();
        public new void Validate() => base.Validate();
        public new void CheckDialogWindow() => base.CheckDialogWindow();
        public new void CheckBlokada(string skr) => base.CheckBlokada(skr);
        public new List<IntPtr> GetOwnerWindows(bool mainWindows) => base.GetOwnerWindows(mainWindows);
        public new IntPtr GetTextEdit(string caption, IntPtr w) => base.GetTextEdit(caption, w);
        public new IntPtr GetChildsByClassAndTitle(IntPtr m, string _class, string title) => base.GetChildsByClassAndTitle(m, _class, title);
        public void FindButtonAndClick(IntPtr w, string name, int count) => base.FindButtonAndClick(w, name, count);
    }

    /// <summary>
    /// Each test's own host for the user32 stand-in: the application window (1), its main form (2)
    /// and the windows that the test adds. The worker is attached to it and its threads ended after.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// A fresh GUID folder for each instance. xUnit creates an instance per test, so scripts
        /// and logs never mix.
        /// </summary>
        private readonly string katalog = Path.Combine(Path.GetTempPath(), "zeus-" + Guid.NewGuid().ToString("N"));
        private string log => Path.Combine(katalog, "user32.log");
        /// <summary>
        /// User ID 7 is what GetUzytkownik returns, so it ends every lock string, as in "1;ŁÓDŹ
        /// BUD;7".
        /// </summary>
        protected readonly PlatnicyZPliku platnicy = new PlatnicyZPliku(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "payers.txt"), 7);
        protected readonly TestowyPracownik pracownik = new TestowyPracownik();
        protected readonly List<string> zdarzenia = new List<string>();
        protected readonly PlatnikOptions options;

        protected HostTest()
        {
            Directory.CreateDirectory(katalog);
            options = new PlatnikOptions { Platnik = platnicy, Login = "jan", MainFirma = platnicy.Biuro, Pin = "1234" };
            pracownik.ZeusEvent += (s, e) => zdarzenia.Add(e.Msg);
        }

        protected void Host(string okna)
        {
            var plik = Path.Combine(katalog, "host.windows");
            // Script lines hold the handle, parent, owner, class and title, with an optional
            // closed or disabled state. Lines starting with "on" react to a message number and
            // wParam, where * means any. Windows 1 and 2 are always written, and the test's lines
            // follow them.
            File.WriteAllText(plik, "1 0 0 \"TApplication\" \"Płatnik\"\n2 0 1 \"TfMain\" \"Płatnik\"\n" + okna);
            // Both variables are set before FindWindow, so the handle lookup already sees this
            // script.
            Environment.SetEnvironmentVariable("USER32_LOG", log);
            Environment.SetEnvironmentVariable("USER32_WINDOWS", plik);
            options.MainWindowHandle = User32Ext.FindWindow("TApplication", "Płatnik");
            pracownik.Init(options);
        }

        /// <summary>
        /// When no message was logged the file does not exist, and an empty array keeps
        /// Assert.Empty(Log) valid.
        /// </summary>
        protected string[] Log => File.Exists(log) ? File.ReadAllLines(log) : new string[0];

        protected void Wyslano(params string[] linie)
        {
            // The expected lines go first as the subset. The check passes when every given line is
            // in the log; order, repeats and other lines are ignored.
            Assert.Superset(new HashSet<string>(linie), new HashSet<string>(Log));
        }

        protected static void Czekaj(Func<bool> warunek)
        {
            // Waits at most 100 times 100 ms, about 10 s. A timeout does not fail here; the
            // asserts that follow report it.
            for (int i = 0; i < 100 && !warunek(); i++)
            {
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // The worker's threads end before the folder is deleted, so nothing writes to the log
            // while it is being removed.
            pracownik.Zakoncz();
            Directory.Delete(katalog, true);
        }
    }
}

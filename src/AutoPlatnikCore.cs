/*
 * Drives another desktop application from outside through Win32 calls in User32Ext. It finds
 * windows by class, caption, owner or position, reads their text, and posts or sends clicks,
 * keystrokes and text to them, polling in one-second steps with bounded retries. Init must run
 * first, because the other methods read the options, user, office identity, application handle and
 * caption dictionaries it loads. ZalogujDoFirmy goes through OtworzListePlatnikow and
 * WybierzPlatnika to pick a record by p.Nip, while PobierzDaneZus fills, signs and sends a form.
 * Watcher methods run on their own threads and write to the shared errorItem, which Validate later
 * turns into an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Zeus.Logic.Events;
using Zeus.Logic.Interfaces;
using Zeus.Logic.Items;

namespace Zeus.Logic
{
    public class AutoPlatnikCore
    {
        public AutoPlatnikCore()
        {
        }

        /// <summary>
        /// Stays null until GetPlatnikMainWindowsHandle finds a matching owned window;
        /// GetOwnerWindows(true) throws while it is null.
        /// </summary>
        protected IntPtr? mainWindowHandle = null;
        /// <summary>
        /// Set by Init from a TApplication-class window search of up to 30 one-second tries; it is
        /// IntPtr.Zero if none appeared, and CloseAllChildAppWindows enumerates its children.
        /// </summary>
        protected IntPtr platnikAppHandle;
        protected PlatnikOptions platnikOptions;
        protected IPlatnIdent biuroPlatnik;
        protected IUzytkownik uzytkownik;
        /// <summary>
        /// Loop flag for CheckPlatnikError: that watcher keeps polling until this becomes true or
        /// it reports an error.
        /// </summary>
        protected bool endProcess = false;
        /// <summary>
        /// Filled once by LoadLangs; a second fill would throw on the duplicate key, so Init must
        /// run only once per instance.
        /// </summary>
        protected Dictionary<string, string> langWords = new Dictionary<string, string>();
        protected string bladMsg = String.Empty;
        public string Error { get; protected set; } = String.Empty;
        public Exception Exception { get; protected set; }
        public bool FatalError { get; protected set; } = false;
        /// <summary>
        /// Shared between the watcher threads (NieprawidlowaWartoscUwierzytelniajaca,
        /// AplikacjaNiedospetnaCheck, CheckCertyfikatAlert), PobierzDaneZus and Validate; Init
        /// replaces it, so errors recorded before Init are lost.
        /// </summary>
        protected AutoWorkerError errorItem = null;

        /// <summary>
        /// When set, SetDataPowstaniaObowOplacaniaSkl types it into the date field; when null that
        /// step reports failure.
        /// </summary>
        protected DateTime? dataPowstaniaObow;
        /// <summary>
        /// Caption lookup keyed by short names such as "Okno8"; PodpiszDodForm and PodpiszCenCert
        /// read the wizard caption from it.
        /// </summary>
        protected readonly Dictionary<string, string> captions = new Dictionary<string, string>();
        /// <summary>
        /// Holds the watcher threads created by RunCheckFunctions; every call starts each thread in
        /// the list.
        /// </summary>
        protected readonly List<Thread> threads = new List<Thread>();
        protected string platnikSkr = String.Empty;

        /// <summary>
        /// Raised with progress text through AddZeusEvent.
        /// </summary>
        public event ZeusEventHandler ZeusEvent;

        /// <summary>
        /// Raised by CheckPlatnikError with restart set to true when a known error text appears in
        /// the application's dialog.
        /// </summary>
        public event ZeusErrorEventHandler ZeusErrorEvent;

        /// <summary>
        /// Order matters: the office identity, user and application handle must exist before any
        /// window work, and the dictionaries are filled last because both Add keys that may not
        /// repeat.
        /// </summary>
        public void Init(PlatnikOptions platnikOptions)
        {
            errorItem = new AutoWorkerError();
            this.platnikOptions = platnikOptions;
            uzytkownik = platnikOptions.Platnik.GetUzytkownik(platnikOptions.Login);
            biuroPlatnik = platnikOptions.Platnik.GetPlatnikIdenBySkr(platnikOptions.MainFirma);
            // Blocks for up to 30 seconds when the application window is not yet present.
            GetPlatnikAppHandle();
            LoadLangs();
            LoadCaptionsDics();
        }

        private void GetPlatnikAppHandle()
        {
            platnikAppHandle = SearchWindows("Płatnik", "TApplication", 30);
        }

        /// <summary>
        /// Virtual so subclasses can add captions; an override that calls this base and then adds
        /// "AktCRL" or "Okno8" again gets an ArgumentException from Dictionary.Add.
        /// </summary>
        protected virtual void LoadCaptionsDics()
        {
            captions.Add("AktCRL", "Aktualizacja list TSL i CRL");
            captions.Add("Okno8", "Kreator wysyłki");
        }

        protected void OnZeusEvent(ZeusEvent e)
        {
            // The null-conditional call makes raising the event a no-op when nobody subscribed.
            ZeusEvent?.Invoke(this, e);
        }

        protected void AddZeusEvent(string msg)
        {
            OnZeusEvent(new ZeusEvent(msg));
        }

        protected void AddErrorEvent(bool restart)
        {
            ZeusErrorEvent?.Invoke(this, new ZeusErrorEvent(restart));
        }

        /// <summary>
        /// Only the exact culture name "en-GB" gets the English caption; every other UI culture,
        /// including other English ones, gets the value with the '&amp;' accelerator marker that
        /// Win32 captions use.
        /// </summary>
        private void LoadLangs()
        {
            if (CultureInfo.CurrentUICulture.Name == "en-GB")
            {
                langWords.Add("otworz", "Open");
                return;
            }

            langWords.Add("otworz", "Otwór&z");
        }

        /// <summary>
        /// Returns all top-level windows followed by all their descendants, so the list can be
        /// large and holds each child once per enumeration pass.
        /// </summary>
        public ArrayList GetWindows()
        {

            ArrayList windowHandles = new ArrayList();

            User32Ext.EnumedWindow callBackPtr = GetWindowHandle;

            // The same ArrayList is passed as the callback argument, so GetWindowHandle appends
            // each top-level handle to it.
            User32Ext.EnumWindows(callBackPtr, windowHandles);

            // ToArray takes a snapshot of the top-level handles because EnumChildWindows keeps
            // adding to windowHandles, and adding to an ArrayList while a foreach runs over it
            // would throw.
            foreach (IntPtr windowHandle in windowHandles.ToArray())
            {
                User32Ext.EnumChildWindows(windowHandle, callBackPtr, windowHandles);
            }
            return windowHandles;
        }

        private static bool GetWindowHandle(IntPtr windowHandle, ArrayList windowHandles)
        {
            // Returning true tells the enumeration to continue, so no window is ever skipped.
            windowHandles.Add(windowHandle);
            return true;
        }

        protected string GetTextBoxText(IntPtr hTextBox)
        {
            // GetWindowTextLength counts characters without the terminating null, so one is added
            // to give the buffer room for it.
            StringBuilder text = new StringBuilder(User32Ext.GetWindowTextLength(hTextBox) + 1);
            User32Ext.GetWindowText(hTextBox, text, text.Capacity);
            return text.ToString();
        }

        /// <summary>
        /// Sends WM_GETTEXT directly to the window so its own handler supplies the text; in Win32,
        /// GetWindowText cannot read the text of a control that belongs to another process, so the
        /// search helpers use this method for control text.
        /// </summary>
        protected static string GetWindowTextRaw(IntPtr hwnd)
        {
            //Get the size of the string required to hold the window title (including trailing null.) 
            var titleSize = (Int32)User32Ext.SendMessage(hwnd, User32Ext.WM_GETTEXTLENGTH, IntPtr.Zero, IntPtr.Zero);
            //Allocate the required number of characters. Note that the character count 
            //must be incremented by one to account for a trailing null character. 
            var title = new StringBuilder(titleSize + 1);
            //Send a WM_GETTEXT message to the window, requesting the title. When the message
            //is processed, the title is copied to the StringBuilder object (title) referenced 
            //at the end of the SendMessage() method. 
            User32Ext.SendMessage(hwnd, User32Ext.WM_GETTEXT, (IntPtr)title.Capacity, title);
            //Return the title as a string. 
            return title.ToString();
        }

        /// <summary>
        /// With mainWindows true, the owner is the handle found by GetPlatnikMainWindowsHandle;
        /// otherwise it is the handle passed in through platnikOptions.
        /// </summary>
        protected List<IntPtr> GetOwnerWindows(bool mainWindows = false)
        {
            if (mainWindows && mainWindowHandle == null)
            {
                throw new Exception("Brak uchwytu do głównego onka programu");
            }

            IntPtr handle = mainWindows ? mainWindowHandle.Value : platnikOptions.MainWindowHandle;
            return GetOwnerWindows(handle);
        }

        /// <summary>
        /// Enumerates every window and keeps those whose GW_OWNER is exactly main, so windows owned
        /// by one of main's owned windows are not included.
        /// </summary>
        private List<IntPtr> GetOwnerWindows(IntPtr main)
        {
            List<IntPtr> ownedWindows = new List<IntPtr>();
            foreach (IntPtr w in GetWindows())
            {
                IntPtr owner = User32Ext.GetWindow(w, User32Ext.GW_OWNER);
                if (main == owner)
                {
                    ownedWindows.Add(w);
                }
            }

            return ownedWindows;
        }

        /// <summary>
        /// Opens the selection list only when no owned window already carries the logged-in caption
        /// for this NAZWASKR, so a repeated call for the same record does nothing.
        /// </summary>
        public void ZalogujDoFirmy(int platnikId)
        {
            var platnikIdent = platnikOptions.Platnik.GetPlatnikIden(platnikId);

            if (!IsLoggin(platnikIdent.Platnik.NAZWASKR))
                OtworzListePlatnikow(platnikIdent);
        }

        /// <summary>
        /// timeout is a count of one-second passes. The window list is gathered once before the
        /// loop, so later passes only reread captions and do not pick up windows opened after that.
        /// Example: timeout 5 checks up to five times over about five seconds.
        /// </summary>
        private bool IsLoggin(string platnikName, int timeout = 1)
        {
            var wins = GetOwnerWindows();
            for (int i = 0; i < timeout; i++)
            {
                foreach (IntPtr w in wins)
                {
                    // The match is exact: a caption of "Płatnik - " followed by the name, with no
                    // trimming or case folding.
                    if (GetTextBoxText(w) == "Płatnik - " + platnikName)
                    {
                        return true;
                    }
                }
                Wait1Sec();
            }

            return false;
        }

        /// <summary>
        /// Tries five times, enumerating again each time, and takes the first owned window whose
        /// caption starts with that prefix; if none matches, mainWindowHandle is left unchanged.
        /// </summary>
        protected void GetPlatnikMainWindowsHandle()
        {
            for (int i = 0; i < 5; i++)
            {
                foreach (IntPtr w in GetOwnerWindows())
                {
                    if (GetTextBoxText(w).StartsWith("Płatnik"))
                    {
                        mainWindowHandle = w;
                        return;
                    }
                }
                Wait1Sec();
            }
        }

        /// <summary>
        /// Returns the first descendant of w whose text equals name exactly, or null when none
        /// does.
        /// </summary>
        private IntPtr? FindButton(IntPtr w, string name)
        {
            foreach (IntPtr item in GetChildWindows2(w))
            {
                if (GetTextBoxText(item) == name)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// PostMessage queues the click and returns at once; SendMessage waits until the target
        /// processes it, which can block the caller while a modal dialog opened by the click is
        /// showing.
        /// </summary>
        private void ClickButton(IntPtr c, bool post = true)
        {
            if (post)
            {
                User32Ext.PostMessage(c, User32Ext.BM_CLICK, IntPtr.Zero, IntPtr.Zero);
            }
            else
            {
                User32Ext.SendMessage(c, User32Ext.BM_CLICK, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Finds the label whose text equals caption and returns the next window in Z order after
        /// it, so the edit control must directly follow its label; returns IntPtr.Zero if no label
        /// matches.
        /// </summary>
        protected IntPtr GetTextEdit(string caption, IntPtr w)
        {
            foreach (IntPtr item in GetChildWindows2(w))
            {
                if (GetTextBoxText(item) == caption)
                {
                    return User32Ext.GetWindow(item, User32Ext.GW_HWNDNEXT);
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Runs count passes of about one second each and clicks on every pass where the button is
        /// found, so count 3 can click up to three times.
        /// </summary>
        protected void FindButtonAndClick(IntPtr w, string name, int count, bool post = true)
        {
            for (int i = 0; i < count; i++)
            {
                IntPtr? c = FindButton(w, name);
                if (c != null)
                {
                    ClickButton((IntPtr)c, post);
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// The managed list cannot travel through the native lParam directly, so a GCHandle pins a
        /// reference to it and its IntPtr form is passed instead; the finally block frees the
        /// handle even if the enumeration throws.
        /// </summary>
        public static List<IntPtr> GetChildWindows2(IntPtr parent)
        {
            List<IntPtr> result = new List<IntPtr>();
            GCHandle listHandle = GCHandle.Alloc(result);
            try
            {
                // The delegate lives in a local that stays in scope until EnumChildWindows
                // returns, which keeps it alive while native code calls it back.
                User32Ext.EnumWindowProc childProc = new User32Ext.EnumWindowProc(EnumWindow);
                // EnumChildWindows visits all descendants of parent, not just its direct children.
                User32Ext.EnumChildWindows(parent, childProc, GCHandle.ToIntPtr(listHandle));
            }
            finally
            {
                if (listHandle.IsAllocated)
                    listHandle.Free();
            }
            return result;
        }

        private static bool EnumWindow(IntPtr handle, IntPtr pointer)
        {
            GCHandle gch = GCHandle.FromIntPtr(pointer);
            // Recovers the list from the handle passed through lParam; a target of any other type
            // throws instead of adding.
            if (!(gch.Target is List<IntPtr> list))
            {
                throw new InvalidCastException("GCHandle Target could not be cast as List<IntPtr>");
            }

            list.Add(handle);
            return true;
        }

        protected string ClassName(IntPtr hWnd)
        {
            // Buffer of 256 characters; longer class names are truncated, and an empty string is
            // returned when GetClassName returns 0 on failure.
            StringBuilder className = new StringBuilder(256);
            if (User32Ext.GetClassName(hWnd, className, className.Capacity) != 0)
            {
                return className.ToString();
            }
            return String.Empty;
        }

        public void OtworzListePlatnikow(IPlatnIdent p)
        {
            // Owned windows are gathered before the application's child windows are closed, so the
            // list can include handles that CloseAllChildAppWindows is about to close.
            List<IntPtr> list = GetOwnerWindows();
            CloseAllChildAppWindows();

            foreach (IntPtr w in list)
            {
                if (GetTextBoxText(w).StartsWith("Płatnik"))
                {
                    // Passes "OK" to User32Ext.DialogWindow before the F8 attempts begin.
                    User32Ext.DialogWindow("OK");
                    // Up to 20 attempts. Each check waits up to three seconds for the register
                    // window, and F8 is posted again only when it has not appeared, so this can
                    // take about a minute in total.
                    for (int i = 0; i < 20; i++)
                    {
                        if (CheckIsWybierzPlatnikaOpen())
                        {
                            break;
                        }

                        User32Ext.PostMessage(w, User32Ext.WM_KEYDOWN, (IntPtr)(int)User32Ext.VirtKeys.VK_F8, IntPtr.Zero);
                    }

                    Thread.Sleep(1000);
                    WybierzPlatnika(p);
                    // Stops after the first window whose caption has the prefix. If no owned
                    // window matches, the method returns without selecting anything.
                    return;
                }
            }
        }

        private void CloseAllChildAppWindows()
        {
            // Posts WM_CLOSE to every descendant of the application window without waiting, so
            // windows can still be closing when the next step runs.
            foreach (IntPtr item in GetChildWindows2(platnikAppHandle))
            {
                CloseWindow(item);
            }
        }

        private bool CheckIsWybierzPlatnikaOpen()
        {
            return SearchWindows("Rejestr płatników", "TfWybierzPlatnika", 3) != IntPtr.Zero;
        }

        /// <summary>
        /// Types up to three characters to reach the record, then looks for a visible child whose
        /// text equals p.Nip, moves down the grid if needed, and confirms two prompts. It throws
        /// when the record, the confirmation dialog or the final logged-in caption is not found.
        /// </summary>
        private void WybierzPlatnika(IPlatnIdent p)
        {
            // Waits up to 30 seconds for the register window; later steps use w without checking
            // it for IntPtr.Zero.
            IntPtr w = SearchWindows("Rejestr płatników", "TfWybierzPlatnika");
            var plskr = p.Platnik.NAZWASKR.Replace(" ", "");
            AddZeusEvent("Szukam firmy " + plskr);
            // Example: a NAZWASKR of "AB CDE" becomes "ABCDE" after removing spaces, so "ABC" is
            // typed; a name shorter than three characters is typed in full.
            var firstLetters = plskr.Length >= 3 ? plskr.Substring(0, 3) : plskr;

            for (int i = 0; i < firstLetters.Length; i++)
            {
                // Sends each character as one Windows-1250 byte with WM_CHAR.
                var chEncode = EncodeToWin1250(firstLetters[i]);
                User32Ext.SendMessage(w, User32Ext.WM_CHAR, (IntPtr)chEncode, IntPtr.Zero);
            }

            var c = SearchWindowsEx(w, "", "TPanel");
            // Two passes of about one second each, comparing trimmed control text with the trimmed
            // p.Nip.
            var hWndChild = SearchChildWindow(c, p.Nip, 2);

            if (hWndChild == IntPtr.Zero)
            {
                var grid = SearchWindowsEx(w, "", "TdxDBGrid");
                // Presses Down up to 30 times, checking after each press for up to two seconds, so
                // this search can last about a minute.
                for (int i = 0; i < 30; i++)
                {
                    User32Ext.SendMessage(grid, User32Ext.WM_KEYDOWN, (IntPtr)(int)User32Ext.VirtKeys.VK_DOWN, IntPtr.Zero);
                    hWndChild = SearchChildWindow(c, p.Nip, 2);
                    if (hWndChild != IntPtr.Zero)
                    {
                        break;
                    }
                }
            }

            if (hWndChild == IntPtr.Zero)
            {
                throw new Exception("Brak płatnika");
            }

            Thread.Sleep(1000);
            // Posts a space character to the register window to select the highlighted row, which
            // should bring up the confirmation dialog awaited next.
            User32Ext.PostMessage(w, User32Ext.WM_CHAR, (IntPtr)(int)User32Ext.VirtKeys.VK_SPACE, IntPtr.Zero);

            if (!WaitForDialog(10))
            {
                throw new Exception("Brak okna dialogowego potwierdzającego logowanie płatnika");
            }

            // The two prompts are answered in order with one second between them; the button
            // captions are passed to User32Ext.DialogWindow.
            User32Ext.DialogWindow("&Tak");
            Thread.Sleep(1000);
            User32Ext.DialogWindow("OK");
            Thread.Sleep(500);
            // Allows five one-second checks of the owned windows for the caption that shows the
            // login worked.
            if (!IsLoggin(p.Platnik.NAZWASKR, 5))
            {
                throw new Exception("Błąd logowania do płatnika " + p.Platnik.NAZWASKR);
            }
        }

        /// <summary>
        /// Filters all descendants of m by exact class name; order follows the enumeration.
        /// </summary>
        protected List<IntPtr> GetChildsByClass(IntPtr m, string _class)
        {
            List<IntPtr> allChilds = GetChildWindows2(m);
            var childs = new List<IntPtr>();
            foreach (var item in allChilds)
            {
                if (ClassName(item) == _class)
                {
                    childs.Add(item);
                }
            }

            return childs;
        }

        /// <summary>
        /// Reads at most 255 characters with GetWindowText, so longer captions are truncated.
        /// </summary>
        private string GetWindowCaption(IntPtr hwnd)
        {
            StringBuilder title = new StringBuilder(256);

            User32Ext.GetWindowText(hwnd, title, title.Capacity);
            return title.ToString();
        }

        /// <summary>
        /// Returns the first descendant whose class and caption both match exactly, or IntPtr.Zero.
        /// </summary>
        protected IntPtr GetChildsByClassAndTitle(IntPtr m, string _class, string title)
        {
            List<IntPtr> allChilds = GetChildWindows2(m);
            foreach (var item in allChilds)
            {
                string c = ClassName(item);
                string t = GetWindowCaption(item);
                if (c == _class && t == title)
                {
                    return item;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// count is the number of FindWindow tries with one second between them, so the default
        /// waits up to 30 seconds, and count 0 returns IntPtr.Zero at once. Class and caption must
        /// both match.
        /// </summary>
        protected IntPtr SearchWindows(string txt, string _class, int count = 30)
        {
            for (int i = 0; i < count; i++)
            {
                IntPtr w = User32Ext.FindWindow(_class, txt);
                if (w != IntPtr.Zero)
                {
                    return w;
                }
                Thread.Sleep(1000);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Searches only the direct children of ptrWindow and retries like SearchWindows.
        /// </summary>
        protected IntPtr SearchWindowsEx(IntPtr ptrWindow, string txt, string _class, int count = 30)
        {
            for (int i = 0; i < count; i++)
            {
                IntPtr w = User32Ext.FindWindowEx(ptrWindow, IntPtr.Zero, _class, txt);
                if (w != IntPtr.Zero)
                {
                    return w;
                }
                Thread.Sleep(1000);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Compares trimmed text on both sides, so "  123 " matches "123"; each failed pass over
        /// the descendants costs one second.
        /// </summary>
        protected IntPtr SearchChildWindow(IntPtr main, string m, int count = 5)
        {
            for (int i = 0; i < count; i++)
            {
                foreach (IntPtr item in GetChildWindows2(main))
                {
                    if (GetWindowTextRaw(item).Trim() == m.Trim())
                    {
                        return item;
                    }
                }
                Thread.Sleep(1000);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Posts WM_CLOSE and returns without waiting, so the window may still exist when the next
        /// call runs.
        /// </summary>
        protected void CloseWindow(IntPtr hWnd)
        {
            User32Ext.PostMessage(hWnd, User32Ext.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Returns the index-th direct child of the given class, counting from 1; index 0 returns
        /// the parent itself. Example: index 2 finds the first match (ct 1), then searches on after
        /// it for the second (ct 2) and returns that. With only one match, the second search
        /// returns IntPtr.Zero and so does the method.
        /// </summary>
        protected IntPtr FindWindowByIndex(IntPtr hWndParent, string _class, int index)
        {
            if (index == 0) return hWndParent;

            int ct = 0;
            IntPtr result = IntPtr.Zero;

            do
            {
                result = User32Ext.FindWindowEx(hWndParent, result, _class, null);
                if (result != IntPtr.Zero) ct++;

            }
            while (ct < index && result != IntPtr.Zero);

            return result;
        }

        /// <summary>
        /// Despite the name, it searches the windows owned by m rather than its children, comparing
        /// captions after removing spaces and lowercasing both, so "A b" matches "ab".
        /// </summary>
        public IntPtr FindChildWindowByTitle(IntPtr m, string txt, int count = 10)
        {
            txt = txt.Replace(" ", "").ToLower();
            for (int i = 0; i < count; i++)
            {
                foreach (IntPtr item in GetOwnerWindows(m))
                {
                    if (GetTextBoxText(item).Replace(" ", "").ToLower() == txt)
                    {
                        return item;
                    }
                }
                Thread.Sleep(1000);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// "#32770" is the Win32 class of standard dialog boxes; the caption must match exactly.
        /// </summary>
        protected bool IsDialogExist()
        {
            return User32Ext.FindWindow("#32770", "Płatnik") != IntPtr.Zero;
        }

        protected IntPtr GetDialog()
        {
            return User32Ext.FindWindow("#32770", "Płatnik");
        }

        protected bool WindowsExist(string text, string _class)
        {
            return SearchWindows(text, _class, 1) != IntPtr.Zero;
        }

        /// <summary>
        /// Covers top-level windows and all their descendants, since it uses GetWindows.
        /// </summary>
        protected List<IntPtr> GetWindowsByClass(string _class)
        {
            var wins = GetWindows();
            var list = new List<IntPtr>();

            foreach (IntPtr w in wins)
            {
                if (ClassName(w) == _class)
                {
                    list.Add(w);
                }
            }

            return list;
        }

        /// <summary>
        /// Compares each dialog's caption with txt after removing spaces and lowercasing both, and
        /// returns the first match.
        /// </summary>
        protected IntPtr SearchCertDialog(string txt)
        {
            var dialogs = GetWindowsByClass("#32770");

            if (dialogs.Count == 0)
            {
                return IntPtr.Zero;
            }

            txt = txt.Replace(" ", "").ToLower();

            foreach (var dialog in dialogs)
            {
                if (GetTextBoxText(dialog).Replace(" ", "").ToLower() == txt)
                {
                    return dialog;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Starts CheckPlatnikError on a new foreground thread; because Thread defaults to
        /// IsBackground false, it keeps the process alive until endProcess is set or an error is
        /// reported.
        /// </summary>
        protected void StartyCheckPlatnikErrorTask()
        {
            var th = new Thread(() => { CheckPlatnikError(); });
            th.Start();
        }

        protected void CheckPlatnikError()
        {
            List<string> errList = new List<string>
            {
                "Błąd sprawdzania/tworzenia skrótu wstępnego"
            };

            // Polls once a second. On the first child whose text contains a listed error, compared
            // without regard to case, it raises the restart event and the thread ends.
            while (!endProcess)
            {
                Wait1Sec();
                IntPtr wind = GetDialog();
                if (wind == IntPtr.Zero)
                {
                    continue;
                }

                foreach (IntPtr item in GetChildWindows2(wind))
                {
                    var txt = GetTextBoxText(item);
                    foreach (var err in errList)
                    {
                        if (txt.IndexOf(err, StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            AddErrorEvent(true);
                            return;
                        }
                    }
                }
            }
        }

        protected void CheckBlokada(string platnikSkr)
        {
            // Passes the office record ID, the given short name and the user ID from Init to the
            // Platnik service.
            platnikOptions.Platnik.CheckBlokada(biuroPlatnik.Platnik.ID, platnikSkr, uzytkownik.ID);
        }

        /// <summary>
        /// Up to 1000 passes. If no dialog with that caption appears within five seconds, the
        /// watcher ends. Otherwise it looks for the missing-certificate label for up to five
        /// seconds and records a fatal error, which makes Validate set FatalError.
        /// </summary>
        protected void CheckCertyfikatAlert()
        {
            for (int i = 0; i < 1000; i++)
            {
                IntPtr w = SearchWindows("Płatnik", "#32770", 5);
                if (w == IntPtr.Zero)
                {
                    return;
                }

                var c = SearchWindowsEx(w, "Błąd: Nie znaleziono certyfikatu użytkownika.", "Static", 5);
                if (c != IntPtr.Zero)
                {
                    errorItem.FatalError = true;
                    errorItem.ErrorMsg = "Brak certyfikatu";
                    errorItem.IsError = true;
                    return;
                }
                Wait1Sec();
            }
        }

        protected IntPtr GetPobieranieDanychZZusWindow(int count = 12)
        {
            return SearchWindows("Pobieranie danych z ZUS", "TFrmPobieranieDanychZUS", count);
        }

        /// <summary>
        /// Needs the download window within 12 seconds, otherwise it returns. It checks or fills
        /// the form, ticks the checkbox, signs with the PIN, signs again if configured, and sends.
        /// Some failures throw at once, while a disabled sign button only records an error in
        /// errorItem for Validate.
        /// </summary>
        protected void PobierzDaneZus()
        {
            IntPtr w = GetPobieranieDanychZZusWindow();
            if (w == IntPtr.Zero)
            {
                return;
            }


            IntPtr main = User32Ext.FindWindowEx(w, IntPtr.Zero, "TPanel", "");
            // The date is typed only when the masked field is empty, because || stops after the
            // first true check; the window is closed before the throw.
            if (!(CheckPobieranieDanychzZusHasValue(w) || SetDataPowstaniaObowOplacaniaSkl(w)))
            {
                CloseWindow(w);
                throw new Exception("Brak danych w oknie Pobierania danych z ZUS");
            }

            IntPtr rodoCheckbox = User32Ext.FindWindowEx(main, IntPtr.Zero, "TdxCheckEdit", "Oświadczam, że zapoznałem się z");
            // Packs x in the low word and y in the high word as mouse messages expect: 5 | (5 <<
            // 16) = 0x00050005, a point five pixels into the checkbox's client area.
            var lParam = (5 & 0xffff) | ((5 & 0xffff) << 16);

            // wParam 1 marks the left button as held during the press, and the release follows so
            // the control sees a complete click.
            User32Ext.SendMessage(rodoCheckbox, (int)User32Ext.Msgs.WM_LBUTTONDOWN, (IntPtr)1, (IntPtr)lParam);
            User32Ext.SendMessage(rodoCheckbox, (int)User32Ext.Msgs.WM_LBUTTONUP, IntPtr.Zero, (IntPtr)lParam);
            Wait1Sec();

            IntPtr btnDef = User32Ext.FindWindowEx(w, IntPtr.Zero, "TCorelButton", "&Podpisz");

            if (btnDef == IntPtr.Zero)
            {
                return;
            }

            // Gives the sign button up to ten seconds to become enabled after the mouse click.
            bool btnDefEnbl = IsControlEnable(btnDef, 10);

            if (!btnDefEnbl)
            {
                // Fallback: toggles the checkbox with a space key press and waits up to five
                // seconds more.
                User32Ext.PostMessage(rodoCheckbox, User32Ext.WM_KEYDOWN, (IntPtr)(int)User32Ext.VirtKeys.VK_SPACE, IntPtr.Zero);
                User32Ext.PostMessage(rodoCheckbox, User32Ext.WM_KEYUP, (IntPtr)(int)User32Ext.VirtKeys.VK_SPACE, IntPtr.Zero);

                btnDefEnbl = IsControlEnable(btnDef, 5);
            }

            if (!btnDefEnbl)
            {
                errorItem.IsError = true;
                errorItem.ErrorMsg = "Przycisk podpisu jest nieaktywny.";
                CloseWindow(w);
                return;
            }

            User32Ext.PostMessage(btnDef, User32Ext.BM_CLICK, IntPtr.Zero, IntPtr.Zero);
            Wait(2);

            // Looked up once two seconds after the click, with no retry.
            var wp = User32Ext.FindWindow("TFrmDlgNPin", "Pobranie danych z ZUS");

            var tedt = User32Ext.FindWindowEx(User32Ext.FindWindowEx(wp, IntPtr.Zero, "TPanel", ""), IntPtr.Zero, "TMaskEdit", "");
            // Puts the configured PIN straight into the masked edit with WM_SETTEXT rather than
            // typing it.
            User32Ext.SendMessage(tedt, User32Ext.WM_SETTEXT, 0, platnikOptions.Pin);

            Wait1Sec();
            var btnOk = User32Ext.FindWindowEx(wp, IntPtr.Zero, "TCorelButton", "&Ok");

            if (btnOk == IntPtr.Zero)
            {
                return;
            }

            User32Ext.PostMessage(btnOk, User32Ext.BM_CLICK, IntPtr.Zero, IntPtr.Zero);
            Wait(5);

            // CertDodForm takes precedence over CenCertNowy; the extra signature runs only when
            // the send button does not show up within 30 seconds.
            if (platnikOptions.CertDodForm)
            {
                var wSubmit = SearchWindowsEx(w, "&Wyślij", "TCorelButton", 30);
                if (wSubmit == IntPtr.Zero)
                {
                    if (platnikOptions.CertDodForm)
                    {
                        PodpiszDodForm(false);
                    }
                    Wait(2);
                }
            }
            else if (platnikOptions.CenCertNowy)
            {
                PodpiszCenCert();
                Wait(2);
            }

            // The window is found again before looking for the send button, which then gets up to
            // 50 seconds to appear.
            w = SearchWindows("Pobieranie danych z ZUS", "TFrmPobieranieDanychZUS", 12);
            IntPtr btnWyslij = SearchWindowsEx(w, "&Wyślij", "TCorelButton", 50);

            if (btnWyslij == IntPtr.Zero)
            {
                return;
            }

            User32Ext.PostMessage(btnWyslij, User32Ext.BM_CLICK, IntPtr.Zero, IntPtr.Zero);
            Wait(3);
        }

        /// <summary>
        /// Returns false when no date is set or the date field cannot be found, and true after
        /// typing. Example: any date gives eight characters, two for the day, two for the month and
        /// four for the year, sent as separate WM_CHAR messages.
        /// </summary>
        private bool SetDataPowstaniaObowOplacaniaSkl(IntPtr ptrWindow)
        {
            if (dataPowstaniaObow == null)
            {
                return false;
            }

            var tabSheet = User32Ext.FindWindowEx(User32Ext.FindWindowEx(ptrWindow, IntPtr.Zero, "TdxPageControl", ""), IntPtr.Zero, "TdxTabSheet", "Podpis oświadczenia");
            // The field sits in the second TPanel under the tab sheet.
            var tedtWindow = FindWindowByIndex(tabSheet, "TPanel", 2);
            IntPtr edt = User32Ext.FindWindowEx(tedtWindow, IntPtr.Zero, "TdxDateEdit", "");
            if (edt == IntPtr.Zero)
            {
                return false;
            }

            DateTime date = (DateTime)dataPowstaniaObow;
            var txt = date.ToString("ddMMyyyy");

            for (int i = 0; i < txt.Length; i++)
            {
                var chEncode = EncodeToWin1250(txt[i]);
                User32Ext.SendMessage(edt, User32Ext.WM_CHAR, (IntPtr)chEncode, IntPtr.Zero);
            }

            return true;
        }

        protected void RunCheckFunctions()
        {
            // Each action becomes a thread that polls the application's dialogs and writes any
            // failure into errorItem.
            List<Action> list = new List<Action> { NieprawidlowaWartoscUwierzytelniajaca, AplikacjaNiedospetnaCheck, CheckCertyfikatAlert };

            foreach (Action item in list)
            {
                // A foreach variable is fresh on each iteration, so each lambda invokes its own
                // action.
                threads.Add(new Thread(() => { item.Invoke(); }));
            }

            threads.ForEach(x => x.Start());
        }

        /// <summary>
        /// Follows the same path as SetDataPowstaniaObowOplacaniaSkl but reads a TdxMaskEdit, and
        /// treats empty text as no value.
        /// </summary>
        private bool CheckPobieranieDanychzZusHasValue(IntPtr ptrWindow)
        {
            var tabSheet = User32Ext.FindWindowEx(User32Ext.FindWindowEx(ptrWindow, IntPtr.Zero, "TdxPageControl", ""), IntPtr.Zero, "TdxTabSheet", "Podpis oświadczenia");
            var tedtWindow = FindWindowByIndex(tabSheet, "TPanel", 2);
            IntPtr tdt = User32Ext.FindWindowEx(tedtWindow, IntPtr.Zero, "TdxMaskEdit", "");
            return !string.IsNullOrEmpty(GetWindowTextRaw(tdt));
        }

        /// <summary>
        /// With throwExt true, the first missed search throws at once. With false, it searches up
        /// to 50 times and returns quietly if the send wizard window appears first, then enters the
        /// PIN and clicks OK.
        /// </summary>
        protected void PodpiszDodForm(bool throwExt = true)
        {
            IntPtr w = IntPtr.Zero;

            for (int i = 0; i < 50; i++)
            {
                w = SearchCertDialog(this.platnikOptions.CertDodFormTxt);
                if (w != IntPtr.Zero)
                {
                    break;
                }

                if (throwExt)
                {
                    throw new Exception("Brak dodatkowego okna podpisu");
                }

                // WindowsExist tries once and waits one second when nothing is found, which spaces
                // out the search attempts.
                if (WindowsExist(captions.GetCaptionValue("Okno8"), "TfKreatorWysylki"))
                {
                    return;
                }
            }

            if (w == IntPtr.Zero)
            {
                throw new Exception("Brak dodatkowego okna podpisu");
            }

            // The PIN goes into the first child of class "Edit".
            User32Ext.SendMessage(User32Ext.FindWindowEx(w, IntPtr.Zero, "Edit", ""), User32Ext.WM_SETTEXT, 0, this.platnikOptions.Pin);
            Wait1Sec();

            var btnOk = User32Ext.FindWindowEx(w, IntPtr.Zero, "Button", "OK");
            if (btnOk == IntPtr.Zero)
            {
                return;
            }

            User32Ext.PostMessage(btnOk, User32Ext.BM_CLICK, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Up to 50 tries of about two seconds each to find the PIN dialog; ends without error if
        /// the send wizard appears first, and throws if neither shows. The PIN goes into the second
        /// "Edit" child.
        /// </summary>
        public void PodpiszCenCert()
        {
            var w = IntPtr.Zero;
            for (int i = 0; i < 50; i++)
            {
                w = SearchWindows("Digital Signature PIN Logon", "#32770", 1);
                if (w != IntPtr.Zero)
                {
                    break;
                }

                // Reads the caption with the dictionary indexer, which throws if "Okno8" was never
                // added.
                if (WindowsExist(captions["Okno8"], "TfKreatorWysylki"))
                {
                    return;
                }
            }

            if (w == IntPtr.Zero)
            {
                throw new Exception("Brak dodatkowego okna podpisu");
            }

            User32Ext.SendMessage(FindWindowByIndex(w, "Edit", 2), User32Ext.WM_SETTEXT, 0, platnikOptions.Pin);
            Wait1Sec();

            User32Ext.PostMessage(User32Ext.FindWindowEx(w, IntPtr.Zero, "Button", "OK"), User32Ext.BM_CLICK, IntPtr.Zero, IntPtr.Zero);
        }
        /// <summary>
        /// Polls once a second for up to 2000 passes. When the invalid-credential message appears,
        /// it dismisses the dialog and records a non-fatal error.
        /// </summary>
        private void NieprawidlowaWartoscUwierzytelniajaca()
        {
            for (int i = 0; i < 2000; i++)
            {
                Wait1Sec();
                if (!IsDialogExist())
                {
                    continue;
                }
                if (GetDialogByStaticText("Podano niepoprawną wartość uwierzytelniającą. Wprowadź ją ponownie.") != IntPtr.Zero)
                {
                    User32Ext.DialogWindow("OK");
                    errorItem.ErrorMsg = "Podano niepoprawną wartość uwierzytelniającą.";
                    errorItem.IsError = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Same polling pattern as NieprawidlowaWartoscUwierzytelniajaca, matching the
        /// server-unavailable message instead.
        /// </summary>
        private void AplikacjaNiedospetnaCheck()
        {
            for (int i = 0; i < 2000; i++)
            {
                Wait1Sec();
                if (!IsDialogExist())
                {
                    continue;
                }
                if (GetDialogByStaticText("Błąd: Aplikacja serwera jest chwilowo niedostępna. Proszę ponowić żądanie za kilka minut.") != IntPtr.Zero)
                {
                    User32Ext.DialogWindow("OK");
                    errorItem.ErrorMsg = "Aplikacja serwera jest chwilowo niedostępna.";
                    errorItem.IsError = true;
                    return;
                }
            }
        }

        protected void Wait1Sec()
        {
            Wait(1);
        }

        protected void Wait(int sec)
        {
            // Blocks the calling thread; sec is in seconds.
            Thread.Sleep(sec * 1000);
        }

        /// <summary>
        /// sec is the number of one-second checks; 0 returns false without checking.
        /// </summary>
        protected bool IsControlEnable(IntPtr ptr, int sec = 1)
        {
            for (int i = 0; i < sec; i++)
            {
                if (User32Ext.IsWindowEnabled(ptr))
                {
                    return true;
                }

                Wait1Sec();
            }

            return false;
        }

        /// <summary>
        /// Does nothing unless a watcher or PobierzDaneZus recorded an error. FatalError is set
        /// before throwing so a caller that catches can still tell fatal from retryable.
        /// </summary>
        protected void Validate()
        {
            if (!errorItem.IsError)
            {
                return;
            }

            if (errorItem.FatalError)
            {
                FatalError = true;
            }

            throw new Exception(errorItem.ErrorMsg);
        }

        /// <summary>
        /// Checks for the standard dialog up to sec times, one second apart.
        /// </summary>
        public bool WaitForDialog(int sec)
        {
            for (int i = 0; i < sec; i++)
            {
                if (IsDialogExist())
                {
                    return true;
                }
                Wait1Sec();
            }

            return false;
        }

        public void Test()
        {

        }

        /// <summary>
        /// Converts one character to its single Windows-1250 byte, e.g. 'A' gives 0x41; a character
        /// the code page cannot map becomes '?' under the default replacement fallback.
        /// </summary>
        protected static byte EncodeToWin1250(char c)
        {
            Encoding unicodeEncoding = Encoding.Unicode;
            Encoding polandEncoding = Encoding.GetEncoding(1250);

            byte[] unicodeByteArray = unicodeEncoding.GetBytes(c.ToString());
            byte[] polandByteArray = Encoding.Convert(unicodeEncoding, polandEncoding, unicodeByteArray);

            return polandByteArray[0];
        }

        /// <summary>
        /// Returns the first Static child of the dialog whose text equals t exactly, with ordinal,
        /// case-sensitive comparison and no trimming.
        /// </summary>
        protected IntPtr GetDialogByStaticText(string t)
        {
            IntPtr w = GetDialog();
            if (w == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            List<IntPtr> ptrs = GetChildsByClass(w, "Static");

            foreach (IntPtr item in ptrs)
            {
                if (GetWindowTextRaw(item).Equals(t))
                {
                    return item;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// A space press toggles the checkbox, so one that is already checked becomes unchecked; a
        /// missing checkbox gives IntPtr.Zero as the target.
        /// </summary>
        protected void FindCheckBoxAndCheck(IntPtr parent, string caption)
        {
            IntPtr b = User32Ext.FindWindowEx(parent, IntPtr.Zero, "TdxCheckEdit", caption);

            User32Ext.PostMessage(b, User32Ext.WM_KEYDOWN, (IntPtr)(int)User32Ext.VirtKeys.VK_SPACE, IntPtr.Zero);
            User32Ext.PostMessage(b, User32Ext.WM_KEYUP, (IntPtr)(int)User32Ext.VirtKeys.VK_SPACE, IntPtr.Zero);
        }

        /// <summary>
        /// Dismisses the dialog once for each non-blank Static label and reports its text as a
        /// progress event; the labels are collected before the first dismissal.
        /// </summary>
        protected void CheckDialogWindow()
        {
            if (!IsDialogExist())
            {
                return;
            }

            IntPtr w = GetDialog();

            List<IntPtr> ptrs = GetChildsByClass(w, "Static");
            foreach (IntPtr item in ptrs)
            {
                var txt = GetWindowTextRaw(item);
                if (!string.IsNullOrEmpty(txt.Trim()))
                {
                    User32Ext.DialogWindow("OK");
                    Wait1Sec();
                    AddZeusEvent("Błąd: okno dialogowe z komunikatem: " + txt);
                }
            }
        }
    }
}

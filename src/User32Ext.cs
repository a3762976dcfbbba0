/*
 * Declares the user32 window functions and message constants used to drive Płatnik's windows from
 * outside. They find windows by class and title, walk child and owner windows, read and set text,
 * and send or post clicks and keystrokes. DialogWindow chains FindWindow, FindWindowEx and
 * PostMessage to press one button in a message dialog.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace Zeus.Logic
{
    public static class User32Ext
    {
        /// <summary>
        /// In the test logs these messages appear in decimal: WM_SETTEXT 12, WM_CLOSE 16,
        /// WM_KEYDOWN 256, WM_CHAR 258, BM_CLICK 245 and WM_LBUTTONUP 514.
        /// </summary>
        public const int WM_SETTEXT = 0x000C;
        public const int WM_GETTEXT = 0x000D;
        public const int WM_GETTEXTLENGTH = 0x000E;
        public const int WM_CLOSE = 0x0010;
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;
        public const int WM_CHAR = 0x0102;
        public const int BM_CLICK = 0x00F5;
        /// <summary>
        /// uCmd values for GetWindow: GW_HWNDNEXT steps to the next window in Z order, and GW_OWNER
        /// returns the owner window.
        /// </summary>
        public const int GW_HWNDNEXT = 2;
        public const int GW_OWNER = 4;

        public enum Msgs
        {
            WM_LBUTTONDOWN = 0x0201,
            WM_LBUTTONUP = 0x0202
        }

        public enum VirtKeys
        {
            VK_SPACE = 0x20,
            VK_DOWN = 0x28,
            VK_F8 = 0x77
        }

        /// <summary>
        /// The ArrayList travels through lParam marshaled as IUnknown, so the callback can append
        /// the handles it is given. The list must stay referenced for the whole enumeration.
        /// </summary>
        public delegate bool EnumedWindow(IntPtr handleWindow, [MarshalAs(UnmanagedType.IUnknown)] ArrayList handles);

        public delegate bool EnumWindowProc(IntPtr hWnd, IntPtr parameter);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumedWindow lpEnumFunc, [MarshalAs(UnmanagedType.IUnknown)] ArrayList lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumedWindow lpEnumFunc, [MarshalAs(UnmanagedType.IUnknown)] ArrayList lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowProc lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// nMaxCount includes the terminating null, so the buffer needs GetWindowTextLength plus
        /// one character or the text is cut.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// SendMessage waits until the target window has handled the message, while PostMessage
        /// only queues it and returns. The StringBuilder overload suits WM_GETTEXT and the string
        /// overload suits WM_SETTEXT.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, StringBuilder lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, string lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

        /// <summary>
        /// A null class or title matches any window; the result is IntPtr.Zero when nothing
        /// matches.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// FindWindowEx searches only the direct children of hwndParent, starting after
        /// hwndChildAfter; IntPtr.Zero starts at the first child.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowEnabled(IntPtr hWnd);

        /// <summary>
        /// Clicks the button with the given caption in the host's message dialog ("Płatnik").
        /// Nothing is done when the dialog or the button is missing.
        /// </summary>
        public static void DialogWindow(string caption)
        {
            // "#32770" is the standard dialog class, and the title must be exactly "Płatnik". The
            // first matching dialog is used.
            IntPtr w = FindWindow("#32770", "Płatnik");
            if (w == IntPtr.Zero)
            {
                return;
            }

            // The caption must equal the button text exactly, including any '&' mnemonic such as
            // "&Tak".
            IntPtr btn = FindWindowEx(w, IntPtr.Zero, "Button", caption);
            if (btn != IntPtr.Zero)
            {
                // Posted rather than sent, so a handler that closes the dialog does not block this
                // thread. The result is not checked.
                PostMessage(btn, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}

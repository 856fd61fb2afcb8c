using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using MPI;

namespace CALDAZA
{
    internal static class ClassMessageBox
    {
        /// <summary>
        /// CBT hook type and the code for window activation, used to catch the message box just
        /// before it appears.
        /// </summary>
        private const long WH_CBT = 5;
        private const long HCBT_ACTIVATE = 5;

        /// <summary>
        /// Win32 dialog control IDs of the standard message box buttons, which SetDlgItemText uses
        /// to address each button.
        /// </summary>
        private const int ID_BUT_OK = 1;
        private const int ID_BUT_CANCEL = 2;
        private const int ID_BUT_ABORT = 3;
        private const int ID_BUT_RETRY = 4;
        private const int ID_BUT_IGNORE = 5;
        private const int ID_BUT_YES = 6;
        private const int ID_BUT_NO = 7;

        /// <summary>
        /// Kept in a static field so the delegate stays reachable while the native hook holds a
        /// pointer to it. A local could be collected before MessageBox.Show returns.
        /// </summary>
        private static HookProc dlgHookProc;

        private delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto,
              CallingConvention = CallingConvention.StdCall)]
        private static extern uint GetCurrentThreadId();
        [DllImport("user32.dll", CharSet = CharSet.Auto,
              CallingConvention = CallingConvention.StdCall)]
        private static extern int CallNextHookEx(int idHook, int nCode,
              IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Auto,
              CallingConvention = CallingConvention.StdCall)]
        private static extern bool UnhookWindowsHookEx(int idHook);
        [DllImport("user32.dll", CharSet = CharSet.Auto,
              CallingConvention = CallingConvention.StdCall)]
        private static extern int SetWindowsHookEx(int idHook,
              HookProc lpfn, IntPtr hInstance, int threadId);
        [DllImport("user32.dll")]
        private static extern bool SetDlgItemText(IntPtr hWnd, int
              nIDDlgItem, string lpString);

        /// <summary>
        /// Each array holds one entry per language in the order English, German, Spanish. The hook
        /// indexes them 0 to 2, so a new language must be added at the same position in all seven.
        /// </summary>
        private static readonly string[] BUT_OK =
            new string[] { "OK", "OK", "OK" };
        private static readonly string[] BUT_CANCEL =
            new string[] { "Cancel", "Abbrechen", "Cancelar" };
        private static readonly string[] BUT_ABORT =
            new string[] { "Abort", "Abbrechen", "Abortar" };
        private static readonly string[] BUT_RETRY =
            new string[] { "Retry", "Wiederholen", "Repetir" };
        private static readonly string[] BUT_IGNORE =
            new string[] { "Ignore", "Ignorieren", "Ignorar" };
        private static readonly string[] BUT_YES =
            new string[] { "Yes", "Ja", "Si" };
        private static readonly string[] BUT_NO =
            new string[] { "No", "Nein", "No" };

        private static int _hook = 0;

        /// <summary>
        /// Runs on this thread for each CBT event while the hook from Show3 is installed. On
        /// activation, wParam is the handle of the window being activated, which is the message
        /// box.
        /// </summary>
        private static int DialogHookProc(int nCode, IntPtr wParam,
              IntPtr lParam)
        {
            // Negative codes must be passed on untouched, as the hook contract requires.
            if (nCode < 0)
            {
                return CallNextHookEx(_hook, nCode, wParam, lParam);
            }

            if (nCode == HCBT_ACTIVATE)
            {
                int index = 0;
                // The culture name is cut to its language part, e.g. "de-AT" becomes "de". A name
                // of two letters or fewer, including the empty invariant name, stays unchanged,
                // and an unmatched name uses English.
                string language =
                    System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                if (language.Length > 2)
                    language = language.Substring(0, 2);

                switch (language)
                {
                    case "en":
                        index = 0;
                        break;
                    case "de":
                        index = 1;
                        break;
                    case "es":
                        index = 2;
                        break;
                    default:
                        index = 0;
                        break;
                }

                // All seven IDs are set whatever buttons were asked for. For an ID absent from the
                // dialog the call fails with no effect, since the result is not checked.
                SetDlgItemText(wParam, ID_BUT_OK, BUT_OK[index]);
                SetDlgItemText(wParam, ID_BUT_CANCEL, BUT_CANCEL[index]);
                SetDlgItemText(wParam, ID_BUT_ABORT, BUT_ABORT[index]);
                SetDlgItemText(wParam, ID_BUT_RETRY, BUT_RETRY[index]);
                SetDlgItemText(wParam, ID_BUT_IGNORE, BUT_IGNORE[index]);
                SetDlgItemText(wParam, ID_BUT_YES, BUT_YES[index]);
                SetDlgItemText(wParam, ID_BUT_NO, BUT_NO[index]);
            }

            // Passing the event on keeps other hooks on this thread working.
            return CallNextHookEx(_hook, nCode, wParam, lParam);
        }

        /// <summary>
        /// Show a message box
        /// </summary>
        /// <param name="text">Text to show</param>
        /// <param name="caption">Caption of the message box</param>
        public static DialogResult Show4(String text, String caption)
        {
            // This path shows its own form and takes the language from mdiMPI.M_enLanguage, not
            // from the thread culture the hook uses.
            using (FormMessageBox wDialog = new FormMessageBox(mdiMPI.M_enLanguage, text, caption, MessageBoxButtons.OK))
                return wDialog.ShowDialog();
        }
        
        /// <summary>
        /// Show a message box
        /// </summary>
        /// <param name="text">Text to show</param>
        /// <param name="caption">Caption of the message box</param>
        public static DialogResult Show4(IWin32Window owner, String text, String caption)
        {
            return Show4(text, caption);
        }

        /// <summary>
        /// Show a message box
        /// </summary>
        /// <param name="text">Text to show</param>
        /// <param name="caption">Caption of the message box</param>
        /// <param name="BackTextColor">Color of the background of the text label in the message box</param>
        public static DialogResult Show4(String text, String caption, Color BackTextColor)
        {
            using (FormMessageBox wDialog = new FormMessageBox(mdiMPI.M_enLanguage, text, caption,BackTextColor, MessageBoxButtons.OK))
                return wDialog.ShowDialog();
        }

        /// <summary>
        /// Show a message box
        /// </summary>
        /// <param name="text">Text to show</param>
        /// <param name="caption">Caption of the message box</param>
        /// <param name="BackTextColor">Color of the background of the text label in the message box</param>
        public static DialogResult Show4(IWin32Window owner, String text, String caption, Color BackTextColor)
        {
            return Show4(text, caption, BackTextColor);
        }

        /// <summary>
        /// Show a message box
        /// </summary>
        /// <param name="text">Text to show</param>
        /// <param name="caption">Caption of the message box</param>
        public static DialogResult Show3(IWin32Window owner, String text, String caption)
        {
            using (FormMessageBox wDialog = new FormMessageBox(mdiMPI.M_enLanguage, text, caption, MessageBoxButtons.OK))
                return wDialog.ShowDialog();
        }

        /// <summary>
        /// Show a message box
        /// </summary>
        /// <param name="text">Text to show</param>
        /// <param name="caption">Caption of the message box</param>
        public static DialogResult Show3(String text, String caption)
        {
            using (FormMessageBox wDialog = new FormMessageBox(mdiMPI.M_enLanguage, text, caption, MessageBoxButtons.OK))
                return wDialog.ShowDialog();
        }

        /// <summary>
        /// Show a message box
        /// </summary>
        /// <param name="owner">Owner of the message box</param>
        /// <param name="text">Text to show</param>
        /// <param name="caption">Caption of the message box</param>
        /// <param name="button">Buttons in the message box</param>
        public static DialogResult Show4(IWin32Window owner, String text, String caption, MessageBoxButtons button)
        {
            using (FormMessageBox wDialog = new FormMessageBox(mdiMPI.M_enLanguage, text, caption, button))

                return wDialog.ShowDialog();


        }

        /// <summary>
        /// Show a message box
        /// </summary>
        /// <param name="owner">Owner of the message box</param>
        /// <param name="text">Text to show</param>
        /// <param name="caption">Caption of the message box</param>
        /// <param name="button">Buttons in the message box</param>
        public static DialogResult Show3(IWin32Window owner, String text, String caption, MessageBoxButtons button)
        {
            // The hook goes in before Show so the activation of the box is seen. It comes out
            // right after Show returns so later windows on this thread keep their own texts.
            dlgHookProc = new HookProc(DialogHookProc);
            _hook = SetWindowsHookEx((int)WH_CBT, dlgHookProc, (IntPtr)0,
                  (int)GetCurrentThreadId());
            DialogResult Rc = MessageBox.Show(owner, text, caption, button);
            UnhookWindowsHookEx(_hook);

            return Rc;
        }

        /// <summary>
        /// Show a message box
        /// </summary>
        /// <param name="text">Text to show</param>
        /// <param name="caption">Caption of the message box</param>
        /// <param name="button">Buttons in the message box</param>
        public static DialogResult Show3(String text, String caption, MessageBoxButtons button)
        {
            // Same hook, show and unhook order as the overload with an owner.
            dlgHookProc = new HookProc(DialogHookProc);
            _hook = SetWindowsHookEx((int)WH_CBT, dlgHookProc, (IntPtr)0,
                  (int)GetCurrentThreadId());
            DialogResult Rc = MessageBox.Show(text, caption, button);
            UnhookWindowsHookEx(_hook);

            return Rc;
        }

    }
}

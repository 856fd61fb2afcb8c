/*
 * Sends a string to a printer as unchanged bytes. SendStringToPrinter encodes the text once. On
 * Unix and macOS it pipes the bytes into lp -o raw. Otherwise it walks the winspool sequence
 * OpenPrinter, StartDocPrinter, StartPagePrinter and WritePrinter, then ends or closes each level
 * that was opened, innermost first. Both paths report failure by returning false and writing the
 * reason to the log; the lp path catches every exception.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace MPI
{
    /// <summary>
    /// Schickt Text unverändert (RAW) an einen Drucker.
    /// Windows: Spooler (winspool.drv); sonst (Mono/Linux): "lp -o raw" über CUPS.
    /// </summary>
    public static class RawPrinterHelper
    {
        #region winspool.drv
        /// <summary>
        /// Ansi layout matching the A-suffixed entry points below. pOutputFile is left null, so the
        /// job goes to the printer and not to a file.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
        }

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);
        #endregion

        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            // Encoded before the platform branch, so both paths send the same bytes.
            byte[] uArrData = Encoding.Default.GetBytes(szString);
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                return SendBytesToLp(szPrinterName, uArrData);
            }

            bool bSuccess = false;
            int nError = 0;
            IntPtr hPrinter;
            // Level 1 document info with data type RAW makes the spooler pass the bytes to the
            // printer unchanged.
            DOCINFOA di = new DOCINFOA { pDocName = "MPI Document", pDataType = "RAW" };
            // Each Start call runs only if the previous level succeeded, and its matching End or
            // Close runs only if that Start succeeded. A failure at any level therefore still
            // releases every level opened before it.
            if (OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
            {
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        // WritePrinter takes a pointer, so the bytes are copied into unmanaged
                        // memory and freed right after the call, before EndPagePrinter.
                        IntPtr pBytes = Marshal.AllocCoTaskMem(uArrData.Length);
                        Marshal.Copy(uArrData, 0, pBytes, uArrData.Length);
                        int dwWritten;
                        bSuccess = WritePrinter(hPrinter, pBytes, uArrData.Length, out dwWritten);
                        // Read even when the write succeeds; nError only reaches the log when
                        // bSuccess is false.
                        nError = Marshal.GetLastWin32Error();
                        Marshal.FreeCoTaskMem(pBytes);
                        EndPagePrinter(hPrinter);
                    }
                    else
                    {
                        nError = Marshal.GetLastWin32Error();
                    }
                    EndDocPrinter(hPrinter);
                }
                else
                {
                    nError = Marshal.GetLastWin32Error();
                }
                ClosePrinter(hPrinter);
            }
            else
            {
                nError = Marshal.GetLastWin32Error();
            }
            if (!bSuccess)
            {
                // Fehler des gescheiterten Aufrufs, nicht der späteren End-/Close-Aufrufe
                ClassLogFile.WriteFunctionData("RawPrinterHelper.SendStringToPrinter()", string.Format("{0}: Error {1}", szPrinterName, nError));
            }
            return bSuccess;
        }

        private static bool SendBytesToLp(string szPrinterName, byte[] uArrData)
        {
            using Process process = new Process();
            process.StartInfo.FileName = "lp";
            // Without a name lp uses its default destination; -o raw asks CUPS to pass the data
            // through unfiltered.
            process.StartInfo.Arguments = string.IsNullOrEmpty(szPrinterName) ? "-o raw" : string.Format("-d \"{0}\" -o raw", szPrinterName);
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            try
            {
                process.Start();
                // Written to the base stream so the text writer's encoding is not applied a second
                // time. Standard input is then closed, so lp sees the end of its input and can
                // finish.
                process.StandardInput.BaseStream.Write(uArrData, 0, uArrData.Length);
                process.StandardInput.Close();
                process.StandardOutput.ReadToEnd();
                // Standard error is only used for the log message when lp exits non-zero.
                string strError = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    ClassLogFile.WriteFunctionData("RawPrinterHelper.SendStringToPrinter()", string.Format("{0}: {1}", szPrinterName, strError.Trim()));
                    return false;
                }
                return true;
            }
            catch (Exception exc)
            {
                // Any exception, including one from Process.Start when lp cannot be started, is
                // logged and turned into false.
                ClassLogFile.TraceException("RawPrinterHelper.SendStringToPrinter()", exc);
                return false;
            }
        }
    }
}

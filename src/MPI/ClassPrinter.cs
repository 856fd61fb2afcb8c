/*
 * Prints an existing file through the operating system instead of an in-process print API.
 * FileToPrint checks that the file exists. On Unix and macOS it then runs lp with redirected
 * output and waits up to 30 seconds. Elsewhere it hands the file to the shell with a print or
 * printto verb and does not wait. Failures surface as Win32Exception from the existence check,
 * from Process.Start, from the timeout or from a non-zero lp exit code, and success is written to
 * the log.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace MPI
{
    /// <summary>
    /// Druckt eine Datei über das Betriebssystem (Ersatzweg, wenn der Ausdruck über
    /// System.Drawing.Printing scheitert).
    /// Windows: Shell-Verb "printto" der Datei; sonst (Mono/Linux): CUPS-Befehl "lp".
    /// Fehler kommen als Win32Exception (NativeErrorCode 2: Datei/Programm nicht gefunden,
    /// 5: keine Berechtigung, sonst der Rückgabewert von lp).
    /// </summary>
    public class ClassPrinter
    {
        /// <summary>
        /// Upper bound for waiting on lp; the shell path is never waited for, so this only affects
        /// Unix and macOS.
        /// </summary>
        private const int cnTimeout_ms = 30000;

        public ClassPrinter()
        {
        }

        public void FileToPrint(string strFilename, string strPrintername)
        {
            // Checked before any process starts, so a missing file is reported with native code 2
            // on every platform.
            if (!File.Exists(strFilename))
            {
                throw new Win32Exception(2, "File not found: " + strFilename);
            }

            using Process process = new Process();
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                process.StartInfo.FileName = "lp";
                // Without a printer name lp prints to its default destination; with one, -d
                // selects it. Both values pass through Quote, so names and paths containing spaces
                // stay single arguments.
                process.StartInfo.Arguments = string.IsNullOrEmpty(strPrintername)
                    ? Quote(strFilename)
                    : string.Format("-d {0} {1}", Quote(strPrintername), Quote(strFilename));
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardOutput = true;
            }
            else
            {
                process.StartInfo.FileName = strFilename;
                // An empty name uses the print verb; printto takes the quoted printer name as its
                // argument.
                process.StartInfo.Verb = string.IsNullOrEmpty(strPrintername) ? "print" : "printto";
                if (!string.IsNullOrEmpty(strPrintername))
                {
                    process.StartInfo.Arguments = Quote(strPrintername);
                }
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }

            // Process.Start wirft selbst Win32Exception (z.B. 2, wenn lp fehlt)
            process.Start();

            // Only the lp path redirects output and waits. For the shell path, reaching the log
            // line only means that Process.Start returned.
            if (!process.StartInfo.UseShellExecute)
            {
                // Ausgaben nebenher lesen, damit die Wartezeit auch bei hängendem lp greift
                Task<string> taskError = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(cnTimeout_ms))
                {
                    process.Kill();
                    throw new Win32Exception(1460, "Timeout: lp " + process.StartInfo.Arguments);
                }
                // lp's exit code becomes the native error code, and its trimmed standard error
                // text becomes part of the message.
                if (process.ExitCode != 0)
                {
                    throw new Win32Exception(process.ExitCode, string.Format("lp {0}: {1}", process.StartInfo.Arguments, taskError.Result.Trim()));
                }
            }
            ClassLogFile.WriteFunctionData("ClassPrinter.FileToPrint()", string.Format("{0} -> {1}", strFilename, strPrintername));
        }

        private static string Quote(string str)
        {
            // Wraps the text in double quotes and escapes inner quotes with a backslash: My "A"
            // printer becomes "My \"A\" printer".
            return "\"" + str.Replace("\"", "\\\"") + "\"";
        }
    }
}

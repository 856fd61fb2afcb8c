// ClassLogFile wird auch außerhalb von mdiMPI ohne "mdiMPI." aufgerufen (CMatrix, ClassGlobalFunction, ClassPrinting, ClassDataBase)
global using ClassLogFile = MPI.mdiMPI.ClassLogFile;

using System;
using System.IO;
using System.Text;

namespace MPI
{
    public partial class mdiMPI
    {
        #region class ClassLogFile ...
        /// <summary>
        /// Log-Datei im Arbeitsverzeichnis (GetMPIWorkPath()); Einträge werden gesammelt und mit Flush() geschrieben
        /// </summary>
        public static class ClassLogFile
        {
            #region Declarations
            /// <summary>
            /// The name is appended directly to the result of GetMPIWorkPath(), without
            /// Path.Combine.
            /// </summary>
            private const string cnstrFilename = "MPI.log";
            private const int cnMaxBufferSize = 64 * 1024;          // ab dieser Größe wird geschrieben
            private const long cnMaxFileSize = 5L * 1024 * 1024;    // danach wird die Datei nach *.bak verschoben

            /// <summary>
            /// A single lock guards the buffer for all threads; Write calls Flush while holding it,
            /// which works because C# locks are re-entrant.
            /// </summary>
            private static readonly object m_lock = new object();
            private static readonly StringBuilder m_sBuilder = new StringBuilder(cnMaxBufferSize);

            /// <summary>Name der Log-Datei</summary>
            public static string m_strFilenameLog = GetFilenameLog();
            #endregion

            /// <summary>
            /// Registers Flush for process exit, so entries still in the buffer are written when
            /// the program ends.
            /// </summary>
            static ClassLogFile()
            {
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => Flush();
            }

            #region Methodes
            /// <summary>
            /// If building the work path throws, the log goes to the user's temp directory instead.
            /// </summary>
            private static string GetFilenameLog()
            {
                try
                {
                    return GetMPIWorkPath() + cnstrFilename;
                }
                catch (Exception)
                {
                    return Path.Combine(Path.GetTempPath(), cnstrFilename);
                }
            }

            /// <summary>
            /// Exception mit Funktionsname protokollieren (wird sofort geschrieben)
            /// </summary>
            public static void TraceException(string strFunction, Exception ex)
            {
                // A null exception is logged as "null"; otherwise type name, message and stack
                // trace are written.
                string strEx = (ex != null) ? string.Format("{0}: {1}\r\n{2}", ex.GetType().Name, ex.Message, ex.StackTrace) : "null";
                Write(strFunction, "EXCEPTION " + strEx);
                // Written at once rather than waiting for the buffer to fill, so the entry is on
                // disk even if the process ends soon after.
                Flush();
            }

            public static void WriteFunctionData(string strFunction, string strData)
            {
                Write(strFunction, strData);
            }

            public static void WriteFunctionData(string strFunction, string[] strArrData)
            {
                // Array elements are joined with "; ", e.g. {"a","b"} gives "a; b".
                Write(strFunction, (strArrData != null) ? string.Join("; ", strArrData) : "null");
            }

            public static void WriteFunctionData(string strFunction, int nData)
            {
                Write(strFunction, nData.ToString());
            }

            /// <summary>
            /// Frame als Hex-Zeile(n), ohne die Nullen am Ende
            /// </summary>
            public static void WriteFunctionData(string strFunction, byte[,] uArrData)
            {
                if (uArrData == null)
                {
                    Write(strFunction, "null");
                    return;
                }
                // Each row loses its trailing zero bytes and is written as two-digit hex, with
                // rows separated by " / ". For example, a row 01 A0 00 00 gives "01 A0", and an
                // all-zero row gives nothing.
                StringBuilder sBuilder = new StringBuilder(uArrData.Length * 3);
                for (int nRow = 0; nRow < uArrData.GetLength(0); nRow++)
                {
                    int nLen = uArrData.GetLength(1);
                    while (nLen > 0 && uArrData[nRow, nLen - 1] == 0)
                    {
                        nLen--;
                    }
                    if (nRow > 0)
                    {
                        sBuilder.Append(" / ");
                    }
                    for (int nCol = 0; nCol < nLen; nCol++)
                    {
                        sBuilder.AppendFormat("{0:X2} ", uArrData[nRow, nCol]);
                    }
                }
                Write(strFunction, sBuilder.ToString().TrimEnd());
            }

            private static void Write(string strFunction, string strData)
            {
                lock (m_lock)
                {
                    // Each entry is one line with timestamp, function name and data separated by
                    // tabs.
                    m_sBuilder.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\r\n", DateTime.Now, strFunction, strData);
                    // Once the buffer reaches 64 KiB it is written immediately instead of at the
                    // next explicit Flush.
                    if (m_sBuilder.Length >= cnMaxBufferSize)
                    {
                        Flush();
                    }
                }
            }

            /// <summary>
            /// gesammelte Einträge in die Log-Datei schreiben
            /// </summary>
            public static void Flush()
            {
                lock (m_lock)
                {
                    // An empty buffer returns without touching the file.
                    if (m_sBuilder.Length == 0)
                    {
                        return;
                    }
                    try
                    {
                        FileInfo fileInfo = new FileInfo(m_strFilenameLog);
                        // A file over 5 MiB replaces the previous backup, e.g. MPI.log becomes
                        // MPI.bak. The next append then starts a new MPI.log, so at most the
                        // current file plus one backup exist.
                        if (fileInfo.Exists && fileInfo.Length > cnMaxFileSize)
                        {
                            string strBak = Path.ChangeExtension(m_strFilenameLog, ".bak");
                            File.Delete(strBak);
                            File.Move(m_strFilenameLog, strBak);
                        }
                        // UTF-8 without a byte order mark, so repeated appends do not insert marks
                        // inside the file.
                        File.AppendAllText(m_strFilenameLog, m_sBuilder.ToString(), new UTF8Encoding(false));
                    }
                    catch (Exception)
                    {
                        // das Protokoll darf das Programm nicht beenden
                    }
                    // The buffer is cleared even when writing failed, so those entries are dropped
                    // and the buffer cannot keep growing.
                    m_sBuilder.Length = 0;
                }
            }
            #endregion
        }
        #endregion
    }
}

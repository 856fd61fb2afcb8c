/*
 * Holds helper types nested in mdiMPI for serial communication. They track the parameter whose
 * answer is checked, a set of status bits, the queue of outgoing frames, the configured COM and
 * FTDI numbers, the round-robin list of values to poll, a cache of received parameter data, and
 * text logs of trace lines and UART frames. The queue, the profile cache and the logs take a lock
 * on their own collection or builder around their data. Frames are two-dimensional byte arrays,
 * and the logs write only their first row, as hex. A separate ClassVersuch collects similar log
 * lines and writes them to one file on Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NamespaceUserCtrlTreeView;
using CALDAZA;

namespace MPI
{
    public partial class mdiMPI
    {
        #region class ClassCheckFrame...
        /// <summary>
        /// Merkt sich den zuletzt gesendeten Parameter (SET_PRM), dessen Antwort geprüft wird
        /// </summary>
        internal class ClassCheckFrame
        {
            /// <summary>
            /// Starts as an inactive check frame. SetCheckFrame replaces it with one built from the
            /// sent parameter number, and ClearCheckFrame with a new one whose constructor sets
            /// IsActive to false.
            /// </summary>
            private ClassSerialFlags.ClassCheckInputFrame m_classCheckInputFrame = new ClassSerialFlags.ClassCheckInputFrame();

            public void SetCheckFrame(StructParameterNodeNumAndData structParameterNodeNumAndData)
            {
                m_classCheckInputFrame = new ClassSerialFlags.ClassCheckInputFrame(structParameterNodeNumAndData.M_structNodeParameterNum);
            }

            public void ClearCheckFrame()
            {
                m_classCheckInputFrame = new ClassSerialFlags.ClassCheckInputFrame();
            }
        }

        internal partial class ClassSerialFlags
        {
            /// <summary>
            /// All flags live in one bitfield; each property below reads or writes a single bit
            /// through SetFlag.
            /// </summary>
            private EnumDataReceivedFlag m_enFlag = EnumDataReceivedFlag.Empty;

            private void SetFlag(EnumDataReceivedFlag enFlag, bool bSet)
            {
                // Setting ORs the bit in and clearing ANDs with its complement, so other bits
                // stay: Abort|Impact with IsAbort = false leaves Impact.
                if (bSet) m_enFlag |= enFlag;
                else m_enFlag &= ~enFlag;
            }

            public bool IsAbort { get { return (m_enFlag & EnumDataReceivedFlag.Abort) != 0; } set { SetFlag(EnumDataReceivedFlag.Abort, value); } }
            public bool IsEvenOn { get { return (m_enFlag & EnumDataReceivedFlag.EventOn) != 0; } set { SetFlag(EnumDataReceivedFlag.EventOn, value); } }
            public bool IsDataReceivedEvent { get { return (m_enFlag & EnumDataReceivedFlag.DataReceivedEvent) != 0; } set { SetFlag(EnumDataReceivedFlag.DataReceivedEvent, value); } }
            public bool IsImpact { get { return (m_enFlag & EnumDataReceivedFlag.Impact) != 0; } set { SetFlag(EnumDataReceivedFlag.Impact, value); } }
            public bool IsReconnect { get { return (m_enFlag & EnumDataReceivedFlag.Reconnect) != 0; } set { SetFlag(EnumDataReceivedFlag.Reconnect, value); } }
            public bool IsLogWrite { get { return (m_enFlag & EnumDataReceivedFlag.LogWrite) != 0; } set { SetFlag(EnumDataReceivedFlag.LogWrite, value); } }

            public partial class ClassCheckInputFrame
            {
                public ClassCheckInputFrame()
                {
                    IsActive = false;
                }
            }
        }
        #endregion

        #region class ClassQueue...
        /// <summary>
        /// Warteschlange der Frames, die tm_SendFramesInQueue an den UART sendet
        /// </summary>
        internal class ClassQueue
        {
            /// <summary>
            /// Accessed under lock(m_queue) by SetData, GetData and ClearBuffer.
            /// </summary>
            private readonly Queue<byte[,]> m_queue = new Queue<byte[,]>();
            private byte[,] m_lastFrame = null;

            public void SetData(byte[,] frame, UserControlTreeView treeView, bool bFirst)
            {
                lock (m_queue)
                {
                    if (bFirst) m_queue.Clear();
                    // The frame is cloned, so later changes the caller makes to its array do not
                    // reach the queued copy. bFirst drops all frames still waiting before this one
                    // is queued.
                    m_queue.Enqueue((byte[,])frame.Clone());
                }
            }

            /// <summary>
            /// Nächsten Frame holen; er wird zum zuletzt gesendeten Frame
            /// </summary>
            public bool GetData(out byte[,] frame)
            {
                lock (m_queue)
                {
                    frame = (m_queue.Count > 0) ? m_queue.Dequeue() : null;
                    // On an empty queue this returns false and leaves m_lastFrame unchanged, so
                    // GetLastFrame still returns the frame taken before.
                    if (frame != null) m_lastFrame = frame;
                }
                return frame != null;
            }

            public bool GetLastFrame(out byte[,] frame)
            {
                // Returns the same array that GetData handed out, not a copy. It gives null and
                // false before the first GetData and after ClearBuffer.
                frame = m_lastFrame;
                return frame != null;
            }

            public void ClearBuffer(string strSender)
            {
                lock (m_queue)
                {
                    m_queue.Clear();
                    // Also forgets the last frame, so GetLastFrame returns false afterwards.
                    m_lastFrame = null;
                }
            }
        }
        #endregion

        #region class ClassSerialInit...
        /// <summary>
        /// COM- und FTDI-Nummer aus den PC-Parametern; 0 bedeutet automatische Suche
        /// </summary>
        internal class ClassSerialInit : IComparable<ClassSerialInit>
        {
            private readonly int m_nCom;
            private readonly int m_nFtdi;

            public ClassSerialInit() : this(cnComAuto, cnComAuto) { }

            public ClassSerialInit(int nCom, int nFtdi)
            {
                m_nCom = nCom;
                m_nFtdi = nFtdi;
            }

            /// <summary>
            /// cnComAuto in either number means automatic search for that part.
            /// </summary>
            public bool IsSerialAuto { get { return m_nCom == cnComAuto; } }
            public bool IsFtdiAuto { get { return m_nFtdi == cnComAuto; } }
            public string M_strSerialPortName { get { return "COM" + m_nCom; } }
            /// <summary>
            /// Auto gives an empty FTDI name, so CheckPort then matches only adapters whose serial
            /// number was read as empty.
            /// </summary>
            public string M_strFtdiName { get { return IsFtdiAuto ? "" : m_nFtdi.ToString(); } }

            public bool CheckPort(ClassFtdiApi.StructFtdiInfo structFtdiInfo)
            {
                // Compares against the serial number that ClassFtdiApi.Scann2 stores as
                // M_strFtdiName; the COM number is not compared.
                return structFtdiInfo.M_strFtdiName == M_strFtdiName;
            }

            public int CompareTo(ClassSerialInit other)
            {
                // Orders by COM number, then by FTDI number; equal COM and FTDI numbers compare as
                // 0.
                int n = m_nCom.CompareTo(other.m_nCom);
                return (n != 0) ? n : m_nFtdi.CompareTo(other.m_nFtdi);
            }

            public string ToStatusString()
            {
                return string.Format("COM {0}; FTDI {1}", IsSerialAuto ? "auto" : m_nCom.ToString(), IsFtdiAuto ? "auto" : M_strFtdiName);
            }
        }
        #endregion

        #region class ClassTmScan...
        /// <summary>
        /// Die Werte (und der Parameter) des gewählten Baumknotens, die tmGalviren zyklisch abfragt
        /// </summary>
        internal class ClassTmScan
        {
            private StructNodeValueNum[] m_arrValueNum = new StructNodeValueNum[0];
            private int m_nIndex = 0;

            public StructNodeParameterNum? M_structNodeParameterNum { get; private set; }

            /// <summary>
            /// True while values are set or a parameter is set; either SetData overload alone is
            /// enough.
            /// </summary>
            public bool IsScan { get { return m_arrValueNum.Length > 0 || M_structNodeParameterNum.HasValue; } }

            public void SetData(StructNodeValueNum[] arrValueNum)
            {
                m_arrValueNum = arrValueNum;
                // A new list restarts the rotation at its first entry.
                m_nIndex = 0;
            }

            public void SetData(StructNodeParameterNum structNodeParameterNum)
            {
                // Leaves the value list and its position unchanged.
                M_structNodeParameterNum = structNodeParameterNum;
            }

            public StructNodeValueNum? GetNextStructNodeValueNum()
            {
                if (m_arrValueNum.Length == 0) return null;
                // Round-robin: with three values, the calls return indices 0, 1, 2, 0 and so on.
                // An empty list returns null.
                return m_arrValueNum[m_nIndex++ % m_arrValueNum.Length];
            }

            public void Clear()
            {
                m_arrValueNum = new StructNodeValueNum[0];
                // Empties both, so IsScan becomes false; the next SetData with values resets the
                // index.
                M_structNodeParameterNum = null;
            }
        }
        #endregion

        #region class ClassProfileData...
        /// <summary>
        /// Die zuletzt empfangenen Parameterdaten (DATA_PRM) je Parameter
        /// </summary>
        internal class ClassProfileData
        {
            /// <summary>
            /// Keyed by parameter number and guarded by lock(m_dict).
            /// </summary>
            private readonly Dictionary<StructNodeParameterNum, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData> m_dict =
                new Dictionary<StructNodeParameterNum, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData>();

            public void Add(CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterData)
            {
                // The indexer assignment replaces any earlier entry for the same parameter, so
                // only the latest data is kept.
                lock (m_dict) m_dict[classParameterData.M_structNodeParameterNum] = classParameterData;
            }

            public CMatrix.ClassTransfer.ClassParameterCoding_ParameterData this[StructNodeParameterNum structNodeParameterNum]
            {
                get
                {
                    CMatrix.ClassTransfer.ClassParameterCoding_ParameterData data;
                    // An unknown parameter yields the default value of the data type rather than
                    // an exception.
                    lock (m_dict) m_dict.TryGetValue(structNodeParameterNum, out data);
                    return data;
                }
            }
        }
        #endregion

        partial class ClassDeviceInfo
        {
            private class ClassParameterPrf : ClassNode
            {
                public ClassParameterPrf(byte uNodeID) : base(uNodeID) { }
            }
        }

        #region class ClassTreeStatus...
        internal class ClassTreeStatus
        {
        }
        #endregion

        #region Trace, Versuch, UartLog ...
        /// <summary>
        /// Ablauf-Trace in eine Datei im Arbeitsordner
        /// </summary>
        public class ClassTrace1 : IDisposable
        {
            private readonly StringBuilder m_sBuilder = new StringBuilder();
            /// <summary>
            /// The path is fixed when the object is built, from GetMPIWorkPath() plus "Trace1.txt".
            /// </summary>
            private readonly string m_strFilename = GetMPIWorkPath() + "Trace1.txt";

            public void Add(string strFunction, string strText)
            {
                lock (m_sBuilder)
                {
                    // Each line holds the time with milliseconds, the function and the text,
                    // separated by tabs.
                    m_sBuilder.AppendFormat("{0:HH:mm:ss.fff}\t{1}\t{2}\r\n", DateTime.Now, strFunction, strText);
                    // Above 0x10000 (65536) characters, the buffer is appended to the file and
                    // emptied while the lock is still held.
                    if (m_sBuilder.Length > 0x10000) Flush();
                }
            }

            public void Add1(string strFunction, string strText)
            {
                Add(strFunction, strText);
            }

            public void AddInData(string strFunction, object objData)
            {
                Add(strFunction, "In: " + objData);
            }

            public void AddOutData(string strFunction, string strSender, byte[] buffer)
            {
                // BitConverter gives hex separated by hyphens, e.g. bytes 1 and 10 as "01-0A".
                Add(strFunction, string.Format("Out({0}): {1}", strSender, BitConverter.ToString(buffer)));
            }

            private void Flush()
            {
                // Write errors are swallowed and the buffer is cleared anyway, so that text is
                // dropped.
                try { File.AppendAllText(m_strFilename, m_sBuilder.ToString()); }
                catch (Exception) { }
                m_sBuilder.Clear();
            }

            public void Dispose()
            {
                // Writes whatever is still in the buffer.
                lock (m_sBuilder) Flush();
            }
        }

        /// <summary>
        /// Aufzeichnung der UART-Frames (/UARTLOG), von tmUartLog periodisch gespeichert
        /// </summary>
        public class ClassUartLog
        {
            private readonly StringBuilder m_sBuilder = new StringBuilder();
            private readonly string m_strFilename = GetMPIWorkPath() + "UartLog.txt";

            public void Add(object sender, byte[,] frame)
            {
                byte[] data = new byte[frame.GetLength(1)];
                // BlockCopy works on bytes in row-major order, so this copies the first row: a [2,
                // 8] frame gives the 8 bytes of row 0.
                Buffer.BlockCopy(frame, 0, data, 0, data.Length);
                Add(sender, data);
            }

            public void Add(object sender, byte[] data)
            {
                lock (m_sBuilder) m_sBuilder.AppendFormat("{0:HH:mm:ss.fff}\t{1}\t{2}\r\n", DateTime.Now, sender, BitConverter.ToString(data));
            }

            public void Save()
            {
                lock (m_sBuilder)
                {
                    // Unlike ClassTrace1, exceptions are not caught here. On failure the buffer
                    // keeps its text because Clear is not reached.
                    File.AppendAllText(m_strFilename, m_sBuilder.ToString());
                    m_sBuilder.Clear();
                }
            }
        }
        #endregion

        #region EventArgs...
        public class ChangeValue0EventArgs : EventArgs
        {
            public ChangeValue0EventArgs(StructNode structNode)
            {
                M_structNode = structNode;
            }
            public StructNode M_structNode { get; private set; }
        }

        public class AfterSelectEventArgs : EventArgs
        {
            /// <summary>
            /// A single shared instance that carries no data and can be passed wherever these args
            /// are needed.
            /// </summary>
            public static readonly AfterSelectEventArgs AfterSelect = new AfterSelectEventArgs();
        }
        #endregion
    }
}

namespace MPI.Versuch
{
    /// <summary>
    /// Aufzeichnung von Versuchsdaten (Simulator-Flag ClassVersuch), gespeichert beim Schliessen
    /// </summary>
    public class ClassVersuch
    {
        private readonly StringBuilder m_sBuilder = new StringBuilder();

        public void Write(object sender, object objData)
        {
            // A two-dimensional frame is logged as the hex of its first row; any other object is
            // logged through its ToString.
            byte[,] frame = objData as byte[,];
            if (frame != null)
            {
                byte[] data = new byte[frame.GetLength(1)];
                Buffer.BlockCopy(frame, 0, data, 0, data.Length);
                objData = BitConverter.ToString(data);
            }
            lock (m_sBuilder) m_sBuilder.AppendFormat("{0:HH:mm:ss.fff}\t{1}\t{2}\r\n", DateTime.Now, sender, objData);
        }

        public void Write(object sender, byte[] buffer, int nCount)
        {
            // Only the first nCount bytes are written, and the resulting string goes through the
            // object overload unchanged.
            Write(sender, BitConverter.ToString(buffer, 0, nCount));
        }

        public void Save(string strFilename)
        {
            // Overwrites the file with everything collected so far. The builder is not cleared, so
            // each Save writes the full history again.
            lock (m_sBuilder) File.WriteAllText(mdiMPI.GetMPIWorkPath() + strFilename, m_sBuilder.ToString());
        }
    }
}

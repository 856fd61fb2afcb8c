/*
 * Holds nested helper types of the mdiMPI form for serial communication with bus nodes. These are
 * a frame-key check, a shared text logger, a SerialPort subclass, records for device and parameter
 * descriptions, byte-offset readers for received frames, and per-node request and alive
 * bookkeeping. ClassSerial takes a port either from a configured name or from an FTDI scan and
 * opens it in ReOpen. It writes under a lock shared by all instances and counts failures in a
 * static counter; on Mono a timer stands in for the DataReceived event. The OFFSET_* classes read
 * big-endian 16-bit fields and length-coded names from row 0 of a two-dimensional frame buffer.
 * ClassWaiting keeps eight node slots whose alive counters advance toward the Timeout3 and
 * Timeout9 states until a ping resets them, next to a byte mask of pinged nodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CALDAZA;

namespace MPI
{
    public partial class mdiMPI : Form
    {
        #region Declaration
        #region class ClassSerialFlags...
        /// <summary>
        /// Parameter für RX-Abfrage des ClassSerial
        /// </summary>
        internal partial class ClassSerialFlags : ClassCheckFrame
        {
            /// <summary>
            /// Enum-Deklaration der RX-Abfragen
            /// </summary>
            [FlagsAttribute]
            enum EnumDataReceivedFlag
            {
                /// <summary>
                /// Empty is zero, so it cannot be tested as a bit; each other member is a distinct
                /// bit, so several flags can be combined in one value.
                /// </summary>
                Empty = 0,                  // nicht benutzt!

                Abort = 0x1,                    // gesetzt: Serialport wurde unterbrochen, weil I/O-Fehler aufgetreten sind
                                                // gelöscht: kann benutzt werden
                EventOn = 0x2,                  // gesetzt: ReceivedEvent ist aktiv es kann getestet werden
                                                // gelöscht: datRxEvComplete ist nicht aktiv, es können Daten im RxBuffer enthalten sein, -> dieser muss dann beachtet werden!
                DataReceivedEvent = 0x4,
                Impact = 0x10,                  // gesetzt: wird von ClassSerial.IsImpactList() gesetzt und von der Datenanalyse gelöscht
                Reconnect = 0x20,               // gesetzt: überschreibt den Status von "Abort"
                                                // gelöscht: kann benutzt werden
                LogWrite = 0x100,

            }

            public partial class ClassCheckInputFrame
            {
                /// <summary>
                /// Chains to the parameterless constructor of the partial class, then marks the
                /// check active and stores the node/parameter key that later frames are compared
                /// against.
                /// </summary>
                public ClassCheckInputFrame(StructNodeParameterNum  structNodeParameterNum)
                    : this()
                {
                    IsActive = true;
                    M_structNodeParameterNum = structNodeParameterNum;
                }
                public StructNodeParameterNum M_structNodeParameterNum { get; private set; }

                /// <summary>
                /// Ermitteln des aktuellen Frame-Headers und des Frame-Inputs
                /// </summary>
                /// <returns></returns>
                public bool CheckFrame(StructNodeParameterNum structNodeParameterNum)
                {
                    // Equality comes from the key's CompareTo. Only an exact match (result 0)
                    // counts, so results above or below zero both return false.
                    int n = M_structNodeParameterNum.CompareTo(structNodeParameterNum);
                    if (n == 0) return true;
                    return false;
                }

                public bool IsActive { get; private set; }

                /// <summary>
                /// An active check prints its flag and key, e.g. "True: &lt;key&gt;"; otherwise a
                /// fixed placeholder is returned.
                /// </summary>
                public override string ToString()
                {
                    if (IsActive)
                    {
                        return string.Format("{0}: {1}", IsActive, M_structNodeParameterNum);
                    }
                    else
                    {
                        return "Check: Empty";
                    }
                }
            }
        }
        #endregion ... class ClassSerialFlags

        #region class ClassSerialLog...
        /// <summary>
        /// Logger für ClassSerial
        /// </summary>
        internal class ClassSerialLog : IDisposable
        {
            #region Declaration
            /// <summary>
            /// One writer shared by every logger instance, opened once in append mode by the static
            /// constructor, so all instances write into the same file and none of them may close
            /// it.
            /// </summary>
            readonly static StreamWriter m_sWriter;
            /// <summary>
            /// Static line counter shared across instances; each Write line takes the next number,
            /// giving one running sequence for the whole file.
            /// </summary>
            static int m_nCounter = 0;
            /// <summary>
            /// Per-instance builders reused on every call: m_sBuilder formats the output line,
            /// m_sBuilder2 holds a hex dump before it is passed to the generic Write.
            /// </summary>
            StringBuilder m_sBuilder = new StringBuilder(1024);
            StringBuilder m_sBuilder2 = new StringBuilder(512);
            #endregion

            #region Constructor
            /// <summary>
            /// Runs once before first use. The file name is relative, so the log lands in the
            /// process's current working directory, written with Encoding.Default.
            /// </summary>
            static ClassSerialLog()
            {
                m_sWriter = new StreamWriter("SeriealLogData.txt", true, Encoding.Default);
            }
            /// <summary>
            /// Each new instance writes an empty separator line and then a header entry carrying
            /// the current date.
            /// </summary>
            public ClassSerialLog()
            {
                DateTime dt = DateTime.Now;


                m_sWriter.WriteLine();
                Write("Constructor", dt.ToString("----- dd.MM.yyyy -----"));
            }
            #endregion

            #region Function
            /// <summary>
            /// Builds one tab-separated line: time with hundredths, running counter, caller name
            /// and the data's ToString(). It flushes after every line so entries reach the file
            /// even if the process ends abruptly.
            /// </summary>
            public void Write<T>(string strFktName, T oData)
            {
                m_sBuilder.Length = 0;
                m_sBuilder.AppendFormat("{0:HH:mm:ss,ff}", DateTime.Now);
                m_sBuilder.AppendFormat("\t{0}", m_nCounter++);
                m_sBuilder.AppendFormat("\t{0}", strFktName);
                m_sBuilder.AppendFormat("\t{0}", oData);
                m_sWriter.WriteLine(m_sBuilder.ToString());
                m_sWriter.Flush();
            }

            /// <summary>
            /// Formats every byte as two hex digits and a semicolon, e.g. {0x02, 0xAF} becomes
            /// "02;AF;", then logs that string through the generic overload.
            /// </summary>
            public void Write(string strFktName, byte[] uData)
            {
                m_sBuilder2.Length = 0;
                for (int i = 0; i < uData.Length; i++)
                {
                    m_sBuilder2.AppendFormat("{0:X2};", uData[i]);
                }
                Write<string>(strFktName, m_sBuilder2.ToString());
            }

            /// <summary>
            /// Dumps only row 0 of the two-dimensional buffer, all of its columns, in the same
            /// "XX;" format; other rows are not logged.
            /// </summary>
            public void Write(string strFktName, byte[,] uData)
            {
                m_sBuilder2.Length = 0;
                int nCols = uData.GetLength(1);
                for (int i = 0; i < nCols; i++)
                {
                    m_sBuilder2.AppendFormat("{0:X2};", uData[0, i]);
                }
                Write<string>(strFktName, m_sBuilder2.ToString());
            }
            #endregion

            /// <summary>
            /// Flushing lets this instance's lines reach the file while the shared writer stays
            /// usable for the remaining instances.
            /// </summary>
            public void Dispose()
            {
                m_sWriter.Flush();   // nicht schließen: m_sWriter gehört allen Instanzen
            }
        }
        #endregion ... class ClassSerialLog

        #region class ClassSerial...
        /// <summary>
        /// Klasse ClassSerial ist von der Klasse SerialPort abgeleitet.
        /// Mit $ClassSerial.ReOpen(ClassSerialInit) kann geprüft werden, ob ein Port vorhanden ist.
        /// 
        /// </summary>
        internal class ClassSerial : SerialPort
        {
            #region Declaration
            /// <summary>
            /// Threshold for IsException: the static error counter must exceed it, i.e. reach 11.
            /// </summary>
            const int cnMaxException = 10;
            public enum EnumUsbPower { PowerOn, PowerOff };
            /// <summary>
            /// Cached lines of PortName.txt, static so the file is read once per process once it
            /// has content.
            /// </summary>
            static string[] m_strPortNamesData = null;
            string m_strDefaultPortName = "";
            readonly string cnstrFilenamePortDetected = String.Concat(GetMPIWorkPath(), "PortDetected.txt");
            /// <summary>
            /// Lock shared by all instances; Write holds it, so two Write calls never run at the
            /// same time, even on different ClassSerial objects.
            /// </summary>
            static object _objectTimerLockSerial = new Object();
            /// <summary>
            /// Static, so failures are counted across all ClassSerial instances; a successful Write
            /// or a ReOpen on a closed port sets it back to zero.
            /// </summary>
            static int m_nErrCounter = 0;
            /// <summary>
            /// Static USB power state shared by all instances; RtsEnable follows it, with PowerOn
            /// meaning RTS high.
            /// </summary>
            static EnumUsbPower m_enUsbPower = EnumUsbPower.PowerOff;
            #endregion

            #region Constructor
            /// <summary>
            /// Applies fixed line settings (even parity, one stop bit, DTR on), sets RTS from the
            /// shared power state and reads the default port name from the cache or PortName.txt.
            /// </summary>
            public ClassSerial()
            {
               M_bISPORT_OK = false;
                IsAbort = false;
                BaudRate = BAUD_RATE;
                Parity = System.IO.Ports.Parity.Even;
                StopBits = System.IO.Ports.StopBits.One;
                DataBits = DATA_BITS;
                DtrEnable = true;
                ReadTimeout = READ_TIMEOUT;     // required only for read commands, that wait for response!
                WriteTimeout = WRITE_TIMEOUT;  // required in case something goes wrong
                RtsEnable = (m_enUsbPower == EnumUsbPower.PowerOff) ? false : true;
                M_strDefaultPortName = GetPortNameIni();
                // The Mono.Runtime type exists only under Mono; there the timer polls every 50 ms
                // after a 50 ms delay. Elsewhere m_timerPoll stays null and Poll never runs.
                if (Type.GetType("Mono.Runtime") != null) m_timerPoll = new System.Threading.Timer(Poll, null, 50, 50);
            }
            #endregion

            #region DataReceived ...
            // Mono löst DataReceived nie aus: dort ruft ein Timer die Empfänger auf, sobald Daten anstehen
            private SerialDataReceivedEventHandler m_dataReceived;
            private readonly System.Threading.Timer m_timerPoll;
            /// <summary>
            /// Stored only on this class; the base port's threshold is left unchanged by this
            /// property.
            /// </summary>
            public new int ReceivedBytesThreshold { get; set; } = 1;   // Mono: SerialPort.ReceivedBytesThreshold ist nicht implementiert
            /// <summary>
            /// Every handler is registered twice: with the base event for runtimes that raise it,
            /// and in m_dataReceived for Poll. On Mono the base never fires, so each handler still
            /// runs once per delivery.
            /// </summary>
            public new event SerialDataReceivedEventHandler DataReceived
            {
                add { m_dataReceived += value; base.DataReceived += value; }
                remove { m_dataReceived -= value; base.DataReceived -= value; }
            }
            /// <summary>
            /// Timer callback. TryEnter on the timer object skips a tick while the previous one
            /// still runs, so polling never enters handlers concurrently. Handlers receive null
            /// event args, so they must not read EventType. Exceptions from handlers are swallowed
            /// so the timer keeps running.
            /// </summary>
            private void Poll(object state)
            {
                if (!Monitor.TryEnter(m_timerPoll)) return;
                try
                {
                    if (IsOpen && BytesToRead > 0 && m_dataReceived != null) m_dataReceived(this, null);
                }
                catch (Exception) { }
                finally { Monitor.Exit(m_timerPoll); }
            }
            /// <summary>
            /// Stops the poll timer when disposing, before the base port is released.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && m_timerPoll != null) m_timerPoll.Dispose();
                base.Dispose(disposing);
            }
            #endregion

            #region override ...
            /// <summary>
            /// Hides SerialPort.Close, so only calls made through a ClassSerial reference take this
            /// path. It closes under _objectTimerLockTM, so closing cannot overlap other code
            /// holding that lock, and it clears M_bISPORT_OK even when the port was already closed.
            /// </summary>
            public new void Close()
            {
                bool bTake = false;
                // The ref flag lets the finally block release the lock only if it was actually
                // taken.
                Monitor.Enter(_objectTimerLockTM, ref bTake);
                try
                {
                    if (IsOpen) base.Close();
                    M_bISPORT_OK = false;
                }
                finally
                {
                    if (bTake) Monitor.Exit(_objectTimerLockTM);
                }
            }
            #endregion

            #region Property ...
            /// <summary>
            /// The setter changes the static state shared by all instances but updates RtsEnable
            /// only on this instance; other instances pick the change up in their next ReOpen.
            /// </summary>
            public EnumUsbPower M_enUsbPower
            {
                get
                {
                    return m_enUsbPower;
                }
                set
                {
                    if (m_enUsbPower != value)
                    {
                        m_enUsbPower = value;
                        RtsEnable = (m_enUsbPower == EnumUsbPower.PowerOff) ? false : true;
                    }
                }
            }
            /// <summary>
            /// Set true only after Open succeeds in ReOpen; cleared by Close and at the start of
            /// every reopen attempt on a closed port.
            /// </summary>
            public bool M_bISPORT_OK { get; private set; }
            public string M_strDefaultPortName
            {
                get { return m_strDefaultPortName; }
                set { m_strDefaultPortName = value; }
            }

            /// <summary>
            /// IsEmpty == True, wenn kein Port verfügbar ist!
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    // Stays true unless the system lists at least one port and this instance is
                    // open, so a listed port that is not opened still counts as empty. Exceptions
                    // are logged together with the port list and leave the result true.
                    bool bEmpty = true;
                    string[] strPortnames = GetPorts();
                    try
                    {
                        if (strPortnames.Length > 0 && IsOpen) bEmpty = false;
                    }
                    catch (Exception ex)
                    {
                        string strA = "";
                        if (strPortnames.Length > 0)
                        {
                            strA = String.Join("; ", strPortnames) + ")";
                        }
                        mdiMPI.ClassLogFile.TraceException("frmMain.ClassSerial.IsEmpty (" + strA, ex);
                    }
                    return bEmpty;
                }
            }
            public bool IsAbort { get; set; }
            /// <summary>
            /// M_arrStructFtdiInfo is the last FTDI scan result, updated only in auto mode;
            /// M_structFtdiInfo describes the port last chosen by ReOpen.
            /// </summary>
            public ClassFtdiApi.StructFtdiInfo[] M_arrStructFtdiInfo { get; private set; }
            public ClassFtdiApi.StructFtdiInfo M_structFtdiInfo { get; private set; }
            /// <summary>
            /// Serialxx.Read() - Anzahl der RX-Frame-Errors der last n-Abfragen
            /// </summary>
            public int M_nErrCounter
            {
                get
                {
                    return m_nErrCounter;
                }
            }
            public bool IsException
            {
                get
                {
                    // True after more than cnMaxException failures with no successful write in
                    // between, counted across all instances, e.g. 11 failed writes in a row.
                    if (m_nErrCounter > cnMaxException)
                    {
                        return true;
                    }
                    return false;
                }
            }
            #endregion

            #region Function
            public bool CheckPortName(string strPortname)
            {
                // Case-insensitive through ToUpper on both sides, e.g. "com3" matches "COM3"; a
                // null argument throws.
                if (m_strDefaultPortName.ToUpper() == strPortname.ToUpper()) return true;
                return false;
            }
            /// <summary>
            /// Returns the first line containing "COM" as a case-sensitive substring, whole, so
            /// "USB-COM5" is returned as is. It looks in the static cache first, then in
            /// PortName.txt. If the file does not exist it is created with "COM1", but this call
            /// still returns "", so that default only applies from a later construction.
            /// </summary>
            private string GetPortNameIni()
            {
                string strSearchPort = "";
                int i;
                if (m_strPortNamesData != null)
                {
                    for (i = 0; i < m_strPortNamesData.Length; i++)
                    {
                        if (m_strPortNamesData[i].IndexOf("COM") != -1)
                        {
                            return m_strPortNamesData[i];
                        }
                    }
                }
                string strFilename = GetMPIWorkPath() + "PortName.txt";
                if (System.IO.File.Exists(strFilename))
                {
                    string[] strPortNamesData = System.IO.File.ReadAllLines(strFilename, Encoding.Default);
                    if (strPortNamesData.Length > 0)
                    {
                        // Cached only once the file has content, so an empty file is read again on
                        // every call.
                        m_strPortNamesData = strPortNamesData;
                        for (i = 0; i < strPortNamesData.Length; i++)
                        {
                            if (strPortNamesData[i].IndexOf("COM") != -1)
                            {
                                return strPortNamesData[i];
                            }
                        }
                    }
                }
                else System.IO.File.WriteAllText(strFilename, "COM1");
                return strSearchPort;
            }
            public static string[] GetPorts()
            {
                // Thin wrapper over the system port enumeration, returning names such as "COM3".
                return System.IO.Ports.SerialPort.GetPortNames();
            }
            /// <summary>
            /// Ermitteln, welcher COM-Port verfügbar ist
            /// </summary>
            /// <returns>Info des gefundenen COM-Ports; leer, wenn kein passender Port gefunden wurde.</returns>
            private ClassFtdiApi.StructFtdiInfo GetPortName(ClassSerialInit classSerialInit)
            {
                // Manual mode wraps the configured name with an empty FTDI name and does not check
                // that the port exists.
                if (!(classSerialInit.IsSerialAuto))
                {
                    return new ClassFtdiApi.StructFtdiInfo(classSerialInit.M_strSerialPortName, "");
                }
                else
                {
                    // Auto mode scans FTDI devices and keeps the whole result in
                    // M_arrStructFtdiInfo before choosing an entry.
                    ClassFtdiApi.StructFtdiInfo[] arrSFinfos = ClassFtdiApi.Scann2();
                    M_arrStructFtdiInfo = arrSFinfos;
                    for (int i = 0; i < arrSFinfos.Length; i++)
                    {
                        // With IsFtdiAuto the first scanned entry is taken. Otherwise the first
                        // entry is taken whose FTDI name and the configured one are both set and
                        // that CheckPort accepts; with no match a default struct is returned.
                        if (classSerialInit.IsFtdiAuto)
                        {
                            return arrSFinfos[i];
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(classSerialInit.M_strFtdiName) && !string.IsNullOrEmpty(arrSFinfos[i].M_strFtdiName))
                            {
                                if (classSerialInit.CheckPort(arrSFinfos[i]) == true)
                                {
                                    return arrSFinfos[i];
                                }
                            }
                        }
                    }
                    return new ClassFtdiApi.StructFtdiInfo();
                }
            }
            /// <summary>
            /// SerialPort öffen, wenn er nicht bereits geöffnet ist
            /// </summary>
            public bool ReOpen(ClassSerialInit classSerialInit)
            {
                // Returns true only when this call opened the port; an aborted call, an already
                // open port or a failed attempt returns false.
                bool bNewPortOpen = false;

                if (IsAbort) return false;

                // RTS is resynced on every call, even on an open port, so a power change made
                // through another instance reaches this port here.
                bool bNewRTS = (m_enUsbPower == EnumUsbPower.PowerOff) ? false : true;
                if (RtsEnable != bNewRTS) RtsEnable = bNewRTS;

                if (IsOpen==false)
                {
                    string[] strComPortList = new string[0];
                    // Each attempt on a closed port restarts error counting, which also clears
                    // IsException for all instances.
                    m_nErrCounter = 0;  // clear errorlist

                    // In auto mode the system list only decides whether to try at all; the port
                    // actually used comes from the FTDI scan in GetPortName.
                    if (classSerialInit.IsSerialAuto)
                    {
                        strComPortList = ClassSerial.GetPorts();
                    }
                    else
                    {   // use default value
                        // Manual mode always yields a one-element list, so the attempt goes ahead
                        // even if the name is not currently present.
                        strComPortList = new string[] { classSerialInit.M_strSerialPortName };
                    }
                    //  
                    try
                    {
                        if (strComPortList.Length > 0)
                        {
                            // verifiziert Versuch 2.2.3, Temporäre Version!
                            if (IsOpen == false)
                            {
                                M_bISPORT_OK = false;  // OK-Flag muss gelöscht werden!
                                string strNewPortName = "";
                                
                                if (!(classSerialInit.IsSerialAuto))
                                {                                    
                                    strNewPortName = classSerialInit.M_strSerialPortName;
                                    M_structFtdiInfo = new ClassFtdiApi.StructFtdiInfo(strNewPortName, "");
                                }
                                else
                                {
                                    var sfi = GetPortName(classSerialInit);
                                    if (sfi.IsEmpty==false)
                                    {
                                        strNewPortName = sfi.M_strComPortName;
                                        M_structFtdiInfo = sfi;
                                    }
                                }
                                // An empty name, e.g. no FTDI match, leaves the port closed; the
                                // method returns false with M_bISPORT_OK already cleared.
                                if (strNewPortName != "")
                                {
                                    PortName = strNewPortName;
                                    // Open throws when the port is missing or busy. The catch
                                    // below then leaves M_bISPORT_OK false and the method returns
                                    // false, so callers retry by calling ReOpen again.
                                    Open();

                                    M_bISPORT_OK = true;   // Port ist OK, jetzt kann geprüft werden!
                                    bNewPortOpen = true;
                                }
                            }
                        }
                        else M_bISPORT_OK = false;
                    }
                    catch (Exception)
                    {
                         M_bISPORT_OK = false;
                    }
                }
                return bNewPortOpen;
            }
            /// <summary>
            /// Write COM-Port
            /// </summary>
            public void Write(object sender, byte[] buffer, int offset, int count, bool bTrace = false)
            {
                // Writes under the static lock; trace and UART logging happen even when the port
                // is closed. On a closed port nothing is sent and no error is counted. Errors are
                // logged and not rethrown, so callers see failures only through M_nErrCounter and
                // IsException.
                string strA;
                bool bTake = false;
                Monitor.Enter(_objectTimerLockSerial, ref bTake);
                try
                {
                    if (bTrace == true)
                    {
                        strA = string.Format("ClassSerial.Write({0})", sender);
                        m_classVersuch.Write(strA, buffer, count);
                    }
                    if (m_classUartLog != null) m_classUartLog.Add("ClassSerial.Write(" + sender + ")", buffer);

                    if (IsOpen == true)
                    {
                        m_classTrace1.AddOutData("ClassSerial.Write()", (sender!=null)? sender.ToString():"null", buffer);
                        // Offset and count index into buffer; values beyond its length make
                        // base.Write throw, which ends in the generic catch and increments the
                        // counter.
                        base.Write(buffer, offset, count);
                        // A single successful write clears the failure count, so IsException only
                        // reflects consecutive failures.
                        m_nErrCounter = 0;
                    }
                }
                catch (IOException ex)
                {
                    m_nErrCounter++;
                    ClassLogFile.TraceException("ClassSerial.Write(a)", ex);
                }
                catch (Exception ex)
                {
                    m_nErrCounter++;
                    strA = "";
                    if (sender != null) strA += string.Format("sender: \"{0}\";", sender);
                    if (buffer != null) strA += string.Format("{0}; ", buffer.Length);
                    else strA += "null; ";
                    strA += string.Format("offs: {0}; count: {1}; ", offset, count);
                    ClassLogFile.TraceException("ClassSerial.Write(b)", ex);
                }
                finally
                {
                    if (bTake) Monitor.Exit(_objectTimerLockSerial);
                }
            }
            #endregion
        }
        #endregion ... class ClassSerial

        #region class ClassVM_PM_Info...
        /// <summary>
        /// Device-Parameterlist beschreiben auf den Nodes
        /// Änderung 3.13
        /// </summary>
        internal class ClassVM_PM_Info
        {
            #region class StructDevice,StructName,StructValue,StructParameter
            /// <summary>
            /// Records a node's device name, node mask and help code; private setters fix the
            /// values at construction.
            /// </summary>
            public struct StructDevice
            {
                public StructDevice(byte nNodeNumber, string strDeviceName, EnumNodeID enDeviceMask, int nHelpCode)
                    : this()
                {
                    this.nNodeNumber = nNodeNumber;
                    this.strDeviceName = strDeviceName;
                    this.enDeviceMask = enDeviceMask;
                    this.nHelpCode = nHelpCode;
                }
                public byte nNodeNumber { get; private set; }
                public string strDeviceName { get; private set; }
                public EnumNodeID enDeviceMask { get; private set; }
                public int nHelpCode { get; private set; }

                public override string ToString()
                {
                    return string.Format("Device: {0} = {1}; Node: ({2}); Help: {3};", strDeviceName, nNodeNumber, enDeviceMask, nHelpCode);
                }
            }

            public struct StructName
            {
                /// <summary>
                /// Records a value name with its help code for one node.
                /// </summary>
                public StructName(byte nNodeNumber, string strVName, int nVHelpCode) : this()
                {
                    this.nNodeNumber = nNodeNumber;
                    this.strVName = strVName;
                    this.nVHelpCode = nVHelpCode;
                }
                public byte nNodeNumber { get; private set; }
                public string strVName { get; private set; }
                public int nVHelpCode { get; private set; }

                public override string ToString()
                {
                    return string.Format("Name: {0}; Node: {1}; Help: {2};", strVName, nNodeNumber, nVHelpCode);
                }
            }
            public struct StructValue
            {
                /// <summary>
                /// Takes node and value number from a StructNodeValueNum key; the byte overload
                /// builds that key first, so both constructors fill the same fields.
                /// </summary>
                public StructValue(StructNodeValueNum structValNum, string strName, string strUnitName, int nVHelpCode) : this()
                {
                    nNodeNumber = structValNum.M_uNode;
                    nValNum = structValNum.M_uValNum;
                    this.strName = strName;
                    this.strUnitName = strUnitName;
                    this.nVHelpCode = nVHelpCode;
                }
                public StructValue(byte nNodeNumber, byte nValNum, string strName, string strUnitName, int nVHelpCode)
                    : this(new StructNodeValueNum(nNodeNumber, nValNum), strName,strUnitName, nVHelpCode) { }
                public byte nNodeNumber { get; private set; }
                public byte nValNum { get; private set; }
                public string strName { get; private set; }
                public string strUnitName { get; private set; }
                public int nVHelpCode { get; private set; }

                public override string ToString()
                {
                    return string.Format("ValuePrf: {0} ({1}); Node: {2}.{3}; Help: {4};", strName, strUnitName, nNodeNumber, nValNum, nVHelpCode);
                }
            }
            public struct StructParameter
            {
                /// <summary>
                /// Addresses a parameter by node, parameter number and value number, printed as
                /// node.par.val.
                /// </summary>
                public StructParameter(byte nNodeNumber, byte nParNum, byte nValNum, string strName, int nHelpCode)
                    : this()
                {
                    this.nNodeNumber = nNodeNumber;
                    this.nParNum = nParNum;
                    this.nValNum = nValNum;
                    this.strName = strName;
                    this.nHelpCode = nHelpCode;
                }
                public byte nNodeNumber { get; private set; }
                public byte nParNum { get; private set; }
                public byte nValNum { get; private set; }
                public string strName { get; private set; }
                public string strUnitName { get; private set; }
                public int nHelpCode { get; private set; }

                public override string ToString()
                {
                    return string.Format("ParameterPrf: {0}; Node: {1}.{2}.{3}; Help: {4};", strName,nNodeNumber,nParNum,nValNum, nHelpCode);
                }
            }
            #endregion

            /// <summary>
            /// Mixed list of the four record structs in insertion order. They are boxed as object,
            /// so each entry is a copy and later changes to the original struct do not reach the
            /// list.
            /// </summary>
            public List<Object> objList = new List<Object>();

            #region Constructor
            public ClassVM_PM_Info()
            {
            }
            #endregion

            #region Function

            public void Add(StructDevice structDevice)
            {
                objList.Add(structDevice);
            }
            public void Add(StructName structName)
            {
                objList.Add(structName);
            }
            public void Add(StructValue structValue)
            {
                objList.Add(structValue);
            }
            public void Add(StructParameter structParameter)
            {
                objList.Add(structParameter);
            }

            public void Sort()
            {
            }
            #endregion
            #region ToString
            /// <summary>
            /// One line per entry from each struct's own ToString, in insertion order; an empty
            /// list gives "".
            /// </summary>
            public override string ToString()
            {
                StringBuilder sBuilder = new StringBuilder(1024);
                int i;
                for (i = 0; i < objList.Count; i++)
                {
                    sBuilder.AppendLine(objList[i].ToString());
                }
                return sBuilder.ToString();
            }
            #endregion
        }
        #endregion ... class ClassVM_PM_Info

        #region OFFSET_PAR_PFL ...
        /// <summary>
        /// Enthält alle Konstanten für das Gerät 'VM/PM' zur Lesen von '$crParPfl', '$crParLng', 'crRmtVPrf' und 'crRmtDiag'.
        /// </summary>
        public abstract class ClassOffs
        {
            protected static int GetInt16(byte[,] DATA_FRAME, int nOffs)
            {
                // Reads a big-endian word from row 0: high byte at nOffs, low byte at nOffs+1,
                // e.g. 0x01,0x2C gives 300. The result lies in 0..65535 and is never negative.
                int nW = DATA_FRAME[0, nOffs] * 256 + DATA_FRAME[0, nOffs + 1];
                return nW;
            }
            protected static UInt16 GetUInt16(byte[,] DATA_FRAME, int nOffs)
            {
                // Same big-endian read returned as UInt16; the sum cannot exceed 65535, so Convert
                // never throws.
                UInt16 u = Convert.ToUInt16(DATA_FRAME[0, nOffs] * 256 + DATA_FRAME[0, nOffs + 1]);
                return u;
            }
            protected ClassOffs()
            {
            }
        }
        /// <summary>
        /// Byte offsets into row 0 of a parameter-description frame; two-byte fields occupy the
        /// given offset and the next one.
        /// </summary>
        public class OFFSET_PAR_PFL:ClassOffs
        {
            public const int cnADRESS_INDEX = 1;
            public const int cnIdentifier = 3;
            public const int cnParNum = 4;
            public const int cnValueNum = 5;
            public const int cnPRM_ACCLVL = 6;
            public const int cnFormatID = 7;
            public const int cnPLowerBorder = 8;
            public const int cnPUpperBorder = 10;
            public const int cnDP = 12;
            public const int cnUnitBase = 13;
            public const int cnUnitRange = 15;
            public const int cnParameterUnitNameStart = 17;
            public const int cnParameterUnitNameLen = 5;
            /// <summary>
            /// Designator and help code share offset 22, so both names refer to the same two bytes.
            /// </summary>
            public const int cnDesignator = 22;
            public const int cnHelpCode = 22;
            public const int cnTextFormat = 24;
            public const int cnParameterName = 25;
            public const int ParameterName_Len = 11;

            public static int GetPLowerBorder(byte[,] DATA_FRAME)
            {
                int n = GetInt16(DATA_FRAME, cnPLowerBorder);
                return n;
            }
            public static int GetPUpperBorder(byte[,] DATA_FRAME)
            {
                int n = GetInt16(DATA_FRAME, cnPUpperBorder);
                return n;
            }
            public static int GetUnitBase(byte[,] DATA_FRAME)
            {
                // Zero returns 0; any non-zero raw word returns raw minus 65536, e.g. 0xFFFE
                // (65534) gives -2.
                UInt16 u = GetUInt16(DATA_FRAME, cnUnitBase);
                if (u == 0) return u;
                return u - (int)(Math.Pow(2, 16));
            }
            public static int GetUnitRange(byte[,] DATA_FRAME)
            {
                int n = GetInt16(DATA_FRAME, cnUnitRange);
                return n;
            }
            public static bool GetUnitName(byte[,] DATA_FRAME, out string strText)
            {
                // A zero address byte yields false and ""; otherwise 5 bytes from offset 17 are
                // read through GetString2 and trimmed.
                if (DATA_FRAME[0, cnADRESS_INDEX] != 0)
                {
                    strText = GetString2(DATA_FRAME, cnParameterUnitNameStart, cnParameterUnitNameLen).Trim();
                    return true;
                }
                else
                {
                    strText = "";
                    return false;
                }
            }
            public static int GetDesignator(byte[,] DATA_FRAME)
            {
                int n = GetInt16(DATA_FRAME, cnDesignator);
                return n;
            }
            public static bool GetTextName(byte[,] DATA_FRAME, out string strText)
            {
                // In the text-format byte, the low 7 bits hold the length plus one and bit 7
                // doubles the result, e.g. 0x06 gives 5 and 0x86 gives 10. The name starts at
                // offset 25; a zero address or format byte yields false and "".
                if (DATA_FRAME[0, cnADRESS_INDEX] != 0 && DATA_FRAME[0, cnTextFormat] != 0)
                {
                    int nNameLength = 0;
                    if ((DATA_FRAME[0, cnTextFormat] & 0x80) == 0)
                    {
                        nNameLength = (DATA_FRAME[0, cnTextFormat] & 0x7F) - 1;
                    }
                    else
                    {
                        nNameLength = ((DATA_FRAME[0, cnTextFormat] & 0x7F) - 1) * 2;
                    }
                    strText = GetString2(DATA_FRAME, cnParameterName, nNameLength).Trim();
                    return true;
                }
                else
                {
                    strText = "";
                    return false;
                }
            }
            public OFFSET_PAR_PFL()
            {
            }
        }
        #endregion ... OFFSET_PAR_PFL

        #region OFFSET_VAL_PFL ...
        /// <summary>
        /// Offsets for value-description frames, read with the same encodings as parameter frames;
        /// cnFormat and cnSelfTimed share offset 6, and cnDesignator and cnHelpOffs share offset
        /// 19.
        /// </summary>
        public class OFFSET_VAL_PFL:ClassOffs
        {
            public const int cnAdressIndex = 1;
            public const int cnIdentifier = 3;
            public const int cnValNum = 4;
            public const int cnAccess = 5;
            public const byte cnAccessExtendedMask = 0x1;
            public const int cnFormat = 6;
            public const int cnSelfTimed = 6;
            public const int cnSourceNodeNum = 7;
            public const int cnSourceValNum = 8;
            public const int cnDP = 9;
            public const int cnUnitBase = 10;
            public const int cnUnitRange = 12;
            public const int cnValueUnitNameStart = 14;
            public const int cnValueUnitNameLen = 5;
            public const int cnDesignator = 19;
            public const int cnHelpOffs = 19;
            public const int cnTextFormat = 21;
            public const int cnValueName_Start = 22;


            public static int GetUnitBase(byte[,] DATA_FRAME)
            {
                // Same rule as for parameter frames: zero stays 0, any other word becomes raw
                // minus 65536.
                UInt16 u = GetUInt16(DATA_FRAME, cnUnitBase);
                if (u == 0) return u;
                return u - (int)(Math.Pow(2, 16));
            }
            public static int GetUnitRange(byte[,] DATA_FRAME)
            {
                return GetInt16(DATA_FRAME, cnUnitRange);
            }
            public static bool GetUnitName(byte[,] aData, out string strUnitName)
            {
                // A zero address byte yields false and ""; otherwise the 5-byte unit name at
                // offset 14 is trimmed.
                if (aData[0, cnAdressIndex] != 0)
                {
                    strUnitName = GetString2(aData, cnValueUnitNameStart, cnValueUnitNameLen).Trim();
                    return true;
                }
                else
                {
                    strUnitName = "";
                    return false;
                }
            }

            public static int GetDesignator(byte[,] DATA_FRAME)
            {
                int n = GetInt16(DATA_FRAME, cnDesignator);
                return n;
            }
            public static bool GetValueName(byte[,] DATA_FRAME, out string strValueName)
            {
                // Same length coding as GetTextName, e.g. format 0x84 gives 6, with the name
                // starting at offset 22.
                if (DATA_FRAME[0, cnAdressIndex] != 0 && DATA_FRAME[0, cnTextFormat] != 0)
                {
                    int nNameLength = 0;
                    if ((DATA_FRAME[0, cnTextFormat] & 0x80) == 0)
                    {
                        nNameLength = (DATA_FRAME[0, cnTextFormat] & 0x7F) - 1;
                    }
                    else
                    {
                        nNameLength = ((DATA_FRAME[0, cnTextFormat] & 0x7F) - 1) * 2;
                    }
                    strValueName = GetString2(DATA_FRAME, cnValueName_Start, nNameLength).Trim();
                    return true;
                }
                else
                {
                    strValueName = "";
                    return false;
                }
            }
            public OFFSET_VAL_PFL()
            {
            }
        }
        #endregion ... OFFSET_VAL_PFL

        #region OFFSET_PAR_DATA ...
        /// <summary>
        /// Offsets for parameter-data frames: data word at 5, magnitude word at 7, status byte at 9
        /// and length-coded text from 11.
        /// </summary>
        public class OFFSET_PAR_DATA:ClassOffs
        {
            public const int cnAdressIndex = 1;
            public const int cnIdentifier = 3;
            public const int cnParNum = 4;
            public const int cnPrnData = 5;
            public const int cnDataMag = 7;
            public const int cnPrnStatus = 9;
            public const int cnTextFormat = 10;
            public const int cnLanguageName_Start = 11;


            public static int GetPrnDat(byte[,] DATA_FRAME)
            {
                int n = GetInt16(DATA_FRAME, cnPrnData);
                return n;
            }
            public static int GetDataMag(byte[,] DATA_FRAME)
            {
                int nw = GetInt16(DATA_FRAME, cnDataMag);
                return nw;
            }
            public static bool GetText(byte[,] DATA_FRAME, out string strText)
            {
                // Same length rule as the description frames, with the text starting at offset 11.
                if (DATA_FRAME[0, cnAdressIndex] != 0 && DATA_FRAME[0, cnTextFormat] != 0)
                {
                    int nNameLength = 0;
                    if ((DATA_FRAME[0, cnTextFormat] & 0x80) == 0)
                    {
                        nNameLength = (DATA_FRAME[0, cnTextFormat] & 0x7F) - 1;
                    }
                    else
                    {
                        nNameLength = ((DATA_FRAME[0, cnTextFormat] & 0x7F) - 1) * 2;
                    }
                    strText = GetString2(DATA_FRAME, cnLanguageName_Start, nNameLength).Trim();
                    return true;
                }
                else
                {
                    strText = "";
                    return false;
                }
            }
            public OFFSET_PAR_DATA()
            {
            }
        }
        #endregion ... OFFSET_PAR_DATA

        #region OFFSET_VAL_DATA ...
        /// <summary>
        /// Offsets for value-data frames: magnitude at 5 and status at 7, both read as unsigned
        /// big-endian words.
        /// </summary>
        public class OFFSET_VAL_DATA:ClassOffs
        {
            public const int cnAdressIndex = 1;
            public const int cnIdentifier = 3;
            public const int cnValNum = 4;
            public const int cnValMag = 5;
            public const int cnValStatus = 7;

            public static int GetValMagt(byte[,] DATA_FRAME)
            {
                int nw = GetInt16(DATA_FRAME, cnValMag);
                return nw;
            }

            public static int GetValStatus(byte[,] DATA_FRAME)
            {
                int nw = GetInt16(DATA_FRAME, cnValStatus);
                return nw;
            }
            public OFFSET_VAL_DATA()
            {
            }
        }
        #endregion ... OFFSET_VAL_DATA

        #region StructParameterCoding...
        /// <summary>
        /// Parameter-Beschreibung für die Parameterliste '$ParPfl'
        /// </summary>
        struct StructParameterCoding
        {
            public EnumParStatus m_enPRM_STATUS;
            public bool IsEdit
            {
                get
                {
                    // Masks only the IsEdit bit; Convert.ToBoolean gives true for any non-zero
                    // result, so other status bits do not matter.
                    bool b = Convert.ToBoolean(m_enPRM_STATUS & EnumParStatus.IsEdit);
                    return b;
                }
            }
        }
        #endregion ... StructParameterCoding

        #region ClassWaiting ...
        /// <summary>
        /// Klasse zum verwaltet, der Aktenen- und InAktiven-Nodes.
        /// Speichert die verwendeten Nodes:
        ///     Werte und Paramerter-Adressen (NodeNumber, Adresse, Range)
        /// </summary>
        class ClassWaiting
        {
            public struct StructReq
            {
                /// <summary>
                /// Waiting is stored offset by one, so a default struct reads -1, meaning never
                /// requested.
                /// </summary>
                int m_Waiting;
                int m_Length;
                public int Waiting
                {
                    get
                    {
                        return m_Waiting - 1;
                    }
                    set
                    {
                        m_Waiting = value + 1;
                    }
                }
                public int M_uLength
                {
                    get
                    {
                        return m_Length;
                    }
                    // Setting the length also sets Waiting to length+1 and Requested to true, e.g.
                    // length 4 gives Waiting 5 (stored 6); even setting 0 marks Requested with
                    // Waiting 1.
                    set
                    {
                        m_Length = value;
                        Waiting = m_Length + 1;
                        Requested = true;
                    }
                }
                public bool Requested { get; set; }

                public override string ToString()
                {
                    return string.Format("Waiting: {0}; M_uLength: {1}; Request: {2}", Waiting, M_uLength, Requested);
                }
            }

            const int cnTimeout = 1;

            /// <summary>
            /// Count-Status für Alive-Request des Nodes                
            /// </summary>
            public enum EnumCounterStatus
            {
                Empty = -1,
                Start = 0,
                TimeOut3 = 1,
                TimeOut9 = 2
            }

            /// <summary>
            /// Timeout-Status für Alive-Request des Nodes
            /// </summary>
            [FlagsAttribute]
            public enum EnumTimeoutStatus
            {
                Empty = 0x0,
                Connected = 0x1,
                Timeout3 = 0x2,
                Timeout9 = 0x4,
            }
            /// <summary>
            /// Enthält die Adressen-/Wert-Anforderungs-Verwaltung.
            /// </summary>
            public struct StructNodeWaiting
            {
                /// <summary>
                /// Thresholds on M_nAliveCounter: above 1 adds Timeout3, above 3 adds Timeout9.
                /// </summary>
                const int cnTimeout3s = 1, cnTimeout9s = 3;
                /// <summary>
                /// Request-Values
                /// </summary>
                public StructReq Values;
                /// <summary>
                /// Request-Parameters-Addressen
                /// </summary>
                public StructReq Parameters;

                /// <summary>
                /// Counter zum warten bis 9 Sekunden, bis ein herbeigeholter Wert wieder herbeigeholt werden darf.                
                /// </summary>
                int m_nAliveCounter;

                public bool IsNodeNumber
                {
                    get
                    {
                        // True once either list has a non-zero length; Remove clears both.
                        if (Values.M_uLength > 0 || Parameters.M_uLength > 0) return true;
                        return false;
                    }
                }

                public int M_nAliveCounter
                {
                    get
                    {
                        // Raw counter minus one: a default struct gives -1 (never pinged), and
                        // Reset makes it 0.
                        return m_nAliveCounter - 1;
                    }
                }

                public mdiMPI.ClassWaiting.EnumCounterStatus M_enCounterStatus
                {
                    get
                    {
                        // Flags accumulate as the counter grows, so the most severe one is tested
                        // first; e.g. 4 carries Connected|Timeout3|Timeout9 and reports TimeOut9.
                        EnumTimeoutStatus uStatus = this.GetTimeoutStatus;
                        if ((int)(uStatus & EnumTimeoutStatus.Timeout9) > 0) return EnumCounterStatus.TimeOut9;
                        if ((int)(uStatus & EnumTimeoutStatus.Timeout3) > 0) return EnumCounterStatus.TimeOut3;
                        if ((int)(uStatus & EnumTimeoutStatus.Connected) > 0) return EnumCounterStatus.Start;
                        return EnumCounterStatus.Empty;
                    }
                }

                public EnumTimeoutStatus GetTimeoutStatus
                {
                    get
                    {
                        EnumTimeoutStatus uStatus = EnumTimeoutStatus.Empty;
                        // Trace after Reset: 0 gives Connected, 2 adds Timeout3, 4 adds Timeout9.
                        if (M_nAliveCounter > -1) uStatus = uStatus | EnumTimeoutStatus.Connected;
                        if (M_nAliveCounter > cnTimeout3s) uStatus = uStatus | EnumTimeoutStatus.Timeout3;
                        if (M_nAliveCounter > cnTimeout9s) uStatus = uStatus | EnumTimeoutStatus.Timeout9;
                        return uStatus;
                    }
                }

                public int GetAliveCounter()
                {
                    return this.M_nAliveCounter;
                }
                public int Increment()
                {
                    // Counts only for pinged nodes and returns the raw value before the step; an
                    // unpinged node stays at -1 and returns -1. The struct lives in an array, so
                    // callers must call Node[i].Increment() on the element itself; a copy would
                    // lose the step.
                    if (M_nAliveCounter >= 0)
                    {
                        return m_nAliveCounter++;
                    }
                    else return M_nAliveCounter;
                }
                public void Reset()
                {
                    // Restarts after a ping: M_nAliveCounter becomes 0 and the status Start.
                    m_nAliveCounter = 1;
                }

                public void Remove()
                {
                    // Clears both lengths but not the alive counter, so the node keeps its
                    // connection status; through the StructReq setter Requested becomes true with
                    // Waiting 1.
                    Values.M_uLength = 0;
                    Parameters.M_uLength = 0;
                }

                public override string ToString()
                {
                    return string.Format("Node: {0}, {1} {2}; ValuePrf: {3}; ParameterPrf {4};", IsNodeNumber, M_enCounterStatus, M_nAliveCounter,Values,Parameters);
                }
            }

            /// <summary>
            /// Cursor of the round-robin node scan, advanced by GetNextNode; Reset does not clear
            /// it.
            /// </summary>
            public byte m_NodeScanCurrentNode;

            /// <summary>
            /// (64 byte - 64 byte = 128 byte)
            /// </summary>
            public StructNodeWaiting[] Node;

            public ClassWaiting()
            {
                // Eight slots; the index equals the node number and the bit position used in
                // M_enNodeID2.
                Node = new StructNodeWaiting[8];
                Reset("constructor->ClassWaiting()");
            }

            public void Reset(object sender)
            {
                // Clears the mask and replaces every slot with a default struct, so all nodes read
                // as unpinged (-1) with zero lengths.
                M_enNodeID = (EnumNodeID)0;
                for(int i=0;i<8;i++) Node[i] = new StructNodeWaiting();
            }


            public void Remove(StructNode structNode)
            {
                // Out-of-range node numbers are ignored. The bit cleared comes from
                // structNode.M_enNodeID, not from the number, so both must describe the same node.
                if (structNode.M_uNode >= 0 && structNode.M_uNode < Node.Length)
                {
                    Node[structNode.M_uNode].Remove();
                    // The byte casts limit the mask to eight nodes; the complement clears only the
                    // given node's bits.
                    M_enNodeID = (EnumNodeID)((byte)M_enNodeID & (byte)(~(byte)structNode.M_enNodeID));
                }
            }


            public EnumNodeID M_enNodeID { get; private set; }
            public bool SetPing(StructNode structNode)
            {
                // Always restarts the node's alive counter. It returns true only when the node's
                // bit was not yet in the mask, so a first ping returns true and repeats return
                // false. The slot is indexed without a range check, so a node number of 8 or more
                // throws.
                mdiMPI.m_classTrace1.Add("frmMain.ClassWaiting.SetPing()",string.Format("{0} => Reset()",structNode));
                Node[structNode.M_uNode].Reset();
                if (((byte)M_enNodeID & (byte)structNode.M_enNodeID) == 0)
                {
                    M_enNodeID = (EnumNodeID)((byte)M_enNodeID | (byte)structNode.M_enNodeID);
                    return true;
                }
                else return false;
            }
            public EnumNodeID M_enNodeID2
            {
                get
                {
                    // Recomputed from the slots rather than from pings: bit i is set when node i
                    // has any non-zero length, e.g. lengths only on nodes 0 and 3 give 0x09.
                    EnumNodeID enID = (EnumNodeID)0;
                    for (int i = 0; i < 8; i++)
                    {
                        if (Node[i].IsNodeNumber) enID = (EnumNodeID)((byte)enID | (1 << i));
                    }
                    return enID;
                }
            }

            public int[] GetUnknownNodes()
            {
                List<int> listNodes = new List<int>();
                for(int n=0;n<8;n++)
                {
                    if (Node[n].IsNodeNumber)
                    {
                        // Lists nodes with one list known and the other still at zero length;
                        // nodes with neither or both are left out.
                        if (Node[n].Values.M_uLength == 0 || Node[n].Parameters.M_uLength == 0) listNodes.Add(n);
                    }
                }
                return listNodes.ToArray();
            }

            public byte GetNextNode()
            {
                // Pre-increments and wraps at 8: cursor 7 gives 0 and cursor 0 gives 1, so after
                // construction the first call returns 1 and node 0 comes only after wrapping.
                byte uNode = ++m_NodeScanCurrentNode;
                if (m_NodeScanCurrentNode >= 8)
                {
                    m_NodeScanCurrentNode = 0;
                    uNode = m_NodeScanCurrentNode;
                }
                return uNode;
            }

            public override string ToString()
            {
                // One line per slot, in index order, with the slot's own ToString.
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < Node.Length; i++)
                {
                    sBuilder.AppendFormat("Node[{0}]: {1}\r\n", i, Node[i]);
                }
                return sBuilder.ToString();
            }
        }
        #endregion ... ClassWaiting
        #endregion
    }
}

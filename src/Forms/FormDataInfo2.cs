/*
 * Reads data from the selected nodes, step by step: the value and parameter counts, then the value
 * and parameter profiles, then the parameter data, and on request the default values and selection
 * lists. It turns the result into a DataSet for export and printing. A 20 ms timer drives the
 * scan. On each tick it gives up a timed-out request, builds the next step once the queue is
 * finished, sends at most one request through the OnScan* events and updates the progress display.
 * Replies reach updateTree, which moves them onto the UI thread and matches them against the
 * single pending request in ClassScanQueue. Results collect in the length arrays and the three
 * dictionaries keyed by node and parameter number, which GetDataSet and GetParameterData read
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CALDAZA;

namespace MPI
{
    #region class ClassScanQueue...
    /// <summary>
    /// Anfragen an die Nodes der Reihe nach: eine Anfrage bleibt offen, bis ihre Antwort kommt
    /// oder die Zeit abläuft (dann einmal wiederholt, danach übersprungen).
    /// </summary>
    internal class ClassScanQueue
    {
        #region class ClassScanJob...
        /// <summary>
        /// Eine Anfrage: erwartete Antwort (Identifier), Node und Wert- bzw. Parameternummer
        /// </summary>
        public class ClassScanJob
        {
            /// <summary>
            /// Stores the expected reply identifier, the node and the value or parameter number.
            /// The number is kept as a byte, so only 0 to 255 keep their value.
            /// </summary>
            public ClassScanJob(EnumIdentifierID enReply, StructNode structNode, int nNum)
            {
                M_enReply = enReply;
                M_structNode = structNode;
                M_uNum = (byte)nNum;
            }

            public EnumIdentifierID M_enReply { get; private set; }
            public StructNode M_structNode { get; private set; }
            public byte M_uNum { get; private set; }
            /// <summary>
            /// Both properties build a new key from node and number on each access, so one job type
            /// can serve as a value request or a parameter request depending on the step.
            /// </summary>
            public StructNodeValueNum M_structNodeValueNum { get { return new StructNodeValueNum(M_structNode, M_uNum); } }
            public StructNodeParameterNum M_structNodeParameterNum { get { return new StructNodeParameterNum(M_structNode, M_uNum); } }

            /// <summary>Listen-Scan und Rücksetzen: der Wert, der im Edit-Modus gesendet wird</summary>
            public UInt32 m_uPrmData;
            /// <summary>nach Standardwert bzw. Liste: setzt den Edit-Puffer auf den aktuellen Wert zurück</summary>
            public bool m_bRestore;

            /// <summary>
            /// Used in the ScanFailed log line; reply DATA_PRM for node 3, number 12 gives
            /// "DATA_PRM [3.12]".
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} [{1}.{2}]", M_enReply, M_structNode.M_uNode, M_uNum);
            }
        }
        #endregion

        #region Declaration
        /// <summary>
        /// Time after a send before the request counts as unanswered. With cnMaxTries = 2, a
        /// request that gets no reply is sent twice and given up after about 2 x 600 ms.
        /// </summary>
        public const int cnTimeout = 600;     // ms: READ_TIMEOUT + Reserve
        /// <summary>
        /// Total sends per request, the first one included. CheckTimeout gives up only after this
        /// many sends have timed out.
        /// </summary>
        private const int cnMaxTries = 2;
        private readonly List<ClassScanJob> m_listJobs = new List<ClassScanJob>();
        /// <summary>
        /// Position of the current job. Jobs before it are done, either answered or given up, so
        /// the list is only walked forward.
        /// </summary>
        private int m_nIndex;
        private int m_nTries;
        /// <summary>
        /// True between a send and its reply or final timeout. While it is set, GetNextSend only
        /// resends after cnTimeout.
        /// </summary>
        private bool m_bPending;
        /// <summary>
        /// Reset on each retry, so the timeout counts from the latest send.
        /// </summary>
        private DateTime m_dtSend;
        #endregion

        #region Properties
        public int M_nCount { get { return m_listJobs.Count; } }
        public int M_nIndex { get { return m_nIndex; } }
        /// <summary>
        /// Ready only when nothing is pending and the index has passed the end. An empty queue is
        /// ready at once, which lets NextStep pass over steps without requests.
        /// </summary>
        public bool IsReady { get { return !m_bPending && m_nIndex >= m_listJobs.Count; } }
        /// <summary>
        /// Null once every job is done; ShowProgress then shows an empty info line.
        /// </summary>
        public ClassScanJob M_classScanJob { get { return m_nIndex < m_listJobs.Count ? m_listJobs[m_nIndex] : null; } }
        private bool IsTimeout { get { return (DateTime.Now - m_dtSend).TotalMilliseconds >= cnTimeout; } }
        #endregion

        #region Methodes
        public void Clear()
        {
            // NextStep calls this before building each step, so jobs from an earlier step never
            // mix with new ones.
            m_listJobs.Clear();
            m_nIndex = 0;
            m_nTries = 0;
            m_bPending = false;
        }

        public void Add(ClassScanJob classScanJob)
        {
            m_listJobs.Add(classScanJob);
        }

        /// <summary>
        /// liefert die offene Anfrage, wenn Zeit und Wiederholungen abgelaufen sind (sie gilt dann als erledigt)
        /// </summary>
        public ClassScanJob CheckTimeout()
        {
            // Gives up only when a request is pending, its last send is at least cnTimeout old,
            // and it has been sent cnMaxTries times. After the first timeout, GetNextSend resends
            // it instead.
            if (!m_bPending || !IsTimeout || m_nTries < cnMaxTries)
            {
                return null;
            }
            // The job is taken before Next() moves the index, so the caller receives the abandoned
            // request itself.
            ClassScanJob classScanJob = m_listJobs[m_nIndex];
            Next();
            return classScanJob;
        }

        /// <summary>
        /// liefert die Anfrage, die jetzt (erneut) zu senden ist, sonst null
        /// </summary>
        public ClassScanJob GetNextSend()
        {
            // Nothing is sent while the pending request is still within its time, or when all jobs
            // are done. A pending request past its time is sent again here.
            if ((m_bPending && !IsTimeout) || m_nIndex >= m_listJobs.Count)
            {
                return null;
            }
            m_bPending = true;
            // Counts this send toward cnMaxTries. Only Next() clears the count, so a retry makes
            // it 2.
            m_nTries++;
            m_dtSend = DateTime.Now;
            return m_listJobs[m_nIndex];
        }

        /// <summary>
        /// Antwort auf die offene Anfrage? Dann ist sie erledigt und wird zurückgegeben.
        /// </summary>
        public ClassScanJob Match(EnumIdentifierID enReply, StructNode structNode, byte uNum)
        {
            // With no pending request every frame is ignored, including late replies to requests
            // already given up.
            if (!m_bPending)
            {
                return null;
            }
            ClassScanJob classScanJob = m_listJobs[m_nIndex];
            // The reply must match the identifier, node number and value or parameter number of
            // the current job. Any other frame leaves the request pending.
            if (classScanJob.M_enReply != enReply || classScanJob.M_structNode.M_uNode != structNode.M_uNode || classScanJob.M_uNum != uNum)
            {
                return null;
            }
            Next();
            return classScanJob;
        }

        /// <summary>
        /// entfernt noch nicht gesendete Anfragen
        /// </summary>
        public void Skip(Predicate<ClassScanJob> match)
        {
            // A pending job is kept, because its reply may still arrive. Right after CheckTimeout
            // nothing is pending, so the search starts at the new current index.
            int nStart = m_bPending ? m_nIndex + 1 : m_nIndex;
            // Walks backwards so that RemoveAt does not shift entries that are still to be
            // checked.
            for (int i = m_listJobs.Count - 1; i >= nStart; i--)
            {
                if (match(m_listJobs[i]))
                {
                    m_listJobs.RemoveAt(i);
                }
            }
        }

        private void Next()
        {
            // Marks the current job done and resets the try count. The index may then equal the
            // count, which IsReady treats as finished.
            m_bPending = false;
            m_nTries = 0;
            m_nIndex++;
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Datenverarbeitung für Export und Druck: liest von den gewählten Nodes die Längen, alle Wert- und
    /// Parameterprofile, die Parameterdaten und auf Wunsch die Standardwerte und die Auswahllisten ein.
    /// Solange das Fenster offen ist, gibt das Hauptfenster jeden empfangenen Frame an updateTree() weiter.
    /// Die Anfragen selbst sendet das Hauptfenster über die OnScan*-Ereignisse.
    /// </summary>
    public class FormDataInfo2 : Form
    {
        #region Enumerator
        /// <summary>
        /// The options can be combined; ScanPrmDataList | ScanDefPrnData = 0x03 reads both the
        /// defaults and the lists.
        /// </summary>
        [Flags]
        public enum EnumScanOption
        {
            Default = 0x00,
            ScanPrmDataList = 0x01,      // Auswahllisten der Parameter (über den Edit-Modus)
            ScanDefPrnData = 0x02,       // Standardwerte der Parameter
        }

        /// <summary>
        /// The order matters: NextStep moves on by incrementing, ShowProgress computes the
        /// percentage from the numeric value, and Start (0) and Ready (7) frame the six working
        /// steps.
        /// </summary>
        private enum EnumScanStep
        {
            Start,
            Length,
            ValuePrf,
            ParameterPrf,
            ParameterData,
            DefaultData,
            ListData,
            Ready
        }
        #endregion

        #region Delegates, Events
        /// <summary>
        /// The handlers receive only node and number (plus a value for edit mode); sending the
        /// actual request is left to the subscriber.
        /// </summary>
        public delegate void OnScanValueNumHandler(object sender, StructNodeValueNum structNodeValueNum);
        public delegate void OnScanParameterNumHandler(object sender, StructNodeParameterNum structNodeParameterNum);
        public delegate void OnScanEditParameterDataHandler(object sender, StructNodeParameterNum structNodeParameterNum, UInt32 uPrmData);
        public delegate void OnScanValueDataHandler(object sender, StructNodeValueNum structNodeValueNum);
        public delegate void OnScanParameterDataHandler(object sender, StructNodeParameterNum structNodeParameterNum);
        public delegate void OnScanDefaultParameterNumHandler(object sender, StructNodeParameterNum structNodeParameterNum);

        /// <summary>Wertprofil anfragen (REQ_VAL_PFL)</summary>
        public event OnScanValueNumHandler OnScanValueNum;
        /// <summary>Parameterprofil anfragen (REQ_PRM_PFL)</summary>
        public event OnScanParameterNumHandler OnScanParameterNum;
        /// <summary>Wert im Edit-Modus senden, die Antwort trägt den Text dazu (EDIT_PRM)</summary>
        public event OnScanEditParameterDataHandler OnScanEditParameterData;
        /// <summary>Wertdaten anfragen (REQ_VAL)</summary>
        public event OnScanValueDataHandler OnScanValueData;
        /// <summary>Parameterdaten anfragen (REQ_PRM)</summary>
        public event OnScanParameterDataHandler OnScanParameterData;
        /// <summary>Standardwert eines Parameters anfragen (EDIT_RST_DFLT, die Antwort trägt den Standardwert)</summary>
        public event OnScanDefaultParameterNumHandler OnScanDefaultParameterNum;
        #endregion

        #region Declaration
        /// <summary>
        /// Upper bound on list size: AddListJobs sends at most 256 values per parameter.
        /// </summary>
        private const int cnMaxListEntries = 256;
        /// <summary>
        /// Number of working steps, Length through ListData, which is 6; used as the divisor in
        /// ShowProgress.
        /// </summary>
        private const int cnStepCount = (int)EnumScanStep.Ready - 1;

        /// <summary>
        /// Value and parameter profiles received during the scan are written into this matrix.
        /// Profiles already present are not requested again.
        /// </summary>
        public CMatrix m_cMatrix;

        private readonly EnumScanOption m_enScanOption;
        private readonly StructNode[] m_arrStructNode;
        private readonly StructLanguage m_enLanguage;
        private readonly EnumModeLevel m_enModeLevel;
        private readonly ClassScanQueue m_classScanQueue = new ClassScanQueue();
        private EnumScanStep m_enScanStep = EnumScanStep.Start;
        /// <summary>
        /// Re-entry guard for timerScan_Tick, cleared in its finally block.
        /// </summary>
        private bool m_bTick = false;

        /// <summary>
        /// Counts per node number from the Length step. They stay zero until a reply arrives, so a
        /// node that never answers gets no profile or data requests.
        /// </summary>
        private readonly int[] m_arrValueLength = new int[CMatrix.cnNUM_OF_NODES];
        private readonly int[] m_arrParameterLength = new int[CMatrix.cnNUM_OF_NODES];
        /// <summary>
        /// Current value per parameter from the ParameterData step. Its keys decide which
        /// parameters the later steps and GetDataSet handle.
        /// </summary>
        private readonly Dictionary<StructNodeParameterNum, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData> m_dicPrmData =
            new Dictionary<StructNodeParameterNum, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData>();
        /// <summary>
        /// Filled only when ScanDefPrnData is set.
        /// </summary>
        private readonly Dictionary<StructNodeParameterNum, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData> m_dicDefPrmData =
            new Dictionary<StructNodeParameterNum, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData>();
        /// <summary>
        /// Selection list per parameter, in the order the values were sent. A list is removed again
        /// when one of its values goes unanswered.
        /// </summary>
        private readonly Dictionary<StructNodeParameterNum, List<StructShowData>> m_dicListPrmData =
            new Dictionary<StructNodeParameterNum, List<StructShowData>>();

        private readonly Label labelStep = new Label();
        private readonly Label labelInfo = new Label();
        private readonly ProgressBar progressBar1 = new ProgressBar();
        private readonly Button buttonCancel = new Button();
        private readonly Timer timerScan = new Timer();
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the node list from enNodeID and lays out the dialog; the scan itself starts only
        /// when the form is shown.
        /// </summary>
        public FormDataInfo2(string strWindowsText, EnumScanOption enScanOption, EnumNodeID enNodeID, CMatrix cMatrix, DataSet dataSet,
            StructLanguage enLanguage, EnumModeLevel enModeLevel, object objSender)
        {
            // Without a matrix a new one is used, so every profile has to be requested.
            m_cMatrix = cMatrix != null ? cMatrix : new CMatrix();
            m_enScanOption = enScanOption;
            m_arrStructNode = ClassNodeID.GetStructNodeIDs(enNodeID);
            m_enLanguage = enLanguage;
            m_enModeLevel = enModeLevel;

            Text = strWindowsText;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 130);

            labelStep.Location = new Point(12, 12);
            labelStep.Size = new Size(356, 20);
            progressBar1.Location = new Point(12, 38);
            progressBar1.Size = new Size(356, 20);
            progressBar1.Minimum = 0;
            progressBar1.Maximum = 100;
            labelInfo.Location = new Point(12, 64);
            labelInfo.Size = new Size(356, 20);
            buttonCancel.Text = GetText("Cancel");
            buttonCancel.Location = new Point(293, 96);
            buttonCancel.Size = new Size(75, 24);
            buttonCancel.DialogResult = DialogResult.Cancel;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { labelStep, progressBar1, labelInfo, buttonCancel });

            // The timer starts only in OnShown, so no request goes out before the window is
            // visible. Ticking every 20 ms sets the pace of sending and timeout checks.
            timerScan.Interval = 20;
            timerScan.Tick += new EventHandler(timerScan_Tick);
        }
        #endregion

        #region Form
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            timerScan.Start();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Stopping first keeps a tick from sending further requests while the form closes,
            // including on Cancel.
            timerScan.Stop();
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timerScan.Dispose();
            }
            base.Dispose(disposing);
        }

        private string GetText(string strText)
        {
            return ClassLanguageString.GetLanguageString(m_enLanguage, strText);
        }
        #endregion

        #region Public
        /// <summary>
        /// Empfangene Frames (vom Hauptfenster, solange dieses Fenster offen ist)
        /// </summary>
        public void updateTree(object sender, byte[,] DataFromSc)
        {
            // Frames may arrive on another thread. BeginInvoke queues the call onto the UI thread
            // without waiting, so the queue and the dictionaries are only touched there, as in the
            // timer ticks.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<object, byte[,]>(updateTree), sender, DataFromSc);
                return;
            }
            // Null frames and frames with address byte 0 are dropped.
            if (DataFromSc == null || DataFromSc[0, CMatrix.cnOffAdress] == 0)
            {
                return;
            }
            try
            {
                // Decoding works on a copy of the frame rather than on the caller's array.
                byte[,] frame = (byte[,])DataFromSc.Clone();
                // Identifier and node both come from the identifier byte. Byte 4 holds the value
                // or parameter number that Match compares.
                EnumIdentifierID enIdentifierID = StructNode.GetIdentifierID(frame[0, CMatrix.cnOffIdentifier]);
                StructNode structNode = StructNode.GetNodeID(frame[0, CMatrix.cnOffIdentifier]);
                byte uNum = frame[0, 4];
                switch (enIdentifierID)
                {
                    case EnumIdentifierID.DATA_VAL_PFL:
                        // Profiles are stored in the matrix whether or not they answer the pending
                        // request; Match only advances the queue when they do.
                        m_cMatrix.m_classVM.Update(frame);
                        m_classScanQueue.Match(enIdentifierID, structNode, uNum);
                        break;
                    case EnumIdentifierID.DATA_PRM_PFL:
                        m_cMatrix.m_classPM.Update(frame);
                        m_classScanQueue.Match(enIdentifierID, structNode, uNum);
                        break;
                    case EnumIdentifierID.DATA_PRM:
                        // Parameter data are used only as the answer to the pending job.
                        // SetParameterData then decides, by step, what the value means.
                        ClassScanQueue.ClassScanJob classScanJob = m_classScanQueue.Match(enIdentifierID, structNode, uNum);
                        if (classScanJob != null)
                        {
                            SetParameterData(classScanJob, new CMatrix.ClassTransfer.ClassParameterCoding_ParameterData(frame));
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so one bad frame does not end the scan.
                mdiMPI.ClassLogFile.TraceException("FormDataInfo2.updateTree()", ex);
            }
        }

        /// <summary>
        /// die eingelesenen Parameterdaten
        /// </summary>
        public void GetParameterData(out Dictionary<StructNodeParameterNum, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData> dicPrmData)
        {
            // A new dictionary with the same entries: adding to or removing from it leaves the
            // form's collection unchanged, but the data objects are the same ones.
            dicPrmData = new Dictionary<StructNodeParameterNum, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData>(m_dicPrmData);
        }

        /// <summary>
        /// Tabellen der Matrix (Device, Module, ValuePrf, ParameterPrf) und dazu die Tabelle ParameterData
        /// mit den eingelesenen Daten, Standardwerten und Auswahllisten
        /// </summary>
        public DataSet GetDataSet(EnumModeLevel enModeLevel)
        {
            // Starts from the matrix tables and adds a ParameterData table with one row per
            // parameter that was read.
            DataSet dsMatrix = m_cMatrix.GetDataSet(enModeLevel);
            DataTable dTabPrmData = dsMatrix.Tables.Add(EnumNodeTyp.ParameterData.ToString());
            dTabPrmData.Columns.Add(EnumTabPrmDataListName.StructNodePath.ToString(), typeof(StructNodePath));
            dTabPrmData.Columns.Add(EnumTabPrmDataListName.StructNodeParameterNum.ToString(), typeof(StructNodeParameterNum));
            dTabPrmData.Columns.Add(EnumTabPrmDataListName.ClassParameterCoding_ParameterData.ToString(), typeof(CMatrix.ClassTransfer.ClassParameterCoding_ParameterData));
            dTabPrmData.Columns.Add(EnumTabPrmDataListName.ClassDP2.ToString(), typeof(ClassDP));
            dTabPrmData.Columns.Add(EnumTabPrmDataListName.ClassUnitRangeBase2.ToString(), typeof(ClassUnitRangeBase));
            dTabPrmData.Columns.Add(EnumTabPrmDataListName.ShowPrnData.ToString(), typeof(StructShowData));
            dTabPrmData.Columns.Add(EnumTabPrmDataListName.ShowDefPrnData.ToString(), typeof(StructShowData));
            dTabPrmData.Columns.Add(EnumTabPrmDataListName.ShowListPrnData.ToString(), typeof(StructShowData[]));

            var sortedKeys = m_dicPrmData.Keys.OrderBy(p => p.M_uNode).ThenBy(p => p.M_uParNum);
            foreach (StructNodeParameterNum structNodeParameterNum in sortedKeys)
            {
                CMatrix.ClassTransfer.ClassParameterProfile classPP;
                StructNodePath structNodePath;
                // Skips parameters whose profile is missing, whose profile fails the mode level
                // check, or that have no path in the matrix.
                if (!m_cMatrix.m_classPM.GetData(structNodeParameterNum, out classPP) || !classPP.Check(enModeLevel)
                    || !m_cMatrix.GetData(structNodeParameterNum, out structNodePath))
                {
                    continue;
                }
                CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classPrmData = m_dicPrmData[structNodeParameterNum];
                StructShowData structShowData;
                ClassDP classDP;
                ClassUnitRangeBase classUnitRangeBase;
                // Converts the raw data into display text, decimal point and unit range through
                // the matrix.
                m_cMatrix.CalculatedData(classPrmData, out structShowData, out classDP, out classUnitRangeBase);

                // ohne Standardwert: leer, aber mit der Einheit
                StructShowData structShowDefData = new StructShowData("", structShowData.M_strUnit);
                CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classDefData;
                if (m_dicDefPrmData.TryGetValue(structNodeParameterNum, out classDefData))
                {
                    m_cMatrix.CalculatedData(classDefData, out structShowDefData);
                }

                List<StructShowData> listShowData;
                // Parameters without a list, or whose list was dropped after a missing reply, get
                // an empty array.
                StructShowData[] arrShowListData = m_dicListPrmData.TryGetValue(structNodeParameterNum, out listShowData)
                    ? listShowData.ToArray() : new StructShowData[0];

                DataRow dRow = dTabPrmData.Rows.Add();
                dRow[EnumTabPrmDataListName.StructNodePath.ToString()] = structNodePath;
                dRow[EnumTabPrmDataListName.StructNodeParameterNum.ToString()] = structNodeParameterNum;
                dRow[EnumTabPrmDataListName.ClassParameterCoding_ParameterData.ToString()] = classPrmData;
                dRow[EnumTabPrmDataListName.ClassDP2.ToString()] = classDP;
                dRow[EnumTabPrmDataListName.ClassUnitRangeBase2.ToString()] = classUnitRangeBase;
                dRow[EnumTabPrmDataListName.ShowPrnData.ToString()] = structShowData;
                dRow[EnumTabPrmDataListName.ShowDefPrnData.ToString()] = structShowDefData;
                dRow[EnumTabPrmDataListName.ShowListPrnData.ToString()] = arrShowListData;
            }
            return dsMatrix;
        }
        #endregion

        #region Scan
        private void timerScan_Tick(object sender, EventArgs e)
        {
            if (m_bTick)
            {
                return;
            }
            // Set before any work, so a tick arriving while this one is still running returns at
            // once.
            m_bTick = true;
            try
            {
                // Given up before the step check, so that abandoning the last job can make the
                // queue ready on this same tick.
                ClassScanQueue.ClassScanJob classScanJobFailed = m_classScanQueue.CheckTimeout();
                if (classScanJobFailed != null)
                {
                    ScanFailed(classScanJobFailed);
                }
                // NextStep runs only when the queue is done. False means no step has jobs left,
                // and the scan ends here.
                if (m_classScanQueue.IsReady && !NextStep())
                {
                    Finish();
                    return;
                }
                // Returns null while the last send is still waiting, so most ticks only refresh
                // the progress.
                ClassScanQueue.ClassScanJob classScanJob = m_classScanQueue.GetNextSend();
                if (classScanJob != null)
                {
                    Send(classScanJob);
                }
                ShowProgress();
            }
            catch (Exception ex)
            {
                mdiMPI.ClassLogFile.TraceException("FormDataInfo2.timerScan_Tick()", ex);
            }
            finally
            {
                // Cleared even after an exception; otherwise every later tick would return at
                // once.
                m_bTick = false;
            }
        }

        /// <summary>
        /// nächster Schritt mit Anfragen; false: alles eingelesen
        /// </summary>
        private bool NextStep()
        {
            // Loops so that steps without jobs, such as DefaultData without its option, are passed
            // over in one call. Reaching Ready with an empty queue returns false.
            while (m_enScanStep < EnumScanStep.Ready)
            {
                m_enScanStep++;
                // The previous step is fully finished at this point, so its queue can be emptied.
                m_classScanQueue.Clear();
                switch (m_enScanStep)
                {
                    case EnumScanStep.Length:
                        foreach (StructNode structNode in m_arrStructNode)
                        {
                            // Both counts are read as parameters with special numbers;
                            // SetParameterData tells them apart by the reply.
                            m_classScanQueue.Add(new ClassScanQueue.ClassScanJob(EnumIdentifierID.DATA_PRM, structNode, CMatrix.cnPRM_MAXVALUE_COUNT));
                            m_classScanQueue.Add(new ClassScanQueue.ClassScanJob(EnumIdentifierID.DATA_PRM, structNode, CMatrix.cnPRM_MAXPRMS_COUNT));
                        }
                        break;
                    case EnumScanStep.ValuePrf:
                        foreach (StructNode structNode in m_arrStructNode)
                        {
                            // The counts come from the Length step, so this step must run after
                            // it.
                            for (int nValNum = 0; nValNum < m_arrValueLength[structNode.M_uNode]; nValNum++)
                            {
                                // Only profiles missing from the matrix are requested, so a matrix
                                // passed in with profiles shortens this step.
                                if (!m_cMatrix.m_classVM.IsData(new StructNodeValueNum(structNode, nValNum)))
                                {
                                    m_classScanQueue.Add(new ClassScanQueue.ClassScanJob(EnumIdentifierID.DATA_VAL_PFL, structNode, nValNum));
                                }
                            }
                        }
                        break;
                    case EnumScanStep.ParameterPrf:
                        foreach (StructNode structNode in m_arrStructNode)
                        {
                            for (int nPrmNum = 0; nPrmNum < m_arrParameterLength[structNode.M_uNode]; nPrmNum++)
                            {
                                if (!m_cMatrix.m_classPM.IsData(new StructNodeParameterNum(structNode, nPrmNum)))
                                {
                                    m_classScanQueue.Add(new ClassScanQueue.ClassScanJob(EnumIdentifierID.DATA_PRM_PFL, structNode, nPrmNum));
                                }
                            }
                        }
                        break;
                    case EnumScanStep.ParameterData:
                        foreach (StructNode structNode in m_arrStructNode)
                        {
                            for (int nPrmNum = 0; nPrmNum < m_arrParameterLength[structNode.M_uNode]; nPrmNum++)
                            {
                                CMatrix.ClassTransfer.ClassParameterProfile classPP;
                                // Only parameters with a profile that passes the mode level check
                                // get their data read. This depends on the ParameterPrf step
                                // before it.
                                if (m_cMatrix.m_classPM.GetData(new StructNodeParameterNum(structNode, nPrmNum), out classPP) && classPP.Check(m_enModeLevel))
                                {
                                    m_classScanQueue.Add(new ClassScanQueue.ClassScanJob(EnumIdentifierID.DATA_PRM, structNode, nPrmNum));
                                }
                            }
                        }
                        break;
                    case EnumScanStep.DefaultData:
                        if ((m_enScanOption & EnumScanOption.ScanDefPrnData) != 0)
                        {
                            // Each parameter gets a default request followed directly by a restore
                            // job, so its edit buffer is reset before the next parameter is
                            // handled.
                            foreach (StructNodeParameterNum structNodeParameterNum in GetChangeableParameters(false))
                            {
                                m_classScanQueue.Add(new ClassScanQueue.ClassScanJob(EnumIdentifierID.DATA_PRM, structNodeParameterNum.M_structNode, structNodeParameterNum.M_uParNum));
                                AddRestoreJob(structNodeParameterNum);
                            }
                        }
                        break;
                    case EnumScanStep.ListData:
                        if ((m_enScanOption & EnumScanOption.ScanPrmDataList) != 0)
                        {
                            foreach (StructNodeParameterNum structNodeParameterNum in GetChangeableParameters(true))
                            {
                                AddListJobs(structNodeParameterNum);
                            }
                        }
                        break;
                }
                if (m_classScanQueue.M_nCount > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parameter mit Daten, die gesetzt oder editiert werden können (bList: nur Auswahllisten)
        /// </summary>
        private StructNodeParameterNum[] GetChangeableParameters(bool bList)
        {
            List<StructNodeParameterNum> listParameter = new List<StructNodeParameterNum>();
            // Only parameters whose data were read are considered, sorted by node and parameter
            // number. Each must be setable or editable and, for lists, also have list format.
            foreach (StructNodeParameterNum structNodeParameterNum in m_dicPrmData.Keys.OrderBy(p => p.M_uNode).ThenBy(p => p.M_uParNum))
            {
                CMatrix.ClassTransfer.ClassParameterProfile classPP;
                if (m_cMatrix.m_classPM.GetData(structNodeParameterNum, out classPP)
                    && (classPP.M_structAccessID.IsSetable || classPP.M_structAccessID.IsEditable)
                    && (!bList || classPP.M_structFormatID.IsList))
                {
                    listParameter.Add(structNodeParameterNum);
                }
            }
            return listParameter.ToArray();
        }

        /// <summary>
        /// Auswahlliste: jeden Wert von der unteren bis zur oberen Grenze im Edit-Modus senden,
        /// zum Schluss den aktuellen Wert wieder
        /// </summary>
        private void AddListJobs(StructNodeParameterNum structNodeParameterNum)
        {
            // Example: minimum 0 and maximum 1000 give a difference of 1000, which is at least
            // 256, so uMax becomes 255; 256 values are sent, followed by one restore job.
            UInt32 uMin = m_cMatrix.m_classPM.GetMinimum(structNodeParameterNum);
            UInt32 uMax = m_cMatrix.m_classPM.GetMaximum(structNodeParameterNum);
            // An inverted range yields no list and no jobs, not even a restore job.
            if (uMax < uMin)
            {
                return;
            }
            if (uMax - uMin >= cnMaxListEntries)
            {
                uMax = uMin + cnMaxListEntries - 1;
            }
            // The list is created before the jobs so that SetParameterData finds it; an existing
            // list for the parameter is replaced.
            m_dicListPrmData[structNodeParameterNum] = new List<StructShowData>();
            for (UInt32 uData = uMin; uData <= uMax; uData++)
            {
                ClassScanQueue.ClassScanJob classScanJob = new ClassScanQueue.ClassScanJob(EnumIdentifierID.DATA_PRM, structNodeParameterNum.M_structNode, structNodeParameterNum.M_uParNum);
                classScanJob.m_uPrmData = uData;
                m_classScanQueue.Add(classScanJob);
            }
            AddRestoreJob(structNodeParameterNum);
        }

        /// <summary>
        /// der Standardwert und die Listeneinträge kommen über den Edit-Modus: danach den aktuellen Wert wieder senden
        /// </summary>
        private void AddRestoreJob(StructNodeParameterNum structNodeParameterNum)
        {
            ClassScanQueue.ClassScanJob classScanJobRestore = new ClassScanQueue.ClassScanJob(EnumIdentifierID.DATA_PRM, structNodeParameterNum.M_structNode, structNodeParameterNum.M_uParNum);
            // Sends back the current value from the ParameterData step. The parameter must be in
            // m_dicPrmData, which GetChangeableParameters ensures.
            classScanJobRestore.m_uPrmData = m_dicPrmData[structNodeParameterNum].M_uParData;
            classScanJobRestore.m_bRestore = true;
            m_classScanQueue.Add(classScanJobRestore);
        }

        private void Send(ClassScanQueue.ClassScanJob classScanJob)
        {
            // The event is chosen by step, because the same job type serves several kinds of
            // request.
            switch (m_enScanStep)
            {
                case EnumScanStep.Length:
                // Length values are requested like ordinary parameter data.
                case EnumScanStep.ParameterData:
                    OnScanParameterDataHandler onScanParameterData = OnScanParameterData;
                    if (onScanParameterData != null) onScanParameterData(this, classScanJob.M_structNodeParameterNum);
                    break;
                case EnumScanStep.ValuePrf:
                    OnScanValueNumHandler onScanValueNum = OnScanValueNum;
                    if (onScanValueNum != null) onScanValueNum(this, classScanJob.M_structNodeValueNum);
                    break;
                case EnumScanStep.ParameterPrf:
                    OnScanParameterNumHandler onScanParameterNum = OnScanParameterNum;
                    if (onScanParameterNum != null) onScanParameterNum(this, classScanJob.M_structNodeParameterNum);
                    break;
                case EnumScanStep.DefaultData:
                case EnumScanStep.ListData:
                    // In DefaultData, the first job of a parameter asks for its default. Its
                    // restore job, and every ListData job, sends m_uPrmData in edit mode.
                    if (m_enScanStep == EnumScanStep.DefaultData && !classScanJob.m_bRestore)
                    {
                        OnScanDefaultParameterNumHandler onScanDefaultParameterNum = OnScanDefaultParameterNum;
                        if (onScanDefaultParameterNum != null) onScanDefaultParameterNum(this, classScanJob.M_structNodeParameterNum);
                    }
                    else
                    {
                        OnScanEditParameterDataHandler onScanEditParameterData = OnScanEditParameterData;
                        if (onScanEditParameterData != null) onScanEditParameterData(this, classScanJob.M_structNodeParameterNum, classScanJob.m_uPrmData);
                    }
                    break;
            }
        }

        private void SetParameterData(ClassScanQueue.ClassScanJob classScanJob, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classPrmData)
        {
            StructNodeParameterNum structNodeParameterNum = classScanJob.M_structNodeParameterNum;
            switch (m_enScanStep)
            {
                case EnumScanStep.Length:
                    // The reply carries the highest number, and +1 gives the count: 49 becomes 50
                    // numbers, capped at the matrix table size.
                    int nLength = Convert.ToInt32(classPrmData.M_uParData) + 1;
                    if (classPrmData.IsMaxValueCounter)
                    {
                        m_arrValueLength[structNodeParameterNum.M_uNode] = Math.Min(nLength, CMatrix.cnValueNumberSize);
                    }
                    else if (classPrmData.IsMaxParameterCounter)
                    {
                        m_arrParameterLength[structNodeParameterNum.M_uNode] = Math.Min(nLength, CMatrix.cnParameterNumberSize);
                    }
                    break;
                case EnumScanStep.ParameterData:
                    // A repeated reply for the same parameter overwrites the earlier value.
                    m_dicPrmData[structNodeParameterNum] = classPrmData;
                    break;
                case EnumScanStep.DefaultData:
                    // The reply to the restore job only echoes the current value and is not
                    // stored.
                    if (!classScanJob.m_bRestore)
                    {
                        m_dicDefPrmData[structNodeParameterNum] = classPrmData;
                    }
                    break;
                case EnumScanStep.ListData:
                    List<StructShowData> listShowData;
                    if (!classScanJob.m_bRestore && m_dicListPrmData.TryGetValue(structNodeParameterNum, out listShowData))
                    {
                        StructShowData structShowData;
                        if (!m_cMatrix.CalculatedData(classPrmData, out structShowData))
                        {
                            // If conversion fails, the entry keeps the sent raw value with an
                            // empty second text.
                            structShowData = new StructShowData(classScanJob.m_uPrmData, "");
                        }
                        listShowData.Add(structShowData);
                    }
                    break;
            }
        }

        /// <summary>
        /// keine Antwort: bei einer Auswahlliste fehlt dann ein Eintrag, die Liste ist unbrauchbar
        /// </summary>
        private void ScanFailed(ClassScanQueue.ClassScanJob classScanJob)
        {
            mdiMPI.ClassLogFile.WriteFunctionData("FormDataInfo2.ScanFailed()", string.Format("{0}: {1}", m_enScanStep, classScanJob));
            // Only a missing list value matters here. The list is dropped and the remaining list
            // values of that parameter are skipped, while the restore job stays and is still sent.
            if (m_enScanStep == EnumScanStep.ListData && !classScanJob.m_bRestore)
            {
                StructNodeParameterNum structNodeParameterNum = classScanJob.M_structNodeParameterNum;
                m_dicListPrmData.Remove(structNodeParameterNum);
                // Matches by node number and parameter number, the same way Match does.
                m_classScanQueue.Skip(j => !j.m_bRestore && j.M_structNode.M_uNode == structNodeParameterNum.M_uNode && j.M_uNum == structNodeParameterNum.M_uParNum);
            }
        }

        private void Finish()
        {
            // Stops the timer and sets DialogResult OK, which closes the form when it was shown
            // with ShowDialog.
            timerScan.Stop();
            m_enScanStep = EnumScanStep.Ready;
            progressBar1.Value = progressBar1.Maximum;
            labelStep.Text = GetText(ClassLanguageString.cnstrScanOK);
            labelInfo.Text = string.Format("{0}: {1}", GetText("Parameter Data"), m_dicPrmData.Count);
            DialogResult = DialogResult.OK;
        }

        private void ShowProgress()
        {
            string strStep = "";
            switch (m_enScanStep)
            {
                case EnumScanStep.Length: strStep = ClassLanguageString.cnstrScanLength; break;
                case EnumScanStep.ValuePrf:
                case EnumScanStep.ParameterPrf: strStep = ClassLanguageString.cnstrScanProfile; break;
                case EnumScanStep.ParameterData: strStep = ClassLanguageString.cnstrScanPrmData; break;
                case EnumScanStep.DefaultData: strStep = ClassLanguageString.cnstrScanDefaultPrmData; break;
                case EnumScanStep.ListData: strStep = ClassLanguageString.cnstrScanListPrmData; break;
            }
            labelStep.Text = GetText(strStep);

            int nCount = m_classScanQueue.M_nCount;
            // Capped because the index equals the count after the last job.
            int nIndex = Math.Min(m_classScanQueue.M_nIndex, nCount);
            int nStep = Math.Max((int)m_enScanStep - 1, 0);
            // Example: step ParameterPrf (3) gives nStep 2; with 5 of 10 jobs done, (200 + 50) / 6
            // = 41 percent.
            int nValue = (nStep * 100 + (nCount > 0 ? nIndex * 100 / nCount : 0)) / cnStepCount;
            progressBar1.Value = Math.Max(progressBar1.Minimum, Math.Min(progressBar1.Maximum, nValue));

            ClassScanQueue.ClassScanJob classScanJob = m_classScanQueue.M_classScanJob;
            // Shows the node number, the value or parameter number, and the 1-based position in
            // the queue.
            labelInfo.Text = classScanJob != null
                ? string.Format("Node {0}: {1} ({2}/{3})", classScanJob.M_structNode.M_uNode, classScanJob.M_uNum, nIndex + 1, nCount)
                : "";
        }
        #endregion
    }
}

/*
 * Drives three features of the main form from timers and received frames. For the data-set
 * diagram, the Diagram menu selects a value whose format is a data set. tm_DiagramGraph then
 * requests one data set per tick through SendFrameDirect, and FillDataGraph places each reply into
 * FormDiagramData and advances the request number. For the value log, entries come from the /LOG:
 * command line or the tree's context menu, ClassCurrentLogScanValue resolves them to bus values,
 * FillDataDiagramValue stores each reading, and tm_LogWriteGraph writes a row and requests the
 * next readings. A third timer keeps the value simulator control in line with the PC node's
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using NamespaceUserCtrlTreeView;
using CALDAZA;
using static MPI.CMatrix;
using static MPI.CMatrix.ClassTransfer;

namespace MPI
{
    /// <summary>
    /// Diagramm (DATA_SET), Werte-Log (/LOG:, Kontextmenü des Baums) und Werte-Simulator-Timer.
    /// </summary>
    public partial class mdiMPI
    {
        #region Declarations
        private const int cnLogWriteGraphInterval = 1000;      // ms zwischen zwei Log-Zeilen
        private const int cnModulSerienNoRequestTicks = 4;     // Seriennummer jede 4. Diagramm-Abfrage anfordern, bis sie da ist
        private TreeNode m_trNodeDiagram = null;               // Baum-Auswahl, für die das Diagramm-Menü zuletzt bestimmt wurde
        private string m_strSimulatorRange = "";                // zuletzt gezeigte Grenzen des Werte-Simulators
        #endregion

        #region class ClassCurrentGraphData ...
        /// <summary>
        /// Der Wert, dessen Datensätze das Diagramm zeigt, und die Nummer des als nächstes angeforderten Datensatzes.
        /// Die Anfrage (REQ_DATA_SET) trägt die Nummer in DatCnt; die Antwort (DATA_SET) nennt in [14,15] die Anzahl Datensätze des Wertes.
        /// </summary>
        internal class ClassCurrentGraphData
        {
            /// <summary>
            /// Holds the diagram value and its request cursor. The constructor and Clear both go
            /// through SetData, so every state starts at request number 0, one data set and tick
            /// counter 0.
            /// </summary>
            public ClassCurrentGraphData()
            {
                Clear();
            }

            public StructNodeValueNum M_structNodeValueNum { get; private set; }
            /// <summary>
            /// Empty means no diagram value is selected. In that state the receive handlers ignore
            /// frames and timerGraph_Tick stops itself.
            /// </summary>
            public bool IsEmpty { get { return M_structNodeValueNum.IsEmpty; } }
            /// <summary>Nummer des angeforderten Datensatzes</summary>
            public uint M_uDataCnt { get; private set; }
            /// <summary>Anzahl Datensätze laut Node</summary>
            public int M_nDataSetCount { get; private set; }
            /// <summary>
            /// Counts timerGraph_Tick calls since SetData; it is used only to space out serial
            /// number requests.
            /// </summary>
            public int M_nTickCounter { get; private set; }

            public void SetData(StructNodeValueNum structNodeValueNum)
            {
                M_structNodeValueNum = structNodeValueNum;
                M_uDataCnt = 0;
                // One data set is assumed until the first reply reports the real count.
                M_nDataSetCount = 1;
                M_nTickCounter = 0;
            }

            public void Clear()
            {
                SetData(new StructNodeValueNum());
            }

            public bool IsGraph(byte uNode, byte uValNum)
            {
                // Compares only node and value number, and is false while empty.
                return !IsEmpty && M_structNodeValueNum.M_uNode == uNode && M_structNodeValueNum.M_uValNum == uValNum;
            }

            public int NextTick()
            {
                // Returns the count before incrementing, so the first tick after SetData sees 0.
                return M_nTickCounter++;
            }

            /// <summary>der empfangene Datensatz ist der angeforderte; gibt seine Nummer zurück und schaltet weiter</summary>
            public int SetDataSet(ClassDataSet classDataSet)
            {
                // The cursor only moves when a reply arrives, so a lost reply makes
                // timerGraph_Tick ask for the same number again. Example: with cursor 2 and a
                // reply reporting 3 data sets, the method returns 2 and moves the cursor to 0. A
                // reported count of 0 is treated as 1, so the cursor stays at 0.
                int nIndex = (int)M_uDataCnt;
                M_nDataSetCount = Math.Max(1, (int)classDataSet.M_nDataCnt);
                M_uDataCnt = (uint)((nIndex + 1) % M_nDataSetCount);
                return nIndex;
            }

            public override string ToString()
            {
                return string.Format("{0}; {1}/{2}", M_structNodeValueNum, M_uDataCnt, M_nDataSetCount);
            }
        }
        #endregion

        #region struct StructReferenceFile ...
        /// <summary>Referenz-Diagramm (*.ref), Registry ReferenceFile</summary>
        internal struct StructReferenceFile
        {
            public string M_strFilename { get; set; }
            /// <summary>
            /// Also empty when the stored path no longer exists on disk, so each check touches the
            /// file system.
            /// </summary>
            public bool IsEmpty { get { return string.IsNullOrEmpty(M_strFilename) || !File.Exists(M_strFilename); } }
            public override string ToString()
            {
                return M_strFilename ?? "";
            }
        }
        #endregion

        #region class ClassCurrentLogScanValue ...
        /// <summary>
        /// Die geloggten Werte. /LOG:Node.Wert;Node.Wert (auch Node\Wert, Trenner ';' oder ','):
        /// Node = Node-Nummer, Modul- oder Gerätename, Wert = Wert-Nummer oder Wert-Name (ohne Node: jeder Node).
        /// Namen werden aufgelöst, sobald der Wert auf dem Bus gefunden ist.
        /// </summary>
        internal class ClassCurrentLogScanValue
        {
            /// <summary>
            /// One log target. m_strNode and m_strValue keep the text as typed, and
            /// m_structNodeValueNum stays empty until Resolve finds the value. m_dbValue and
            /// m_enStatus hold the latest reading until GetValues collects it.
            /// </summary>
            private class ClassLogEntry
            {
                public string m_strNode = "";
                public string m_strValue = "";
                public StructNodeValueNum m_structNodeValueNum = new StructNodeValueNum();
                public string m_strNodeName = "";
                public string m_strValueName = "";
                public string m_strUnit = "";
                public double? m_dbValue = null;
                public EnumShowStatus m_enStatus = EnumShowStatus.Empty;

                public bool IsResolved { get { return !m_structNodeValueNum.IsEmpty; } }
                /// <summary>
                /// Falls back to the typed text while no name is resolved, so headers still show
                /// something for unresolved entries.
                /// </summary>
                public string M_strNodeName { get { return string.IsNullOrEmpty(m_strNodeName) ? m_strNode : m_strNodeName; } }
                public string M_strValueName { get { return string.IsNullOrEmpty(m_strValueName) ? m_strValue : m_strValueName; } }

                public override string ToString()
                {
                    // For example, a resolved entry prints Pump.Flow, and an unresolved entry
                    // typed as 3.Temp prints 3.Temp (?).
                    return string.Format("{0}.{1}{2}", M_strNodeName, M_strValueName, IsResolved ? "" : " (?)");
                }
            }

            private static readonly char[] cnArrEntrySeparator = new char[] { ';', ',' };
            /// <summary>
            /// Order matters: index i here is element i of the arrays returned by GetData and
            /// GetValues.
            /// </summary>
            private readonly List<ClassLogEntry> m_listEntry = new List<ClassLogEntry>();

            public int M_nCount { get { return m_listEntry.Count; } }
            public bool IsEmpty { get { return m_listEntry.Count == 0; } }

            /// <summary>Werte aus der Kommandozeile (/LOG:) übernehmen; gibt die Anzahl geloggter Werte zurück</summary>
            public int SetNodeAndValueName(string strData)
            {
                // Entries are appended to any existing ones without a duplicate check; empty or
                // null input only returns the current count.
                if (!string.IsNullOrEmpty(strData))
                {
                    foreach (string strEntry in strData.Split(cnArrEntrySeparator, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Each entry is trimmed, stripped of surrounding double quotes and trimmed
                        // again, then split at the first backslash, or at the first dot if there
                        // is none. Examples: 3.Temp gives node 3 and value Temp; Pressure gives no
                        // node; A.B\C gives node A.B and value C; A.B.C gives node A and value
                        // B.C.
                        string str = strEntry.Trim().Trim('"').Trim();
                        int nIdx = str.IndexOf('\\');
                        if (nIdx < 0)
                            nIdx = str.IndexOf('.');
                        ClassLogEntry classEntry = new ClassLogEntry();
                        if (nIdx < 0)
                        {
                            classEntry.m_strValue = str;
                        }
                        else
                        {
                            classEntry.m_strNode = str.Substring(0, nIdx).Trim();
                            classEntry.m_strValue = str.Substring(nIdx + 1).Trim();
                        }
                        // An entry without value text, such as 5., is dropped.
                        if (classEntry.m_strValue.Length > 0)
                            m_listEntry.Add(classEntry);
                    }
                }
                return m_listEntry.Count;
            }

            /// <summary>Wert aus dem Baum hinzufügen; gibt die Anzahl geloggter Werte zurück</summary>
            public int Add(StructNodeValueNum structNodeValueNum)
            {
                // Only real value numbers are added, and a value already logged and resolved is
                // not added twice. A new entry starts resolved, with its numbers as names until
                // Resolve finds real ones.
                if (structNodeValueNum.IsValueNum && !Contains(structNodeValueNum))
                {
                    m_listEntry.Add(new ClassLogEntry
                    {
                        m_strNode = structNodeValueNum.M_uNode.ToString(),
                        m_strValue = structNodeValueNum.M_uValNum.ToString(),
                        m_structNodeValueNum = structNodeValueNum
                    });
                }
                return m_listEntry.Count;
            }

            public bool Contains(StructNodeValueNum structNodeValueNum)
            {
                // Unresolved command-line entries never match here, even if they later resolve to
                // this value.
                return m_listEntry.Exists(e => e.IsResolved && e.m_structNodeValueNum.CompareTo(structNodeValueNum) == 0);
            }

            /// <summary>
            /// Werte auf dem Bus suchen und Namen/Einheiten aus CMatrix übernehmen; true, wenn sich etwas geändert hat.
            /// </summary>
            public bool Resolve(CMatrix cMatrix)
            {
                // Returns true if any entry got resolved or any name or unit changed, so the
                // caller knows when to refresh headers and status text.
                bool bChanged = false;
                foreach (ClassLogEntry classEntry in m_listEntry)
                {
                    StructNodeValueNum structNodeValueNum;
                    if (!classEntry.IsResolved && Find(cMatrix, classEntry.m_strNode, classEntry.m_strValue, out structNodeValueNum))
                    {
                        classEntry.m_structNodeValueNum = structNodeValueNum;
                        bChanged = true;
                    }
                    if (!classEntry.IsResolved)
                        continue;

                    // Value 0 of the node is used for the node name. Its name in the value matrix
                    // is preferred, and CMatrix's device name is used when that lookup fails.
                    StructNodeValueNum structNodeValueDevice = new StructNodeValueNum(classEntry.m_structNodeValueNum.M_structNode, 0);
                    string strNodeName, strValueName, strUnit = "";
                    int nHelpCode;
                    if (!cMatrix.m_classVM.GetValueName(structNodeValueDevice, out strNodeName, out nHelpCode))
                        cMatrix.GetDeviceName(structNodeValueDevice, out strNodeName);
                    cMatrix.m_classVM.GetValueName(classEntry.m_structNodeValueNum, out strValueName, out nHelpCode);
                    cMatrix.GetShowUnitName(classEntry.m_structNodeValueNum, ref strUnit);
                    // Update ignores empty lookups, so names found earlier survive a later failed
                    // lookup.
                    bChanged |= Update(ref classEntry.m_strNodeName, strNodeName);
                    bChanged |= Update(ref classEntry.m_strValueName, strValueName);
                    bChanged |= Update(ref classEntry.m_strUnit, strUnit);
                }
                return bChanged;
            }

            private static bool Update(ref string strOld, string strNew)
            {
                if (string.IsNullOrEmpty(strNew) || strNew == strOld)
                    return false;
                strOld = strNew;
                return true;
            }

            private static bool Find(CMatrix cMatrix, string strNode, string strValue, out StructNodeValueNum structNodeValueNum)
            {
                // Searches each node that has a value 0 entry, and within it value numbers from 1
                // upward. The first match in node-then-value order wins, so a value name without a
                // node part that exists on several nodes resolves to the lowest node number.
                for (byte uNode = 0; uNode < CMatrix.cnNUM_OF_NODES; uNode++)
                {
                    StructNodeValueNum structNodeValueDevice = new StructNodeValueNum(uNode, 0);
                    if (!cMatrix.m_classVM.IsData(structNodeValueDevice))
                        continue;
                    if (strNode.Length > 0 && !IsNodeName(cMatrix, structNodeValueDevice, strNode))
                        continue;
                    for (int nValNum = 1; nValNum < CMatrix.cnValueNumberSize; nValNum++)
                    {
                        StructNodeValueNum structNodeValue = new StructNodeValueNum(uNode, nValNum);
                        if (!cMatrix.m_classVM.IsData(structNodeValue))
                            continue;
                        string strName;
                        int nHelpCode;
                        // Value text matches either the decimal value number exactly, so 03 does
                        // not match 3, or the value name ignoring case.
                        if (strValue == nValNum.ToString()
                            || (cMatrix.m_classVM.GetValueName(structNodeValue, out strName, out nHelpCode)
                                && string.Equals(strName, strValue, StringComparison.OrdinalIgnoreCase)))
                        {
                            structNodeValueNum = structNodeValue;
                            return true;
                        }
                    }
                }
                // With no match the struct stays empty, which leaves the entry unresolved for the
                // next Resolve.
                structNodeValueNum = new StructNodeValueNum();
                return false;
            }

            private static bool IsNodeName(CMatrix cMatrix, StructNodeValueNum structNodeValueDevice, string strNode)
            {
                string strName;
                int nHelpCode;
                // Node text matches the decimal node number, the name of value 0, or the device
                // name; both name comparisons ignore case.
                return strNode == structNodeValueDevice.M_uNode.ToString()
                    || (cMatrix.m_classVM.GetValueName(structNodeValueDevice, out strName, out nHelpCode)
                        && string.Equals(strName, strNode, StringComparison.OrdinalIgnoreCase))
                    || (cMatrix.GetDeviceName(structNodeValueDevice, out strName)
                        && string.Equals(strName, strNode, StringComparison.OrdinalIgnoreCase));
            }

            /// <summary>Text für die Statusleiste; (?) = (noch) nicht auf dem Bus</summary>
            public string GetNodesInfo()
            {
                if (IsEmpty)
                    return "";
                // For example, two entries give Log: Pump.Flow; 3.Temp (?).
                return "Log: " + string.Join("; ", m_listEntry.ConvertAll(e => e.ToString()).ToArray());
            }

            public bool GetData(out FormDiagramValue.StructDataNode_Info[] arrInfo)
            {
                // Includes unresolved entries, so the array length always equals the entry count
                // and lines up with GetValues.
                arrInfo = m_listEntry.ConvertAll(e => new FormDiagramValue.StructDataNode_Info(e.M_strNodeName, e.M_strValueName, e.m_strUnit)).ToArray();
                return arrInfo.Length > 0;
            }

            public StructNodeValueNum[] GetNodeValueNums()
            {
                // Returns only resolved entries in list order, so its length can be smaller than
                // M_nCount.
                return m_listEntry.FindAll(e => e.IsResolved).ConvertAll(e => e.m_structNodeValueNum).ToArray();
            }

            /// <summary>empfangener Wert (DATA_VAL); false, wenn er nicht geloggt wird</summary>
            public bool SetValue(StructNodeValueNum structNodeValueNum, double dbValue, EnumShowStatus enStatus)
            {
                // Every matching entry is updated, so a value listed twice gets the reading in
                // both places.
                bool bFound = false;
                foreach (ClassLogEntry classEntry in m_listEntry)
                {
                    if (classEntry.IsResolved && classEntry.m_structNodeValueNum.CompareTo(structNodeValueNum) == 0)
                    {
                        classEntry.m_dbValue = dbValue;
                        classEntry.m_enStatus = enStatus;
                        bFound = true;
                    }
                }
                return bFound;
            }

            /// <summary>die seit dem letzten Aufruf empfangenen Werte (null = keiner); danach leer</summary>
            public bool GetValues(out double?[] arrValue, out EnumShowStatus[] arrStatus)
            {
                // Copies each entry's latest reading and resets it, so each call sees only
                // readings that arrived since the previous call. An entry without a reply yields
                // null and status Empty. Returns true if at least one reading arrived.
                arrValue = new double?[m_listEntry.Count];
                arrStatus = new EnumShowStatus[m_listEntry.Count];
                bool bAny = false;
                for (int i = 0; i < m_listEntry.Count; i++)
                {
                    arrValue[i] = m_listEntry[i].m_dbValue;
                    arrStatus[i] = m_listEntry[i].m_enStatus;
                    bAny |= (arrValue[i] != null);
                    m_listEntry[i].m_dbValue = null;
                    m_listEntry[i].m_enStatus = EnumShowStatus.Empty;
                }
                return bAny;
            }

            public override string ToString()
            {
                return GetNodesInfo();
            }
        }
        #endregion

        #region On* invoker (Empfang, updateTree)
        /// <summary>
        /// These On* methods are entered from the receive side. Invoke runs the handler on the UI
        /// thread and blocks the caller until it finishes, because the handlers touch forms and
        /// menus.
        /// </summary>
        private void OnFillDataGraph(string strSender, byte[,] DATA_FRAME)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelUpdateFillData(FillDataGraph), strSender, DATA_FRAME);
                return;
            }
            FillDataGraph(strSender, DATA_FRAME);
        }

        private void OnFillDataDiagramValue(string strSender, byte[,] DATA_FRAME)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelShowValueData2(FillDataDiagramValue), strSender, DATA_FRAME);
                return;
            }
            FillDataDiagramValue(strSender, DATA_FRAME);
        }

        private void OnFillDataModulSerienNo(string strSender, byte[,] DATA_FRAME)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelFillDataModulSerienNo(FillDataModulSerienNo), strSender, DATA_FRAME);
                return;
            }
            FillDataModulSerienNo(strSender, DATA_FRAME);
        }

        /// <summary>DATA_SET des Diagramm-Wertes: Datensatz ins Diagramm</summary>
        private void FillDataGraph(object sender, byte[,] DATA_FRAME)
        {
            try
            {
                // Frames are ignored unless a diagram value is selected and its form still exists.
                if (m_classGraph.IsEmpty || m_formDiagram == null || m_formDiagram.IsDisposed)
                    return;
                ClassDataSet classDataSet = new ClassDataSet(DATA_FRAME);
                byte uNode = (byte)(DATA_FRAME[0, cnPROT_Identifier] & cnNodeNumMask);     // ClassDataSet.M_uNode maskiert nur 2 Bit
                // Data sets of other values, such as replies still arriving after the selection
                // changed, are dropped.
                if (!m_classGraph.IsGraph(uNode, classDataSet.M_uValNum))
                    return;
                // The returned index is the request number this reply answers; the cursor has
                // already moved on for the next tick.
                int nIndex = m_classGraph.SetDataSet(classDataSet);
                m_formDiagram.SetDataSet(nIndex, classDataSet, GetDiagramValueInfo(classDataSet));
                // The diagram-file menu items are enabled or disabled by whether the diagram file
                // exists after this data set.
                SetMenuDiagramFile(File.Exists(FormDiagramData.cnstrFilename));
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("FillDataGraph()", ex);
            }
        }

        /// <summary>Wert und Quelle eines Datensatzes als Text</summary>
        private string GetDiagramValueInfo(ClassDataSet classDataSet)
        {
            StructNodeValueNum structNodeValueNum = m_classGraph.M_structNodeValueNum;
            StructShowData structShowData;
            string strInfo = "";
            // The value text is added only when CalculatedData succeeds. The source part is added
            // separately when the value has a source with a real value number. The result can
            // therefore be empty, value only, source only, or both.
            if (m_cMatrix.CalculatedData(structNodeValueNum, classDataSet.M_uValueMag, out structShowData))
                strInfo = string.Format("{0} ({1})", structShowData, classDataSet.M_enValueStatus);
            StructNodeValueNum structSrcNodeValueNum;
            if (m_cMatrix.m_classVM.GetSrcNodeValueNum(structNodeValueNum, out structSrcNodeValueNum)
                && structSrcNodeValueNum.IsValueNum
                && m_cMatrix.CalculatedData(structSrcNodeValueNum, classDataSet.M_uSourceMag, out structShowData))
                strInfo += string.Format("   Source: {0} ({1})", structShowData, classDataSet.M_enSourceStatus);
            return strInfo;
        }

        /// <summary>DATA_VAL: Diagramm-Menü zur Auswahl im Baum, Wert fürs Log merken</summary>
        private void FillDataDiagramValue(object sender, byte[,] DATA_FRAME)
        {
            try
            {
                // Runs for every received value, logged or not, so the Diagram menu follows
                // selection changes with the next DATA_VAL.
                UpdateMenuDiagram();
                if (m_classCurrentLogScanValue.IsEmpty)
                    return;
                ClassValueCoding classValueCoding = new ClassValueCoding(DATA_FRAME);
                StructNodeValueNum structNodeValueNum = classValueCoding.M_structNodeValueNum;
                // Only logged, resolved values are converted.
                if (!m_classCurrentLogScanValue.Contains(structNodeValueNum))
                    return;
                // Falls back to the raw magnitude while the value has no profile.
                double dbValue = classValueCoding.M_uValueMag;
                ClassValueProfile classValueProfile;
                if (m_cMatrix.m_classVM.GetData(structNodeValueNum, out classValueProfile))
                {
                    ClassDP classDP = classValueProfile.M_classDP;
                    ClassUnitRangeBase classUnitRangeBase = classValueProfile.M_classUnitRangeBase;
                    ClassValueProfile classValueProfileSrc;
                    // For a value whose unit is cnstrChangeUnit, scaling and range come from its
                    // source value's profile, when that profile exists.
                    if (classValueProfile.M_strUnitName == CMatrix.cnstrChangeUnit
                        && m_cMatrix.m_classVM.GetData(classValueProfile.M_structSourceNodeValNum, out classValueProfileSrc))
                    {
                        classDP = classValueProfileSrc.M_classDP;
                        classUnitRangeBase = classValueProfileSrc.M_classUnitRangeBase;
                    }
                    dbValue = ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP, classValueCoding.M_uValueMag, classUnitRangeBase);
                }
                m_classCurrentLogScanValue.SetValue(structNodeValueNum, dbValue, classValueCoding.M_enValueStatus);
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("FillDataDiagramValue()", ex);
            }
        }

        /// <summary>DATA_PRM: Seriennummer (Parameter 6) des Diagramm-Moduls</summary>
        private void FillDataModulSerienNo(object sender, byte[,] DATA_FRAME)
        {
            try
            {
                if (m_classGraph.IsEmpty || m_formDiagram == null || m_formDiagram.IsDisposed)
                    return;
                ClassParameterCoding_ParameterData classParameterData = new ClassParameterCoding_ParameterData(DATA_FRAME);
                // Accepts only the serial number parameter of the diagrammed node. Once
                // M_nModulSerienNo is set, timerGraph_Tick stops requesting it.
                if (classParameterData.M_uParNum == cnParameterCoding_ModulSerienNo_uParNum
                    && classParameterData.M_structNodeParameterNum.M_uNode == m_classGraph.M_structNodeValueNum.M_uNode)
                {
                    m_formDiagram.M_nModulSerienNo = (int)classParameterData.M_uParData;
                }
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("FillDataModulSerienNo()", ex);
            }
        }
        #endregion

        #region Menu Diagramm
        /// <summary>Diagramm-Menü und -Knopf freigeben/sperren</summary>
        private void ShowMenuDiagram(bool bEnabled)
        {
            diagramToolStripMenuItem.Enabled = bEnabled;
            toolStripButtonDiagram.Enabled = bEnabled;
        }

        /// <summary>"Show Graph" des Werte-Logs freigeben/sperren</summary>
        private void ShowMenuDiagramValue(bool bEnabled)
        {
            showGraphToolStripMenuItem.Enabled = bEnabled;
        }

        /// <summary>Dateiname hinter dem Menütext (und als Tooltip)</summary>
        private void SetMenuFilename(ToolStripMenuItem menuItem, string strFilename)
        {
            string strText = menuItem.Text ?? "";
            // Strips any earlier file-name suffix so names do not pile up: Load (a.ref) becomes
            // Load, then Load (b.ref). An empty name leaves the plain text.
            int nIdx = strText.IndexOf(" (");
            if (nIdx >= 0)
                strText = strText.Substring(0, nIdx);
            menuItem.Text = string.IsNullOrEmpty(strFilename) ? strText : string.Format("{0} ({1})", strText, strFilename);
            menuItem.ToolTipText = strFilename ?? "";
        }

        /// <summary>
        /// Diagramm-Menü nach der Auswahl im Baum: frei für einen Wert mit Datensatz-Format.
        /// Nur bei neuer Auswahl bestimmt (nach dem Schliessen des Diagramms bleibt es gesperrt, bis neu gewählt wird).
        /// </summary>
        private void UpdateMenuDiagram()
        {
            TreeNode trNode = treeViewNew.SelectedNode;
            if (trNode == m_trNodeDiagram)
                return;
            StructNodeValueNum structNodeValueNum;
            bool bDataSet = false;
            // A selection without a value disables the menu at once and is remembered. For a
            // value, the profile's format decides.
            if (GetSelectedValueNum(out structNodeValueNum))
            {
                ClassValueProfile classValueProfile;
                if (!m_cMatrix.m_classVM.GetData(structNodeValueNum, out classValueProfile))
                    return;     // Profil noch nicht da: beim nächsten Wert nochmals
                bDataSet = classValueProfile.M_structFormatID.IsDataSet;
            }
            m_trNodeDiagram = trNode;
            ShowMenuDiagram(bDataSet);
        }

        /// <summary>Wert (Level 2/3, kein Parameter) der Auswahl im Baum</summary>
        private bool GetSelectedValueNum(out StructNodeValueNum structNodeValueNum)
        {
            structNodeValueNum = new StructNodeValueNum();
            TreeNode trNode = treeViewNew.SelectedNode;
            UserControlTreeView.IInterfaceTag_Level2_or_3 tag = (trNode != null) ? trNode.Tag as UserControlTreeView.IInterfaceTag_Level2_or_3 : null;
            // Parameter nodes also implement the level 2/3 interface, so they are excluded
            // explicitly.
            if (tag == null || tag is UserControlTreeView.StructParameterNodes)
                return false;
            structNodeValueNum = tag.M_structNodeValueNum;
            return structNodeValueNum.IsValueNum;
        }

        private bool IsDataSetValue(StructNodeValueNum structNodeValueNum)
        {
            ClassValueProfile classValueProfile;
            return m_cMatrix.m_classVM.GetData(structNodeValueNum, out classValueProfile) && classValueProfile.M_structFormatID.IsDataSet;
        }

        // Menü und Toolbar "Diagram": Datensätze des gewählten Wertes zeigen
        private void diagramToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StructNodeValueNum structNodeValueNum;
            // The click acts either with a data-set value selected, which opens or switches the
            // diagram, or with the diagram already showing, which only brings it to the front.
            bool bSelected = GetSelectedValueNum(out structNodeValueNum) && IsDataSetValue(structNodeValueNum);
            bool bOpen = !m_classGraph.IsEmpty && m_formDiagram != null && !m_formDiagram.IsDisposed && m_formDiagram.Visible;
            if (!bSelected && !bOpen)
                return;

            if (m_formDiagram == null || m_formDiagram.IsDisposed)
            {
                m_formDiagram = new FormDiagramData();
                m_formDiagram.FormClosing += new FormClosingEventHandler(m_formDiagram_FormClosing);
                // A newly created form always starts without a graph value.
                m_classGraph.Clear();
            }
            if (!m_formDiagram.Visible)
            {
                bool bReferenceEnabled = true;
                // bReferenceEnabled starts true and may be overwritten from the registry. The
                // reference file is loaded only when the window is not yet visible.
                ClassRegistry.GetRegData<bool>(ClassRegistry.EnumKeyID.ReferenceFileEnabled, ref bReferenceEnabled);
                if (!m_structReferenceFile.IsEmpty)
                    m_formDiagram.LoadReference(m_structReferenceFile.M_strFilename);
                m_formDiagram.IsReferenceDiagram = bReferenceEnabled;
            }
            // Only a different value resets the cursor and the serial number, so reselecting the
            // same value keeps the current cursor.
            if (bSelected && (m_classGraph.IsEmpty || m_classGraph.M_structNodeValueNum.CompareTo(structNodeValueNum) != 0))
            {
                m_classGraph.SetData(structNodeValueNum);
                m_formDiagram.M_nModulSerienNo = null;
                m_formDiagram.SetGraphName(m_cMatrix.GetFullPath(structNodeValueNum));
            }
            if (!m_formDiagram.Visible)
                m_formDiagram.Show(this);
            m_formDiagram.Activate();
            tm_DiagramGraph.Enabled = true;
            // Ticks once immediately, so the first request goes out without waiting for the timer
            // interval.
            timerGraph_Tick(this, EventArgs.Empty);
        }

        // tm_DiagramGraph: nächsten Datensatz (und bis bekannt die Seriennummer) anfordern
        private void timerGraph_Tick(object sender, EventArgs e)
        {
            try
            {
                // Once the diagram is closed or hidden, the next tick stops the timer and clears
                // the graph; a later Diagram click starts again at data set 0.
                if (m_classGraph.IsEmpty || m_formDiagram == null || m_formDiagram.IsDisposed || !m_formDiagram.Visible)
                {
                    tm_DiagramGraph.Enabled = false;
                    m_classGraph.Clear();
                    return;
                }
                StructNodeValueNum structNodeValueNum = m_classGraph.M_structNodeValueNum;
                byte[,] frReq = new byte[1, cnSendBuffSize];
                // Requests the data set at the current cursor; the cursor advances only in
                // FillDataGraph.
                ClassDllApi.DllPrHApplnTrnsDatSetReq((byte)structNodeValueNum.M_enNodeID, structNodeValueNum.M_uValNum, m_classGraph.M_uDataCnt, frReq);
                SendFrameDirect("timerGraph_Tick()", frReq);

                // With NextTick returning 0, 1, 2 and so on, the serial number is requested on
                // ticks 0, 4, 8 and so on, until FillDataModulSerienNo sets it.
                if (m_formDiagram.M_nModulSerienNo == null && (m_classGraph.NextTick() % cnModulSerienNoRequestTicks) == 0)
                {
                    byte[,] frPrm = new byte[1, cnSendBuffSize];
                    ClassDllApi.DllPrHApplnTrnsReqPrmData(new StructNodeParameterNum(structNodeValueNum.M_structNode, cnParameterCoding_ModulSerienNo_uParNum), m_enLanguage, frPrm);
                    SendFrameDirect("timerGraph_Tick(SerienNo)", frPrm);
                }
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("timerGraph_Tick()", ex);
            }
        }

        /// <summary>Anfrage des PC-Nodes vervollständigen und sofort senden (PcRouter)</summary>
        private void SendFrameDirect(string strSender, byte[,] frReq)
        {
            // PcPrepareFrame completes the frame before routing. PcRouter needs a response buffer,
            // but the buffer is not read here.
            ClassGlobalFunction.PcPrepareFrame(ref frReq);
            byte[,] frRes = new byte[1, cnRcvBuffSize];
            PcRouter(strSender, ref frReq, ref frRes, EnumQueueType.Direct);
        }

        // "Load Diagram Reference"
        private void diagramFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = ClassLanguageString.GetLanguageString(M_enLanguage, ClassLanguageString.cnstrFileFilterReference);
                // The dialog opens in the folder of the current reference file if there is one.
                if (!m_structReferenceFile.IsEmpty)
                    dlg.InitialDirectory = Path.GetDirectoryName(m_structReferenceFile.M_strFilename);
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    LoadDiagramReference(dlg.FileName);
            }
        }

        /// <summary>Referenz-Diagramm übernehmen, in der Registry merken und im Menü nennen</summary>
        private bool LoadDiagramReference(string strFilename)
        {
            // With an open diagram the file is loaded into it directly. Without one the file is
            // only checked, and it is loaded through m_structReferenceFile when the diagram is
            // next shown.
            bool bOk = (m_formDiagram != null && !m_formDiagram.IsDisposed)
                ? m_formDiagram.LoadReference(strFilename)
                : FormDiagramData.IsDiagramFile(strFilename);
            // On failure nothing is stored, so the previous reference stays in place.
            if (!bOk)
            {
                ClassMessageBox.Show4(this, string.Format("{0}\r\n{1}", rm.GetString("Please select correct file") ?? "Please select correct file", strFilename), msgBoxTitle);
                return false;
            }
            if (m_formDiagram != null && !m_formDiagram.IsDisposed)
                m_formDiagram.IsReferenceDiagram = true;
            // Success stores the path and sets ReferenceFileEnabled to true, so the reference is
            // switched on the next time the diagram is shown.
            m_structReferenceFile.M_strFilename = strFilename;
            ClassRegistry.SetRegData<string>(ClassRegistry.EnumKeyID.ReferenceFile, strFilename);
            ClassRegistry.SetRegData<bool>(ClassRegistry.EnumKeyID.ReferenceFileEnabled, true);
            SetMenuFilename(diagramFileToolStripMenuItem, Path.GetFileName(strFilename));
            return true;
        }

        // "Export Diagram File": Kopie des Diagramms (als Referenz *.ref)
        private void exportDiagramToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExportFile(FormDiagramData.cnstrFilename, ClassLanguageString.cnstrFileFilterReference, ".ref");
            // After the dialog, the menu items are checked again against the file on disk.
            SetMenuDiagramFile(File.Exists(FormDiagramData.cnstrFilename));
        }

        // "Remove Diagram File"
        private void removeDiagramFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RemoveFile(FormDiagramData.cnstrFilename);
            SetMenuDiagramFile(false);
        }

        // "Export Logfile"
        private void exportLogFileDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExportFile(FormDiagramValue.cnstrFilename, ClassLanguageString.cnstrFilter_TxtAndAll, ".txt");
            SetMenuDiagramValueFile(File.Exists(FormDiagramValue.cnstrFilename));
        }

        // "Remove Logfile"
        private void removeLogFileDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RemoveFile(FormDiagramValue.cnstrFilename);
            SetMenuDiagramValueFile(false);
        }

        private void ExportFile(string strSource, string strFilter, string strExtension)
        {
            // Nothing happens when there is no file to export.
            if (!File.Exists(strSource))
                return;
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = ClassLanguageString.GetLanguageString(M_enLanguage, strFilter);
                // Suggests the source's base name with the new extension; for example, data.csv
                // would be offered as data.ref.
                dlg.FileName = Path.GetFileNameWithoutExtension(strSource) + strExtension;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    CopyFile(strSource, dlg.FileName);
            }
        }

        private bool CopyFile(string strSource, string strDestination)
        {
            try
            {
                // An existing destination is overwritten.
                File.Copy(strSource, strDestination, true);
                return true;
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("CopyFile()", ex);
                ClassMessageBox.Show4(this, ex.Message, msgBoxTitle);
            }
            return false;
        }

        private bool RemoveFile(string strFilename)
        {
            try
            {
                // A missing file counts as removed and returns true.
                if (File.Exists(strFilename))
                    File.Delete(strFilename);
                return true;
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("RemoveFile()", ex);
                ClassMessageBox.Show4(this, ex.Message, msgBoxTitle);
            }
            return false;
        }
        #endregion

        #region Werte-Log (Kontextmenü des Baums)
        private void contextMenuStripLogFunction_Opening(object sender, CancelEventArgs e)
        {
            StructNodeValueNum structNodeValueNum;
            // Add is offered only for a value that is not already logged and resolved; Show Graph
            // is offered only while a log window exists.
            addLogFileToolStripMenuItem.Enabled = GetSelectedValueNum(out structNodeValueNum)
                && !m_classCurrentLogScanValue.Contains(structNodeValueNum);
            ShowMenuDiagramValue(m_formDiagramValue != null && !m_formDiagramValue.IsDisposed);
        }

        // "Add Log File": gewählten Wert loggen
        private void addLogFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StructNodeValueNum structNodeValueNum;
            if (!GetSelectedValueNum(out structNodeValueNum))
                return;
            // Add ignores a duplicate, but StartLogWrite still runs and refreshes the window.
            m_classCurrentLogScanValue.Add(structNodeValueNum);
            StartLogWrite();
        }

        // "Show Graph"
        private void showGraphToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_formDiagramValue == null || m_formDiagramValue.IsDisposed)
            {
                // With no window and nothing to log there is nothing to show; otherwise
                // StartLogWrite creates the window first.
                if (m_classCurrentLogScanValue.IsEmpty)
                    return;
                StartLogWrite();
            }
            if (!m_formDiagramValue.Visible)
                m_formDiagramValue.Show(this);
            m_formDiagramValue.Activate();
        }

        private void StartLogWrite()
        {
            // Resolves before the window is filled, so headers show names instead of typed text
            // where possible.
            m_classCurrentLogScanValue.Resolve(m_cMatrix);
            m_classSerialFlags.IsLogWrite = true;
            if (m_formDiagramValue == null || m_formDiagramValue.IsDisposed)
                m_formDiagramValue = new FormDiagramValue();
            FormDiagramValue.StructDataNode_Info[] arrInfo;
            if (m_classCurrentLogScanValue.GetData(out arrInfo))
                m_formDiagramValue.SetNames(arrInfo);
            // The status label lists every log entry and marks with (?) those not yet found on the
            // bus.
            toolStripStatusLabelLogWrite.Text = m_classCurrentLogScanValue.GetNodesInfo();
            tm_LogWriteGraph.Interval = cnLogWriteGraphInterval;
            tm_LogWriteGraph.Enabled = true;
            ShowMenuDiagramValue(true);
        }

        // tm_LogWriteGraph: Namen auflösen, eine Zeile ins Log, Werte neu anfordern
        private void tm_LogWriteGraph_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stops itself once the log is empty or its window is gone; StartLogWrite enables
                // it again.
                if (m_classCurrentLogScanValue.IsEmpty || m_formDiagramValue == null || m_formDiagramValue.IsDisposed)
                {
                    tm_LogWriteGraph.Enabled = false;
                    return;
                }
                // Restores the one-second interval if it was set to anything else.
                if (tm_LogWriteGraph.Interval != cnLogWriteGraphInterval)
                    tm_LogWriteGraph.Interval = cnLogWriteGraphInterval;

                if (m_classCurrentLogScanValue.Resolve(m_cMatrix))
                {
                    FormDiagramValue.StructDataNode_Info[] arrInfo;
                    if (m_classCurrentLogScanValue.GetData(out arrInfo))
                        m_formDiagramValue.SetNames(arrInfo);
                    toolStripStatusLabelLogWrite.Text = m_classCurrentLogScanValue.GetNodesInfo();
                }

                double?[] arrValue;
                EnumShowStatus[] arrStatus;
                // A row is written only when at least one reading arrived since the last tick;
                // missing readings are null in that row.
                if (m_classCurrentLogScanValue.GetValues(out arrValue, out arrStatus))
                {
                    m_formDiagramValue.AddData(DateTime.Now, arrValue, arrStatus);
                    SetMenuDiagramValueFile(File.Exists(FormDiagramValue.cnstrFilename));
                }

                // Requests go out at the end of the tick and are collected on the next one. A row
                // written at second n therefore holds readings requested at second n-1.
                foreach (StructNodeValueNum structNodeValueNum in m_classCurrentLogScanValue.GetNodeValueNums())
                {
                    // Self-timed values are sent by the node unrequested.
                    if (m_cMatrix.m_classVM.IsSelfTimed(structNodeValueNum))
                        continue;   // kommt von selbst
                    byte[,] frReq = new byte[1, cnSendBuffSize];
                    ClassDllApi.DllPrHApplnTrnsReqValData(structNodeValueNum, frReq);
                    SendFrameDirect("tm_LogWriteGraph_Tick()", frReq);
                }
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("tm_LogWriteGraph_Tick()", ex);
            }
        }
        #endregion

        #region Werte-Simulator
        // tmUserControlValueSimulator: Selbsttakt-Periode und Grenzen des PC-Nodes nachführen (können über den Bus geändert werden)
        private void tmUserControlValueSimulator_Tick(object sender, EventArgs e)
        {
            try
            {
                // If the PC node's self-timed period parameter no longer equals m_nSELF_TIMED,
                // SetSelfTimed is called.
                if (ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_SELF_TIMED_PERIOD) != m_nSELF_TIMED)
                    SetSelfTimed();
                UserControlValueSimulator.StructRange structRange = GetSimulatorRange();
                // The range is compared as text, and the cached text only changes while the
                // control is visible. A change made while it is hidden is therefore applied on the
                // first tick after it becomes visible.
                if (userControlValueSimulator1.Visible && structRange.ToString() != m_strSimulatorRange)
                {
                    m_strSimulatorRange = structRange.ToString();
                    userControlValueSimulator1.SliderChange2(structRange, userControlValueSimulator1.M_classSimulatorValue);
                }
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("tmUserControlValueSimulator_Tick()", ex);
            }
        }

        /// <summary>Über-/Unterbereich und Über-/Unterlauf des Simulators aus den Parametern des PC-Nodes</summary>
        private UserControlValueSimulator.StructRange GetSimulatorRange()
        {
            UserControlValueSimulator.StructRange structRange = new UserControlValueSimulator.StructRange();
            // Each of the four limits is read from the PC node's parameter data and converted with
            // FromGalvirenValue.
            structRange.OverRange = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(
                ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_VALUE_SIM_OVERRANGE));
            structRange.UnderRange = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(
                ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNDERRANGE));
            structRange.OverFlow = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(
                ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_VALUE_SIM_OVERFLOW));
            structRange.UnderFlow = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(
                ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNDERFLOW));
            return structRange;
        }
        #endregion
    }
}

/*
 * Handles the file and scan menu actions of the main MDI window. It lists the matrix nodes in the
 * export dialog and forwards scan requests from the data-info form to the bus, feeding direct
 * replies into the tree. It also completes the node matrix and compares an exported XML parameter
 * file with live bus values. scanAllDataMatrix sends repeated GetNextNodeInfo requests and polls
 * SearchNodeInfo until its state text stops changing, while WaitScan lets received frames be
 * processed in the meantime. The compare action first scans the matrix and the designator mapping
 * and replaces m_classProfileData, then reads each parameter through ReadParameterData, which
 * falls back to polling m_classProfileData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CALDAZA;

namespace MPI
{
    public partial class mdiMPI
    {
        #region Declaration
        /// <summary>Kennung in der ersten Zeile der PC-Setup-Datei (.pcc)</summary>
        private const string cnstrKENN_HEADER = "Galviren MPI PC-Setup";

        /// <summary>
        /// Together with cnScanMatrixTries, a node is given up after three requests in a row that
        /// each brought no change within about one second, so after roughly three seconds without
        /// progress.
        /// </summary>
        private const int cnScanMatrixTimeout = 1000;   // ms je Anfrage in scanAllDataMatrix()
        private const int cnScanMatrixTries = 3;        // Anfragen ohne Fortschritt, dann nächste Node
        #endregion

        #region class OpenPccEventArgs...
        /// <summary>
        /// Reconnect nach dem Öffnen einer PC-Setup-Datei
        /// </summary>
        public class OpenPccEventArgs : EventArgs
        {
        }
        #endregion

        #region class ClassTableImportMsgBox...
        /// <summary>
        /// Tabelle der beim Import nicht übernommenen Parameter (für FormResultSetPrmData)
        /// </summary>
        private class ClassTableImportMsgBox
        {
            /// <summary>
            /// One row of the import result: the designator and node/parameter number, the path,
            /// the value that was to be imported, the value currently set, and the reason it was
            /// not taken.
            /// </summary>
            public struct StructData
            {
                public int nDesignatorID;
                public StructNodeParameterNum structNodeParameterNum;
                public string strFullPath;
                public StructShowData structSetShowData;
                public StructShowData structIsShowData;
                public ClassSetPrmData.EnumInfo enErrInfo;
            }

            /// <summary>
            /// AddRow fills the cells by index, so this column order must be kept: 0 designator, 1
            /// node, 2 path, 3 import value, 4 actual value, 5 error text; only the last two
            /// headers are localised through m_enLanguage.
            /// </summary>
            public ClassTableImportMsgBox()
            {
                M_dataTable = new DataTable("ImportResult");
                M_dataTable.Columns.Add("ModuleDesignator", typeof(string));
                M_dataTable.Columns.Add("Node", typeof(string));
                M_dataTable.Columns.Add("FullPath", typeof(string));
                M_dataTable.Columns.Add("Import", typeof(string));
                M_dataTable.Columns.Add(ClassLanguageString.GetLanguageString(m_enLanguage, "Actual setting"), typeof(string));
                M_dataTable.Columns.Add(ClassLanguageString.GetLanguageString(m_enLanguage, "Error"), typeof(string));
            }

            public DataTable M_dataTable { get; private set; }

            public void AddRow(StructData structData)
            {
                DataRow dataRow = M_dataTable.Rows.Add();
                // The designator is zero-padded to five digits, e.g. 42 becomes "00042"; node and
                // parameter number are joined with a dot, e.g. node 3, parameter 17 gives "3.17".
                dataRow[0] = string.Format("{0:00000}", structData.nDesignatorID);
                dataRow[1] = string.Format("{0}.{1}", structData.structNodeParameterNum.M_uNode, structData.structNodeParameterNum.M_uParNum);
                // A null path is stored as an empty string.
                dataRow[2] = structData.strFullPath != null ? structData.strFullPath : "";
                dataRow[3] = structData.structSetShowData.ToString();
                dataRow[4] = structData.structIsShowData.ToString();
                dataRow[5] = GetInfoText(structData.enErrInfo);
            }

            /// <summary>
            /// Both "no node" reasons share one text; any reason not listed falls back to the enum
            /// member's name.
            /// </summary>
            private static string GetInfoText(ClassSetPrmData.EnumInfo enInfo)
            {
                switch (enInfo)
                {
                    case ClassSetPrmData.EnumInfo.Err_ListCalculate: return "entry not in the list";
                    case ClassSetPrmData.EnumInfo.Err_NoNode1:
                    case ClassSetPrmData.EnumInfo.Err_NoNode2: return "node not selected or not found";
                    case ClassSetPrmData.EnumInfo.Err_NoFoundCurrentDesignator: return "module designator not found";
                    case ClassSetPrmData.EnumInfo.Err_Calculate: return "parameter not found";
                    case ClassSetPrmData.EnumInfo.Err_NoSetPrmData: return "value not taken";
                    default: return enInfo.ToString();
                }
            }
        }
        #endregion

        #region Export: Nodes und Scan-Handler
        /// <summary>
        /// Nodes der Matrix (ohne den PC-Node) in die Liste des Export-Dialogs; angehakt sind alle
        /// bzw. nur die der Kommandozeile (/EXPORT: N0..N7)
        /// </summary>
        private void SetCheckBox(ref FormExportParameterData formExportParameterData, CMatrix cMatrix, StructNode structNodePC, EnumNodeID enAllowedNodeID)
        {
            // Value number 0 of each node is used to test whether the matrix holds data for that
            // node at all.
            for (byte uNode = 0; uNode < CMatrix.cnNUM_OF_NODES; uNode++)
            {
                StructNode structNode = new StructNode(uNode);
                StructNodeValueNum structNodeValueNum = new StructNodeValueNum(structNode, 0);
                // The PC's own node is skipped only when structNodePC is set; nodes without data
                // for value 0 never appear in the list.
                if ((!structNodePC.IsEmpty && structNode.CompareTo(structNodePC) == 0) || !cMatrix.m_classVM.IsData(structNodeValueNum))
                {
                    continue;
                }
                string strDeviceName, strModuleName;
                int nHelpCode;
                cMatrix.GetDeviceName(structNodeValueNum, out strDeviceName);
                cMatrix.m_classVM.GetValueName(structNodeValueNum, out strModuleName, out nHelpCode);
                // With a device name the entry reads "device\module", otherwise just the module
                // name.
                string strName = string.IsNullOrEmpty(strDeviceName) ? strModuleName : strDeviceName + "\\" + strModuleName;
                // NONE means no restriction, so every listed node is checked; otherwise only nodes
                // whose bit is in the mask, e.g. N1ACS | N3CDS (0x0A) checks nodes 1 and 3.
                bool bChecked = (enAllowedNodeID == EnumNodeID.NONE) || ((enAllowedNodeID & structNode.M_enNodeID) != 0);
                formExportParameterData.AddNode(structNode, strName, bChecked);
            }
        }

        private void formDataInfo_OnScanValueNum(object sender, StructNodeValueNum structNodeValueNum)
        {
            // Unlike the data handlers below, nothing from this call is passed to SetScanFrame.
            ScanValueProfile("formDataInfo_OnScanValueNum()", structNodeValueNum, EnumQueueType.Direct);
        }

        private void formDataInfo_OnScanParameterNum(object sender, StructNodeParameterNum structNodeParameterNum)
        {
            ScanParameterProfile(structNodeParameterNum, EnumQueueType.Direct);
        }

        /// <summary>
        /// The edit request carries uPrmData; only on success is the frame returned in abMsgOut
        /// given to SetScanFrame, which drops it unless it is a reply.
        /// </summary>
        private void formDataInfo_OnScanEditParameterData(object sender, StructNodeParameterNum structNodeParameterNum, UInt32 uPrmData)
        {
            byte[,] abMsgOut;
            if (SendPrHApplnTrnsEdtPrm(structNodeParameterNum, uPrmData, out abMsgOut))
            {
                SetScanFrame(abMsgOut);
            }
        }

        private void formDataInfo_OnScanValueData(object sender, StructNodeValueNum structNodeValueNum)
        {
            byte[,] abMsgIn;
            // On success the returned reply is handled as if it had been received, so the tree
            // updates without waiting for the receive path.
            if (ScanValueData(structNodeValueNum, out abMsgIn))
            {
                SetScanFrame(abMsgIn);
            }
        }

        private void formDataInfo_OnScanParameterData(object sender, StructNodeParameterNum structNodeParameterNum)
        {
            byte[,] abMsgIn;
            if (ScanParameterData(structNodeParameterNum, out abMsgIn))
            {
                SetScanFrame(abMsgIn);
            }
        }

        /// <summary>
        /// Standardwert anfragen: EDIT_RST_DFLT wie setToDefault(), die Antwort (DATA_PRM) trägt den Standardwert
        /// </summary>
        private void formDataInfo_OnScanDefaultParameterNum(object sender, StructNodeParameterNum structNodeParameterNum)
        {
            // One frame row of send-buffer size, which the DLL fills with the default request
            // before SendFrame sends it without queueing.
            byte[,] abMsgOut = new byte[1, CMatrix.cnSendBuffSize];
            byte[,] abMsgIn;
            ClassDllApi.DllPrHApplnTrnsEdtDflt(structNodeParameterNum, abMsgOut);
            if (SendFrame("formDataInfo_OnScanDefaultParameterNum()", abMsgOut, out abMsgIn, EnumQueueType.Direct))
            {
                SetScanFrame(abMsgIn);
            }
        }

        /// <summary>
        /// Antwort, die eine Scan-Funktion direkt zurückgibt, wie einen empfangenen Frame verarbeiten
        /// </summary>
        private void SetScanFrame(byte[,] frame)
        {
            // Drops a missing frame, one too short to contain the value-number byte, and one whose
            // address byte is 0, which by the node mask addresses no node.
            if (frame == null || frame.GetLength(1) <= cnPROT_ValNum || frame[0, cnPROT_ADRESS_INDEX] == 0)
            {
                return;
            }
            // nur Antworten (DATA_...), keine Anfragen
            if ((frame[0, cnPROT_Identifier] & IDENTIFIER_MODE_MASK) != 0)
            {
                return;
            }
            // updateTree gets its own copy, so later reuse of the caller's buffer cannot change
            // what it processes.
            updateTree("SetScanFrame()", (byte[,])frame.Clone());
        }
        #endregion

        #region scanAllDataMatrix
        /// <summary>
        /// Matrix (Längen, Wert- und Parameterprofile) der Nodes vervollständigen; ohne Angabe alle gefundenen Nodes.
        /// Fragt wie GetNextNodeInfo() immer das nächste Fehlende an und wartet auf die Antwort;
        /// läuft auch im Import-Thread.
        /// </summary>
        private void scanAllDataMatrix(StructNode[] arrStructNode = null)
        {
            // Without an argument, the nodes come from the mask in m_classWaiting2.M_enNodeID2.
            if (arrStructNode == null)
            {
                arrStructNode = ClassNodeID.GetStructNodeIDs(m_classWaiting2.M_enNodeID2);
            }
            foreach (StructNode structNode in arrStructNode)
            {
                // Each node has its own try block, so an exception is logged and the remaining
                // nodes are still scanned.
                try
                {
                    int nFails = 0;
                    EnumScanEbene enScanEbene;
                    // The text returned by SearchNodeInfo serves as a progress marker: any change
                    // means a reply arrived and was stored.
                    string strState = SearchNodeInfo(structNode, out enScanEbene);
                    // The loop ends when everything is found, when GetNextNodeInfo has nothing
                    // left to request (bScan false), or after cnScanMatrixTries requests in a row
                    // without change.
                    while (enScanEbene != EnumScanEbene.AllFound && nFails < cnScanMatrixTries)
                    {
                        bool bScan;
                        GetNextNodeInfo(structNode, out enScanEbene, out bScan);
                        if (!bScan)
                        {
                            break;
                        }
                        string strStateNew = strState;
                        DateTime dtStart = DateTime.Now;
                        // Polls every 20 ms until the state text changes or cnScanMatrixTimeout
                        // (1000 ms) has elapsed, so a single request waits about one second at
                        // most.
                        while (strStateNew == strState && (DateTime.Now - dtStart).TotalMilliseconds < cnScanMatrixTimeout)
                        {
                            WaitScan(20);
                            strStateNew = SearchNodeInfo(structNode, out enScanEbene);
                        }
                        // Progress resets the counter. With three tries, three unanswered requests
                        // in a row end the node, but a reply after two unanswered requests resets
                        // the count to 0.
                        nFails = (strStateNew == strState) ? nFails + 1 : 0;
                        strState = strStateNew;
                    }
                    // The final state is logged for every node, including nodes that were given
                    // up.
                    ClassLogFile.WriteFunctionData("scanAllDataMatrix()", string.Format("{0}: {1}", structNode, strState));
                }
                catch (Exception ex)
                {
                    ClassLogFile.TraceException("scanAllDataMatrix()", ex);
                }
            }
        }

        /// <summary>
        /// warten; im UI-Thread dabei die Nachrichten (empfangene Frames) verarbeiten
        /// </summary>
        private void WaitScan(int nMilliseconds)
        {
            // On the UI thread DoEvents processes pending messages, so received frames can update
            // the matrix during the wait; on another thread the method only sleeps.
            if (!InvokeRequired)
            {
                Application.DoEvents();
            }
            Thread.Sleep(nMilliseconds);
        }
        #endregion

        #region PC Setup
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Delegates to the PC-setup open handler, so both menu entries behave the same.
            mnOpenPCSetup_Click(sender, e);
        }

        /// <summary>
        /// Speichern in die geöffnete bzw. mit /FILE: angegebene Datei (ohne Datei: Speichern unter)
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            saveSettingsToFile(m_strFileNameIni);
        }
        #endregion

        #region Compare Parameter Data
        /// <summary>
        /// Vergleich einer exportierten XML-Datei mit den Parametern am Bus: je Parameter der Wert der
        /// Datei neben dem aktuellen Wert, Abweichungen mit "&lt;&gt;" markiert
        /// </summary>
        private void compareParameterDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog ends the action before anything is scanned.
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.DefaultExt = "xml";
            openFileDialog1.Filter = ClassLanguageString.GetLanguageString(M_enLanguage, ClassLanguageString.cnstrFileExportFilter);
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.RestoreDirectory = true;
            if (openFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            ClassXmlExport.StructXmlParameter[] arrStructXmlParameter;
            try
            {
                // A file that fails to load is logged and reported, and the bus is not scanned.
                arrStructXmlParameter = ClassXmlExport.Load(openFileDialog1.FileName);
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("compareParameterDataToolStripMenuItem_Click()", ex);
                MessageBox.Show(ClassLanguageString.GetLanguageString(m_enLanguage, "The XML-file can't not import!") + "\r\n" + ex.Message,
                    ClassLanguageString.GetLanguageString(m_enLanguage, "Error"));
                return;
            }

            string strCompare = ClassLanguageString.GetLanguageString(m_enLanguage, ClassLanguageString.cnstrCompare);
            string strActual = ClassLanguageString.GetLanguageString(m_enLanguage, "Actual setting");
            // The table title and the file-value column are named after the chosen file; the last
            // column holds the "=" or "<>" marker.
            DataTable dataTable = new DataTable(strCompare + " - " + Path.GetFileName(openFileDialog1.FileName));
            dataTable.Columns.Add("Node", typeof(string));
            dataTable.Columns.Add("FullPath", typeof(string));
            dataTable.Columns.Add(Path.GetFileName(openFileDialog1.FileName), typeof(string));
            dataTable.Columns.Add(strActual, typeof(string));
            dataTable.Columns.Add(strCompare, typeof(string));

            // Node removal is disabled and the wait cursor shown while scanning; the finally block
            // restores both even after an exception.
            SetEnabledRemoveNode(false);
            UseWaitCursor = true;
            try
            {
                // The mask is read once, so the matrix scan, the designator mapping and the node
                // filter below all use the same set of nodes.
                EnumNodeID enNodeID = m_classWaiting2.M_enNodeID2;
                scanAllDataMatrix(ClassNodeID.GetStructNodeIDs(enNodeID));
                ClassDesignatorNode classDesignatorNode;
                ScanDesignatorNode(enNodeID, out classDesignatorNode);
                // Replaced before reading, so ReadParameterData's polling does not return entries
                // stored before this comparison.
                m_classProfileData = new ClassProfileData();

                foreach (ClassXmlExport.StructXmlParameter structXmlParameter in arrStructXmlParameter)
                {
                    // strNode starts with the file's node and parameter numbers and strBus starts
                    // empty; both stay that way when the designator cannot be mapped.
                    string strFile = structXmlParameter.structShowPrmData.M_strData.Trim();
                    string strBus = "";
                    string strNode = string.Format("{0}.{1}", structXmlParameter.uNodeNum, structXmlParameter.uPrmNum);

                    // Node über den Module-Designator, wie beim Import
                    StructNode structNode;
                    // The node is resolved through the module designator rather than the file's
                    // node number, so a module found on another node is still compared; it must
                    // also lie within the scanned mask.
                    if (classDesignatorNode.GetStructNode(structXmlParameter.nModuleDesignator, out structNode)
                        && (structNode.M_enNodeID & enNodeID) != 0)
                    {
                        StructNodeParameterNum structNodeParameterNum = new StructNodeParameterNum(structNode, structXmlParameter.uPrmNum);
                        // From here on the node column shows the bus node, which can differ from
                        // the node stored in the file.
                        strNode = string.Format("{0}.{1}", structNodeParameterNum.M_uNode, structNodeParameterNum.M_uParNum);
                        CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classPrmData = ReadParameterData(structNodeParameterNum);
                        StructShowData structShowData;
                        // The bus column is filled only when a reply arrived and the matrix could
                        // turn it into display text. Otherwise it stays empty and the row shows
                        // "<>", unless the file value is empty as well.
                        if (classPrmData != null && m_cMatrix.CalculatedData(classPrmData, out structShowData))
                        {
                            strBus = structShowData.M_strData.Trim();
                        }
                    }

                    DataRow dataRow = dataTable.Rows.Add();
                    dataRow[0] = strNode;
                    dataRow[1] = structXmlParameter.strFullPath;
                    dataRow[2] = strFile;
                    dataRow[3] = strBus;
                    dataRow[4] = IsEqualShowData(strFile, strBus) ? "=" : "<>";
                }
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("compareParameterDataToolStripMenuItem_Click()", ex);
            }
            finally
            {
                UseWaitCursor = false;
                SetEnabledRemoveNode(true);
            }
            FormShowTable.showDialog(dataTable);
        }

        /// <summary>
        /// aktuelle Parameterdaten am Bus (REQ_PRM, Antwort über updateTree() in m_classProfileData)
        /// </summary>
        private CMatrix.ClassTransfer.ClassParameterCoding_ParameterData ReadParameterData(StructNodeParameterNum structNodeParameterNum)
        {
            byte[,] abMsgIn;
            // The direct reply is accepted only if it addresses a node, carries parameter data,
            // and belongs to the requested node and parameter number.
            if (ScanParameterData(structNodeParameterNum, out abMsgIn) && abMsgIn != null && abMsgIn[0, cnPROT_ADRESS_INDEX] != 0
                && CMatrix.ClassTransfer.ClassParameterCoding_ParameterData.IsData(abMsgIn))
            {
                CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classPrmData = new CMatrix.ClassTransfer.ClassParameterCoding_ParameterData(abMsgIn);
                if (classPrmData.M_structNodeParameterNum.CompareTo(structNodeParameterNum) == 0)
                {
                    return classPrmData;
                }
            }
            // Otherwise m_classProfileData is polled every 20 ms for up to
            // ClassScanQueue.cnTimeout in case the receive path stores the reply there; after that
            // the result is null.
            DateTime dtStart = DateTime.Now;
            while ((DateTime.Now - dtStart).TotalMilliseconds < ClassScanQueue.cnTimeout)
            {
                CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classPrmData = m_classProfileData[structNodeParameterNum];
                if (classPrmData != null)
                {
                    return classPrmData;
                }
                WaitScan(20);
            }
            return null;
        }

        /// <summary>
        /// When both texts parse as numbers, they are compared with a tolerance of 1e-9, so "1.50"
        /// and "1.5" count as equal. Otherwise the texts are compared case-insensitively, e.g. "On"
        /// equals "ON", and two empty texts are equal.
        /// </summary>
        private static bool IsEqualShowData(string strData1, string strData2)
        {
            double dbData1, dbData2;
            if (double.TryParse(strData1, out dbData1) && double.TryParse(strData2, out dbData2))
            {
                return Math.Abs(dbData1 - dbData2) < 1e-9;
            }
            return string.Equals(strData1, strData2, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}

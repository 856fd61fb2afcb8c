/*
 * Diagnostic helpers of the main form. They show simulation flags, print a document through
 * ClassPrint, mirror a trace line into the status bar or the info window, and write text dumps.
 * DumpTree.txt and SaveTest.txt in GetMPIWorkPath are appended to, VMPM_Info.txt is overwritten,
 * and each file write catches and logs its exception. GetAllTreeInfo locates the inner TreeView
 * with FindTreeView and walks it depth-first through AddTreeInfo. The one menu handler that
 * changes state, removeEntryToolStripMenuItem_Click, drops a bus node from the tree, the waiting
 * list and both matrices.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NamespaceUserCtrlTreeView;
using CALDAZA;

namespace MPI
{
    public partial class mdiMPI
    {
        #region class ClassTestData...
        /// <summary>
        /// Testdaten (Menü "Test Data"): die Simulationsflags, mit denen das Programm läuft
        /// </summary>
        internal class ClassTestData
        {
            /// <summary>
            /// Starts with an empty table, so M_dataTable is not null before Read is first called;
            /// ToString depends on that.
            /// </summary>
            public ClassTestData()
            {
                M_dataTable = new DataTable();
            }

            public DataTable M_dataTable { get; private set; }
            public ClassSimulatorFlag.EnumSimulatorFlag M_enSimulation { get; private set; }

            /// <summary>
            /// Takes a snapshot of the flags and their table. The returned table is the same object
            /// that is stored in M_dataTable.
            /// </summary>
            public DataTable Read(ClassSimulatorFlag classSimulatorFlag)
            {
                M_enSimulation = classSimulatorFlag.m_enSimulation;
                M_dataTable = classSimulatorFlag.GetDataTable();
                return M_dataTable;
            }

            public override string ToString()
            {
                // The flags are cast to UInt64 and printed as at least eight hex digits. For
                // example, a value of 5 with 12 rows gives Simulation: 0x00000005; Rows: 12.
                return string.Format("Simulation: 0x{0:X8}; Rows: {1}", (UInt64)M_enSimulation, M_dataTable.Rows.Count);
            }
        }
        #endregion ... class ClassTestData

        #region printdoc
        /// <summary>
        /// Letzter Ausweg beim Drucken: die Datei über das Betriebssystem drucken (ClassPrint.printdoc)
        /// </summary>
        private void printdoc(string document, string strPrinterName = null)
        {
            // Any exception from ClassPrint is logged and shown together with the document path
            // instead of reaching the caller.
            try
            {
                ClassPrint classPrint = new ClassPrint(M_enLanguage);
                classPrint.printdoc(document, strPrinterName);
            }
            catch (Exception exc)
            {
                ClassLogFile.TraceException("printdoc()", exc);
                ClassMessageBox.Show4(this, exc.Message + "\r\n" + document, "Exception");
            }
        }
        #endregion

        #region ShowTraceFenster
        /// <summary>
        /// Trace-Anzeige: Stand der Abfrage im Status-Feld der Statusleiste (Simulationsflag StatusVisual)
        /// und in der Titelzeile des Info-Fensters (Kommandozeile /INFO)
        /// </summary>
        private void ShowTraceFenster(string strSender, object objInfo)
        {
            // The status bar target follows the StatusVisual flag. The info window target counts
            // only while that window exists and is visible. With neither target, the method
            // returns before building any text.
            bool bStatus = m_classSimulatorFlag.IsStatusVisual;
            bool bInfo = m_formInfo != null && !m_formInfo.IsDisposed && m_formInfo.Visible;
            if (!bStatus && !bInfo)
                return;

            // Example: sender Poll with trace counter 17 gives Poll 17; followed by the wait
            // state, plus a semicolon and objInfo's text when objInfo is not null.
            string strTrace = string.Format("{0} {1}; {2}", strSender, m_nCounterTrace2, m_enWaitForResponse);
            if (objInfo != null)
                strTrace += "; " + objInfo.ToString();

            // Text is only assigned when it differs, so repeated identical traces leave the
            // controls untouched.
            if (bStatus && toolStripStatusLabelStatus.Text != strTrace)
                toolStripStatusLabelStatus.Text = strTrace;
            if (bInfo && m_formInfo.Text != strTrace)
                m_formInfo.Text = strTrace;
        }
        #endregion

        #region DumpTree
        /// <summary>
        /// Schreibt den ganzen Baum in DumpTree.txt im Arbeitsverzeichnis (Debug-Protokoll)
        /// </summary>
        private void DumpTree(string strSender)
        {
            try
            {
                // The counter advances before the write, so the numbers in DumpTree.txt skip when
                // a write fails.
                m_nDumpTreeInfoCounter++;
                StringBuilder sBuilder = new StringBuilder(1024);
                sBuilder.AppendFormat("--- DumpTree {0}: {1}; {2} ---\r\n", m_nDumpTreeInfoCounter, strSender, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
                sBuilder.AppendLine(GetAllTreeInfo(treeViewNew));
                // GetMPIWorkPath is concatenated without a separator, so it must already end with
                // one. The file is appended to, never truncated.
                File.AppendAllText(GetMPIWorkPath() + "DumpTree.txt", sBuilder.ToString(), Encoding.Default);
            }
            catch (Exception exc)
            {
                ClassLogFile.TraceException("DumpTree()", exc);
            }
        }
        #endregion

        #region GetAllTreeInfo
        /// <summary>
        /// Alle Einträge des Baums, eingerückt nach Ebene, mit Hilfecode und Tag; am Ende die Anzahl je Ebene
        /// </summary>
        private string GetAllTreeInfo(UserControlTreeView userControlTreeView)
        {
            StringBuilder sBuilder = new StringBuilder(1024);
            List<int> listLevelCount = new List<int>();
            // The tree control is a user control, so the real TreeView is searched among its
            // children. If none is found, only the summary line is produced, for example Tree:
            // Nodes 0;.
            TreeView treeView = FindTreeView(userControlTreeView);
            if (treeView != null)
            {
                foreach (TreeNode trNode in treeView.Nodes)
                    AddTreeInfo(sBuilder, trNode, listLevelCount);
            }
            int nCount = 0;
            sBuilder.Append("Tree:");
            // One entry is written per depth reached, then the total. A tree with two roots that
            // each have one child gives Tree: Level0 2; Level1 2; Nodes 4;.
            for (int nLevel = 0; nLevel < listLevelCount.Count; nLevel++)
            {
                sBuilder.AppendFormat(" Level{0} {1};", nLevel, listLevelCount[nLevel]);
                nCount += listLevelCount[nLevel];
            }
            sBuilder.AppendFormat(" Nodes {0};\r\n", nCount);
            return sBuilder.ToString();
        }

        private void AddTreeInfo(StringBuilder sBuilder, TreeNode trNode, List<int> listLevelCount)
        {
            // Grows the per-level counts with zeros until this node's depth has a slot. Because a
            // node is visited right after its parent, at most one slot is added per call.
            while (listLevelCount.Count <= trNode.Level)
                listLevelCount.Add(0);
            listLevelCount[trNode.Level]++;

            // Two spaces per level, so a level-2 node is indented by four spaces.
            sBuilder.Append(new string(' ', 2 * trNode.Level));
            sBuilder.Append(trNode.Text);
            // Tags implementing IInterfaceTagNew also show their help code, and any non-null tag
            // adds its type name and ToString text.
            if (trNode.Tag is UserControlTreeView.IInterfaceTagNew)
                sBuilder.AppendFormat("; Help: {0}", ((UserControlTreeView.IInterfaceTagNew)trNode.Tag).M_nHelpCode);
            if (trNode.Tag != null)
                sBuilder.AppendFormat("; {0}: {1}", trNode.Tag.GetType().Name, trNode.Tag);
            sBuilder.AppendLine();
            foreach (TreeNode trChild in trNode.Nodes)
                AddTreeInfo(sBuilder, trChild, listLevelCount);
        }

        /// <summary>
        /// Depth-first search. It returns the control itself if it is a TreeView, otherwise the
        /// first TreeView among its descendants in Controls order. Null input gives null.
        /// </summary>
        private static TreeView FindTreeView(Control control)
        {
            if (control == null)
                return null;
            if (control is TreeView)
                return (TreeView)control;
            foreach (Control controlChild in control.Controls)
            {
                TreeView treeView = FindTreeView(controlChild);
                if (treeView != null)
                    return treeView;
            }
            return null;
        }
        #endregion

        #region AuswerttungVMPMAktuelleInfo
        /// <summary>
        /// Geräte, Werte und Parameter der Matrizen VM/PM auflisten (ClassVM_PM_Info),
        /// in VMPM_Info.txt speichern und anzeigen
        /// </summary>
        private void AuswerttungVMPMAktuelleInfo()
        {
            ClassVM_PM_Info classVM_PM_Info = new ClassVM_PM_Info();

            CMatrix.ClassTransfer.ClassValueProfile[] arrValueProfile;
            // Each value profile becomes either a device entry or a value entry. When
            // GetDeviceName succeeds, it adds a device line and a name line for its node;
            // otherwise it adds a value line with its unit.
            m_cMatrix.m_classVM.GetAllData(out arrValueProfile);
            foreach (CMatrix.ClassTransfer.ClassValueProfile classValueProfile in arrValueProfile)
            {
                string strDeviceName;
                EnumNodeID enNodeID;
                int nHelpCode;
                if (classValueProfile.GetDeviceName(out strDeviceName, out enNodeID, out nHelpCode))
                {
                    classVM_PM_Info.Add(new ClassVM_PM_Info.StructDevice(classValueProfile.M_dstNodeNum, strDeviceName, enNodeID, nHelpCode));
                    classVM_PM_Info.Add(new ClassVM_PM_Info.StructName(classValueProfile.M_dstNodeNum, classValueProfile.M_ValueName, classValueProfile.M_Designator));
                }
                else
                {
                    classVM_PM_Info.Add(new ClassVM_PM_Info.StructValue(classValueProfile.M_structDestinationNodeValNum,
                        classValueProfile.M_ValueName, classValueProfile.M_strUnitName, classValueProfile.M_Designator));
                }
            }

            CMatrix.ClassTransfer.ClassParameterProfile[] arrParameterProfile;
            // Parameters are added after all values, each with its node, parameter number, value
            // number, name and designator.
            m_cMatrix.m_classPM.GetAllData(out arrParameterProfile);
            foreach (CMatrix.ClassTransfer.ClassParameterProfile classParameterProfile in arrParameterProfile)
            {
                classVM_PM_Info.Add(new ClassVM_PM_Info.StructParameter(classParameterProfile.M_structNodeParameterNum.M_uNode,
                    classParameterProfile.M_ParameterNumber, classParameterProfile.M_ValueNumber,
                    classParameterProfile.M_strParameterName, classParameterProfile.M_Designator));
            }

            // The text is shown even when saving VMPM_Info.txt fails.
            string strInfo = classVM_PM_Info.ToString();
            try
            {
                File.WriteAllText(GetMPIWorkPath() + "VMPM_Info.txt", strInfo, Encoding.Default);
            }
            catch (Exception exc)
            {
                ClassLogFile.TraceException("AuswerttungVMPMAktuelleInfo()", exc);
            }
            ClassMessageBox.Show4(this, strInfo, "VM/PM Info (810)");
        }
        #endregion

        #region SaveTest / Dump
        /// <summary>
        /// Debug-Liste an SaveTest.txt im Arbeitsverzeichnis anhängen
        /// </summary>
        private void SaveTest(string strSender, IEnumerable<object> listData, string strInfo)
        {
            try
            {
                StringBuilder sBuilder = new StringBuilder(1024);
                sBuilder.AppendFormat("--- {0}; {1}; {2} ---\r\n", strSender, strInfo, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
                // A null list still writes the header and the blank separator line, and null items
                // are written as (null).
                if (listData != null)
                {
                    foreach (object obj in listData)
                        sBuilder.AppendLine(obj != null ? obj.ToString() : "(null)");
                }
                sBuilder.AppendLine();
                File.AppendAllText(GetMPIWorkPath() + "SaveTest.txt", sBuilder.ToString(), Encoding.Default);
            }
            catch (Exception exc)
            {
                ClassLogFile.TraceException("SaveTest()", exc);
            }
        }

        /// <summary>
        /// DataSet ins Logfile: je Tabelle die Zeilenzahl, mit Debug-Protokoll auch jede Zeile
        /// </summary>
        private void Dump(DataSet dataSet)
        {
            if (dataSet == null)
                return;
            // The flag is read once per call. Without it, only one row-count line per table is
            // logged; with it, every row is also logged with its items joined by semicolons.
            bool bProtokol = m_classSimulatorFlag.IsProtokol_Deb;
            foreach (DataTable dataTable in dataSet.Tables)
            {
                ClassLogFile.WriteFunctionData("Dump()", string.Format("{0}: {1} Rows", dataTable.TableName, dataTable.Rows.Count));
                if (bProtokol)
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                        ClassLogFile.WriteFunctionData("Dump()", string.Join(";", dataRow.ItemArray));
                }
            }
        }
        #endregion

        #region Menu Remove Entry / Test Data
        /// <summary>
        /// Den Bus-Node des gewählten Eintrags aus Baum und Matrizen entfernen (Reconnect holt ihn zurück)
        /// </summary>
        private void removeEntryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            object objTag = treeViewNew.GetSelectedNode_Tag();
            // Only level 1, 2 or 3 tags carry a node; any other selection does nothing.
            if (!(objTag is UserControlTreeView.IInterfaceTag_Level1_or_2_or_3))
                return;

            StructNode struNode = ((UserControlTreeView.IInterfaceTag_Level1_or_2_or_3)objTag).M_structNode;
            // Disables the remove entry and keeps its previous state, which is restored at the end
            // of the method.
            bool bRemoveNodeEnabled = SetEnabledRemoveNode(false);
            m_classTrace1.Add("removeEntryToolStripMenuItem_Click()", struNode.ToString());

            // wenn dieser Node im Parameter-Editier-Modus ist, dann deaktiviere diesen
            if (userControlParameter1.Tag is CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)
            {
                CMatrix.ClassTransfer.ClassParameterCoding_ParameterData cUserCtrlParData = (CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)userControlParameter1.Tag;
                // If the parameter panel is editing a parameter of this same node, the edit
                // timeout is stopped and the panel is detached. Reconnect is then enabled and
                // SetEditModeSperre is called with true, all before the node is removed.
                if (cUserCtrlParData.M_structNodeParameterNum.M_structNode.CompareTo(struNode) == 0)
                {
                    tm_EditTimeout.Enabled = false;
                    userControlParameter1.Tag = null;
                    SetReconnectEnable(true);
                    SetEditModeSperre("removeEntryToolStripMenuItem_Click()", true);
                }
            }

            // Scanning is stopped and the current tree, selection and display are cleared before
            // removal, so later timer ticks start from an empty scan list.
            tmGalviren.Stop();
            m_classTmScan.Clear();
            m_strCurrentTree = "";
            m_trNodeSelect = null;
            reset("removeEntryToolStripMenuItem_Click()", EnumUserControl.ClearDisplay | EnumUserControl.TextHelp);

            // Conf-Baum update
            treeViewNew.RemovedNode(struNode);
            // The node leaves the tree first, then the waiting list, then the value matrix and the
            // parameter matrix.
            m_classWaiting2.Remove(struNode);
            m_cMatrix.m_classVM.RemoveNode(struNode);
            m_cMatrix.m_classPM.RemoveNode(struNode);

            SetEnabledRemoveNode(bRemoveNodeEnabled);
        }

        /// <summary>
        /// Die Simulationsflags (Registry "Simulation") als Tabelle anzeigen
        /// </summary>
        private void testDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The flags are re-read on each click, so the dialog shows their current state.
            m_classTestData.Read(m_classSimulatorFlag);
            ClassLogFile.WriteFunctionData("testDataToolStripMenuItem_Click()", m_classTestData.ToString());
            FormShowTable.showDialog(m_classTestData.M_dataTable);
        }
        #endregion
    }
}

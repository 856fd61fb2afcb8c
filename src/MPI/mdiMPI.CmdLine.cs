/*
 * Imports an XML parameter file into the connected device nodes on a worker thread, lists FTDI
 * adapters in a table, and parses the program's command-line switches. The import first scans the
 * node matrix and builds a designator map. It then turns each XML row into raw parameter data,
 * collecting successes and failures in a ClassSetPrmData. It sends set-parameter telegrams in
 * repeated rounds until the profile data agrees or the round limit is reached, then shows a result
 * table. ClassCmdLine passes each argument to Add, and nested classes parse the /EXPORT:,
 * /IMPORT:, /FILE: and /LOG: payloads into IsEmpty-guarded results; static fields hold the shared
 * language, work-path file names and the parsed command line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using MPI.Versuch;
using Microsoft.Win32;
using CALDAZA;

namespace MPI
{
    public partial class mdiMPI : Form
    {
        public static ClassVersuch m_classVersuch = new ClassVersuch();
        public static ClassTrace1 m_classTrace1 = new ClassTrace1();

        /// <summary>
        /// Starts as null, so no UART log object exists until one is assigned.
        /// </summary>
        public static ClassUartLog m_classUartLog = null;
        /// <summary>
        /// Static readonly, so the work path is read once when the type is initialized and later
        /// changes to the work path are not reflected.
        /// </summary>
        private static readonly string cnstrTreeFileInfo = GetMPIWorkPath() + "TreeInfo.txt";
        /// <summary>
        /// Language used by every GetLanguageString lookup in the import thread and its dialogs.
        /// </summary>
        private static StructLanguage m_enLanguage = StructLanguage.Default();

        public static readonly string cnSimulationFilename = GetMPIWorkPath() + "Simulation.txt";
        /// <summary>
        /// Refers to the same array object as CMatrix, not a copy, so changes made through either
        /// name are seen by both.
        /// </summary>
        private static readonly StructNode[] cnArrStructNodeScan = CMatrix.cnArrStructNode;
        /// <summary>
        /// Same array reference as the CMatrix device value-number table.
        /// </summary>
        private static readonly StructNodeValueNum[] cnArrStructNodeValueNumScan = CMatrix.cnArrStructNodeValueNumDevice;
        /// <summary>
        /// Instance-based lookup used by the FTDI table for its localized column and cell texts.
        /// </summary>
        public static ClassLanguageString m_classLanguage = new ClassLanguageString();

        //----- Usermode -----
        private static FormModusLevel.StructUserLevelId m_structUserLevelId = new FormModusLevel.StructUserLevelId();

        /// <summary>
        /// Thread body for the XML import; it expects a StructThreadImportParameter and skips
        /// straight to re-enabling node removal for any other argument. Control and dialog work
        /// goes through Invoke, while the slider form is updated directly.
        /// </summary>
        [STAThread]
        private void threadImport(object objPar)
        {
            // Set only after telegrams were actually sent; it decides whether a reconnect is
            // triggered at the end.
            bool boolUserSetting = false;
            // With any other parameter type the whole import is skipped, but node removal is still
            // re-enabled below.
            if (objPar is StructThreadImportParameter)
            {
                var structThreadImportParameter = ((StructThreadImportParameter)objPar);
                FormSlider formSlider = structThreadImportParameter.m_formSlider;
                // Node removal stays disabled for the whole import and is re-enabled after the
                // try/catch, so an ordinary exception does not leave it off.
                SetEnabledRemoveNode(false);

                try
                {
                    // Collects one entry per XML row, either with raw data to send or with an
                    // error kind for the result table.
                    var classSetPrmData = new ClassSetPrmData();
                    ClassDesignatorNode classDesignatorNode;
                    // Reset here and again just before sending, so the comparison in the send loop
                    // starts from an empty profile.
                    m_classProfileData = new ClassProfileData();

                    // Bit mask of the nodes to import into; it also filters XML rows by node
                    // further down.
                    var enNodeID = m_classWaiting2.M_enNodeID2;
                    formSlider.M_strInfo2 = ClassLanguageString.GetLanguageString(m_enLanguage, "Scan Matrix");
                    // Scanning must come before reading the XML, because the designator lookup and
                    // the IsData check below depend on the scanned matrix.
                    StructNode[] arrStructNode = ClassNodeID.GetStructNodeIDs(enNodeID);
                    Invoke(new Action(() => UseWaitCursor = true));     // Steuerelemente und Dialoge nur im UI-Thread (Mono: sonst zwei Threads in X11 und libgdiplus)
                    if (Type.GetType("Mono.Runtime") == null) Application.DoEvents();   // Mono: DoEvents im Import-Thread greift in die X11-Schleife des UI-Threads ein
                    scanAllDataMatrix(arrStructNode);
                    // Fills classDesignatorNode, which maps module designators to the node where
                    // that module is currently found.
                    ScanDesignatorNode(enNodeID, out classDesignatorNode);
                    System.Console.WriteLine("CMatrix(b): {0}", m_cMatrix.m_classVM.M_uVCounter);

                    // Progress reaches 30 % once the scan is done.
                    formSlider.SetBarGraph(FormSlider.EnumProgressBarValue.p30);

                    formSlider.M_strInfo2 = ClassLanguageString.GetLanguageString(m_enLanguage, "Calculated Data");

                    // Loads every XML row; Save stores them in the trace data set before any
                    // mapping is done.
                    var arrStructXmlParameter = ClassXmlExport.Load(structThreadImportParameter.m_strFilename);
                    ClassDataSetTrace.Save(arrStructXmlParameter);

                    int nCountXmlLine = arrStructXmlParameter.Length;
                    var sb = new StringBuilder();
                    for (int ii = 0; ii < nCountXmlLine; ii++)
                    {
                        // Copies the row fields into one anonymous object so the rest of the loop
                        // reads from a single local.
                        var xmlParameter = new
                        {
                            structFormatID = arrStructXmlParameter[ii].structFormatID.Value,
                            structNodeParameterNumXML = new StructNodeParameterNum(arrStructXmlParameter[ii].uNodeNum, arrStructXmlParameter[ii].uPrmNum),
                            strShowData = arrStructXmlParameter[ii].structShowPrmData.M_strData,
                            structShowPrmData = arrStructXmlParameter[ii].structShowPrmData,
                            structShowListPrmData = arrStructXmlParameter[ii].structShowListPrmData,
                            nModuleDesignator = arrStructXmlParameter[ii].nModuleDesignator,
                            M_structNodePath = arrStructXmlParameter[ii].M_structNodePath,
                            classDP2 = arrStructXmlParameter[ii].classDP2,
                            classUnitRangeBase2 = arrStructXmlParameter[ii].classUnitRangeBase2,
                            uPrmMag = arrStructXmlParameter[ii].uPrmMag
                        };
                        var structNodeParameterNum = xmlParameter.structNodeParameterNumXML;
                        int numDesignatorModul = xmlParameter.nModuleDesignator;
                        // Rows with designator 0 are skipped silently and produce neither a
                        // success nor an error entry.
                        if (numDesignatorModul != 0)
                        {
                            StructNode structNodeRes;
                            // If the designator now lives on a different node, the parameter is
                            // moved there and keeps its number. For example, a row saved on node A
                            // with designator 5 is written to node B when the scan finds
                            // designator 5 on B.
                            if (classDesignatorNode.GetStructNode(numDesignatorModul, out structNodeRes))
                            {
                                if (structNodeRes.CompareTo(structNodeParameterNum.M_structNode) != 0)
                                {
                                    structNodeParameterNum = new StructNodeParameterNum(structNodeRes, structNodeParameterNum.M_uParNum);
                                }
                            }
                            else
                            {
                                // A designator not found in the scan becomes an error entry, and
                                // the row is not processed further.
                                classSetPrmData.Add(ClassSetPrmData.EnumInfo.Err_NoFoundCurrentDesignator, structNodeParameterNum, xmlParameter.structShowPrmData);
                                continue;
                            }
                            // Bitwise AND of the node bytes: a row counts only if its node bit is
                            // in the scanned set. With a set of N1|N2 and a row on N3, the result
                            // is 0 and the row becomes Err_NoNode2.
                            if (((byte)structNodeParameterNum.M_enNodeID & (byte)enNodeID) != 0)
                            {
                                // Per-row trace text, written later to TestImportData.txt.
                                sb.AppendFormat("{0} {1}; {2}; {3};\r\n", ii, xmlParameter.M_structNodePath, xmlParameter.structFormatID, xmlParameter.strShowData);
                                // The parameter must exist in the scanned parameter model;
                                // otherwise the row is recorded as Err_Calculate.
                                if (m_cMatrix.m_classPM.IsData(structNodeParameterNum))
                                {
                                    // List parameters are matched by their displayed text rather
                                    // than computed from a number.
                                    if (xmlParameter.structFormatID.IsList)
                                    {
                                        // -1 and the placeholder text remain when no list entry
                                        // matches; they are only used for the trace and the branch
                                        // below.
                                        int nIndList = -1;
                                        string strFind = "Fail !!!";
                                        var uMinimum = m_cMatrix.m_classPM.GetMinimum(structNodeParameterNum);
                                        if (xmlParameter.structShowListPrmData != null)
                                        {
                                            var arrShowListPrmData = xmlParameter.structShowListPrmData;
                                            for (int nIndex = 0; nIndex < arrShowListPrmData.Length; nIndex++)
                                            {
                                                // Exact, case-sensitive comparison; the first
                                                // matching entry wins.
                                                if (xmlParameter.strShowData == arrShowListPrmData[nIndex].M_strData)
                                                {
                                                    strFind = arrShowListPrmData[nIndex].M_strData;
                                                    nIndList = nIndex;
                                                    break;
                                                }
                                            }
                                        }
                                        if (nIndList != -1)
                                        {
                                            // Raw value is the parameter minimum plus the list
                                            // position. With a minimum of 2 and a match at index
                                            // 2, the raw value is 4.
                                            var uData = uMinimum + Convert.ToUInt32(nIndList);
                                            classSetPrmData.Add(ClassSetPrmData.EnumInfo.NoList, structNodeParameterNum, xmlParameter.structShowPrmData, uData);
                                        }
                                        else
                                        {
                                            // Reached when the row has no list or no entry text
                                            // matches.
                                            classSetPrmData.Add(ClassSetPrmData.EnumInfo.Err_ListCalculate, structNodeParameterNum, xmlParameter.structShowPrmData);
                                        }
                                        sb.AppendFormat("  -> List [{0}]; {1} -> {2}\r\n", nIndList, xmlParameter.strShowData, strFind);
                                    }
                                    else
                                    {
                                        // Used only for the trace text; the value actually sent
                                        // comes from ClassDataSetTrace.Calculate.
                                        double dbWert = 0;
                                        double dbValue = 0;

                                        sb.AppendFormat("  -> Berechnung: {0}; {1}; \r\n", xmlParameter.classDP2, xmlParameter.classUnitRangeBase2);
                                        // Converts the displayed string into raw parameter data
                                        // using the decimal-point and unit range/base settings;
                                        // this is the value that is sent.
                                        uint uNewPrmData = ClassDataSetTrace.Calculate(xmlParameter.strShowData, xmlParameter.classDP2, xmlParameter.classUnitRangeBase2);
                                        classSetPrmData.Add(ClassSetPrmData.EnumInfo.NoList, structNodeParameterNum, xmlParameter.structShowPrmData, uNewPrmData);

                                        var strCalculated = "";
                                        // Converts the stored raw value back to text as a
                                        // cross-check; a mismatch only prints to the console and
                                        // does not change what is imported.
                                        ClassDataSetTrace.Calculate(xmlParameter.uPrmMag, xmlParameter.classDP2, xmlParameter.classUnitRangeBase2, out strCalculated);
                                        if (strCalculated != xmlParameter.strShowData)
                                        {
                                            Console.WriteLine("Test wrong");
                                        }

                                        // These three Test lines repeat the conversions in both
                                        // directions and only add to the trace text.
                                        sb.AppendFormat("    Test1: {0}\r\n", ClassDataSetTrace.Calculate(xmlParameter.uPrmMag, xmlParameter.classDP2, xmlParameter.classUnitRangeBase2, out strCalculated));
                                        sb.AppendFormat("    Test2: {0} -> {1}\r\n", xmlParameter.uPrmMag, ClassDataSetTrace.Calculate(xmlParameter.strShowData, xmlParameter.classDP2, xmlParameter.classUnitRangeBase2));
                                        StructShowData structShowDataTest;
                                        ClassGlobalFunction.CalculateValuePrmDataToDisplay(xmlParameter.classDP2, xmlParameter.uPrmMag, xmlParameter.classUnitRangeBase2, out structShowDataTest, null);
                                        sb.AppendFormat("    Test3: {0} -> {1}\r\n", xmlParameter.uPrmMag, structShowDataTest);

                                        // Trace-only computation of the scaled raw value: (value ×
                                        // Multiplicator_2 − base) × 65535 / range. For "50" with
                                        // multiplicator 1, base 0 and range 100, this gives
                                        // 32767.5.
                                        if (double.TryParse(xmlParameter.strShowData, out dbWert))
                                        {
                                            sb.AppendFormat("     ({0}) {1} -> \r\n", xmlParameter.strShowData, dbWert);
                                            var dbUnitBase = xmlParameter.classUnitRangeBase2.M_dbUnitBase;
                                            var dbUnitRange = xmlParameter.classUnitRangeBase2.M_dbUnitRange;
                                            var dbWertScaled = dbWert * xmlParameter.classDP2.Multiplicator_2;
                                            dbValue = (dbWertScaled - dbUnitBase) * 65535d / (dbUnitRange);
                                        }
                                        else
                                            sb.AppendFormat("     Fehler: falsche Konvertierung !\r\n", xmlParameter.strShowData);

                                        // dbValue stays 0 when the text could not be parsed.
                                        sb.AppendFormat("  -> Ergebnis: {0};\r\n", dbValue);
                                    }
                                }
                                else
                                {
                                    classSetPrmData.Add(ClassSetPrmData.EnumInfo.Err_Calculate, structNodeParameterNum, xmlParameter.structShowPrmData);
                                    sb.AppendLine("  -> Fail");
                                }
                            }
                            else
                            {
                                classSetPrmData.Add(ClassSetPrmData.EnumInfo.Err_NoNode2, structNodeParameterNum, xmlParameter.structShowPrmData);
                            }
                        }
                    }

                    // With no valid entries collected, nothing is sent and only an error message
                    // is shown.
                    if (classSetPrmData.M_PrmData_Length == 0)
                    {
                        formSlider.SetBarGraph(FormSlider.EnumProgressBarValue.Error);
                        formSlider.M_strInfo2 = ClassLanguageString.GetLanguageString(m_enLanguage, "Import XML-file Result");

                        var strFehlermeldung = ClassLanguageString.GetLanguageString(m_enLanguage, "The XML-file can't not import!");
                        var strFehler = ClassLanguageString.GetLanguageString(m_enLanguage, "Import Error");
                        Invoke(new Func<DialogResult>(() => MessageBox.Show(strFehlermeldung, strFehler)));
                    }
                    else if (formSlider.DialogResult != DialogResult.Cancel)
                    {
                        // Sending starts at 60 % progress; after a cancel in the slider, neither
                        // sending nor the result check runs.
                        formSlider.SetBarGraph(FormSlider.EnumProgressBarValue.p60);
                        formSlider.M_strInfo2 = ClassLanguageString.GetLanguageString(m_enLanguage, "Set prameter data");
                        sb.AppendLine();
                        sb.AppendLine(" --- uNewPrnData ---");
                        // Overwrites the trace file in the work path on every import that reaches
                        // this step.
                        File.WriteAllText(GetMPIWorkPath() + "TestImportData.txt", sb.ToString(), Encoding.Default);
                        // The form is created through Invoke, so its handle belongs to the UI
                        // thread.
                        var dlgGetNodeID = (FormGetNodeID)Invoke(new Func<Form>(() => new FormGetNodeID()));
                        Invoke(new Action(() => UseWaitCursor = true));
                        // Single-row buffers reused for every telegram in the send loop.
                        byte[,] bufUsbTxCmdTelegram = new byte[1, CMatrix.cnRcvBuffSize];
                        var arrByTelegram = new byte[1, CMatrix.cnSendBuffSize];
                        // Runs GetAllNode on the UI thread; its returned node set is not used
                        // here.
                        Invoke(new Func<EnumNodeID>(dlgGetNodeID.GetAllNode));
                        ClassSetPrmData.StructPrmData[] arrSetPrmData;
                        classSetPrmData.GetData(out arrSetPrmData);
                        // A fresh profile means every entry is missing in the first round, so all
                        // of them are sent at least once.
                        m_classProfileData = new ClassProfileData();
                        if (arrSetPrmData.Length > 0)
                        {
                            // Up to 40 rounds; each round resends only entries whose profile value
                            // is missing or differs, and the loop stops early when a round sends
                            // nothing. For 10 entries, round 1 might send 10, round 2 the 2 that
                            // still differ, and round 3 none, which ends the loop. If the profile
                            // never gains matching entries, all 40 rounds are used.
                            for (int nRound = 0; nRound < 40; nRound++)
                            {
                                int nSent = 0;
                                foreach (var structPrmData in arrSetPrmData)
                                {
                                    var infoParameterData = m_classProfileData[structPrmData.structNodeParameterNum];
                                    if (infoParameterData == null || infoParameterData.M_uParData != structPrmData.uPrmData)
                                    {
                                        nSent++;
                                        // Builds the set-parameter telegram for this node and
                                        // parameter, then PcPrepareFrame finishes the frame in
                                        // place.
                                        ClassDllApi.DllPrHApplnTrnsSetPrm(structPrmData.structNodeParameterNum, structPrmData.uPrmData, arrByTelegram);
                                        ClassGlobalFunction.PcPrepareFrame(ref arrByTelegram);
                                        var enSrcNodeID = EnumNodeID.NONE;
                                        // If the source node cannot be decoded, the telegram is
                                        // not routed but still counts as sent for this round.
                                        if (ClassGlobalFunction.GetSrcNodeNum(arrByTelegram, out enSrcNodeID))
                                        {
                                            // Only telegrams whose source node is in
                                            // m_SrcNodeNum's node set also go through
                                            // DllPrHandlerSetParam into the USB command buffer;
                                            // all decoded telegrams are routed directly.
                                            if (Convert.ToBoolean((byte)enSrcNodeID & (byte)m_SrcNodeNum.M_enNodeID))
                                            {
                                                ClassDllApi.DllPrHandlerSetParam(arrByTelegram, bufUsbTxCmdTelegram);
                                            }
                                            PcRouter("threadImport()", ref arrByTelegram, ref bufUsbTxCmdTelegram, EnumQueueType.Direct);
                                        }
                                        // Pause between telegrams within a round.
                                        Thread.Sleep(cnNUM_PRM_ROW);
                                        if (Type.GetType("Mono.Runtime") == null) Application.DoEvents();
                                    }
                                }
                                if (nSent == 0)
                                {
                                    break;
                                }
                                // Wait between rounds so replies can update the profile before the
                                // next comparison.
                                Thread.Sleep(WRITE_TIMEOUT);
                                if (Type.GetType("Mono.Runtime") == null) Application.DoEvents();
                            }
                            // A final wait after the last round, so late replies can arrive before
                            // the verification below.
                            Thread.Sleep(WRITE_TIMEOUT);
                            if (Type.GetType("Mono.Runtime") == null) Application.DoEvents();
                            // Set only when at least one entry was sent, which triggers the
                            // reconnect after the thread finishes.
                            boolUserSetting = true;
                        }

                        Invoke(new Action(() => UseWaitCursor = false));
                        // Skips the result check if the slider was cancelled during sending.
                        if (formSlider.DialogResult != DialogResult.Cancel)
                        {
                            formSlider.SetBarGraph(FormSlider.EnumProgressBarValue.p80);
                            formSlider.M_strInfo2 = ClassLanguageString.GetLanguageString(m_enLanguage, "check result data");
                            bool bAllTaken = true;
                            var sbTrace = new StringBuilder(1024);
                            // Entries that failed during mapping get rows carrying their recorded
                            // error kind.
                            var structSetPrmDataTempFail = classSetPrmData.GetFailData();
                            var formResultSetPrmData = (FormResultSetPrmData)Invoke(new Func<Form>(() => new FormResultSetPrmData()));
                            var classTableImportMsgBox = new ClassTableImportMsgBox();
                            for (int i = 0; i < structSetPrmDataTempFail.Length; i++)
                            {
                                sbTrace.AppendFormat("{0}\r\n", structSetPrmDataTempFail[i]);
                                var structData = new ClassTableImportMsgBox.StructData();
                                int nDesignator = 0;
                                // The designator column stays at its default when the matrix has
                                // no designator for this parameter.
                                if (m_cMatrix.GetModuleDesignator(structSetPrmDataTempFail[i].structNodeParameterNum, out nDesignator))
                                {
                                    structData.nDesignatorID = nDesignator;
                                }
                                structData.structNodeParameterNum = structSetPrmDataTempFail[i].structNodeParameterNum;
                                structData.strFullPath = m_cMatrix.GetFullPath(structSetPrmDataTempFail[i].structNodeParameterNum);
                                structData.structSetShowData = structSetPrmDataTempFail[i].structShowData;
                                structData.enErrInfo = structSetPrmDataTempFail[i].m_enErrInfo;
                                classTableImportMsgBox.AddRow(structData);
                            }

                            ClassSetPrmData.StructPrmData[] arrSetPrmDataTemp = null;
                            classSetPrmData.GetData(out arrSetPrmDataTemp);
                            int nCountFailSetPrm = 0;
                            // Second check against the profile: entries still missing or differing
                            // become Err_NoSetPrmData rows, showing the current device value when
                            // one is known.
                            for (int i = 0; i < arrSetPrmDataTemp.Length; i++)
                            {
                                var infoParameterData = m_classProfileData[arrSetPrmDataTemp[i].structNodeParameterNum];
                                if (infoParameterData == null || infoParameterData.M_uParData != arrSetPrmDataTemp[i].uPrmData)
                                {
                                    nCountFailSetPrm++;
                                    var structShowDataTemp = new StructShowData();
                                    if (infoParameterData != null)
                                    {
                                        // The current value is only computed when a profile entry
                                        // exists; otherwise an empty show-data is used.
                                        m_cMatrix.CalculatedData(infoParameterData, out structShowDataTemp);
                                    }
                                    var structData = new ClassTableImportMsgBox.StructData();
                                    int nDesignator = 0;
                                    if (m_cMatrix.GetModuleDesignator(arrSetPrmDataTemp[i].structNodeParameterNum, out nDesignator))
                                    {
                                        structData.nDesignatorID = nDesignator;
                                    }

                                    structData.structNodeParameterNum = arrSetPrmDataTemp[i].structNodeParameterNum;
                                    structData.strFullPath = m_cMatrix.GetFullPath(arrSetPrmDataTemp[i].structNodeParameterNum);
                                    structData.structSetShowData = arrSetPrmDataTemp[i].structShowData;
                                    structData.structIsShowData = structShowDataTemp;
                                    structData.enErrInfo = ClassSetPrmData.EnumInfo.Err_NoSetPrmData;
                                    classTableImportMsgBox.AddRow(structData);
                                }
                            }
                            // Binding the grid must happen on the UI thread, so it goes through
                            // Invoke.
                            Invoke(new Action(() => formResultSetPrmData.dataGridView1.DataSource = classTableImportMsgBox.M_dataTable));

                            // The status shows successful entries out of all entries, plus the
                            // unconfirmed count. With 8 valid, 2 failed and 1 unconfirmed, it
                            // reads "8 von 10 (1)".
                            int nCountOfMax = classSetPrmData.M_PrmData_Fail_Length + classSetPrmData.M_PrmData_Length;
                            Invoke(new Action(() => formResultSetPrmData.toolStripStatusLabelInfo.Text = string.Format("{0} von {1} ({2})", classSetPrmData.M_PrmData_Length,
                                                                                                nCountOfMax, nCountFailSetPrm)));
                            formSlider.SetBarGraph(FormSlider.EnumProgressBarValue.p100);
                            formSlider.M_strInfo2 = "";
                            // The result dialog opens only when mapping failures or unconfirmed
                            // entries exist; otherwise a message box confirms that everything was
                            // taken over.
                            if ((classSetPrmData.M_PrmData_Fail_Length > 0) || (nCountFailSetPrm > 0))
                            {
                                bAllTaken = false;
                                Invoke(new Func<DialogResult>(formResultSetPrmData.ShowDialog));
                            }
                            if (bAllTaken)
                            {
                                Invoke(new Func<DialogResult>(() => MessageBox.Show("Es wurden alle Daten übernommen!", "Info")));
                            }
                            // The result form was created on the UI thread, so it is disposed
                            // there too.
                            Invoke(new Action(formResultSetPrmData.Dispose));
                            formSlider.SetBarGraph(FormSlider.EnumProgressBarValue.pEnd);
                            formSlider.M_strInfo2 = ClassLanguageString.GetLanguageString(m_enLanguage, "");
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    //Thread was aborted externally
                }
                catch (Exception ex)
                {
                    // Any exception ends the import with an error bar and a message that includes
                    // the exception text.
                    ClassLogFile.TraceException("frmMain.importXmlFileToolStriplMenuItem_Click()", ex);
                    formSlider.SetBarGraph(FormSlider.EnumProgressBarValue.Error);
                    Invoke(new Func<DialogResult>(() => MessageBox.Show(ClassLanguageString.GetLanguageString(m_enLanguage, "The XML-file can't not import!") + "\r\n" + ex.Message,
                        ClassLanguageString.GetLanguageString(m_enLanguage, "Import Error"))));
                }
            }
            // Runs after the try/catch, whether the import succeeded, failed with an ordinary
            // exception or was skipped.
            SetEnabledRemoveNode(true);
            if (boolUserSetting)
            {
                // Reconnect runs on the UI thread and only after parameters were sent.
                this.Invoke(new DelReconnectToolStripMenuItem(reconnectToolStripMenuItem_Click), this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows a table with one row per FTDI device, preferring the list cached in m_classSerial
        /// and rescanning only when that list is null or empty.
        /// </summary>
        private void testFTDIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var dataTable = new DataTable("TestFtdi");
            // The data column name is localized, so rows must use the same variable as the column
            // key.
            var strDataLang = m_classLanguage.GetLanguageString("Data");
            dataTable.Columns.Add("Info", typeof(string));
            dataTable.Columns.Add(strDataLang, typeof(string));
            dataTable.Columns.Add("PortName", typeof(string));
            dataTable.Columns.Add("FtdiName", typeof(string));
            dataTable.Columns.Add("LibVersion", typeof(UInt32));
            dataTable.Columns.Add("DriverVersion", typeof(UInt32));
            var arrStructFtdiInfo = m_classSerial.M_arrStructFtdiInfo;
            // True for both a null and an empty cached list.
            var bEmpty = false;
            if (arrStructFtdiInfo != null)
            {
                if (arrStructFtdiInfo.Length == 0)
                {
                    bEmpty = true;
                }
            }
            else
                bEmpty = true;
            if (bEmpty)
            {
                arrStructFtdiInfo = ClassFtdiApi.Scann2();
            }
            // If the rescan also returns null, the dialog opens with an empty table.
            if (arrStructFtdiInfo != null)
            {
                for (int i = 0; i < arrStructFtdiInfo.Length; i++)
                {

                    var newRow = dataTable.Rows.Add();
                    newRow["Info"] = arrStructFtdiInfo[i].ToString();
                    // Shows a localized "No" for devices whose info is empty and "Yes" otherwise.
                    newRow[strDataLang] = m_classLanguage.GetLanguageString(arrStructFtdiInfo[i].IsEmpty ? "No" : "Yes");
                    newRow["PortName"] = arrStructFtdiInfo[i].M_strComPortName;
                    newRow["FtdiName"] = arrStructFtdiInfo[i].M_strFtdiName;
                    newRow["LibVersion"] = arrStructFtdiInfo[i].M_uLibVersion;
                    newRow["DriverVersion"] = arrStructFtdiInfo[i].M_uDriverVersion;
                }
            }
            FormShowTable.showDialog(dataTable);
        }

        /// <summary>
        /// Parses the program arguments into flags and payload objects; payload fields never stay
        /// null, because each one starts with an empty instance.
        /// </summary>
        internal class ClassCmdLine
        {
            /// <summary>
            /// Splits a file argument into folder and file name and returns whether it is usable.
            /// "C:\Data\*.xml" gives folder "C:\Data\" and no file name; "C:\Data\a.xml" gives
            /// folder "C:\Data" and the full path as file name; "C:\Data" is kept as the folder;
            /// "Data" returns false. An exception from the Path methods also returns false.
            /// </summary>
            private static bool ConvFileXml(string strCmdPar, out string strPath, out string strFilename)
            {
                strPath = "";
                strFilename = "";
                try
                {
                    if (!string.IsNullOrEmpty(strCmdPar))
                    {
                        // The upper-case copy is used only for matching; substrings are taken from
                        // the original text.
                        var strCmd = strCmdPar.ToUpper();
                        // A "*.xml" pattern anywhere in the text ends the folder part, and no file
                        // name is set.
                        var index1 = strCmd.IndexOf("*.XML");
                        if (index1 != -1)
                        {
                            strPath = strCmdPar.Substring(0, index1);
                            return true;
                        }
                        // The extension check is case-insensitive because it runs on the
                        // upper-case copy.
                        var strExt = Path.GetExtension(strCmd);
                        if (strExt == ".XML")
                        {
                            strPath = Path.GetDirectoryName(strCmdPar);
                            strFilename = strCmdPar;
                        }
                        else
                        {
                            // Without a file extension, the text must begin with a drive letter,
                            // so ":\" has to sit at index 1.
                            if (strCmd.IndexOf(":\\") != 1)
                            {
                                return false;
                            }
                            // A trailing wildcard is cut off, so "D:\Out\*" gives folder
                            // "D:\Out\".
                            var index2 = strCmdPar.LastIndexOf('*');
                            if (index2 != -1)
                            {
                                strPath = strCmdPar.Substring(0, index2);
                            }
                            else
                            {
                                strPath = strCmdPar;
                            }
                            strFilename = "";
                        }
                        return true;
                    }
                }
                catch (Exception)
                {
                }
                return false;
            }

            /// <summary>
            /// Parses an "/EXPORT:" argument whose payload is a list of tokens separated by
            /// semicolons: node switches, a serial number, a tag and a path.
            /// </summary>
            public class ClassExportCmdLine
            {
                public const string cnstrCmd = "/EXPORT:";
                private const string cnstrSerienNumber = "SNO";
                private const string cnstrTag = "TAG";
                private readonly string m_strCmd = "";
                private readonly EnumNodeID m_enNodeID;

                public ClassExportCmdLine(string strCmdExport = null)
                {
                    this.IsEmpty = true;
                    this.M_strFilename = "";
                    this.M_strPath = "";
                    m_enNodeID = EnumNodeID.NONE;
                    this.M_strSerienNumber = "";
                    this.M_strTag = "";
                    // The prefix check ignores case and must match at the very start of the
                    // argument.
                    if ((!string.IsNullOrEmpty(strCmdExport)) && (strCmdExport.ToUpper().IndexOf(cnstrCmd) == 0))
                    {
                        // Surrounding quotes are removed from the whole payload before it is
                        // split.
                        this.m_strCmd = strCmdExport.Substring(cnstrCmd.Length).Trim(new[] { '\"' });
                        var arrStrTokens = this.m_strCmd.Split(';');
                        for (int i = 0; i < arrStrTokens.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(arrStrTokens[i]))
                            {
                                arrStrTokens[i] = arrStrTokens[i].Trim();
                                // Prefix matches are case-sensitive after trimming; a token that
                                // is only the prefix leaves the value empty. "SNO42" gives the
                                // serial "42".
                                if (arrStrTokens[i].IndexOf(cnstrSerienNumber) == 0)
                                {
                                    if (arrStrTokens[i].Length > (cnstrSerienNumber.Length))
                                    {
                                        this.M_strSerienNumber = arrStrTokens[i].Substring(cnstrSerienNumber.Length);
                                    }
                                }
                                else if (arrStrTokens[i].IndexOf(cnstrTag) == 0)
                                {
                                    if (arrStrTokens[i].Length > (cnstrTag.Length))
                                    {
                                        this.M_strTag = arrStrTokens[i].Substring(cnstrTag.Length);
                                    }
                                }
                                else
                                {
                                    // Node tokens must be exactly "N0" to "N7" and each ORs its
                                    // bit into the node set; continue skips the path conversion
                                    // for them.
                                    switch (arrStrTokens[i])
                                    {
                                        case "N0": m_enNodeID |= EnumNodeID.N0DOWN; continue;
                                        case "N1": m_enNodeID |= EnumNodeID.N1ACS; continue;
                                        case "N2": m_enNodeID |= EnumNodeID.N2FA; continue;
                                        case "N3": m_enNodeID |= EnumNodeID.N3CDS; continue;
                                        case "N4": m_enNodeID |= EnumNodeID.N4DCMC; continue;
                                        case "N5": m_enNodeID |= EnumNodeID.N5FDC; continue;
                                        case "N6": m_enNodeID |= EnumNodeID.N6CANTMC; continue;
                                        case "N7": m_enNodeID |= EnumNodeID.N7CANSW; continue;
                                    }
                                    string strPath, strFilename;
                                    // Every other token is tried as a path, and the last one that
                                    // converts wins.
                                    if ((!string.IsNullOrEmpty(arrStrTokens[i])) &&
                                        ClassCmdLine.ConvFileXml(arrStrTokens[i], out strPath, out strFilename))
                                    {
                                        this.M_strPath = strPath;
                                        this.M_strFilename = strFilename;
                                    }
                                }
                            }
                        }
                        // A folder alone from a wildcard path leaves the object empty unless a
                        // node is given too. For "N1;C:\Out\*.xml" the nodes make it non-empty,
                        // with folder "C:\Out\" and no file name.
                        if ((!string.IsNullOrEmpty(this.M_strFilename)) || (m_enNodeID != EnumNodeID.NONE))
                        {
                            this.IsEmpty = false;
                        }
                    }
                }

                public bool IsEmpty { get; private set; }
                public string M_strFilename { get; private set; }
                public string M_strPath { get; private set; }

                public EnumNodeID M_enNodeID { get { return m_enNodeID; } }
                public string M_strSerienNumber { get; private set; }
                public string M_strTag { get; private set; }

                /// <summary>
                /// Returns the payload without prefix and quotes, or an empty string when no valid
                /// prefix was found.
                /// </summary>
                public override string ToString()
                {
                    return this.m_strCmd;
                }
            }

            /// <summary>
            /// Parses an "/IMPORT:" argument; the first token that converts to a path is used and
            /// the rest are ignored.
            /// </summary>
            public class ClassImportCmdLine
            {
                public const string cnstrCmd = "/IMPORT:";
                private readonly string m_strCmd = "";

                public ClassImportCmdLine(string strCmdImport = null)
                {
                    this.IsEmpty = true;
                    this.M_strFilename = "";
                    this.M_strPath = "";
                    if ((!string.IsNullOrEmpty(strCmdImport)) && (strCmdImport.ToUpper().IndexOf(cnstrCmd) == 0))
                    {
                        this.m_strCmd = strCmdImport.Substring(cnstrCmd.Length).Trim(new[] { '\"' });
                        var arrStrTokens = this.m_strCmd.Split(';');
                        for (int i = 0; i < arrStrTokens.Length; i++)
                        {
                            string strPath, strFilename;
                            if ((!string.IsNullOrEmpty(arrStrTokens[i])) &&
                                    ClassCmdLine.ConvFileXml(arrStrTokens[i], out strPath, out strFilename))
                            {
                                this.M_strPath = strPath;
                                this.M_strFilename = strFilename;
                                // A wildcard path with an empty file name also counts as
                                // non-empty.
                                this.IsEmpty = false;
                                return;
                            }
                        }
                    }
                }
                public bool IsEmpty { get; private set; }
                public string M_strPath { get; private set; }
                public string M_strFilename { get; private set; }
                public override string ToString()
                {
                    return this.m_strCmd;
                }
            }

            /// <summary>
            /// Holds the file name from "/FILE:"; any non-empty string marks it as set.
            /// </summary>
            public class ClassInitFilePcc
            {
                private string m_strFileNameIni = "";

                public ClassInitFilePcc(string strFilePcc = null)
                {
                    this.IsEmpty = true;
                    if (!string.IsNullOrEmpty(strFilePcc))
                    {
                        m_strFileNameIni = strFilePcc;
                        this.IsEmpty = false;
                    }
                }
                public bool IsEmpty { get; private set; }
                public string M_strFileNameIni { get { return m_strFileNameIni; } private set { m_strFileNameIni = value; } }

                public override string ToString()
                {
                    // For example, "True; setup.pcc;" when a file was given.
                    return string.Format("{0}; {1};", !this.IsEmpty, this.m_strFileNameIni);
                }
            }

            /// <summary>
            /// Holds the "/LOG:" payload; any non-null value, even an empty string, marks it as
            /// set.
            /// </summary>
            public class ClassDiagrammLogMenu
            {
                public ClassDiagrammLogMenu(string strData = null)
                {
                    this.IsEmpty = true;
                    this.M_strData = "";
                    if (strData != null)
                    {
                        IsEmpty = false;
                        M_strData = strData;
                    }
                }
                public bool IsEmpty { get; private set; }
                public string M_strData { get; private set; }
            }

            /// <summary>
            /// The empty defaults here are kept when the parameterless constructor is used.
            /// </summary>
            private readonly string[] m_strArrCmdLine = new string[0];
            private readonly string[] m_strArrWrongCommandLine = new string[0];
            /// <summary>
            /// Empty instances by default, so callers can read IsEmpty without checking for null.
            /// </summary>
            public ClassExportCmdLine m_classExportCmdLine = new ClassExportCmdLine();
            public ClassImportCmdLine m_classImportCmdLine = new ClassImportCmdLine();
            public ClassInitFilePcc m_classInitFilePcc = new ClassInitFilePcc();
            public ClassDiagrammLogMenu m_classDiagrammLogMenu = new ClassDiagrammLogMenu();

            /// <summary>
            /// All flags start false and become true only through Add.
            /// </summary>
            public ClassCmdLine()
            {
                IsDebug = false;
                IsInfo = false;
                IsUartLog = false;
                IsPWFactory = false;
            }

            /// <summary>
            /// Starts at index 1, so element 0 is never parsed as a switch; an exception for one
            /// argument is logged, and parsing continues with the next one.
            /// </summary>
            public ClassCmdLine(string[] strArrCmdLine)
                : this()
            {
                var listWrongCmdLine = new List<string>();
                m_strArrCmdLine = strArrCmdLine;
                for (int i = 1; i < strArrCmdLine.Length; i++)
                {
                    try
                    {
                        var strCmd = strArrCmdLine[i];
                        if (!string.IsNullOrEmpty(strCmd))
                        {
                            // Arguments that Add does not recognize are printed and kept in the
                            // wrong-argument list.
                            if (!Add(strCmd))
                            {
                                Console.WriteLine("Wrong command line[{0}]: {1}", i, strCmd);
                                listWrongCmdLine.Add(strCmd);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ClassLogFile.TraceException("ClassCmdLine.Constructor()", ex);
                    }
                }
                m_strArrWrongCommandLine = listWrongCmdLine.ToArray();
            }

            public bool IsDebug { get; private set; }
            public bool IsInfo { get; private set; }
            public bool IsUartLog { get; private set; }
            public bool IsPWFactory { get; private set; }
            /// <summary>
            /// True whenever "/LOG:" was given, even with nothing after the colon.
            /// </summary>
            public bool IsDiagramLogMenu { get { return !(this.m_classDiagrammLogMenu.IsEmpty); } }

            /// <summary>
            /// Cuts the switch at the first colon, keeping the colon, so "/file:C:\x.pcc" gives
            /// "/FILE:" and the payload "C:\x.pcc". A switch without a colon must match in full, so
            /// "/DEBUG:1" matches no case. Export and import receive the whole argument because
            /// their constructors check the prefix again. Unknown switches return false.
            /// </summary>
            private bool Add(string strCmdLine)
            {
                bool bRes = false;
                var strTok1 = strCmdLine;
                var strPar = "";
                var index = strTok1.IndexOf(':');
                if (index != -1)
                {
                    index += 1;
                    strTok1 = strTok1.Substring(0, index);

                    strPar = strCmdLine.Substring(index);
                }
                switch (strTok1.ToUpper())
                {
                    case ClassExportCmdLine.cnstrCmd:
                        // A repeated switch replaces the earlier result, so the last one on the
                        // command line wins.
                        m_classExportCmdLine = new ClassExportCmdLine(strCmdLine);
                        return true;
                    case ClassImportCmdLine.cnstrCmd:
                        m_classImportCmdLine = new ClassImportCmdLine(strCmdLine);
                        return true;
                    case "/FILE:":
                        m_classInitFilePcc = new ClassInitFilePcc(strPar);
                        return true;
                    case "/DEBUG":
                        IsDebug = true;
                        return true;
                    case "/INFO":
                        IsInfo = true;
                        return true;
                    case "/UARTLOG":
                        IsUartLog = true;
                        return true;
                    case "/LOG:":
                        m_classDiagrammLogMenu = new ClassDiagrammLogMenu(strPar);
                        return true;
                    // The whole argument, compared in upper case, must equal this token to set
                    // IsPWFactory.
                    case "FACTORY_PASSWORD_PLACEHOLDER":
                        IsPWFactory = true;
                        return true;
                }
                return bRes;
            }
        }

        /// <summary>
        /// An instance with no switches until a parsed command line replaces it.
        /// </summary>
        internal static ClassCmdLine m_classCmdLine = new ClassCmdLine();

        /// <summary>
        /// Built from the work path once, when the type is initialized.
        /// </summary>
        public static readonly string cnstrFilenameGalvirenPcc = GetMPIWorkPath() + @"galvirenV02.pcc";
        /// <summary>
        /// The culture name is captured once at type initialization and does not follow later
        /// culture changes.
        /// </summary>
        private static readonly String cnstrLanguageName = System.Globalization.CultureInfo.CurrentCulture.Name;
        /// <summary>
        /// Two distinct lock objects, so code locking one does not block code locking the other.
        /// </summary>
        private static object _objectTimerLockTM = new object();
        private static object _objectTimerLock = new object();
    }
}

/*
 * Handles the parameter and value side of the main MDI form: loading help text, showing live value
 * frames, editing, stepping, saving, undoing and resetting device parameters, and switching the UI
 * language. Most actions build an outgoing frame through ClassDllApi, finish it with
 * PcPrepareFrame and send it through PcRouter or the local DLL handler. Replies are checked by
 * byte 1 against DATA_FRAME and passed to fillData. The edit timer tm_EditTimeout is paused while
 * an action runs and re-armed afterwards, using shared edit state such as EDIT_PRM_NUMx,
 * m_NodeNumber, m_uEditTimeOut_PrmData and m_editPrmStatus.
 */
#region
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NamespaceUserCtrlTreeView;
using static MPI.CMatrix;
using static MPI.CMatrix.ClassTransfer;
using MPI.Properties;
using System.Threading;
using System.Globalization;
using System.IO.Ports;
using CALDAZA;
#endregion

namespace MPI
{
    public partial class mdiMPI : Form
    {
        /// <summary>
        /// Wertetabelle holen
        /// </summary>
        /// <returns></returns>
        private DataSet GetData()
        {
            // Counts the rows actually added, so the exception log can say how far the import got
            // before it failed.
            var intRowCount = 0;
            // The returned set always holds one table "HelpData" with the three text columns
            // HelpCode, LngCode and HelpText, even when the file is missing or reading fails.
            var dataSetHilfe = new DataSet();
            DataTable tableHelpData = dataSetHilfe.Tables.Add("HelpData");
            var strColName = "HelpCode";
            tableHelpData.Columns.Add(strColName);
            strColName = "LngCode";
            tableHelpData.Columns.Add(strColName);
            strColName = "HelpText";
            tableHelpData.Columns.Add(strColName);

            try
            {
                if (File.Exists(cnstrFileHelpHTD_H))
                {
                    // Entries marked IsEmpty are skipped, so intRowCount can be smaller than
                    // structHelpData.Length.
                    ClassGalvirenHelpFile.StructHelpData[] structHelpData = ClassGalvirenHelpFile.GetData(cnstrFileHelpHTD_H);
                    for (var intEntry = 0; intEntry < structHelpData.Length; intEntry++)
                        if (!structHelpData[intEntry].IsEmpty)
                        {
                            DataRow dataRowNew = tableHelpData.NewRow();
                            var intCellIndex = 0;
                            // Cells are filled by position, so the order here must match the order
                            // the columns were added above.
                            dataRowNew[intCellIndex++] = structHelpData[intEntry].M_nHelpID.ToString();
                            dataRowNew[intCellIndex++] = structHelpData[intEntry].M_strLangID;
                            dataRowNew[intCellIndex++] = structHelpData[intEntry].M_strHelpText.Trim();
                            tableHelpData.Rows.Add(dataRowNew);
                            intRowCount++;
                        }
                }
                else
                {
                    // A missing help file is logged and reported to the user, and the caller gets
                    // an empty table rather than null.
                    ClassLogFile.WriteFunctionData("GetRowData()->Help.txt", "No Help Available");
                    ClassMessageBox.Show4(this, rm.GetString("No Help Available"), msgBoxTitle + " (5)");
                }
            }
            catch (Exception exception)
            {
                // Here "Line" is the number of rows added before the failure. The rows already
                // added stay in the returned set.
                var strMessage = string.Format(@"Exception: Line {0}; {1}", intRowCount, exception.Message);
                ClassLogFile.WriteFunctionData("GetRowData()->Help.txt", strMessage);
            }
            return dataSetHilfe;
        }

        #region ShowValueData
        /// <summary>
        /// Entry point for a raw received frame. It decodes the frame and forwards it to the
        /// ClassValueCoding overload only when the frame is a value frame that carries a value
        /// number.
        /// </summary>
        private void ShowValueData(object sender, byte[,] DATA_FRAME)
        {
            try
            {
                // The identifier is the low part of byte 3 selected by INST_SUB_BITS. Only
                // EnumIdentifierID.DATA_FRAME is treated as value data.
                var enumIdentifierID = (EnumIdentifierID)(byte)(DATA_FRAME[0, 3] & INST_SUB_BITS);
                if (enumIdentifierID == EnumIdentifierID.DATA_FRAME)
                {
                    var classValueCoding = new ClassValueCoding(DATA_FRAME);
                    // A decoded value number of 0 means there is nothing to show, so the display
                    // is not touched.
                    if (classValueCoding.M_nValNum > 0)
                        ShowValueData(sender, classValueCoding);
                }
                else
                {
                    // The exception is caught just below and only traced, so a wrong frame type
                    // never reaches the caller.
                    throw new ArgumentOutOfRangeException("Error 801: ShowValueData(object sender, Byte[,] DATA_FRAME)");
                }
            }
            catch (Exception exception)
            {
                ClassLogFile.TraceException("ShowValueData(object sender, Byte[,] DATA_FRAME)", exception);
            }
        }

        /// <summary>
        /// Routes one decoded value frame to the process-value or source-value display, depending
        /// on which of them the frame's node value number belongs to. It also asks for missing
        /// value profiles first.
        /// </summary>
        private void ShowValueData(object sender, ClassValueCoding classValueCoding_Frame)
        {
            try
            {
                var strSender = sender != null ? sender.ToString() : "";
                // Values are shown only for level 2 or 3 tree nodes. For any other selection both
                // value panels are cleared and the frame is dropped.
                if (!treeViewNew.IsNodeLevel2_or_3)
                {
                    reset(strSender + "->ShowValueData()", EnumUserControl.SourceValue | EnumUserControl.ProcessValue);
                    return;
                }

                if (treeViewNew.SelectedNode != null)
                {
                    var objTag = treeViewNew.GetSelectedNode_Tag();
                    // The tag must implement the level 2/3 interface to provide the node value
                    // number. Otherwise the frame is ignored without clearing anything.
                    if (!(objTag is NamespaceUserCtrlTreeView.UserControlTreeView.IInterfaceTag_Level2_or_3))
                        return;

                    if (treeViewNew.IsNodeLevel2_or_3)
                    {
                        var interfaceTag = (NamespaceUserCtrlTreeView.UserControlTreeView.IInterfaceTag_Level2_or_3)objTag;
                        var structNodeValueNum = interfaceTag.M_structNodeValueNum;

                        // If no profile is held yet for the selected value, a direct scan is
                        // queued so that later frames can be scaled. The current frame is still
                        // processed below.
                        if (!m_cMatrix.m_classVM.IsData(structNodeValueNum))
                            ScanValueProfile(strSender + "->ShowValueData(32)", structNodeValueNum, EnumQueueType.Direct);

                        StructNodeValueNum structSrcNodeValueNum;
                        // The linked source value, if any, needs its own profile for the source
                        // display, so it is scanned the same way.
                        if (m_cMatrix.m_classVM.GetSrcNodeValueNum(structNodeValueNum, out structSrcNodeValueNum) &&
                            !m_cMatrix.m_classVM.IsData(structSrcNodeValueNum))
                            ScanValueProfile(strSender + "->ShowValueData(33)", structSrcNodeValueNum, EnumQueueType.Direct);

                        // A frame only updates the process display when its node value number
                        // equals the selected node's number. Frames for other values are ignored
                        // here.
                        if (classValueCoding_Frame.M_structNodeValueNum.CompareTo(structNodeValueNum) == 0)
                            m_cMatrix.CalculatedData(classValueCoding_Frame, m_enModusLevel, ref userControlValueDef_ProcessValue);

                        StructNodeValueNum structSourceValueNum;
                        // The source display is updated only when the selected value has a
                        // non-empty source and the frame belongs to that source.
                        if (!structNodeValueNum.IsEmpty &&
                            m_cMatrix.m_classVM.GetSrcNodeValueNum(structNodeValueNum, out structSourceValueNum) &&
                            !structSourceValueNum.IsEmpty)
                        {
                            if (classValueCoding_Frame.M_structNodeValueNum.CompareTo(structSourceValueNum) == 0)
                                m_cMatrix.CalculatedData(classValueCoding_Frame, m_enModusLevel, ref userControlValueDef_SourceValue);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ClassLogFile.TraceException("frmMain.ShowValueData()", exception);
            }
        }
        #endregion

        /// <summary>
        /// Clears the process-value panel when the current tree selection cannot show values.
        /// </summary>
        private void showProcessValue()
        {
            if (!treeViewNew.IsNodeLevel2_or_3)
                reset("showProcessValue()", EnumUserControl.ProcessValue);
        }

        /// <summary>
        /// Clears the source-value panel when the current tree selection cannot show values.
        /// </summary>
        private void showSourceValue()
        {
            if (!treeViewNew.IsNodeLevel2_or_3)
                reset("showSourceValue()", EnumUserControl.SourceValue);
        }

        /// <summary>
        /// Switches the UI language. German maps to "de-DE", English to "en-US", and any other code
        /// falls back to the default language with "en-US".
        /// </summary>
        public void changeText(StructLanguage enlanguage)
        {
            switch (enlanguage.M_enLanguageCode)
            {
                case StructLanguage.EnumLanguageCode.German:
                    m_enLanguage = enlanguage;
                    usrLanguage = "de-DE";
                    break;
                case StructLanguage.EnumLanguageCode.English:
                    m_enLanguage = enlanguage;
                    usrLanguage = "en-US";
                    break;
                default:
                    m_enLanguage = StructLanguage.Default();
                    usrLanguage = "en-US";
                    break;
            }

            // UI culture, formatting culture and the application culture are all set to the same
            // value, so resource lookups and number formats match. SetText then reloads the
            // visible texts.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(usrLanguage);
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
            Application.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
            SetText();
        }

        #region setToDefault
        /// <summary>
        /// Pauses the edit timer and clears any pending check frame before asking the device for
        /// the parameter's default value. The timer is re-armed afterwards even when no parameter
        /// is shown.
        /// </summary>
        private void btnSetToDefault_Click(object sender, EventArgs e)
        {
            tm_EditTimeout.Enabled = false;
            m_classSerialFlags.ClearCheckFrame();
            if (userControlParameter1.Tag is ClassParameterCoding_ParameterData)
            {
                setToDefault(((ClassParameterCoding_ParameterData)userControlParameter1.Tag).M_structNodeParameterNum);
            }
            tm_EditTimeout.Enabled = true;
        }

        /// <summary>
        /// Sends an "edit to default" request for one parameter. If the device answers with a value
        /// request, it loads the returned default into the edit state and the display.
        /// </summary>
        private void setToDefault(StructNodeParameterNum structNodeParameterNum)
        {
            try
            {
                tm_EditTimeout.Enabled = false;
                // Stored before sending so that the edit timeout and later handlers refer to this
                // parameter.
                EDIT_PRM_NUMx = structNodeParameterNum.M_uParNum;
                var abMsgOut = new byte[1, CMatrix.cnSendBuffSize];
                var abMsgIn = new byte[1, CMatrix.cnRcvBuffSize];
                ClassDllApi.DllPrHApplnTrnsEdtDflt(structNodeParameterNum, abMsgOut);
                ClassGlobalFunction.PcPrepareFrame(ref abMsgOut);
                if (PcRouter("setToDefault()", ref abMsgOut, ref abMsgIn, EnumQueueType.WithCache))
                {
                    // Reply layout: byte 1 is compared with DATA_FRAME, the identifier sits in
                    // byte 3, the value is in bytes 5 (high) and 6 (low), and the status is in
                    // byte 9. For example, bytes 0x01 and 0x2C give 1*256 + 44 = 300.
                    var response = new
                    {
                        IsReceived = abMsgIn[0, 1] != DATA_FRAME,
                        enIdentifierID = (EnumIdentifierID)(byte)(abMsgIn[0, 3] & INST_SUB_BITS),
                        PrmData = Convert.ToUInt32(65535u & (abMsgIn[0, 5] * 256u + abMsgIn[0, 6])),
                        editPrmStatus = (EnumParStatus)abMsgIn[0, 9]
                    };
                    // Only a REQ_VAL reply starts an edit session. Any other reply leaves the edit
                    // state unchanged.
                    if (response.IsReceived && response.enIdentifierID == EnumIdentifierID.REQ_VAL)
                    {
                        m_editPrmStatus = response.editPrmStatus;
                        // The node part comes from m_NodeNumber, not from the passed structure, so
                        // m_NodeNumber must already point at the edited node.
                        EditTimeOut_NodeNumber1 = new StructNodeParameterNum(m_NodeNumber, EDIT_PRM_NUMx);
                        m_uEditTimeOut_PrmData = response.PrmData;
                        fillData("setDefault(54)", abMsgIn);
                        tm_EditTimeout.Enabled = true;
                    }
                }
                // Reached on both success and failure of the routed request, so the timer runs
                // again either way.
                tm_EditTimeout.Enabled = true;
            }
            catch (Exception exception)
            {
                ClassLogFile.TraceException("frmMain.setToDefault()", exception);
            }
        }
        #endregion

        /// <summary>
        /// Sends a set-default (master reset) frame to the given node at the given access level,
        /// then drops all buffers, displays and tree contents and reconnects.
        /// </summary>
        private void MasterReset(byte AccessLevel, byte DestNdNum)
        {
            var abMsgOut = new byte[1, CMatrix.cnSendBuffSize];
            var abMsgIn = new byte[1, CMatrix.cnRcvBuffSize];
            ClassDllApi.DllPrHApplnTrnsSetDflt(DestNdNum, AccessLevel, abMsgOut);
            ClassGlobalFunction.PcPrepareFrame(ref abMsgOut);
            // The routing result is not checked. The reset and reconnect below happen whether or
            // not the frame was delivered.
            PcRouter("MasterReset()", ref abMsgOut, ref abMsgIn, EnumQueueType.Direct);
            reset("MasterReset()", EnumUserControl.AllBufferAndDisplayAndTreeView);
            // MasterResetEventArgs lets the reconnect handler tell this call apart from a user
            // click on the menu item.
            reconnectToolStripMenuItem_Click(this, new MasterResetEventArgs());
        }

        #region Undo
        /// <summary>
        /// Discards pending edits by reading the parameter again from the device. Two tag kinds are
        /// handled: edited parameter data and a selected parameter tree node.
        /// </summary>
        private void btnUndo_Click(object sender, EventArgs e)
        {
            tm_EditTimeout.Enabled = false;
            m_classSerialFlags.ClearCheckFrame();
            if (userControlParameter1.Tag is ClassParameterCoding_ParameterData)
            {
                var classParameterCoding = (ClassParameterCoding_ParameterData)userControlParameter1.Tag;
                // Both branches clear the panel and lock edit mode before rescanning, so the old
                // edited value is not visible while the read runs.
                userControlParameter1.Clear(sender != null ? sender.ToString() : "btnUndo_Click(1)");
                SetEditModeSperre(sender != null ? sender.ToString() : "->btnUndo_Click(1)", true);
                byte[,] abMsgIn;
                if (ScanParameterData(classParameterCoding.M_structNodeParameterNum, out abMsgIn))
                {
                    fillData(sender != null ? sender.ToString() : "btnUndo_Click(3)", abMsgIn);
                }
            }
            else if (userControlParameter1.Tag is NamespaceUserCtrlTreeView.UserControlTreeView.StructParameterNodes)
            {
                var structParameterNodes = (NamespaceUserCtrlTreeView.UserControlTreeView.StructParameterNodes)userControlParameter1.Tag;
                userControlParameter1.Clear(sender != null ? sender.ToString() : "btnUndo_Click(2)");
                SetEditModeSperre(sender != null ? sender.ToString() : "->btnUndo_Click(2)", true);
                byte[,] abMsgIn;
                if (ScanParameterData(structParameterNodes.M_structNodeParameterNum, out abMsgIn))
                {
                    fillData("btnUndo_Click()", abMsgIn);
                }
                // Selects the remembered tree node again after the panel was reloaded from a
                // tree-node tag.
                treeViewNew.SelectedNode = m_trNodeSelect;
            }
            else if (userControlParameter1.Tag != null)
            {
                // Any other tag type is only written to the console, with no undo.
                Console.WriteLine("{0}", userControlParameter1.Tag.GetType());
            }
        }

        /// <summary>
        /// Ends an edit session by clearing the edit status. For a parameter-data tag it reloads
        /// that parameter's details and returns early, so the panel is cleared only for other tags.
        /// </summary>
        private void setToUndo()
        {
            m_editPrmStatus = 0;
            tm_EditTimeout.Enabled = false;
            if (userControlParameter1.Tag is ClassParameterCoding_ParameterData)
            {
                var classParameterCoding = (ClassParameterCoding_ParameterData)userControlParameter1.Tag;
                getParameterDetails(classParameterCoding.M_structNodeParameterNum.M_uParNum);
                return;
            }
            userControlParameter1.Clear("setToUndo()");
            SetEditModeSperre("setToundo()", true);
        }
        #endregion

        /// <summary>
        /// Called once an impact parameter has been saved. It stops waiting for a response,
        /// immediately runs the queue tick so that waiting frames go out, and then clears and locks
        /// the edit panel.
        /// </summary>
        private void AplnImpactParameterSaved()
        {
            M_bWaitForResponse = false;
            tm_SendFramesInQueue_Tick(null, null);
            m_bUserLevelChange = false;
            userControlParameter1.Clear("AplnImpactParameterSaved()");
            SetEditModeSperre("->AplnImpactParameterSave()", true);
        }

        #region btnSelectSource_Click
        /// <summary>
        /// Asks the node to reset the selected parameter to its source or default value. Depending
        /// on the node bits in the frame, the request goes to the local DLL handler, the router, or
        /// both.
        /// </summary>
        private void btnSelectSource_Click(object sender, EventArgs e)
        {
            tm_EditTimeout.Enabled = false;
            var objTagSelectedNode = treeViewNew.GetSelectedNode_Tag();
            m_classSerialFlags.ClearCheckFrame();
            if (objTagSelectedNode is NamespaceUserCtrlTreeView.UserControlTreeView.StructParameterNodes)
            {
                var structParameterNodes = (NamespaceUserCtrlTreeView.UserControlTreeView.StructParameterNodes)objTagSelectedNode;
                // The DLL handler calls GetPushSetVal back for values that only the PC knows, such
                // as the COM port or the language.
                var myCallback = new MyCallback(GetPushSetVal);
                var abMsgOut = new byte[1, CMatrix.cnSendBuffSize];
                var abMsgIn = new byte[1, CMatrix.cnRcvBuffSize];
                // The destination is a one-bit mask of the node number. For example, node 3 gives
                // 1 << 3 = 0x08.
                ClassDllApi.DllPrHApplnTrnsReqRstDflt(Convert.ToByte(1 << m_NodeNumber.M_uNode), structParameterNodes.M_uPRM_NUM, abMsgOut);
                ClassGlobalFunction.PcPrepareFrame(ref abMsgOut);
                EnumNodeID enumNodeID;
                if (ClassGlobalFunction.GetSrcNodeNum(abMsgOut, out enumNodeID))
                {
                    // Node bits shared with m_SrcNodeNum are answered locally by the DLL. Any
                    // remaining bits are routed to the device, so a frame can be handled both
                    // ways.
                    if ((enumNodeID & m_SrcNodeNum.M_enNodeID) > 0)
                        ClassDllApi.DllPrHandlerReqRstDflt(myCallback, abMsgOut, abMsgIn);
                    if ((enumNodeID & ~m_SrcNodeNum.M_enNodeID) > 0)
                        PcRouter("btnSelectSource()", ref abMsgOut, ref abMsgIn, EnumQueueType.WithCache);
                    // A reply whose byte 1 is not DATA_FRAME is taken as parameter data. The
                    // display is refilled and the returned value becomes the current m_prmDATA.
                    if (abMsgIn[0, 1] != DATA_FRAME)
                    {
                        fillData("btnSelectSource_Click()", abMsgIn);
                        var classParameterCoding = new ClassParameterCoding_ParameterData(abMsgIn);
                        m_prmDATA = classParameterCoding.M_uParData;
                    }
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Error 5312: Wrong ParameterPrf!");
            }
            tm_EditTimeout.Enabled = true;
        }
        #endregion

        /// <summary>
        /// Callback for the DLL parameter handler that returns values held on the PC side. It
        /// answers for the COM port, the PC language and the four value-simulator parameters, and
        /// returns 0 for any other parameter number.
        /// </summary>
        public int GetPushSetVal(int NodeNum, int PrmNum)
        {
            if (PrmNum == m_StructDataBaseValues.PRM_NUM_COM_NUM)
                return GetUSBPort();
            if (PrmNum == m_StructDataBaseValues.PRM_NUM_PC_LANG)
                return (byte)LanguageCode().M_enLanguageCode;
            if ((PrmNum == m_StructDataBaseValues.PRM_NUM_VALUE_SIM_OVERFLOW) ||
                (PrmNum == m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNDERFLOW) ||
                (PrmNum == m_StructDataBaseValues.PRM_NUM_VALUE_SIM_OVERRANGE) ||
                (PrmNum == m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNDERRANGE))
                return userControlValueSimulator1.M_classSimulatorValue.M_nGalvirenValue;
            return 0;
        }

        #region GetUSBPort()
        /// <summary>
        /// Returns the number of the serial port currently in use, taken from the characters after
        /// the first three of its name (for example "COM7" gives 7). It returns 0 if the port is
        /// not listed, the name does not parse, or enumeration fails.
        /// </summary>
        public int GetUSBPort()
        {
            var nUsbPort = 0;

            try
            {
                string[] portnames = SerialPort.GetPortNames();
                for (var intPort = 0; intPort < portnames.Length; intPort++)
                {
                    if (m_classSerial.PortName.Equals(portnames[intPort]))
                    {
                        int.TryParse(portnames[intPort].Substring(3), out nUsbPort);
                        return nUsbPort;
                    }
                    // Each listed port checked before a match, or every port when none matches,
                    // overwrites the default port name, so it ends up holding the last
                    // non-matching name that was checked.
                    m_classSerial.M_strDefaultPortName = portnames[intPort];
                }
            }
            catch (Exception exception)
            {
                ClassLogFile.TraceException("GetUSBPort()", exception);
            }
            return 0;
        }

        #endregion

        #region LanguageCode
        /// <summary>
        /// Maps the configured language name to a language code. Any name starting with "en" counts
        /// as English, any starting with "de" as German, and everything else falls back to English.
        /// </summary>
        public static StructLanguage LanguageCode()
        {
            var strName = cnstrLanguageName;
            var enGet = StructLanguage.Default();

            if (strName.IndexOf("en") == 0) strName ="en-US";
            if (strName.IndexOf("de") == 0) strName ="de-DE";

            switch (strName)
            {
                case "en-US":
                    enGet.M_enLanguageCode = StructLanguage.EnumLanguageCode.English;
                    break;

                case "de-DE":
                    enGet.M_enLanguageCode = StructLanguage.EnumLanguageCode.German;
                    break;

                default:
                    enGet.M_enLanguageCode = StructLanguage.EnumLanguageCode.English;
                    break;
            }
            return enGet;
        }
        #endregion

        #region btnSave_Click

        /// <summary>
        /// Pauses the edit timer and clears the check frame, then saves the edited value when the
        /// panel holds parameter data. Other tag types do nothing.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            var bSaved = false;

            tm_EditTimeout.Enabled = false;

            m_classSerialFlags.ClearCheckFrame();

            if (userControlParameter1.Tag is ClassParameterCoding_ParameterData)
            {
                var classParameter =
                    (ClassParameterCoding_ParameterData)userControlParameter1.Tag;
                bSaved = savePrmData(classParameter);
            }
        }

        #endregion

        #region savePrmData
        /// <summary>
        /// Writes an edited parameter value to the device. It returns true once the save was
        /// confirmed, either by the user or because no confirmation is needed, even if sending
        /// later fails. It returns false when the user declines or the input is null.
        /// </summary>
        private bool savePrmData(ClassParameterCoding_ParameterData classParameterCoding)
        {
            var bResult = false;
            try
            {
                if (classParameterCoding == null) return false;

                // A non-zero magnitude of the confirmation parameter means the user is asked
                // first. Zero skips the dialog and saves straight away.
                var enumConfirm = new
                {
                    enConfirm = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_CONF) != 0
                                    ? EnumConfirm.No
                                    : EnumConfirm.Yes
                };
                // The value is read before the panel is cleared below, because clearing the panel
                // may change its tag.
                var uParData = classParameterCoding.M_uParData;
                DialogResult dialogResult = enumConfirm.enConfirm == EnumConfirm.No
                            ? ClassMessageBox.Show4(this,
                                                                     rm.GetString("Do you want to save the changes?"),
                                                                     msgBoxTitle + " (11)",
                                                                     MessageBoxButtons.YesNo)
                            : DialogResult.Yes;

                if (dialogResult == DialogResult.Yes)
                {
                    var enReconnect = EnumReconnect.NoReconnect;
                    m_editPrmStatus = 0;
                    tm_EditTimeout.Enabled = false;
                    bResult = true;
                    // All edit state is reset before sending, so the edit timeout cannot fire for
                    // this value while the save is in progress.
                    reset("savePrmData", EnumUserControl.ClearDisplay);
                    m_classSerialFlags.IsReconnect = false;
                    m_classSerialFlags.IsImpact = false;
                    userControlParameter1.Clear("savePrmData(4)");
                    SetEditModeSperre("savePrmData(35)", true);
                    m_classSerialFlags.ClearCheckFrame();

                    if (classParameterCoding != null)
                    {
                        ClassParameterProfile classParameterProfile = null;
                        if (m_cMatrix.m_classPM.GetData(classParameterCoding.M_structNodeParameterNum,
                                                        out classParameterProfile))
                        {
                            // Parameters with an impact format need a reconnect after saving,
                            // which is marked through IsReconnect.
                            if (classParameterProfile.M_structFormatID.IsImpact)
                            {
                                enReconnect |= EnumReconnect.ReconnectImpact;
                                m_classSerialFlags.IsReconnect = true;
                            }
                        }
                    }
                    m_classSerialFlags.ClearCheckFrame();
                    var structParameterNodeNumAndData = new StructParameterNodeNumAndData(classParameterCoding);
                    // The check frame holds the node, parameter number and value, so the matching
                    // device reply can be recognised and reported through
                    // EventSaveParameterNumAndData.
                    m_classSerialFlags.SetCheckFrame(structParameterNodeNumAndData);
                    EventSaveParameterNumAndData += OnSaveParameterNumAndData;

                    Object objTag = treeViewNew.GetSelectedNode_Tag();
                    if (objTag is NamespaceUserCtrlTreeView.UserControlTreeView.StructParameterNodes)
                    {
                        var structParameterNodes = (NamespaceUserCtrlTreeView.UserControlTreeView.StructParameterNodes)objTag;
                        // The parameter number sent comes from the selected tree node, not from
                        // classParameterCoding, so the tree selection must still match the edited
                        // parameter.
                        var structNodeParameterNum = structParameterNodes.M_structNodeParameterNum;

                        var abMsgOut = new byte[1, CMatrix.cnSendBuffSize];
                        var abMsgIn = new byte[1, CMatrix.cnRcvBuffSize];

                        var builder = new StringBuilder();
                        builder.AppendFormat("{0}; {1}; {2}; ",
                                             DATA_FRAME,
                                             m_NodeNumber.M_uNode,
                                             m_prmDATA);
                        if ((treeViewNew.SelectedNode != null) && (treeViewNew.SelectedNode.Tag != null))
                        {
                            builder.AppendFormat("{0};",
                                                 treeViewNew.SelectedNode.Tag.ToString());
                        }
                        builder.AppendLine();
                        ClassLogFile.WriteFunctionData("savePrmData(A2)-> lblPrmValue (DLL-Save-ParameterPrf(A1))",
                                                       builder.ToString());
                        ClassLogFile.WriteFunctionData("savePrmData(A2)-> lblPrmValue (DLL-Save-ParameterPrf(A2))",
                                                       abMsgOut);

                        {
                        ClassDllApi.DllPrHApplnTrnsSetPrm(structNodeParameterNum, uParData, abMsgOut);
                        ClassGlobalFunction.PcPrepareFrame(ref abMsgOut);

                        // The reconnect timer starts before the frame goes out, so the reconnect
                        // runs even if no reply arrives.
                        tmReconnect.Interval = cntmReconnectTimeout_default;
                        tmReconnect.Start();


                            EnumNodeID enumNodeID;
                            if (ClassGlobalFunction.GetSrcNodeNum(abMsgOut, out enumNodeID))
                            {
                                // A local node bit lets the DLL handle the set command too. The
                                // frame is always routed afterwards, whatever the node bits are.
                                if ((enumNodeID & m_SrcNodeNum.M_enNodeID) > 0)
                                {
                                    ClassDllApi.DllPrHandlerSetParam(abMsgOut, abMsgIn);
                                }
                                PcRouter("savePrmData()", ref abMsgOut, ref abMsgIn, EnumQueueType.Direct);
                            }
                        }
                    }
                    else
                    {
                        // A selection that is not a parameter node is reported with its type and
                        // text. The catch block below logs it and shows it to the user.
                        var strTagInfo = "objTag: ";
                        if (objTag != null)
                        {
                            strTagInfo += objTag.GetType().ToString() + "\r\n";
                            strTagInfo += objTag.ToString();
                        }
                        else
                            strTagInfo += @"null";
                        throw new ArgumentException(@"Error 5136: Wrong ParameterPrf! (" + strTagInfo + ")");
                    }
                }
            }
            catch (Exception exception)
            {
                ClassLogFile.TraceException("frmMain.savePrmData(15)", exception);
                ClassMessageBox.Show4(this, exception.Message, msgBoxTitle + @" (15)");
            }
            return bResult;
        }

        #endregion

        /// <summary>
        /// Attaches or detaches the serial receive handler and keeps IsEvenOn in step with it.
        /// Calls should alternate, because enabling twice adds the handler twice.
        /// </summary>
        private void SetEventDataReceived(bool bEnabled)
        {
            if (bEnabled)
            {
                m_classSerialFlags.IsEvenOn = true;
                m_classSerial.DataReceived += sp_DataReceived;
            }
            else
            {
                m_classSerialFlags.IsEvenOn = false;
                m_classSerial.DataReceived -= sp_DataReceived;
            }
        }

        #region parameterValue_KeyPress
        /// <summary>
        /// Only digits and backspace are allowed in the value box. Any other key shows a message
        /// and is suppressed by setting Handled.
        /// </summary>
        private void parameterValue_KeyPress(object sender, KeyPressEventArgs e)
        {
            char ch = e.KeyChar;
            if (!Char.IsDigit(ch))
            {
                if (ch.ToString() != "\b")
                {
                    ClassMessageBox.Show4(this, rm.GetString("Please enter numbers only"),
                                         msgBoxTitle + " (16)");
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region CalculateData
        /// <summary>
        /// Computes the next raw value for one up or down step. List formats step by one index.
        /// Other formats step by the display multiplier converted back through the decimal-point
        /// and range-base scaling, with a plain clamped add or subtract as the fallback.
        /// </summary>
        private uint CalculateData(uint prmDATA, EnumUpDown enUpOrDown, ClassParameterCoding_ParameterData classParameterCoding)
        {
            uint uIncDec = 1;
            var prmDataNew = prmDATA;
            double dblMultiplicator_1 = 1;

            ClassParameterProfile classParameterProfile = null;
            if (m_cMatrix.m_classPM.GetData(classParameterCoding, out classParameterProfile))
            {
                if (classParameterProfile.M_structFormatID.IsList)
                {
                    if (enUpOrDown == EnumUpDown.Down)
                    {
                        // List steps stay within 0 to 65535. For example, index 0 stepped down
                        // stays 0, and 65535 stepped up stays 65535.
                        return prmDATA > 0 ? (prmDATA - 1) : prmDATA;
                    }
                    return (enUpOrDown == EnumUpDown.Up) && prmDATA < 65535 ? (prmDATA + 1) : prmDATA;
                }

                var classDp = classParameterProfile.M_classDP;
                var classBase = classParameterProfile.M_classUnitRangeBase;

                if (!classParameterProfile.M_structFormatID.IsList)
                {
                    dblMultiplicator_1 = classParameterProfile.M_classDP.Multiplicator_1;
                    // For parameters with the change-unit name, scaling is taken from the linked
                    // value's source profile, so the step follows the unit the source value
                    // currently uses.
                    if (classParameterProfile.M_strUnitName.CompareTo(cnstrChangeUnit) == 0)
                    {
                        ClassValueProfile classValueProfile = null, classValueProfileSource = null;
                        if (m_cMatrix.m_classVM.GetData(classParameterProfile, out classValueProfile))
                        {
                            if ((!classValueProfile.M_structSourceNodeValNum.IsEmpty)
                                &&
                                classValueProfile.M_strUnitName.IndexOf(cnstrChangeUnit) != -1)
                                if (m_cMatrix.m_classVM.GetData(classValueProfile.M_structSourceNodeValNum,
                                                    out classValueProfileSource))
                                {
                                    classDp = classValueProfileSource.M_classDP;
                                    classBase = classValueProfileSource.M_classUnitRangeBase;
                                    dblMultiplicator_1 = classValueProfileSource.M_classDP.Multiplicator_1;
                                }
                        }
                    }
                }

                // The step is the multiplier rounded to a whole number. If no profile is found,
                // uIncDec stays 1.
                uIncDec = Convert.ToUInt32(dblMultiplicator_1);

                uint prmDataCal = 1;
                // The step is kept to 16 bits and negated for Down, so the helper gets a signed
                // display delta.
                var iValueDisplay = Convert.ToInt32(uIncDec & 65535);
                if (enUpOrDown == EnumUpDown.Down)
                {
                    iValueDisplay = -iValueDisplay;
                }

                if (ClassGlobalFunction.CalculateValueDisplayToPrmData(prmDATA, iValueDisplay,
                                                                       classDp, classBase, out prmDataCal))
                {
                    return prmDataCal;
                }
            }

            {
                // Fallback when no profile exists or the display conversion fails. For example, 3
                // minus a step of 5 gives 0, and 65533 plus 5 is capped at 65535.
                if (enUpOrDown == EnumUpDown.Down)
                {
                    if (prmDATA < uIncDec)
                    {
                        prmDataNew = 0;
                    }
                    else
                    {
                        prmDataNew = prmDATA - uIncDec;
                    }
                }
                else
                {
                    prmDataNew = prmDATA + uIncDec;
                    if (prmDataNew >= 65536)
                    {
                        prmDataNew = 65535;
                    }
                }
            }
            return prmDataNew;
        }
        #endregion

        /// <summary>
        /// Increases the edited parameter by one step, keeps it within the profile's minimum and
        /// maximum, and sends it as the new edit value.
        /// </summary>
        private void btnUp(object sender, EventArgs e)
        {
            tm_EditTimeout.Enabled = false;

            var bProtokol = false;

            if (userControlParameter1.Tag is ClassParameterCoding_ParameterData)
            {
                var classParameterCoding =
                   (ClassParameterCoding_ParameterData)userControlParameter1.Tag;

                m_classSerialFlags.ClearCheckFrame();

                if (m_cMatrix.m_classPM.IsData(classParameterCoding.M_structNodeParameterNum))
                {
                    var classMinMax =
                          new
                          {
                              nMin = m_cMatrix.m_classPM.GetMinimum(classParameterCoding.M_structNodeParameterNum),
                              nMax = m_cMatrix.m_classPM.GetMaximum(classParameterCoding.M_structNodeParameterNum)
                          };

                    var prmDATA = classParameterCoding.M_uParData;

                    prmDATA = CalculateData(prmDATA, EnumUpDown.Up, classParameterCoding);
                    // The result of CalculateData is clamped again to the profile limits, using
                    // only their low 16 bits.
                    if (prmDATA > classMinMax.nMax)
                        prmDATA = Convert.ToUInt32(classMinMax.nMax & 65535);

                    if (prmDATA < classMinMax.nMin)
                        prmDATA = Convert.ToUInt32(classMinMax.nMin & 65535);

                    // bProtokol is fixed to false here, so the beep is never reached.
                    if (bProtokol)
                        Console.Beep();

                    // Stored before sending so that the edit timeout knows the latest value even
                    // if sending fails.
                    m_uEditTimeOut_PrmData = prmDATA;
                    EDIT_DATA(prmDATA, classParameterCoding);
                    tm_EditTimeout.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Mirror of btnUp for decreasing the value. It returns at once when the panel does not
        /// hold parameter data, and re-arms the edit timer only after a successful step.
        /// </summary>
        private void btnDown(object sender, EventArgs e)
        {
            var classParameterCoding =
                userControlParameter1.Tag as ClassParameterCoding_ParameterData;
            if (classParameterCoding == null)
                return;

            var bProtokol = false;

            m_classSerialFlags.ClearCheckFrame();
            if (m_cMatrix.m_classPM.IsData(classParameterCoding.M_structNodeParameterNum))
            {
                var classMinMax =
                     new
                     {
                         nMin = m_cMatrix.m_classPM.GetMinimum(classParameterCoding.M_structNodeParameterNum),
                         nMax = m_cMatrix.m_classPM.GetMaximum(classParameterCoding.M_structNodeParameterNum)
                     };

                var prmDATA = classParameterCoding.M_uParData;
                prmDATA = CalculateData(prmDATA, EnumUpDown.Down, classParameterCoding);
                if (prmDATA > classMinMax.nMax)
                    prmDATA = Convert.ToUInt32(classMinMax.nMax & 65535);

                if (prmDATA < classMinMax.nMin)
                    prmDATA = Convert.ToUInt32(classMinMax.nMin & 65535);

                if (bProtokol)
                    Console.Beep();

                m_uEditTimeOut_PrmData = prmDATA;
                EDIT_DATA(prmDATA, classParameterCoding);
                tm_EditTimeout.Enabled = true;
            }
        }
        #region EDIT_DATA
        /// <summary>
        /// Sends one edited value for the given parameter and updates the display from the answer.
        /// It also updates the shared edit state in EDIT_PRM_NUMx, m_NodeNumber and
        /// m_uEditTimeOut_PrmData.
        /// </summary>
        private void EDIT_DATA(uint prmDATA, ClassParameterCoding_ParameterData classParameterCoding_userControl)
        {
            var bProtokol_Deb = m_classSimulatorFlag.IsProtokol_Deb;
            // Trace entries go into m_objTest only while the simulator's debug protocol flag is
            // on.
            if (bProtokol_Deb)
                m_objTest.Add(String.Format("EDIT_DATA.1({0})", prmDATA));

            var abMsgOut = new byte[1, CMatrix.cnSendBuffSize];
            var abMsgIn = new byte[1, CMatrix.cnRcvBuffSize];

            EDIT_PRM_NUMx = classParameterCoding_userControl.M_structNodeParameterNum.M_uParNum;
            // Overwrites the shared node number with the edited parameter's node, which later
            // calls such as setToDefault depend on.
            m_NodeNumber = classParameterCoding_userControl.M_structNodeParameterNum.M_structNode;
            
            var structNodeParameterNum =new StructNodeParameterNum(m_NodeNumber, EDIT_PRM_NUMx);
            
            var isTrnsEditOk = SendPrHApplnTrnsEdtPrm(structNodeParameterNum, prmDATA, out abMsgOut);
            // When the edit is handled successfully, the outgoing buffer doubles as the reply, so
            // the display check below reads that buffer.
            if (isTrnsEditOk)
                abMsgIn = abMsgOut;

            if (bProtokol_Deb)
            {
                m_objTest.Add(String.Format("EDIT_DATA.2a({0})", EDIT_PRM_NUMx));
                m_objTest.Add(String.Format("EDIT_DATA.2b({0})", prmDATA));
            }
            m_uEditTimeOut_PrmData = prmDATA;
            EnumNodeID enumNodeID;
            if (ClassGlobalFunction.GetSrcNodeNum(abMsgOut, out enumNodeID))
            {
                // For node bits outside the local node, the wait flag is cleared and the queue
                // timer is restarted, so queued frames resume sending.
                if ((enumNodeID & ~m_SrcNodeNum.M_enNodeID) > 0)
                {
                    M_bWaitForResponse = false;
                    tm_SendFramesInQueue.Enabled = false;
                    ClassLogFile.WriteFunctionData("EDIT_DATE()->ClassQueue()",prmDATA.ToString());
                    tm_SendFramesInQueue.Enabled = true;
                }
            }
            // As elsewhere, byte 1 differing from DATA_FRAME marks parameter data that is shown in
            // the panel.
            if (abMsgIn[0, 1] != DATA_FRAME)
            {
                fillData(
                    String.Format("EDIT_DATA({0})", prmDATA), abMsgIn);
                if (bProtokol_Deb)
                    m_objTest.Add(String.Format("EDIT_DATA.3a({0})", EDIT_PRM_NUMx));
            }
        }


        /// <summary>
        /// Keeps the reconnect menu item and the toolbar button enabled or disabled together.
        /// </summary>
        private void SetReconnectEnable(bool bEnabled)
        {
            reconnectToolStripMenuItem.Enabled = bEnabled;
            toolStripButtonReconnect.Enabled = bEnabled;
        }
        #endregion
    }
}

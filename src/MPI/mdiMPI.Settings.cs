/*
 * Saves and loads the program's parameter set as a PCC text file. The file holds a header line, a
 * version line, a checksum line and then one decimal value per parameter row. Values are XOR-ed
 * with PASS_ENCONDE_KEY on the way out and again on the way in, between the DLL's parameter array
 * and the file. Closing the form stores the diagram colours in the registry and saves the default
 * PCC file. If that save fails, the old file is moved to ".bak". The rest handles the value
 * simulator slider, which reads limits from the DLL, writes values back and broadcasts them. It
 * also covers the master reset dialog and the parameter input editor, which parses, clamps and
 * applies typed or slider values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Net.Sockets;
using NamespaceUserCtrlTreeView;
using Microsoft.Win32;
using System.Resources;
using System.Drawing.Drawing2D;
using CALDAZA;

namespace MPI
{ 
    public partial class mdiMPI : Form
    {
        #region Functions
        #region FilePCCCommands


        


        /// <summary>
        /// Reads the DLL's parameter array and writes it as text, CRLF-terminated, replacing any
        /// existing file. The checksum is the sum of the XOR-ed values, not of the stored ones.
        /// Example: plain values 1, 2 and 3 give the checksum line "0x00000006".
        /// </summary>
        private void SavePccFileData(string strFilename)
        {
            // save data into the PCC-file 
            StringBuilder strb = new StringBuilder(1024);
            UInt32 uChecksum = 0;
            // The array is shaped [1, cnNUM_PRM_ROW], the same shape LoadSettingPccFile fills and
            // passes to DllPrHApplnInitPrmAry.
            UInt16[,] turParameter = new UInt16[1, cnNUM_PRM_ROW];

            ClassDllApi.DllPrHApplnSavePrmAry(turParameter);

            for (int nRow = 0; nRow < cnNUM_PRM_ROW; nRow++)
            {
                UInt16 uPrmPlain = (UInt16)(turParameter[0, nRow] ^ PASS_ENCONDE_KEY);
                uChecksum += Convert.ToUInt32(uPrmPlain);

                // Rows are written in index order, and the loader reads them back in that same
                // order starting at the fourth line.
                strb.AppendFormat("{0}\r\n", uPrmPlain);
            }
            string strHeader = cnstrKENN_HEADER;

            // The header is trimmed of spaces here and when compared on load, so padding in
            // cnstrKENN_HEADER never matters.
            string strContent = strHeader.Trim(' ') + "\r\n";
            strContent += cnstrPccVersion + "\r\n";
            // X8 gives eight upper-case hex digits, zero-padded, after the "0x" prefix.
            strContent += string.Format("0x{0:X8}\r\n", uChecksum);

            File.WriteAllText(strFilename, strContent + strb.ToString());

        }

        /// <summary>
        /// Returns false without a message when the file is missing or has three or fewer lines. It
        /// throws on a wrong header, a wrong version or too few value lines. Convert.ToUInt16
        /// throws on any value line that is not a number in 0..65535, and all of these exceptions
        /// reach the caller.
        /// </summary>
        private bool LoadSettingPccFile(string strFilename)
        {
            bool fRtn = false;
            if (File.Exists(strFilename))
            {
                string[] strLines = File.ReadAllLines(strFilename);
                ClassLogFile.WriteFunctionData("fmMain.LoadSettingPccFile()", strLines.Length);
                // Three heading lines (header, version, checksum) come before the values, so at
                // least one value line must follow them.
                if (strLines.Length > 3)
                {
                    string strHead = strLines[0];
                    Int32 nLine = 0;
                    if (strHead.Trim(' ') != cnstrKENN_HEADER.Trim(' '))
                    {
                        string strResult = strHead.Trim(' ')
                                         + " != "
                                         + cnstrKENN_HEADER.Trim(' ');
                        ClassLogFile.WriteFunctionData("frmMain.LoadSettingPccFile(" + strFilename + ")",
                                     rm.GetString("The pcc-file is not correct!") + "\r\n" + strResult);
                        throw new Exception(rm.GetString("The pcc-file is not correct!"));
                    }

                    // Steps past the header (index 0); the version is read from index 1 and nLine
                    // then points at index 2.
                    nLine++;
                    string strPccVersion = strLines[nLine++];

                    // Steps over the checksum line at index 2 without reading it, so values start
                    // at index 3.
                    nLine++;
                    if (strPccVersion == cnstrPccVersion)
                    {
                        UInt16[,] turPrmData = new UInt16[1, cnNUM_PRM_ROW];
                        int nMax = cnNUM_PRM_ROW;
                        // At least cnNUM_PRM_ROW lines must follow the three heading lines; any
                        // extra trailing lines are ignored.
                        if (nMax > strLines.Length - nLine)
                        {
                            throw new Exception(rm.GetString("The pcc-file is not correct!"));
                        }
                        for (Int32 nRow = 0; nRow < nMax; nRow++)
                        {
                            // Reverses the XOR done in SavePccFileData; a non-numeric line or one
                            // above 65535 throws here.
                            turPrmData[0, nRow] = (UInt16)(Convert.ToUInt16(strLines[nLine++])
                                                          ^ PASS_ENCONDE_KEY);
                        }
                        // The DLL only receives the array after every row has parsed, so a bad
                        // line leaves the current parameters untouched.
                        ClassDllApi.DllPrHApplnInitPrmAry(turPrmData);

                        fRtn = true;
                    }
                    else
                    {
                        // The mismatch is logged with a trace before the same message is thrown to
                        // the caller.
                        Exception ex = new Exception(
                            rm.GetString("Wrong pcc-file-version!"));
                        ClassLogFile.TraceException("frmMain.loadSettings()", ex);
                        throw new Exception(rm.GetString(
                            "Wrong pcc-file-version!"));
                    }
                }
            }
            return fRtn;
        }

        private void mdiGalviren_FormClosed(object sender, FormClosedEventArgs e)
        {

            var nPrmConfirm = ClassDllApi.DllPrHApplnGetParameterDataMag(
                                                            m_StructDataBaseValues.PRM_NUM_CONF);

            int nConfirm = (nPrmConfirm != 0 ? ((int)EnumConfirm.Ask | 0) : ((int)EnumConfirm.Ask | 1));
            var struConf = new { enConfirm = (EnumConfirm)nConfirm };

            IsEditMode();

            // Flushes the log before the slower registry and file work below.
            ClassLogFile.Flush();

            // Stores the five diagram colours as ARGB integers under ColorDataSet0 to
            // ColorDataSet4, and the two reference colours below under ColorRefDataSet0 and
            // ColorRefDataSet1.
            for (int nI = 0; nI < 5; nI++)
            {
                string strKey = string.Format("ColorDataSet{0}", nI);
                ClassRegistry.SetRegData<Int32>(strKey,
                   FormDiagrammColor.ClassDiagramColor.GetColorData(nI).ToArgb());
            }
            for (int nI = 0; nI < 2; nI++)
            {
                string strKey = string.Format("ColorRefDataSet{0}", nI);
                ClassRegistry.SetRegData<Int32>(strKey,
                   FormDiagrammColor.ClassDiagramColor.GetColorRefData(nI).ToArgb());
            }
            // The reference flag is stored only while a diagram form exists.
            if (m_formDiagram != null)
            {
                ClassRegistry.SetRegData<Boolean>(ClassRegistry.EnumKeyID.ReferenceFileEnabled, m_formDiagram.IsReferenceDiagram);
            }

            // An enabled diagram timer is taken to mean the diagram form is open, so the timer is
            // stopped, the form is closed and the field is cleared.
            if (tm_DiagramGraph.Enabled == true)
            {
                tm_DiagramGraph.Enabled = false;
                m_formDiagram.Close();
                m_formDiagram = null;
            }

            try
            {
                DialogResult dlgResult;
                if (struConf.enConfirm == EnumConfirm.Ask)
                {
                    dlgResult = ClassMessageBox.Show4(this, rm.GetString(
                        "Do you want to save settings to file?"),
                        msgBoxTitle + " (21)", MessageBoxButtons.YesNo);
                    // A Cancel result ends the handler without saving.
                    if (dlgResult == DialogResult.Cancel)
                    {
                        return;
                    }
                }
                else
                {
                    dlgResult = DialogResult.Yes;
                }

                if (dlgResult == DialogResult.Yes)
                {
                    // The work directory is created when absent; its trailing backslash is trimmed
                    // before the directory calls.
                    String strPath = GetMPIWorkPath().TrimEnd('\\');
                    if (!Directory.Exists(strPath))
                    {
                        Directory.CreateDirectory(strPath);
                    }
                    // Always writes the fixed default PCC file name, which loadSettings reads on
                    // the next start.
                    SavePccFileData(cnstrFilenameGalvirenPcc);
                    // The success message appears only in Ask mode; silent saves give no feedback.
                    if (struConf.enConfirm == EnumConfirm.Ask)
                    {
                        ClassMessageBox.Show4(this, rm.GetString(
                            "Settings saved successfully"),
                            msgBoxTitle + " (22)");
                    }
                }
            }
            catch (Exception ex)
            {
                // On any save failure, the existing PCC file is renamed to ".bak". The next
                // loadSettings then finds no file and returns false instead of loading a possibly
                // partial one.
                try
                {
                    if (File.Exists(cnstrFilenameGalvirenPcc))
                    {
                        String strBakFileName = cnstrFilenameGalvirenPcc + ".bak";
                        // An older backup is deleted first, because File.Move throws when the
                        // destination already exists.
                        if (File.Exists(strBakFileName))
                        {
                            File.Delete(strBakFileName);
                        }
                        File.Move(cnstrFilenameGalvirenPcc, strBakFileName);
                    }
                }
                catch (Exception ex1)
                {
                    // A failed rename is only logged; the original error is still reported below.
                    ClassLogFile.TraceException("frmMain.mdiGalviren_FormClosed().RemoveFile()", ex1);
                }

                ClassLogFile.TraceException("frmMain.mdiGalviren_FormClosed()", ex);
                // The number in the title tells the message boxes in this class apart.
                ClassMessageBox.Show4(this, ex.Message, msgBoxTitle + " (23)");
            }
        }

        /// <summary>
        /// Saves to the given file, or asks with a SaveFileDialog when the name is null or empty.
        /// If the dialog is cancelled, nothing is written. After a save the window title shows the
        /// file name. Errors are shown in a message box and not rethrown.
        /// </summary>
        private void saveSettingsToFile(string strFilename = null)
        {
            try
            {

                var nPrmConfirm = ClassDllApi.DllPrHApplnGetParameterDataMag(
                                                    m_StructDataBaseValues.PRM_NUM_CONF);

                // The confirm mode is derived exactly as in the FormClosed handler: a nonzero
                // parameter yields EnumConfirm.Ask.
                var nConfirm = (nPrmConfirm != 0 ? ((int)EnumConfirm.Ask | 0)
                                 : ((int)EnumConfirm.Ask | 1));
                var struConf = new { enConfirm = (EnumConfirm)nConfirm };

                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                // The filter text is looked up for the current language, so translations must keep
                // the "description|*.pcc" form.
                saveFileDialog1.Filter = ClassLanguageString.GetLanguageString(
                                                        M_enLanguage,
                                                        "PCCfiles(*.pcc)|*.pcc");

                // Preset to OK so that a supplied file name saves without a dialog.
                var dlgResult = DialogResult.OK;
                var strFilenamePcc = strFilename;
                if (string.IsNullOrEmpty(strFilename) == true)
                {
                    dlgResult = saveFileDialog1.ShowDialog();
                    strFilenamePcc = saveFileDialog1.FileName;
                }

                if (dlgResult == DialogResult.OK)
                {
                    SavePccFileData(strFilenamePcc);
                    SetWindowText(strFilenamePcc);
                    if (struConf.enConfirm == EnumConfirm.Ask)
                    {
                        ClassMessageBox.Show4(this, rm.GetString(
                            "Settings saved successfully"),
                            msgBoxTitle + " (24)");
                    }
                }
            }
            catch (Exception ex)
            {
                ClassMessageBox.Show4(this, ex.Message, msgBoxTitle + " (25)");
            }
        }

        /// <summary>
        /// Loads the fixed default PCC file. A missing or too short file gives false with no
        /// message. A bad header, version or value is shown in a message box and also gives false.
        /// </summary>
        private bool loadSettings()
        {
            bool fPccFile = false;
            try
            {
                fPccFile = LoadSettingPccFile(cnstrFilenameGalvirenPcc);
            }
            catch (Exception ex)
            {
                ClassMessageBox.Show4(this, ex.Message, msgBoxTitle + " (26)");
                fPccFile = false;
            }
            return fPccFile;
        }

        /// <summary>
        /// Lets the user pick a PCC file, loads it and then reconnects. The reconnect also runs
        /// when the load returned false because the file had three or fewer lines.
        /// </summary>
        private void mnOpenPCSetup_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                openFileDialog1.Filter = ClassLanguageString.GetLanguageString(
                                                    M_enLanguage,
                                                    "PCCfiles(*.pcc)|*.pcc");

                var dlgResult = openFileDialog1.ShowDialog();
                if (dlgResult == DialogResult.OK)
                {
                    String strFilename = openFileDialog1.FileName;
                    OpenSettingPccFile(strFilename);
                    reconnectToolStripMenuItem_Click(this, new OpenPccEventArgs());
                }
            }
            catch (Exception ex)
            {
                // The exception text is used as a resource key. When no translation exists, the
                // raw message is shown, and the generic text is used only when that is empty too.
                string strFehler = rm.GetString(ex.Message);
                if (string.IsNullOrEmpty(strFehler))
                {
                    strFehler = ex.Message;
                }
                if (string.IsNullOrEmpty(strFehler))
                {
                    strFehler = rm.GetString("Please select correct file");
                }
                ClassMessageBox.Show4(this, strFehler, msgBoxTitle + " (27)");
            }
        }

        /// <summary>
        /// Only a successful load stores the path in m_strFileNameIni, updates the title and
        /// rebuilds the nodes with getNodes; on false, nothing changes.
        /// </summary>
        private void OpenSettingPccFile(string opFileName)
        {
            if (LoadSettingPccFile(opFileName))
            {
                m_strFileNameIni = opFileName;

                SetWindowText(opFileName);

                getNodes();

            }
        }

        private void mnSavePCSetup_Click(object sender, EventArgs e)
        {
            // Passes no file name, so the save dialog is always shown.
            saveSettingsToFile();
        }

        #endregion

        /// <summary>
        /// Resets all parameters to default.
        /// </summary>
        private void masterResetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // specified NodeNum to reset
            StructNode structDestNdNum = new StructNode();


            // The access level is shifted left by one into a byte; for example, level 3 becomes 6.
            // Convert.ToByte throws when the shifted value exceeds 255.
            int nAccessLevel = (int)m_enModusLevel;
            Byte btAcLvConfig = Convert.ToByte(nAccessLevel << 1);

            // Maps each level-1 tree node's full path to its node number, skipping nodes whose Tag
            // is not StructValueNodes1. Add throws if two nodes share a full path.
            Dictionary<string, int> dicNodes = new Dictionary<string, int>();
            TreeNode[] tnLevel1 = treeViewNew.GetAllTreeNode(
                UserControlTreeView.EnumTreeNodeLevel.cnNodeLevel1);
            for (int nId = 0; nId < tnLevel1.Length; nId++)
            {
                if (tnLevel1[nId].Tag is UserControlTreeView.StructValueNodes1)
                {
                    UserControlTreeView.StructValueNodes1 structValue
                            = (UserControlTreeView.StructValueNodes1)tnLevel1[nId].Tag;
                    dicNodes.Add(tnLevel1[nId].FullPath, (int)structValue.M_structNode.M_uNode);
                }
            }
            // The destination starts as an empty StructNode. The access level and destination
            // chosen in the dialog reach MasterReset only when it closes with OK.
            MasterResetOptions frmMRO = new MasterResetOptions(dicNodes, structDestNdNum,
                 btAcLvConfig, m_SrcNodeNum);

            if (frmMRO.ShowDialog() == DialogResult.OK)
            {
                MasterReset(frmMRO.AccessLevel, frmMRO.DestNdNum);
            }
        }




        /// <summary>
        /// update value immediately in slider
        /// </summary>
        private void SetSliderData()
        {
            // Reads the four simulator limits from the DLL and shows them with the current
            // simulated value. Nothing is written back, so this only syncs the slider with the
            // DLL.
            int nValue_Sim_OverRange
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.PRM_NUM_VALUE_SIM_OVERRANGE);
            int nValue_Sim_UnderRange
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNDERRANGE);
            int nValue_Sim_OverFlow
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.PRM_NUM_VALUE_SIM_OVERFLOW);
            int nValue_Sim_UnderFlow
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNDERFLOW);

            byte[,] frValSim = new byte[1, CMatrix.cnRcvBuffSize];
            ClassDllApi.PrHApplnGetValue(0, m_StructDataBaseValues.VAL_NUM_VALUE_SIM, frValSim);     // ein Wert des PC-Nodes, kein Parameter
            // The raw receive buffer is decoded by ClassValueCoding, and its magnitude is the
            // value shown on the slider.
            int nValSim = (int)new CMatrix.ClassTransfer.ClassValueCoding(frValSim).M_uValueMag;

            // This value and the self-timed one below are read only for the console trace line.
            Int32 nValSignalingTest
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.VAL_NUM_VALUE_SIGNALING_TEST);

            Int32 nValSelfTimed
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.VAL_NUM_VALUE_SIM_SELF);

            Console.WriteLine("ValueSimulator: {0}; {1}; {2};", nValSim, nValSignalingTest, nValSelfTimed);

            UserControlValueSimulator.StructRange structRange = new UserControlValueSimulator.StructRange();
            structRange.OverRange = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValue_Sim_OverRange);
            structRange.UnderRange = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValue_Sim_UnderRange);
            structRange.OverFlow = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValue_Sim_OverFlow);
            structRange.UnderFlow = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValue_Sim_UnderFlow);

            UserControlValueSimulator.ClassSimulatorValue val = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValSim);

            userControlValueSimulator1.SliderChange2(structRange, val);
        }

        /// <summary>
        /// Unlike SetSliderData, reads the current simulated value with
        /// DllPrHApplnGetParameterDataMag. It refreshes the slider and then writes that value back
        /// to both the simulator and the signaling-test value.
        /// </summary>
        private void SliderChange(object sender)
        {
            Int32 nValue_Sim_OverRange
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.PRM_NUM_VALUE_SIM_OVERRANGE);
            Int32 nValue_Sim_UnderRange
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNDERRANGE);
            Int32 nValue_Sim_OverFlow
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.PRM_NUM_VALUE_SIM_OVERFLOW);
            Int32 nValue_Sim_UnderFlow
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNDERFLOW);

            Int32 nValSim
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.VAL_NUM_VALUE_SIM);

            Int32 nValSignalingTest
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.VAL_NUM_VALUE_SIGNALING_TEST);

            UserControlValueSimulator.StructRange structRange = new UserControlValueSimulator.StructRange();
            structRange.OverRange = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValue_Sim_OverRange);
            structRange.UnderRange = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValue_Sim_UnderRange);
            structRange.OverFlow = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValue_Sim_OverFlow);
            structRange.UnderFlow = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValue_Sim_UnderFlow);

            UserControlValueSimulator.ClassSimulatorValue newVal = UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValSim);

            userControlValueSimulator1.SliderChange2(structRange, newVal);

            EnumSliderStatus enDummyValue = userControlValueSimulator1.M_enSliderStatus;
            // Both writes use the same value and the status held in the m_enSliderStatus field;
            // the simulator value is written first.
            ClassDllApi.DllPrHApplnWriteValue(m_StructDataBaseValues.VAL_NUM_VALUE_SIM, newVal.M_nGalvirenValue, m_enSliderStatus);
            ClassDllApi.DllPrHApplnWriteValue(m_StructDataBaseValues.VAL_NUM_VALUE_SIGNALING_TEST, newVal.M_nGalvirenValue, m_enSliderStatus);
        }
       
        /// <summary>
        /// Steps a value by one increment up or down according to m_enIncSlider, and stores only
        /// the resulting slider position in m_trackValue. The value is turned into display units
        /// and then scaled to whole units by ConvertPow. It is stepped to the next multiple of
        /// GetIncData in the chosen direction, and the position is then set on a 0..2000 scale.
        /// </summary>
        private void ValueDataCalculation(StructNodeValueNum structValNum, double valMag)

        {
            double dblValPrmData = 0;

            var ccDP = m_cMatrix.m_classVM.GetDP(structValNum);
            ClassDP objDP = new ClassDP(ccDP);
            ClassUnitRangeBase objURB;

            m_cMatrix.m_classVM.GetData(structValNum, out objURB);

            dblValPrmData = ClassGlobalFunction.CalculateValuePrmDataToDisplay(objDP, valMag, objURB, EnumRound.NoRound);

            //---Resize the Value
            Double dblUnitPow = objDP.ConvertPow();

            // Convert.ToInt32 rounds to the nearest whole unit. For example, a display value of
            // 1.23 with a power of 10 becomes 12.
            dblValPrmData = Convert.ToInt32(dblValPrmData * dblUnitPow);
            Double dblUnitInc = objDP.GetIncData();
            Double dblUnitCheck;

            //-- add or remove increment
            if (m_enIncSlider == EnumIncSlider.Increment)
            {
                // Increment example with increment 5: 12 gives trunc(2.4)+1 = 3, so 15 and 1.5
                // after dividing by 10. An exact multiple such as 10 also moves up, to 15. A
                // negative off-grid value such as -12 truncates toward zero to -10.
                if ((dblValPrmData >= 0) || ((dblValPrmData % dblUnitInc) == 0))
                    dblUnitCheck = ((Math.Truncate((dblValPrmData / dblUnitInc)) + 1) * dblUnitInc);
                else
                    dblUnitCheck = Math.Truncate(dblValPrmData / dblUnitInc) * dblUnitInc;

                dblValPrmData = dblUnitCheck / dblUnitPow;
            }
            else
            {
                // Decrement mirrors the increment case with increment 5: 12 truncates down to 10,
                // while -12 and any exact multiple move one step further, so -12 gives -15.
                if ((dblValPrmData <= 0) || ((dblValPrmData % dblUnitInc) == 0))
                    dblUnitCheck = ((Math.Truncate((dblValPrmData / dblUnitInc)) - 1) * dblUnitInc);
                else
                    dblUnitCheck = Math.Truncate(dblValPrmData / dblUnitInc) * dblUnitInc;

                dblValPrmData = dblUnitCheck / dblUnitPow;
            }
            // With an increment of 1, the slider position simply moves by one, and the computed
            // value is not used.
            if (dblUnitInc == 1)
            {
                if (m_enIncSlider == EnumIncSlider.Increment) m_trackValue = m_trackValue + 1;
                else m_trackValue = m_trackValue - 1;
            }
            else
            {
                // Maps the value onto 0..2000 by offsetting with the absolute base and dividing by
                // the absolute range. For example, base -10, range 20 and value 1.5 give 2000 *
                // 11.5 / 20 = 1150.
                m_trackValue = Convert.ToInt32(2000 * (dblValPrmData + Math.Abs(objURB.M_dbUnitBase / dblUnitPow)) /
                    Math.Abs(objURB.M_dbUnitRange / dblUnitPow));
            }
        }

        private void btnTransmit_Click(object sender, EventArgs e)
        {
            // Sends the simulator's current value first; the displays are refreshed only while a
            // level-2 or level-3 tree node is selected.
            Value_Sim_SelfTimed(userControlValueSimulator1.M_classSimulatorValue);
            if ((treeViewNew.IsNodeLevel2)
             || (treeViewNew.IsNodeLevel3))
            {
                showProcessValue();
                showSourceValue();
            }
        }

        /// <summary>
        /// Applies the given value to the slider with the current limits, then writes it and the
        /// control's status to the simulator and signaling-test values. It reads three values back
        /// for a console trace and broadcasts the self-timed value as a framed message. Finally it
        /// reloads the slider from the DLL.
        /// </summary>
        private void Value_Sim_SelfTimed(UserControlValueSimulator.ClassSimulatorValue classSimulatorValue)
        {
            Int32 nValue_Sim_OverRange
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.PRM_NUM_VALUE_SIM_OVERRANGE);
            Int32 nValue_Sim_UnderRange
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNDERRANGE);
            Int32 nValue_Sim_OverFlow
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.PRM_NUM_VALUE_SIM_OVERFLOW);
            Int32 nValue_Sim_UnderFlow
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNDERFLOW);
            
            UserControlValueSimulator.StructRange structRange =new UserControlValueSimulator.StructRange();
            structRange.OverRange= UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValue_Sim_OverRange);
            structRange.UnderRange= UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValue_Sim_UnderRange);
            structRange.OverFlow= UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValue_Sim_OverFlow);
            structRange.UnderFlow= UserControlValueSimulator.ClassSimulatorValue.FromGalvirenValue(nValue_Sim_UnderFlow);

            userControlValueSimulator1.SliderChange2(structRange, classSimulatorValue);

            Int32 nValue = classSimulatorValue.M_nGalvirenValue; 
            // The status is read after SliderChange2 has been given the new value.
            EnumSliderStatus enSliderStatus = userControlValueSimulator1.M_enSliderStatus ;
            ClassDllApi.DllPrHApplnWriteValue(m_StructDataBaseValues.VAL_NUM_VALUE_SIM, nValue, enSliderStatus);
            ClassDllApi.DllPrHApplnWriteValue(m_StructDataBaseValues.VAL_NUM_VALUE_SIGNALING_TEST, nValue, enSliderStatus);

            Int32 nValSim 
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.VAL_NUM_VALUE_SIM);

            Int32 nValSignalingTest 
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.VAL_NUM_VALUE_SIGNALING_TEST);

            Int32 nValSelfTimed
                = ClassDllApi.DllPrHApplnGetParameterDataMag(
                    m_StructDataBaseValues.VAL_NUM_VALUE_SIM_SELF);

            Console.WriteLine("ValueSimulator: {0}; {1}; {2};", nValSim, nValSignalingTest, nValSelfTimed);

            // Both buffers use the send size; PcRouter takes them by reference and may fill
            // btarSend.
            int nLen = CMatrix.cnSendBuffSize;
            byte[,] btarData = new byte[1, nLen];
            byte[,] btarSend = new byte[1, nLen];

            // The broadcast fills btarData, and PcPrepareFrame must run on it before it is routed
            // directly.
            ClassDllApi.DllPrHApplnBroadcastVal(m_StructDataBaseValues.VAL_NUM_VALUE_SIM_SELF, btarData);

            ClassGlobalFunction.PcPrepareFrame(ref btarData);

            PcRouter("Value_SimTimed()", ref btarData, ref btarSend,
                EnumQueueType.Direct);

            // Re-reads the DLL so the slider shows the stored value rather than only the requested
            // one.
            SetSliderData();

        }


        /// <summary>
        /// Turns an editor event into new parameter data for the parameter held in
        /// userControlParameter1.Tag. A slider integer is either masked to 16 bits as raw data or,
        /// in ShowData mode, converted to text. That text, or text the user typed, is stripped of
        /// its unit and parsed as a number. The result is clamped to the profile's borders and
        /// applied with EDIT_DATA. Any path that does not reach EDIT_DATA ends with the "Wrong
        /// Input" message, except an unknown event type, which returns quietly.
        /// </summary>
        private void lblPrmValue_updateParameterValue(object sender, UserControlParameter.EventArgsUpdateParameterValue e)
        {
            bool fRtn = false;
            string strValue = string.Format("{0}", e);
            string strNewText = "";
            uint? uNewPrmData = null;
            try
            {
                strValue += string.Format("userControlParameter1: {0}; {1}; {2}; {3}; ",
                     userControlParameter1.M_nSliderValue,
                     userControlParameter1.M_nSliderStep,
                     userControlParameter1.M_strInfo,
                     userControlParameter1.M_strInfo2);

                switch (e.M_enParameterValueTyp)
                {
                    case UserControlParameter.EventArgsUpdateParameterValue.EnumParameterValueTyp.PrmMag_Value:
                        if (e.M_objParameterValues is Int32)
                        {
                            strValue += string.Format("SliderVal: {0}; {1}; ",
                                 e.M_objParameterValues, e.M_enSliderDataType);
                            if (e.M_enSliderDataType == UserControlParameter.EnumSliderDataType.ShowData)
                            {
                                if (userControlParameter1.Tag is CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)
                                {
                                    CMatrix.ClassTransfer.ClassParameterCoding_ParameterData data = (CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)userControlParameter1.Tag;
                                    CMatrix.ClassTransfer.ClassParameterProfile prmProfile;

                                    if (m_cMatrix.m_classPM.GetData(data.M_structNodeParameterNum, out prmProfile))
                                    {

                                        var itemResult = new { nMin = prmProfile.M_PLBoarder, nMax = prmProfile.M_PUBoarder, uPrmData = data.M_uParData, uPrmMag = data.M_uParMag, M_classDP = prmProfile.M_classDP, M_classUnitRangeBase = prmProfile.M_classUnitRangeBase, targetUnitName = prmProfile.M_classDP.GetUnitString(), M_strUnitName = prmProfile.M_strUnitName, IsText = Convert.ToBoolean((EnumAccessFormatID)((UInt16)prmProfile.M_enAccessFormatID & 0x0C)) };
                                        string sUnitName = itemResult.M_strUnitName;
                                        var objUnitRangeDP = itemResult.M_classDP;
                                        var objUnitRangeBase = itemResult.M_classUnitRangeBase;
                                        // Unit name, DP and base go by ref, so
                                        // ChangeCalculatedUnit may replace them before they are
                                        // used for formatting.
                                        m_cMatrix.ChangeCalculatedUnit(data, ref sUnitName, ref objUnitRangeDP, ref objUnitRangeBase);


                                        // The slider integer is divided by the power of ten; for
                                        // example, 125 with a power of 100 shows as 1.25 in the
                                        // DP's unit format. This text is then parsed again below
                                        // and applied.
                                        Double dblValPrmData = Convert.ToDouble(e.M_objParameterValues) / objUnitRangeDP.ConvertPow();
                                        strNewText = dblValPrmData.ToString(objUnitRangeDP.GetUnitString());

                                        strValue += string.Format("Show: {0};",
                                             strNewText);
                                    }
                                }
                            }
                            else
                            {
                                // Only the low 16 bits are kept: 0x10005 becomes 5, and -1 becomes
                                // 65535.
                                uNewPrmData = Convert.ToUInt32(((int)e.M_objParameterValues & 0xffff));
                            }
                        }
                        break;

                    case UserControlParameter.EventArgsUpdateParameterValue.EnumParameterValueTyp.ShowParamterValue:
                        strNewText = (string)e.M_objParameterValues;
                        break;
                    default:
                        // Other event types leave without any edit and without the error message.
                        return;
                }

                if (userControlParameter1.Tag is CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)
                {
                    CMatrix.ClassTransfer.ClassParameterCoding_ParameterData data = (CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)userControlParameter1.Tag;
                    CMatrix.ClassTransfer.ClassParameterProfile prmProfile;

                    if (m_cMatrix.m_classPM.GetData(data.M_structNodeParameterNum, out prmProfile))
                    {
                        var itemResult = new { nMin = prmProfile.M_PLBoarder, nMax = prmProfile.M_PUBoarder, uPrmData = data.M_uParData, uPrmMag = data.M_uParMag, M_classDP = prmProfile.M_classDP, M_classUnitRangeBase = prmProfile.M_classUnitRangeBase, targetUnitName = prmProfile.M_classDP.GetUnitString(), M_strUnitName = prmProfile.M_strUnitName, IsText = Convert.ToBoolean((EnumAccessFormatID)((UInt16)prmProfile.M_enAccessFormatID & 0x0C)) };

                        double dblNewPrmData;

                        // Text is parsed only when no raw slider data was given.
                        if ((uNewPrmData == null) && (string.IsNullOrEmpty(strNewText) == false))
                        {

                            string sUnitName = itemResult.M_strUnitName;
                            ClassDP objUnitRangeDP = itemResult.M_classDP;
                            ClassUnitRangeBase objUnitRangeBase = itemResult.M_classUnitRangeBase;
                            m_cMatrix.ChangeCalculatedUnit(data, ref sUnitName, ref objUnitRangeDP, ref objUnitRangeBase);

                            if (itemResult.M_strUnitName.Length > 0)
                            {
                                // Removes the profile's own unit name, not the name
                                // ChangeCalculatedUnit may have returned.
                                strNewText = strNewText.Replace(itemResult.M_strUnitName, "");
                            }
                            strNewText = strNewText.TrimEnd(' ');

                            if (string.IsNullOrEmpty(strNewText) == false)
                            {
                                // Dots become commas and the text is parsed with German culture,
                                // so "1.5" and "1,5" both read as 1.5. Text that fails to parse
                                // leaves no data, and the error message follows.
                                if (double.TryParse(strNewText.Replace('.', ','),
                                                    NumberStyles.Float,
                                                    new CultureInfo("de"),
                                                    out dblNewPrmData))
                                {
                                    uNewPrmData = ClassGlobalFunction.CalculateValueSliderToPrmData2(dblNewPrmData, objUnitRangeDP, objUnitRangeBase);

                                    if (userControlParameter1.Tag is CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)
                                    {
                                        CMatrix.ClassTransfer.ClassParameterCoding_ParameterData prmData = (CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)userControlParameter1.Tag;
                                        CMatrix.ClassTransfer.ClassParameterProfile prmProfile2 = null;

                                        if (m_cMatrix.m_classPM.GetData(prmData.M_structNodeParameterNum, out prmProfile2))
                                        {
                                            // For list parameters the typed number is discarded
                                            // and the current data is kept.
                                            if (prmProfile2.M_structFormatID.IsList)
                                            {
                                                uNewPrmData = prmData.M_uParData;
                                            }
                                        }

                                    }
                                }
                            }
                        }

                        if (uNewPrmData != null)
                        {
                            uint uPrmDataCal = (uint)uNewPrmData;

                            strNewText = "";
                            // The upper border is checked before the lower one, so a value outside
                            // either border is clamped with a beep. The edit still goes ahead with
                            // the clamped value.
                            if (uNewPrmData > itemResult.nMax)
                            {
                                uNewPrmData = itemResult.nMax;
                                strNewText = "Error Max!";
                                Console.Beep();
                            }

                            if (uNewPrmData < itemResult.nMin)
                            {
                                uNewPrmData = itemResult.nMin;
                                strNewText = "Error Min!";
                                Console.Beep();
                            }


                            // uPrmDataCal keeps the unclamped value for the trace text only.
                            strValue += string.Format("PrnData: {0}; ", uPrmDataCal);

                            strValue += "\r\n\r\n";
                            EDIT_DATA((uint)uNewPrmData, data);

                            fRtn = true;
                        }


                    }
                }
                else
                {
                    // A Tag that is not parameter data cannot be edited, so the handler beeps and
                    // shows the error.
                    Console.Beep();
                    fRtn = false;
                }
            }
            catch (Exception)
            {
                // Any exception from casts, conversions or the edit is caught here and reported
                // with the same error box.
                fRtn = false;
                System.Console.Beep();
            }


            if (fRtn == false)
            {
                ClassMessageBox.Show4(this, "Error 5121: Wrong Input!", "Wrong Input");
            }

        }

        private void mnValueSimulator_Click(object sender, EventArgs e)
        {
            Size wFormSize = this.Size;
            // Toggles only when e is not EventArgs.Empty. Passing EventArgs.Empty reapplies the
            // current state to the menu, button image and width without changing it.
            if (e != EventArgs.Empty)
            {
                m_bValueSimulator = !m_bValueSimulator;
            }

            if (m_bValueSimulator)
            {
                // Showing the simulator widens the form to m_nWidth, and hiding it restores
                // cnWinWeidth; the height stays as it was.
                wFormSize.Width = m_nWidth;
                this.Size = wFormSize;

                userControlValueSimulator1.Visible = true;
                this.mnValueSimulator.Checked = true;
                toolStripButtonValueSimulator.Image = (global::MPI.Properties.Resources.ValueSimulator2);
            }
            else
            {
                userControlValueSimulator1.Visible = false;
                this.mnValueSimulator.Checked = false;
                toolStripButtonValueSimulator.Image = (global::MPI.Properties.Resources.ValueSimulator);
                wFormSize.Width = cnWinWeidth;
                this.Size = wFormSize;
            }
        }
               

        #endregion


    }
}

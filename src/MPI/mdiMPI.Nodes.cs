/*
 * Turns node and parameter data from the device bus into tree entries and into the parameter
 * editor panel. getNodes resets the displays, queues a scan of each entry in cnArrStructNodeScan
 * under the timer lock, reads the PC node settings from the DLL parameter store, and passes the
 * device value profiles to CreateTree. CreateTree filters the profiles by user level and hands
 * tagged entries to the tree view. fillData receives a decoded parameter frame and fills
 * userControlParameter1 only when the selected level-3 node's tag matches that frame. PcRouter and
 * ValuePrmsCount handle incoming frames, updating m_classWaiting2, the serial port and the send
 * timer tm_SendFramesInQueue.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO.Ports;
using System.Diagnostics;
using System.Linq;
using System.Data;
using Microsoft.Win32;
using NamespaceUserCtrlTreeView;
using System.Collections;
using MPI.Properties;

using System.Dynamic;
using CALDAZA;

namespace MPI
{
    public partial class mdiMPI
    {
        #region //Methoden
        /// <summary>
        /// Fills the parameter editor from one decoded parameter frame, matched against the
        /// parameter node currently selected in the tree. The frame is shown only if the parameter
        /// profile found by its parameter number has the same parameter number and value number as
        /// the selected node's tag, so a frame for any other parameter leaves the panel unchanged.
        /// The result is a set of display strings, slider limits, ticks and button flags written to
        /// userControlParameter1, plus an edit-mode lock decision.
        /// </summary>
        private void fillData(object sender, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding_Frame)
        {
            // Every exception in this method is caught and only logged, so a malformed frame or a
            // failed conversion never reaches the caller; it just leaves the panel partly updated.
            try
            {
                // Focus is captured before anything is written, because filling the parameter
                // control can move focus; it is restored near the end, but only on paths that do
                // not return early.
                bool IsTreeViewFocusSet = treeViewNew.Focused;
                // When the simulator fill flag is set, extra diagnostic entries are collected in
                // listDebug and saved once the parameter branch finishes.
                bool IsFillData = m_classSimulatorFlag.IsFillData;
                List<object> listDebug = new List<object>();

                ClassLogFile.WriteFunctionData("fillData()- >editPrmStatus", m_editPrmStatus.ToString());

                if (IsFillData)
                {
                    listDebug.Add("fillData() Sender: " + sender);
                    listDebug.Add("fillData().ParameterCoding");
                }

                // Only level-3 nodes carry parameters; on any other level the panel is reset, edit
                // mode is locked, and the method returns before the focus restore and the final
                // trace.
                if (treeViewNew.IsNodeLevel3 == false)
                {
                    m_classTrace1.Add("fillData-55a", treeViewNew.GetSelectLevel().ToString());
                    if (treeViewNew.Tag != null)
                    {
                        m_classTrace1.Add("fillData-55b", treeViewNew.Tag.ToString());
                    }

                    m_classTrace1.Add("fillData-55c", classParameterCoding_Frame.ToString());
                    m_classTrace1.Add1("fillData-55c", classParameterCoding_Frame.ToString());

                    // Resets the parameter panel so that no values from a previously selected
                    // parameter remain visible.
                    reset("fillData()", EnumUserControl.Parameter);
                    // The sender text is used as the lock reason when there is one; otherwise a
                    // fixed marker is used.
                    SetEditModeSperre(sender != null ? sender.ToString() : "fillData(30)", true);
                    return;
                }
                else
                {
                    // Nodes whose text contains cnstrParenthesis or equals cnstrAdd or cnstrSub1
                    // are grouping entries rather than parameters, so they are skipped without
                    // resetting the panel.
                    if (treeViewNew.SelectedNode != null &&
                        treeViewNew.SelectedNode.Text.IndexOf(mdiMPI.cnstrParenthesis) == -1 &&
                        treeViewNew.SelectedNode.Text != mdiMPI.cnstrAdd &&
                        treeViewNew.SelectedNode.Text != mdiMPI.cnstrSub1)
                    {
                        var objTag = treeViewNew.GetSelectedNode_Tag();

                        // Any other tag type falls through silently, so only real parameter nodes
                        // can be filled.
                        if (objTag is UserControlTreeView.StructParameterNodes)
                        {
                            UserControlTreeView.StructParameterNodes structParameterNodes_CurrentTag = (UserControlTreeView.StructParameterNodes)objTag;

                            m_objTest.Add("vor der Verarbeitung (1)");
                            m_objTest.Add(classParameterCoding_Frame.HashCode);

                            // The frame only carries coding data; the static profile (borders,
                            // unit, access rights, data type) comes from the parameter matrix and
                            // is looked up by the frame's parameter number.
                            if (m_cMatrix.m_classPM.GetData(classParameterCoding_Frame.M_structNodeParameterNum, out CMatrix.ClassTransfer.ClassParameterProfile classParameterProfile_Frame))
                            {
                                // Both the parameter number and the value number must equal the
                                // selected tag's, so a late response for a parameter the user has
                                // already left is not drawn over the current one.
                                if (classParameterProfile_Frame.M_structNodeParameterNum.CompareTo(structParameterNodes_CurrentTag.M_structNodeParameterNum) == 0)
                                {
                                    if (classParameterProfile_Frame.M_structNodeValueNum.CompareTo(structParameterNodes_CurrentTag.M_structNodeValueNum) == 0)
                                    {
                                        // Snapshot of everything needed below, merging the live
                                        // coding frame (value text, MAG, DATA, edit flag) with the
                                        // profile (borders, unit, access rights).
                                        var parameterEntry = new
                                        {
                                            classParameterProfile_Frame.M_structNodeParameterNum,
                                            classParameterProfile_Frame.M_structNodeValueNum,
                                            bUserLevel = classParameterProfile_Frame.M_structAccessID.Check(m_enModusLevel),
                                            strParameterName = classParameterProfile_Frame.M_strParameterName,
                                            strValueText = classParameterCoding_Frame.M_strValueText,
                                            strUnitName = classParameterProfile_Frame.M_strUnitName,
                                            bEditModeAvailable = classParameterProfile_Frame.M_structAccessID.IsEditable && classParameterProfile_Frame.M_structAccessID.IsSetable,
                                            uPRM_MAG = classParameterCoding_Frame.M_uParMag,
                                            uPRM_DATA = classParameterCoding_Frame.M_uParData,
                                            uSliderValue1 = classParameterCoding_Frame.M_uParData,
                                            uSliderMin1 = classParameterProfile_Frame.M_PLBoarder,
                                            uSliderMax1 = classParameterProfile_Frame.M_PUBoarder,
                                            bShowDataDetails = Convert.ToBoolean((ushort)classParameterProfile_Frame.M_enAccessFormatID & 0x0C),
                                            bEditable = classParameterProfile_Frame.M_structAccessID.IsEditable,
                                            bEditModusActive = classParameterCoding_Frame.IsEditModusActive,
                                            classDP = classParameterProfile_Frame.M_classDP,
                                            classUnitRangeBase = classParameterProfile_Frame.M_classUnitRangeBase,
                                            bSaveButton = classParameterProfile_Frame.M_structAccessID.IsEditable,
                                            IsTextList = classParameterProfile_Frame.M_enDataTyp == CMatrix.ClassTransfer.ClassParameterProfile.EnumDataTyp.TextList,
                                            IsCalculated = classParameterProfile_Frame.IsCalculated,
                                            classParameterProfile_Frame.M_enDataTyp
                                        };

                                        // The diagnostic entries hold the raw identifier, access
                                        // and format IDs next to the merged snapshot so that
                                        // mismatches between frame and profile can be compared.
                                        if (IsFillData)
                                        {
                                            listDebug.Add(classParameterProfile_Frame.M_enIdentifierID);
                                            listDebug.Add(classParameterProfile_Frame.M_enAccessFormatID);
                                            listDebug.Add(classParameterProfile_Frame.M_structAccessID.M_enAccess);
                                            listDebug.Add(string.Format("FormatID: 0x{0:X2}", classParameterProfile_Frame.M_structFormatID, classParameterProfile_Frame.M_structAccessID.M_enAccess));
                                            listDebug.Add(parameterEntry);
                                            listDebug.Add("--- structParameterNodes_CurrentTag ---");
                                            listDebug.Add(structParameterNodes_CurrentTag);
                                            listDebug.Add("--- classParameterCoding_Frame ---");
                                            listDebug.Add(classParameterCoding_Frame);
                                            listDebug.Add("--- classParameterProfile_Frame ---");
                                            listDebug.Add(classParameterProfile_Frame);
                                        }

                                        // If the current mode level fails the profile's access
                                        // check, the panel is cleared and edit mode locked instead
                                        // of showing the value.
                                        if (parameterEntry.bUserLevel == false)
                                        {
                                            SetEditModeSperre(sender != null ? sender.ToString() : "->fillData(20)", true);
                                            userControlParameter1.Clear("fillData()->UserLevel (wrong)");
                                        }
                                        else
                                        {
                                            // Starts with no buttons enabled; the flags below are
                                            // OR-ed in and a few are removed again at the value
                                            // borders.
                                            UserControlParameter.EnumButtonEnabled3 enButtonEnabled3 = 0;

                                            // Min and max start as the raw borders with the
                                            // profile unit; later branches replace or clear them
                                            // depending on edit state and data type.
                                            StructShowData structShowData_CurrentData = default;
                                            StructShowData structShowData_Min = new StructShowData(parameterEntry.uSliderMin1, parameterEntry.strUnitName);
                                            StructShowData structShowData_Max = new StructShowData(parameterEntry.uSliderMax1, parameterEntry.strUnitName);

                                            // Editing is possible only when the access ID is both
                                            // editable and settable.
                                            if (parameterEntry.bEditModeAvailable == true)
                                            {
                                                // While the frame reports edit mode as active, the
                                                // lock is released and the step and navigation
                                                // buttons are offered. Rapid is added only for
                                                // push-set access, and Default only for settable
                                                // access.
                                                if (parameterEntry.bEditModusActive == true)
                                                {
                                                    SetEditModeSperre("fillData1", false);

                                                    enButtonEnabled3 |= UserControlParameter.EnumButtonEnabled3.Cancel;
                                                    enButtonEnabled3 |= UserControlParameter.EnumButtonEnabled3.Back;
                                                    enButtonEnabled3 |= UserControlParameter.EnumButtonEnabled3.Increase;
                                                    enButtonEnabled3 |= UserControlParameter.EnumButtonEnabled3.Decrease;

                                                    if (classParameterProfile_Frame.M_structAccessID.IsPushSet)
                                                    {
                                                        enButtonEnabled3 |= UserControlParameter.EnumButtonEnabled3.Rapid;
                                                    }
                                                    if (classParameterProfile_Frame.M_structAccessID.IsSetable)
                                                    {
                                                        enButtonEnabled3 |= UserControlParameter.EnumButtonEnabled3.Default;
                                                    }
                                                }
                                                else
                                                {
                                                    // Outside active editing only the Edit button is
                                                    // offered, which starts editing.
                                                    enButtonEnabled3 |= UserControlParameter.EnumButtonEnabled3.Edit;
                                                }
                                            }

                                            uint uPRM_MAG = parameterEntry.uPRM_MAG;
                                            uint uPRM_DATA = parameterEntry.uPRM_DATA;

                                            // After a Default or Source selection the current raw
                                            // data becomes the reference value kept in
                                            // m_uEditTimeOut_PrmData for the edit timeout
                                            // handling.
                                            if (userControlParameter1.M_enLastButton == UserControlParameter.EnumLastButton.ButtonSelectDefault ||
                                                userControlParameter1.M_enLastButton == UserControlParameter.EnumLastButton.ButtonSelectSource)
                                            {
                                                m_uEditTimeOut_PrmData = uPRM_DATA;
                                                Console.WriteLine("fillData(1) {0}; {1};", m_uEditTimeOut_PrmData, uPRM_DATA);
                                            }

                                            // PrnData means the slider works on raw parameter
                                            // data; the numeric branch below switches it to
                                            // ShowData, which uses scaled display values.
                                            UserControlParameter.EnumSliderDataType enSliderDataType = UserControlParameter.EnumSliderDataType.PrnData;
                                            // The raw borders are the default slider range and are
                                            // kept for text lists; Convert.ToInt32 throws if a
                                            // border exceeds int.MaxValue, and the catch below
                                            // then logs it.
                                            int nMinValue = Convert.ToInt32(parameterEntry.uSliderMin1);
                                            int nMaxValue = Convert.ToInt32(parameterEntry.uSliderMax1);
                                            int nSliderValue = Convert.ToInt32(parameterEntry.uSliderValue1);
                                            int nTicks = 1;

                                            // While only Edit is offered (viewing, not editing),
                                            // no min or max labels are shown.
                                            if ((enButtonEnabled3 & UserControlParameter.EnumButtonEnabled3.Edit) > 0)
                                            {
                                                structShowData_Max = default;
                                                structShowData_Min = default;
                                            }

                                            // Text lists show the frame's value text centred and
                                            // never show min or max, so the slider keeps its raw
                                            // range.
                                            if (parameterEntry.IsTextList)
                                            {
                                                if (IsFillData)
                                                {
                                                    m_objTest.Add("vor der Verarbeitung (3)");
                                                    m_objTest.Add(classParameterCoding_Frame.HashCode);
                                                    m_objTest.Add(parameterEntry.strValueText + " <<" + parameterEntry.strUnitName + ">>");
                                                }

                                                structShowData_CurrentData = new StructShowData(parameterEntry.strValueText, parameterEntry.strUnitName);
                                                structShowData_Max = default;
                                                structShowData_Min = default;
                                            }
                                            else
                                            {
                                                // Numeric values may have their unit and
                                                // decimal-point data replaced by
                                                // ChangeCalculatedUnit before they are formatted;
                                                // the local copies are passed by ref for that
                                                // reason.
                                                bool bWriteable = parameterEntry.bEditable;

                                                var classDP_Unit = parameterEntry.classDP;
                                                ClassUnitRangeBase classUnitRangeBase = parameterEntry.classUnitRangeBase;
                                                string strUnitName = parameterEntry.strUnitName;

                                                strUnitName.IndexOf(mdiMPI.cnstrChangeUnit);

                                                if (m_cMatrix.ChangeCalculatedUnit(classParameterCoding_Frame, ref strUnitName, ref classDP_Unit, ref classUnitRangeBase) == true)
                                                {
                                                    Console.WriteLine(classDP_Unit.M_uStep);
                                                }

                                                classDP_Unit.GetUnitString();

                                                // Formats the current MAG value and both borders
                                                // into display values with the (possibly changed)
                                                // unit and decimal-point data.
                                                ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP_Unit, uPRM_MAG, classUnitRangeBase, out structShowData_CurrentData, strUnitName);
                                                ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP_Unit, parameterEntry.uSliderMax1, classUnitRangeBase, out structShowData_Max, strUnitName);
                                                ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP_Unit, parameterEntry.uSliderMin1, classUnitRangeBase, out structShowData_Min, strUnitName);

                                                // Scale factor from the decimal-point data, used to
                                                // turn fractional display values into slider
                                                // integers.
                                                double factorPow = classDP_Unit.ConvertPow();

                                                var structFormatID = classParameterProfile_Frame.M_structFormatID;
                                                // Number lists use the raw DATA and borders directly
                                                // as slider positions, and their min and max labels
                                                // carry no unit.
                                                if (structFormatID.IsNumberList)
                                                {
                                                    double valData = Convert.ToDouble(uPRM_DATA);
                                                    double valMax = Convert.ToDouble(parameterEntry.uSliderMax1);
                                                    double valMin = Convert.ToDouble(parameterEntry.uSliderMin1);

                                                    nMinValue = Convert.ToInt32(valMin);
                                                    nMaxValue = Convert.ToInt32(valMax);
                                                    nSliderValue = Convert.ToInt32(valData);
                                                    structShowData_Max = new StructShowData(parameterEntry.uSliderMax1, "");
                                                    structShowData_Min = new StructShowData(parameterEntry.uSliderMin1, "");
                                                }
                                                else
                                                {
                                                    // For other numeric formats the slider works in
                                                    // scaled display units: for example, a display value
                                                    // of 12.5 with factorPow 10 becomes slider value
                                                    // 125. Convert.ToInt32 rounds halves to the nearest
                                                    // even integer.
                                                    double valData = ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP_Unit, uPRM_MAG, classUnitRangeBase);
                                                    double valMax = ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP_Unit, parameterEntry.uSliderMax1, classUnitRangeBase);
                                                    double valMin = ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP_Unit, parameterEntry.uSliderMin1, classUnitRangeBase);

                                                    nMinValue = Convert.ToInt32(valMin * factorPow);
                                                    nMaxValue = Convert.ToInt32(valMax * factorPow);
                                                    nSliderValue = Convert.ToInt32(valData * factorPow);
                                                }


                                                enSliderDataType = UserControlParameter.EnumSliderDataType.ShowData;

                                                // Tick size is 1 for number lists and otherwise the
                                                // unit step; the following check sets the step again
                                                // whenever it is at least 1.
                                                nTicks = structFormatID.IsNumberList ? 1 : classDP_Unit.M_uStep;


                                                uint uStep = Convert.ToUInt32(classDP_Unit.M_uStep);
                                                if (uStep >= 1 && !structFormatID.IsNumberList)
                                                {
                                                    nTicks = (int)uStep;
                                                }



                                                // Min and max labels are enabled for every numeric
                                                // value, but NumList types then have their label
                                                // texts cleared, so only other numeric types get the
                                                // slider and its edit box.
                                                enButtonEnabled3 |= UserControlParameter.EnumButtonEnabled3.LblMinMax;

                                                if (parameterEntry.M_enDataTyp == CMatrix.ClassTransfer.ClassParameterProfile.EnumDataTyp.NumList)
                                                {
                                                    structShowData_Max = default;
                                                    structShowData_Min = default;
                                                }
                                                else
                                                {
                                                    enButtonEnabled3 |= UserControlParameter.EnumButtonEnabled3.txtBxEditSlider_Enable;
                                                    enButtonEnabled3 |= UserControlParameter.EnumButtonEnabled3.Slider_Enable;
                                                }
                                            }

                                            // When the current unit is one handled by
                                            // ClassChangeUnitVNN and the conversion succeeds,
                                            // non-NumList min and max keep their data but lose
                                            // their unit text, so only the converted current value
                                            // shows a unit.
                                            if (ClassChangeUnitVNN.IsChangeUnitVNN(structShowData_CurrentData.M_strUnit))
                                            {

                                                if (ClassChangeUnitVNN.ChangeUnitVNN(m_cMatrix, classParameterCoding_Frame, ref structShowData_CurrentData, false))
                                                {
                                                    if (parameterEntry.M_enDataTyp != CMatrix.ClassTransfer.ClassParameterProfile.EnumDataTyp.NumList)
                                                    {
                                                        var strUnit = "";
                                                        structShowData_Max = new StructShowData(structShowData_Max.M_objData, strUnit);
                                                        structShowData_Min = new StructShowData(structShowData_Min.M_objData, strUnit);
                                                    }
                                                }
                                            }

                                            if (IsFillData)
                                            {
                                                listDebug.Add(string.Format("ParameterValue: <<{0}>>", structShowData_CurrentData));
                                                listDebug.Add("ShowPrmData_new(......)");
                                                listDebug.Add("-------------------");
                                            }

                                            // The step buttons are switched off at the borders
                                            // using raw DATA against the raw borders. For example,
                                            // DATA 100 with upper border 100 removes Increase.
                                            // Clearing a flag that was never set has no effect.
                                            if (parameterEntry.uPRM_DATA >= parameterEntry.uSliderMax1)
                                            {
                                                enButtonEnabled3 &= ~UserControlParameter.EnumButtonEnabled3.Increase;
                                            }

                                            if (parameterEntry.uPRM_DATA <= parameterEntry.uSliderMin1)
                                            {
                                                enButtonEnabled3 &= ~UserControlParameter.EnumButtonEnabled3.Decrease;
                                            }

                                            // Keeps a text snapshot of the reference value and the
                                            // slider numbers handed to the control; the
                                            // millisecond prefix tells successive fills apart.
                                            m_strPrnDataInfo = string.Format("{0}. fillData(2): {1}; {2}; {3}; {4}; {5};", DateTime.Now.Millisecond, m_uEditTimeOut_PrmData, nMinValue, nMaxValue, nTicks, nSliderValue);

                                            // Layout is suspended while the several properties are
                                            // assigned, so the control redraws once at
                                            // ResumeLayout.
                                            userControlParameter1.SuspendLayout();
                                            // The frame is stored as the control's Tag so that
                                            // later handlers can read which parameter the panel
                                            // shows.
                                            userControlParameter1.Tag = classParameterCoding_Frame;

                                            userControlParameter1.M_strParameterMax = structShowData_Max.ToString();
                                            userControlParameter1.M_strParameterMin = structShowData_Min.ToString();
                                            userControlParameter1.M_strParameterName = classParameterProfile_Frame.M_strParameterName;
                                            userControlParameter1.M_strParameterCurrentValue = structShowData_CurrentData.ToString();
                                            userControlParameter1.M_enParameterCurrentValue_TextAlign = parameterEntry.IsTextList ? UserControlParameter.EnumTextAlign.Center : UserControlParameter.EnumTextAlign.Right;
                                            userControlParameter1.M_enButtonEnabled3 = enButtonEnabled3;
                                            m_classTrace1.Add("UserControlParameter.M_enButtonEnabled3-A", enButtonEnabled3.ToString());

                                            // Range, tick, data type and position are set in one
                                            // call so that the slider never holds a value outside
                                            // a half-updated range.
                                            userControlParameter1.SetSliderMinMaxTicks(nMinValue, nMaxValue, nTicks, enSliderDataType, nSliderValue);

                                            userControlParameter1.Trace(true, false);
                                            userControlParameter1.ResumeLayout();

                                            if (IsFillData)
                                            {
                                                listDebug.Add(string.Format("ParameterFill.HashCode(a): {0}", userControlParameter1.HashCode));
                                                listDebug.Add(string.Format("ParameterFill.HashCode(b): {0}", userControlParameter1.HashCode));
                                            }

                                            // The edit lock follows the control's own edit state
                                            // after filling: it is locked unless the control is in
                                            // edit mode.
                                            SetEditModeSperre("fillData2", userControlParameter1.IsEditMode == false);
                                        }
                                    }
                                }
                            }

                            // Diagnostics are saved for any parameter-tag node, even when the
                            // profile lookup or the number comparison failed.
                            if (IsFillData)
                            {
                                SaveTest("fillData()", listDebug, "nur Test");
                            }
                        }
                    }
                }

                // Gives focus back to the tree if it had it on entry, so arrow-key navigation
                // continues after the panel was filled.
                if (IsTreeViewFocusSet)
                {
                    treeViewNew.Focus();
                }

                // The trace records the final edit state, button flags and tree level for the
                // frame just handled.
                string strTrace = string.Format("EditMode: {0}; Button: {1}; Tree: {2};",
                userControlParameter1.IsEditMode,
                userControlParameter1.M_enButtonEnabled3,
                treeViewNew.GetSelectLevel());

                if (treeViewNew != null && treeViewNew.Tag != null)
                {
                    strTrace += "TreeView: " + treeViewNew.Tag.ToString();
                }

                m_classTrace1.Add1("fillData(1a)", classParameterCoding_Frame.ToString());
                m_classTrace1.Add1("fillData(1b)", strTrace);
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("fillData()", ex);
            }
        }

        /// <summary>
        /// Restarts node discovery. It resets the displays, queues cached scan requests for every
        /// scan entry and starts the send timer. It then reads the PC node's own settings from the
        /// DLL parameter store, sizes that node's counters, and rebuilds the tree from the device
        /// value profiles that are already known.
        /// </summary>
        private void getNodes()
        {
            ClassLogFile.WriteFunctionData("getNodes(1)", "");

            EnumNodeID enNodeID = 0;

            // A normal call clears the process, parameter, source, tree, queue and help displays
            // together with all buffers. After a user-level change, buffers are kept (ResetBuffer
            // is masked out), and the flag is consumed so that the next call resets fully again.
            if (m_bUserLevelChange == false)
            {
                EnumUserControl enUserControlReset;

                enUserControlReset = 0;
                enUserControlReset |= EnumUserControl.ProcessValue;
                enUserControlReset |= EnumUserControl.Parameter;
                enUserControlReset |= EnumUserControl.SourceValue;
                enUserControlReset |= EnumUserControl.TreeView;
                enUserControlReset |= EnumUserControl.Queue;
                enUserControlReset |= EnumUserControl.TextHelp;
                enUserControlReset |= EnumUserControl.AllBufferAndDisplayAndTreeView;

                reset("getNodes().m_bUserLevelChange (2)", enUserControlReset);
            }
            else
            {
                var enUserControlReset = EnumUserControl.AllBufferAndDisplayAndTreeView & ~EnumUserControl.ResetBuffer;
                reset("getNodes().m_bUserLevelChange (3)", enUserControlReset);

                m_bUserLevelChange = false;
            }

            // Any edit in progress is abandoned: the status returns to Idle and the edit timeout
            // timer is stopped.
            m_editPrmStatus = EnumParStatus.Idle;
            tm_EditTimeout.Enabled = false;

            // The scan requests and the send-timer start share _objectTimerLock, so the timer
            // cannot start sending before all scan requests have been queued.
            lock (_objectTimerLock)
            {
                for (int nI = 0; nI < cnArrStructNodeScan.Length; nI++)
                {
                    var enNodeIDScanned = ScanDeviceData("getNodes()", cnArrStructNodeScan[nI], EnumQueueType.WithCache);
                    enNodeID = enNodeID | enNodeIDScanned;
                }

                // Marks that responses are expected, so incoming frames are treated as answers to
                // the scan.
                M_bWaitForResponse = true;
                tm_SendFramesInQueue.Enabled = true;
            }

            int PRM_COM_NUM = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_COM_NUM);
            // The language byte is the language parameter with bit 0x80 set when text selection is
            // non-zero; the cast to byte keeps only the low eight bits of the DLL value.
            StructLanguage PC_LANG = new StructLanguage((byte)(ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_LANG) | (ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_TEXT_SELECTION) > 0 ? (byte)0x80 : (byte)0x00)));
            bool TEXT_SELECTION = (ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_TEXT_SELECTION) > 0);
            int PRM_FTDI_NO = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_FTDI_NO);
            int PRM_MPI_POWER = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PAR_MPI_POWER);
            int pc_node_num = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_NODE);
            int pc_node_number = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_NODE_NUMBER);
            int pc_node_type = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_NODE_TYPE);
            // The stored counts are highest indexes, so one is added to get element counts: for
            // example, a stored value count of 15 gives 16 values.
            int par_count = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_PARAMETER_COUNT) + 1;
            int val_count = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_PC_VALUE_COUNT) + 1;
            int conf = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_CONF);
            // A confirmation parameter of 0 maps to Yes; any other value maps to No.
            EnumConfirm enConfirm = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_CONF) == 0 ? EnumConfirm.Yes : EnumConfirm.No;

            var PC_NODE_PARAMETER = new { PRM_COM_NUM, PC_LANG, TEXT_SELECTION, PRM_FTDI_NO, PRM_MPI_POWER, pc_node_num, pc_node_number, pc_node_type, par_count, val_count, conf, enConfirm, selftimed = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_SELF_TIMED_PERIOD) };

            // Only the low three bits select the node slot, so node numbers map to slots 0 to 7 of
            // m_classWaiting2.Node.
            int pc_node_index = PC_NODE_PARAMETER.pc_node_num & 0x07;
            m_classWaiting2.Node[pc_node_index].Values.M_uLength = PC_NODE_PARAMETER.val_count;
            m_classWaiting2.Node[pc_node_index].Parameters.M_uLength = PC_NODE_PARAMETER.par_count;

            var objProfileList = new List<object>();
            CMatrix.ClassTransfer.ClassValueProfile classValueProfile = null;
            // Collects only the device value profiles that the value matrix already holds; numbers
            // without data are skipped.
            foreach (StructNodeValueNum structNodeValueNum in CMatrix.cnArrStructNodeValueNumDevice)
            {
                if (m_cMatrix.m_classVM.GetData(structNodeValueNum, out classValueProfile))
                {
                    objProfileList.Add(classValueProfile);
                }
            }

            // The tree is rebuilt only when at least one profile was found, so an empty matrix
            // leaves the tree as reset above.
            if (objProfileList.Count > 0)
            {
                CreateTree("getNodes()", objProfileList);
            }

            ClassLogFile.WriteFunctionData("frmMain.getNodes(2c)", "nur Info");
        }

        /// <summary>
        /// Reads the COM port number and FTDI device number from the DLL parameter store and wraps
        /// them for serial port setup.
        /// </summary>
        private ClassSerialInit GetComAndFtdiID()        {
            int PRM_COM_NUM = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_COM_NUM);
            int PRM_FTDI_NO = ClassDllApi.DllPrHApplnGetParameterDataMag(m_StructDataBaseValues.PRM_NUM_FTDI_NO);
            return new ClassSerialInit(PRM_COM_NUM, PRM_FTDI_NO);

        }


        /// <summary>
        /// Converts value and parameter profiles into tree tags, keeping only entries the current
        /// mode level may see, and adds all of them to the tree in one AddTree call. Tags are added
        /// in list order, and a device tag comes directly before its value node. The sender must be
        /// non-null when any tag is produced, because its text prefixes the AddTree reason.
        /// </summary>
        private void CreateTree(object sender, List<object> objClassArrProfile)
        {
            var objTreeTagList = new List<object>();

            for (int nI = 0; nI < objClassArrProfile.Count; nI++)
            {
                if (objClassArrProfile[nI] is CMatrix.ClassTransfer.ClassValueProfile)
                {
                    CMatrix.ClassTransfer.ClassValueProfile classValueProfile_Current = (CMatrix.ClassTransfer.ClassValueProfile)objClassArrProfile[nI];

                    // A device profile can yield two tags: the device name entry (added regardless
                    // of user level) and, if permitted and named, a first-level value node.
                    if (classValueProfile_Current.IsDevice)
                    {
                        //Additional device names in the tree
                        EnumNodeID enNodeId = default;
                        if (classValueProfile_Current.GetDeviceName(out string strName, out enNodeId, out int nHelpCode))
                        {
                            objTreeTagList.Add(new UserControlTreeView.StructDevice(enNodeId, strName, nHelpCode));
                        }

                        StructNodeValueNum structNodeValueNum = classValueProfile_Current.M_structDestinationNodeValNum;
                        var valueEntry = new
                        {
                            structNodeValueNum.M_enNodeID,
                            strValueName = classValueProfile_Current.M_ValueName,
                            structNode = classValueProfile_Current.M_structDestinationNodeValNum.M_structNode,
                            IsUserLevel = classValueProfile_Current.Check(m_enModusLevel)
                        };

                        // The value node is added only if the user level passes and GetValueName
                        // supplies a name and help code.
                        if (valueEntry.IsUserLevel == true)
                        {
                            int nValueHelpCode = 0;
                            string strValueName;

                            if (classValueProfile_Current.GetValueName(out strValueName, out nValueHelpCode))
                            {
                                UserControlTreeView.StructValueNodes1 structValueNodes1 = new UserControlTreeView.StructValueNodes1(valueEntry.structNode, strValueName, nValueHelpCode);
                                objTreeTagList.Add(structValueNodes1);
                            }
                        }
                    }
                    else
                    {
                        StructNodeValueNum structNodeValueNum = classValueProfile_Current.M_structDestinationNodeValNum;
                        var valueEntry = new
                        {
                            structNodeValueNum.M_enNodeID,
                            strValueName = classValueProfile_Current.M_ValueName,
                            structNodeValueNum = classValueProfile_Current.M_structDestinationNodeValNum,
                            IsUserLevel = classValueProfile_Current.Check(m_enModusLevel),
                            nHelpCode = classValueProfile_Current.M_Designator
                        };

                        // Non-device values need both user-level access and a non-empty name;
                        // unnamed values are left out of the tree.
                        if (valueEntry.IsUserLevel == true && !string.IsNullOrEmpty(valueEntry.strValueName) == true)
                        {
                            UserControlTreeView.StructValueNodes2 structValueNodes2 = new UserControlTreeView.StructValueNodes2(valueEntry.structNodeValueNum, valueEntry.strValueName, valueEntry.nHelpCode);
                            objTreeTagList.Add(structValueNodes2);
                        }
                    }
                }
                else if (objClassArrProfile[nI] is CMatrix.ClassTransfer.ClassParameterProfile)
                {
                    CMatrix.ClassTransfer.ClassParameterProfile classParameterProfile_Current = (CMatrix.ClassTransfer.ClassParameterProfile)objClassArrProfile[nI];

                    // Parameter tags carry access and format IDs as well, so that the tree can
                    // tell editable and list-format parameters apart.
                    var parameterEntry = new
                    {
                        classParameterProfile_Current.M_structNodeParameterNum,
                        uValueNum = classParameterProfile_Current.M_ValueNumber,
                        strParameterName = classParameterProfile_Current.M_strParameterName,
                        nHelpCode = classParameterProfile_Current.M_Designator,
                        classParameterProfile_Current.M_structAccessID,
                        classParameterProfile_Current.M_structFormatID,
                        IsUserLevel = classParameterProfile_Current.Check(m_enModusLevel)
                    };

                    if (parameterEntry.IsUserLevel == true && !string.IsNullOrEmpty(parameterEntry.strParameterName) == true)
                    {
                        UserControlTreeView.StructParameterNodes structParameterNodes = new UserControlTreeView.StructParameterNodes(parameterEntry.M_structNodeParameterNum, parameterEntry.uValueNum, parameterEntry.strParameterName, parameterEntry.nHelpCode, parameterEntry.M_structAccessID, parameterEntry.M_structFormatID);
                        objTreeTagList.Add(structParameterNodes);

                        if (structParameterNodes.M_structNodeValueNum.M_uValNum == 1)
                        {
                            Console.WriteLine(structParameterNodes.M_strTitle);
                        }
                    }
                }
            }

            // Nothing is added when no profile passed the filters, so the existing tree remains
            // unchanged.
            if (objTreeTagList.Count > 0)
            {
                treeViewNew.AddTree(sender.ToString() + "->CreateTree(List<object>)", objTreeTagList.ToArray());
                if (userControlParameter1.IsEditMode) treeViewNew.SelectedNode = m_trNodeSelect;    // nur der Parameter im Edit-Modus
            }
        }

        /// <summary>
        /// Routes one outgoing frame by its source node bits. Bits for this PC's node send the
        /// frame to the DLL handler, pass the reply to OnUpdateData and return a fresh empty Res
        /// buffer to the caller. Bits for any other node send the frame out over the serial port.
        /// Returns true only when the local handler ran and no foreign node bits were present.
        /// </summary>
        private bool PcRouter(object sender, ref byte[,] Frame, ref byte[,] Res, EnumQueueType enQueueType)
        {
            bool bResult = false;

            try
            {
                string strDebug = sender != null ? sender.ToString() : "";
                // The queue type passed in is replaced by Direct, so frames for other nodes are
                // written straight to the serial port when it is open.
                enQueueType = EnumQueueType.Direct;

                EnumNodeID srcEnumNodeID = 0;

                // Frames whose source node cannot be read are ignored and the result stays false.
                if (ClassGlobalFunction.GetSrcNodeNum(Frame, out srcEnumNodeID))
                {
                    if (Convert.ToBoolean(srcEnumNodeID & m_SrcNodeNum.M_enNodeID))
                    {
                        // Records contact with the PC's own node before handling the frame
                        // locally.
                        m_classWaiting2.SetPing(m_SrcNodeNum);

                        byte nMask1 = 0xC0;
                        byte nMask2 = 0xF8;
                        byte nMask3 = 0x78;

                        // The identifier byte is split with masks: the top two bits form the
                        // request bits, and the top five bits form the identifier ID. For example,
                        // 0x7B masked with 0xF8 gives 0x78, so IsIdle is false; 0x83 gives request
                        // bits 0x80, so IsWaiting is true.
                        byte byIdentifierID = Frame[0, 3];
                        var identifier = new
                        {
                            nRequestBits = byIdentifierID & nMask1,
                            IsWaiting = (byIdentifierID & nMask1) != 0,
                            IsIdle = ((byIdentifierID & nMask2) != nMask3),
                            IsResponse = ((byIdentifierID & nMask1) != 0) && !((byIdentifierID & nMask2) == nMask3),
                            enIdentifierID = (EnumIdentifierID)(byIdentifierID & nMask2)
                        };

                        var strIdentifier = identifier.ToString();

                        // The DLL fills Res with the reply to the frame; the reply is dispatched
                        // before Res is replaced, so the caller does not see the same reply again.
                        ClassDllApi.DllPrHandler(Frame, Res);

                        OnUpdateData("PcRouter()", Res);

                        Res = new byte[1, CMatrix.cnRcvBuffSize];
                        bResult = true;
                    }

                    // A frame can carry both this PC's node bits and other node bits; in that case
                    // it is handled locally and also forwarded, and the result is set back to
                    // false.
                    if (Convert.ToBoolean(srcEnumNodeID & ~m_SrcNodeNum.M_enNodeID))
                    {
                        if (enQueueType == EnumQueueType.NodeScanning ||
                            enQueueType == EnumQueueType.Direct)
                        {
                            if (m_classSerial.IsOpen)
                            {
                                // Counts every frame written to the serial port; the frame is
                                // first converted into the UART layout in dataSC, and only the
                                // returned length is sent.
                                m_ulSerialOutCounter++;
                                int nLength = ConvertToUartOutputFrame(Frame, out dataSC);
                                m_classSerial.Write(strDebug + "->PcRouter()", dataSC, 0, nLength, m_classSimulatorFlag.IsClassVersuch);
                            }
                        }
                        else
                        {
                            M_bWaitForResponse = true;
                            tm_SendFramesInQueue.Enabled = true;
                            m_enWaitForResponse = EnumWaitForResponse.Send;

                            ClassLogFile.WriteFunctionData("PCRouter()->ClassQueue()", enQueueType.ToString());

                            m_classQueue.SetData(Frame, treeViewNew, false);
                            tm_SendFramesInQueue.Enabled = true;
                        }

                        bResult = false;
                    }
                }

            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("frmMain.PcRouter()", ex);
            }

            return bResult;
        }

        /// <summary>
        /// Reads the access level from bits 1 to 3 of byte 5 in the value-profile frame and rejects
        /// it when it is above the current mode level. For example, byte 0x0A shifts to 5, which
        /// masks to level 5, so a current level of 4 returns false. The comparison uses the enum's
        /// underlying numbers.
        /// </summary>
        private static bool validateAccessLevel(byte[,] resValPflData, EnumModeLevel enUserLevel_Current)
        {
            int nAccessLevel;

            #region check userlevel

            nAccessLevel = (resValPflData[0, 5] >> 1) & 7; //enAccess

            var enModusLevel = (EnumModeLevel)nAccessLevel;

            if (enModusLevel > enUserLevel_Current)
            {
                return false;
            }

            #endregion

            return true;
        }

        /// <summary>
        /// Handles a node's reply that reports its highest value or parameter index, and records
        /// the resulting counts and waiting totals in m_classWaiting2. Frames that are neither kind
        /// change nothing. Conversion errors, for example a count above int.MaxValue, are logged
        /// and the frame is otherwise ignored.
        /// </summary>
        private void ValuePrmsCount(object sender, byte[,] DATA_FRAME)
        {
            try
            {
                CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding_ParameterData = new CMatrix.ClassTransfer.ClassParameterCoding_ParameterData(DATA_FRAME);
                var destination = new
                {
                    m_DestNodeNumber = classParameterCoding_ParameterData.m_DestNodeNumber,
                    dstEnNodeID = classParameterCoding_ParameterData.M_structNodeParameterNum.M_structNode
                };

                if (m_classSimulatorFlag.IsClassVersuch == true)
                {
                    m_classVersuch.Write(string.Format("ValuePrmsCount({0})->A", sender), DATA_FRAME);
                    m_classVersuch.Write(string.Format("ValuePrmsCount({0})->B", sender), classParameterCoding_ParameterData.ToString());
                }

                // Value counts are always overwritten. The reported highest index plus one becomes
                // both the length and the number still waiting: for example, DATA 9 gives 10
                // values.
                if (classParameterCoding_ParameterData.IsMaxValueCounter)
                {
                    // The destination node number is masked to the low three bits, so it can only
                    // address slots 0 to 7.
                    var dstNodeNum = destination.m_DestNodeNumber & 0x07;
                    m_classWaiting2.Node[dstNodeNum].Values.M_uLength = Convert.ToInt32(classParameterCoding_ParameterData.M_uParData + 1u);
                    m_classWaiting2.Node[dstNodeNum].Values.Waiting = m_classWaiting2.Node[dstNodeNum].Values.M_uLength;

                    // If a first-level node is selected, it is remembered so that the selection
                    // can be found again after the values arrive.
                    if (treeViewNew.IsNodeLevel1 == true)
                    {
                        SELECTED_VALUE_NODE = treeViewNew.SelectedNode;
                    }

                    // The Requested flag is set on the slot of m_NodeNumber, which can differ from
                    // the slot whose counts were just written.
                    m_classWaiting2.Node[m_NodeNumber.M_uNode].Values.Requested = true;
                }
                else if (classParameterCoding_ParameterData.IsMaxParameterCounter)
                {
                    var dstNodeNum = destination.m_DestNodeNumber & 0x07;
                    // Parameter counts are taken only while the length is still 0, so the first
                    // report after a reset wins and later duplicates do not restart the waiting
                    // count.
                    if (m_classWaiting2.Node[dstNodeNum].Parameters.M_uLength == 0)
                    {
                        m_classWaiting2.Node[dstNodeNum].Parameters.M_uLength = Convert.ToInt32(classParameterCoding_ParameterData.M_uParData + 1u);
                        m_classWaiting2.Node[dstNodeNum].Parameters.Waiting = m_classWaiting2.Node[dstNodeNum].Parameters.M_uLength;
                    }

                    m_classWaiting2.Node[m_NodeNumber.M_uNode].Parameters.Requested = true;
                }
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("frmMain.ValuePrmsCount()", ex);
            }

        }
        #endregion
    }
}

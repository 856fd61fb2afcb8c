/*
 * Implements the export and print flow of the main MDI form. The flow shows a parameter dialog for
 * header data, printer and language. It then runs a FormDataInfo2 scan dialog and walks the
 * resulting DataSet from devices to modules, value profiles and parameter profiles. Each level
 * goes to the IClassPrint sink and is also traced into a text builder. The device and module joins
 * use bit masks, and printed parameter values come from the scanned coding data or from the stored
 * parameter data list. The form's language is switched for the scan and restored afterwards, and
 * the scan dialog is disposed before node removal is enabled again.
 */
using System;

using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Resources;

using System.Linq;

using System.Reflection;

using Microsoft.Win32;
using CALDAZA;



namespace MPI
{
    public partial class mdiMPI : Form
    {
        /// <summary>
        /// Returns true only when both dialogs are confirmed and the whole DataSet walk finishes
        /// without an exception; a cancel or a caught exception leaves it false.
        /// structExportHeaderP is replaced by the header edited in the dialog, and iClassPrint
        /// receives the printer settings, language, header and every node that is fed to it.
        /// </summary>
        private bool exportData(object sender, string strWindowsText, FormDataInfo2.EnumScanOption enScanOption, bool bDruckerMenu, ref StructExportHeader structExportHeaderP, ref IClassPrint iClassPrint)
        {
            bool bRc = false;
            DateTime time = DateTime.Now;
            FormExportParameterData frm =
                new FormExportParameterData(M_enLanguage, structExportHeaderP);

            // Starts with no printer name, so an export without the printer menu leaves it empty
            // unless the dialog later supplies one.
            iClassPrint.M_strPrintername = "";

            // bDruckerMenu controls both the printer selection and the extended-print check box
            // below, so a plain data export offers neither.
            frm.IsPrinterSelect = bDruckerMenu;

            if (bDruckerMenu)
            {
                iClassPrint.M_strPrintername = frm.M_strPrinterName;
                iClassPrint.M_printerSettings = frm.M_printerSettings;
            }
            frm.checkBoxExtendedPrint.Enabled = bDruckerMenu;
            frm.checkBoxExtendedPrint.Visible = bDruckerMenu;

            // The node ID allowed by the export command line is passed to SetCheckBox together
            // with the matrix and source node number to fill the dialog's node selection.
            EnumNodeID enAllowedNodeID = m_classCmdLine.m_classExportCmdLine.M_enNodeID;

            if (m_enModusLevel == EnumModeLevel.Factory)
            {
                // Only in Factory mode does the dialog show the current language as its info text.
                frm.M_strTextInfo = m_enLanguage.ToString();
            }

            SetCheckBox(ref frm, m_cMatrix, m_SrcNodeNum, enAllowedNodeID);

            // In the simulator info-window mode the dialog is prefilled with a fixed serial number
            // and the first data entry is checked, so it can be confirmed at once; the Count check
            // avoids an index error on an empty list.
            if (m_classSimulatorFlag.IsInfoFenster)
            {
                frm.textBoxSerialNumber.Text = "v23a";

                if (frm.checkedListBoxData.Items.Count > 0)
                {
                    frm.checkedListBoxData.SetItemCheckState(0, CheckState.Checked);
                }
            }

            frm.Text = strWindowsText;

            if (frm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The edited header is copied back through the ref parameter before it is
                    // saved, so the caller gets the new header even when the registry write
                    // throws; that exception is only logged and the export continues.
                    structExportHeaderP = frm.M_structExportHeader;
                    structExportHeaderP.SaveRegistry();
                }
                catch (Exception ex)
                {
                    ClassLogFile.TraceException("exportData.ClassRegistry.GetRegData()", ex);
                }

                // Keeps the language and matrix in effect before any change made in the dialog;
                // m_enLanguage is set back from this copy after the scan dialog closes.
                StructLanguage enLanguage = m_enLanguage;
                CMatrix clCMatrix = m_cMatrix;

                iClassPrint.M_printerSettings = frm.M_printerSettings;

                iClassPrint.IsExtendedMenu = frm.IsExtendedMenu;
                iClassPrint.M_strPrintername = frm.M_strPrinterName;

                // When the user picks another language, the form language is switched for the scan
                // and a new CMatrix is handed to FormDataInfo2 instead of m_cMatrix. The print
                // sink is given the new language too, so designator help texts are looked up in
                // it.
                if (m_enLanguage.M_enLanguage != frm.M_enLanguage.M_enLanguage)
                {
                    m_enLanguage = frm.M_enLanguage;
                    clCMatrix = new CMatrix();

                    iClassPrint.M_enLanguage = frm.M_enLanguage;
                }

                // Removing nodes is disabled while the scan dialog is open and enabled again once
                // that dialog has been disposed.
                UseWaitCursor = true;
                SetEnabledRemoveNode(false);
                UseWaitCursor = false;

                // Extended print sets two more flags on the scan options, for the parameter data
                // list and the default print data, on top of the options given by the caller.
                if (frm.IsExtendedMenu)
                {
                    enScanOption |= FormDataInfo2.EnumScanOption.ScanPrmDataList;
                    enScanOption |= FormDataInfo2.EnumScanOption.ScanDefPrnData;
                }

                // The caption uses the saved enLanguage, which is the language in effect before
                // the dialog, while the scan form itself receives the possibly changed
                // m_enLanguage.
                String strCaption = ClassLanguageString.GetLanguageString(enLanguage, "Data Processing");

                this.m_formDataInfo2 = new FormDataInfo2(
                    strCaption,
                    enScanOption,
                    frm.M_enNodeID, clCMatrix, myDataSet, m_enLanguage, this.m_enModusLevel
                    , null);

                // The scan events are wired before ShowDialog so the scan can call back into this
                // form's handlers while it runs.
                m_formDataInfo2.OnScanValueNum += new FormDataInfo2.OnScanValueNumHandler(formDataInfo_OnScanValueNum);
                m_formDataInfo2.OnScanParameterNum += new FormDataInfo2.OnScanParameterNumHandler(formDataInfo_OnScanParameterNum);
                m_formDataInfo2.OnScanEditParameterData += new FormDataInfo2.OnScanEditParameterDataHandler(formDataInfo_OnScanEditParameterData);
                m_formDataInfo2.OnScanValueData += new FormDataInfo2.OnScanValueDataHandler(formDataInfo_OnScanValueData);
                m_formDataInfo2.OnScanParameterData += new FormDataInfo2.OnScanParameterDataHandler(formDataInfo_OnScanParameterData);
                m_formDataInfo2.OnScanDefaultParameterNum += new FormDataInfo2.OnScanDefaultParameterNumHandler(formDataInfo_OnScanDefaultParameterNum);

                if (m_formDataInfo2.ShowDialog() == DialogResult.OK)
                {
                    // From here on the trace text and the print sink are filled; any exception
                    // inside this try block is logged and leaves the result false.
                    ClassLanguageString languageString = new ClassLanguageString(M_enLanguage);
                    try
                    {
                        StringBuilder msg = new StringBuilder(1024);

                        string strHelp = languageString.GetLanguageString("Date");

                        // The trace starts with the date captured on entry to the method, not at
                        // print time, followed by one line per header field.
                        msg.AppendFormat("{0} {1}\r\n", ClassPrintFkt.SetSpace(30, strHelp + ":"), time.ToShortDateString());

                        String[] arrStr = new String[3];

                        // Field i of the header is read by casting i to
                        // StructExportHeader.EnumDataID, so the label array cnstrArrPrnHeader2
                        // must list its labels in the same order as that enum's values 0, 1, 2 and
                        // so on.
                        for (int i = 0; i < ClassPrintFkt.cnstrArrPrnHeader2.Length; i++)
                        {
                            arrStr[0] = languageString.GetLanguageString(ClassPrintFkt.cnstrArrPrnHeader2[i]);
                            arrStr[1] = ClassPrintFkt.SetSpace(30, arrStr[0] + ":");

                            arrStr[2] = structExportHeaderP.GetData((StructExportHeader.EnumDataID)i);

                            msg.AppendFormat("{0} {1}\r\n", arrStr[1], arrStr[2]);
                        }

                        strHelp = languageString.GetLanguageString("Mode");

                        msg.AppendFormat("{0} {1}\r\n", ClassPrintFkt.SetSpace(30, strHelp + ":"), languageString.GetLanguageString(m_enModusLevel.ToString()));

                        msg.AppendLine();

                        msg.AppendFormat("{0}:\r\n", languageString.GetLanguageString("Modes"));

                        // Enum.GetNames returns the mode names in order of their values, and the
                        // loop stops after the current mode. So only the modes up to and including
                        // the current one are listed: if the current mode is the second name, two
                        // lines are written.
                        foreach (String s in Enum.GetNames(typeof(EnumModeLevel)))
                        {
                            // Each line is the name's first letter plus the name, so Factory
                            // becomes "F: Factory". Non-English output adds the translated name in
                            // an aligned second column.
                            strHelp = s[0] + ": " + s;

                            if (m_enLanguage.M_enLanguageCode == StructLanguage.EnumLanguageCode.English)
                            {
                                msg.AppendFormat("{0}\r\n", strHelp);
                            }
                            else
                            {
                                msg.AppendFormat("{0} {1}\r\n", ClassPrintFkt.SetSpace(30, strHelp), languageString.GetLanguageString(s));
                            }

                            if (s == m_enModusLevel.ToString())
                            {
                                break;
                            }
                        }
                        msg.AppendFormat("\r\n{0}\r\n", new string('-', 70));
                        msg.AppendLine();

                        // The header is given to the print sink before any device, so it comes
                        // first in the print order.
                        iClassPrint.AddHeader(structExportHeaderP, this.m_enModusLevel);

                        DataTable dtDevice, dtModule, dtValue, dtParam, dtParamData;
                        DataSet currentDataSet;

                        // These node type names are the table names in the scanned DataSet;
                        // strDevice is reused later to track the current device.
                        string strDevice = EnumNodeTyp.Device.ToString(), strModule = EnumNodeTyp.Module.ToString()
                            , strValuePrf = EnumNodeTyp.ValuePrf.ToString(), strParameterPrf = EnumNodeTyp.ParameterPrf.ToString()
                            , strParameterData = EnumNodeTyp.ParameterData.ToString();

                        // The DataSet is taken from the scan form for the current mode level. It
                        // is written to TestDataSet.xml in the work path on every export, and to
                        // DataTable.txt as well in the simulator info mode.
                        currentDataSet = m_formDataInfo2.GetDataSet(m_enModusLevel);

                        if (m_classSimulatorFlag.IsInfoFenster)
                        {
                            FormShowTable.SaveTable(GetMPIWorkPath() + @"DataTable.txt", currentDataSet);
                        }

                        m_formDataInfo2.m_cMatrix.Save(GetMPIWorkPath() + @"TestDataSet.xml", currentDataSet);

                        dtDevice = currentDataSet.Tables[strDevice];
                        dtModule = currentDataSet.Tables[strModule];
                        dtValue = currentDataSet.Tables[strValuePrf];
                        dtParam = currentDataSet.Tables[strParameterPrf];
                        dtParamData = currentDataSet.Tables[strParameterData];

                        msg.AppendLine("\r\n--- DataSet-Link ---\r\n");

                        var device = dtDevice.AsEnumerable();

                        // Cross join of devices and modules, keeping a pair only when the device
                        // mask and the module ID share a bit. For example, mask 0x03 with module
                        // ID 0x02 gives 0x02 and is kept, while module ID 0x04 gives 0 and is
                        // dropped. Because devices form the outer loop, all rows of one device
                        // come out together.
                        var moduleQuery = from dev in device
                                     from module in dtModule.AsEnumerable()
                                     where (dev.Field<Byte>(EnumTabDeviceName.DeviceMask.ToString()) & module.Field<Byte>(EnumTabModuleName.ModuleID.ToString())) > 0
                                     select new { device = dev.Field<String>(EnumTabDeviceName.Name.ToString())
                                         , deviceMask = dev.Field<Byte>(EnumTabDeviceName.DeviceMask.ToString())
                                         , module = module.Field<String>(EnumTabModuleName.Name.ToString())
                                         , FullPath = dev.Field<String>(EnumTabDeviceName.Name.ToString()) + "\\" + module.Field<String>(EnumTabModuleName.Name.ToString())
                                         , ModuleID = module.Field<Byte>(EnumTabModuleName.ModuleID.ToString())
                                         , structNode = module.Field<StructNode>(EnumTabModuleName.StructNode.ToString())
                                         , classValueProfileDevice = dev.Field<CMatrix.ClassTransfer.ClassValueProfile>(EnumTabDeviceName.Data.ToString())
                                         , classValueProfileModule = module.Field<CMatrix.ClassTransfer.ClassValueProfile>(EnumTabModuleName.Data.ToString())
                                     };

                        // Materialized once so the cross join is not evaluated again while
                        // iterating.
                        var moduleRows = moduleQuery.ToArray();

                        Dictionary<StructNodeParameterNum, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData> dicPrmData;

                        // Scanned coding data keyed by parameter number; a parameter without an
                        // entry is still printed, but without coding data attached.
                        m_formDataInfo2.GetParameterData(out dicPrmData);

                        String strSubPathBasic = @"\(#) " + languageString.GetLanguageString("Basic adjustment");

                        // Must be reset only after the table lookups above, which still needed the
                        // device table name. From here on it holds the last device written, so
                        // each device header is emitted once per run of its modules.
                        strDevice = "";

                        foreach (var moduleRow in moduleRows)
                        {
                            // Modules whose node ID shares no bit with the node selection from the
                            // dialog are skipped entirely. A device is therefore only printed when
                            // at least one of its modules passes this filter.
                            if ((moduleRow.structNode.M_enNodeID & frm.M_enNodeID) == 0)
                                continue;

                            if (strDevice != moduleRow.device) // Falls Device geändert wird
                            {
                                strDevice = moduleRow.device;
                                msg.AppendFormat("Dev {0:X2} {1}\r\n", moduleRow.deviceMask, moduleRow.device);

                                String strDesignator = null;

                                // A designator of 0 means there is none, so null is passed instead
                                // of a help text; the same rule applies to modules, values and
                                // parameters below.
                                if (moduleRow.classValueProfileDevice.M_uDeviceDesignator != 0)
                                    strDesignator = GetHelpText(moduleRow.classValueProfileDevice.M_uDeviceDesignator, iClassPrint.M_enLanguage);

                                iClassPrint.AddDevice(
                                    (EnumNodeID)moduleRow.deviceMask, moduleRow.device, moduleRow.classValueProfileDevice, strDesignator);
                            }

                            msg.AppendFormat("Mod {0:X2} {1}\r\n", moduleRow.ModuleID, moduleRow.FullPath);

                            {
                                String strDesignator = null;
                                
                                if (moduleRow.classValueProfileModule.M_Designator != 0)
                                    strDesignator = GetHelpText(moduleRow.classValueProfileModule.M_Designator, iClassPrint.M_enLanguage);

                                iClassPrint.AddModule((EnumNodeID)moduleRow.ModuleID, moduleRow.FullPath, moduleRow.classValueProfileModule, strDesignator);
                            }

                            var valPflAll = dtValue.AsEnumerable();
                            // Keeps only value profile rows that carry a real value number and
                            // belong to this module's node. This query is deferred and is
                            // materialized into valPfl2Rows below.
                            var valPflModule = valPflAll.Select(val => new
                            {
                                val,
                                structNodeValueNumM = val.Field<StructNodeValueNum>(EnumTabValuePrfName.StructNodeValueNumID.ToString())
                            }).Where(e => 
                                e.structNodeValueNumM.IsValueNum && e.structNodeValueNumM.M_uNode == moduleRow.structNode.M_uNode
                            );
                            var valPfl2 = valPflModule.Select(e => new
                            {
                                structNodeValueNum = e.structNodeValueNumM,
                                Name = e.val.Field<string>(EnumTabValuePrfName.Name.ToString()),
                                classValueProfile = e.val.Field<CMatrix.ClassTransfer.ClassValueProfile>(EnumTabValuePrfName.Data.ToString())
                            });

                            var valPfl2Rows = valPfl2.ToArray();

                            String moduleFullPathTmp = moduleRow.FullPath;

                            StructNodeValueNum structNodeValueNum0;

                            // Value number 0 of the module's node holds the parameters that are
                            // printed under the basic-adjustment sub path rather than under a
                            // value profile.
                            structNodeValueNum0 = new StructNodeValueNum(moduleRow.structNode, 0);

                            StringBuilder sbBasicHeader = new StringBuilder(512);

                            String strFullPathBasic = moduleFullPathTmp + strSubPathBasic;

                            // The basic header is prepared here but only written when the first
                            // basic parameter is found, so modules without basic parameters get no
                            // empty basic section.
                            sbBasicHeader.AppendFormat("Val {0} {1}\r\n", structNodeValueNum0, strFullPathBasic);

                            // Parameter profiles attached to value number 0 of this node, sorted
                            // by the comparison that ClassParameterProfile provides. The sort
                            // needs that type to be comparable, or OrderBy throws at ToArray and
                            // the export fails into the catch block.
                            var prmPrf3Rows = (from prmPrf in dtParam.AsEnumerable()
                                               let structNodeParameterNumP = prmPrf.Field<StructNodeParameterNum>(EnumTabParameterPrfName.StructNodeParameterNumID.ToString())
                                               let structNodeValueNumP = prmPrf.Field<StructNodeValueNum>(EnumTabParameterPrfName.StructNodeValueNumID.ToString())
                                               let NameP = prmPrf.Field<string>(EnumTabParameterPrfName.Name.ToString())
                                               let classParameterProfileP = prmPrf.Field<CMatrix.ClassTransfer.ClassParameterProfile>(EnumTabParameterPrfName.Data.ToString())
                                               where structNodeValueNumP.CompareTo(structNodeValueNum0) == 0
                                               orderby classParameterProfileP
                                               select new
                                               {
                                                   Name = NameP,
                                                   structNodeParameterNum = structNodeParameterNumP,
                                                   structNodeValueNum = structNodeValueNumP,
                                                   structNodePath = new StructNodePath(structNodeParameterNumP, structNodeValueNumP.M_uValNum),
                                                   classParameterProfile = classParameterProfileP
                                               }).ToArray();

                            // Eigentlicher Druck-Beginn
                            foreach (var prmPrf3Row in prmPrf3Rows)
                            {
                                // Clearing the builder after its first use makes sure the basic
                                // parenthesis and header appear only once per module, before the
                                // first basic parameter.
                                if (sbBasicHeader.Length > 0)
                                {
                                    iClassPrint.AddParenthesis(structNodeValueNum0, strFullPathBasic, null);

                                    msg.Append(sbBasicHeader.ToString()); sbBasicHeader.Length = 0;
                                }

                                // For example, module path Dev\Mod, the basic sub path and
                                // parameter name P1 give Dev\Mod\(#) <translated Basic
                                // adjustment>\P1.
                                var strFullPathName = strFullPathBasic + "\\" + prmPrf3Row.Name;

                                msg.AppendFormat("Prm {0} {1}", prmPrf3Row.structNodePath, strFullPathName);

                                // Basic parameters are only handed to the print sink when scanned
                                // coding data exists. Their show data is calculated directly,
                                // without the data-list lookup or unit changes used for value
                                // parameters; without coding data only the trace line is written.
                                if (dicPrmData.ContainsKey(prmPrf3Row.structNodeParameterNum))
                                {
                                    CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classPrmData = dicPrmData[prmPrf3Row.structNodeParameterNum];

                                    StructShowData structShowData;

                                    m_cMatrix.CalculatedData(classPrmData, out structShowData);
                                    iClassPrint.AddParameterPrfAndData(new ClassPrint.StructParameterPrfAndData { structNodePath = prmPrf3Row.structNodePath, strFullPathName = strFullPathName, classParameterProfile = prmPrf3Row.classParameterProfile, classParameterCoding_ParameterData = classPrmData, structShowData = structShowData });

                                    msg.AppendFormat(" -> {0}\r\n", dicPrmData[prmPrf3Row.structNodeParameterNum]);
                                }
                                else
                                {
                                    msg.AppendLine(" ->");
                                }
                            }

                            {
                                foreach (var valPfl2Row in valPfl2Rows)
                                {
                                    // Value profiles sit directly under the module path, for
                                    // example Dev\Mod\ValueName, and their parameters one level
                                    // deeper.
                                    var strFullPathName = string.Format("{0}\\{1}", moduleFullPathTmp, valPfl2Row.Name);

                                    msg.AppendFormat("Val {0} {1}\r\n", valPfl2Row.structNodeValueNum, strFullPathName);

                                    // An empty value profile is not added to the print sink, but
                                    // its parameters below are still processed.
                                    if (!valPfl2Row.classValueProfile.IsEmpty)
                                    {
                                        String designator = valPfl2Row.classValueProfile.M_Designator != 0 ? GetHelpText(valPfl2Row.classValueProfile.M_Designator, iClassPrint.M_enLanguage) : null;
                                        String strUnitName = valPfl2Row.classValueProfile.M_strUnitName;

                                            // A unit name containing the cnstrChangeUnit marker is
                                            // replaced by the unit of the profile's source value.
                                            // This only happens when that source is a real value
                                            // number; otherwise the marked name is printed as it
                                            // is.
                                            if (strUnitName.IndexOf(cnstrChangeUnit) != -1)
                                            {
                                                StructNodeValueNum structSourceNodeValNum;

                                                structSourceNodeValNum = valPfl2Row.classValueProfile.M_structSourceNodeValNum;

                                                if (structSourceNodeValNum.IsValueNum)
                                                {
                                                    strUnitName = m_cMatrix.m_classVM.GetUnitName(structSourceNodeValNum);
                                                }
                                            }

                                            iClassPrint.AddValuePrf(
                                                valPfl2Row.structNodeValueNum, strFullPathName,
                                            valPfl2Row.classValueProfile,
                                                strUnitName,
                                            designator);
                                    }

                                    // Parameter profiles that belong to this value number, sorted
                                    // in the same way as the basic parameters.
                                    var prmPrf2Rows = (from prmPrf in dtParam.AsEnumerable()
                                                       let structNodeParameterNumP = prmPrf.Field<StructNodeParameterNum>(EnumTabParameterPrfName.StructNodeParameterNumID.ToString())
                                                       let structNodeValueNumP = prmPrf.Field<StructNodeValueNum>(EnumTabParameterPrfName.StructNodeValueNumID.ToString())
                                                       let classParameterProfileP = prmPrf.Field<CMatrix.ClassTransfer.ClassParameterProfile>(EnumTabParameterPrfName.Data.ToString())
                                                       where valPfl2Row.structNodeValueNum.CompareTo(structNodeValueNumP) == 0
                                                       orderby classParameterProfileP
                                                       select new
                                                       {
                                                           Name = prmPrf.Field<string>(EnumTabParameterPrfName.Name.ToString()),
                                                           structNodePath = new StructNodePath(structNodeParameterNumP, structNodeValueNumP.M_uValNum),
                                                           structNodeParameterNum = structNodeParameterNumP,
                                                           structNodeValueNum = structNodeValueNumP,
                                                           classParameterProfile = classParameterProfileP
                                                       }).ToArray();

                                    {
                                        foreach (var prmPrf2Row in prmPrf2Rows)
                                        {
                                            var strFullPathName2 = string.Format("{0}\\{1}", strFullPathName, prmPrf2Row.Name);
                                            String designatorPrm = prmPrf2Row.classParameterProfile.M_Designator != 0 ? GetHelpText(prmPrf2Row.classParameterProfile.M_Designator, iClassPrint.M_enLanguage) : null;

                                            msg.AppendFormat("Prm {0} {1}", prmPrf2Row.structNodePath, strFullPathName2);

                                            // Looks up the stored print data for this parameter.
                                            // If several rows match, only the first is used, and a
                                            // parameter with no row keeps null show data, null
                                            // default data and no list.
                                            var prmDataQuery =
                                            from dtRSel in dtParamData.AsEnumerable()
                                            let structNodeParameterNumDL = dtRSel.Field<StructNodeParameterNum>(EnumTabPrmDataListName.StructNodeParameterNum.ToString())
                                            let showPrnDataP = dtRSel.Field<StructShowData?>(EnumTabPrmDataListName.ShowPrnData.ToString())
                                            let showDefPrnDataP = dtRSel.Field<StructShowData?>(EnumTabPrmDataListName.ShowDefPrnData.ToString())
                                            let showListPrnDataP = dtRSel.Field<StructShowData[]>(EnumTabPrmDataListName.ShowListPrnData.ToString())
                                            where prmPrf2Row.structNodeParameterNum.CompareTo(structNodeParameterNumDL) == 0
                                                select new
                                                {
                                                    m_showPrnData = showPrnDataP,
                                                    m_showDefPrnData = showDefPrnDataP,
                                                    m_showListPrnData = showListPrnDataP
                                                };

                                            var prmDataRows = prmDataQuery.ToArray();

                                            ClassPrint.StructParameterPrfAndData structPrmDataAndPrf = new ClassPrint.StructParameterPrfAndData();

                                            StructShowData? structShowDataDefault = null;
                                            StructShowData[] arrShowListData = null;

                                                if (prmDataRows.Length > 0)
                                            {
                                                // Null or empty entries are not copied, so
                                                // structShowData stays null and the coding-data
                                                // fallback further down can fill it.
                                                if (prmDataRows[0].m_showPrnData != null)
                                                {
                                                    if (!prmDataRows[0].m_showPrnData.Value.IsEmpty)
                                                    {
                                                        structPrmDataAndPrf.structShowData = prmDataRows[0].m_showPrnData;
                                                    }
                                                }

                                                if (prmDataRows[0].m_showDefPrnData != null)
                                                {
                                                    if (!prmDataRows[0].m_showDefPrnData.Value.IsEmpty)
                                                    {
                                                        structShowDataDefault = prmDataRows[0].m_showDefPrnData;
                                                        structPrmDataAndPrf.structShowDataDefault = structShowDataDefault;
                                                    }
                                                }

                                                if (prmDataRows[0].m_showListPrnData != null)
                                                {
                                                    if (prmDataRows[0].m_showListPrnData.Length > 0)
                                                    {
                                                        List<StructShowData> listShowData = new List<StructShowData>();

                                                        // The list entries are copied into a new array, so
                                                        // the unit changes written back below modify only
                                                        // this copy and not the array held by the DataTable
                                                        // row.
                                                        for (int i = 0; i < prmDataRows[0].m_showListPrnData.Length; i++)
                                                        {
                                                            listShowData.Add(prmDataRows[0].m_showListPrnData[i]);
                                                        }

                                                        arrShowListData = listShowData.ToArray();

                                                        structPrmDataAndPrf.arrStructShowDataList = arrShowListData;
                                                    }
                                                }
                                            }

                                            structPrmDataAndPrf.structNodePath = prmPrf2Row.structNodePath;
                                            structPrmDataAndPrf.strFullPathName = strFullPathName2;
                                            structPrmDataAndPrf.classParameterProfile = prmPrf2Row.classParameterProfile;
                                            structPrmDataAndPrf.strHelp = designatorPrm;

                                            StructShowData structShowDataMin = new StructShowData(), structShowDataMax = new StructShowData();

                                            {
                                                // Minimum and maximum are calculated from the
                                                // profile's M_PLBoarder and M_PUBoarder for every
                                                // parameter, even one without coding data. Only in
                                                // the coding-data branch are they passed through
                                                // ConvertUnitVNN.
                                                m_cMatrix.CalculatedData(prmPrf2Row.structNodeParameterNum, prmPrf2Row.classParameterProfile.M_PLBoarder, out structShowDataMin);
                                                m_cMatrix.CalculatedData(prmPrf2Row.structNodeParameterNum, prmPrf2Row.classParameterProfile.M_PUBoarder, out structShowDataMax);

                                                structPrmDataAndPrf.structShowDataMin = structShowDataMin;
                                                structPrmDataAndPrf.structShowDataMax = structShowDataMax;
                                            }

                                                if (dicPrmData.ContainsKey(prmPrf2Row.structNodeParameterNum))
                                                {
                                                    CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classPrmData = dicPrmData[prmPrf2Row.structNodeParameterNum];

                                                    // When the data list gave no print value, the value
                                                    // is calculated from the coding data. If its unit is
                                                    // a change-unit VNN unit, it is converted with
                                                    // clCMatrix, the matrix chosen for the scan
                                                    // language.
                                                    if (structPrmDataAndPrf.structShowData == null)
                                                    {
                                                        StructShowData structShowData; 

                                                        m_cMatrix.CalculatedData(classPrmData, out structShowData);

                                                        if (ClassChangeUnitVNN.IsChangeUnitVNN(structShowData.M_strUnit))
                                                        {
                                                            ClassChangeUnitVNN.ChangeUnitVNN(clCMatrix, classPrmData, ref structShowData, true);
                                                        }

                                                        structPrmDataAndPrf.structShowData = structShowData;
                                                    }

                                                    // The current and default values are passed through
                                                    // ChangeUnitVNN with m_cMatrix as nullable
                                                    // references, so a null default can be passed in as
                                                    // well.
                                                    ChangeUnitVNN(m_cMatrix, ref structPrmDataAndPrf.structShowData, classPrmData, true);
                                                    ChangeUnitVNN(m_cMatrix, ref structPrmDataAndPrf.structShowDataDefault, classPrmData, true);

                                                    if (structPrmDataAndPrf.arrStructShowDataList != null)
                                                    {
                                                        for (int i = 0; i < structPrmDataAndPrf.arrStructShowDataList.Length; i++)
                                                        {
                                                            var structShowDataListEntry = new StructShowData?(structPrmDataAndPrf.arrStructShowDataList[i]);

                                                            // Each list entry is wrapped as a nullable for
                                                            // ChangeUnitVNN and written back only when that call
                                                            // returns true, so unchanged entries keep their
                                                            // value.
                                                            if (ChangeUnitVNN(m_cMatrix, ref structShowDataListEntry,
                                                                classPrmData, true))
                                                                structPrmDataAndPrf.arrStructShowDataList[i] = structShowDataListEntry.Value;

                                                        }
                                                    }

                                                    ConvertUnitVNN(ref structPrmDataAndPrf.structShowDataMin);
                                                    ConvertUnitVNN(ref structPrmDataAndPrf.structShowDataMax);

                                                    // The coding data is attached last, after all unit
                                                    // changes, and the finished structure goes to the
                                                    // print sink.
                                                    structPrmDataAndPrf.classParameterCoding_ParameterData = classPrmData;

                                                    iClassPrint.AddParameterPrfAndData(structPrmDataAndPrf);

                                                    msg.AppendFormat(" -> {0}\r\n", dicPrmData[prmPrf2Row.structNodeParameterNum]);
                                                }
                                                else
                                                {
                                                    // Without scanned coding data the parameter is still
                                                    // printed, with whatever the data list provided,
                                                    // unconverted min and max values, and no coding
                                                    // data.
                                                    iClassPrint.AddParameterPrfAndData(structPrmDataAndPrf);

                                                    msg.AppendLine(" ->");
                                                }
                                        }
                                    }
                                }
                            }
                        }
                        bRc = true;
                    }
                    catch (Exception ex)
                    {
                        ClassLogFile.TraceException("frMain.exportData()", ex);
                    }
                }
                // Restores the language captured before the dialog whether the scan dialog was
                // confirmed or cancelled, so a language chosen for this export does not persist.
                m_enLanguage = enLanguage;

                // The scan form is disposed and the field cleared before garbage collection is
                // forced. This releases the scanned data before node removal is enabled again.
                m_formDataInfo2.Dispose();
                m_formDataInfo2 = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();

                SetEnabledRemoveNode(true);
            }
            // The parameter dialog is disposed after either dialog result; bRc is still false if
            // it was cancelled.
            frm.Dispose();
            return bRc;
        }
    }
}

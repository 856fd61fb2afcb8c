/*
 * Exports the parameter data of a device tree to an XML file and imports such a file back, with
 * command-line settings able to preset the file name and header for both. Export gets a DataSet
 * from exportData and walks it in nested order: device rows, then the selected nodes of each
 * device, then the value profiles of each node, then the parameter profiles of each value. Each
 * value and each parameter becomes an entry written through ClassXmlExport.XWriterAppend, and a
 * plain-text trace of the same walk is saved beside the XML. Import runs threadImport on a worker
 * thread while a modal FormSlider stays open, and aborts the worker when that dialog is cancelled.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;
using System.Xml;
using System.Data;
using System.Linq;
using System.Configuration.Install;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Security.AccessControl;
using System.Security.Principal;
using CALDAZA;

using static MPI.CMatrix;

namespace MPI
{
    public partial class mdiMPI : Form
    {
        #region Event Function
        /// <summary>
        /// Writes the XML only when exportData succeeds and the DataSet holds all five node tables.
        /// Any exception in the writing stage is logged and shown in a message box instead of being
        /// passed on.
        /// </summary>
        private void exportXmlfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This initial value is never read, because exportData must assign the out argument.
            // After the call it holds the export language, which can differ from the user
            // interface language m_enLanguage.
            StructLanguage enLanguageXmlExport = m_enLanguage;

            // The header read from the registry is the default. A non-empty export command line
            // replaces it with a header built from its serial number and tag, and also supplies
            // the target file name.
            StructExportHeader structExportHeader = StructExportHeader.ReadRegistry();
            DataSet dsNode = null;
            Dictionary<StructNodeParameterNum, ClassTransfer.ClassParameterCoding_ParameterData> dicPrmData;
            // The flags are combined with a bitwise OR, so exportData is asked to scan both the
            // parameter data list and the default print data.
            FormDataInfo2.EnumScanOption scanOption = FormDataInfo2.EnumScanOption.ScanPrmDataList | FormDataInfo2.EnumScanOption.ScanDefPrnData;
            CMatrix cMatrix;

            string strFilename = "";
            if (!m_classCmdLine.m_classExportCmdLine.IsEmpty)
            {
                structExportHeader = new StructExportHeader(m_classCmdLine.m_classExportCmdLine.M_strSerienNumber, m_classCmdLine.m_classExportCmdLine.M_strTag);
                strFilename = m_classCmdLine.m_classExportCmdLine.M_strFilename;
            }

            // The dialog title is built in the interface language. Texts that go into the file use
            // the export language instead.
            string strTitle = ClassLanguageString.GetLanguageString(m_enLanguage, "Parameter Data") + " - " + ClassLanguageString.GetLanguageString(m_enLanguage, "Export Data File");
            // Both the file name and the header are passed by reference, so the values chosen
            // during export replace the command-line or registry values. When this returns false,
            // nothing is written and no file is touched.
            if (exportData("shortPrintToolStripMenuItem_Click()", strTitle, scanOption, ref strFilename, ref structExportHeader, out enLanguageXmlExport, out cMatrix, out dsNode, out dicPrmData))
            {
                // The enum member names are used as table names, so each lookup below depends on
                // the tables being named exactly after these members.
                string strDevice = EnumNodeTyp.Device.ToString();
                string strModule = EnumNodeTyp.Module.ToString();
                string strValPrf = EnumNodeTyp.ValuePrf.ToString();
                string strPrmPrf = EnumNodeTyp.ParameterPrf.ToString();
                string strPrmData = EnumNodeTyp.ParameterData.ToString();
                try
                {
                    // Collects a text trace of the export: the table names, one line per parameter
                    // data row, and one line per exported device and value profile.
                    StringBuilder sb = new StringBuilder(1024);
                    // The DataSet is passed to ClassDataSetTrace.Save before any of its contents
                    // are read.
                    ClassDataSetTrace.Save(dsNode);
                    sb.AppendLine();
                    foreach (DataTable dataTable in dsNode.Tables)
                    {
                        sb.AppendFormat("{0}\r\n", dataTable.TableName);
                    }
                    sb.AppendLine();

                    // All five tables must be present. If any is missing, no XML file is created,
                    // and the trace file written later holds only the table names.
                    if (dsNode.Tables.Contains(strDevice)
                        && dsNode.Tables.Contains(strModule)
                        && dsNode.Tables.Contains(strValPrf)
                        && dsNode.Tables.Contains(strPrmPrf)
                        && dsNode.Tables.Contains(strPrmData))
                    {
                        DataTable tabDev = dsNode.Tables[strDevice];
                        DataTable tabVal = dsNode.Tables[strValPrf];
                        DataTable tabPrm = dsNode.Tables[strPrmPrf];
                        DataTable tabPrmData = dsNode.Tables[strPrmData];

                        // Help texts and the "Basic adjustment" suffix are looked up in the export
                        // language, so the file can be written in a language other than the one on
                        // screen.
                        ClassLanguageString languageString = new ClassLanguageString(enLanguageXmlExport);
                        string strBasicAdjustment = languageString.GetLanguageString("Basic adjustment");

                        // This conversion only feeds the trace. Each row gives one line made of
                        // its node path, its print data and its default print data.
                        ClassConvertDS.ClassTabPrmData.StructTabPrmData[] structTabPrmDatas = ClassConvertDS.ClassTabPrmData.ConvertToPrmData(tabPrmData);
                        foreach (ClassConvertDS.ClassTabPrmData.StructTabPrmData structTabPrmData in structTabPrmDatas)
                        {
                            sb.AppendFormat("{0} {1}; {2};\r\n", structTabPrmData.m_structNodePath, structTabPrmData.m_showPrnData, structTabPrmData.m_showDefPrnData);
                        }

                        // The time is read once so that the date and time comments come from the
                        // same moment. Both are formatted with the current culture's short
                        // patterns.
                        DateTime dt = DateTime.Now;

                        // Indent and NewLineOnAttributes put each attribute of an entry on its own
                        // line, which keeps the file readable by hand.
                        XmlWriterSettings xwSettings = new XmlWriterSettings();
                        xwSettings.Indent = true;
                        xwSettings.NewLineOnAttributes = true;

                        // XmlWriter.Create creates or overwrites the target file. Leaving the
                        // using block flushes and closes it, including when an exception escapes
                        // from inside.
                        using (XmlWriter xw = XmlWriter.Create(strFilename, xwSettings))
                        {
                            xw.WriteStartDocument();
                            // Every value and parameter entry below is written inside this single
                            // root element. The header comments that follow describe the export.
                            xw.WriteStartElement("Anleitung");
                            xw.WriteComment("GalvirenXmlVersion: 1.0");
                            xw.WriteComment(string.Format("DateTime: {0} {1}", dt.ToShortDateString(), dt.ToShortTimeString()));
                            // The language is written twice: as its numeric byte value and as the
                            // text of the language structure.
                            xw.WriteComment(string.Format("LanguageID: {0}", (byte)(enLanguageXmlExport.M_enLanguage)));
                            xw.WriteComment("Language: " + enLanguageXmlExport.ToString());
                            xw.WriteComment("UserLevel: " + m_enModusLevel.ToString());
                            xw.WriteComment("SerienNo: " + structExportHeader.M_strSerienNo);
                            xw.WriteComment("MeasuringPoint: " + structExportHeader.M_strMeasuringPoint);
                            xw.WriteComment("MountingUnit: " + structExportHeader.M_strMountingUnit);
                            xw.WriteComment("TagNumber: " + structExportHeader.M_strTagNumber);
                            xw.WriteComment("ParametersChangedBy: " + structExportHeader.M_strParametersChangedBy);
                            xw.WriteComment("ParametersChangeDate: " + structExportHeader.M_strParametersChangeDate);

                            sb.AppendLine();
                            // Projects each device row into its node mask, name, help ID and value
                            // profile. The query is lazy, so the rows are read only when the
                            // foreach below runs.
                            var structEnumerableDevices = from device in tabDev.AsEnumerable()
                                                          let classValueProfileD = device.Field<ClassTransfer.ClassValueProfile>(EnumTabDeviceName.Data.ToString())
                                                          select new
                                                          {
                                                              enNodeID = device.Field<EnumNodeID>(EnumTabDeviceName.DeviceMask.ToString()),
                                                              Name = device.Field<string>(EnumTabDeviceName.Name.ToString()),
                                                              uHelpCode = device.Field<int>(EnumTabDeviceName.HelpID.ToString()),
                                                              classValueProfile = classValueProfileD
                                                          };

                            foreach (var structEnumerableDevice in structEnumerableDevices)
                            {
                                string strName, strFullPath;
                                StructNode structNode;

                                // A device mask can expand to several nodes. Each of those nodes
                                // is checked on its own against the selection stored in the
                                // header.
                                StructNode[] structNodes = ClassNodeID.GetStructNodeIDs(structEnumerableDevice.enNodeID);
                                foreach (StructNode structNodeM in structNodes)
                                {
                                    // A node is exported only if it shares at least one bit with
                                    // the selected mask. For example, a node with ID bit 0x4
                                    // passes a selection of 0x6, because 0x4 AND 0x6 is 0x4. It
                                    // does not pass a selection of 0x3, because 0x4 AND 0x3 is 0.
                                    if ((structNodeM.M_enNodeID & structExportHeader.M_enNodeID_Selected) != 0)
                                    {
                                        strName = string.Format("{0}", structEnumerableDevice.Name);
                                        structNode = structNodeM;
                                        xw.WriteComment("Dev: " + structEnumerableDevice.enNodeID.ToString() + "; " + strName);
                                        sb.AppendFormat("\r\nDev: {0} -> {1}; {2}\r\n", structEnumerableDevice.enNodeID, structNode.M_enNodeID, strName);

                                        // Picks the value profiles whose node path points at the
                                        // current node. Value profiles of nodes that were not
                                        // selected are never visited.
                                        var structEnumerableValPrfVs = from valPrf in tabVal.AsEnumerable()
                                                                       let strctNodePathV = valPrf.Field<StructNodePath>(EnumTabValuePrfName.StructNodePath.ToString())
                                                                       let classValueProfileV = valPrf.Field<ClassTransfer.ClassValueProfile>(EnumTabValuePrfName.Data.ToString())
                                                                       where strctNodePathV.M_uNodeNum == structNode.M_uNode
                                                                       select new
                                                                       {
                                                                           structNodePath = strctNodePathV,
                                                                           Name = valPrf.Field<string>(EnumTabValuePrfName.Name.ToString()),
                                                                           uNodeNum = strctNodePathV.M_uNodeNum,
                                                                           uValNum = strctNodePathV.M_uValueNum,
                                                                           classValueProfile = classValueProfileV,
                                                                           structNodeValueNum = new StructNodeValueNum(strctNodePathV.M_uNodeNum, strctNodePathV.M_uValueNum)
                                                                       };

                                        // The module designator is taken once per node, from value
                                        // number 0 of that node. The same designator is then
                                        // stamped on every value and parameter entry written for
                                        // the node.
                                        int nModuleDesignator = 0;
                                        string strValName = "";
                                        StructNodeValueNum structNodeValueNum = new StructNodeValueNum(structNode, 0);
                                        cMatrix.m_classVM.GetValueName(structNodeValueNum, out strValName, out nModuleDesignator);

                                        // For each value profile of the node, one value entry is
                                        // written, followed by the entries of its parameters. Each
                                        // parameter therefore comes right after its value in the
                                        // file.
                                        foreach (var structEnumerableValPrfV in structEnumerableValPrfVs)
                                        {
                                            strFullPath = cMatrix.GetFullPath(structEnumerableValPrfV.structNodePath);
                                            // A value whose name equals cnstrParenthesis gets a
                                            // path segment made of that name plus the localized
                                            // "Basic adjustment" text. This is done so that it
                                            // still has a readable name in the export.
                                            if (structEnumerableValPrfV.Name == cnstrParenthesis)
                                            {
                                                strFullPath += string.Format("\\{0} {1}", structEnumerableValPrfV.Name, strBasicAdjustment);
                                            }
                                            xw.WriteComment("ValPrf: " + structEnumerableValPrfV.structNodePath.ToString() + "; " + strFullPath);
                                            sb.AppendFormat("ValPrf: {0}; {1}\r\n", structEnumerableValPrfV.structNodePath, strFullPath);

                                            // Value entries carry no parameter data: only their
                                            // position, path, user level, designator and help
                                            // text.
                                            ClassXmlExport.StructXmlParameter structXmlValue = new ClassXmlExport.StructXmlParameter();
                                            structXmlValue.nModuleDesignator = nModuleDesignator;
                                            structXmlValue.uNodeNum = structEnumerableValPrfV.uNodeNum;
                                            structXmlValue.uValNum = structEnumerableValPrfV.uValNum;
                                            // Value entries always carry 255 as their parameter
                                            // number, while parameter entries carry the real
                                            // parameter number from their profile.
                                            structXmlValue.uPrmNum = 255;
                                            structXmlValue.strFullPath = strFullPath;
                                            structXmlValue.enModeLevel = structEnumerableValPrfV.classValueProfile.M_enModusLevel;
                                            structXmlValue.nDesignator = structEnumerableValPrfV.classValueProfile.M_Designator;
                                            structXmlValue.enDataTyp = EnumDataTyp.Value;
                                            // Help text is looked up by designator in the export
                                            // language, the same way as for parameter entries.
                                            structXmlValue.strHelp = GetHelpText(structEnumerableValPrfV.classValueProfile.M_Designator, languageString.M_enLanguage);
                                            ClassXmlExport.XWriterAppend(xw, structXmlValue);

                                            // This query is lazy and is defined inside the value
                                            // loop. As a result, the whole parameter profile table
                                            // is scanned again for every value profile.
                                            var structEnumerablePrmPrfs = from prmPrf in tabPrm.AsEnumerable()
                                                                          select new
                                                                          {
                                                                              prmPrf,
                                                                              classParameterProfileP = prmPrf.Field<ClassTransfer.ClassParameterProfile>(EnumTabParameterPrfName.Data.ToString())
                                                                          };

                                            // A parameter belongs to the current value when its
                                            // node number and its value number both match. A
                                            // profile that matches only the node is skipped.
                                            var structEnumerablePrmPrfPs = from prmPrf in structEnumerablePrmPrfs
                                                                           where prmPrf.classParameterProfileP.M_structNodeParameterNum.M_uNode == structEnumerableValPrfV.uNodeNum
                                                                              && prmPrf.classParameterProfileP.M_structNodeValueNum.M_uValNum == structEnumerableValPrfV.uValNum
                                                                           select new
                                                                           {
                                                                               strctNodePath = new StructNodePath(prmPrf.classParameterProfileP.M_structNodeParameterNum, prmPrf.classParameterProfileP.M_structNodeValueNum.M_uValNum),
                                                                               Name = prmPrf.prmPrf.Field<string>(EnumTabParameterPrfName.Name.ToString()),
                                                                               uNodeNum = prmPrf.classParameterProfileP.M_structNodeParameterNum.M_uNode,
                                                                               uValNum = prmPrf.classParameterProfileP.M_structNodeValueNum.M_uValNum,
                                                                               uPrmNum = prmPrf.classParameterProfileP.M_structNodeParameterNum.M_uParNum,
                                                                               classParameterProfile = prmPrf.classParameterProfileP
                                                                           };

                                            foreach (var structEnumerablePrmPrfP in structEnumerablePrmPrfPs)
                                            {
                                                // The path of a parameter comes from its own node
                                                // parameter number, not from the path of its value.
                                                strFullPath = cMatrix.GetFullPath(structEnumerablePrmPrfP.classParameterProfile.M_structNodeParameterNum);
                                                // Unlike the equality test used for values, this
                                                // check looks for cnstrParenthesis anywhere in the
                                                // path. Every occurrence then gets the "Basic
                                                // adjustment" suffix.
                                                if (strFullPath.IndexOf(cnstrParenthesis) != -1)
                                                {
                                                    strFullPath = strFullPath.Replace(cnstrParenthesis, string.Format("{0} {1}", cnstrParenthesis, strBasicAdjustment));
                                                }
                                                xw.WriteComment("PrmPrf: " + structEnumerablePrmPrfP.strctNodePath.ToString() + "; " + strFullPath);

                                                // Reads the node parameter number from each
                                                // parameter data row. The whole parameter data table
                                                // is scanned once per exported parameter.
                                                var strctPrmDatas1 = from prmData1 in tabPrmData.AsEnumerable()
                                                                     select new
                                                                     {
                                                                         prmData1,
                                                                         structNodeParameterNum = prmData1.Field<StructNodeParameterNum>(EnumTabPrmDataListName.StructNodeParameterNum.ToString())
                                                                     };

                                                // Data rows are matched on node number and parameter
                                                // number only, without the value number. ToArray
                                                // runs the query at once so that its length can be
                                                // checked.
                                                var structTabPrmDatas1 = (from prmData in strctPrmDatas1
                                                                          where prmData.structNodeParameterNum.M_uNode == structEnumerablePrmPrfP.uNodeNum
                                                                             && prmData.structNodeParameterNum.M_uParNum == structEnumerablePrmPrfP.uPrmNum
                                                                          select new
                                                                          {
                                                                              classParameterData = prmData.prmData1.Field<ClassTransfer.ClassParameterCoding_ParameterData>(EnumTabPrmDataListName.ClassParameterCoding_ParameterData.ToString()),
                                                                              classDP2 = prmData.prmData1.Field<ClassDP>(EnumTabPrmDataListName.ClassDP2.ToString()),
                                                                              classUnitRangeBase2 = prmData.prmData1.Field<ClassUnitRangeBase>(EnumTabPrmDataListName.ClassUnitRangeBase2.ToString()),
                                                                              structShowPrmData = prmData.prmData1.Field<StructShowData>(EnumTabPrmDataListName.ShowPrnData.ToString()),
                                                                              structShowDefPrmData = prmData.prmData1.Field<StructShowData>(EnumTabPrmDataListName.ShowDefPrnData.ToString()),
                                                                              structShowListPrmData = prmData.prmData1.Field<StructShowData[]>(EnumTabPrmDataListName.ShowListPrnData.ToString())
                                                                          }
                                                                         ).ToArray();

                                                ClassXmlExport.StructXmlParameter structXmlParameter = new ClassXmlExport.StructXmlParameter();
                                                structXmlParameter.nModuleDesignator = nModuleDesignator;

                                                structXmlParameter.uNodeNum = structEnumerablePrmPrfP.uNodeNum;
                                                structXmlParameter.uValNum = structEnumerablePrmPrfP.uValNum;
                                                structXmlParameter.uPrmNum = structEnumerablePrmPrfP.uPrmNum;

                                                structXmlParameter.enDataTyp = EnumDataTyp.Parameter;
                                                structXmlParameter.strFullPath = strFullPath;
                                                structXmlParameter.enModeLevel = structEnumerablePrmPrfP.classParameterProfile.M_enModusLevel;
                                                structXmlParameter.nDesignator = structEnumerablePrmPrfP.classParameterProfile.M_Designator;
                                                structXmlParameter.structFormatID = structEnumerablePrmPrfP.classParameterProfile.M_structFormatID;
                                                structXmlParameter.classParameterProfile = structEnumerablePrmPrfP.classParameterProfile;
                                                structXmlParameter.strHelp = GetHelpText(structEnumerablePrmPrfP.classParameterProfile.M_Designator, languageString.M_enLanguage);
                                                // Only the first matching data row is used. When
                                                // none matches, the data fields keep their defaults
                                                // and the entry is still written with profile
                                                // information alone.
                                                if (structTabPrmDatas1.Length >= 1)
                                                {
                                                    structXmlParameter.classParameterCoding_ParameterData = structTabPrmDatas1[0].classParameterData;
                                                    structXmlParameter.classDP2 = structTabPrmDatas1[0].classDP2;
                                                    structXmlParameter.classUnitRangeBase2 = structTabPrmDatas1[0].classUnitRangeBase2;
                                                    structXmlParameter.structShowPrmData = structTabPrmDatas1[0].structShowPrmData;
                                                    structXmlParameter.structShowDefPrmData = structTabPrmDatas1[0].structShowDefPrmData;
                                                    structXmlParameter.structShowListPrmData = structTabPrmDatas1[0].structShowListPrmData;
                                                }
                                                // The entry is written while the writer is still
                                                // inside the root element, so every parameter lands
                                                // in the same flat list as the value entries.
                                                ClassXmlExport.XWriterAppend(xw, structXmlParameter);
                                            }
                                        }
                                    }
                                }
                            }

                            // Closes the root element. WriteEndDocument then ends the document
                            // before the using block disposes the writer.
                            xw.WriteEndElement();
                            xw.WriteEndDocument();
                        }
                    }
                    // The trace file is written after the XML writer is closed, and also when the
                    // table check failed. Its path is formed by plain string concatenation onto
                    // GetMPIWorkPath(). It is written with the system default encoding.
                    File.WriteAllText(GetMPIWorkPath() + "TestXmlData.txt", sb.ToString(), Encoding.Default);
                }
                catch (Exception ex)
                {
                    // The exception is logged under the handler name. The message box shows both
                    // the short message and the full exception text, including the stack trace.
                    ClassLogFile.TraceException("exportXmlfileToolStripMenuItem_Click()", ex);
                    string strTxt = "Error 9245: Wrong Data!\r\n" + ex.Message + "\r\n" + ex.ToString();
                    MessageBox.Show(strTxt);
                }
            }
        }

        /// <summary>
        /// Builds a ClassDesignatorNode that maps nodes to help codes for every value number that
        /// the given node ID expands to. The out object is always new, so it stays empty when the
        /// ID expands to no value numbers.
        /// </summary>
        private void ScanDesignatorNode(EnumNodeID enNodeID, out ClassDesignatorNode classDesignatorNode)
        {
            // Help codes are read from the form's own m_cMatrix, not from a matrix returned by an
            // export.
            StructNodeValueNum[] structNodeValueNums = ClassNodeID.GetStructNodeValueNumDeviceIDs(enNodeID);

            classDesignatorNode = new ClassDesignatorNode();
            int nHelpCode;
            foreach (StructNodeValueNum structNodeValueNum in structNodeValueNums)
            {
                nHelpCode = m_cMatrix.m_classVM.GetHelpCode(structNodeValueNum);
                // Calls Set once for each value number, pairing the node part of that value number
                // with its help code.
                classDesignatorNode.Set(structNodeValueNum.M_structNode, nHelpCode);
            }
        }

        /// <summary>
        /// Lets the user pick an XML file, then imports it on a worker thread while a modal
        /// progress form blocks the main form. Node removal is disabled for the whole run and
        /// enabled again at the end, also after an exception, because the catch block handles every
        /// exception.
        /// </summary>
        private void importXmlfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The slider is created before the try block so that the finally block can always
            // close and dispose it, even when the file dialog is never shown.
            FormSlider slider = new FormSlider(m_classLanguage.GetLanguageString("Data Processing"));

            SetEnabledRemoveNode(false);
            #region Function

            try
            {
                using OpenFileDialog openFileDialog1 = new OpenFileDialog();
                openFileDialog1.DefaultExt = "xml";
                // The default file name comes from the import command line if one is present, and
                // otherwise falls back to GalvirenData.xml.
                openFileDialog1.FileName = (!m_classCmdLine.m_classImportCmdLine.IsEmpty) ? m_classCmdLine.m_classImportCmdLine.M_strFilename : "GalvirenData.xml";
                openFileDialog1.Filter = ClassLanguageString.GetLanguageString(M_enLanguage, "GalvirenData (*.xml)|*.xml|All Files (*.*)|*.*");
                openFileDialog1.CheckPathExists = true;
                openFileDialog1.CheckFileExists = true;
                openFileDialog1.RestoreDirectory = true;
                // With a command line present, its folder and bare file name preset the dialog.
                // Setting RestoreDirectory to false keeps the folder the user navigates to. Empty
                // command-line parts leave the earlier defaults in place.
                if (!m_classCmdLine.m_classImportCmdLine.IsEmpty)
                {
                    string strPath = m_classCmdLine.m_classImportCmdLine.M_strPath;
                    string strFilename = Path.GetFileName(m_classCmdLine.m_classImportCmdLine.M_strFilename);
                    if (!string.IsNullOrEmpty(strPath)) openFileDialog1.InitialDirectory = strPath;
                    if (!string.IsNullOrEmpty(strFilename)) openFileDialog1.FileName = strFilename;
                    openFileDialog1.RestoreDirectory = false;
                }

                // The profile data is replaced before the dialog opens. If the user cancels the
                // file dialog, m_classProfileData is still left as a fresh, empty object.
                m_classProfileData = new ClassProfileData();
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // The worker receives the slider along with the chosen path. ShowDialog blocks
                    // this thread until the slider closes, so the worker must close the slider or
                    // the user must cancel it.
                    Thread thread = new Thread(threadImport);

                    StructThreadImportParameter threadParameter = new StructThreadImportParameter(slider, openFileDialog1.FileName);
                    thread.Start(threadParameter);

                    slider.Text = ClassLanguageString.GetLanguageString(m_enLanguage, "Import Parameter Data");
                    // Only a Cancel result is handled below. Any other result closes the dialog
                    // without further action.
                    DialogResult result = slider.ShowDialog();

                    // Von "X"(klick auf "X") oder Abbrechen-Button
                    switch (result)
                    {
                        case DialogResult.Cancel:
                            // The worker is aborted and then joined, so it has stopped before the
                            // error message appears and before the slider is disposed.
                            if (thread.IsAlive)
                            {
                                thread.Abort();
                                thread.Join();
                            }
                            // Cancelling always reports the import as failed, even if the worker
                            // had already finished.
                            string msg = ClassLanguageString.GetLanguageString(m_enLanguage, "The prameter data can't not import!");
                            string title = ClassLanguageString.GetLanguageString(m_enLanguage, "Error");
                            MessageBox.Show(msg, title);
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ClassLogFile.TraceException("frmMain.importXmlFileToolStriplMenuItem_Click()", ex);
            }
            finally
            {
                // Close and Dispose run on every path, including after an exception. The wait
                // cursor is cleared only if the worker or the dialog left it switched on.
                slider.Close();
                slider.Dispose();
                if (UseWaitCursor)
                {
                    UseWaitCursor = false;
                }
            }
            // A full garbage collection is forced after the import, before node removal is enabled
            // again.
            GC.Collect();
            SetEnabledRemoveNode(true);

            #endregion
        }
        #endregion
    }
}

/*
 * Implements the export, print, text-export and data-display menu actions of the main MDI form,
 * plus two static helpers that rewrite a nullable StructShowData when ClassChangeUnitVNN reports
 * that its unit must change. exportData asks for export parameters and a target XML filename, then
 * runs a modal FormDataInfo2 scan whose events are routed to the form's formDataInfo_* handlers,
 * and hands back the scanned DataSet and parameter dictionary. While a scan dialog is open,
 * SetEnabledRemoveNode(false) disables node removal until the dialog closes. The language field
 * m_enLanguage may be switched for the scan and is restored afterwards. The print handler writes
 * its report to files in the MPI work path and falls back to sending that file to the printer if
 * direct printing throws.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using CALDAZA;

namespace MPI
{
	public partial class mdiMPI : System.Windows.Forms.Form
	{
        /// <summary>
        /// Returns true and replaces the value only when it holds data whose string form
        /// ClassChangeUnitVNN flags for a unit change. The replacement keeps M_strData and passes
        /// an empty second argument. A null or unflagged value is left untouched and false is
        /// returned.
        /// </summary>
        private static bool ConvertUnitVNN(ref StructShowData?structShowData)
        {
            if (structShowData.HasValue)
            {
                // ToString on the nullable forwards to the contained value, which is safe here
                // because HasValue was checked first.
                if (ClassChangeUnitVNN.IsChangeUnitVNN(structShowData.ToString()))
                {
                    structShowData = new StructShowData(structShowData.Value.M_strData, "");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Muss bei den MCX-Geräte erstmal die Einheit Grad und C gewechselt werden
        /// </summary>
        /// <param name="cMatrix"></param>
        /// <param name="structShowDataP"></param>
        /// <param name="classParameterCoding_ParameterData"></param>
        private static bool ChangeUnitVNN(CMatrix cMatrix, ref StructShowData?structShowDataP, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding_ParameterData, bool bSetNumber)
        {
            if (structShowDataP.HasValue)
            {
                if (ClassChangeUnitVNN.IsChangeUnitVNN(structShowDataP.ToString()))
                {
                    // ChangeUnitVNN works on this local copy by ref, so the caller's value changes
                    // only when the conversion reports success.
                    StructShowData structShowData = (structShowDataP.HasValue ? structShowDataP.Value: new StructShowData());
                    if (ClassChangeUnitVNN.ChangeUnitVNN(cMatrix, classParameterCoding_ParameterData, ref structShowData,bSetNumber))
                    {
                        // The converted struct is written back only on success; on a failed
                        // conversion structShowDataP keeps its original value and false is
                        // returned.
                        structShowDataP = structShowData;
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Returns true only if the parameter dialog, the save dialog and the scan dialog are all
        /// confirmed. If any is cancelled, dsRet stays null, dicPrmDataRet stays empty and
        /// strFilename is cleared. enLanguageID reports the language chosen in the dialog, not the
        /// restored form language.
        /// </summary>
        private bool exportData(Object sender, string strWindowsText, FormDataInfo2.EnumScanOption enScanOption, ref string strFilename, ref StructExportHeader structExportHeaderP, out StructLanguage enLanguageID, out CMatrix cMatrix, out DataSet dsRet, out Dictionary<StructNodeParameterNum, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData> dicPrmDataRet)
        {
            bool bRet = false;

            //Daten übergeben
            cMatrix = m_cMatrix;
            enLanguageID = M_enLanguage;
            dsRet = null;
            dicPrmDataRet = new Dictionary<StructNodeParameterNum, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData>();

            //Export-Parameter abfragen
            FormExportParameterData formExportParameterData = new FormExportParameterData(M_enLanguage, structExportHeaderP);
            formExportParameterData.IsPrinterSelect = false;

            // The node ID passed on the export command line limits which nodes SetCheckBox offers
            // in the parameter dialog.
            EnumNodeID enAllowedNodeID = m_classCmdLine.m_classExportCmdLine.M_enNodeID;
            if (m_enModusLevel == EnumModeLevel.Factory)
            {
                formExportParameterData.M_strTextInfo = m_enLanguage.ToString();
            }
            SetCheckBox(ref formExportParameterData, m_cMatrix, m_SrcNodeNum, enAllowedNodeID);
            formExportParameterData.Text = strWindowsText;


            if (formExportParameterData.ShowDialog() == DialogResult.OK)
            {
                using System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                // A filename supplied by the caller wins; only an empty one is derived from the
                // header just entered in the dialog.
                if (string.IsNullOrEmpty(strFilename))
                {
                    strFilename = formExportParameterData.M_structExportHeader.GetXmlFilename();
                }
                saveFileDialog.DefaultExt = "xml";
                saveFileDialog.FileName = strFilename;
                saveFileDialog.Filter = ClassLanguageString.GetLanguageString(M_enLanguage, "GalvirenData (*.xml)|*.xml|All Files (*.*)|*.*");
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.CheckPathExists = true;
                // When an export command line is present, its path becomes the starting folder.
                // RestoreDirectory is turned off so the dialog does not reset the working
                // directory.
                if (!m_classCmdLine.m_classExportCmdLine.IsEmpty)
                {
                    string strPath = m_classCmdLine.m_classExportCmdLine.M_strPath;
                    if (!string.IsNullOrEmpty(strPath))
                    {
                        saveFileDialog.InitialDirectory = strPath;
                    }
                    saveFileDialog.RestoreDirectory = false;
                }

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    strFilename = saveFileDialog.FileName;

                    // A failure to persist the header to the registry is only logged, so the
                    // export still continues with the header from the dialog.
                    try
                    {
                        //Header-Daten abspeichern
                        structExportHeaderP = formExportParameterData.M_structExportHeader;
                        structExportHeaderP.SaveRegistry();
                    }
                    catch (Exception ex)
                    {
                        ClassLogFile.TraceException("exportData.ClassRegistry.GetRegData()", ex);
                    }

                    //Sprache abspeichern und evt. CMatrix-Daten neu einlesen
                    StructLanguage enLanguageSave = m_enLanguage;
                    cMatrix = m_cMatrix;
                    // A language change gives the scan a new CMatrix instead of the shared
                    // m_cMatrix, and cMatrix (an out value) then refers to that new instance.
                    if (m_enLanguage.M_enLanguage != formExportParameterData.M_enLanguage.M_enLanguage)
                    {
                        m_enLanguage = formExportParameterData.M_enLanguage;
                        enLanguageID = formExportParameterData.M_enLanguage;
                        cMatrix = new CMatrix();
                    }

                    //SwSufe änderere
                    this.UseWaitCursor = true;
                    SetEnabledRemoveNode(false);
                    this.UseWaitCursor = false;

                    //Erweitert Merkmale einscannen
                    if (formExportParameterData.IsExtendedMenu)
                    {
                        // The extended menu adds parameter-list and default-print scanning on top
                        // of the caller's options.
                        enScanOption |= FormDataInfo2.EnumScanOption.ScanPrmDataList | FormDataInfo2.EnumScanOption.ScanDefPrnData;
                    }

                    //Daten-Scannen
                    string strWindowsTextDataInfo = ClassLanguageString.GetLanguageString(enLanguageSave, "Data Processing");
                    m_formDataInfo2 = new FormDataInfo2(strWindowsTextDataInfo, enScanOption, formExportParameterData.M_enNodeID, cMatrix, myDataSet, m_enLanguage, m_enModusLevel,null);
                    m_formDataInfo2.OnScanValueNum +=new FormDataInfo2.OnScanValueNumHandler(formDataInfo_OnScanValueNum);
                    m_formDataInfo2.OnScanParameterNum +=new FormDataInfo2.OnScanParameterNumHandler(formDataInfo_OnScanParameterNum);
                    m_formDataInfo2.OnScanEditParameterData+=new FormDataInfo2.OnScanEditParameterDataHandler(formDataInfo_OnScanEditParameterData);
                    m_formDataInfo2.OnScanValueData +=new FormDataInfo2.OnScanValueDataHandler(formDataInfo_OnScanValueData);
                    m_formDataInfo2.OnScanParameterData +=new FormDataInfo2.OnScanParameterDataHandler(formDataInfo_OnScanParameterData);
                    m_formDataInfo2.OnScanDefaultParameterNum += new FormDataInfo2.OnScanDefaultParameterNumHandler(formDataInfo_OnScanDefaultParameterNum);
                    if (m_formDataInfo2.ShowDialog() == DialogResult.OK)
                    {
                        m_formDataInfo2.GetParameterData(out dicPrmDataRet);
                        dsRet = m_formDataInfo2.GetDataSet(m_enModusLevel);
                        bRet = true;
                    }

                    //Sprache wieder zurupsetzten
                    m_enLanguage = enLanguageSave;

                    m_formDataInfo2.Dispose();
                    m_formDataInfo2 = null;
                    // The scan dialog is disposed and dropped from m_formDataInfo2, then a full
                    // collection is forced so memory used by the scan is released before node
                    // removal is re-enabled.
                    GC.Collect(); GC.WaitForPendingFinalizers();

                    //SwSufe änderere
                    SetEnabledRemoveNode(true);
                }
                else
                {
                    bRet = false;
                }

            }

            // Clearing the name signals to the caller that nothing was exported, even if a
            // filename was passed in.
            if (!bRet)
            {
                strFilename = "";
            }
            formExportParameterData.Dispose();
            return bRet;

        }


        private void shortPrintToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //kurzausdruck im Liste
            string strPrintername = "";
            // The header starts from the registry, and a serial number or tag from the export
            // command line overrides it only when that value is non-empty.
            StructExportHeader structExportHeader = StructExportHeader.ReadRegistry();
            if (!m_classCmdLine.m_classExportCmdLine.IsEmpty)
            {
                if (!string.IsNullOrEmpty(m_classCmdLine.m_classExportCmdLine.M_strSerienNumber))
                {
                    structExportHeader.M_strSerienNo = m_classCmdLine.m_classExportCmdLine.M_strSerienNumber;
                }
                if (!string.IsNullOrEmpty(m_classCmdLine.m_classExportCmdLine.M_strTag))
                {
                    structExportHeader.M_strTagNumber = m_classCmdLine.m_classExportCmdLine.M_strTag;
                }
            }

            IClassPrint pClsPrint = new ClassPrint3(m_enLanguage);
            string strWindowsText = ClassLanguageString.GetLanguageString(m_enLanguage, "Parameter Data") + " - " + ClassLanguageString.GetLanguageString(m_enLanguage, "Print");
            // On success pClsPrint holds the printer choice, header, data table and text produced
            // by the export.
            if (exportData("shortPrintToolStripMenuItem_Click()", strWindowsText, FormDataInfo2.EnumScanOption.Default, true, ref structExportHeader, ref pClsPrint))
            {
                strPrintername = pClsPrint.M_strPrintername;
                //Generate a txt-FileName for Contents
                string strFilename = GetMPIWorkPath() + "Report.txt";
                // Report.txt is always written before printing, because the fallback route below
                // prints this file by name.
                File.WriteAllText(strFilename, pClsPrint.ToString(), System.Text.Encoding.Default);
                if (m_classSimulatorFlag.IsInfoFenster)
                {
                    FormShowTable.SaveTable(GetMPIWorkPath() + "DataTable2.txt", pClsPrint.M_dataTable);
                }
                bool bPrint = false;
                string strMessage = String.Format("Drucker: {0}\r\nDateiname: {1}\r\n", strPrintername, strFilename);

                //Ausdruck
                //Try die richte Prozedure zum Drucken zu finden
                try
                {
                    //Drucker eingestellt
                    PrinterSettings printerSettings = pClsPrint.M_printerSettings;
                    // The extended menu prints the data table as a table, optionally showing it
                    // first in info mode. Otherwise the short text form is printed and also
                    // written to TestData22.txt.
                    if (pClsPrint.IsExtendedMenu)
                    {
                        if (m_classCmdLine.IsInfo)
                        {
                            FormShowTable.showDialog(pClsPrint.M_dataTable);
                        }
                        ClassPrinting.Printing(pClsPrint.M_strHeader, pClsPrint.M_dataTable, printerSettings, pClsPrint.M_enLanguage, structExportHeader.M_strSerienNo);
                    }
                    else
                    {
                        string strDebugFile = GetMPIWorkPath() + "TestData22.txt";
                        File.WriteAllText(strDebugFile, pClsPrint.ToShortString(), System.Text.Encoding.Default);
                        ClassPrinting.Printing(pClsPrint.ToShortString(), printerSettings, structExportHeader.M_strSerienNo);
                    }
                    bPrint = true;
                }
                catch (Exception ex)
                {
                    strMessage += String.Format("Druckerroutine 1.Excpetion: {0}\r\n{1}\r\n", ex.Message, ex);
                    ClassLogFile.TraceException("shortPrintToolStripMenuItem()", ex);
                    bPrint = false;
                }

                //Try die richte Prozedure  mit dem Command-Prompt zu finden
                if (!bPrint)
                {
                    try
                    {
                        //https://stackoverflow.com/questions/5912923/how-to-send-file-to-printer-in-c-sharp
                        ClassPrinter classPrinter = new ClassPrinter();
                        classPrinter.FileToPrint(strFilename, strPrintername);
                    }
                    catch (System.ComponentModel.Win32Exception ex)
                    {
                        // Win32 error 2 is file-not-found and error 5 is access-denied, which is
                        // why the messages point at the path and at permissions.
                        if (ex.NativeErrorCode == 2)
                        {
                            MessageBox.Show(this, ex.Message + ". Check the path.", "Exception");
                        }
                        else if (ex.NativeErrorCode == 5)
                        {
                            MessageBox.Show(this, ex.Message + ". You do not have permission to print this file.", "Exception");
                        }
                        else
                        {
                            MessageBox.Show(this, ex.Message, "Exception");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(this, ex.Message + "\r\n" + ex.ToString(), "Exception");
                        SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                        saveFileDialog.FileName = Path.GetFileName(strFilename);
                        saveFileDialog.DefaultExt = Path.GetExtension(strFilename).Replace(".", "");
                        saveFileDialog.RestoreDirectory = true;
                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            strFilename = saveFileDialog.FileName;
                            File.WriteAllText(strFilename, pClsPrint.ToString(), System.Text.Encoding.Default);
                            printdoc(strFilename);
                        }
                        strMessage += String.Format("Druckerroutine 2.Excpetion: {0}\r\n{1}\r\n", ex.Message, ex);
                        ClassLogFile.TraceException("shortPrintToolStripMenuItem()", ex);
                    }
                }

                // The collected printer, filename and exception details are shown only when the
                // command line requests info mode.
                if (m_classCmdLine.IsInfo)
                {
                    MessageBox.Show(strMessage, "Info");
                }
            }

        }



        /// <summary>
        /// für txt-Datei
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exportTxtfileToolStripMenuItem1_Click(object sender, EventArgs e)
        {

            ClassPrint classPrint = new ClassPrint(m_enLanguage);
            StructExportHeader structExportHeader = StructExportHeader.ReadRegistry();
            // Same header setup as the print handler: the registry value is overridden by
            // non-empty command-line serial and tag.
            if(!m_classCmdLine.m_classExportCmdLine.IsEmpty)
            {
                if (!string.IsNullOrEmpty(m_classCmdLine.m_classExportCmdLine.M_strSerienNumber))
                {
                    structExportHeader.M_strSerienNo = m_classCmdLine.m_classExportCmdLine.M_strSerienNumber;
                }
                if (!string.IsNullOrEmpty(m_classCmdLine.m_classExportCmdLine.M_strTag))
                {
                    structExportHeader.M_strTagNumber = m_classCmdLine.m_classExportCmdLine.M_strTag;
                }
            }
            // The ClassPrint instance is copied into an IClassPrint variable because a ref
            // argument must have exactly the parameter's declared type.
            IClassPrint classPrintIF = classPrint;

            string strWindowsText = ClassLanguageString.GetLanguageString(m_enLanguage, "Parameter Data") + " - " + ClassLanguageString.GetLanguageString(m_enLanguage, "Export");
            if (exportData("shortPrintToolStripMenuItem_Click()", strWindowsText, FormDataInfo2.EnumScanOption.Default, false, ref structExportHeader, ref classPrintIF))
            {
                //Save in file
                SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                ClassLanguageString classLanguageString = new ClassLanguageString(M_enLanguage);
                saveFileDialog.DefaultExt = "TXT";
                saveFileDialog.RestoreDirectory = true;

                // The suggested name is the header's XML filename with a .txt extension, so export
                // files follow the same naming pattern.
                saveFileDialog.FileName = Path.ChangeExtension(structExportHeader.GetXmlFilename(), ".txt");
                saveFileDialog.Filter = classLanguageString.GetLanguageString("Text File (*.txt)|*.txt|All Files (*.*)|*.*");
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Only the short text form of the export is written, using the system default
                    // encoding.
                    File.WriteAllText(saveFileDialog.FileName, classPrintIF.ToShortString(), System.Text.Encoding.Default);
                }
            }
        }



        /// <summary>
        /// Show Data Info
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void showDataTableToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            // A descriptive string is passed as the sender, and FormDataAllInfo is opened in Show
            // mode.
            showData("showDataTableToolStripMenuItem_Click()", FormDataAllInfo.EnumShowData.Show);
        }

        /// <summary>
        /// Unlike exportData, the whole matrix is scanned in the form's current language before the
        /// dialog opens, and FormDataAllInfo works on the shared m_cMatrix. Its scan events go to
        /// the same formDataInfo_* handlers used during export.
        /// </summary>
        private void showData(Object objSender, FormDataAllInfo.EnumShowData enShowData)
        {
            //SwSufe änderere
            this.UseWaitCursor = true;
            SetEnabledRemoveNode(false);
            scanAllDataMatrix();
            this.UseWaitCursor = false;

            formDataInfo = new FormDataAllInfo(m_cMatrix, myDataSet, m_enLanguage, m_enModusLevel, enShowData, null, "");
            formDataInfo.OnScanValueNum += new FormDataAllInfo.OnScanValueNumHandler(formDataInfo_OnScanValueNum);
            formDataInfo.OnScanParameterNum += new FormDataAllInfo.OnScanParameterNumHandler(formDataInfo_OnScanParameterNum);
            formDataInfo.OnScanEditParameterData += new FormDataAllInfo.OnScanEditParameterDataHandler(formDataInfo_OnScanEditParameterData);
            formDataInfo.OnScanValueData += new FormDataAllInfo.OnScanValueDataHandler(formDataInfo_OnScanValueData);
            formDataInfo.OnScanParameterData += new FormDataAllInfo.OnScanParameterDataHandler(formDataInfo_OnScanParameterData);
            formDataInfo.OnScanDefaultParameterNum += new FormDataAllInfo.OnScanDefaultParameterNumHandler(formDataInfo_OnScanDefaultParameterNum);
            formDataInfo.ShowDialog();

            // The reference is cleared and a collection forced after the modal dialog closes, then
            // node removal is re-enabled.
            formDataInfo = null;
            GC.Collect(); GC.WaitForPendingFinalizers();

            //SwSufe änderere
            SetEnabledRemoveNode(true);

        }
	}
}

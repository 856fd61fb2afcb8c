/*
 * Builds the main MDI window of the MPI tool and holds the helpers it needs at startup. The
 * constructor checks that FTD2XX.DLL sits next to the assembly and exits the process if it does
 * not. It then restores diagram colours from the registry, wires the parameter and simulator user
 * controls to this form's handlers, and applies command-line switches for the info window, UART
 * logging, the factory menu and diagram logging. Other members build the work folder under common
 * application data, find the user level by asking the DLL for password IDs, and decode the
 * database offset table returned by DllInitDatabase. Serial data enters through sp_DataReceived,
 * which marks m_classSerialFlags while updateTreeUart reads the port and hands the buffer to
 * updateTree.
 */
namespace MPI{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Resources;
    using System.Text;
    using CALDAZA;
    using System.Windows.Forms;
    using System.Data.SqlTypes;
    using System.Windows.Forms.DataVisualization.Charting;
    using Microsoft.Win32;
    using System.IO.Ports;
    using System.Linq;
    using System.Data;

    //################################################################

    public partial class mdiMPI : Form
    {
        event EventSaveParameterNumAndDataHandler EventSaveParameterNumAndData;
        private ClassInputCache m_classInputCache = new ClassInputCache();

        private ClassProfileData m_classProfileData = new ClassProfileData();
        private ClassTreeStatus m_classTreeStatus = new ClassTreeStatus();
        private StringBuilder m_sBuilderFill = new StringBuilder(1024);
        private String strPrnData = "Test\r\nVersuch\r\n";
        private System.Windows.Forms.PrintDialog printDialog1 = new System.Windows.Forms.PrintDialog();
        private string cnstrFilname1 = "Snapshoot.txt";
        private string cnstrFilname2 = "Snapshoot_RxCMD.txt";
        private string m_strPrnDataInfo = "";
        private FormDiagramData m_formDiagram = new FormDiagramData();
        private ClassCurrentGraphData m_classGraph = new ClassCurrentGraphData();
        private ClassCurrentLogScanValue m_classCurrentLogScanValue = new ClassCurrentLogScanValue();
        private string m_strFileNameIni = "";
        private string m_strCurrentTree = "";
        private bool m_bSaveMy = true;
        private ClassTmScan m_classTmScan = new ClassTmScan();
        private StructReferenceFile m_structReferenceFile = new StructReferenceFile();

        List<object> m_objTest = new List<object>();


        /// <summary>
        /// Holds one scan status per entry of cnArrStructNodeScan, because the array length is
        /// taken from that table.
        /// </summary>
        EnumScanEbene[] m_enScanStatus = new EnumScanEbene[cnArrStructNodeScan.Length];
        StructNode? m_structNodeScanNode = new StructNode();

        private ClassTestData m_classTestData = new ClassTestData();
        private ClassSimulatorFlag m_classSimulatorFlag = new ClassSimulatorFlag();

        /// <summary>
        /// Marked volatile, so a write made on one thread is seen by a read on another thread
        /// without a lock.
        /// </summary>
        private volatile bool m_bTimeOut = true;
        private ClassSerialInit m_classSerialInit = new ClassSerialInit();

        StructNode m_SrcNodeNum = new StructNode();

        /// <summary>
        /// Both readonly widths are only starting values. The constructor may still assign readonly
        /// fields, and it sets them from the form width and from pictureBox1's X position.
        /// </summary>
        readonly private int m_nWidth = 1005;
        readonly private int cnWinWeidth = 766;

        /// <summary>
        /// Captured once, when the form object is created.
        /// </summary>
        readonly private DateTime m_dtStart = DateTime.Now;

        private EnumModeLevel m_enModusLevel = EnumModeLevel.Setup;
        private bool m_bHelp = true;
        private StructDataBaseValues m_StructDataBaseValues = new StructDataBaseValues();
        /// <summary>
        /// The status is set explicitly to the default enum value so the coding starts with a known
        /// state.
        /// </summary>
        private StructParameterCoding m_structParameterCoding = new StructParameterCoding() { m_enPRM_STATUS = default(EnumParStatus) };


        /// <summary>
        /// The order matters: the window handle must exist before anything that checks
        /// InvokeRequired, and the driver DLL check runs before any control is set up.
        /// </summary>
        public mdiMPI()
        {
            InitializeComponent();
            CreateHandle();     // Mono legt das Handle erst nach Load an; ohne Handle meldet InvokeRequired false
            // The DLL is looked up in the folder of the executing assembly, not in the current
            // working directory.
            string strSourcePath = System.IO.Path.GetDirectoryName(GetType().Assembly.Location);
            string strFilenameFtd2xx = Path.Combine(strSourcePath, "FTD2XX.DLL");

            // If the driver DLL is missing, the process ends with exit code -1 after the message,
            // and no later setup runs.
            if (!File.Exists(strFilenameFtd2xx))
            {
                ClassMessageBox.Show4("Failed to load FTD2XX.DLL.  Are the FTDI drivers installed?", "Error (812a)");
                System.Environment.Exit(-1);
            }
            // Diagram and save entries start disabled. The file checks and the command-line
            // handling further down switch them on.
            diagramToolStripMenuItem.Enabled = false;
            toolStripButtonDiagram.Enabled = false;
            saveToolStripMenuItem1.Enabled = false;
            toolStripStatusLabelLogWrite.Text = "";

            testToolStripMenuItem1.Visible = m_bDebug;
            testDataToolStripMenuItem.Visible = false;

            // Replaces the default simulator flags with the values stored in the registry. The
            // status label and the test-data menu appear only in simulation mode.
            m_classSimulatorFlag = ClassSimulatorFlag.ReadRegistry();
            if (m_classSimulatorFlag.IsSimulation)
            {
                System.Data.DataTable dtSimulatorData = m_classSimulatorFlag.GetDataTable();
                toolStripStatusLabelStatus.Visible = m_classSimulatorFlag.IsStatusVisual;
                testDataToolStripMenuItem.Visible = true;
            }

            // Each of the five diagram colours either takes its stored registry value or writes
            // its default back. For example, if "ColorDataSet0" is absent, the default colour's
            // ARGB integer is stored under that key, so the next start finds it.
            for (int nColor = 0; nColor < 5; nColor++)
            {
                String strKey = String.Format("ColorDataSet{0}", nColor);
                Color cColorDataDefault = FormDiagrammColor.ClassDiagramColor.GetColorData(nColor);
                // Preloaded with the default ARGB value, so the value written in the else branch
                // is the default colour's integer.
                int nColorRecv = cColorDataDefault.ToArgb();
                if (ClassRegistry.GetRegData<int>(strKey, ref nColorRecv))
                {
                    FormDiagrammColor.ClassDiagramColor.SetColorData(nColor, Color.FromArgb(nColorRecv));
                }
                else
                {
                    ClassRegistry.SetRegData<int>(strKey, nColorRecv);
                }
            }
            // The same read-or-store-default rule applies to the two reference colours, under the
            // keys ColorRefDataSet0 and ColorRefDataSet1.
            for (int nColorRef = 0; nColorRef < 2; nColorRef++)
            {
                String strKey = String.Format("ColorRefDataSet{0}", nColorRef);
                int nColorRecv = FormDiagrammColor.ClassDiagramColor.GetColorRefData(nColorRef).ToArgb();
                if (ClassRegistry.GetRegData<int>(strKey, ref nColorRecv))
                {
                    FormDiagrammColor.ClassDiagramColor.SetColorRefData(nColorRef, Color.FromArgb(nColorRecv));
                }
                else
                {
                    ClassRegistry.SetRegData<int>(strKey, nColorRecv);
                }
            }


            // HTD.h is copied from the working directory into the work folder only when the target
            // is missing. The overwrite argument is false, so an existing help file is never
            // replaced.
            if (!File.Exists(cnstrFileHelpHTD_H))
            {
                if (File.Exists("HTD.h"))
                {
                    File.Copy("HTD.h", cnstrFileHelpHTD_H, false);
                }
            }

            // Going through the property also disables tm_WaitForResponse, so no response timeout
            // is pending at startup.
            M_bWaitForResponse = false;
            toolStripButtonGeneralReset.Visible = false;

            // Supplies localized texts through rm.GetString, as in the mismatch message of
            // SetControlledVariablesOffset. IgnoreCase lets lookups match keys regardless of case.
            rm = new ResourceManager(typeof(mdiMPI));
            rm.IgnoreCase = true;

            this.BackColor = ClassColorMpi.cnColorBackGround;

            statusStrip1.BackColor = ClassColorMpi.cnColorBackGround;


            ///
            /// Subscribe an event (a function) m_EventSerialDataReceived of type EventSerialDataReceived 
            /// (its the function type to call on even), via SetSerialDataReceivedEvent and EventSerialDataReceived
            /// so that this function is called from ClassSerial 
            /// 
            SetEventDataReceived(true);

            mnHelp.Visible = false;

            // The form is narrowed to the X position of pictureBox1, which hides everything to its
            // right. m_nWidth keeps the full designer width so the wide layout can be restored
            // later.
            cnWinWeidth = pictureBox1.Location.X;
            m_nWidth = this.Size.Width;
            this.Size = new Size(cnWinWeidth, this.Size.Height);

            // All buttons of the parameter control are routed to handlers of this form. The slider
            // change goes through userControlParameter1_EventButtonChangeSliderValue, which turns
            // the raw slider value into display text.
            userControlParameter1.EventButtonUp += new UserControlParameter.EventButtonHandler(btnUp);
            userControlParameter1.EventButtonDown += new UserControlParameter.EventButtonHandler(btnDown);
            userControlParameter1.EventUpdateParameterValues += new UserControlParameter.EventUpdateParameterValue(lblPrmValue_updateParameterValue);
            userControlParameter1.EventButtonSelectDefault += new UserControlParameter.EventButtonHandler(btnSetToDefault_Click);
            userControlParameter1.EventButtonSelectSource += new UserControlParameter.EventButtonHandler(btnSelectSource_Click);
            userControlParameter1.EventButtonSave += new UserControlParameter.EventButtonHandler(btnSave_Click);
            userControlParameter1.EventButtonUndo += new UserControlParameter.EventButtonHandler(btnUndo_Click);
            userControlParameter1.EventButtonEdit += new UserControlParameter.EventButtonHandler(bntEdit_Click);
            userControlParameter1.EventButtonChangeSlider += new UserControlParameter.EventButtonHandler(userControlParameter1_EventButtonChangeSliderValue);
            userControlValueSimulator1.EventButtonTransmit += new UserControlValueSimulator.EventButtonHandler(userControlValueSimulator1_EventButtonTransmit);
            // Closing the diagram window resets the diagram menu state through
            // ShowMenuDiagram(false).
            m_formDiagram.FormClosing += new FormClosingEventHandler(m_formDiagram_FormClosing);
            // The master reset and snapshot entries stay hidden unless a command-line switch shows
            // them again.
            masterResetToolStripMenuItem.Visible = false;
            toolStripButtonGeneralReset.Visible = false;
            snapshootToolStripMenuItem.Visible = false;


            // Die Diagramm Datei finden und evtl. das Menü bzw. den Button freigeben
            if (File.Exists(FormDiagramData.cnstrFilename))
            {
                // The export and remove entries are enabled only when a saved diagram file already
                // exists.
                SetMenuDiagramFile(true);
            }
            if (File.Exists(FormDiagramValue.cnstrFilename))
            {
                SetMenuDiagramValueFile(true);
            }

            // Die CommandLine-Parameter einholen
            String[] strArray = System.Environment.GetCommandLineArgs();
            // Element 0 of GetCommandLineArgs is the program itself, so only a length above 1
            // means real arguments were given.
            if (strArray.Length > 1)
            {
                ClassLogFile.WriteFunctionData("mdiMPI::mdiMPI()->CommandLine: ", strArray);
                m_classCmdLine = new ClassCmdLine(strArray);
            }

            // A non-empty ini entry from the command line gives the ini file name kept in
            // m_strFileNameIni.
            if (!m_classCmdLine.m_classInitFilePcc.IsEmpty)
            {
                m_strFileNameIni = m_classCmdLine.m_classInitFilePcc.M_strFileNameIni;
            }

            if (m_classCmdLine.IsInfo)
            {	// Anzeige nach Parametern:                  
                // The info switch shows a message box with paths and file checks, then opens the
                // info window.
                TestCurrentDirectory();
                m_formInfo = new FormInfo();
                m_formInfo.Show();
            }

            if (m_classCmdLine.IsUartLog)
            {
                // The UART log object is created before its timer starts, so the first tick finds
                // it.
                m_classUartLog = new ClassUartLog();
                tmUartLog.Start();
            }

            if (m_classCmdLine.IsPWFactory)
            {
                // The factory switch shows the master reset menu entry. The toolbar button stays
                // hidden.
                m_bRadiaoButtonSystem = true;
                masterResetToolStripMenuItem.Visible = true;
                toolStripButtonGeneralReset.Visible = false;    // Der Master-Reset wird im Fehlerfalle auch per Passwort gestartet.
            }
            if (m_classCmdLine.IsDiagramLogMenu)
            {
                // The command-line text is parsed into log nodes. The graph form, timer and menu
                // are set up only when at least one node was parsed and GetData can supply the
                // names.
                string strData = m_classCmdLine.m_classDiagrammLogMenu.M_strData;
                int nCount = m_classCurrentLogScanValue.SetNodeAndValueName(strData);
                toolStripStatusLabelLogWrite.Text = m_classCurrentLogScanValue.GetNodesInfo();
                if (nCount > 0)
                {
                    m_classSerialFlags.IsLogWrite = true;
                    m_formDiagramValue = new FormDiagramValue();
                    FormDiagramValue.StructDataNode_Info[] arrInfo = null;
                    if (m_classCurrentLogScanValue.GetData(out arrInfo))
                    {
                        m_formDiagramValue.SetNames(arrInfo);
                        tm_LogWriteGraph.Start();
                        ShowMenuDiagramValue(true);
                        // The value diagram is created and fed with names but stays hidden, while
                        // the timer keeps logging in the background.
                        m_formDiagramValue.Hide();
                        tm_LogWriteGraph.Enabled = true;
                        SetMenuDiagramValueFile(true);
                    }
                }
            }

            m_bHelp = true;
            userControlValueSimulator1.Visible = false;
            SetUserLevelIcon(EnumModeLevel.Monitoring);
            // The click handlers are called with a null sender to put help and simulator views
            // into their initial state.
            helpTextToolStripMenuItem_Click(null, EventArgs.Empty);
            mnValueSimulator_Click(null, EventArgs.Empty);

            ClassLogFile.WriteFunctionData("Path: ", cnstrFilenameGalvirenPcc);
            ClassLogFile.WriteFunctionData("Path-Help: ", cnstrFileHelpHTD_H);

            // In debug mode the level is forced to Setup, and the simulator handler runs a second
            // time with m_bValueSimulator set to true.
            if (m_classCmdLine.IsDebug)
            {
                // Für die Debug-Phase!!!  Simulator Level
                m_enModusLevel = EnumModeLevel.Setup;
                m_bValueSimulator = true;
                mnValueSimulator_Click(null, EventArgs.Empty);
            }
        }

        //  Language Definition
        public static StructLanguage M_enLanguage
        {
            get { return m_enLanguage; }
        }

        private void userControlValueSimulator1_EventButtonTransmit(object sender, EventArgs e)
        {
            // Sends the value currently set in the simulator control through the self-timed
            // simulation path.
            Value_Sim_SelfTimed(userControlValueSimulator1.M_classSimulatorValue);
        }

        private void treeViewNew_EventAfterSelect(object sender, TreeViewEventArgs e)
        {
            // Dies hier ist der Event für den Parameter-Tree. (Der mit den Servicedaten)
            bool bInfoWindow = m_classSimulatorFlag.IsInfoFenster;
            // The diagnostic text about the selected node is built only when the registry
            // info-window flag is set. The shared handler trLevelNodes_AfterSelect_fkt runs in
            // every case.
            if (bInfoWindow == true)
            {
                TreeView trLevelNodes = sender as TreeView;
                if (trLevelNodes != null)
                {
                    String strMessage = String.Format("{0}\r\n{1}\r\n", sender, e);
                    if (trLevelNodes.SelectedNode != null)
                    {
                        strMessage += String.Format("Mode:      {0}\r\n", m_enModusLevel);
                        strMessage += String.Format("Test:      {0}\r\n", trLevelNodes.SelectedNode.Text);
                        strMessage += String.Format("Name:      {0}\r\n", trLevelNodes.SelectedNode.Name);
                        if (trLevelNodes.SelectedNode.Tag != null)
                        {
                            strMessage += String.Format("Type:   {0}\r\n", trLevelNodes.SelectedNode.Tag.GetType());
                            strMessage += String.Format("Tag:    {0}\r\n", trLevelNodes.SelectedNode.Tag);
                        }
                        strMessage += String.Format("FColor: {0}\r\n", trLevelNodes.SelectedNode.ForeColor);
                    };
                };

            };
            trLevelNodes_AfterSelect_fkt(sender, e);


        }
        /// <summary>
        /// Looks up the parameter profile by its node and parameter number in m_cMatrix.m_classPM,
        /// then converts the raw program value into display text using the profile's decimal-point
        /// and unit-range data. It returns false with an empty StructShowData when the coding is
        /// null or no profile is found.
        /// </summary>
        private bool GetParameterValue(CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding, StructParameterCoding_Value structParameterCoding_Value, out StructShowData structShowValue)
        {
            if (classParameterCoding != null)
            {
                CMatrix.ClassTransfer.ClassParameterProfile classPM = null;
                if (m_cMatrix.m_classPM.GetData(classParameterCoding.M_structNodeParameterNum, out classPM))
                {
                    int nParValue = structParameterCoding_Value.M_nPrgVal;
                    ClassDP classDP = classPM.M_classDP;
                    ClassUnitRangeBase classUnitRangeBase = classPM.M_classUnitRangeBase;
                    bool bOk = ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP, nParValue, classUnitRangeBase, out structShowValue, classDP.GetUnitString());
                    return bOk;
                }
            }
            structShowValue = new StructShowData();
            return false;
        }

        private void userControlParameter1_EventButtonChangeSliderValue(object sender, EventArgs e)
        {
            // The slider value is converted and shown only when the control's Tag holds parameter
            // coding. Any other Tag leaves the display unchanged.
            int nSliderValue = userControlParameter1.M_nSliderValue;
            StructShowData structShowData;

            if ((userControlParameter1.Tag is CMatrix.ClassTransfer.ClassParameterCoding_ParameterData))
            {                
                var bOk = GetParameterValue((CMatrix.ClassTransfer.ClassParameterCoding_ParameterData)userControlParameter1.Tag,
                                                                                    new StructParameterCoding_Value(nSliderValue), out structShowData);
                if (bOk)
                {
                    userControlParameter1.SetInputSimulator(structShowData.M_strData);
                };
            }
        }
        private void m_formDiagram_FormClosing(object sender, FormClosingEventArgs e)
        {
            ShowMenuDiagram(false);
        }

        /// <summary>
        /// Setting the flag also switches the response timeout timer, so the flag and
        /// tm_WaitForResponse always change together.
        /// </summary>
        private bool M_bWaitForResponse
        {
            get { return m_bWaitForResponse; }
            set
            {
                m_bWaitForResponse = value;
                tm_WaitForResponse.Enabled = value;
            }

        }

        /// <summary>
        /// Export and remove are enabled or disabled as a pair for the diagram data file.
        /// </summary>
        private void SetMenuDiagramFile(bool bEnabled)
        {
            exportDiagramFileToolStripMenuItem.Enabled = bEnabled;
            removeDiagramFileToolStripMenuItem.Enabled = bEnabled;
        }
        private void SetMenuDiagramValueFile(bool bEnabled)
        {
            exportLogFileDataToolStripMenuItem.Enabled = bEnabled;
            removeLogFileDataToolStripMenuItem.Enabled = bEnabled;
        }
        //********************************************************
        private void TestCurrentDirectory()
        {
            String strText = "";

            String strFile = "Galviren_C_Code_DLL2.dll";

            strText += String.Format("ProgData: {0}\r\n", cnstrFilenameGalvirenPcc);
            strText += String.Format("HelpFile: {0} -> {1}\r\n", File.Exists(cnstrFileHelpHTD_H), cnstrFileHelpHTD_H);
            strText += String.Format("PCC-File: {0} -> {1}\r\n", File.Exists(cnstrFilenameGalvirenPcc), cnstrFilenameGalvirenPcc);
            strText += String.Format("Log-File: {0}({1}) -> {2}\r\n\r\n", File.Exists(ClassLogFile.m_strFilenameLog), m_classCmdLine.IsDebug, ClassLogFile.m_strFilenameLog);
            strText += System.IO.Directory.GetCurrentDirectory() + "\r\n";
            strText += String.Format("File.Exist: {0}\r\n", File.Exists(strFile));
            byte[] bData = File.Exists(strFile) ? File.ReadAllBytes(strFile) : new byte[0];
            strText += String.Format("File.M_uLength: {0}\r\n", bData.Length);
            ClassMessageBox.Show4(this, strText, "Dir-Info (803)");
        }


        //**********************************************************************************
        static public string GetMPIWorkPath()
        {
            string strPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Galviren") + Path.DirectorySeparatorChar;
            if (!Directory.Exists(strPath))
            {
                // Example: "C:\ProgramData\Galviren\" splits into "C:", "ProgramData", "Galviren"
                // and a trailing empty part. Empty parts are skipped, so the loop checks
                // "C:\ProgramData" and then "C:\ProgramData\Galviren".
                string[] arrs = strPath.Split(Path.DirectorySeparatorChar);
                if (arrs.Length > 0)
                {
                    StringBuilder sBuilder = new StringBuilder(1024);
                    sBuilder.AppendFormat("{0}", arrs[0]);
                    for (int nCnt = 1; nCnt < arrs.Length; nCnt++)
                    {
                        if (!String.IsNullOrEmpty(arrs[nCnt]))
                        {
                            sBuilder.AppendFormat("{0}{1}", Path.DirectorySeparatorChar, arrs[nCnt]);
                            if (!System.IO.Directory.Exists(sBuilder.ToString()))
                            {
                                Directory.CreateDirectory(sBuilder.ToString());
                            }
                        }
                    }
                }
            }
            return strPath;
        }

        private ClassSerialFlags m_classSerialFlags = new ClassSerialFlags();
        /// <summary>
        /// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds.
        /// </summary>
        private long m_currTime = DateTime.Now.Ticks / 10000L;
        private ClassWaiting m_classWaiting2 = new ClassWaiting();
        private EnumWaitForResponse m_enWaitForResponse = EnumWaitForResponse.Empty;
        private ClassQueue m_classQueue = new ClassQueue();
        private EnumSliderStatus m_enSliderStatus = EnumSliderStatus.FAIL;
        private string usrLanguage = "";
        /// <summary>
        /// Evaluated when the field is initialised, so the work folder is created as soon as the
        /// form object is built.
        /// </summary>
        private readonly string cnstrFileHelpHTD_H = GetMPIWorkPath() + "HTD.H";
        private string msgBoxTitle = "Quavania-Galviren-MPI";
        private ClassSerial m_classSerial = new ClassSerial();
        //** Function ********************************************
        private void btnDownOld_EnabledChanged(object sender, EventArgs e)
        {
            String strText = String.Format("sender: {0}; EventArgs: {1}", sender, e);
            ClassLogFile.WriteFunctionData("btnDownOld_EnabledChanged", strText);
        }
        private void btnUpOld_EnabledChanged(object sender, EventArgs e)
        {
            String strText = String.Format("sender: {0}; EventArgs: {1}", sender, e);
            ClassLogFile.WriteFunctionData("btnUpOld_EnabledChanged", strText);
        }


        //***********************************************************************************
        // Für das Passwort.
        //***********************************************************************************
        static public int GetPasswordID(EnumModeLevel enUserLevel)
        {
            int nPasswordId = -2;
            StringBuilder sBuilder = new StringBuilder();
            sBuilder.Append("frmMain.GetPasswordID()\t");
            sBuilder.AppendFormat("enUserLevel: {0}\t", enUserLevel);
            if (!m_structUserLevelId.IsEmpty)
            {
                if (enUserLevel == EnumModeLevel.Monitoring)
                {
                    sBuilder.Append("Monitoring\t");
                    nPasswordId = 0;
                }
                else
                {
                    byte btUserLevelID = (byte)m_structUserLevelId.GetUserLevelID(enUserLevel);
                    nPasswordId = ClassDllApi.DllPrHApplnGetParameterDataMag(btUserLevelID);
                    sBuilder.AppendFormat("m_structUserLevelId.GetUserLevelID(): {0}\t", btUserLevelID);
                    sBuilder.AppendFormat("DllPrHApplnGetParameterDataMag(): {0}\t", nPasswordId != 0 ? "set" : "0");
                }
            }
            ClassLogFile.WriteFunctionData("frmMain.GetPasswordID()", sBuilder.ToString());
            return nPasswordId;
        }
        /// <summary>
        /// Goes through the levels in enum value order and keeps the last level whose password ID
        /// is 0, stopping at the first non-zero ID. For example, if the first two levels return 0
        /// and the third a non-zero ID, the second level is returned. When no IDs are loaded, -2
        /// stops the loop at once and the result stays Monitoring.
        /// </summary>
        private EnumModeLevel ScanUserLevel()
        {
            EnumModeLevel enModusLevel = EnumModeLevel.Monitoring;
            foreach (EnumModeLevel enUserLevel in Enum.GetValues(typeof(EnumModeLevel)))
            {
                int nPasswordId = mdiMPI.GetPasswordID(enUserLevel);

                String strMessage = "UserLevel: " + enUserLevel.ToString();
                strMessage += "\tPassword: " + (nPasswordId != 0 ? "set" : "0");
                ClassLogFile.WriteFunctionData("ScanUserLevel()", strMessage);

                //  Was ist, wenn ein gültige Passwort kommt.
                //  Ein Negativ muss immer erzeugt werden.
                if (nPasswordId != 0)
                    break;
                enModusLevel = enUserLevel;
            }
            ClassLogFile.WriteFunctionData("ScanUserLevel()", enModusLevel.ToString());
            return enModusLevel;
        }
        /// <summary>
        /// The DLL fills row 0 of the buffer and returns how many offsets it wrote. The bytes are
        /// read in a fixed order, so reordering these assignments shifts every later parameter
        /// number.
        /// </summary>
        private void SetControlledVariablesOffset()
        {
            try
            {
                // A fresh buffer is used, sized to the receive buffer limit of CMatrix.
                byte[,] ucArray = new byte[1, CMatrix.cnRcvBuffSize];
                byte bt_ANZ_DOWN_CONTROLLED_VARIABLES = ClassDllApi.DllInitDatabase(ucArray);
                int nPosIndx = 0;
                m_StructDataBaseValues.PRM_NUM_PC_NODE = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.VAL_NUM_VALUE_SIM = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.VAL_NUM_VALUE_SIM_SELF = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.VAL_NUM_VALUE_SIGNALING_TEST = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_PC_NODE_NUMBER = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_PC_VALUE_COUNT = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_PC_PARAMETER_COUNT = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_PC_PROTOCOL_VERSION = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_PC_BUFFER_SIZE = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_PC_NODE_TYPE = ucArray[0, nPosIndx++];
                // Byte 10-14
                m_StructDataBaseValues.PRM_NUM_PC_RESERVED_1 = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_BROADCAST_VALUE_NODES = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_COM_NUM = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_FTDI_NO = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_PC_LANG = ucArray[0, nPosIndx++];
                // Byte 15-19
                m_StructDataBaseValues.PRM_NUM_CONF = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_SELF_TIMED_PERIOD = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNIT_SEL = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_VALUE_SIM_OVERRANGE = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNDERRANGE = ucArray[0, nPosIndx++];
                // Byte 20-24
                m_StructDataBaseValues.PRM_NUM_VALUE_SIM_OVERFLOW = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_VALUE_SIM_UNDERFLOW = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_PW_ADJUST = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_PW_SETUP = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_PW_CALIBRATION = ucArray[0, nPosIndx++];
                // Byte 25-29
                m_StructDataBaseValues.PRM_NUM_PW_SYSTEM = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_SIGNALING_TEST_SOURCE_VAL_NR = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_PAR_MPI_POWER = ucArray[0, nPosIndx++];
                m_StructDataBaseValues.PRM_NUM_TEXT_SELECTION = ucArray[0, nPosIndx++];


                // MONITORING_NUM sits one below the adjust password entry. If PRM_NUM_PW_ADJUST is
                // 0, the byte cast wraps the result to 255.
                m_StructDataBaseValues.MONITORING_NUM = (byte)(m_StructDataBaseValues.PRM_NUM_PW_ADJUST - 1);
                ClassLogFile.WriteFunctionData("SetControlledVariablesOffset()", "AdjustOffs: [" + m_StructDataBaseValues.PRM_NUM_PW_ADJUST.ToString() + "]");

                // After the 29 reads nPosIndx is 29. If the DLL reported a different count, the
                // mismatch is logged and shown, but startup continues with the values already
                // read.
                if (nPosIndx != bt_ANZ_DOWN_CONTROLLED_VARIABLES)
                {
                    String strText = String.Format("\r\n{0} != {1}", nPosIndx, bt_ANZ_DOWN_CONTROLLED_VARIABLES);
                    Exception exTest = new Exception("Exception 2000: The parameter is different! " + strText.Replace("\r\n", ""));
                    ClassLogFile.TraceException("frmMain.SetControledVariablesOffset()", exTest);
                    ClassMessageBox.Show4(this, rm.GetString("Exception 2000: The parameter is different!") + strText, "Exception (804)");
                }
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("frmMain.SetControledVariablesOffset()", ex);
                // Any exception is logged and then passed on to the caller.
                throw;
            }
        }
        //*********************************************************************************************
        //  Event: Data Received -> Serial Port
        //*********************************************************************************************
        private void sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            m_classSerialFlags.IsDataReceivedEvent = true;
            updateTreeUart();
            m_classSerialFlags.IsDataReceivedEvent = false;
        }
        //****************************************************************
        public void updateTreeUart()
        {
            // Reads the serial data into a new buffer and passes it to updateTree. Nothing is read
            // when no serial port is set up. Exceptions are logged and not rethrown, and the
            // closing trace entry is written on every path except the early return.
            try
            {
                mdiMPI.m_classTrace1.Add("updateTreeUart(A1||A2)", "Start");
                byte[,] ucArray = new byte[1, CMatrix.cnRcvBuffSize];

                if (!m_classSerial.IsEmpty)
                {
                    if (!ListenToSC(ref ucArray))
                    {
                        mdiMPI.m_classTrace1.Add("updateTreeUart(A1)", "End\r\n");
                        return; // Maybe loose the data
                    }

                    // The source tag passed to updateTree marks this call as coming from the UART
                    // path.
                    updateTree("updateTreeUart()->Uart()", ucArray);
                }
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("frmMain.updateTreeUart()", ex);
            }
            mdiMPI.m_classTrace1.Add("updateTreeUart(A2)", "End\r\n");
        }

        byte EDIT_PRM_NUMx = 0xff;


        private TreeNode m_extNode = new TreeNode();       // Anzeigefeld für Parameterwerte

        private TreeNode SELECTED_VALUE_NODE = new TreeNode();

        private byte[] dataSC = new byte[CMatrix.cnSendBuffSize];  //Uart-Data

        /// <summary>
        /// Provides the parameter profiles that GetParameterValue looks up.
        /// </summary>
        private CMatrix m_cMatrix = new CMatrix();

    }
}

/*
 * Collects the form's settings and state for node scanning over a serial link, then adds three
 * methods that sort a node into a scan level. Most of the file is constants (protocol frame
 * positions, identifier codes and masks, serial and reconnect timings, text placeholders) plus
 * fields for UI controls, timers and counters. GetNextNodeInfo checks a node against the value
 * matrix m_cMatrix.m_classVM, the parameter matrix m_cMatrix.m_classPM and the lengths in
 * m_classWaiting2. It sends at most one scan request for the first gap it finds. Both
 * SearchNodeInfo overloads run the same checks but send nothing. They only report the level, for
 * one node or for each entry of cnArrStructNodeScan.
 */
using System.ComponentModel;
using System.Data;
using System.IO.Ports;
using System.Linq.Expressions;
using System.Resources;
using System.Text;

using System.Windows.Forms;

using System.Threading;
using CALDAZA;

using static MPI.CMatrix;
using static MPI.CMatrix.ClassTransfer;

namespace MPI
{
    public partial class mdiMPI : Form
    {
        private const int cnDeviceNode0 = 0;     //bisher für die Steuerung
        private const int cnValNumber0 = 0;     //bisher für die Steuerung

        /// <summary>
        /// Form reference held for the lifetime of this form; it is only declared here, so it stays
        /// null until other code assigns it.
        /// </summary>
        private FormDataAllInfo formDataInfo;
        /// <summary>
        /// These two values match the standard Win32 system error codes for a missing file and for
        /// denied access.
        /// </summary>
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_ACCESS_DENIED = 5;
        private const byte cnParameterCoding_ModulSerienNo_uParNum = 6;

        /// <summary>
        /// cnHeaderNum and cnOffsValMag have the same value, 19, but are separate constants, so
        /// changing one does not change the other.
        /// </summary>
        private const int cnHeaderNum = 19;
        private const int cnOffsValMag = 19;
        /// <summary>
        /// Masks the low three bits, so any masked value falls in 0..7. GET_TRNS_ND further down
        /// has the same value.
        /// </summary>
        private const int cnNodeNumMask = 7;
        private const int cnComAuto = 0;
        private int m_sp_DataReceived_DataLength = 0;
        private object m_objParameterData_Info = null;
        /// <summary>
        /// Reconnect waits: the uart_ftdi variant allows 3000 against a default of 2000, 1000 more.
        /// </summary>
        private const int cntmReconnectTimeout_default = 2000;
        private const int cntmReconnectTimeout_uart_ftdi = 3000;
        private const string cnstrVersion = "";
        private const string cnstrPccVersion = "pccfile_ver: 1.01";
        private const string cnstrSystem = "Factory";
        /// <summary>
        /// Runtime switches that start off; only their starting state is set here.
        /// </summary>
        private bool m_bDebug = false;
        private bool m_bSnapshoot = false;
        public const string cnstrParenthesis = "(#)";
        public const string cnstrChangeUnitNNNum = "(NN#)";

        /// <summary>
        /// Eight placeholder tokens numbered 0 to 7. This is the same range a value can take after
        /// masking with cnNodeNumMask.
        /// </summary>
        public const string cnstrChangeUnitVNNum0 = "(VN0)";
        public const string cnstrChangeUnitVNNum1 = "(VN1)";
        public const string cnstrChangeUnitVNNum2 = "(VN2)";
        public const string cnstrChangeUnitVNNum3 = "(VN3)";
        public const string cnstrChangeUnitVNNum4 = "(VN4)";
        public const string cnstrChangeUnitVNNum5 = "(VN5)";
        public const string cnstrChangeUnitVNNum6 = "(VN6)";
        public const string cnstrChangeUnitVNNum7 = "(VN7)";

        public const int cnstrParenthesisOffs0 = 0;
        private const int cnParenthesisValNum0 = 0;    //bisher für die Steuerung
        private const string cnstrAdd = "(+)";
        private const string cnstrSub1 = "(-)";
        private const string cnstrChangeUnit = "(%)";
        private const string cnstrUnknownDeviceName = "???";

        /// <summary>
        /// Text forms of one notch of the standard Windows mouse-wheel delta (plus or minus 120).
        /// Comparing against them means comparing strings, not numbers.
        /// </summary>
        private const string cnstrMouseWheelDown = "-120";
        private const string cnstrMouseWheelUp = "120";

        private FormDiagramValue m_formDiagramValue;
        private FormDataInfo2 m_formDataInfo2;

        // Protokoll Abfragetelegramm
        private const int cnPROT_SOF = 0;
        /// <summary>
        /// Fixed byte positions in the query frame, one after another from 0 to 4. Code that builds
        /// or reads the frame by index depends on this order.
        /// </summary>
        private const int cnPROT_ADRESS_INDEX = 1;
        private const int cnPROT_LENGTH = 2;
        private const int cnPROT_Identifier = 3;
        private const int cnPROT_ValNum = 4;

        /// <summary>
        /// Traffic counters. ulong keeps them from wrapping in any realistic run time.
        /// </summary>
        private ulong m_ulSerialOutCounter = 0;
        private ulong m_ulSerialInCounter = 0;
        /// <summary>
        /// All three equal 255, the largest value a byte can hold, so no real byte number can be
        /// above them.
        /// </summary>
        private const byte cnEDIT_PRM_NUM_255 = 255;
        private const byte cnSRC_NODE_NUM_EMPTY = 255;
        private const byte cnSRC_VALUE_EMPTY = 255;
        private FormInfo m_formInfo;
        private TreeNode m_trNodeSelect;

        /// <summary>
        /// Serial line settings: 19200 baud and 8 data bits. The read timeout (400) is twice the
        /// write timeout (200).
        /// </summary>
        private const int BAUD_RATE = 19200;
        private const int READ_TIMEOUT = 400;
        private const int WRITE_TIMEOUT = 200;
        private const int DATA_BITS = 8;
        private const int START_PRM_IDX = 0;
        /// <summary>
        /// Public row count of 50, visible to other classes.
        /// </summary>
        public const int cnNUM_PRM_ROW = 50;
        public const int cnVALUE_PROFILE_ZERO = 0;
        /// <summary>
        /// A negative value, so it cannot be confused with a zero or positive count.
        /// </summary>
        private const int cnErrorInit = -2;
        private const int TOTAL_TREE_NODES_COUNT = 7;
        /// <summary>
        /// 248 is 192 plus 56, the union of IDENTIFIER_MODE_MASK and IDENTIFIER_SUBJECT_MASK.
        /// Masking an identifier with it clears only the low three bits, the ones GET_TRNS_ND
        /// keeps.
        /// </summary>
        private const byte INST_SUB_BITS = 248;
        /// <summary>
        /// Every code from here down to EDIT_RST_DFLT is a multiple of 8, so its low three bits are
        /// clear. Masked with IDENTIFIER_MODE_MASK they fall into four groups: DATA_ codes give 0,
        /// SET_ codes give 64, REQ_ codes give 128 and EDIT_ codes give 192.
        /// </summary>
        private const byte DATA_VAL_PFL = 8;
        private const byte DATA_VAL = 0;
        private const byte DATA_PRM_PFL = 24;
        private const byte DATA_PRM = 16;
        private const byte DATA_SET = 40;
        private const byte SET_VAL_PFL = 72;
        private const byte SET_PRM = 80;
        private const byte SET_RST_DFLT = 120;
        /// <summary>
        /// Each REQ_ code is 128 plus the same subject bits as a DATA_ or SET_ code. For example
        /// REQ_PRM is 144 = 128 + 16, and 16 is DATA_PRM. REQ_RST_DFLT is 184 = 128 + 56, and 56 is
        /// also what SET_RST_DFLT (120) and EDIT_RST_DFLT (248) give under IDENTIFIER_SUBJECT_MASK.
        /// </summary>
        private const byte REQ_VAL = 128;
        private const byte REQ_VAL_PFL = 136;
        private const byte REQ_PRM = 144;
        private const byte REQ_PRM_PFL = 152;
        private const byte REQ_DATA_SET = 168;
        private const byte REQ_RST_DFLT = 184;
        private const byte EDIT_PRM = 208;
        private const byte EDIT_RST_DFLT = 248;
        private const byte GET_TRNS_ND = 7;
        private const int PASS_ENCONDE_KEY = 23205;
        private const byte APLN_NO = 0;
        /// <summary>
        /// Four parameter numbers that follow one another, 13 to 16.
        /// </summary>
        private const int OVER_RANGE_TRSH_PRM_NUM = 13;
        private const int UNDER_RANGE_TRSH_PRM_NUM = 14;
        private const int OVER_FLOW_TRSH_PRM_NUM = 15;
        private const int UNDER_FLOW_TRSH_PRM_NUM = 16;
        private const byte SOFRM = 90;
        private const byte EOFRM = 165;
        /// <summary>
        /// 56 selects bits 3 to 5 and 192 selects bits 6 and 7. Together with the three-bit node
        /// mask they cover a whole byte: 56 + 192 + 7 = 255.
        /// </summary>
        private const byte IDENTIFIER_SUBJECT_MASK = 56;
        private const byte IDENTIFIER_MODE_MASK = 192;
        /// <summary>
        /// Equal to the mode bits of the DATA_ group, 0.
        /// </summary>
        private const byte DATA_FRAME = 0;
        private const int TIME_SCAN_NODES = 500;
        /// <summary>
        /// Only the top bit of a byte, the same value as REQ_VAL.
        /// </summary>
        private const byte cnADV_TEXT = 128;

        private int startSeite;
        private int anzahlSeiten;
        private int seitenNummer;
        private string strPrintText;

        /// <summary>
        /// Port and simulator state, both starting off.
        /// </summary>
        private bool m_bIsPortOpen = false;
        private bool m_bValueSimulator = false;

        /// <summary>
        /// Being readonly, it can be set only in an initializer or a constructor. None is given
        /// here, so it keeps false unless a constructor assigns it.
        /// </summary>
        private readonly bool m_bRadiaoButtonSystem;

        #region UI-Enumeration
        /// <summary>
        /// Starts at Empty until a slider action sets another value.
        /// </summary>
        private EnumIncSlider m_enIncSlider = EnumIncSlider.Empty;
        #endregion UI-Enumeration

        private long timeElapsed;

        #region Controls
        /// <summary>
        /// Designer container for components. It stays null until initialization code creates it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip mnGalviren;
        private System.Windows.Forms.ToolStripMenuItem mnFile;
        private System.Windows.Forms.ToolStripMenuItem mnSavePCSetup;
        private System.Windows.Forms.ToolStripMenuItem mnExit;
        private System.Windows.Forms.ToolStripMenuItem mnHelp;
        private System.Windows.Forms.ToolStripMenuItem mnExtras;
        private System.Windows.Forms.Timer tmGalviren;
        private System.Windows.Forms.ToolStripMenuItem masterResetToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnValueSimulator;
        private System.Windows.Forms.Timer tm_Value;
        private System.Windows.Forms.Timer tm_SelfTransmit;
        private System.Windows.Forms.Timer tm_EditTimeout;
        private System.Windows.Forms.Timer tm_WaitForResponse;
        private System.Windows.Forms.Timer tm_SendFramesInQueue;
        private System.Windows.Forms.PictureBox pbWaiting;
        private System.Windows.Forms.TextBox txtHelp;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonFileOpen;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelTime;
        private System.Windows.Forms.Timer timerStatusBar;
        private System.Windows.Forms.ToolStripButton toolStripButtonFileSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonGeneralReset;
        private System.Windows.Forms.ToolStripButton toolStripButtonValueSimulator;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton toolStripButtonHelp;
        private System.Windows.Forms.ToolStripMenuItem reconnectToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton toolStripButtonReconnect;
        private System.Windows.Forms.ToolStripMenuItem helpTextToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelUserLevel;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelStatus;
        private System.Windows.Forms.ToolStripMenuItem userLevelToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButtonUserLevel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ToolStripMenuItem testToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem testButtonToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem vMPMSpeichernToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem treeSpeichernToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem infoAccessLevelToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem uartInfoToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem vMPMAktuelleInfoToolStripMenuItem1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelUart;
        private UserControlValueDef userControlValueDef_ProcessValue;
        private UserControlValueDef userControlValueDef_SourceValue;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem traceUmschaltenToolStripMenuItem;
        private UserControlParameter userControlParameter1;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem infoToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem snapshootToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripLogFunction;
        private System.Windows.Forms.ToolStripMenuItem logFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem addLogFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem showGraphToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem diagramToolStripMenuItem;
        private System.Windows.Forms.Timer tm_DiagramGraph;
        private System.Windows.Forms.ToolStripButton toolStripButtonDiagram;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripMenuItem exportDiagramFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeDiagramFileToolStripMenuItem;
        private System.Windows.Forms.Timer tm_LogWriteGraph;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripMenuItem exportLogFileDataToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeLogFileDataToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelLogWrite;
        private System.Windows.Forms.ToolStripMenuItem diagramFileToolStripMenuItem;
        private NamespaceUserCtrlTreeView.UserControlTreeView treeViewNew;
        private System.Windows.Forms.Timer tmReconnect;
        private UserControlValueSimulator userControlValueSimulator1;
        private System.Windows.Forms.Timer tmUserControlValueSimulator;
        private System.Windows.Forms.Timer tmScanNode;
        private System.Windows.Forms.ToolStripMenuItem removeEntryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem testDataToolStripMenuItem;
        private System.Windows.Forms.Timer timerGC;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelPower;
        private System.Windows.Forms.Timer tmPower;
        private System.Windows.Forms.ToolStripMenuItem compareParameterDataToolStripMenuItem;
        private System.Windows.Forms.Timer tmUartLog;
        private System.Windows.Forms.ToolStripMenuItem parameterDataToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem shortPrintToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportTxtfileToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exportXmlfileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importXmlfileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripMenuItem pcSetupToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator15;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showDataTableToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator16;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator17;
        private System.Windows.Forms.ToolStripMenuItem detailsPrintToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButtonPrint;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorTestFtdi;
        private System.Windows.Forms.ToolStripMenuItem testFTDIToolStripMenuItem;
        #endregion Controls

        /// <summary>
        /// Moves one node a single step forward in its scan and describes the step. The checks run
        /// in a fixed order: value number 0 missing from the value matrix, then the value count
        /// still 0, then parameter number 0 missing from the parameter matrix, then the parameter
        /// count still 0, then the first empty value number, then the first empty parameter number.
        /// The first check that matches sends its one request with EnumQueueType.Direct and sets
        /// bScan to true. A later level is reached only once every earlier check passes.
        /// </summary>
        private string GetNextNodeInfo(StructNode structNode, out EnumScanEbene enEbene, out bool bScan)
        {
            // Defaults to false. It stays false only in the AllFound case, where nothing was
            // requested.
            bScan = false;
            EnumNodeID enNodeID;
            // NodeNumber
            if (!m_cMatrix.m_classVM.IsData(new StructNodeValueNum(structNode, 0)))
            {
                enEbene = EnumScanEbene.VMDevice;
                // The node ID returned by ScanDeviceData is used only in the message text, next to
                // the node's own M_enNodeID.
                enNodeID = ScanDeviceData("GetNextNodeInfo()", structNode, EnumQueueType.Direct);
                bScan = true;
                return string.Format("Device(VM): {0} = {1}", structNode.M_enNodeID, enNodeID);
            }
            else if (m_classWaiting2.Node[structNode.M_uNode].Values.M_uLength == 0)
            {
                enEbene = EnumScanEbene.VMDeviceLength;
                ScanMaxValueNum(structNode);
                bScan = true;
                return "ValNum-Length: " + structNode.M_enNodeID;
            }
            else if (!m_cMatrix.m_classPM.IsData(new StructNodeParameterNum(structNode, 0)))
            {
                enEbene = EnumScanEbene.PMDevice;
                ScanParameterProfile(new StructNodeParameterNum(structNode, 0), EnumQueueType.Direct);
                bScan = true;
                return "Device(PM): " + structNode.M_enNodeID;
            }
            else if (m_classWaiting2.Node[structNode.M_uNode].Parameters.M_uLength == 0)
            {
                enEbene = EnumScanEbene.PMDeviceLength;
                ScanMaxParameterNum(structNode);
                bScan = true;
                return "ParNum-Length: " + structNode.M_enNodeID;
            }
            else
            {
                // The value count from m_classWaiting2 limits the empty-slot search. For example,
                // with a count of 10 and numbers 3 and 7 still empty, both appear in the message
                // with a count of 2, but only number 3 is requested.
                int nValueLength = m_classWaiting2.Node[structNode.M_uNode].Values.M_uLength;
                StructNodeValueNum[] structNodeValueNumArr = m_cMatrix.m_classVM.GetEmptyNodeNum(structNode, nValueLength);
                if (structNodeValueNumArr.Length > 0)
                {
                    enEbene = EnumScanEbene.VMValueNumEmpty;
                    byte[,] byArrFrameData = null;
                    // ScanValueProfile fills a frame array. That frame is passed to SetFrameData
                    // only when the call returns nonzero; on zero the frame is dropped.
                    if (ScanValueProfile("GetNextNodeInfo(41)", structNodeValueNumArr[0]
                      , out byArrFrameData, EnumQueueType.Direct) != 0)
                        SetFrameData("GetNextNodeInfo(40)", byArrFrameData);
                    bScan = true;
                    return string.Format("ValNum-Empty: {0} ({1})", string.Join(", ", structNodeValueNumArr), structNodeValueNumArr.Length);
                }
                else
                {
                    // Parameter gaps are searched only when no value gap is left, so value numbers
                    // are always finished first.
                    int nParameterLength = m_classWaiting2.Node[structNode.M_uNode].Parameters.M_uLength;
                    StructNodeParameterNum[] structNodeParameterNumArr = m_cMatrix.m_classPM.GetEmptyNodeNum(structNode, nParameterLength);
                    if (structNodeParameterNumArr.Length > 0)
                    {
                        enEbene = EnumScanEbene.VMParameterNumEmpty;
                        ScanParameterProfile(structNodeParameterNumArr[0], EnumQueueType.Direct);
                        bScan = true;
                        return string.Format("ParNum-Empty: {0} ({1})", string.Join(", ", structNodeParameterNumArr), structNodeParameterNumArr.Length);
                    }
                }
                // Reached when neither empty array has any entries. enEbene is AllFound and bScan
                // stays false.
                enEbene = EnumScanEbene.AllFound;
                return "---";
            }
        } // private string GetNextNodeInfo()

        /// <summary>
        /// Same classification as GetNextNodeInfo, in the same order, but it sends no request and
        /// changes no state, so it can be called at any time to read a node's level. The two
        /// methods must keep their order the same, or they will report different levels for the
        /// same node. Every branch overwrites the Empty default, so this overload never returns
        /// Empty.
        /// </summary>
        private string SearchNodeInfo(StructNode structNode, out EnumScanEbene enScanEbene)
        {
            enScanEbene = EnumScanEbene.Empty;
            // NodeNumber
            if (!m_cMatrix.m_classVM.IsData(new StructNodeValueNum(structNode, 0)))
            {
                enScanEbene = EnumScanEbene.VMDevice;
                return "Device(VM): " + structNode.M_enNodeID;
            }
            else if (m_classWaiting2.Node[structNode.M_uNode].Values.M_uLength == 0)
            {
                enScanEbene = EnumScanEbene.VMDeviceLength;
                return "ValNum-Length: " + structNode.M_enNodeID;
            }
            else if (!m_cMatrix.m_classPM.IsData(new StructNodeParameterNum(structNode, 0)))
            {
                enScanEbene = EnumScanEbene.PMDevice;
                return "Device(PM): " + structNode.M_enNodeID;
            }
            else if (m_classWaiting2.Node[structNode.M_uNode].Parameters.M_uLength == 0)
            {
                enScanEbene = EnumScanEbene.PMDeviceLength;
                return "ParNum-Length: " + structNode.M_enNodeID;
            }
            else
            {
                // As in GetNextNodeInfo, the stored count limits the empty-number search, and
                // values are checked before parameters.
                int nValueLength = m_classWaiting2.Node[structNode.M_uNode].Values.M_uLength;
                StructNodeValueNum[] structNodeValueNumArr = m_cMatrix.m_classVM.GetEmptyNodeNum(structNode, nValueLength);
                if (structNodeValueNumArr.Length > 0)
                {
                    enScanEbene = EnumScanEbene.VMValueNumEmpty;
                    return string.Format("ValNum-Empty: {0} ({1})", string.Join(", ", structNodeValueNumArr), structNodeValueNumArr.Length);
                }
                else
                {
                    int nParameterLength = m_classWaiting2.Node[structNode.M_uNode].Parameters.M_uLength;
                    StructNodeParameterNum[] structNodeParameterNumArr = m_cMatrix.m_classPM.GetEmptyNodeNum(structNode
                      , nParameterLength);
                    if (structNodeParameterNumArr.Length > 0)
                    {
                        enScanEbene = EnumScanEbene.VMParameterNumEmpty;
                        return string.Format("ParNum-Empty: {0} ({1})", string.Join(", ", structNodeParameterNumArr), structNodeParameterNumArr.Length);
                    }
                }
                enScanEbene = EnumScanEbene.AllFound;
                return "---";
            }
        } // private string SearchNodeInfo()

        /// <summary>
        /// Builds a level report for each node in cnArrStructNodeScan. The output array has the
        /// same length and order as that array. An empty scan list gives an empty string and a
        /// zero-length array.
        /// </summary>
        private string SearchNodeInfo(out EnumScanEbene[] enScanEbene)
        {
            StringBuilder sb = new StringBuilder();
            int length = cnArrStructNodeScan.Length;
            enScanEbene = new EnumScanEbene[length];
            for (int i = 0; i < length; ++i)
            {
                StructNode structNode = cnArrStructNodeScan[i];
                EnumScanEbene enebene = EnumScanEbene.Empty;
                // Nodes without value number 0 skip the single-node check. Their entry stays Empty
                // and they add no text, whereas the single-node overload would report VMDevice for
                // them.
                if (m_cMatrix.m_classVM.IsData(new StructNodeValueNum(structNode, 0)))
                {
                    // One line per node: the node ID, then the level text in parentheses, ending
                    // with CRLF.
                    sb.AppendFormat("{0};->({1}); \r\n", structNode.M_enNodeID, SearchNodeInfo(structNode, out enebene));
                }
                enScanEbene[i] = enebene;
            }
            return sb.ToString();
        } // private string SearchNodeInfo()
        #region Mein-Design
        // Globale Variables 
        private bool m_bWaitForResponse = false;
        /// <summary>
        /// State for parameter editing and scanning. None of it is initialized here except the edit
        /// status (ENON) and the null handler dg, so each field starts at its type's default.
        /// </summary>
        private DataSet myDataSet;
        private int m_trackValue;
        private uint m_prmDATA;
        private uint m_uEditTimeOut_PrmData;
        private StructNodeParameterNum EditTimeOut_NodeNumber1;
        private StructNode m_NodeNumber;
        private int m_nSELF_TIMED;
        private ResourceManager rm;
        private bool m_bUserLevelChange;
        private EnumParStatus m_editPrmStatus = EnumParStatus.ENON;
        private EventSaveParameterNumAndDataHandler dg = null;
        /// <summary>
        /// Scan-level counter, starting at 0.
        /// </summary>
        private int m_nScanEbenenCounter = 0;
        private int m_nCounterTrace2;
        private int m_nTmScanNodeCounter;
        private int m_nTmScanNodeCounter2;
        private int m_nScanNumber0;
        private int m_nScanNumber1;

        #endregion Mein-Design

        #region DumpTree


        /// <summary>
        /// Counter for tree dumps. It is ulong and starts at 0.
        /// </summary>
        private ulong m_nDumpTreeInfoCounter = 0;

        #endregion

    } // class mdiMPI
} // namespace MPI

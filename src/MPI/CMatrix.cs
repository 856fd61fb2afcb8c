/*
 * Keeps in memory the value profiles and parameter profiles received as fixed-size frames, and
 * turns them into names, paths, tables and display values. ClassVM and ClassPM each hold a
 * three-dimensional byte matrix indexed by node (0..7), entry number and frame byte. A slot counts
 * as filled when its address byte (offset 1) is non-zero, and their Update methods store a frame
 * only when its hex hash differs from the stored slot, then raise the read-once IsChange flag. The
 * ClassTransfer classes decode one frame by fixed byte offsets into typed objects, and the stores
 * rebuild such objects from stored bytes on every lookup. The CMatrix instance methods combine
 * both stores: GetDataSet fills four DataTables, GetFullPath joins names with backslashes, and the
 * CalculatedData overloads scale raw magnitudes, borrowing the source value's scaling when the
 * unit text is "(%)".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml.Linq;
using System.IO;
using CALDAZA;

namespace MPI
{
    /// <summary>
    /// Owns one value store and one parameter store. Its instance methods read both through their
    /// public lookups and never fill them, so frames must be handed to m_classVM.Update and
    /// m_classPM.Update before any lookup here returns data.
    /// </summary>
    public class CMatrix
    {

        #region Static
        public const int cnTextFormatLenShortSize = 10;
        /// <summary>
        /// Unit text marking a value or parameter whose display scaling comes from its source
        /// value. GetShowUnitName and the key-based CalculatedData overloads compare by equality;
        /// the UserControlValueDef overloads and ChangeCalculatedUnit use IndexOf, so any unit
        /// containing it also matches.
        /// </summary>
        public const string cnstrChangeUnit = "(%)";

        /// <summary>
        /// Length of every stored slot and of every decoded frame. Update(byte[]) pads shorter
        /// input with zeros and cuts longer input to this size, and ClassData always reads exactly
        /// this many bytes.
        /// </summary>
        public const int cnSendBuffSize = 263;
        public const int cnRcvBuffSize = 263;
        /// <summary>
        /// Second dimension of the parameter matrix, so parameter numbers 0..254 are addressable
        /// per node; scans and GetEmptyNodeNum cap at this value.
        /// </summary>
        public const int cnParameterNumberSize = 255;
        /// <summary>
        /// Second dimension of the value matrix, so value numbers 0..254 are addressable per node.
        /// </summary>
        public const int cnValueNumberSize = 255;
        public const int cnDeviceNode0 = 0;
        /// <summary>
        /// Number of nodes. Node numbers come from the low three bits of the identifier byte, so
        /// 0..7 covers every value that mask can give.
        /// </summary>
        public const int cnNUM_OF_NODES = 8;
        /// <summary>
        /// Parameter numbers 1 and 2 in a DATA_PRM frame mark counter frames;
        /// ClassParameterCoding_ParameterData sets IsMaxValueCounter and IsMaxParameterCounter from
        /// them.
        /// </summary>
        public const byte cnPRM_MAXVALUE_COUNT = 0x01;
        public const byte cnPRM_MAXPRMS_COUNT = 0x02;
        public const byte GET_TRNS_ND = 0x07;
        public const EnumIdentifierID INST_SUB_BITS = EnumIdentifierID.MASK_INST_SUB_BITS;
        /// <summary>
        /// Frame header offsets shared by every frame type: byte 0 must be 0 for profile frames,
        /// byte 1 is the address (0 means an empty slot), byte 2 the byte count, byte 3 the
        /// identifier with the command in the upper five bits and the destination node in the lower
        /// three.
        /// </summary>
        public const int cnOffSOF = 0;
        public const int cnOffAdress = 1;
        public const int cnOffNumOfByte = 2;
        public const int cnOffIdentifier = 3;

        public static readonly EnumNodeID[] cnenArrNodeID = new EnumNodeID[]{EnumNodeID.Node0,EnumNodeID.Node1,EnumNodeID.Node2,EnumNodeID.Node3,
                                         EnumNodeID.Node4,EnumNodeID.Node5,EnumNodeID.Node6,EnumNodeID.Node7};
        /// <summary>
        /// Nodes listed from 7 down to 0; ConvertMask and GetDataSet walk this array, so their
        /// results list the highest node first.
        /// </summary>
        public static readonly StructNode[] cnArrStructNode = new StructNode[]{new StructNode(7),new StructNode(6),new StructNode(5),new StructNode(4),
                                                        new StructNode(3),new StructNode(2),new StructNode(1),new StructNode(0)};
        /// <summary>
        /// Device slot (value number 0) of each node, again from node 7 down to 0;
        /// ClassVM.GetData(out EnumNodeID[]) returns device masks in this order.
        /// </summary>
        public static readonly StructNodeValueNum[] cnArrStructNodeValueNumDevice = new StructNodeValueNum[]{new StructNodeValueNum(7,0),new StructNodeValueNum(6,0),new StructNodeValueNum(5,0),new StructNodeValueNum(4,0),
                                                       new StructNodeValueNum(3,0),new StructNodeValueNum(2,0),new StructNodeValueNum(1,0),new StructNodeValueNum(0,0)};

        /// <summary>
        /// Byte offsets inside a DATA_VAL_PFL frame. Identifier and DestNode share offset 3 because
        /// the node sits in the low three bits of the identifier byte. UnitBase, UnitRange and
        /// Designator are 16-bit words (high byte first), and the two _Len members are lengths
        /// rather than offsets.
        /// </summary>
        public enum ValPfl : byte
        {
            Adress = 1,
            Identifier = 3,
            DestNode = 3,	   /* destination node */
            ValNum = 4,	   /* value number */
            Access = 5,	   /* access level ->AccessID on User(Control)Level */
            Format = 6,	   /* format describer  -> FormatID > EnumAccessFormatID ist FormatID | AccesID */
            SourceNodeNum = 7,	   /* source node number */
            SourceValNum = 8,	   /* source value number */
            DP = 9,	   /* decimal point position */
            UnitBase = 10,	   /* unit base */
            UnitRange = 12,	   /* unit range */
            UnitName = 14,	   /* beginning of unit name */
            Designator = 19,	   /* index of data designator */
            TextFormat = 21,	   /* bit 7 -> Text lang-Kurz; Anzahl der Zeichen Max2x30=60=0x3c */
            ValueName = 22,	   /* beginning of Value name */	
            UnitName_Len = 5,  /* Len of unit name */
            ValueName_Len = 128,  /* Len of Value name */
        }
        /// <summary>
        /// Byte offsets inside a DATA_PRM_PFL frame. The parameter number at 4 pushes the value
        /// number and the access and format bytes one place further than in ValPfl, and the two
        /// 16-bit borders at 8..11 take the place of the source node and value bytes, so DP, unit
        /// and name start three bytes later.
        /// </summary>
        public enum ParPfl : byte
        {
            Adress = 1,
            Identifier = 3,
            DestNode = 3,		/* destination node */
            ParNum = 4,		/* parameter number */
            ValNum = 5,		/* value number */
            Access = 6,		/* access level */
            Format = 7,		/* format describer */
            Border_PL = 8,		/* parameter lower boarder */
            Border_PU = 10,		/* parameter upper boarder */
            DP = 12,		/* decimal point position */
            UnitBase = 13,		/* unit base */
            UnitRange = 15,		/* unit range */
            UnitName = 17,		/* beginning of unit name */
            Designator = 22,	/* index of device designator */
            TextFormat = 24,	/* bit 7 -> PrmName lang-Kurz;  Anzahl der Zeichen; */
            ParName = 25,	/* beginning of parameter name */
            UnitName_Len = 5,  /* Len of unit name */
            ParameterName_Len = 128,  /* Len of parameter name */
        }
        /// <summary>
        /// Byte offsets inside a DATA_VAL frame: a 16-bit magnitude at 5..6, high byte first, and a
        /// status byte at 7 whose top three bits ClassValueCoding turns into EnumShowStatus.
        /// </summary>
        public enum ValData : byte
        {
            Adress = 1,
            Identifier = 3,
            DstNodeNum = 3,			/* destination node number */
            ValNum = 4,			/* value number */
            ValMag = 5,			/* value magnitude */
            ValStatus = 7,			/* value status sRemoteValueAccess,sSelfTimedDevice,sAutomaticDevice */
        }
        /// <summary>
        /// Byte offsets inside a DATA_PRM frame; Text_SIZE is the largest text length read, not an
        /// offset. The decoder addresses the text-format byte as ParStatus + 1 and the text as
        /// ParStatus + 2, which equal TextFormat and TextName.
        /// </summary>
        public enum ParData : byte
        {
            Adress = 1,
            Identifier = 3,

            ParNum = 4,			/* parameter number */
            ParData = 5,		    /* parameter data */
            ParMag = 7,			/* parameter magnitude */
            ParStatus = 9,			/* parameter status */
            TextFormat = 10,			/* bit 7 -> Text lang-Kurz;  Anzahl der Zeichen; */
            TextName = 11,			/* beginning of parameter name */
            Text_SIZE = 24,   /* Max Size name */
        }

        #endregion

        #region Declarations
        /// <summary>
        /// Value store. The path, name and display methods below read it, and the source-value
        /// lookups for "(%)" units always go through it, for parameters as well as for values.
        /// </summary>
        public CMatrix.ClassVM m_classVM = new CMatrix.ClassVM();
        /// <summary>
        /// Parameter store. Each parameter frame names a value number of the same node, which the
        /// methods below resolve through m_classVM.
        /// </summary>
        public CMatrix.ClassPM m_classPM = new CMatrix.ClassPM();
        #endregion

        #region Methodes
        /// <summary>
        /// Returns the nodes whose M_enNodeID shares at least one bit with the mask, in the 7..0
        /// order of cnArrStructNode. The out array is always assigned; the result is false when no
        /// node matches, and then the array is empty.
        /// </summary>
        public static bool ConvertMask(EnumNodeID enNodeIdMask, out StructNode[] arrStructNode)
        {
            List<StructNode> listStructNode = new List<StructNode>();
            foreach (StructNode structNode in cnArrStructNode)
            {
                if (((byte)structNode.M_enNodeID & (byte)enNodeIdMask) > 0)
                {
                    listStructNode.Add(structNode);
                }
            }
            arrStructNode = listStructNode.ToArray();
            if (listStructNode.Count <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the DataSet twice: a tab-separated text dump to the same name with the extension
        /// changed to .dat, and an XML tree to strFilename itself. Returns true only when both
        /// writes finish; any exception is logged under "CMatrix.Save(DataSet)" and leaves the
        /// result false.
        /// </summary>
        public bool Save1(string strFilename, DataSet ds)
        {
            bool bSucc = false;
            try
            {
                using StreamWriter writer = new StreamWriter(Path.ChangeExtension(strFilename, "dat"));
                XElement xDataSet = new XElement("DataSet");
                foreach (DataTable dTab in ds.Tables)
                {
                    XElement xTable = new XElement("Table");
                    xDataSet.Add(xTable);
                    // The text dump gives each table a heading line, then one line per column with
                    // its type and name, then one line per row.
                    writer.WriteLine("DataTable: " + dTab.TableName);
                    XElement xCol = new XElement("Col");
                    xTable.Add(xCol);
                    foreach (DataColumn dCol in dTab.Columns)
                    {
                        writer.WriteLine("Col:\t" + dCol.DataType.ToString() + "\t" + dCol.ColumnName);
                        xCol.Add(new XElement("Col2", dCol.ColumnName));
                    }
                    // Row elements are added under the Col element, not under Table, so each Table
                    // element holds a single Col that lists the column names followed by all rows.
                    foreach (DataRow dRow in dTab.Rows)
                    {
                        XElement xRow = new XElement("Row");
                        xCol.Add(xRow);
                        for (int nCol = 0; nCol < dTab.Columns.Count; nCol++)
                        {
                            // XElement stores the cell's text form; the text writer gets the same
                            // value and a tab after every cell, the last one included.
                            xRow.Add(new XElement("Row2", dRow[nCol]));
                            writer.Write(dRow[nCol]);
                            writer.Write("\t");
                        }
                        writer.WriteLine();
                    }
                }
                // The XML tree is written in one call at the end, while the text lines were
                // streamed as the loops ran.
                xDataSet.Save(strFilename);
                writer.Flush();
                writer.Close();
                bSucc = true;
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("CMatrix.Save(DataSet)", ex);
            }
            return bSucc;
        }

        public bool Save(string strFilename, DataSet ds)
        {
            bool bSucc = false;
            return bSucc;
        }

        public bool Load(string strFilename, out DataSet ds)
        {
            bool bSucc = false;
            try
            {
                ds = new DataSet();
            }
            catch (Exception ex)
            {
                ds = new DataSet();
                ClassLogFile.TraceException("CMatrix.Load(DataSet)", ex);
            }
            return bSucc;
        }

        /// <summary>
        /// Builds four tables named after EnumNodeTyp members and fills them in one pass over nodes
        /// 7..0. Per node the value numbers are scanned from 0 upward and the scan stops at the
        /// first empty slot, so entries after a gap are not listed; parameter numbers are scanned
        /// the same way. Each row keeps the decoded profile in its Data column, and decode
        /// exceptions from stored frames propagate to the caller.
        /// </summary>
        public DataSet GetDataSet(EnumModeLevel enModulLevel)
        {
            string strTabDevice = EnumNodeTyp.Device.ToString();
            string strTabModule = EnumNodeTyp.Module.ToString();
            string strTabValuePrf = EnumNodeTyp.ValuePrf.ToString();
            string strTabParameterPrf = EnumNodeTyp.ParameterPrf.ToString();
            DataSet dsMatrix = new DataSet();
            CMatrix.ClassTransfer.ClassValueProfile classVP = null;
            CMatrix.ClassTransfer.ClassParameterProfile classPP = null;

            DataTable dTabDevice = dsMatrix.Tables.Add(strTabDevice);
            dTabDevice.Columns.Add(EnumTabDeviceName.StructNodePath.ToString(), typeof(StructNodePath));
            dTabDevice.Columns.Add(EnumTabDeviceName.DeviceMask.ToString(), typeof(EnumNodeID));
            dTabDevice.Columns.Add(EnumTabDeviceName.Name.ToString(), typeof(string));
            dTabDevice.Columns.Add(EnumTabDeviceName.HelpID.ToString(), typeof(int));
            dTabDevice.Columns.Add(EnumTabDeviceName.Data.ToString(), typeof(CMatrix.ClassTransfer.ClassValueProfile));

            DataTable dTabModule = dsMatrix.Tables.Add(strTabModule);
            dTabModule.Columns.Add(EnumTabModuleName.StructNodePath.ToString(), typeof(StructNodePath));
            dTabModule.Columns.Add(EnumTabModuleName.ModuleID.ToString(), typeof(EnumNodeID));
            dTabModule.Columns.Add(EnumTabModuleName.StructNode.ToString(), typeof(StructNode));
            dTabModule.Columns.Add(EnumTabModuleName.Name.ToString(), typeof(string));
            dTabModule.Columns.Add(EnumTabModuleName.HelpID.ToString(), typeof(int));
            dTabModule.Columns.Add(EnumTabModuleName.Data.ToString(), typeof(CMatrix.ClassTransfer.ClassValueProfile));

            DataTable dTabValuePrf = dsMatrix.Tables.Add(strTabValuePrf);
            dTabValuePrf.Columns.Add(EnumTabValuePrfName.StructNodePath.ToString(), typeof(StructNodePath));
            dTabValuePrf.Columns.Add(EnumTabValuePrfName.StructNodeValueNumID.ToString(), typeof(StructNodeValueNum));
            dTabValuePrf.Columns.Add(EnumTabValuePrfName.Name.ToString(), typeof(string));
            dTabValuePrf.Columns.Add(EnumTabValuePrfName.HelpID.ToString(), typeof(int));
            dTabValuePrf.Columns.Add(EnumTabValuePrfName.Data.ToString(), typeof(CMatrix.ClassTransfer.ClassValueProfile));

            DataTable dTabParameterPrf = dsMatrix.Tables.Add(strTabParameterPrf);
            dTabParameterPrf.Columns.Add(EnumTabParameterPrfName.StructNodePath.ToString(), typeof(StructNodePath));
            dTabParameterPrf.Columns.Add(EnumTabParameterPrfName.StructNodeParameterNumID.ToString(), typeof(StructNodeParameterNum));
            dTabParameterPrf.Columns.Add(EnumTabParameterPrfName.ExtendedMenu.ToString(), typeof(bool));
            dTabParameterPrf.Columns.Add(EnumTabParameterPrfName.StructNodeValueNumID.ToString(), typeof(StructNodeValueNum));
            dTabParameterPrf.Columns.Add(EnumTabParameterPrfName.Name.ToString(), typeof(string));
            dTabParameterPrf.Columns.Add(EnumTabParameterPrfName.HelpID.ToString(), typeof(int));
            dTabParameterPrf.Columns.Add(EnumTabParameterPrfName.Data.ToString(), typeof(CMatrix.ClassTransfer.ClassParameterProfile));

            // Node id of the last non-device value seen; when a value from another node appears, a
            // header row for that node's device slot is inserted before its first value row.
            EnumNodeID enLastNodeID = default(EnumNodeID);
            foreach (StructNode structNode in cnArrStructNode)
            {
                for (int nValueNum = 0; nValueNum < cnValueNumberSize; nValueNum++)
                {
                    StructNodeValueNum structNodeValueNum = new StructNodeValueNum(structNode, nValueNum);
                    // ClassVM.GetData fails on an empty slot, which ends the value scan for this
                    // node.
                    if (!m_classVM.GetData(structNodeValueNum, out classVP))
                    {
                        break;
                    }
                    // Value number 0 is the device slot: it yields a Device row when it names a
                    // device and a Module row when it carries a value name, but never a ValuePrf
                    // row.
                    if (classVP.IsDevice)
                    {
                        string strDeviceName;
                        EnumNodeID enDeviceID;
                        int nDeviceHelpCode;
                        // For a device slot the profile keeps the device name in its unit-name
                        // field and the node mask in its DP byte, so one device may claim several
                        // nodes.
                        if (classVP.GetDeviceName(out strDeviceName, out enDeviceID, out nDeviceHelpCode))
                        {
                            DataRow dRowDevice = dTabDevice.Rows.Add();
                            // The device row's path is built from the device mask, not from the
                            // node being scanned.
                            dRowDevice[EnumTabDeviceName.StructNodePath.ToString()] = new StructNodePath(enDeviceID);
                            dRowDevice[EnumTabDeviceName.DeviceMask.ToString()] = enDeviceID;
                            dRowDevice[EnumTabDeviceName.Name.ToString()] = strDeviceName;
                            dRowDevice[EnumTabDeviceName.HelpID.ToString()] = nDeviceHelpCode;
                            dRowDevice[EnumTabDeviceName.Data.ToString()] = classVP;
                        }
                        string strModuleName;
                        int nModuleHelpCode;
                        if (classVP.GetValueName(out strModuleName, out nModuleHelpCode))
                        {
                            DataRow dRowModule = dTabModule.Rows.Add();
                            // The module row uses the node that sent the frame (the identifier's
                            // low bits), which can differ from the devices covered by the mask.
                            dRowModule[EnumTabModuleName.StructNodePath.ToString()] = new StructNodePath(classVP.M_structDestinationNodeValNum.M_structNode);
                            dRowModule[EnumTabModuleName.ModuleID.ToString()] = classVP.M_structDestinationNodeValNum.M_enNodeID;
                            dRowModule[EnumTabModuleName.StructNode.ToString()] = classVP.M_structDestinationNodeValNum.M_structNode;
                            dRowModule[EnumTabModuleName.Name.ToString()] = strModuleName;
                            dRowModule[EnumTabModuleName.HelpID.ToString()] = nModuleHelpCode;
                            dRowModule[EnumTabModuleName.Data.ToString()] = classVP;
                        }
                    }
                    else
                    {
                        // Header row: value 0 of the node, name "(#)", help id 0 and an empty
                        // profile. It is added before the access check, so a node whose values are
                        // all filtered out still gets its header.
                        if (enLastNodeID != classVP.M_structDestinationNodeValNum.M_enNodeID)
                        {
                            enLastNodeID = classVP.M_structDestinationNodeValNum.M_enNodeID;
                            StructNodeValueNum structNodeValueNumDevice = new StructNodeValueNum(classVP.M_structDestinationNodeValNum.M_structNode.M_uNode, 0);
                            DataRow dRowHeader = dTabValuePrf.Rows.Add();
                            dRowHeader[EnumTabValuePrfName.StructNodePath.ToString()] = new StructNodePath(structNodeValueNumDevice);
                            dRowHeader[EnumTabValuePrfName.StructNodeValueNumID.ToString()] = structNodeValueNumDevice;
                            dRowHeader[EnumTabValuePrfName.Name.ToString()] = "(#)";
                            dRowHeader[EnumTabValuePrfName.HelpID.ToString()] = 0;
                            dRowHeader[EnumTabValuePrfName.Data.ToString()] = new CMatrix.ClassTransfer.ClassValueProfile();
                        }
                        // Only values whose access level allows enModulLevel get a row; the
                        // decision is made by a StructAccessID built from the access byte.
                        if (classVP.Check(enModulLevel))
                        {
                            DataRow dRowValue = dTabValuePrf.Rows.Add();
                            dRowValue[EnumTabValuePrfName.StructNodePath.ToString()] = new StructNodePath(classVP.M_structDestinationNodeValNum);
                            dRowValue[EnumTabValuePrfName.StructNodeValueNumID.ToString()] = classVP.M_structDestinationNodeValNum;
                            dRowValue[EnumTabValuePrfName.Name.ToString()] = classVP.M_ValueName;
                            // HelpID receives the designator word (offsets 19..20), not a separate
                            // help number.
                            dRowValue[EnumTabValuePrfName.HelpID.ToString()] = classVP.M_Designator;
                            dRowValue[EnumTabValuePrfName.Data.ToString()] = classVP;
                        }
                    }
                }
                // Parameters of the node are scanned after its values; like the value scan, the
                // loop ends at the first empty parameter slot.
                for (int nParameterNum = 0; nParameterNum < cnParameterNumberSize; nParameterNum++)
                {
                    StructNodeParameterNum structNodeParameterNum = new StructNodeParameterNum(structNode, nParameterNum);
                    if (!m_classPM.GetData(structNodeParameterNum, out classPP))
                    {
                        break;
                    }
                    // Parameters are filtered by their own access byte, independent of the value
                    // they belong to.
                    if (classPP.Check(enModulLevel))
                    {
                        DataRow dRowParameter = dTabParameterPrf.Rows.Add();
                        dRowParameter[EnumTabParameterPrfName.StructNodePath.ToString()] = classPP.M_structNodePath;
                        dRowParameter[EnumTabParameterPrfName.StructNodeParameterNumID.ToString()] = classPP.M_structNodeParameterNum;
                        dRowParameter[EnumTabParameterPrfName.StructNodeValueNumID.ToString()] = classPP.M_structNodeValueNum;
                        dRowParameter[EnumTabParameterPrfName.ExtendedMenu.ToString()] = classPP.IsExtendedMenu;
                        dRowParameter[EnumTabParameterPrfName.Name.ToString()] = classPP.M_strParameterName;
                        dRowParameter[EnumTabParameterPrfName.HelpID.ToString()] = classPP.M_Designator;
                        dRowParameter[EnumTabParameterPrfName.Data.ToString()] = classPP;
                    }
                }
            }
            // The Data column holds ClassParameterProfile objects, so DefaultView sorts with their
            // CompareTo: by value key, then non-extended before extended, then parameter key, then
            // frame hash. Only views of the table see this order; Rows stay in insertion order.
            string strSort = string.Format("{0} ASC", EnumTabParameterPrfName.Data.ToString());
            dTabParameterPrf.DefaultView.Sort = strSort;
            return dsMatrix;
        }

        /// <summary>
        /// Succeeds only when the parameter slot holds data. The path combines the parameter key
        /// with the value number stored in that parameter's frame at ParPfl.ValNum, so the path
        /// names the value the parameter belongs to.
        /// </summary>
        public bool GetData(StructNodeParameterNum structNodeParameterNum, out StructNodePath structNodePath)
        {
            if (m_classPM.IsData(structNodeParameterNum))
            {
                byte uValueNumber = m_classPM.GetValueNum(structNodeParameterNum);
                structNodePath = new StructNodePath(structNodeParameterNum, uValueNumber);
                return true;
            }
            structNodePath = default(StructNodePath);
            return false;
        }
        /// <summary>
        /// Same lookup, with the display text from GetFullPath stored next to the path in a
        /// StructNodePath2.
        /// </summary>
        public bool GetData(StructNodeParameterNum structNodeParameterNum, out StructNodePath2 structNodePath2)
        {
            StructNodePath structNodePath;
            if (GetData(structNodeParameterNum, out structNodePath))
            {
                string strFullPath = GetFullPath(structNodePath);
                structNodePath2 = new StructNodePath2(structNodePath, strFullPath);
                return true;
            }
            structNodePath2 = default(StructNodePath2);
            return false;
        }
        /// <summary>
        /// A value key needs no extra lookup: when the slot holds data the path is built from the
        /// key itself.
        /// </summary>
        public bool GetData(StructNodeValueNum structNodeValueNum, out StructNodePath structNodePath)
        {
            if (m_classVM.IsData(structNodeValueNum))
            {
                structNodePath = new StructNodePath(structNodeValueNum);
                return true;
            }
            structNodePath = default(StructNodePath);
            return false;
        }
        /// <summary>
        /// Value counterpart of the StructNodePath2 overload above; the text is empty when the path
        /// has too few levels for GetFullPath.
        /// </summary>
        public bool GetData(StructNodeValueNum structNodeValueNum, out StructNodePath2 structNodePath2)
        {
            StructNodePath structNodePath;
            if (GetData(structNodeValueNum, out structNodePath))
            {
                string strFullPath = GetFullPath(structNodePath);
                structNodePath2 = new StructNodePath2(structNodePath, strFullPath);
                return true;
            }
            structNodePath2 = default(StructNodePath2);
            return false;
        }

        /// <summary>
        /// Drops the help code of the full overload.
        /// </summary>
        public bool GetDeviceName(StructNodeValueNum structNodeValueNum, out string strDeviceName)
        {
            int nHelpCode = 0;
            return GetDeviceName(structNodeValueNum, out strDeviceName, out nHelpCode);
        }
        /// <summary>
        /// First asks the value store directly, which succeeds only for a device slot. When that
        /// yields no name, nodes 0..7 are searched for a device slot whose DP byte, read as a node
        /// mask, shares a bit with the key's node id; the first such device supplies the name and
        /// help code and the result is true. Otherwise the result of the direct lookup is returned
        /// unchanged.
        /// </summary>
        public bool GetDeviceName(StructNodeValueNum structNodeValueNum, out string strDeviceName, out int nHelpCode)
        {
            EnumNodeID enDeviceMask;
            bool bSucc = m_classVM.GetDeviceName(structNodeValueNum, out strDeviceName, out enDeviceMask, out nHelpCode);
            if (string.IsNullOrEmpty(strDeviceName))
            {
                EnumNodeID enNodeID = structNodeValueNum.M_enNodeID;
                // Search order is node 0 upward, so with overlapping masks the lowest-numbered
                // device slot wins.
                for (byte uNodeNumber = 0; uNodeNumber < cnNUM_OF_NODES; uNodeNumber++)
                {
                    StructNodeValueNum structNodeValueNumDevice = new StructNodeValueNum(uNodeNumber, 0);
                    if (m_classVM.IsData(structNodeValueNumDevice))
                    {
                        // The DP byte of a device slot is reused as its node mask, which is what
                        // lets a device claim other nodes.
                        EnumNodeID enDevice = (EnumNodeID)m_classVM.GetDP(structNodeValueNumDevice);
                        if (((byte)enNodeID & (byte)enDevice) > 0)
                        {
                            // The result of this second lookup is not inspected; true is returned
                            // as soon as a mask matches.
                            m_classVM.GetDeviceName(structNodeValueNumDevice, out strDeviceName, out enDeviceMask, out nHelpCode);
                            return true;
                        }
                    }
                }
            }
            return bSucc;
        }

        /// <summary>
        /// Builds a backslash-separated path from as many levels as the path reports. Level 2 or
        /// more gives "Device\Module" from value 0 of the node; level 3 or more adds the value name
        /// unless the path is a device path; level 4 or more adds the parameter name. Each part is
        /// added only when its slot holds data. Example: level 4 for node 2, value 5, parameter 7
        /// gives "Dev\Mod\ValName\ParName", while an empty path, a level below 2 or a node without
        /// a device slot gives "".
        /// </summary>
        public string GetFullPath(StructNodePath structNodePath)
        {
            string strPath = "";
            if (!structNodePath.IsEmpty)
            {
                StructNodePath.EnumDataLevel enDataLevel = structNodePath.EnDataLevel;
                if ((int)enDataLevel >= 2)
                {
                    StructNodeValueNum structNodeValueNum = new StructNodeValueNum(structNodePath.M_uNodeNum, 0);
                    if (m_classVM.IsData(structNodeValueNum))
                    {
                        string strDeviceName;
                        // The device name may come from another node's device slot through the
                        // mask search in GetDeviceName; the module name always comes from value 0
                        // of this node.
                        GetDeviceName(structNodeValueNum, out strDeviceName);
                        string strModuleName;
                        int nHelpCode;
                        // A failed name lookup leaves an empty module part, so the path then ends
                        // in a bare backslash after the device name.
                        m_classVM.GetValueName(structNodeValueNum, out strModuleName, out nHelpCode);
                        strPath = strPath + strDeviceName + "\\" + strModuleName;
                        if ((int)enDataLevel >= 3 && !structNodePath.IsDevice)
                        {
                            structNodeValueNum = new StructNodeValueNum(structNodePath.M_uNodeNum, structNodePath.M_uValueNum);
                            if (m_classVM.IsData(structNodeValueNum))
                            {
                                string strValueName;
                                // Value 0 is written as "(#)", the same text GetDataSet uses for
                                // its header rows.
                                if (structNodeValueNum.IsDevice)
                                {
                                    strValueName = "(#)";
                                }
                                else
                                {
                                    m_classVM.GetValueName(structNodeValueNum, out strValueName, out nHelpCode);
                                }
                                strPath = strPath + "\\" + strValueName;
                                if ((int)enDataLevel >= 4)
                                {
                                    StructNodeParameterNum structNodeParameterNum = new StructNodeParameterNum(structNodePath.M_uNodeNum, structNodePath.M_uParameterNum);
                                    // A missing parameter slot leaves the path at the value level,
                                    // without a trailing separator.
                                    if (m_classPM.IsData(structNodeParameterNum))
                                    {
                                        string strParameterName;
                                        m_classPM.GetParameterName(structNodeParameterNum, out strParameterName);
                                        strPath = strPath + "\\" + strParameterName;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return strPath;
        }
        /// <summary>
        /// Resolves the owning value number through the parameter slot first; an unknown parameter
        /// gives "".
        /// </summary>
        public string GetFullPath(StructNodeParameterNum structNodeParameterNum)
        {
            StructNodePath structNodePath;
            if (GetData(structNodeParameterNum, out structNodePath))
            {
                return GetFullPath(structNodePath);
            }
            return "";
        }
        /// <summary>
        /// An empty key returns "" before the value store is read.
        /// </summary>
        public string GetFullPath(StructNodeValueNum structNodeValueNum)
        {
            StructNodePath structNodePath;
            if (!structNodeValueNum.IsEmpty && GetData(structNodeValueNum, out structNodePath))
            {
                return GetFullPath(structNodePath);
            }
            return "";
        }

        /// <summary>
        /// Reads the designator word (offsets 19..20, high byte first) of value 0 of the node; the
        /// result is 0 and false when the node has no device slot. The other two overloads only
        /// take the node out of their key.
        /// </summary>
        public bool GetModuleDesignator(StructNode structNode, out int nModuleDesignator)
        {
            StructNodeValueNum structNodeValueNum = new StructNodeValueNum(structNode, 0);
            if (m_classVM.IsData(structNodeValueNum))
            {
                nModuleDesignator = m_classVM.GetHelpCode(structNodeValueNum);
                return true;
            }
            nModuleDesignator = 0;
            return false;
        }
        public bool GetModuleDesignator(StructNodeValueNum structNodeValueNum, out int nModuleDesignator)
        {
            return GetModuleDesignator(structNodeValueNum.M_structNode, out nModuleDesignator);
        }
        public bool GetModuleDesignator(StructNodeParameterNum structNodeParameterNum, out int nModuleDesignator)
        {
            return GetModuleDesignator(structNodeParameterNum.M_structNode, out nModuleDesignator);
        }

        /// <summary>
        /// Maps the device slot (value 0) of each node to its device and module names. A node whose
        /// slot names a device is added directly when it also carries a module name. A node whose
        /// slot has only a module name is first held back with device "???" and then added under
        /// the first named device whose mask shares a bit with the node's id; without such a device
        /// it is left out of the result.
        /// </summary>
        public void GetData(out Dictionary<StructNodeValueNum, CMatrix.StructDeviceInfo> dicNodeValueDevice)
        {
            Dictionary<EnumNodeID, string> dicDevice = new Dictionary<EnumNodeID, string>();
            Dictionary<StructNodeValueNum, string> dicModule = new Dictionary<StructNodeValueNum, string>();
            Dictionary<StructNodeValueNum, CMatrix.StructDeviceInfo> dicDeviceInfo = new Dictionary<StructNodeValueNum, CMatrix.StructDeviceInfo>();
            List<CMatrix.StructDeviceInfo> listWithoutDevice = new List<CMatrix.StructDeviceInfo>();
            for (byte uNodeNumber = 0; uNodeNumber < cnNUM_OF_NODES; uNodeNumber++)
            {
                StructNodeValueNum structNodeValueNumDevice = new StructNodeValueNum(uNodeNumber, 0);
                string strDeviceName;
                EnumNodeID enDeviceMask;
                int nHelpCode = 0;
                string strModuleName;
                if (m_classVM.GetDeviceName(structNodeValueNumDevice, out strDeviceName, out enDeviceMask, out nHelpCode))
                {
                    // Devices are keyed by their mask, so two nodes with the same mask keep only
                    // the name seen last.
                    dicDevice[enDeviceMask] = strDeviceName;
                    if (m_classVM.GetValueName(structNodeValueNumDevice, out strModuleName, out nHelpCode))
                    {
                        dicModule[structNodeValueNumDevice] = strModuleName;
                        dicDeviceInfo[structNodeValueNumDevice] = new CMatrix.StructDeviceInfo(structNodeValueNumDevice, strDeviceName, strModuleName);
                    }
                }
                else if (m_classVM.GetValueName(structNodeValueNumDevice, out strModuleName, out nHelpCode))
                {
                    // Placeholder only; held-back entries are written to the result with the
                    // matched device's name, never with this text.
                    strDeviceName = "???";
                    listWithoutDevice.Add(new CMatrix.StructDeviceInfo(structNodeValueNumDevice, strDeviceName, strModuleName));
                }
            }
            for (int i = 0; i < listWithoutDevice.Count; i++)
            {
                // Enumeration order of the dictionary decides which device is taken when several
                // masks overlap the node; the first match ends the search.
                foreach (KeyValuePair<EnumNodeID, string> kvDevice in dicDevice)
                {
                    if (((byte)kvDevice.Key & (byte)listWithoutDevice[i].M_structNodeValueDevice.M_enNodeID) > 0)
                    {
                        StructNodeValueNum structNodeValueDevice = listWithoutDevice[i].M_structNodeValueDevice;
                        string strModule = listWithoutDevice[i].M_strModule;
                        dicDeviceInfo[structNodeValueDevice] = new CMatrix.StructDeviceInfo(structNodeValueDevice, kvDevice.Value, strModule);
                        break;
                    }
                }
            }
            dicNodeValueDevice = dicDeviceInfo;
        }

        /// <summary>
        /// Sets strUnitName only on success and otherwise leaves the caller's text untouched. Keys
        /// that are not value numbers, or slots without a unit, give false. For a unit of exactly
        /// "(%)" the unit of the source value replaces it when the source is a value number with a
        /// non-empty unit; otherwise "(%)" itself is returned with true.
        /// </summary>
        public bool GetShowUnitName(StructNodeValueNum structNodeValueNum, ref string strUnitName)
        {
            bool bSucc = false;
            if (structNodeValueNum.IsValueNum)
            {
                string strUnit = m_classVM.GetUnitName(structNodeValueNum);
                if (!string.IsNullOrEmpty(strUnit))
                {
                    strUnitName = strUnit;
                    bSucc = true;
                    StructNodeValueNum structNodeValueNumSrc;
                    if (strUnit == cnstrChangeUnit && m_classVM.GetSourceNodeNum(structNodeValueNum, out structNodeValueNumSrc) && structNodeValueNumSrc.IsValueNum)
                    {
                        string strSrcUnit = m_classVM.GetUnitName(structNodeValueNumSrc);
                        if (!string.IsNullOrEmpty(strSrcUnit))
                        {
                            strUnitName = strSrcUnit;
                            bSucc = true;
                        }
                    }
                }
            }
            return bSucc;
        }

        /// <summary>
        /// Converts a raw magnitude to display data using the value's DP and unit range/base. Value
        /// number 0 gets an empty unit. When the unit is exactly "(%)" and the non-empty source key
        /// is found, the source's DP, range/base and unit replace the value's own, the unit again
        /// being empty for a source at value 0. False when the value slot is empty.
        /// </summary>
        public bool CalculatedData(StructNodeValueNum structNodeValueNum, uint uValueMag, out StructShowData structShowData)
        {
            CMatrix.ClassTransfer.ClassValueProfile classVP = null;
            structShowData = default(StructShowData);
            if (m_classVM.GetData(structNodeValueNum, out classVP))
            {
                ClassDP classDP = classVP.M_classDP;
                ClassUnitRangeBase classUnitRangeBase = classVP.M_classUnitRangeBase;
                string strUnit = structNodeValueNum.M_uValNum == 0 ? "" : classVP.M_strUnitName;
                // The test reads the profile's unit, so it is made even for value 0, whose
                // displayed unit was already emptied above.
                if (classVP.M_strUnitName.CompareTo(cnstrChangeUnit) == 0)
                {
                    StructNodeValueNum structNodeValueNumSrc = classVP.M_structSourceNodeValNum;
                    if (!structNodeValueNumSrc.IsEmpty)
                    {
                        CMatrix.ClassTransfer.ClassValueProfile classVPSrc = null;
                        if (m_classVM.GetData(structNodeValueNumSrc, out classVPSrc))
                        {
                            classDP = classVPSrc.M_classDP;
                            classUnitRangeBase = classVPSrc.M_classUnitRangeBase;
                            strUnit = structNodeValueNumSrc.M_uValNum == 0 ? "" : classVPSrc.M_strUnitName;
                        }
                    }
                }
                return ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP, uValueMag, classUnitRangeBase, out structShowData, strUnit);
            }
            return false;
        }
        /// <summary>
        /// Overload for callers that do not need the DP and range/base that were used.
        /// </summary>
        public bool CalculatedData(CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding, out StructShowData structShowData)
        {
            ClassDP classDP;
            ClassUnitRangeBase classUnitRangeBase;
            return CalculatedData(classParameterCoding, out structShowData, out classDP, out classUnitRangeBase);
        }
        /// <summary>
        /// For text-list parameters the display data is the frame's own text, trimmed, with no unit
        /// and no scaling; classDP and classUnitRangeBase then keep their initial values, a DP of 0
        /// and an empty range/base. Other parameters use their own DP, range/base and unit,
        /// replaced by those of the source of their owning value when the unit is exactly "(%)".
        /// The DP and range/base actually used are handed back; exceptions are logged and give
        /// false.
        /// </summary>
        public bool CalculatedData(CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding, out StructShowData structShowData, out ClassDP classDP, out ClassUnitRangeBase classUnitRangeBase)
        {
            CMatrix.ClassTransfer.ClassParameterProfile classPP = null;
            // The magnitude word from the DATA_PRM frame (offsets 7..8) is what gets scaled, not
            // the data word.
            uint uParMag = classParameterCoding.M_uParMag;
            bool bSucc = false;
            structShowData = default(StructShowData);
            classDP = new ClassDP(0);
            classUnitRangeBase = new ClassUnitRangeBase();
            try
            {
                if (m_classPM.GetData(classParameterCoding.M_structNodeParameterNum, out classPP))
                {
                    if (classPP.M_structFormatID.IsTextList)
                    {
                        structShowData = new StructShowData(classParameterCoding.M_strValueText.Trim(), "");
                        bSucc = true;
                    }
                    else
                    {
                        classDP = classPP.M_classDP;
                        classUnitRangeBase = classPP.M_classUnitRangeBase;
                        string strUnit = classPP.M_strUnitName;
                        if (classPP.M_strUnitName.CompareTo(cnstrChangeUnit) == 0)
                        {
                            StructNodeValueNum structNodeValueNumSrc;
                            // The source is found via the value the parameter belongs to (same
                            // node, ParPfl.ValNum), using the source bytes stored in that value's
                            // slot.
                            if (m_classVM.GetSrcNodeValueNum(classPP.M_structNodeValueNum, out structNodeValueNumSrc) && !structNodeValueNumSrc.IsEmpty)
                            {
                                CMatrix.ClassTransfer.ClassValueProfile classVPSrc = null;
                                if (m_classVM.GetData(structNodeValueNumSrc, out classVPSrc))
                                {
                                    classDP = classVPSrc.M_classDP;
                                    classUnitRangeBase = classVPSrc.M_classUnitRangeBase;
                                    strUnit = classVPSrc.M_strUnitName;
                                }
                            }
                        }
                        bSucc = ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP, uParMag, classUnitRangeBase, out structShowData, strUnit);
                    }
                }
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("ClassMatrix.CalculatedData(55)", ex);
            }
            return bSucc;
        }
        /// <summary>
        /// Same scaling for a raw parameter magnitude given by key, without the text-list branch,
        /// so a text-list parameter is scaled like a number here. Exceptions are logged and give
        /// false.
        /// </summary>
        public bool CalculatedData(StructNodeParameterNum structNodeParameterNum, uint uParMag, out StructShowData structShowData)
        {
            CMatrix.ClassTransfer.ClassParameterProfile classPP = null;
            structShowData = default(StructShowData);
            try
            {
                if (m_classPM.GetData(structNodeParameterNum, out classPP))
                {
                    ClassDP classDP = classPP.M_classDP;
                    ClassUnitRangeBase classUnitRangeBase = classPP.M_classUnitRangeBase;
                    string strUnit = classPP.M_strUnitName;
                    if (classPP.M_strUnitName.CompareTo(cnstrChangeUnit) == 0)
                    {
                        StructNodeValueNum structNodeValueNumSrc;
                        if (m_classVM.GetSrcNodeValueNum(classPP.M_structNodeValueNum, out structNodeValueNumSrc) && !structNodeValueNumSrc.IsEmpty)
                        {
                            CMatrix.ClassTransfer.ClassValueProfile classVPSrc = null;
                            if (m_classVM.GetData(structNodeValueNumSrc, out classVPSrc))
                            {
                                classDP = classVPSrc.M_classDP;
                                classUnitRangeBase = classVPSrc.M_classUnitRangeBase;
                                strUnit = classVPSrc.M_strUnitName;
                            }
                        }
                    }
                    return ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP, uParMag, classUnitRangeBase, out structShowData, strUnit);
                }
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("ClassMatrix.CalculatedData(55)", ex);
            }
            return false;
        }
        /// <summary>
        /// Fills a value display control from a received DATA_VAL frame. The result is true
        /// whenever the value profile exists, even when the user level is too low; in that case the
        /// control is cleared instead of filled. Any unit containing "(%)" switches to the source
        /// value's DP, range/base and unit when the source slot is found.
        /// </summary>
        public bool CalculatedData(CMatrix.ClassTransfer.ClassValueCoding classValueCoding_Frame, EnumModeLevel enUserLevel, ref UserControlValueDef userControlValueDef)
        {
            bool bSucc = false;
            CMatrix.ClassTransfer.ClassValueProfile classVP = null;
            if (m_classVM.GetData(classValueCoding_Frame.M_structNodeValueNum, out classVP))
            {
                bSucc = true;
                if (classVP.M_structAccessID.Check(enUserLevel))
                {
                    // The magnitude is the unsigned word from the frame (0..65535), converted to
                    // double before scaling.
                    double dValue = Convert.ToDouble(classValueCoding_Frame.M_uValueMag);
                    ClassDP classDP = classVP.M_classDP;
                    ClassUnitRangeBase classUnitRangeBase = classVP.M_classUnitRangeBase;
                    string strUnit = classVP.M_strUnitName;
                    if (classVP.M_strUnitName.IndexOf(cnstrChangeUnit) != -1)
                    {
                        CMatrix.ClassTransfer.ClassValueProfile classVPSrc;
                        if (m_classVM.GetData(classVP.M_structSourceNodeValNum, out classVPSrc))
                        {
                            classDP = classVPSrc.M_classDP;
                            classUnitRangeBase = classVPSrc.M_classUnitRangeBase;
                            strUnit = classVPSrc.M_strUnitName;
                        }
                    }
                    // The DP supplies a numeric format string; when it is empty the default double
                    // formatting is used.
                    string strFormat = classDP.GetUnitString();
                    if (strFormat != "")
                    {
                        userControlValueDef.M_strValue = ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP, dValue, classUnitRangeBase, EnumRound.Round).ToString(strFormat);
                    }
                    else
                    {
                        userControlValueDef.M_strValue = ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP, dValue, classUnitRangeBase, EnumRound.Round).ToString();
                    }
                    // The frame itself is kept as the control's Tag, together with the node/value
                    // key in the info text.
                    userControlValueDef.Tag = classValueCoding_Frame;
                    userControlValueDef.M_strName = classVP.M_ValueName;
                    userControlValueDef.M_strUnit = strUnit;
                    userControlValueDef.M_strInfo = string.Format("VM(a): {0}", classValueCoding_Frame.M_structNodeValueNum);
                    userControlValueDef.M_enShowStatus = classValueCoding_Frame.M_enValueStatus;
                }
                else
                {
                    userControlValueDef.Clear("ClassMatrix.CalculatedData(11)", false);
                }
            }
            return bSucc;
        }
        /// <summary>
        /// Same calculation for a key and a raw magnitude, returned as a StructUserCtrlData. When
        /// the profile exists but the level is too low the result is true with the placeholder data
        /// created at the start; it is false only when the slot is empty.
        /// </summary>
        public bool CalculatedData(StructNodeValueNum structNodeValueNum, ushort uValueMag, EnumModeLevel enUserLevel, out UserControlValueDef.StructUserCtrlData structUserCtrlData)
        {
            bool bSucc = false;
            CMatrix.ClassTransfer.ClassValueProfile classVP = null;
            structUserCtrlData = new UserControlValueDef.StructUserCtrlData("CalculatedData(0)" + structNodeValueNum.ToString());
            if (m_classVM.GetData(structNodeValueNum, out classVP))
            {
                bSucc = true;
                if (classVP.M_structAccessID.Check(enUserLevel))
                {
                    double dValue = Convert.ToDouble(uValueMag);
                    ClassDP classDP = classVP.M_classDP;
                    ClassUnitRangeBase classUnitRangeBase = classVP.M_classUnitRangeBase;
                    string strUnit = classVP.M_strUnitName;
                    if (classVP.M_strUnitName.IndexOf(cnstrChangeUnit) != -1)
                    {
                        CMatrix.ClassTransfer.ClassValueProfile classVPSrc;
                        if (m_classVM.GetData(classVP.M_structSourceNodeValNum, out classVPSrc))
                        {
                            classDP = classVPSrc.M_classDP;
                            classUnitRangeBase = classVPSrc.M_classUnitRangeBase;
                            strUnit = classVPSrc.M_strUnitName;
                        }
                    }
                    string strValue = "";
                    string strFormat = classDP.GetUnitString();
                    if (strFormat != "")
                    {
                        double dShowValue = ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP, dValue, classUnitRangeBase, EnumRound.Round);
                        strValue = dShowValue.ToString(strFormat);
                    }
                    else
                    {
                        strValue = ClassGlobalFunction.CalculateValuePrmDataToDisplay(classDP, dValue, classUnitRangeBase, EnumRound.Round).ToString();
                    }
                    string strName = classVP.M_ValueName;
                    string strInfo = string.Format("VM(a): {0}", structNodeValueNum);
                    // The info text records which overload produced the data and the node/value
                    // key.
                    structUserCtrlData = new UserControlValueDef.StructUserCtrlData("CalculatedData(1)" + strInfo, strName, strUnit, strValue);
                }
            }
            return bSucc;
        }

        /// <summary>
        /// Forwards with the parameter key of the received frame.
        /// </summary>
        public bool ChangeCalculatedUnit(CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding, ref string strUnit, ref ClassDP classDP, ref ClassUnitRangeBase classUnitRangeBase)
        {
            return ChangeCalculatedUnit(classParameterCoding.M_structNodeParameterNum, ref strUnit, ref classDP, ref classUnitRangeBase);
        }
        /// <summary>
        /// Acts only when strUnit contains "(%)". It then looks up the parameter profile and the
        /// value profile it belongs to; if that value names a source that is found, the source's
        /// unit, DP and range/base are written back, otherwise the parameter's own. Both cases
        /// return true. False, with the ref arguments untouched, when strUnit is empty or lacks
        /// "(%)" or either profile is missing.
        /// </summary>
        public bool ChangeCalculatedUnit(StructNodeParameterNum structNodeParameterNum, ref string strUnit, ref ClassDP classDP, ref ClassUnitRangeBase classUnitRangeBase)
        {
            bool bSucc = false;
            if (!string.IsNullOrEmpty(strUnit) && strUnit.IndexOf(cnstrChangeUnit) != -1)
            {
                CMatrix.ClassTransfer.ClassParameterProfile classPP = null;
                CMatrix.ClassTransfer.ClassValueProfile classVP = null;
                CMatrix.ClassTransfer.ClassValueProfile classVPSrc = null;
                if (m_classPM.GetData(structNodeParameterNum, out classPP) && m_classVM.GetData(classPP, out classVP))
                {
                    if (!classVP.M_structSourceNodeValNum.IsEmpty && m_classVM.GetData(classVP.M_structSourceNodeValNum, out classVPSrc))
                    {
                        strUnit = classVPSrc.M_strUnitName;
                        classDP = classVPSrc.M_classDP;
                        classUnitRangeBase = classVPSrc.M_classUnitRangeBase;
                        return true;
                    }
                    strUnit = classPP.M_strUnitName;
                    classDP = classPP.M_classDP;
                    classUnitRangeBase = classPP.M_classUnitRangeBase;
                    return true;
                }
            }
            return bSucc;
        }
        #endregion

        #region SubClass ClassConvertDS
        /// <summary>
        /// Turns DataTables back into typed structs.
        /// </summary>
        public static class ClassConvertDS
        {

            /// <summary>
            /// Table and column names come from EnumNodeTyp and EnumTabPrmDataListName member
            /// names, so renaming those members changes the names expected here.
            /// </summary>
            public class ClassTabPrmData
            {
                #region Static
                public static readonly string cnstrTabPrmData = EnumNodeTyp.ParameterData.ToString();
                public static readonly string cnstrRowStructNodePath = EnumTabPrmDataListName.StructNodePath.ToString();
                public static readonly string cnstrRowStructNodeParameterNum = EnumTabPrmDataListName.StructNodeParameterNum.ToString();
                public static readonly string cnstrRowClassParameterCoding_ParameterData = EnumTabPrmDataListName.ClassParameterCoding_ParameterData.ToString();
                public static readonly string cnstrRowClassDP = EnumTabPrmDataListName.ClassDP2.ToString();
                public static readonly string cnstrRowClassUnitRangeBase = EnumTabPrmDataListName.ClassUnitRangeBase2.ToString();
                public static readonly string cnstrRowShowPrnData = EnumTabPrmDataListName.ShowPrnData.ToString();
                public static readonly string cnstrRowShowDefPrnData = EnumTabPrmDataListName.ShowDefPrnData.ToString();
                public static readonly string cnstrRowShowListPrnData = EnumTabPrmDataListName.ShowListPrnData.ToString();


                /// <summary>
                /// One row of the parameter-data table in typed form; the last five fields get
                /// defaults when a cell does not hold the expected type.
                /// </summary>
                public struct StructTabPrmData
                {
                    public StructNodePath m_structNodePath;
                    public StructNodeParameterNum m_structNodeParameterNum;
                    public ClassTransfer.ClassParameterCoding_ParameterData m_classParameterCoding_ParameterData;
                    public ClassDP m_classDP2;
                    public ClassUnitRangeBase m_classUnitRangeBase2;

                    public StructShowData m_showPrnData;
                    public StructShowData m_showDefPrnData;
                    public StructShowData[] m_showListPrnData;
                }

                /// <summary>
                /// Returns an empty array unless the table is named after
                /// EnumNodeTyp.ParameterData. The first three columns are cast directly, so a cell
                /// of another type or DBNull throws InvalidCastException; the other five are
                /// type-tested and replaced by new ClassDP(0), a new ClassUnitRangeBase, an empty
                /// StructShowData or an empty array when the cell does not match, for example when
                /// it holds DBNull.
                /// </summary>
                public static StructTabPrmData[] ConvertToPrmData(DataTable dTab)
                {
                    List<StructTabPrmData> listTabPrmData = new List<StructTabPrmData>();
                    if (dTab.TableName == cnstrTabPrmData)
                    {
                        object objCell;
                        StructTabPrmData structTabPrmData;
                        foreach (DataRow dRow in dTab.Rows)
                        {
                            structTabPrmData = new StructTabPrmData();
                            structTabPrmData.m_structNodePath = (StructNodePath)dRow[cnstrRowStructNodePath];
                            structTabPrmData.m_structNodeParameterNum = (StructNodeParameterNum)dRow[cnstrRowStructNodeParameterNum];
                            structTabPrmData.m_classParameterCoding_ParameterData = (ClassTransfer.ClassParameterCoding_ParameterData)dRow[cnstrRowClassParameterCoding_ParameterData];

                            objCell = dRow[cnstrRowClassDP];
                            if (objCell is ClassDP)
                            {
                                structTabPrmData.m_classDP2 = (ClassDP)objCell;
                            }
                            else
                            {
                                structTabPrmData.m_classDP2 = new ClassDP(0);
                            }

                            objCell = dRow[cnstrRowClassUnitRangeBase];
                            if (objCell is ClassUnitRangeBase)
                            {
                                structTabPrmData.m_classUnitRangeBase2 = (ClassUnitRangeBase)objCell;
                            }
                            else
                            {
                                structTabPrmData.m_classUnitRangeBase2 = new ClassUnitRangeBase();
                            }

                            objCell = dRow[cnstrRowShowPrnData];
                            if (objCell is StructShowData)
                            {
                                structTabPrmData.m_showPrnData = (StructShowData)objCell;
                            }
                            else
                            {
                                structTabPrmData.m_showPrnData = new StructShowData();
                            }

                            objCell = dRow[cnstrRowShowDefPrnData];
                            if (objCell is StructShowData)
                            {
                                structTabPrmData.m_showDefPrnData = (StructShowData)objCell;
                            }
                            else
                            {
                                structTabPrmData.m_showDefPrnData = new StructShowData();
                            }

                            objCell = dRow[cnstrRowShowListPrnData];
                            if (objCell is StructShowData[])
                            {
                                structTabPrmData.m_showListPrnData = (StructShowData[])dRow[cnstrRowShowListPrnData];
                            }
                            else
                            {
                                structTabPrmData.m_showListPrnData = new StructShowData[0];
                            }

                            listTabPrmData.Add(structTabPrmData);
                        }
                    }
                    return listTabPrmData.ToArray();
                }

                #endregion
            }
        }
        #endregion


        //V2.0
        #region Class ClassTransfer
        public class ClassTransfer
        {
            #region Static
            /// <summary>
            /// Messages used when a profile constructor receives a frame with another command.
            /// </summary>
            private const string cnException3009 = "Error 3009: not DATA_VAL_PFL";
            private const string cnException3010 = "Error 3010: not DATA_PRM_PFL";
            /// <summary>
            /// Header offsets used by the ClassData constructor; they equal cnOffAdress,
            /// cnOffNumOfByte and cnOffIdentifier.
            /// </summary>
            private const int cnOffsAdress = 1;
            private const int cnOffsNumberOfFrame = 2;
            private const int cnOffsIdentifier = 3;
            /// <summary>
            /// Upper bound for the data length read by ClassDataSet.
            /// </summary>
            private const int cnMaxDataLength = 300;
            /// <summary>
            /// DATA_VAL_PFL offsets mirroring the ValPfl enum.
            /// </summary>
            private const int cnOffsVMPrf_ValueNumber = 4;
            private const int cnOffsVMPrf_Access = 5;
            private const int cnOffsVMPrf_Format = 6;
            private const int cnOffsVMPrf_SourceNode = 7;
            private const int cnOffsVMPrf_SourceValue = 8;
            private const int cnOffsVMPrf_DP = 9;
            private const int cnOffsVMPrf_UnitBase = 10;
            private const int cnOffsVMPrf_UnitRange = 12;
            private const int cnOffsVMPrf_UnitName = 14;
            private const int cnOffsVMPrf_UnitNameSize = 5;
            private const int cnOffsVMPrf_Designator = 19;
            private const int cnOffsVMPrf_TextFormat = 21;
            private const int cnOffsVMPrf_ValueName = 22;
            private const int cnOffsVMPrf_ValueNameSize = 5;
            private const int cnAdressOffs = 1;
            private const int cnIdentifeierOffs = 3;

            /// <summary>
            /// Chooses a decoder for row 0 of a frame by its command and returns the decoded
            /// object. Returns null when the address byte is 0 or the command is not DATA_PRM,
            /// DATA_PRM_PFL, DATA_VAL or DATA_VAL_PFL; a DATA_SET frame also gives null here.
            /// Decoder constructors may still throw, for example ClassValueProfile when byte 0 is
            /// non-zero.
            /// </summary>
            public static object GetProtokolObject(byte[,] DataFromSc)
            {
                if (DataFromSc[0, CMatrix.cnOffAdress] != 0)
                {
                    // Only the upper five bits select the decoder; for example identifier 0x4B
                    // gives command 0x48 and destination node 3.
                    switch ((EnumIdentifierID)(byte)(DataFromSc[0, cnOffIdentifier] & 0xf8))
                    {
                        case EnumIdentifierID.DATA_PRM:

                            return new ClassParameterCoding_ParameterData(DataFromSc);

                        case EnumIdentifierID.DATA_PRM_PFL:

                            return new ClassParameterProfile(DataFromSc);

                        case EnumIdentifierID.DATA_VAL:

                            return new ClassValueCoding(DataFromSc);

                        case EnumIdentifierID.DATA_VAL_PFL:

                            return new ClassValueProfile(DataFromSc);

                    }
                }

                return null;
            }
            #endregion

            #region SubClass ClassData
            /// <summary>
            /// Base of the frame decoders: copies the first cnRcvBuffSize bytes of a frame, builds
            /// a hex hash string and reads the header bytes. Helpers read big-endian words and
            /// zero-terminated ASCII text at fixed offsets. Derived constructors check the command
            /// after this constructor has run.
            /// </summary>
            public abstract class ClassData : IHashCode
            {
                #region Constrructors
                /// <summary>
                /// Used by the parameterless constructors of derived classes; the header fields
                /// then stay 0, the buffer all zeros and HashCode null.
                /// </summary>
                protected ClassData()
                {
                }
                /// <summary>
                /// Flattens row 0 of a [1, n] frame and delegates.
                /// </summary>
                protected ClassData(byte[,] DATA_FRAME)
                    : this(ConvertArray(DATA_FRAME))
                {
                }
                /// <summary>
                /// Reads exactly cnRcvBuffSize bytes, so a shorter array throws
                /// IndexOutOfRangeException. The hash is the uppercase hex of all 263 bytes with
                /// trailing '0' characters trimmed; frames that differ only in trailing zero bytes
                /// therefore hash alike, and the trim works on characters, so a last non-zero byte
                /// 0x10 leaves only "1".
                /// </summary>
                protected ClassData(byte[] DATA_FRAME)
                {
                    int nFrameLen = cnRcvBuffSize;

                    StringBuilder strBuilder = new StringBuilder((nFrameLen * 2));
                    for (int i = 0; i < nFrameLen; i++)
                    {
                        strBuilder.AppendFormat("{0:X2}", DATA_FRAME[i]);
                        u8DataFrame[i] = DATA_FRAME[i];
                    }

                    HashCode = strBuilder.ToString().TrimEnd(new char[] { '0' });

                    M_uAdress = u8DataFrame[cnOffsAdress];
                    M_uNumberOfFrameBytes = u8DataFrame[cnOffsNumberOfFrame];
                    M_uIdentifier = u8DataFrame[cnOffsIdentifier];

                    EnumNodeID enSrcNodeID;
                    ClassGlobalFunction.GetSrcNodeNum(DATA_FRAME, out enSrcNodeID);
                    EnumIdentifierID enIdentifierID = (EnumIdentifierID)(byte)(DATA_FRAME[cnOffIdentifier] & 0xf8);
                    byte nDestNodeNum = (byte)(DATA_FRAME[cnOffIdentifier] & 7);
                    // Info text names the destination node (low three bits), the command (upper
                    // five bits) and the address byte.
                    M_strInfo = string.Format("Identifier -> Zieladressen:{0}; CMD: {1}; Node: {2}", nDestNodeNum, enIdentifierID, DATA_FRAME[cnOffAdress]);
                }
                #endregion

                #region Declarations
                /// <summary>
                /// Hex dump with a space after every byte, three characters per byte.
                /// </summary>
                protected string GetRowDataToString(byte[] uData)
                {
                    StringBuilder strBuilder = new StringBuilder(uData.Length * 3);
                    for (int i = 0; i < uData.Length; i++)
                    {
                        strBuilder.AppendFormat("{0:X2} ", uData[i]);
                    }
                    return strBuilder.ToString();
                }
                /// <summary>
                /// Copies row 0 of a two-dimensional frame; further rows are ignored and the length
                /// is the second dimension.
                /// </summary>
                protected static byte[] ConvertArray(byte[,] uData)
                {
                    int nCountColumns = uData.GetLength(1);
                    byte[] uArrData = new byte[nCountColumns];
                    for (int j = 0; j < nCountColumns; j++)
                    {
                        uArrData[j] = uData[0, j];
                    }
                    return uArrData;
                }
                /// <summary>
                /// Hex string of the frame with trailing zeros trimmed;
                /// ClassParameterProfile.CompareTo uses it as the last tie-breaker.
                /// </summary>
                public string HashCode { get; private set; }
                public string M_strInfo { get; private set; }
                public byte M_uAdress { get; private set; }
                public byte M_uNumberOfFrameBytes { get; private set; }
                public byte M_uIdentifier { get; private set; }
                /// <summary>
                /// Command part of the identifier: the low three bits that hold the node are masked
                /// off.
                /// </summary>
                public EnumIdentifierID M_enIdentifierID { get { return (EnumIdentifierID)(byte)(M_uIdentifier & 0xf8); } }
                /// <summary>
                /// Decoders read from this copy, which is always cnRcvBuffSize long whatever the
                /// input length.
                /// </summary>
                protected byte[] u8DataFrame = new byte[cnRcvBuffSize];
                #endregion

                #region Methodes
                /// <summary>
                /// Turns bytes one to one into characters with the same code, clipped at the buffer
                /// end; unlike GetString3 it does not stop at a zero byte.
                /// </summary>
                protected string Copy(int nOffs, int nLen)
                {
                    StringBuilder strBuilder = new StringBuilder(50);
                    int nEnd = nOffs + nLen;
                    if (nEnd > cnRcvBuffSize)
                    {
                        nEnd = cnRcvBuffSize;
                    }
                    for (int i = nOffs; i < nEnd; i++)
                    {
                        strBuilder.Append((char)u8DataFrame[i]);
                    }
                    return strBuilder.ToString();
                }

                /// <summary>
                /// Reads a big-endian word in sign-magnitude form: bit 15 is the sign and bits
                /// 0..14 the size. Example: bytes 0x80 0x05 give -5, 0x00 0x05 give 5, and 0x80
                /// 0x00 gives 0.
                /// </summary>
                protected Int16 GetInt16(int nOffs)
                {
                    Int16 uValue = 0;

                    int nValue = (u8DataFrame[nOffs] * 0x100) + u8DataFrame[nOffs + 1];
                    try
                    {
                        bool bInvert = Convert.ToBoolean(nValue & 0x8000);
                        uValue = (Int16)(nValue & 0x7fff);
                        if (bInvert)
                        {
                            uValue *= -1;
                        }
                    }
                    catch (OverflowException ex)
                    {
                        ClassLogFile.TraceException("frmMain3.GetInt16()", ex);
                    }
                    return uValue;
                }

                /// <summary>
                /// Big-endian unsigned word, 0..65535.
                /// </summary>
                protected UInt16 GetUInt16(int nOffs)
                {
                    return Convert.ToUInt16((u8DataFrame[nOffs] * 0x100) + u8DataFrame[nOffs + 1]);
                }
                /// <summary>
                /// Reads the unit base as a signed two's-complement big-endian word in the range
                /// -32768..32767. Example: 0xFF 0x38 gives -200, 0x00 0x64 gives 100.
                /// </summary>
                protected int GetUnitBase(byte nValBaseHI, byte nValBaseLO)
                {
                    Int16 nValue = Convert.ToInt16((Int16)(nValBaseHI << 8) + nValBaseLO);

                    int i = nValue;
                    if (i == 65536)
                        i = 0;
                    return i;
                }
                /// <summary>
                /// Unit range as an unsigned big-endian word, 0..65535.
                /// </summary>
                protected uint GetUnitRange(byte nValBaseHI, byte nValBaseLO)
                {
                    UInt16 nValue = Convert.ToUInt16((nValBaseHI << 8) + nValBaseLO);
                    return nValue;
                }
                #endregion

                #region CopyFrmArrToStr;
                /// <summary>
                /// Reads up to nLen characters from row 0 starting at frmIndex, stopping at the
                /// first zero byte or the end of the row, then removes trailing spaces. Example:
                /// bytes 'k', 'g', ' ', 0, 'x' with nLen 5 give "kg".
                /// </summary>
                public static string GetString3(byte[,] aData, int frmIndex, int nLen)
                {
                    StringBuilder builder = new StringBuilder(nLen + frmIndex + 1);
                    int maxPos;
                    int mCol;
                    char chr;
                    maxPos = frmIndex + nLen;
                    int mColLen = aData.GetLength(1);
                    if (maxPos > mColLen)
                        maxPos = mColLen;
                    for (mCol = frmIndex; mCol < maxPos; mCol++)
                    {
                        byte u = aData[0, mCol];
                        if (u == 0)
                        {
                            break;
                        }

                        chr = Convert.ToChar(u);
                        builder.Append(chr);
                    }
                    return builder.ToString().TrimEnd(new char[] { ' ' });
                }

                /// <summary>
                /// Same reading for a one-dimensional frame.
                /// </summary>
                public static string GetString3(byte[] aData, int frmIndex, int nLen)
                {
                    StringBuilder builder = new StringBuilder(nLen + 1);
                    int maxPos;
                    int mCol;
                    char chr;
                    maxPos = frmIndex + nLen;
                    int mColLen = aData.Length;
                    if (maxPos > mColLen)
                        maxPos = mColLen;
                    for (mCol = frmIndex; mCol < maxPos; mCol++)
                    {
                        byte u = aData[mCol];
                        if (u == 0)
                        {
                            break;
                        }

                        chr = Convert.ToChar(u);
                        builder.Append(chr);
                    }
                    return builder.ToString().TrimEnd(new char[] { ' ' });
                }

                #endregion
            }
            #endregion

            #region SubClass ClassValueProfile
            /// <summary>
            /// Decoded DATA_VAL_PFL frame. Value number 0 is the device slot of a node: its
            /// unit-name field holds the device name, its DP byte a node mask and its unit-base
            /// word the device designator. Other value numbers describe ordinary values with
            /// access, format, source, scaling, unit and name.
            /// </summary>
            [Serializable]
            public class ClassValueProfile : ClassData, IStructFormatID, IStructAccessID, IHashCode, IRowData
            {
                #region Constructor
                /// <summary>
                /// Empty profile used for GetDataSet's header rows; all fields stay at their
                /// defaults, so the unit and value name are null.
                /// </summary>
                public ClassValueProfile()
                {
                }

                public ClassValueProfile(byte[,] DATA_FRAME)
                    : this(ConvertArray(DATA_FRAME))
                {
                }

                /// <summary>
                /// Throws FormatException for any other command and ArgumentOutOfRangeException
                /// when byte 0 is non-zero. The destination node comes from the identifier's low
                /// bits, not from the address byte.
                /// </summary>
                public ClassValueProfile(byte[] DATA_FRAME)
                    : base(DATA_FRAME)
                {
                    if (M_enIdentifierID == EnumIdentifierID.DATA_VAL_PFL)
                    {
                        M_dstNodeNum = (byte)(DATA_FRAME[cnOffIdentifier] & 7);
                        if (DATA_FRAME[cnOffSOF] != 0)
                        {
                            throw new ArgumentOutOfRangeException("Error 6040: fram_data error");
                        }

                        M_ValueNumber = u8DataFrame[(byte)ValPfl.ValNum];
                        M_uAccess = u8DataFrame[(byte)ValPfl.Access];
                        M_uFormat = u8DataFrame[(byte)ValPfl.Format];
                        // The source of a value is another node/value pair; the display methods
                        // take its scaling when this value's unit is "(%)".
                        M_structSourceNodeValNum = new StructNodeValueNum(u8DataFrame[(byte)ValPfl.SourceNodeNum], u8DataFrame[(byte)ValPfl.SourceValNum]);
                        M_DP = u8DataFrame[(byte)ValPfl.DP];


                        // Both words are read from the caller's array rather than from the
                        // internal copy; the bytes at these offsets are the same.
                        M_UnitBase = GetUnitBase(DATA_FRAME[(byte)ValPfl.UnitBase], DATA_FRAME[(byte)ValPfl.UnitBase + 1]);
                        M_UnitRange = GetUnitRange(DATA_FRAME[(byte)ValPfl.UnitRange], DATA_FRAME[(byte)ValPfl.UnitRange + 1]);

                        // For the device slot the unit-base word becomes the designator and
                        // M_UnitBase is set to 0, so no scaling uses it. The 0xffff mask turns a
                        // negative base back into its unsigned word, e.g. -200 becomes 65336.
                        if (M_ValueNumber == 0)
                        {
                            m_uDeviceDesignator = Convert.ToInt32(0xffff & M_UnitBase);
                            M_UnitBase = 0;
                        }
                        else
                        {
                            m_uDeviceDesignator = 0;
                        }

                        string strTeil = GetString3(DATA_FRAME, (byte)ValPfl.UnitName, (byte)ValPfl.UnitName_Len);
                        M_strUnitName = strTeil.Trim();
                        // Designator word, high byte first, 0..65535.
                        M_Designator = unchecked(DATA_FRAME[(byte)ValPfl.Designator] * 0x100 + DATA_FRAME[(byte)ValPfl.Designator + 1]);
                        M_TextFormat = DATA_FRAME[(byte)ValPfl.TextFormat];
                        // Text-format byte: bit 7 flags a long name and bits 0..6 hold the length
                        // plus one; the long flag doubles the length. Example: 0x06 gives 5
                        // characters, 0x86 gives (0x86 - 1) & 0x7F = 5, doubled to 10; 0 means no
                        // name.
                        if (M_TextFormat > 0)
                        {
                            bool bLongText = (M_TextFormat & 0x80) != 0;
                            M_TextFormat = (byte)((M_TextFormat - 1) & 0x7f);
                            // bit 8 gesetzt? -> lange Bezeichnung, doppelte Anzahl der Zeichen
                            if (bLongText)
                            {
                                M_TextFormat = (byte)(M_TextFormat * 2);
                            }
                        }

                        M_structNodePath = new StructNodePath(M_dstNodeNum, M_ValueNumber);

                        M_structDestinationNodeValNum = new StructNodeValueNum(M_dstNodeNum, M_ValueNumber);


                        // Only the low seven bits of the computed length are used when the name is
                        // read.
                        if (M_TextFormat != 0)
                        {
                            int tFormatLen = (M_TextFormat & 0x7f);
                            strTeil = GetString3(DATA_FRAME, (byte)ValPfl.ValueName, tFormatLen);
                            M_ValueName = strTeil.Trim();
                        }
                        else
                        {
                            M_ValueName = "";
                        }
                        // Every construction writes a log line, and ClassVM.GetData constructs a
                        // new profile on each lookup.
                        ClassLogFile.WriteFunctionData("frmMain.ClassTransfer.ClassValueProfile()", this.ToString());

                    }
                    else
                    {
                        throw new FormatException(cnException3009 + string.Format(" {0};", M_uIdentifier));
                    }
                }
                #endregion

                #region Declarations

                /// <summary>
                /// Exposes the internal buffer itself, so writes through it change this profile.
                /// </summary>
                public byte[] M_uData { get { return u8DataFrame; } }

                private int m_uDeviceDesignator = 0;

                /// <summary>
                /// Designator of a device slot; any other value number reports 0.
                /// </summary>
                public int M_uDeviceDesignator
                {
                    get
                    {
                        if (IsDevice)
                        {
                            return m_uDeviceDesignator;
                        }
                        return 0;
                    }
                }
                public StructNodePath M_structNodePath { get; private set; }
                #endregion

                #region Methodes
                public byte[] GetRowData()
                {
                    return M_uData;
                }
                public string GetRowDataToString()
                {
                    return GetRowDataToString(M_uData);
                }

                public EnumModeLevel M_enModusLevel { get { return M_structAccessID.M_enModusLevel; } }


                /// <summary>Destination Node</summary>
                public byte M_dstNodeNum { get; private set; }
                public bool IsEmpty { get { if (M_structDestinationNodeValNum.IsEmpty) { return true; } return false; } }
                public bool IsDevice { get { if (M_ValueNumber == 0) { return true; } return false; } }

                /// <summary>Value Number</summary>
                public byte M_ValueNumber { get; private set; }
                /// <summary>Access Level</summary>
                public byte M_uAccess { get; private set; }
                public String M_strAccess { get { return M_structAccessID.ToString(); } }
                /// <summary>
                /// A new StructAccessID is built from the access byte on each read; Check delegates
                /// to it.
                /// </summary>
                public StructAccessID M_structAccessID { get { return new StructAccessID(M_uAccess); } }
                public StructFormatID M_structFormatID { get { return new StructFormatID(M_uFormat); } }

                /// <summary>
                /// Access byte in the high half and format byte in the low half of a word; the
                /// 0xF1FF mask clears bits 9..11, which are the mode-level bits 1..3 of the access
                /// byte.
                /// </summary>
                public EnumAccessFormatID M_enAccessFormatID { get { return (EnumAccessFormatID)(ushort)((ushort)(M_uAccess * 0x100 + M_uFormat) & 0xf1ff); } }
                public bool Check(EnumModeLevel enUserLevel)
                {
                    return M_structAccessID.Check(enUserLevel);
                }

                /// <summary>Formatbeschreibung</summary>
                public byte M_uFormat { get; private set; }
                /// <summary>DATA_VAL_PFL Format Vorzeichen, Float Anzahl der benutzen Zeichen(bei Default immer =::=NumeberListe)</summary>
                public string M_strFormatID { get { return M_structFormatID.ToString(); } }
                /// <summary>Destination Node</summary>
                public StructNodeValueNum M_structDestinationNodeValNum { get; private set; }
                /// <summary>Source Node</summary>
                public StructNodeValueNum M_structSourceNodeValNum { get; private set; }
                /// <summary>DP -Umrechung für Prm-Anzeige </summary>
                public byte M_DP { get; private set; }
                /// <summary>
                /// A new ClassDP is built from the DP byte on each read; for a device slot that
                /// byte is the node mask.
                /// </summary>
                public ClassDP M_classDP { get { return new ClassDP(M_DP); } }
                /// <summary>Masstab</summary>
                public int M_UnitBase { get; private set; }
                /// <summary>MaksstabBereich</summary>
                public uint M_UnitRange { get; private set; }
                /// <summary>
                /// A new range/base pair on each read; for a device slot the base is 0.
                /// </summary>
                public ClassUnitRangeBase M_classUnitRangeBase { get { return new ClassUnitRangeBase(M_UnitRange, M_UnitBase); } }

                /// <summary>UnitName[5]</summary>
                public string M_strUnitName { get; private set; }
                /// <summary>Hashcode des Designators</summary>
                public int M_Designator { get; private set; }
                /// <summary>TextFormat</summary>
                public byte M_TextFormat { get; private set; }
                /// <summary>Value Name</summary>
                public string M_ValueName { get; private set; }
                #endregion



                /// <summary>
                /// Succeeds only for the device slot with a non-empty unit-name field: that text is
                /// the device name, the DP byte is cast to the node mask and the designator from
                /// the unit-base word is the help code.
                /// </summary>
                public bool GetDeviceName(out string strDeviceName, out EnumNodeID enNodeID, out int nDeviceHelpCode)
                {
                    if (IsDevice && !string.IsNullOrEmpty(M_strUnitName))
                    {
                        strDeviceName = M_strUnitName;
                        enNodeID = (EnumNodeID)M_DP;
                        nDeviceHelpCode = m_uDeviceDesignator;
                        return true;
                    }
                    else
                    {
                        strDeviceName = "";
                        enNodeID = default(EnumNodeID);
                        nDeviceHelpCode = 0;
                    }
                    return false;
                }
                /// <summary>
                /// Succeeds when the frame announces a name length, even if the name text turned
                /// out empty; the help code is the designator word.
                /// </summary>
                public bool GetValueName(out string strVName, out int nHelpCode)
                {
                    if (M_TextFormat != 0)
                    {
                        nHelpCode = M_Designator;
                        strVName = M_ValueName;
                        return true;
                    }
                    else
                    {
                        nHelpCode = 0;
                        strVName = "";
                    }
                    return false;
                }
                /// <summary>
                /// True for a device slot whose DP mask has bit uNodeNumber set; for example DP
                /// 0x05 claims nodes 0 and 2.
                /// </summary>
                public bool CheckDeviceNode(byte uNodeNumber)
                {
                    if (IsDevice && ((M_DP & (1 << uNodeNumber)) > 0))
                    {
                        return true;
                    }
                    return false;
                }
                /// <summary>
                /// Caption line for log output of these profiles.
                /// </summary>
                public static string ToHeaderString()
                {
                    StringBuilder strBuilder = new StringBuilder(270);
                    strBuilder.AppendFormat("DATA_VAL_PFL: ");
                    strBuilder.AppendFormat("IsDevice; ");
                    strBuilder.AppendFormat("M_ValueNumber; ");
                    strBuilder.AppendFormat("M_Access; ");
                    strBuilder.AppendFormat("M_Format; ");
                    strBuilder.AppendFormat("M_SourceNodeNumber; ");
                    strBuilder.AppendFormat("{0}; ", "M_DP");
                    strBuilder.AppendFormat("{0}; ", "M_UnitBase");
                    strBuilder.AppendFormat("{0}; ", "M_UnitRange");
                    strBuilder.AppendFormat("{0}; ", "M_strUnitName");
                    strBuilder.AppendFormat("{0}; ", "M_Designator");
                    strBuilder.AppendFormat("{0}; ", "M_TextFormat");
                    strBuilder.AppendFormat("{0}; ", "M_ValueName");
                    strBuilder.AppendFormat("{0}; ", "M_strInfoUserLevel");
                    strBuilder.AppendFormat("IsDevice; ( Device: \"M_strUnitName\" Node: ");

                    strBuilder.AppendFormat(" ); M_strUnitName; M_dstNodeNum; M_DP; ");
                    return strBuilder.ToString();
                }
                /// <summary>
                /// Semicolon-separated dump of all fields. For a device slot it also lists the
                /// nodes set in the DP mask joined by dots, e.g. DP 0x0B gives "0.1.3".
                /// </summary>
                public override string ToString()
                {
                    StringBuilder strBuilder = new StringBuilder(200);
                    strBuilder.AppendFormat("DATA_VAL_PFL: {0}; ", M_structNodePath);
                    strBuilder.AppendFormat("IsDevice = {0}; ", IsDevice);
                    strBuilder.AppendFormat("{0}; ", M_ValueNumber);
                    strBuilder.AppendFormat("{0:X2}; ", M_uAccess);
                    strBuilder.AppendFormat("{0}; ", M_uFormat);
                    strBuilder.AppendFormat("{0}; ", M_structSourceNodeValNum);
                    strBuilder.AppendFormat("{0}; ", M_DP);
                    strBuilder.AppendFormat("{0}; ", M_UnitBase);
                    strBuilder.AppendFormat("{0}; ", M_UnitRange);
                    strBuilder.AppendFormat("{0}; ", M_strUnitName);
                    strBuilder.AppendFormat("{0}; ", M_Designator);
                    strBuilder.AppendFormat("{0}; ", M_TextFormat);
                    strBuilder.AppendFormat("{0}; ", M_ValueName);
                    strBuilder.AppendFormat("{0}; ", M_structAccessID.M_strInfoUserLevel);
                    strBuilder.AppendFormat("{0}; ", M_structAccessID);
                    strBuilder.AppendFormat("{0}; ", M_structFormatID);
                    int nCount;
                    if (IsDevice)
                    {
                        nCount = 0;
                        strBuilder.AppendFormat("IsDevice = {0}; ", new object[] { IsDevice });
                        strBuilder.AppendFormat("( Device: \"{0}\" Node: ", M_strUnitName);
                        for (int n = 0; n < cnNUM_OF_NODES; n++)
                        {
                            if ((M_DP & (1 << n)) > 0)
                            {
                                if (nCount++ != 0)
                                {
                                    strBuilder.Append(".");
                                }
                                strBuilder.AppendFormat("{0}", n);
                            }
                        }
                        strBuilder.AppendFormat(" ); {0}; {1}; {2}; ", new object[] { M_strUnitName, M_dstNodeNum, M_DP });
                    }
                    else
                    {
                        strBuilder.AppendFormat("IsDevice = {0};;;; ", IsDevice);
                    }
                    return strBuilder.ToString();
                }
            }
            #endregion

            #region SubClass ClassParameterProfile
            /// <summary>
            /// Decoded DATA_PRM_PFL frame: access and format bytes, 16-bit lower and upper borders,
            /// scaling, unit and name of one parameter, and the value number it belongs to. Its
            /// CompareTo gives the order of the parameter table view in GetDataSet.
            /// </summary>
            public class ClassParameterProfile : ClassData, IStructAccessID, IStructFormatID, IRowData, IComparable
            {
                #region Constructors
                /// <summary>
                /// Empty profile; all fields keep their defaults.
                /// </summary>
                public ClassParameterProfile()
                {
                }
                public ClassParameterProfile(byte[,] DATA_FRAME)
                    : this(ConvertArray(DATA_FRAME))
                {
                }
                /// <summary>
                /// Throws FormatException for any other command. Byte 0 is not checked here, unlike
                /// in ClassValueProfile.
                /// </summary>
                public ClassParameterProfile(byte[] DATA_FRAME)
                    : base(DATA_FRAME)
                {
                    if (M_enIdentifierID == EnumIdentifierID.DATA_PRM_PFL)
                    {
                        M_ParameterNumber = DATA_FRAME[(byte)ParPfl.ParNum];
                        M_ValueNumber = DATA_FRAME[(byte)ParPfl.ValNum];
                        /* parameter access level */
                        M_uAccess = DATA_FRAME[(byte)ParPfl.Access];
                        // Mode level is bits 1..3 of the access byte; e.g. access 0x0A gives level
                        // 5.
                        M_enModusLevel = (EnumModeLevel)(byte)((M_uAccess >> 1) & 0x07);
                        M_structAccessID = new StructAccessID(M_uAccess);

                        /* format describer */
                        M_uFormat = DATA_FRAME[(byte)ParPfl.Format];
                        // Borders are unsigned big-endian words, 0..65535.
                        M_PLBoarder = Convert.ToUInt32(0xffff & (DATA_FRAME[(byte)ParPfl.Border_PL] * 0x100 + DATA_FRAME[(byte)ParPfl.Border_PL + 1]));/* parameter lower boarder */
                        M_PUBoarder = Convert.ToUInt32(0xffff & (DATA_FRAME[(byte)ParPfl.Border_PU] * 0x100 + DATA_FRAME[(byte)ParPfl.Border_PU + 1]));/* parameter upper boarder */

                        /* decimal point position */
                        M_DP = DATA_FRAME[(byte)ParPfl.DP];
                        /* unit base */
                        M_UnitBase = GetUnitBase(DATA_FRAME[(byte)ParPfl.UnitBase], DATA_FRAME[(byte)ParPfl.UnitBase + 1]);
                        /* unit range */
                        M_UnitRange = GetUnitRange(DATA_FRAME[(byte)ParPfl.UnitRange], DATA_FRAME[(byte)ParPfl.UnitRange + 1]);

                        // The path uses the node from the identifier's low three bits and the
                        // value and parameter numbers read above; those properties are computed
                        // from the fields, so this line must follow the reads of ParNum and
                        // ValNum.
                        M_structNodePath = new StructNodePath(M_structNodeParameterNum.M_uNode, M_structNodeValueNum.M_uValNum, M_structNodeParameterNum.M_uParNum);

                        /* beginning of unit name */
                        int nUnitNameLen = (int)ParPfl.UnitName_Len;
                        string strPrm = GetString3(DATA_FRAME, (byte)ParPfl.UnitName, nUnitNameLen);

                        this.M_strUnitName = strPrm.Trim();


                        /* index of device designator */
                        M_Designator = unchecked(DATA_FRAME[(byte)ParPfl.UnitName + (byte)ParPfl.UnitName_Len] * 0x100 + DATA_FRAME[(byte)ParPfl.UnitName + (byte)ParPfl.UnitName_Len + 1]);
                        /* bit 7 -> Text lang-Kurz;  Anzahl der Zeichen; */
                        M_TextFormat = DATA_FRAME[(byte)ParPfl.UnitName + (byte)ParPfl.UnitName_Len + 2];
                        // One is subtracted before bit 7 is tested, and a long name is always read
                        // with 10 characters, while a short one uses bits 0..6. Example: 0x06
                        // gives 5 characters, and 0x81 becomes 0x80, which counts as long and
                        // reads 10.
                        if (M_TextFormat > 0)
                        {
                            M_TextFormat -= 1;
                        }
                        if (M_TextFormat != 0)
                        {
                            int nParameterNameLen = (M_TextFormat & 0x7f);
                            // bit 8 gesetzt?
                            if ((M_TextFormat & 0x80) != 0)
                            {
                                nParameterNameLen = 10;    //lange Pr.-Meldung
                            }
                            // The name starts at offset 25, the same as ParPfl.ParName.
                            M_strParameterName = GetString3(DATA_FRAME, (byte)ParPfl.UnitName + (byte)ParPfl.UnitName_Len + 3, nParameterNameLen).Trim();
                        }
                        else
                        {
                            M_strParameterName = "";
                        }


                        // Data type from the format byte, tested in this order: text list, then
                        // number list, else plain number; only text lists are marked as not
                        // calculated.
                        M_enDataTyp = EnumDataTyp.Empty;
                        IsCalculated = false;
                        if (M_structFormatID.IsTextList)
                        {
                            M_enDataTyp = EnumDataTyp.TextList;
                        }
                        else if (M_structFormatID.IsNumberList)
                        {
                            M_enDataTyp = EnumDataTyp.NumList;
                            IsCalculated = true;
                        }
                        else
                        {
                            M_enDataTyp = EnumDataTyp.Number;
                            IsCalculated = true;
                        }

                        ClassLogFile.WriteFunctionData("frmMain.ClassTransfer.ClassParasmeterProfile()", this.ToString());
                    }
                    else
                    {
                        throw new FormatException(cnException3010 + string.Format(" {0};", M_uIdentifier));
                    }
                }
                #endregion

                #region Subtypes
                public enum EnumDataTyp
                {
                    Empty,
                    TextList,
                    NumList,
                    Number,
                }
                #endregion

                #region Declarations
                public byte[] M_uData { get { return u8DataFrame; } }

                public StructNodePath M_structNodePath { get; private set; }

                public byte[] GetRowData()
                {
                    return M_uData;
                }
                public string GetRowDataToString()
                {
                    StringBuilder strBuilder = new StringBuilder(M_uData.Length * 3);
                    for (int i = 0; i < M_uData.Length; i++)
                    {
                        strBuilder.AppendFormat("{0:X2} ", M_uData[i]);
                    }
                    return strBuilder.ToString();
                }

                public EnumDataTyp M_enDataTyp { get; private set; }
                public bool IsCalculated { get; private set; }

                public string M_strInfo { get { return base.M_strInfo; } }

                /// <summary>
                /// Node from the identifier's low three bits, parameter number from offset 4; a new
                /// key on each read.
                /// </summary>
                public StructNodeParameterNum M_structNodeParameterNum { get { return new StructNodeParameterNum(unchecked((byte)(M_uIdentifier & 7)), M_ParameterNumber); } }

                /// <summary>
                /// Key of the value this parameter belongs to, on the same node.
                /// </summary>
                public StructNodeValueNum M_structNodeValueNum { get { return new StructNodeValueNum(unchecked((byte)(M_uIdentifier & 7)), M_ValueNumber); } }
                public bool Check(EnumModeLevel enUserLevel)
                {
                    return M_structAccessID.Check(enUserLevel);
                }
                public EnumModeLevel M_enModusLevel { get; private set; }
                public byte M_ParameterNumber { get; private set; }
                public byte M_ValueNumber { get; private set; }
                /// <summary>DATA_PAR_PFL Access</summary>
                public byte M_uAccess { get; private set; }// 6
                public String M_strAccess { get { return M_structAccessID.ToString(); } }
                /// <summary>
                /// Built once in the constructor, whereas ClassValueProfile builds a new one on
                /// each read.
                /// </summary>
                public StructAccessID M_structAccessID { get; private set; }
                public String M_strInfoUserLevel { get { return M_structAccessID.M_strInfoUserLevel; } }
                /// <summary>DATA_PAR_PFL FormatMask</summary>
                public byte M_uFormat { get; private set; }//7
                /// <summary>DATA_PAR_PFL </summary>
                public StructFormatID M_structFormatID { get { return new StructFormatID(M_uFormat); } }
                public String M_strFormatID { get { return M_structFormatID.ToString(); } }
                /// <summary>
                /// Same access/format word as in ClassValueProfile, with the mode-level bits
                /// cleared.
                /// </summary>
                public EnumAccessFormatID M_enAccessFormatID { get { return (EnumAccessFormatID)(ushort)((ushort)(M_uAccess * 0x100 + M_uFormat) & 0xf1ff); } }


                /// <summary>DATA_PAR_PFL lower boarder</summary>
                public uint M_PLBoarder { get; private set; }//8
                /// <summary>DATA_PAR_PFL upper boarder</summary>
                public uint M_PUBoarder { get; private set; }
                /// <summary>DATA_PAR_PFL DP</summary>
                public byte M_DP { get; private set; }//12
                public ClassDP M_classDP { get { return new ClassDP(M_DP); } }
                public string M_strtDP { get { return M_classDP.ToString(); } }
                /// <summary>DATA_PAR_PFL Masstab</summary>
                public int M_UnitBase { get; private set; }//13
                /// <summary>DATA_PAR_PFL Masstab Bereich</summary>
                public uint M_UnitRange { get; private set; }// 15
                public ClassUnitRangeBase M_classUnitRangeBase { get { return new ClassUnitRangeBase(M_UnitRange, M_UnitBase); } }
                public string M_strUnitRangeBase { get { return M_classUnitRangeBase.ToString(); } }
                /// <summary>DATA_PAR_PFL Unit Name</summary>
                public string M_strUnitName { get; private set; }
                /// <summary>DATA_PAR_PFL Designator</summary>
                public int M_Designator { get; private set; }//22
                /// <summary>DATA_PAR_PFL TextFormat </summary>
                public byte M_TextFormat { get; private set; }// 24
                /// <summary>DATA_PAR_PFL ParameterName </summary>
                public string M_strParameterName { get; private set; }// 25
                /// <summary> </summary>
                public bool IsExtendedMenu { get { return M_structAccessID.IsExtendedMenu; } }

                /// <summary>
                /// Orders by owning value key, then non-extended before extended-menu parameters,
                /// then parameter key, and finally by frame hash, so distinct frames do not compare
                /// equal. Any object that is not a ClassParameterProfile, null included, sorts
                /// after this one (-1).
                /// </summary>
                public int CompareTo(object obj)
                {
                    if (obj is ClassParameterProfile)
                    {
                        ClassParameterProfile other = (ClassParameterProfile)obj;
                        int nComp;
                        nComp = M_structNodeValueNum.CompareTo(other.M_structNodeValueNum);
                        if (nComp != 0)
                        {
                            return nComp;
                        }
                        if (this.IsExtendedMenu != other.IsExtendedMenu)
                        {
                            if (this.IsExtendedMenu)
                            {
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        }
                        nComp = M_structNodeParameterNum.CompareTo(other.M_structNodeParameterNum);
                        if (nComp != 0)
                        {
                            return nComp;
                        }
                        return HashCode.CompareTo(other.HashCode);
                    }
                    return -1;
                }

                public static string ToHeaderString()
                {
                    StringBuilder strBuilder = new StringBuilder(70);
                    strBuilder.AppendFormat("DATA_PAR_PFL: ");
                    strBuilder.AppendFormat("{0}; ", "M_ParameterNumber");
                    strBuilder.AppendFormat("{0}; ", "M_ValueNumber");
                    strBuilder.AppendFormat("{0}; ", "M_Access");
                    strBuilder.AppendFormat("{0}; ", "M_Format");
                    strBuilder.AppendFormat("{0}; ", "M_PLBoarder");
                    strBuilder.AppendFormat("{0}; ", "M_PUBoarder");
                    strBuilder.AppendFormat("{0}; ", "M_DP");
                    strBuilder.AppendFormat("{0}; ", "M_UnitBase");
                    strBuilder.AppendFormat("{0}; ", "M_UnitRange");
                    strBuilder.AppendFormat("{0}; ", "M_strUnitName");
                    strBuilder.AppendFormat("{0}; ", "M_Designator");
                    strBuilder.AppendFormat("{0}; ", "M_TextFormat");
                    strBuilder.AppendFormat("{0}; ", "M_strParameterName");

                    return strBuilder.ToString();
                }
                /// <summary>
                /// Semicolon-separated dump of the decoded fields, used for the constructor's log
                /// line.
                /// </summary>
                public override string ToString()
                {
                    StringBuilder strBuilder = new StringBuilder(128);
                    strBuilder.AppendFormat("DATA_PAR_PFL: {0}; ", M_structNodePath);
                    strBuilder.AppendFormat("{0}; ", M_ParameterNumber);
                    strBuilder.AppendFormat("{0}; ", M_ValueNumber);
                    strBuilder.AppendFormat("{0}; ", M_uAccess);
                    strBuilder.AppendFormat("{0}; ", M_uFormat);
                    strBuilder.AppendFormat("{0}; ", M_PLBoarder);
                    strBuilder.AppendFormat("{0}; ", M_PUBoarder);
                    strBuilder.AppendFormat("{0}; ", M_DP);
                    strBuilder.AppendFormat("{0}; ", M_UnitBase);
                    strBuilder.AppendFormat("{0}; ", M_UnitRange);
                    strBuilder.AppendFormat("{0}; ", M_strUnitName);
                    strBuilder.AppendFormat("{0}; ", M_Designator);
                    strBuilder.AppendFormat("{0}; ", M_TextFormat);
                    strBuilder.AppendFormat("{0}; ", M_strParameterName);

                    return strBuilder.ToString();
                }
                #endregion


            }
            #endregion

            #region SubClass ClassParameterCoding_ParameterData

            /// <summary>
            /// Decoded DATA_PRM frame with the current data of one parameter: data word, magnitude
            /// word, status byte and an optional text.
            /// </summary>
            [Serializable]
            public class ClassParameterCoding_ParameterData : ClassData, IRowData
            {
                #region Constructor
                public ClassParameterCoding_ParameterData(byte[,] DATA_FRAME)
                    : this(ConvertArray(DATA_FRAME))
                {
                }

                private byte[] m_DATA_FRAME = new byte[cnRcvBuffSize];

                /// <summary>
                /// Throws ArgumentException for any other command. It keeps a clone of the caller's
                /// array, so M_uData has the caller's length, which can exceed cnRcvBuffSize.
                /// </summary>
                public ClassParameterCoding_ParameterData(byte[] DATA_FRAME)
                    : base(DATA_FRAME)
                {
                    if (M_enIdentifierID != EnumIdentifierID.DATA_PRM)
                    {
                        throw new ArgumentException(string.Format("Error 6041: wrong parameter! ({0})", M_enIdentifierID));
                    }
                    m_DATA_FRAME = (byte[])DATA_FRAME.Clone();

                    M_uParNum = m_DATA_FRAME[(byte)ParData.ParNum];
                    // Parameter numbers 1 and 2 mark counter frames; the second flag is set at the
                    // end of the constructor.
                    IsMaxValueCounter = m_DATA_FRAME[(byte)ParData.ParNum] == cnPRM_MAXVALUE_COUNT;
                    m_DestNodeNumber = (byte)(M_uIdentifier & 7);
                    // Data and magnitude are unsigned big-endian words at offsets 5..6 and 7..8.
                    M_uParData = Convert.ToUInt32(0xffff & (m_DATA_FRAME[(byte)ParData.ParData] * 0x100 + m_DATA_FRAME[(byte)ParData.ParData + 1]));
                    M_uParMag = Convert.ToUInt32(0xffff & (m_DATA_FRAME[(byte)ParData.ParMag] * 0x100 + m_DATA_FRAME[(byte)ParData.ParMag + 1]));
                    M_uParStatus = m_DATA_FRAME[(byte)ParData.ParStatus];
                    // Bit 7 of the status byte marks edit mode.
                    IsEditModusActive = ((M_uParStatus & 0x080) > 0);
                    M_uTextFormat = m_DATA_FRAME[(byte)ParData.ParStatus + 1];
                    M_strValueText = "";
                    // The text-format byte holds the length plus one, and the stored property
                    // keeps the reduced value; the length is capped at Text_SIZE (24). Example:
                    // 0x0B reads up to 10 characters from offset 11, and 0x40 asks for 63, which
                    // is cut to 24.
                    if (M_uTextFormat != 0)
                    {
                        M_uTextFormat -= 1;
                        int nTextLen = (((byte)ParData.Text_SIZE >= M_uTextFormat) ? M_uTextFormat : (byte)ParData.Text_SIZE);
                        M_strValueText = GetString3(m_DATA_FRAME, (int)ParData.ParStatus + 2, nTextLen);
                    }


                    IsMaxParameterCounter = m_DATA_FRAME[(byte)ParData.ParNum] == cnPRM_MAXPRMS_COUNT;
                }
                #endregion

                #region Declarations
                public byte[] M_uData { get { return m_DATA_FRAME; } }
                public byte[] GetRowData()
                {
                    return M_uData;
                }
                public string GetRowDataToString()
                {
                    return GetRowDataToString(M_uData);
                }
                public StructNodeParameterNum M_structNodeParameterNum { get { return new StructNodeParameterNum(m_DestNodeNumber, M_uParNum); } }

                /// <summary>
                /// Tests only the command bits of row 0, not the address byte.
                /// </summary>
                public static bool IsData(byte[,] uData)
                {
                    if ((byte)(uData[0, cnOffIdentifier] & 0xf8) == (byte)EnumIdentifierID.DATA_PRM)
                    {
                        return true;
                    }
                    return false;
                }


                public new byte M_uIdentifier { get { return base.M_uIdentifier; } }

                public byte m_DestNodeNumber { get; private set; }
                /// <summary>DATA_PARAMETER</summary>
                public UInt32 M_uParData { get; private set; }
                /// <summary>DATA_PARAMETER</summary>
                public UInt32 M_uParMag { get; private set; }

                /// <summary>DATA_PARAMETER</summary>
                public byte M_uParStatus { get; private set; }

                /// <summary>DATA_PARAMETER</summary>
                public byte M_uTextFormat { get; private set; }// 10
                /// <summary>DATA_PARAMETER</summary>
                public string M_strValueText { get; private set; }

                /// <summary>1=max Value Counter, 2= max Prameter Counter, 3=Prm, 4=Prm-Anzahl</summary>
                public byte M_uParNum { get; private set; }
                public bool IsMaxValueCounter { get; private set; }
                public bool IsMaxParameterCounter { get; private set; }
                public bool IsEditModusActive { get; private set; }
                /// <summary>
                /// Counter tests for raw frames, without decoding them.
                /// </summary>
                static public bool ISMaxValueCounter(byte[,] DATA_FRAME) { return DATA_FRAME[0, (byte)ParData.ParNum] == cnPRM_MAXVALUE_COUNT; }
                static public bool ISMaxParameterCounter(byte[,] DATA_FRAME) { return DATA_FRAME[0, (byte)ParData.ParNum] == cnPRM_MAXPRMS_COUNT; }
                #endregion

                #region Methodes
                public override string ToString()
                {
                    StringBuilder strBuilder = new StringBuilder();
                    strBuilder.AppendFormat("DATA_PAR: ");
                    strBuilder.AppendFormat("0x{0:X2}; ", M_uIdentifier);
                    strBuilder.AppendFormat("{0}; ", M_uParNum);
                    strBuilder.AppendFormat("{0}; ", M_uParData);
                    strBuilder.AppendFormat("{0}; ", M_uParMag);
                    strBuilder.AppendFormat("0x{0:X2}; ", M_uParStatus);
                    strBuilder.AppendFormat("0x{0:X2}; ", M_uTextFormat);
                    strBuilder.AppendFormat("{0}; ", M_strValueText);
                    return strBuilder.ToString();
                }
                #endregion
            }
            #endregion

            #region SubClass ClassParameterCoding_SetData

            /// <summary>
            /// Pair of a parameter key and a 32-bit data word; it holds and decodes no frame bytes.
            /// </summary>
            public class ClassParameterCoding_SetData
            {
                #region Constructor
                public ClassParameterCoding_SetData(StructNodeParameterNum structNodeParameterNum, UInt32 uPrmData)
                {
                    M_structNodeParameterNum = structNodeParameterNum;
                    M_uPrmData = uPrmData;
                }
                #endregion

                #region Declarations
                public StructNodeParameterNum M_structNodeParameterNum { get; private set; }
                public UInt32 M_uPrmData { get; private set; }
                #endregion

                #region Methodes
                public override string ToString()
                {
                    return string.Format("{0}; {1}", M_structNodeParameterNum, M_uPrmData);
                }
                #endregion
            }
            #endregion

            #region SubClass ClassValueCoding

            /// <summary>
            /// Decoded DATA_VAL frame with the current magnitude and status of one value.
            /// </summary>
            [Serializable]
            public class ClassValueCoding : ClassData
            {
                #region Constructor
                public ClassValueCoding(byte[,] DATA_FRAME)
                    : this(ConvertArray(DATA_FRAME))
                {
                }

                private byte[] m_DATA_FRAME = new byte[cnRcvBuffSize];

                /// <summary>
                /// Throws ArgumentException for any other command. Node and value number are read
                /// from the clone on each property access.
                /// </summary>
                public ClassValueCoding(byte[] DATA_FRAME)
                    : base(DATA_FRAME)
                {
                    if (M_enIdentifierID != EnumIdentifierID.DATA_VAL)
                    {
                        throw new ArgumentException(string.Format("Error 6042: wrong parameter! ({0})", (EnumIdentifierID)(byte)(M_uIdentifier & 0xf8)));
                    }
                    m_DATA_FRAME = (byte[])DATA_FRAME.Clone();

                    M_uValueStatus = m_DATA_FRAME[(byte)ValData.ValStatus];
                    // Status is the top three bits of the status byte; e.g. 0xA0 gives 5.
                    M_enValueStatus = (EnumShowStatus)(M_uValueStatus >> 5);
                    // Magnitude is the unsigned big-endian word at offsets 5..6.
                    M_uValueMag = Convert.ToUInt32(0xffff & (m_DATA_FRAME[(byte)ValData.ValMag] * 0x100 + m_DATA_FRAME[(byte)ValData.ValMag + 1]));
                }
                #endregion

                #region Declarations
                public byte[] M_uData { get { return m_DATA_FRAME; } }
                /// <summary>
                /// Node from the identifier's low three bits.
                /// </summary>
                public byte M_uNode { get { return (byte)(m_DATA_FRAME[cnOffIdentifier] & 7); } }
                public byte M_nValNum { get { return m_DATA_FRAME[(byte)ValData.ValNum]; } }
                public StructNodeValueNum M_structNodeValueNum { get { return new StructNodeValueNum(M_uNode, M_nValNum); } }
                /// <summary>DATA_VALUE</summary>
                public uint M_uValueMag { get; private set; }// 05
                /// <summary>DATA_VALUE</summary>
                public byte M_uValueStatus { get; private set; } 

                /// <summary>DATA_VALUE</summary>
                public EnumShowStatus M_enValueStatus { get; private set; }
                #endregion

                #region Methodes
                public override string ToString()
                {
                    StringBuilder strBuilder = new StringBuilder();
                    strBuilder.AppendFormat("DATA_VAL: ");
                    strBuilder.AppendFormat("0x{0:X2}; ", M_uNode);
                    strBuilder.AppendFormat("{0}; ", M_nValNum);
                    strBuilder.AppendFormat("{0}; ", M_uValueMag);
                    strBuilder.AppendFormat("{0}; ", M_uValueStatus);
                    return strBuilder.ToString();
                }
                #endregion
            }
            #endregion

            #region Class ClassDataSet
            /// <summary>
            /// Decoded DATA_SET frame: a value's magnitude and status, its source magnitude and
            /// status, a marker, the data count and length, a type byte, and a data block copied
            /// from offset 19. GetProtokolObject does not return this type.
            /// </summary>
            public class ClassDataSet : ClassData
            {
                #region Constructor
                /// <summary>
                /// Byte offsets inside a DATA_SET frame; words are high byte first.
                /// </summary>
                public const int cnValNum = 4;
                public const int cnMarkerPos = 5;
                public const int cnMarkerType = 7;

                public const int cnValMag = 8;
                public const int cnValStatus = 10;
                public const int cnSrcMag = 11;
                public const int cnSrcStatus = 13;
                public const int cnDataCnt = 14;	/* 16 bit - number of data frames to collect */
                public const int cnDataLength = 16;	/* 16 bit - length of one data frame */
                public const int cnDataType = 18;	/* 8 bit  - data type, special data type flags */
                public const int cnDataOffs = 19;	/* offset of device data */

                public ClassDataSet(byte[,] DATA_FRAME)
                    : this(ConvertArray(DATA_FRAME))
                {
                }

                private byte[] m_DATA_FRAME = new byte[cnRcvBuffSize];
                /// <summary>
                /// Throws ArgumentException for any other command.
                /// </summary>
                public ClassDataSet(byte[] DATA_FRAME)
                    : base(DATA_FRAME)
                {
                    if (M_enIdentifierID != EnumIdentifierID.DATA_SET)
                    {
                        throw new ArgumentException(string.Format("Error 6043: wrong parameter! ({0})", M_enIdentifierID));
                    }
                    m_DATA_FRAME = (byte[])DATA_FRAME.Clone();


                    /* get dataset ptr and get values */
                    M_uValNum = DATA_FRAME[cnValNum];
                    // Marker position, data count and data length are words cast to Int16, so
                    // words of 0x8000 and above become negative, e.g. 0xFF 0xFE gives -2.
                    Int16 nMarkerPos = (Int16)((0xff00 & (DATA_FRAME[cnMarkerPos] * 0x100)) + (0x00ff & DATA_FRAME[cnMarkerPos + 1]));
                    byte nMarkerType = DATA_FRAME[cnMarkerType];
                    byte nDatatype = DATA_FRAME[cnDataType];
                    M_uValueMag = (UInt16)((0xff00 & (DATA_FRAME[cnValMag] * 0x100)) + (0x00ff & DATA_FRAME[cnValMag + 1]));
                    // Statuses are the top three bits of their status bytes, as in
                    // ClassValueCoding.
                    M_enValueStatus = (EnumShowStatus)(DATA_FRAME[cnValStatus] >> 5);
                    /* set magnitude and status of source */
                    M_uSourceMag = (UInt16)((0xff00 & (DATA_FRAME[cnSrcMag] * 0x100)) + (0x00ff & DATA_FRAME[cnSrcMag + 1]));
                    M_enSourceStatus = (EnumShowStatus)(DATA_FRAME[cnSrcStatus] >> 5);


                    /* data set entries read */
                    M_nDataCnt = (Int16)((0xff00 & (DATA_FRAME[cnDataCnt] * 0x100)) + (0x00ff & DATA_FRAME[cnDataCnt + 1]));


                    /* get length of a data frame */
                    M_nDataLength = (Int16)((0xff00 & (DATA_FRAME[cnDataLength] * 0x100)) + (0x00ff & DATA_FRAME[cnDataLength + 1]));
                    // Only bits 0 and 4..7 of the type byte are kept.
                    M_enDiagramDataType = (EnumDiagramDataType)(byte)(DATA_FRAME[cnDataType] & 0xf1);


                    if (M_nDataLength > cnMaxDataLength)
                        M_nDataLength = cnMaxDataLength;


                    // The marker and data type are derived from the raw type byte, marker type and
                    // position.
                    M_structDiagramType = new StructDiagramType(nDatatype, nMarkerType, nMarkerPos);



                    // Copies M_nDataLength bytes of device data starting at cnDataOffs.
                    M_uArrData = new byte[M_nDataLength];
                    for (int i = 0; i < M_nDataLength; i++)
                    {
                        M_uArrData[i] = DATA_FRAME[cnDataOffs + i];
                    }
                }

                #endregion
                #region Declarations


                public StructDiagramType M_structDiagramType { get; private set; }

                public StructDiagramType.EnumDataType M_enDataType
                {
                    get
                    {
                        return M_structDiagramType.M_enDataType;
                    }
                }

                public MarkerType M_Marker
                {
                    get
                    {
                        return M_structDiagramType.M_MarkerType;
                    }
                }

                /// <summary>0..3</summary>
                public byte M_uNode { get { return (byte)(M_uIdentifier & 3); } }

                /// <summary>DataSet[4] -> Value Number</summary>
                public byte M_uValNum { get; private set; }

                public StructNodeValueNum M_structNodeValueNum { get { return new StructNodeValueNum(M_uNode, M_uValNum); } }

                /// <summary>DataSet[8,9]</summary>
                public UInt16 M_uValueMag { get; private set; }

                /// <summary>DataSet[10]</summary>
                public EnumShowStatus M_enValueStatus { get; private set; }

                /// <summary>DataSet[11,12]</summary>
                public UInt16 M_uSourceMag { get; private set; }

                /// <summary>DataSet[13]</summary>
                public EnumShowStatus M_enSourceStatus { get; private set; }


                /// <summary>
                /// How many points on the x-axis (we get for this value)
                /// DataSet[14,15]
                /// </summary>
                public Int16 M_nDataCnt { get; private set; }

                /// <summary>DataSet[16,17]</summary>
                public Int16 M_nDataLength { get; private set; }

                /// <summary>
                /// DataSet[18]
                /// </summary>
                public EnumDiagramDataType M_enDiagramDataType { get; private set; }


                public StructMagStatus M_structValueMagStatus { get { return new StructMagStatus(M_uValueMag, M_enValueStatus); } }
                public StructMagStatus M_structSourceMagStatus { get { return new StructMagStatus(M_uSourceMag, M_enSourceStatus); } }

                /// <summary>DataSet[19..]</summary>
                public byte[] M_uArrData { get; private set; }
                #endregion
                #region Methodes
                /// <summary>
                /// Semicolon list of every frame byte in decimal, followed by the decoded fields.
                /// </summary>
                public override string ToString()
                {
                    StringBuilder strBuilder = new StringBuilder(128);
                    for (int i = 0; i < m_DATA_FRAME.Length; i++)
                    {
                        strBuilder.AppendFormat("{0};", m_DATA_FRAME[i]);
                    }
                    strBuilder.AppendFormat(";;{0};", M_uValNum);
                    strBuilder.AppendFormat("M;{0};{1};", M_Marker.M_uMarkerPos, M_Marker.M_uMarkerType);
                    strBuilder.AppendFormat("vMag;{0};{1};", M_uValueMag, M_enValueStatus);
                    strBuilder.AppendFormat("sMag;{0};{1};", M_uSourceMag, M_enSourceStatus);
                    strBuilder.AppendFormat("DCnt;{0};DLen;{1};", M_nDataCnt, M_nDataLength);
                    strBuilder.AppendFormat("DataType;{0};", M_enDataType);
                    strBuilder.AppendFormat("DiagramDataType;{0};", M_enDiagramDataType);

                    return strBuilder.ToString();
                }
                #endregion
            }
            #endregion

            /// <summary>
            /// Access to a decoder's raw frame bytes and their hex dump.
            /// </summary>
            public interface IRowData
            {
                byte[] GetRowData();

                string GetRowDataToString();
            }

        } // class ClassTransfer

        #endregion

        //V2.0
        #region srtuct StructDeviceInfo
        public struct StructDeviceInfo
        {
            /// <summary>
            /// Calls this() to start from a zeroed struct before the property setters run.
            /// </summary>
            public StructDeviceInfo(StructNodeValueNum structNodeValueDevice, string strDeviceName, string strModule )
                : this()
            {
                M_structNodeValueDevice = structNodeValueDevice;
                M_strDevice = strDeviceName;
                M_strModule = strModule;
            }
            public StructNodeValueNum M_structNodeValueDevice { get; private set; }
            public string M_strDevice { get; private set; }
            public string M_strModule { get; private set; }
            public override string ToString()
            {
                return string.Format("{0}; {1}; {2};", M_structNodeValueDevice, M_strDevice, M_strModule);
            }
        }
        #endregion

        #region Subclass ClassMatrix
        /// <summary>
        /// Base of the value and parameter stores: a change flag that clears on read, a text dump
        /// of a three-dimensional matrix, a clear routine, zero-terminated string reads and the hex
        /// hashes Update uses to spot unchanged frames.
        /// </summary>
        [Serializable]
        public abstract class ClassMatrix
        {

            #region Variables
            private bool m_bIsChange;
            #endregion
            #region Methodes

            /// <summary>
            /// Writes a readable hex dump, not binary data, and overwrites the file each time. The
            /// header lists the three dimension sizes, e.g. "VM: [0..8, 0..255, 0..263, ]" for the
            /// value matrix, followed by one line per node and number with all frame bytes.
            /// </summary>
            protected void Save(string strFilename, String strID, byte[,,] uData)
            {
                StringBuilder str = new StringBuilder(10240);
                str.AppendFormat(strID + ": [");
                for (int i = 0; i < 3; i++)
                {
                    str.AppendFormat("0..{0}, ", uData.GetLength(i));
                }
                str.AppendLine("]\r\n");

                for (int k = 0; k < uData.GetLength(0); k++)
                {
                    str.AppendLine();
                    for (int l = 0; l < uData.GetLength(1); l++)
                    {
                        str.AppendFormat(strID + "[{0},{1},xxx] {2}", k, l, '{');
                        for (int i = 0; i < uData.GetLength(2); i++)
                        {
                            str.AppendFormat("{0:X2}; ", uData[k, l, i]);
                        }
                        str.AppendFormat("{0}\r\n", '}');
                    }
                }
                System.IO.File.WriteAllText(strFilename, str.ToString());
            }

            /// <summary>
            /// Reading returns whether a change was recorded since the last read and resets the
            /// flag, so only the first reader after an update sees true.
            /// </summary>
            public bool IsChange
            {
                get
                {
                    bool bIsChanged = m_bIsChange;
                    m_bIsChange = false;
                    return bIsChanged;
                }
                protected set
                {
                    m_bIsChange = value;
                }
            }
            /// <summary>
            /// Zeroes every byte; afterwards every slot reads as empty because its address byte is
            /// 0.
            /// </summary>
            protected void ClearDataBuffer(ref byte[,,] u8DataBuffer)
            {
                int mNode;
                int mRow = 0;
                int mCol = 0;
                int nDimNode = 0;
                int nDimRow = 1;
                int nDimCol = 2;
                for (mNode = 0; mNode < u8DataBuffer.GetLength(nDimNode); mNode++)
                {
                    for (mRow = 0; mRow < u8DataBuffer.GetLength(nDimRow); mRow++)
                    {
                        for (mCol = 0; mCol < u8DataBuffer.GetLength(nDimCol); mCol++)
                        {
                            u8DataBuffer[mNode, mRow, mCol] = 0;
                        }
                    }
                }
            }
            /// <summary>
            /// Reads up to nLen characters from one matrix row, stopping at the first zero byte,
            /// and trims spaces on both ends. There is no clipping at the row end, so nStart + nLen
            /// beyond cnRcvBuffSize throws IndexOutOfRangeException when no zero byte comes first;
            /// a zero or negative length gives "".
            /// </summary>
            protected string GetString2(byte[,,] MATRIX, int NodeNumber, int rowIndex, int nStart, int nLen)
            {
                StringBuilder builder = new StringBuilder(50);
                byte u;
                char chr;

                int mCol;
                int maxPos = nStart + nLen;
                for (mCol = nStart; mCol < maxPos; mCol++)
                {
                    u = MATRIX[NodeNumber, rowIndex, mCol];

                    if (u == 0)
                    {
                        break;
                    }
                    chr = Convert.ToChar(u);
                    builder.Append(chr);
                }

                if (builder.Length == 0)
                {
                    return "";
                }
                string str = builder.ToString().Trim();
                return str;
            }
            /// <summary>
            /// Hex of row 0 with trailing '0' characters removed, the same scheme as
            /// ClassData.HashCode.
            /// </summary>
            protected static string CreateHashCode(byte[,] DATA_FRAME)
            {
                StringBuilder strBuilder = new StringBuilder(2 * cnRcvBuffSize);
                int nLen = DATA_FRAME.GetLength(1);
                for (int i = 0; i < nLen; i++)
                {
                    strBuilder.AppendFormat("{0:X2}", DATA_FRAME[0, i]);
                }
                return strBuilder.ToString().TrimEnd(new char[] { '0' });
            }
            /// <summary>
            /// Prefix "[i.j]" matches the one the matrix overload writes, so a frame hash and the
            /// stored slot hash compare directly.
            /// </summary>
            protected static string CreateHashCode(int nIndex1, int nIndex2, byte[,] DATA_FRAME)
            {
                return string.Format("[{0}.{1}]", nIndex1, nIndex2) + CreateHashCode(DATA_FRAME);
            }
            /// <summary>
            /// Hash of one stored slot over all cnRcvBuffSize bytes. Example: slot [2.5] holding
            /// bytes 00 01 and then zeros gives "[2.5]0001", and an empty slot gives just "[2.5]".
            /// </summary>
            protected static string CreateHashCode(int nIndex1, int nIndex2, byte[,,] MATRIX)
            {
                StringBuilder strBuilder = new StringBuilder(2 * cnRcvBuffSize + 10);
                int nLen = cnRcvBuffSize;
                strBuilder.AppendFormat("[{0}.{1}]", nIndex1, nIndex2);
                for (int i = 0; i < nLen; i++)
                {
                    strBuilder.AppendFormat("{0:X2}", MATRIX[nIndex1, nIndex2, i]);
                }
                return strBuilder.ToString().TrimEnd(new char[] { '0' });
            }
            /// <summary>
            /// One hash per node for slot 0, nodes 0..7 in order.
            /// </summary>
            protected static string[] CreateHashCodeDevice(byte[,,] MATRIX)
            {
                List<string> listHashDevice = new List<string>(cnNUM_OF_NODES);
                for (byte uNodeNr = 0; uNodeNr < cnNUM_OF_NODES; uNodeNr++)
                {
                    string strHashDevice = CreateHashCode(uNodeNr, 0, MATRIX);
                    listHashDevice.Add(strHashDevice);
                }
                return listHashDevice.ToArray();
            }
            #endregion
        }
        #endregion

        #region Class ClassMatrixInfo
        /// <summary>
        /// Collects device names by mask and module names by node from a value store.
        /// </summary>
        public class ClassMatrixInfo
        {
            #region Declarations
            private Dictionary<EnumNodeID, string> dicDevice = new Dictionary<EnumNodeID, string>();
            private Dictionary<StructNodeValueNum, string> dicDeviceName = new Dictionary<StructNodeValueNum, string>();
            #endregion
            #region Methodes
            #region Methodes to VM

            /// <summary>
            /// Fills both dictionaries from value 0 of each node; repeated scans overwrite entries
            /// but never remove them. A module name is recorded whether or not the node names a
            /// device.
            /// </summary>
            public void Scan(CMatrix.ClassVM classVM)
            {
                string strDeviceName;
                EnumNodeID enDeviceMask;
                int nHelpCode = 0;
                StructNodeValueNum structNodeValueNumDevice;
                string strModuleName;
                for (byte uNodeNumber = 0; uNodeNumber < cnNUM_OF_NODES; uNodeNumber++)
                {
                    structNodeValueNumDevice = new StructNodeValueNum(uNodeNumber, 0);
                    if (classVM.GetDeviceName(structNodeValueNumDevice, out strDeviceName, out enDeviceMask, out nHelpCode))
                    {
                        dicDevice[enDeviceMask] = strDeviceName;
                        if (classVM.GetValueName(structNodeValueNumDevice, out strModuleName, out nHelpCode))
                        {
                            dicDeviceName[structNodeValueNumDevice] = strModuleName;
                        }
                    }
                    else if (classVM.GetValueName(structNodeValueNumDevice, out strModuleName, out nHelpCode))
                    {
                        dicDeviceName[structNodeValueNumDevice] = strModuleName;
                    }
                }
            }

            #endregion
            #endregion
        }
        #endregion

        #region SubClass ClassVM
        /// <summary>
        /// Value store: one 263-byte DATA_VAL_PFL frame per node and value number.
        /// </summary>
        [Serializable]
        public class ClassVM : ClassMatrix
        {
            #region Constructors
            public ClassVM() { }
            #endregion

            #region Declarations
            /// <summary>
            /// Indexed [node 0..7, value 0..254, frame byte 0..262]; a slot holds data when byte 1
            /// is non-zero.
            /// </summary>
            private byte[, ,] VALUEMATRIX = new byte[cnNUM_OF_NODES, cnValueNumberSize, cnRcvBuffSize];
            public static readonly byte[] cnArrNodeID = new byte[] { 7, 6, 5, 4, 3, 2, 1, 0 };
            /// <summary>
            /// Hashes of all filled slots, rebuilt from scratch after each stored update.
            /// </summary>
            private List<string> m_listHashCode = new List<string>();
            /// <summary>
            /// Anzahl der Values
            /// </summary>
            public int M_uVCounter
            {
                // Counts filled slots with a full scan of 8 × 255 slots on every read; slots after
                // a gap are counted too.
                get
                {
                    int n = 0;
                    for (byte i = 0; i < cnNUM_OF_NODES; i++)
                    {
                        for (int j = 0; j < cnValueNumberSize; j++)
                        {
                            StructNodeValueNum structNodeValueNum = new StructNodeValueNum(i, j);
                            if (IsData(structNodeValueNum))
                            {
                                n++;
                            }
                        }
                    }
                    return n;
                }
            }
            /// <summary>
            /// Geräte Hashcode
            /// </summary>
            public string[] M_strDeviceHashCode
            {
                get
                {
                    // Hash of value 0 of each node, built anew on every read.
                    return CreateHashCodeDevice(VALUEMATRIX);
                }
            }

            #endregion
            #region Methodes
            public void Save()
            {
                // Dumps the whole value matrix to VM_Arr.bin in the path returned by
                // mdiMPI.GetMPIWorkPath().
                Save(mdiMPI.GetMPIWorkPath() + "VM_Arr.bin", "VM", VALUEMATRIX);
            }
            /// <summary>
            /// Clears all values and raises the change flag.
            /// </summary>
            public void ClearDataBuffer(object sender)
            {
                ClearDataBuffer(ref VALUEMATRIX);
                IsChange = true;
            }
            /// <summary>
            /// Clears all values of a node, but only when its device slot (value 0) holds data;
            /// otherwise nothing changes. The change flag is not raised.
            /// </summary>
            public void RemoveNode(StructNode uNodeNumber)
            {
                if (AdressIndex(new StructNodeValueNum(uNodeNumber, 0)) != 0)
                {
                    for (int i = 0; i < cnValueNumberSize; i++)
                    {
                        for (int j = 0; j < cnRcvBuffSize; j++)
                        {
                            VALUEMATRIX[uNodeNumber.M_uNode, i, j] = 0;
                        }
                    }
                }
            }
            /// <summary>
            /// Returns the index of the first empty value slot of the node, that is the number of
            /// filled slots before the first gap; 0 when slot 0 is empty.
            /// </summary>
            public int GetNodeLen(StructNode uNodeNumber)
            {
                int n = 0;
                int nNodeNumber = uNodeNumber.M_uNode;
                for (int i = 0; i < cnValueNumberSize; i++)
                {
                    if (VALUEMATRIX[nNodeNumber, i, cnOffAdress] == 0)
                    {
                        return i;
                    }
                }
                return n;
            }
            /// <summary>
            /// Lists the empty value numbers of a node below nValueNum_Size, capped at 255.
            /// Example: size 4 with slots 0 and 2 filled gives values 1 and 3.
            /// </summary>
            public StructNodeValueNum[] GetEmptyNodeNum(StructNode structNodeNumber, int nValueNum_Size)
            {
                List<StructNodeValueNum> listValueNum = new List<StructNodeValueNum>();
                if (nValueNum_Size > cnValueNumberSize)
                    nValueNum_Size = cnValueNumberSize;
                for (int n = 0; n < nValueNum_Size; n++)
                {
                    if (VALUEMATRIX[structNodeNumber.M_uNode, n, cnOffAdress] == 0)
                    {
                        listValueNum.Add(new StructNodeValueNum(structNodeNumber, n));
                    }
                }
                return listValueNum.ToArray();
            }

            /// <summary>
            /// Keys that StructNodeValueNum.GetData rejects count as empty.
            /// </summary>
            public bool IsData(StructNodeValueNum structNodeValueNum)
            {
                if (AdressIndex(structNodeValueNum) == 0)
                    return false;
                return true;
            }
            private bool CheckOffset(StructNodeValueNum structNodeValueNum)
            {
                return structNodeValueNum.CheckOffset();
            }

            /// <summary>
            /// Returns the address byte of the slot, or 0 for an invalid key.
            /// </summary>
            public byte AdressIndex(StructNodeValueNum structNodeValueNum)
            {
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    return VALUEMATRIX[uNodeNumber, uValueNumber, cnOffAdress];
                }
                return 0;
            }

            /// <summary>
            /// Source key from bytes 7 and 8 of a filled slot; an empty slot gives a default key
            /// and false, unlike GetSourceNodeNum.
            /// </summary>
            public bool GetSrcNodeValueNum(StructNodeValueNum structNodeValueNum, out StructNodeValueNum structNodeValueNum_Src)
            {
                if (IsData(structNodeValueNum))
                {
                    byte uNodeNumber = structNodeValueNum.M_uNode;
                    byte uValueNumber = structNodeValueNum.M_uValNum;
                    byte uSrcU = VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.SourceNodeNum];
                    byte uSrcV = VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.SourceValNum];
                    structNodeValueNum_Src = new StructNodeValueNum(uSrcU, uSrcV);
                    return true;
                }
                structNodeValueNum_Src = new StructNodeValueNum();
                return false;
            }

            /// <summary>
            /// Bit 7 of the format byte.
            /// </summary>
            public bool IsSelfTimed(StructNodeValueNum structNodeValueNum)
            {
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    if ((uNodeNumber > 7) || (uValueNumber > 255))
                    {
                        string strInfo = string.Format("Out of Array: {0}; {1}; ", uNodeNumber, uValueNumber);
                        ClassLogFile.WriteFunctionData("ClassVM.GetSelfTimed()", strInfo);
                    }
                    bool bIsSelfTimed = (VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.Format] & 0x80) > 0;
                    return bIsSelfTimed;
                }
                return false;
            }
            /// <summary>
            /// For a device slot this byte is the node mask; 0 for an invalid key.
            /// </summary>
            public byte GetDP(StructNodeValueNum structNodeValueNum)
            {
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    return VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.DP];
                }
                return 0;
            }
            /// <summary>
            /// Unsigned big-endian word (0..65535) here, unlike the signed reading in
            /// ClassData.GetUnitBase; GetDeviceName uses it as the help code.
            /// </summary>
            private int GetUnitBase(StructNodeValueNum structNodeValueNum)
            {
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    return Convert.ToInt32(VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.UnitBase + 1] + VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.UnitBase] * 0x100);
                }
                return 0;
            }
            /// <summary>
            /// Five characters from offset 14, cut at a zero byte; for a device slot this is the
            /// device name. The slot is not checked for data, and an empty slot gives "".
            /// </summary>
            public string GetUnitName(StructNodeValueNum structNodeValueNum)
            {
                byte uNodeNumber;
                byte uValueNumber = 0;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    return GetString2(VALUEMATRIX, uNodeNumber, uValueNumber, (byte)ValPfl.UnitName, (byte)ValPfl.UnitName_Len).Trim();
                }
                return "";
            }
            /// <summary>
            /// Succeeds for a filled slot with a non-zero DP byte and a non-empty unit-name field;
            /// the key does not have to be value 0. The help code is read before these checks and
            /// reset to 0 on failure.
            /// </summary>
            public bool GetDeviceName(StructNodeValueNum structNodeValueNum, out string strDeviceName, out EnumNodeID enDeviceMask, out int nHelpCode)
            {
                if (structNodeValueNum.CheckOffset())
                {
                    nHelpCode = Convert.ToInt32(0xffff & GetUnitBase(structNodeValueNum));
                    if (AdressIndex(structNodeValueNum) != 0)
                    {
                        enDeviceMask = (EnumNodeID)GetDP(structNodeValueNum);
                        if ((byte)enDeviceMask != 0 )
                        {
                            strDeviceName = GetUnitName(structNodeValueNum).Trim();
                            if (!string.IsNullOrEmpty(strDeviceName))
                            {
                                return true;
                            }
                        }
                    }
                }
                strDeviceName = "";
                enDeviceMask = default(EnumNodeID);
                nHelpCode = 0;
                return false;
            }
            /// <summary>
            /// Same checks without the mask and help code.
            /// </summary>
            public bool GetDeviceName(StructNodeValueNum structNodeValueNum, out string strDeviceName)
            {
                if (structNodeValueNum.CheckOffset() && AdressIndex(structNodeValueNum) != 0)
                {
                    EnumNodeID uInstrumentInfo = (EnumNodeID)GetDP(structNodeValueNum);
                    if ((byte)uInstrumentInfo != 0)
                    {
                        strDeviceName = GetUnitName(structNodeValueNum).Trim();
                        if (!string.IsNullOrEmpty(strDeviceName))
                        {
                            return true;
                        }
                    }
                }
                strDeviceName = "";
                return false;
            }
            /// <summary>
            /// Reads bytes 7 and 8 even for an empty slot, where both are 0; false only for an
            /// invalid key.
            /// </summary>
            public bool GetSourceNodeNum(StructNodeValueNum structNodeValueNum, out StructNodeValueNum structValNumSourceNode)
            {
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    structValNumSourceNode = new StructNodeValueNum(VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.SourceNodeNum], VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.SourceValNum]);
                    return true;
                }
                structValNumSourceNode = new StructNodeValueNum();
                return false;
            }

            /// <summary>
            /// Designator word at offsets 19..20, high byte first, unsigned.
            /// </summary>
            public int GetHelpCode(StructNodeValueNum structNodeValueNum)
            {
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    int nDeviceHelpCode = Convert.ToInt32(VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.Designator + 1] + VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.Designator] * 0x100);
                    return nDeviceHelpCode;
                }
                return 0;
            }

            /// <summary>
            /// Raw text-format byte; 0 means the slot carries no name.
            /// </summary>
            public byte GetTextFormat(StructNodeValueNum structNodeValueNum)
            {
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    return VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.TextFormat];
                }
                return 0;
            }

            /// <summary>
            /// Computes the name length from the text-format byte: bits 0..6 minus one, doubled
            /// when bit 7 is set, then masked to seven bits. Example: 0x86 gives (6 - 1) * 2 = 10
            /// characters read from offset 22.
            /// </summary>
            private string GetValueName(StructNodeValueNum structNodeValueNum)
            {
                int nCharAnzahl = 0;
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    if ((VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.TextFormat] & 128) == 0)
                    {
                        nCharAnzahl = (VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.TextFormat] & 127) - 1;
                    }
                    else
                    {
                        nCharAnzahl = ((VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.TextFormat] & 127) - 1) * 2;
                    }
                    nCharAnzahl = nCharAnzahl & 127; // langer oder kurzer Text
                    return GetString2(VALUEMATRIX, uNodeNumber, uValueNumber, (byte)ValPfl.ValueName, nCharAnzahl).Trim();
                }
                return "";
            }
            /// <summary>
            /// Requires a valid key, a filled slot, a non-zero text-format byte and a non-empty
            /// name.
            /// </summary>
            private bool GetValueName(StructNodeValueNum structNodeValueNum, out string strVName)
            {
                byte uNodeNumber;
                byte uValueNumber;

                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber) && AdressIndex(structNodeValueNum) != 0 && GetTextFormat(structNodeValueNum) != 0)
                {
                    strVName = GetValueName(structNodeValueNum).Trim();
                    if (!string.IsNullOrEmpty(strVName))
                    {
                        return true;
                    }
                }
                strVName = "";
                return false;
            }
            /// <summary>
            /// The help code is set whenever the key is valid, even when no name is found.
            /// </summary>
            public bool GetValueName(StructNodeValueNum structNodeValueNum, out string strVName, out int nHelpCode)
            {
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    nHelpCode = GetHelpCode(structNodeValueNum);
                    return GetValueName(structNodeValueNum, out strVName);
                }
                strVName = "";
                nHelpCode = 0;
                return false;
            }

            /// <summary>
            /// Raw access byte; bits 1..3 hold the mode level.
            /// </summary>
            public byte GetAccessLvl(StructNodeValueNum structNodeValueNum)
            {
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    return VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.Access];
                }
                return 0;
            }

            /// <summary>
            /// Allowed when the level in bits 1..3 of the access byte is not above the given level.
            /// Example: access 0x06 gives level 3, so a current level of 3 or higher passes. An
            /// empty slot has access byte 0, level 0, and therefore always passes.
            /// </summary>
            public bool IsAccess(StructNodeValueNum structNodeValueNum, EnumModeLevel enCurrentAccessLevel)
            {
                bool bIsAccess = false;
                if (structNodeValueNum.CheckOffset())
                {
                    EnumModeLevel enlevel = (EnumModeLevel)(byte)((GetAccessLvl(structNodeValueNum) >> 1) & 0x07);
                    if ((byte)enlevel > (byte)enCurrentAccessLevel)
                    {
                        bIsAccess = false;
                    }
                    else
                    {
                        bIsAccess = true;
                    }
                }
                return bIsAccess;
            }

            /// <summary>
            /// Same test reading the byte directly; it differs from IsAccess only in validating the
            /// key through GetData instead of CheckOffset.
            /// </summary>
            public bool ValidatePrmAccessLevel(StructNodeValueNum structNodeValueNum, EnumModeLevel enCurrentAccessLevel)
            {
                bool bIsValid = false;

                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    byte uLevel = (byte)((VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.Access] >> 1) & 0x07);
                    EnumModeLevel enlevel = (EnumModeLevel)uLevel;
                    if ((byte)enlevel > (byte)enCurrentAccessLevel)
                    {
                        bIsValid = false;
                    }
                    else
                    {
                        bIsValid = true;
                    }
                }
                return bIsValid;
            }

            /// <summary>
            /// Builds range/base from the raw bytes. A non-zero base word is passed as the word
            /// minus 0x10000, e.g. 0xFF38 becomes -200; a zero word leaves the base at its default,
            /// and the range is the unsigned word at 12..13.
            /// </summary>
            public bool GetData(StructNodeValueNum structNodeValueNum, out ClassUnitRangeBase classUnitRangeBase)
            {
                classUnitRangeBase = new ClassUnitRangeBase();
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    if (VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.UnitBase + 1] + VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.UnitBase] * 0x100 != 0)
                    {
                        classUnitRangeBase.SetUnitBase(VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.UnitBase + 1] + VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.UnitBase] * 0x100 - 0x10000);
                    }
                    classUnitRangeBase.SetUnitRange(VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.UnitRange + 1] + VALUEMATRIX[uNodeNumber, uValueNumber, (byte)ValPfl.UnitRange] * 0x100);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Mode level from bits 1..3 of the access byte; Monitoring when the key is invalid.
            /// </summary>
            public bool GetData(StructNodeValueNum structNodeValueNum, out EnumModeLevel enModeLevel)
            {
                enModeLevel = EnumModeLevel.Monitoring;
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    byte uLevel = (byte)((GetAccessLvl(structNodeValueNum) >> 1) & 0x07);
                    enModeLevel = (EnumModeLevel)uLevel;
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Copies the whole slot into a new [1, 263] frame; an empty slot gives an all-zero
            /// frame and false.
            /// </summary>
            public bool GetData(StructNodeValueNum structValNum, out byte[,] VALUE_FRAME)
            {
                VALUE_FRAME = new byte[1, cnRcvBuffSize];
                byte uNodeNumber;
                byte uValueNumber;
                if (structValNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    bool bValueIsData = VALUEMATRIX[uNodeNumber, uValueNumber, cnOffAdress] != 0 ? true : false;
                    if (bValueIsData)
                    {
                        for (int n = 0; n < cnRcvBuffSize; n++)
                        { VALUE_FRAME[0, n] = VALUEMATRIX[uNodeNumber, uValueNumber, n]; }
                    }
                    else
                    { for (int n = 0; n < cnRcvBuffSize; n++) { VALUE_FRAME[0, n] = 0; } }
                    return bValueIsData;
                }
                return false;
            }
            /// <summary>
            /// Looks up the value a parameter belongs to.
            /// </summary>
            public bool GetData(CMatrix.ClassTransfer.ClassParameterProfile classParameterProfile, out CMatrix.ClassTransfer.ClassValueProfile classValueProfile)
            {
                return GetData(classParameterProfile.M_structNodeValueNum, out classValueProfile);
            }
            public bool GetData(CMatrix.ClassTransfer.ClassValueCoding classValueCoding, out CMatrix.ClassTransfer.ClassValueProfile classValueProfile)
            {
                return GetData(classValueCoding.M_structNodeValueNum, out classValueProfile);
            }
            /// <summary>
            /// Also returns the source value's profile when the destination names a non-empty
            /// source. The result only reflects the destination lookup, so the source may be null
            /// while the result is true.
            /// </summary>
            public bool GetData(CMatrix.ClassTransfer.ClassValueCoding classValueCoding, out CMatrix.ClassTransfer.ClassValueProfile classValueProfileDest, out CMatrix.ClassTransfer.ClassValueProfile classValueProfileSrc)
            {
                bool bSucc = false;
                classValueProfileDest = null;
                classValueProfileSrc = null;
                if (classValueCoding != null)
                {
                    bSucc = GetData(classValueCoding.M_structNodeValueNum, out classValueProfileDest);
                    if (bSucc && classValueProfileDest != null)
                    {
                        if (!classValueProfileDest.M_structSourceNodeValNum.IsEmpty)
                        {
                            GetData(classValueProfileDest.M_structSourceNodeValNum, out classValueProfileSrc);
                        }
                    }
                }
                return bSucc;
            }
            /// <summary>
            /// Key from a tree-view node's node and value numbers.
            /// </summary>
            public bool GetData(NamespaceUserCtrlTreeView.UserControlTreeView.StructValueNodes2 structValueNodes2, out CMatrix.ClassTransfer.ClassValueProfile classValueProfile)
            {

                return GetData(new StructNodeValueNum(structValueNodes2.M_uNode, structValueNodes2.M_uValNum), out classValueProfile);
            }
            /// <summary>
            /// Decodes a fresh ClassValueProfile from the stored bytes on each call. Decoding
            /// writes a log line and throws if the stored frame has a non-zero byte 0.
            /// </summary>
            public bool GetData(StructNodeValueNum structNodeValueNum, out CMatrix.ClassTransfer.ClassValueProfile classValueProfile)
            {
                byte uNodeNumber;
                byte uValueNumber;
                if (structNodeValueNum.GetData(out uNodeNumber, out uValueNumber))
                {
                    byte[,] u8Frame;
                    if (GetData(structNodeValueNum, out u8Frame))
                    {
                        classValueProfile = new CMatrix.ClassTransfer.ClassValueProfile(u8Frame);
                        return true;
                    }
                }
                classValueProfile = null;
                return false;
            }
            /// <summary>
            /// Profiles of the node's values below min(nMaxValueLen, 255) that hold data and pass
            /// the access check, in value-number order; gaps are skipped rather than ending the
            /// scan.
            /// </summary>
            public void GetData(StructNode structNode, EnumModeLevel enUserLevel, int nMaxValueLen, out CMatrix.ClassTransfer.ClassValueProfile[] classArrValueProfile)
            {
                List<CMatrix.ClassTransfer.ClassValueProfile> list = new List<CMatrix.ClassTransfer.ClassValueProfile>();
                CMatrix.ClassTransfer.ClassValueProfile classVP;
                byte nNodeNumber = structNode.M_uNode;
                int n = nMaxValueLen < cnValueNumberSize ? nMaxValueLen : cnValueNumberSize;
                for (int nNumber = 0; nNumber < n; nNumber++)
                {
                    StructNodeValueNum structNumber = new StructNodeValueNum(nNodeNumber, (byte)nNumber);
                    if (IsData(structNumber)
                        && GetData(structNumber, out classVP)
                        && classVP.Check(enUserLevel))
                    {
                        list.Add(classVP);
                    }
                }
                classArrValueProfile = list.ToArray();
            }

            /// <summary>
            /// Device masks of nodes 7..0 whose device slot names a device; false with an empty
            /// array when none does.
            /// </summary>
            public bool GetData(out EnumNodeID[] enAllNodeID)
            {
                StructNodeValueNum structNodeValueNum;
                List<EnumNodeID> list = new List<EnumNodeID>();
                string strDevice;
                int nHelpCode;

                for (int nCnt = 0; nCnt < cnNUM_OF_NODES; nCnt++)
                {//Gerät 7..0
                    structNodeValueNum = cnArrStructNodeValueNumDevice[nCnt];
                    if (IsData(structNodeValueNum))
                    {
                        EnumNodeID enDevice = default(EnumNodeID);
                        if (GetDeviceName(structNodeValueNum, out strDevice, out enDevice, out nHelpCode))
                        {
                            list.Add(enDevice);
                        }
                    }
                }
                enAllNodeID = list.ToArray();
                if (list.Count <= 0)
                    return false;
                return true;
            }
            /// <summary>
            /// Every filled slot, node 0..7 and then value-number order, with no access filtering.
            /// </summary>
            public void GetAllData(out CMatrix.ClassTransfer.ClassValueProfile[] classArrValueProfile)
            {
                List<CMatrix.ClassTransfer.ClassValueProfile> list = new List<CMatrix.ClassTransfer.ClassValueProfile>();
                CMatrix.ClassTransfer.ClassValueProfile classVP;
                StructNodeValueNum structNumber;
                for (byte nNode = 0; nNode < cnNUM_OF_NODES; nNode++)
                {
                    for (int nNumber = 0; nNumber < cnValueNumberSize; nNumber++)
                    {
                        structNumber = new StructNodeValueNum(nNode, (byte)nNumber);
                        if (GetData(structNumber, out classVP))
                        {
                            list.Add(classVP);
                        }
                    }
                }
                classArrValueProfile = list.ToArray();
            }


            /// <summary>
            /// Rebuilds the hash list from scratch over all filled slots.
            /// </summary>
            private void CreateHashCode()
            {
                m_listHashCode = new List<string>();
                for (byte uNodeNumber = 0; uNodeNumber < cnNUM_OF_NODES; uNodeNumber++)
                {
                    for (byte uValueNumber = 0; uValueNumber < cnValueNumberSize; uValueNumber++)
                    {
                        if (IsData(new StructNodeValueNum(uNodeNumber, uValueNumber)))
                        {
                            string str = CreateHashCode(uNodeNumber, uValueNumber, VALUEMATRIX);
                            m_listHashCode.Add(str);
                        }
                    }
                }

            }
            /// <summary>
            /// Stores one DATA_VAL_PFL frame in the key's slot. It throws when a frame with a
            /// non-zero address has another command, and when byte 0 is non-zero while the frame
            /// differs from a filled slot. An identical hash returns false without writing.
            /// Otherwise the slot is overwritten, the change flag raised and the hash list rebuilt;
            /// after the write, the frame's own node and value number are compared with the key and
            /// a mismatch throws ArgumentException.
            /// </summary>
            public bool Update(StructNodeValueNum structNodeValueNum, byte[,] DATA_FRAME)
            {
                bool bUpdate = false;
                byte uNodeNumer;
                byte uValueNumber;
                string strHashFrame;
                string strHashMatrix;
                strHashFrame = CreateHashCode(structNodeValueNum.M_uNode, structNodeValueNum.M_uValNum, DATA_FRAME);

                strHashMatrix = CreateHashCode(structNodeValueNum.M_uNode, structNodeValueNum.M_uValNum, VALUEMATRIX);
                // Splitting "[n.v]hex" on ']' gives two parts only when the stored slot has a
                // non-zero byte, so Length > 1 means the slot is already filled.
                string[] strArrHashMatrix = strHashMatrix.Split(new char[] { ']' }, StringSplitOptions.RemoveEmptyEntries);

                if ((byte)(DATA_FRAME[0, cnOffIdentifier] & 0xf8) != (byte)EnumIdentifierID.DATA_VAL_PFL && DATA_FRAME[0, cnOffAdress] != 0)
                {
                    bUpdate = false;
                    throw new ArgumentException(string.Format("Error 997a wrong protocol (DATA_VAL_PRF != {0:X2})", DATA_FRAME[0, cnOffIdentifier]));
                }
                if (DATA_FRAME[0, cnOffSOF] != 0 && strHashFrame.CompareTo(strHashMatrix) != 0 && (strArrHashMatrix.Length > 1))
                {
                    bUpdate = false;
                    throw new ArgumentException(string.Format("Error 997b wrong protocol (DATA_FAL_PRF != {0:X2})", DATA_FRAME[0, cnOffIdentifier]));
                }

                // Frames equal to the stored slot, trailing zero bytes aside, are not written and
                // do not raise the change flag.
                if (strHashFrame.CompareTo(strHashMatrix) == 0)
                {
                    return false;
                }
                if (strArrHashMatrix.Length > 1)
                {
                    bUpdate = false;
                }
                if (structNodeValueNum.GetData(out uNodeNumer, out uValueNumber))
                {
                    for (int i = 0; i < cnRcvBuffSize; i++)
                    {
                        // Only differing bytes are written; the result equals a full copy of all
                        // 263 bytes.
                        if (VALUEMATRIX[uNodeNumer, uValueNumber, i] != DATA_FRAME[0, i])
                        {
                            VALUEMATRIX[uNodeNumer, uValueNumber, i] = DATA_FRAME[0, i];
                        }
                    }
                    bUpdate = true;
                    IsChange = true;
                    strHashMatrix = CreateHashCode(structNodeValueNum.M_uNode, structNodeValueNum.M_uValNum, VALUEMATRIX);
                    CreateHashCode();

                    string strD;
                    // Node and value number as the frame states them, compared with the key below.
                    byte uNodeNumber= (byte)(DATA_FRAME [0,cnOffIdentifier] & 7);
                    int uValueNum = DATA_FRAME[0, (byte)ValPfl.ValNum];
                    if (uNodeNumber != uNodeNumer)
                    {
                        strD = string.Format("0x{0:X2} 0x{1:X2} 0x{2:X2} 0x{3:X2}", uNodeNumer, (byte)(DATA_FRAME[0, cnOffIdentifier] & 7), DATA_FRAME[0, cnOffIdentifier], DATA_FRAME[0, cnOffAdress]);
                        throw new ArgumentException("Test 997 " + strD);
                    }
                    if (uValueNumber != DATA_FRAME[0, (byte)ValPfl.ValNum])
                    {
                        throw new ArgumentException(string.Format("Test 998 -> {0} != {1} ", uValueNumber, DATA_FRAME[0, (byte)ValPfl.ValNum]));
                    }

                    StructNodeValueNum structNodeValueNumDevice = new StructNodeValueNum(uNodeNumber, uValueNum);
                    // Log line with the stored unit and value name of the slot just written; a
                    // zero address adds an error note and flushes the log.
                    strD = string.Format("[{0}, {1}, x] -> <<{2}>>; <<{3}>>; ", uNodeNumber, uValueNum, GetUnitName(structNodeValueNumDevice), GetValueName(structNodeValueNumDevice));
                    if (DATA_FRAME[0, cnOffAdress] == 0)
                    {
                        strD += string.Format(" -> ArgumentNullException(\"Error 3030: wrong frame \"); [0,3] => 0x{0:X2}", DATA_FRAME[0, cnOffIdentifier]);
                    }

                    ClassLogFile.WriteFunctionData("frmMain2.Update()", strD);

                    if (DATA_FRAME[0, cnOffAdress] == 0)
                    {
                        ClassLogFile.Flush();
                    }
                }
                Dump();


                return bUpdate;
            }
            /// <summary>
            /// Derives the key from the frame (node from the identifier's low bits, value number
            /// from offset 4) and returns false without storing when the address byte is 0. Throws
            /// ArgumentNullException for any command other than DATA_VAL_PFL.
            /// </summary>
            public bool Update(byte[,] DATA_FRAME)
            {
                if (DATA_FRAME[0, cnOffAdress] == 0)
                {
                    return false;
                }

                bool bUpdate = false;
                StructNodeValueNum structNodeValueNum = new StructNodeValueNum((byte)(DATA_FRAME[0, cnOffIdentifier] & 7), DATA_FRAME[0, (byte)ValPfl.ValNum]);

                if ((byte)(DATA_FRAME[0, cnOffIdentifier] & 0xf8) != (byte)EnumIdentifierID.DATA_VAL_PFL)
                {
                    throw new ArgumentNullException("Error 4020 (frmMain.classVM.Update())");
                }
                bUpdate = Update(structNodeValueNum, DATA_FRAME);
                if (structNodeValueNum .M_uValNum == 0)
                {
                    string strVName;
                    EnumNodeID enDestNodeID;
                    int nHelpCode;
                    GetDeviceName(structNodeValueNum, out strVName, out enDestNodeID, out nHelpCode);
                    string strDName = GetValueName(structNodeValueNum);
                }
                return bUpdate;
            }
            /// <summary>
            /// Copies at most 263 bytes into a zero-filled [1, 263] frame, padding shorter arrays
            /// and cutting longer ones, then stores it through Update(byte[,]).
            /// </summary>
            public bool Update(byte[] DATA_FRAME)
            {
                byte[,] u8Frame = new byte[1, cnRcvBuffSize];
                int nLen = cnRcvBuffSize > DATA_FRAME.Length ? DATA_FRAME.Length : cnRcvBuffSize;
                for (int i = 0; i < nLen; i++)
                {
                    u8Frame[0, i] = DATA_FRAME[i];
                }
                return this.Update(u8Frame);
            }
            /// <summary>
            /// Key under which a DATA_VAL_PFL frame would be stored.
            /// </summary>
            public static void GetInfo(byte[,] DATA_FRAME, out StructNodeValueNum structValNum)
            {
                structValNum = new StructNodeValueNum((byte)(DATA_FRAME[0, cnOffIdentifier] & 7), DATA_FRAME[0, (byte)ValPfl.ValNum]);
            }

            private void Dump()
            {
            }


            #endregion


        }
        #endregion

        #region Subclass ClassPM
        /// <summary>
        /// Parameter store: one 263-byte DATA_PRM_PFL frame per node and parameter number, with the
        /// same empty-slot rule as ClassVM.
        /// </summary>
        [Serializable]
        public class ClassPM : ClassMatrix
        {

            #region Constructors
            public ClassPM() { }
            #endregion

            #region Declarations
            /// <summary>
            /// Indexed [node 0..7, parameter 0..254, frame byte 0..262].
            /// </summary>
            private byte[, ,] PARAMETERMATRIX = new byte[cnNUM_OF_NODES, cnParameterNumberSize, cnRcvBuffSize];// 263

            /// <summary>
            /// Anzahl der Parameter
            /// </summary>
            public int M_uPCounter
            {
                // Counts filled parameter slots with a full scan on every read.
                get
                {
                    int n = 0;
                    for (byte nNodeNumber = 0; nNodeNumber < cnNUM_OF_NODES; nNodeNumber++)
                    {
                        for (byte nParNumber = 0; nParNumber < cnParameterNumberSize; nParNumber++)
                        {
                            StructNodeParameterNum structNodeNumber =new StructNodeParameterNum(nNodeNumber, nParNumber);
                            if (IsData(structNodeNumber))
                            {
                                n++;
                            }
                        }
                    }
                    return n;
                }
            }
            /// <summary>
            /// Geräte Hashcode
            /// </summary>
            public string[] M_strDeviceHashCode
            {
                get
                {
                    return CreateHashCodeDevice(PARAMETERMATRIX);
                }
            }

            #endregion

            #region Mehtodes
            public void Save()
            {
                // Dumps the whole parameter matrix to PM_Arr.bin in the work path.
                Save(mdiMPI.GetMPIWorkPath() + "PM_Arr.bin", "PM", PARAMETERMATRIX);
            }
            /// <summary>
            /// Clears all parameters of a node, but only when its parameter 0 slot holds data.
            /// </summary>
            public void RemoveNode(StructNode uNodeNumber)
            {
                StructNodeParameterNum structNumber = new StructNodeParameterNum(uNodeNumber, (byte)0);
                if (AdressIndex(structNumber) != 0)
                {
                    for (int i = 0; i < cnParameterNumberSize; i++)
                    {
                        for (int j = 0; j < cnRcvBuffSize; j++)
                        {
                            PARAMETERMATRIX[uNodeNumber.M_uNode, i, j] = 0;
                        }
                    }
                }
            }
            /// <summary>
            /// Index of the first empty parameter slot of the node; 0 when slot 0 is empty.
            /// </summary>
            public int GetNodeLen(StructNode uNodeNumber)
            {
                int n = 0;
                int nNodeNumber = uNodeNumber.M_uNode;
                for (int i = 0; i < cnParameterNumberSize; i++)
                {
                    if (PARAMETERMATRIX[nNodeNumber, i, cnOffAdress] == 0)
                    {
                        return i;
                    }
                }
                return n;
            }


            /// <summary>
            /// One line per filled parameter slot with its owning value, parameter number,
            /// access/format word and full field dump; decoding each slot also writes a log line.
            /// </summary>
            public string GetInformation()
            {
                StringBuilder strBuilder = new StringBuilder(1024);
                ClassTransfer.ClassParameterProfile classPP;
                for (byte n = 0; n < cnNUM_OF_NODES; n++)
                {
                    for (int m = 0; m < cnParameterNumberSize; m++)
                    {
                        StructNodeParameterNum structNodeParameterNum = new StructNodeParameterNum(n, m);
                        if (IsData(structNodeParameterNum) && GetData(structNodeParameterNum, out classPP))
                        {
                            string strP = string.Format("({0}.Par[{1}])", classPP.M_structNodeValueNum,classPP.M_structNodeParameterNum.M_uParNum );
                            strBuilder.AppendFormat("[{0}.n.{1}]: {2}; {3}; {4};\r\n", n, m, strP, classPP.M_enAccessFormatID, classPP);
                        }
                    }
                }
                return strBuilder.ToString();
            }
            /// <summary>
            /// Lists the empty parameter numbers of a node below nParameterNum_Size, capped at 255.
            /// </summary>
            public StructNodeParameterNum[] GetEmptyNodeNum(StructNode structNodeNumber, int nParameterNum_Size)
            {
                List<StructNodeParameterNum> listParamNum = new List<StructNodeParameterNum>();
                if (nParameterNum_Size > cnParameterNumberSize)
                    nParameterNum_Size = cnParameterNumberSize;
                for (int n = 0; n < nParameterNum_Size; n++)
                {
                    if (PARAMETERMATRIX[structNodeNumber.M_uNode, n, cnOffAdress] == 0)
                    {
                        listParamNum.Add(new StructNodeParameterNum(structNodeNumber, n));
                    }
                }
                return listParamNum.ToArray();
            }
            /// <summary>
            /// Clears all parameters; unlike ClassVM.ClearDataBuffer it does not raise the change
            /// flag.
            /// </summary>
            public void ClearDataBuffer(object sender)
            {
                ClearDataBuffer(ref PARAMETERMATRIX);
            }
            public bool IsData(StructNodeParameterNum structParameterNum)
            {
                if (AdressIndex(structParameterNum) == 0)
                    return false;
                return true;
            }
            /// <summary>
            /// Lower border, unsigned big-endian word at offsets 8..9; 0 for an invalid key.
            /// </summary>
            public UInt32 GetMinimum(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber = structParameterNum.M_uNode;
                byte uParameterNumber = structParameterNum.M_uParNum;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return Convert.ToUInt32(0xffff & (PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Border_PL] * 0x100 + PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Border_PL + 1]));
                }
                return 0;
            }
            /// <summary>
            /// Upper border, unsigned big-endian word at offsets 10..11; 0 for an invalid key.
            /// </summary>
            public UInt32 GetMaximum(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber = structParameterNum.M_uNode;
                byte uParameterNumber = structParameterNum.M_uParNum;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return Convert.ToUInt32(0xffff & (PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Border_PU] * 0x100 + PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Border_PU + 1]));
                }
                return 0;
            }
            /// <summary>
            /// Address byte of the slot; 0 means empty or invalid key.
            /// </summary>
            public byte AdressIndex(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber = structParameterNum.M_uNode;
                byte uParameterNumber = structParameterNum.M_uParNum;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return PARAMETERMATRIX[uNodeNumber, uParameterNumber, cnOffAdress];
                }
                return 0;
            }

            public byte GetDP(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.DP];
                }
                return 0;
            }
            /// <summary>
            /// Bit 0 of the access byte.
            /// </summary>
            public bool IsExtended(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return Convert.ToBoolean(PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Access] & 0x01);
                }
                return false;
            }
            /// <summary>
            /// Whole access byte: bits 1..3 hold the mode level, bit 0 the extended flag, and bits
            /// 4, 5 and 6 the setable, editable and push-set flags read below.
            /// </summary>
            public byte GetAccessLvl(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    /* get parameter access level */
                    return PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Access];
                }
                return 0;
            }
            /// <summary>
            /// Bit 4 of the access byte.
            /// </summary>
            public bool IsSetable(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return Convert.ToBoolean(PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Access] & 0x10);
                }
                return false;
            }
            /// <summary>
            /// Bit 5 of the access byte.
            /// </summary>
            public bool IsEditable(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return Convert.ToBoolean(PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Access] & 0x20);
                }
                return false;
            }
            /// <summary>
            /// Bit 6 of the access byte.
            /// </summary>
            public bool IsPushSet(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return Convert.ToBoolean(PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Access] & 0x40);
                }
                return false;
            }

            /// <summary>
            /// Format byte cast to EnumFormatID; the default value for an invalid key.
            /// </summary>
            private EnumFormatID GetFormatID(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    /* get parameter format */
                    return (EnumFormatID)PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Format];
                }
                return default(EnumFormatID);
            }

            /// <summary>
            /// Returns a StructFormatID built from the format byte; false with a default one for an
            /// invalid key.
            /// </summary>
            public bool GetFormatID(StructNodeParameterNum structParameterNum, out StructFormatID structFormatID)
            {
                structFormatID = new StructFormatID();
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    /* get parameter format */
                    byte n = PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Format];
                    structFormatID = new StructFormatID(n);
                    return true;
                }


                return false;
            }
            /// <summary>
            /// True when the format byte shares a bit with EnumFormatID.IsImpact.
            /// </summary>
            public bool IsImpact(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return Convert.ToBoolean(GetFormatID(structParameterNum) & EnumFormatID.IsImpact);
                }
                return false;
            }
            /// <summary>
            /// True when the format byte shares a bit with EnumFormatID.IsNumList.
            /// </summary>
            public bool IsNumList(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return Convert.ToBoolean(GetFormatID(structParameterNum) & EnumFormatID.IsNumList);
                }
                return false;
            }

            /// <summary>
            /// True when the format byte shares a bit with EnumFormatID.IsTextList.
            /// </summary>
            public bool IsTextList(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return Convert.ToBoolean(GetFormatID(structParameterNum) & EnumFormatID.IsTextList);
                }
                return false;
            }
            /// <summary>
            /// Value number the parameter belongs to (offset 5). An invalid key gives 0, the same
            /// as value 0, which is why the CMatrix lookups check IsData first.
            /// </summary>
            public byte GetValueNum(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if ( structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.ValNum];
                }
                return 0;
            }
            /// <summary>
            /// Five characters from offset 17, cut at a zero byte.
            /// </summary>
            public string GetUnitName(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return GetString2(PARAMETERMATRIX, uNodeNumber, uParameterNumber, (byte)ParPfl.UnitName, (byte)ParPfl.UnitName_Len);
                }
                return "";
            }
            /// <summary>
            /// Designator word at offsets 22..23, high byte first.
            /// </summary>
            public int GetHelpCode(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return Convert.ToInt32((PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Designator] * 0x100) + PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Designator + 1]);
                }
                return 0;
            }
            /// <summary>
            /// Raw text-format byte of the parameter name; 0 means no name.
            /// </summary>
            public byte GetNameTextFormat(StructNodeParameterNum structParameterNum)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    return PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.TextFormat];
                }
                return 0;
            }
            /// <summary>
            /// Name length from the text-format byte: bits 0..6 minus one, doubled when bit 7 is
            /// set, read from offset 25. Example: 0x0B reads 10 characters, and 0x86 gives (6 - 1)
            /// * 2 = 10 as well.
            /// </summary>
            private string GetParameterName(StructNodeParameterNum structParameterNum)
            {
                int nCharAnzahl = 0;
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    if ((PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.TextFormat] & 128) == 0)
                    {
                        nCharAnzahl = (PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.TextFormat] & 127) - 1;
                    }
                    else
                    {
                        nCharAnzahl = ((PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.TextFormat] & 127) - 1) * 2;
                    }
                    return GetString2(PARAMETERMATRIX, uNodeNumber, uParameterNumber, (byte)ParPfl.ParName, nCharAnzahl);
                }
                return "";
            }
            /// <summary>
            /// Requires a valid key, a filled slot, a non-zero text-format byte and a non-empty
            /// name.
            /// </summary>
            public bool GetParameterName(StructNodeParameterNum structParameterNum, out string strPName)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber) && AdressIndex(structParameterNum) != 0 && GetNameTextFormat(structParameterNum) != 0)
                {
                    strPName = GetParameterName(structParameterNum).Trim();
                    if (!string.IsNullOrEmpty(strPName))
                    {
                        return true;
                    }
                }
                strPName = "";
                return false;
            }

            /// <summary>
            /// Allowed when the level in bits 1..3 of the access byte is not above the current
            /// level; e.g. access 0x0B gives level 5.
            /// </summary>
            public bool ValidatePrmAccessLevel(StructNodeParameterNum structParameterNum, EnumModeLevel enCurrentAccessLevel)
            {
                bool bIsValid = false;
                
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    byte uLevel = (byte)((PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Access] >> 1) & 0x07);
                    EnumModeLevel enlevel = (EnumModeLevel)uLevel;
                    if ((byte)enlevel > (byte)enCurrentAccessLevel)
                    {
                        bIsValid = false;
                    }
                    else
                    {
                        bIsValid = true;
                    }
                }
                return bIsValid;
            }

            /// <summary>
            /// Key of the owning value on the same node; false and a default key for an empty slot.
            /// </summary>
            public bool GetData(StructNodeParameterNum structParameterNum, out StructNodeValueNum structValueNum)
            {
                if(IsData(structParameterNum))
                {
                    byte uValueNumber = GetValueNum(structParameterNum);
                    structValueNum = new StructNodeValueNum(structParameterNum.M_uNode, uValueNumber);
                    return true;
                }
                structValueNum = new StructNodeValueNum();
                return false;
            }

            /// <summary>
            /// Same range/base construction as in ClassVM; the ref argument is replaced by a new
            /// object, not updated.
            /// </summary>
            public bool GetData(StructNodeParameterNum structParameterNum, ref ClassUnitRangeBase classUnitRangeBase)
            {
                classUnitRangeBase = new ClassUnitRangeBase();
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    if (PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.UnitBase + 1] + PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.UnitBase] * 0x100 != 0)
                    {
                        classUnitRangeBase.SetUnitBase(PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.UnitBase + 1] + PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.UnitBase] * 0x100 - 0x10000);
                    }
                    classUnitRangeBase.SetUnitRange(PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.UnitRange + 1] + PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.UnitRange] * 0x100);
                    return true;
                }
                return false;
            }


            /// <summary>
            /// Mode level from bits 1..3 of the access byte; Monitoring when the key is invalid.
            /// </summary>
            public bool GetData(StructNodeParameterNum structParameterNum, out EnumModeLevel enUserLevel)
            {
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    byte uLevel = (byte)((PARAMETERMATRIX[uNodeNumber, uParameterNumber, (byte)ParPfl.Access] >> 1) & 0x07);
                    enUserLevel = (EnumModeLevel)uLevel;
                    return true; 
                }
                enUserLevel = EnumModeLevel.Monitoring;
                return false;


            }
            public bool GetData(CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding, out CMatrix.ClassTransfer.ClassParameterProfile classParameterProfile)
            {
                return GetData(classParameterCoding.M_structNodeParameterNum, out classParameterProfile);
            }
            /// <summary>
            /// Copies the filled slot into a frame and decodes it. An empty slot prints a console
            /// message and gives null with false; the decoder throws FormatException if the stored
            /// frame is not DATA_PRM_PFL.
            /// </summary>
            public bool GetData(StructNodeParameterNum structParameterNum, out CMatrix.ClassTransfer.ClassParameterProfile classParameterProfile)
            {
                byte[,] u8FRAME = new byte[1, cnRcvBuffSize];
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    if (AdressIndex(structParameterNum) != 0)
                    {
                        for (int n = 0; n < cnRcvBuffSize; n++) { u8FRAME[0, n] = PARAMETERMATRIX[uNodeNumber, uParameterNumber, n]; }
                        classParameterProfile = new CMatrix.ClassTransfer.ClassParameterProfile(u8FRAME);
                        return true;
                    }
                    System.Console.WriteLine("DS nicht vorhanden ({0};{1})", uNodeNumber, uParameterNumber);
                }
                classParameterProfile = null;
                return false;
            }
            /// <summary>
            /// Raw copy of the slot; an empty slot gives an all-zero frame and false.
            /// </summary>
            public bool GetData(StructNodeParameterNum structParameterNum, out byte[,] DATA_FRAME)
            {
                bool bParameterIsData = false;
                DATA_FRAME = new byte[1, cnRcvBuffSize];
                byte uNodeNumber;
                byte uParameterNumber;
                if (structParameterNum.GetData(out uNodeNumber, out uParameterNumber))
                {
                    bParameterIsData = PARAMETERMATRIX[uNodeNumber, uParameterNumber, cnOffAdress] == 0 ? false : true;

                    if (bParameterIsData)
                    {
                        for (int n = 0; n < cnRcvBuffSize; n++)
                        { DATA_FRAME[0, n] = PARAMETERMATRIX[uNodeNumber, uParameterNumber, n]; }
                    }
                    else
                    {
                        for (int n = 0; n < cnRcvBuffSize; n++) { DATA_FRAME[0, n] = 0; }
                    }
                }
                return bParameterIsData;
            }
            /// <summary>
            /// Profiles of the node's parameters below min(nMaxParameterLen, 255) that hold data
            /// and pass the access check; gaps are skipped.
            /// </summary>
            public void GetData(StructNode structNode, EnumModeLevel enUserLevel, int nMaxParameterLen, out CMatrix.ClassTransfer.ClassParameterProfile[] classArrParameterProfile)
            {
                List<CMatrix.ClassTransfer.ClassParameterProfile> list = new List<CMatrix.ClassTransfer.ClassParameterProfile>();
                CMatrix.ClassTransfer.ClassParameterProfile classPP;
                byte nNodeNumber = structNode.M_uNode;

                int n = nMaxParameterLen < cnParameterNumberSize ? nMaxParameterLen : cnParameterNumberSize;
                for (int nNumber = 0; nNumber < n; nNumber++)
                {
                    StructNodeParameterNum structNumber = new StructNodeParameterNum(nNodeNumber, (byte)nNumber);
                    if( IsData(structNumber) 
                    && GetData(structNumber, out  classPP)
                    && classPP.Check(enUserLevel))
                    {
                        list.Add(classPP);
                    }
                }
                classArrParameterProfile = list.ToArray();
            }
            /// <summary>
            /// Every filled parameter slot, node 0..7 and then parameter-number order, with no
            /// access filtering.
            /// </summary>
            public void GetAllData(out CMatrix.ClassTransfer.ClassParameterProfile[] classArrParameterProfile)
            {
                List<CMatrix.ClassTransfer.ClassParameterProfile> list = new List<CMatrix.ClassTransfer.ClassParameterProfile>();
                CMatrix.ClassTransfer.ClassParameterProfile classPP;
                StructNodeParameterNum structNumber;
                for (byte nNode = 0; nNode < cnNUM_OF_NODES; nNode++)
                {
                    for (int nNumber = 0; nNumber < cnParameterNumberSize; nNumber++)
                    {
                        structNumber = new StructNodeParameterNum(nNode, (byte)nNumber);
                        if (GetData(structNumber, out  classPP))
                        {
                            list.Add(classPP);
                        }
                    }
                }

                classArrParameterProfile = list.ToArray();
            }


            /// <summary>
            /// Stores one DATA_PRM_PFL frame. Checks run in this order: a frame with a non-zero
            /// address and another command throws; a non-zero byte 0 returns false; an unchanged
            /// hash returns false; a zero address returns false without writing. Otherwise the slot
            /// is overwritten and the change flag raised. No hash list is kept and the frame's own
            /// numbers are not compared with the key.
            /// </summary>
            public bool Update(StructNodeParameterNum structParameterNum, byte[,] DATA_FRAME)
            {
                bool bUpdate = false;
                byte uNodeNumer;
                byte uParameterNumber;
                string strHashFrame;
                string strHashMatrix;
                strHashFrame = CreateHashCode(structParameterNum.M_uNode, structParameterNum.M_uParNum, DATA_FRAME);

                strHashMatrix = CreateHashCode(structParameterNum.M_uNode, structParameterNum.M_uParNum, PARAMETERMATRIX);

                if ((byte)(DATA_FRAME[0, cnOffIdentifier] & 0xf8) != (byte)EnumIdentifierID.DATA_PRM_PFL && DATA_FRAME[0, cnOffAdress] != 0)
                {
                    bUpdate = false;
                    throw new ArgumentException(string.Format("Error 4021a wrong protocol (DATA_PAR_PRF != {0:X2})", DATA_FRAME[0, cnOffIdentifier]));
                }
                if (DATA_FRAME[0, cnOffSOF] != 0)
                {
                    return false;
                }

                if (strHashFrame.CompareTo(strHashMatrix) == 0)
                {
                    return false;
                }
                if (structParameterNum.GetData(out uNodeNumer, out uParameterNumber)
                 && DATA_FRAME[0, cnOffAdress] != 0)
                {
                    if ((byte)(DATA_FRAME[0, cnOffIdentifier] & 0xf8) != (byte)EnumIdentifierID.DATA_PRM_PFL)
                    {
                        throw new ArgumentNullException("Error 4021 (frmMain.classPM.Update())");
                    }
                    for (int i = 0; i < cnRcvBuffSize; i++)
                    {
                        if (PARAMETERMATRIX[uNodeNumer, uParameterNumber, i] != DATA_FRAME[0, i])
                        {
                            PARAMETERMATRIX[uNodeNumer, uParameterNumber, i] = DATA_FRAME[0, i];
                        }
                    }
                    bUpdate = true;
                    IsChange = true;
                    Dump();
                }
                return bUpdate;
            }
            /// <summary>
            /// Key from the frame: parameter number at offset 4, node from the identifier's low
            /// three bits; all checks are left to the keyed Update.
            /// </summary>
            public bool Update(byte[,] DATA_FRAME)
            {
                byte uParameterNumber = DATA_FRAME[0, (byte)ParPfl.ParNum];
                byte uNodeNumber = (byte)(DATA_FRAME[0, cnOffIdentifier] & 7);
                StructNodeParameterNum structParameterNum = new StructNodeParameterNum(uNodeNumber, uParameterNumber);
                bool bUpdate = Update(structParameterNum, DATA_FRAME);
                return bUpdate;
            }
            /// <summary>
            /// Copies at most 263 bytes into a zero-filled [1, 263] frame, then stores it through
            /// Update(byte[,]).
            /// </summary>
            public bool Update(byte[] DATA_FRAME)
            {
                byte[,] u8Frame = new byte[1, cnRcvBuffSize];
                int nLen = cnRcvBuffSize > DATA_FRAME.Length ? DATA_FRAME.Length : cnRcvBuffSize;
                for (int i = 0; i < nLen; i++)
                {
                    u8Frame[0, i] = DATA_FRAME[i];
                }
                return this.Update(u8Frame);
            }
            /// <summary>
            /// Key under which a DATA_PRM_PFL frame would be stored.
            /// </summary>
            public static void GetInfo(byte[,] DATA_FRAME, out StructNodeParameterNum structParameterNum)
            {
                byte nParNum = DATA_FRAME[0, (byte)ParPfl.ParNum];    // name of a magnitude value (parameter)

                byte uNodeNumber = (byte)(DATA_FRAME[0, cnOffIdentifier] & 7);
                structParameterNum = new StructNodeParameterNum( uNodeNumber, nParNum);
            }
            private void Dump()
            {
            }

            #endregion
        }
        #endregion


    }
}

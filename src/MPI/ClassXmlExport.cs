/*
 * Converts parameter records to and from an XML layout, logs them as text, and converts between a
 * display value and a 16-bit scaled value. StructXmlParameter holds one parameter's node, value
 * and parameter numbers, its designators, its path and its display data, and can also be laid out
 * as a DataTable. XWriterAppend writes one record as a DataSet element whose child elements are
 * named after EnumXmlDataName members. Load reads a file back, keeping only DataSet elements whose
 * Typ is the Parameter name and whose ModuleDesignator is nonzero. The ConvertData overloads parse
 * single child elements for Load, and ClassDataSetTrace writes log text and does the scaling
 * arithmetic.
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Collections;
using System.Collections.Generic;
using CALDAZA;
using static MPI.CMatrix.ClassTransfer;

namespace MPI
{
    public class ClassXmlExport
    {
        public const string cnstrVersion = "1.0";        
        /// <summary>
        /// Element name that XWriterAppend writes and Load filters on; it is a static field rather
        /// than a const, so changing it at run time changes both sides.
        /// </summary>
        public static string cnstrDataSet = "DataSet";
    
        #region Enumerator
 
        /// <summary>
        /// Only the member names are used, through ToString, as XML element names. Renaming a
        /// member changes the file layout and stops Load from finding that element in existing
        /// files. The numeric values are not used here.
        /// </summary>
        private enum EnumXmlDataName : int
        {
            Version = 0,
            NodeNum,            
            ValNum,
            PrmNum,

            Typ,
            FullPath,
            ModusLevel,
            Device,
            Module,
            ValueName,
            ParameterName,

            Min1,
            Max1,
            Format,
            DP,
            Unit2,

            DefaultParameter,
            Parameter,
            UnitRange,
            UnitBase,
            PrmData,
            PrmMag,
            ParListe,
            ModuleDesignator,
            Designator,                       
            Help            
        };
        #endregion Enumerator

        /// <summary>
        /// One parameter record; the constants below are DataTable column names used by GetTable,
        /// not XML element names.
        /// </summary>
        public struct StructXmlParameter
        {
            const string cnstrStructNodePath = "StructNodePath";
            const string cnstrNodeNum = "NodeNum";
            const string cnstrValNum = "ValNum";
            const string cnstrPrmNum = "PrmNum";

            const string cnstrDataTyp = "DataTyp";
            const string cnstrFullPath = "FullPath";
            const string cnstrEnumModeLevel = "ModeLevel";
            const string cnstrModuleDesignator = "ModuleDesignator";
            const string cnstrDesignator = "Designator";
            
            const string cnstrStructFormatID = "FormatID";
            const string cnstrPrmData = "PrmData";
            const string cnstrPrmMag = "PrmMag";
            const string cnstrClassDP2 = "classDP";
            const string cnstrClassUnitRangeBase2 = "ClassUnitRangeBase2";

            const string cnstrClassParameterProfile = "ClassParameterProfile";
            const string cnstrClassParameterCoding_ParameterData = "ParameterData";
            
            const string cnstrStructShowPrmData = "ShowPrmData";
            const string cnstrStructShowDefPrmData = "DefPrmData";
            const string cnstrStructShowListPrmData = "ListPrmData";
            
            const string cnstrStrHelp = "Help";
            
            /// <summary>
            /// 255 in uValNum or uPrmNum marks that level as absent; see M_structNodePath.
            /// </summary>
            public byte uNodeNum;
            public byte uValNum;
            public byte uPrmNum;

            public EnumDataTyp enDataTyp;
            public string strFullPath; // [0]="DeviceName" [1]="ModuleName" [2]="ValueName" [3]="ParameterName" [4]="ParDataType" [5]="ParameterNumber" [6]="[RAnzahl]" [7]="[HorizontalAnzahl]"
            public EnumModeLevel enModeLevel;

            public int nModuleDesignator;
            public int nDesignator;

            /// <summary>
            /// The path depth depends on which numbers are 255. A byte cannot exceed 255, so the
            /// comparisons only match 255 itself. uValNum at 255 gives a node-only path even when
            /// uPrmNum is set. For example, 3, 7, 255 gives StructNodePath(3, 7), and 3, 7, 2 gives
            /// all three levels.
            /// </summary>
            public StructNodePath M_structNodePath
            {
                get 
                {
                    if (uValNum >= 255) return new StructNodePath(uNodeNum);
                    if (uPrmNum >= 255) return new StructNodePath(uNodeNum, uValNum);
                    return new StructNodePath(uNodeNum, uValNum, uPrmNum);
                }
            }

            /// <summary>
            /// Nullable. With no value, XWriterAppend writes an empty Format element and GetTable
            /// stores DBNull.
            /// </summary>
            public StructFormatID? structFormatID;            
            public ClassDP classDP2;
            public ClassUnitRangeBase classUnitRangeBase2;
            public ClassParameterProfile classParameterProfile;
            public ClassParameterCoding_ParameterData classParameterCoding_ParameterData;
            
            public StructShowData structShowPrmData;
            public StructShowData structShowDefPrmData;
            public StructShowData[] structShowListPrmData;
            
            public string strHelp;

            /// <summary>
            /// Load fills these from the PrmData and PrmMag elements. XWriterAppend writes those
            /// elements from classParameterCoding_ParameterData, not from these two fields.
            /// </summary>
            public uint uPrmData;
            public uint uPrmMag;

            /// <summary>
            /// Wraps this record in a one-element array, so the result is a one-row table.
            /// </summary>
            public DataTable GetTable()
            {
                return GetTable(new StructXmlParameter[] { this });
            }

            /// <summary>
            /// Builds one column per field, typed with the field's type, and adds one row per array
            /// element in array order. An empty array gives a table with all its columns and no
            /// rows.
            /// </summary>
            public static DataTable GetTable(StructXmlParameter[] arrStructXmlParameter)
            {
                DataTable dt = new DataTable("StructXmlParameter");
                dt.Columns.Add(cnstrStructNodePath, typeof(StructNodePath));
                dt.Columns.Add(cnstrNodeNum, typeof(byte));
                dt.Columns.Add(cnstrValNum, typeof(byte));
                dt.Columns.Add(cnstrPrmNum, typeof(byte));

                dt.Columns.Add(cnstrDataTyp, typeof(EnumDataTyp));
                dt.Columns.Add(cnstrFullPath, typeof(string));
                dt.Columns.Add(cnstrEnumModeLevel, typeof(EnumModeLevel));
                dt.Columns.Add(cnstrModuleDesignator, typeof(int));
                dt.Columns.Add(cnstrDesignator, typeof(int));

                dt.Columns.Add(cnstrStructFormatID, typeof(StructFormatID));
                dt.Columns.Add(cnstrPrmData, typeof(uint));
                dt.Columns.Add(cnstrPrmMag, typeof(uint));
                dt.Columns.Add(cnstrClassDP2, typeof(ClassDP));
                dt.Columns.Add(cnstrClassUnitRangeBase2, typeof(ClassUnitRangeBase));

                dt.Columns.Add(cnstrClassParameterProfile, typeof(ClassParameterProfile));
                dt.Columns.Add(cnstrClassParameterCoding_ParameterData, typeof(ClassParameterCoding_ParameterData));

                dt.Columns.Add(cnstrStructShowPrmData, typeof(StructShowData));
                dt.Columns.Add(cnstrStructShowDefPrmData, typeof(StructShowData));
                dt.Columns.Add(cnstrStructShowListPrmData, typeof(StructShowData[]));

                dt.Columns.Add(cnstrStrHelp, typeof(string));
                for (int i = 0; i < arrStructXmlParameter.Length; ++i)
                {
                    DataRow dr = dt.Rows.Add();

                    dr[cnstrStructNodePath] = arrStructXmlParameter[i].M_structNodePath;
                    dr[cnstrNodeNum] = arrStructXmlParameter[i].uNodeNum;
                    dr[cnstrValNum] = arrStructXmlParameter[i].uValNum;
                    dr[cnstrPrmNum] = arrStructXmlParameter[i].uPrmNum;
                    
                    dr[cnstrDataTyp] = arrStructXmlParameter[i].enDataTyp;
                    dr[cnstrFullPath] = arrStructXmlParameter[i].strFullPath;
                    dr[cnstrEnumModeLevel] = arrStructXmlParameter[i].enModeLevel;
                    dr[cnstrModuleDesignator] = arrStructXmlParameter[i].nModuleDesignator;
                    dr[cnstrDesignator] = arrStructXmlParameter[i].nDesignator;
                  
                    // The cast to object lets ?? work: a nullable with no value boxes to null and
                    // becomes DBNull, while a set value boxes as the plain StructFormatID.
                    dr[cnstrStructFormatID] = (object)arrStructXmlParameter[i].structFormatID ?? DBNull.Value;
                    dr[cnstrPrmData] = arrStructXmlParameter[i].uPrmData;
                    dr[cnstrPrmMag] = arrStructXmlParameter[i].uPrmMag;
                    dr[cnstrClassDP2] = arrStructXmlParameter[i].classDP2;
                    dr[cnstrClassUnitRangeBase2] = arrStructXmlParameter[i].classUnitRangeBase2;

                    dr[cnstrClassParameterProfile] = arrStructXmlParameter[i].classParameterProfile;
                    dr[cnstrClassParameterCoding_ParameterData] = arrStructXmlParameter[i].classParameterCoding_ParameterData;

                    dr[cnstrStructShowPrmData] = arrStructXmlParameter[i].structShowPrmData;
                    dr[cnstrStructShowDefPrmData] = arrStructXmlParameter[i].structShowDefPrmData;
                    dr[cnstrStructShowListPrmData] = arrStructXmlParameter[i].structShowListPrmData;

                    dr[cnstrStrHelp] = arrStructXmlParameter[i].strHelp;
                    
                }
                return dt;
            }

            /// <summary>
            /// ClassDataSetTrace uses this text as the label of each record in the log.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} {1} {2}", nModuleDesignator, M_structNodePath, structShowPrmData);
            }
        }

        /// <summary>
        /// Writes one DataSet element into a writer the caller owns. The caller has to open and
        /// close the surrounding root element, because Load reads the root's direct children. Load
        /// finds children by name, so the order of elements here does not matter to it. The German
        /// texts are written as XML comments, which Load ignores.
        /// </summary>
        public static void XWriterAppend(XmlWriter writer, StructXmlParameter structXmlParameter)
        {
            writer.WriteStartElement(cnstrDataSet);

            // A record with ModuleDesignator 0 is still written, but Load skips it; the XML
            // comment warns whoever edits the file.
            if (structXmlParameter.nModuleDesignator == 0)
            {
                writer.WriteComment("Achtung: Parameter kann nicht importiert werden, da der ModuleDesignator = 0 ist !");
            }


            // Zero-padded to five digits, so 42 becomes "00042"; int.Parse in Load accepts the
            // leading zeros.
            writer.WriteElementString(EnumXmlDataName.ModuleDesignator.ToString(), string.Format("{0:00000}", structXmlParameter.nModuleDesignator));
            writer.WriteElementString(EnumXmlDataName.Designator.ToString(), string.Format("{0:00000}", structXmlParameter.nDesignator));


            writer.WriteElementString(EnumXmlDataName.NodeNum.ToString(), structXmlParameter.uNodeNum.ToString());
            writer.WriteElementString(EnumXmlDataName.ValNum.ToString(), structXmlParameter.uValNum.ToString());
            // The 255 marker is written as an empty PrmNum element. Load leaves an empty value at
            // the new struct's default of 0.
            if (structXmlParameter.uPrmNum < 255)
            {
                writer.WriteElementString(EnumXmlDataName.PrmNum.ToString(), structXmlParameter.uPrmNum.ToString());
            }
            else
            {
                writer.WriteElementString(EnumXmlDataName.PrmNum.ToString(), "");
            }

            writer.WriteElementString(EnumXmlDataName.Typ.ToString(), structXmlParameter.enDataTyp.ToString());
            writer.WriteElementString(EnumXmlDataName.FullPath.ToString(), structXmlParameter.strFullPath);
            writer.WriteElementString(EnumXmlDataName.ModusLevel.ToString(), structXmlParameter.enModeLevel.ToString());

            // Split always returns at least one item, so Device is always written.
            // "Dev\Mod\Val\Prm" fills all four elements, while "Dev\Mod" leaves ValueName and
            // ParameterName empty. A null strFullPath throws here.
            string[] arrPath = structXmlParameter.strFullPath.Split('\\');
            writer.WriteElementString(EnumXmlDataName.Device.ToString(), arrPath.Length > 0 ? arrPath[0] : "");
            writer.WriteElementString(EnumXmlDataName.Module.ToString(), arrPath.Length > 1 ? arrPath[1] : "");
            writer.WriteElementString(EnumXmlDataName.ValueName.ToString(), arrPath.Length > 2 ? arrPath[2] : "");
            writer.WriteElementString(EnumXmlDataName.ParameterName.ToString(), arrPath.Length > 3 ? arrPath[3] : "");

            // Min1 and Max1 take the profile's bounds; a null profile writes empty elements. Load
            // does not read either element back.
            writer.WriteElementString(EnumXmlDataName.Min1.ToString(), structXmlParameter.classParameterProfile != null ? structXmlParameter.classParameterProfile.M_PLBoarder.ToString() : "");
            writer.WriteElementString(EnumXmlDataName.Max1.ToString(), structXmlParameter.classParameterProfile != null ? structXmlParameter.classParameterProfile.M_PUBoarder.ToString() : "");
            // Load recovers the ID only if this text contains "0x" followed by two hex digits.
            writer.WriteElementString(EnumXmlDataName.Format.ToString(), structXmlParameter.structFormatID.HasValue ? structXmlParameter.structFormatID.ToString() : "");
            writer.WriteElementString(EnumXmlDataName.DP.ToString(), structXmlParameter.classDP2 != null ? structXmlParameter.classDP2.M_u8DP.ToString() : "");
            // Unit2 is the one unit Load applies to the default value, the current value and every
            // list entry.
            writer.WriteElementString(EnumXmlDataName.Unit2.ToString(), structXmlParameter.structShowDefPrmData.M_strUnit);

            // Each entry ends with ';' and entries are separated by line breaks, so entries "1"
            // and "2" give "1;", a line break, then "2;". Load strips the line breaks and splits
            // on ';', so an entry that contains ';' reads back as two entries.
            if (structXmlParameter.structShowListPrmData != null)
            {
                StringBuilder strBuilder = new StringBuilder();
                for (int i = 0; i < structXmlParameter.structShowListPrmData.Length; ++i)
                {
                    if (i > 0) strBuilder.AppendLine();
                    strBuilder.AppendFormat("{0};", structXmlParameter.structShowListPrmData[i].M_strData);
                }
                writer.WriteElementString(EnumXmlDataName.ParListe.ToString(), strBuilder.ToString());
            }
            else
            {
                writer.WriteElementString(EnumXmlDataName.ParListe.ToString(), "");
            }
            
            writer.WriteElementString(EnumXmlDataName.DefaultParameter.ToString(), structXmlParameter.structShowDefPrmData.M_strData);
            // The comment points the file's editor at the Parameter element, which Load reads into
            // structShowPrmData.
            writer.WriteComment("Achtung: nur Parameter verändern bzw. Einträge aus der Liste nehmen!");
            writer.WriteElementString(EnumXmlDataName.Parameter.ToString(), structXmlParameter.structShowPrmData.M_strData);

            // F0 rounds to a whole number, so 1000.6 is written as "1001". Load parses UnitRange
            // as uint and UnitBase as int, so a negative range reads back as 0.
            if (structXmlParameter.classUnitRangeBase2 == null)
            {
                writer.WriteElementString(EnumXmlDataName.UnitRange.ToString(), "");
                writer.WriteElementString(EnumXmlDataName.UnitBase.ToString(), "");
            }
            else
            {
                writer.WriteElementString(EnumXmlDataName.UnitRange.ToString(), string.Format("{0:F0}",structXmlParameter.classUnitRangeBase2.M_dbUnitRange));
                writer.WriteElementString(EnumXmlDataName.UnitBase.ToString(), string.Format("{0:F0}",structXmlParameter.classUnitRangeBase2.M_dbUnitBase));
            }
            writer.WriteElementString(EnumXmlDataName.PrmData.ToString(), structXmlParameter.classParameterCoding_ParameterData != null ? structXmlParameter.classParameterCoding_ParameterData.M_uParData.ToString() : "");
            writer.WriteElementString(EnumXmlDataName.PrmMag.ToString(), structXmlParameter.classParameterCoding_ParameterData != null ? structXmlParameter.classParameterCoding_ParameterData.M_uParMag.ToString() : "");
            writer.WriteElementString(EnumXmlDataName.Help.ToString(), structXmlParameter.strHelp);
            
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns the text of the first direct child named after the enum member, or "" when there
        /// is no such child. Any exception is swallowed, so callers cannot tell a missing element
        /// from an empty one.
        /// </summary>
        private static string GetElementValue(XElement xElement, EnumXmlDataName enXmlDataName)
        {
            string strData = "";
            try
            {
                string str = enXmlDataName.ToString();
                if (xElement.Element(str) != null)
                {
                    strData = xElement.Element(str).Value;
                }
            }
            catch (System.Exception) { }

            return strData;
        }

        /// <summary>
        /// Reads the whole file into memory. Exceptions from XElement.Load, such as a missing file
        /// or malformed XML, reach the caller. FullPath, Unit2, UnitRange, UnitBase, ParListe and
        /// Help are read directly and must exist in every kept element, or the whole load throws.
        /// Fields read through ConvertData tolerate missing elements and keep their defaults.
        /// </summary>
        public static StructXmlParameter[] Load(string strFilename)
        {
            List<StructXmlParameter> listStructXmlParameter = new List<StructXmlParameter>();
            XElement root = XElement.Load(strFilename);
            IEnumerable<XElement> xElements =
                from el in root.Elements()
                select el;

            StringBuilder sBuilder = new StringBuilder();
            foreach (XElement xElement in xElements)
            {
                string strVersion = GetElementValue(xElement, EnumXmlDataName.Version);

                // Root children with any other name are ignored.
                if (xElement.Name != cnstrDataSet) continue;
                {
                    string strTyp = GetElementValue(xElement, EnumXmlDataName.Typ);
                    // An exact, case-sensitive match against the enum name, which is the same text
                    // XWriterAppend writes for Typ.
                    if (strTyp == EnumDataTyp.Parameter.ToString())
                    {
                        int nModuleDesignator = 0;
                        // Parsed first only to decide whether to skip the element: a missing,
                        // empty, unparsable or zero value all give 0 and skip the record. It is
                        // parsed again into the struct below.
                        ConvertData(ref nModuleDesignator, xElement, EnumXmlDataName.ModuleDesignator, ref sBuilder);
                        if(nModuleDesignator == 0) continue;

                        StructXmlParameter structXmlParameter = new StructXmlParameter();
                       
                        byte u8DP = 0;
                        string strUnit2, strUnitRange, strUnitBase;
                        strUnit2 = strUnitRange = strUnitBase = "";
                        string[] arrParListe = new string[0];
                        
                        ConvertData(ref structXmlParameter.nModuleDesignator, xElement, EnumXmlDataName.ModuleDesignator, ref sBuilder);
                        ConvertData(ref structXmlParameter.nDesignator, xElement, EnumXmlDataName.Designator, ref sBuilder);
                        
                        ConvertData(ref structXmlParameter.uNodeNum, xElement, EnumXmlDataName.NodeNum, ref sBuilder);
                        ConvertData(ref structXmlParameter.uValNum, xElement, EnumXmlDataName.ValNum, ref sBuilder);
                        ConvertData(ref structXmlParameter.uPrmNum, xElement, EnumXmlDataName.PrmNum, ref sBuilder);
                        structXmlParameter.strFullPath = xElement.Element(EnumXmlDataName.FullPath.ToString()).Value;
                                               
                        ConvertData(ref structXmlParameter.structFormatID, xElement, EnumXmlDataName.Format, ref sBuilder);
                        
                        // classDP2 is created only when DP is present and fits in a byte;
                        // otherwise it stays null.
                        if (ConvertData(ref u8DP, xElement, EnumXmlDataName.DP, ref sBuilder))
                        {
                            structXmlParameter.classDP2 = new ClassDP(u8DP);
                        }
                        
                        strUnit2 = xElement.Element(EnumXmlDataName.Unit2.ToString()).Value;
                        strUnitRange = xElement.Element(EnumXmlDataName.UnitRange.ToString()).Value;
                        strUnitBase = xElement.Element(EnumXmlDataName.UnitBase.ToString()).Value;

                        uint nUnitRange;
                        int nUnitBase;
                        // A failed parse leaves 0, so unlike classDP2 a ClassUnitRangeBase is
                        // always created, even from empty elements.
                        uint.TryParse(strUnitRange, out nUnitRange);
                        int.TryParse(strUnitBase, out nUnitBase);
                        structXmlParameter.classUnitRangeBase2 = new ClassUnitRangeBase(nUnitRange, nUnitBase);
                        
                        // Unit2 has to be read before these calls because it is passed in as the
                        // unit.
                        ConvertData(ref structXmlParameter.structShowDefPrmData, strUnit2, xElement, EnumXmlDataName.DefaultParameter, ref sBuilder);
                        ConvertData(ref structXmlParameter.structShowPrmData, strUnit2, xElement, EnumXmlDataName.Parameter, ref sBuilder);
 
                        string strListe = xElement.Element(EnumXmlDataName.ParListe.ToString()).Value;
                        if (!string.IsNullOrEmpty(strListe))
                        {
                            // "1;\r\n2;" becomes "1;2;", then "1;2" after TrimEnd, then the
                            // entries "1" and "2", each trimmed. A list of only separators gives
                            // an empty array, while an empty element leaves the field null.
                            string str = strListe.Replace("\r", "").Replace("\n", "").TrimEnd(';');
                            arrParListe = str.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                            List<StructShowData> structShowListPrmData = new List<StructShowData>();
                            foreach(string strParEntry in arrParListe)
                            {
                                StructShowData structShowData = new StructShowData(strParEntry.Trim(), strUnit2);
                                structShowListPrmData.Add(structShowData);
                            }
                            structXmlParameter.structShowListPrmData = structShowListPrmData.ToArray();
                        }

                        ConvertData(ref structXmlParameter.uPrmData, xElement, EnumXmlDataName.PrmData, ref sBuilder);
                        ConvertData(ref structXmlParameter.uPrmMag, xElement, EnumXmlDataName.PrmMag, ref sBuilder);

                        structXmlParameter.strHelp = xElement.Element(EnumXmlDataName.Help.ToString()).Value;
                        listStructXmlParameter.Add(structXmlParameter);
                    }

                }
            }
            return listStructXmlParameter.ToArray();
        }

        /// <summary>
        /// Returns true only when the element is non-empty and parses. A missing or empty element
        /// returns false with no message. A parse error, such as "300" overflowing a byte, appends
        /// a FormatError message. In both failure cases uData keeps its previous value.
        /// </summary>
        static bool ConvertData(ref byte uData, XElement xElement, EnumXmlDataName enXmlDataName, ref StringBuilder sBuilder)
        {
            try
            {
                string strData = GetElementValue(xElement, enXmlDataName);
                if (!string.IsNullOrEmpty(strData))
                {
                    uData = byte.Parse(strData);
                    return true;
                }
            }
            catch (System.Exception e)
            {   
                sBuilder.AppendFormat("FormatError: {0}", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Same contract as the byte overload, parsed as int.
        /// </summary>
        static bool ConvertData(ref int uData, XElement xElement, EnumXmlDataName enXmlDataName, ref StringBuilder sBuilder)
        {
            try
            {
                string strData = GetElementValue(xElement, enXmlDataName);
                if (!string.IsNullOrEmpty(strData))
                {
                    uData = int.Parse(strData);
                    return true;
                }
            }
            catch (System.Exception e)
            {
                sBuilder.AppendFormat("FormatError: {0}", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Same contract as the byte overload; uint.Parse rejects negative text, which is then
        /// reported as a FormatError.
        /// </summary>
        static bool ConvertData(ref uint uData, XElement xElement, EnumXmlDataName enXmlDataName, ref StringBuilder sBuilder)
        {
            try
            {
                string strData = GetElementValue(xElement, enXmlDataName);
                if (!string.IsNullOrEmpty(strData))
                {
                    uData = uint.Parse(strData);
                    return true;
                }
            }
            catch (System.Exception e)
            {
                sBuilder.AppendFormat("FormatError: {0}", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Same contract. An empty element leaves structShowData unchanged, and an exception from
        /// the StructShowData constructor is reported as a FormatError.
        /// </summary>
        static bool ConvertData(ref StructShowData structShowData, string strUnit, XElement xElement, EnumXmlDataName enXmlDataName, ref StringBuilder sBuilder)
        {
            try
            {
                string strData = GetElementValue(xElement, enXmlDataName);
                if (!string.IsNullOrEmpty(strData))
                {
                    structShowData = new StructShowData(strData, strUnit);
                    return true;
                }
            }
            catch (System.Exception e)
            {
                sBuilder.AppendFormat("FormatError: {0}", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Takes the two characters after the first "0x" as a hex byte; with the example text, "FF"
        /// gives 255. Fewer than two characters after "0x", or no "0x" at all, returns false with
        /// no message. Non-hex characters throw inside Convert.ToByte and are reported as a
        /// FormatError.
        /// </summary>
        static bool ConvertData(ref StructFormatID? structFormatID, XElement xElement, EnumXmlDataName enXmlDataName, ref StringBuilder sBuilder)
        {
            try
            {
                string strData = GetElementValue(xElement, enXmlDataName);
                if (!string.IsNullOrEmpty(strData))
                {   //Beispiel:  FL 0xFFFFFFFF 16/hex        
                    int startIdx = strData.IndexOf("0x");
                    if (startIdx != -1)
                    {
                        startIdx += "0x".Length;
                        if (strData.Length >= startIdx + 2)
                        {
                            string strID = strData.Substring(startIdx, 2);
                            byte uData = Convert.ToByte(strID,16);
                            structFormatID = new StructFormatID(uData);
                            return true;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                sBuilder.AppendFormat("FormatError: {0}", e.Message);
            }
            return false;
        }
    }

    /// <summary>
    /// Writes diagnostic text to a log file and converts between display values and 16-bit scaled
    /// values.
    /// </summary>
    class ClassDataSetTrace
    {
        /// <summary>
        /// Built once, when the type is first used, by joining the work path and the file name with
        /// no separator added between them.
        /// </summary>
        static readonly string m_strFilename = mdiMPI.GetMPIWorkPath() + "TraceDataSet.log";
        /// <summary>
        /// Counts Save calls in this process: the first call overwrites the log and later calls
        /// append to it.
        /// </summary>
        static int m_nSaveData = 0;
        static bool Save(string strData)
        {
            if (m_nSaveData++ == 0)
            {
                File.WriteAllText(m_strFilename, strData, Encoding.UTF8);
            }
            else
            {
                File.AppendAllText(m_strFilename, strData, Encoding.UTF8);
            }
            return true;
        }

        /// <summary>
        /// Writes one line per table with its index and name.
        /// </summary>
        public static bool Save(DataSet ds)
        {
            StringBuilder sBuilder = new StringBuilder(1024);
            int i = 0;
            foreach (DataTable dt in ds.Tables)
            {
                sBuilder.AppendFormat("Tab[{0}]: {1}\r\n", i++, dt.TableName);
            }
            return Save(sBuilder.ToString());
        }

        /// <summary>
        /// Writes a header, then for each record its index, its ToString text and its full path,
        /// followed by lines indented by ten spaces for DP, unit and each list entry. A null DP or
        /// unit object is logged as "null". An empty array still writes the header.
        /// </summary>
        public static bool Save(ClassXmlExport.StructXmlParameter[] arrStructXmlParameter)
        {
            bool blSave = false;
            StringBuilder sBuilder = new StringBuilder(1024);
            string strIndent = new string(' ', 10);
            sBuilder.AppendFormat("\r\n--- DataSet ---\r\n");

            for (int i = 0; i < arrStructXmlParameter.Length; ++i)
            {
                string strFullPath = arrStructXmlParameter[i].strFullPath != null ? arrStructXmlParameter[i].strFullPath : "";
                StructShowData[] showData = arrStructXmlParameter[i].structShowListPrmData;

                sBuilder.AppendFormat("{0}. \"{1}\"\t-> \"{2}\"\r\n", i, arrStructXmlParameter[i], strFullPath);
                sBuilder.Append(strIndent);
                sBuilder.AppendFormat("DP:    {0}\r\n", arrStructXmlParameter[i].classDP2 != null ? arrStructXmlParameter[i].classDP2.ToString() : "null");
                sBuilder.Append(strIndent);
                sBuilder.AppendFormat("Unit: {0}\r\n", arrStructXmlParameter[i].classUnitRangeBase2 != null ? arrStructXmlParameter[i].classUnitRangeBase2.ToString() : "null");

                if (showData != null)
                {
                    for (int k = 0; k < showData.Length; ++k)
                    {
                        sBuilder.Append(strIndent);
                        sBuilder.AppendFormat("[{0}] = \"{1}\"\r\n", k, showData[k]);
                    }
                }

                blSave = true;
            }
        
            blSave = Save(sBuilder.ToString());
            return blSave;
        }

        /// <summary>
        /// Scales a display value into the 0–65535 range. The value is first multiplied by
        /// Multiplicator_2; then (value − UnitBase) × 65536 / UnitRange is computed. For example, a
        /// product of 150 with UnitBase 100 and UnitRange 1000 gives 3276.8, which is clamped and
        /// rounded by Convert.ToUInt32 to 3277. Text that does not parse in the current culture
        /// returns 0.
        /// </summary>
        public static uint Calculate(string strShowData, ClassDP classDP, ClassUnitRangeBase classUnitRangeBase)
        {
            uint uValue = 0;
            double dbValue = 0;
            double result = 0;
            if (double.TryParse(strShowData, out dbValue))
            {
                double UnitBase = classUnitRangeBase.M_dbUnitBase;
                double UnitRange = classUnitRangeBase.M_dbUnitRange;
                double dbMult = classDP.Multiplicator_2;
                double dbValueMult = dbValue * dbMult;
                // A range of 0 is treated as 65536, which makes the scaled value simply the
                // product minus UnitBase.
                if (UnitRange == 0) UnitRange = 65536;
                result = (dbValueMult - UnitBase) * 65536 / UnitRange;
                uValue = Convert.ToUInt32(Math.Min(Math.Max(result, 0), UInt16.MaxValue));
                if (uValue > UInt16.MaxValue) uValue = UInt16.MaxValue;
            }
            return uValue;
        }

        /// <summary>
        /// Inverts the scaling. For example, 32768 with UnitRange 1000 and UnitBase 100 gives
        /// 32768/65536 × 1000 + 100 = 600. That result is divided by Multiplicator_2 and rounded to
        /// the digits in the low three bits of M_u8DP, which allows 0–7 decimal places. The return
        /// value shows all three stages, while strTest receives only the unit string.
        /// </summary>
        public static string Calculate(uint uPrmMag, ClassDP classDP, ClassUnitRangeBase classUnitRangeBase, out string strTest)
        {            
            string strData = "";
 
            double UnitBase = classUnitRangeBase.M_dbUnitBase;
            double UnitRange = classUnitRangeBase.M_dbUnitRange;

            classDP.GetIncData();
            // Only the low 16 bits count, so 0x12345 is treated as 0x2345.
            double dbPrmMag = Convert.ToDouble(uPrmMag & 0xFFFF);
            if (UnitRange == 0) UnitRange = 65536;
            double dbValueMult = (dbPrmMag / 65536 * UnitRange + UnitBase);
            double dbValue = dbValueMult / classDP.Multiplicator_2;
            dbValue = Math.Round(dbValue, (classDP.M_u8DP & 0x7));
            strData = string.Format("{0} -> {1} -> {2}", dbValueMult, dbValue, classDP.GetUnitString(dbValue));
            strTest = classDP.GetUnitString(dbValue);
            return strData;
        }

    }
}

/*
 * Keeps the coded values and parameters of a parameter matrix, looks up names and paths through
 * that matrix, and writes everything to binary files. Value codings and parameter codings sit in
 * two dictionaries keyed by node numbers, and the matrix supplies the profiles, names and
 * user-level checks. GetParameter narrows the stored parameter codings to those a given user level
 * may edit. Save writes length-prefixed raw records, while Save2 writes a BinaryFormatter stream
 * headed by a count record. Load only traces and optionally displays an XML export. The nested
 * ClassInData turns a displayed parameter value into a 16-bit raw value, either by scaling or by
 * its position in a drop-down list.
 */
using static MPI.CMatrix;
using static MPI.CMatrix.ClassTransfer;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using CALDAZA;

namespace MPI
{
    /// 'uParData' (actual parameter value) = 'uOffsParDat' (offset of parameter) + 'M_nOffset' (current offset of control-value in dropdown)
    internal class ClassDataBase
    {
        /// <summary>
        /// Source of profiles, names and paths; GetPath and Save2 tolerate null here, while
        /// GetInfo, GetParameter and Save dereference it directly.
        /// </summary>
        private CMatrix m_cMatrix;
        /// <summary>
        /// Header record for Save2; the attribute is required because BinaryFormatter serializes it
        /// as the first object of the stream.
        /// </summary>
        [Serializable]
        private struct StructInfo
        {
            /// <summary>
            /// Chaining to this() default-initialises the auto-properties so the struct is fully
            /// assigned before the setters run.
            /// </summary>
            public StructInfo(string strKennung, EnumVersion enVersion)
                : this()
            {
                this.M_strKennung = strKennung;
                this.M_enVersion = enVersion;
            }

            public string M_strKennung { get; private set; }

            public EnumVersion M_enVersion { get; private set; }

            /// <summary>
            /// Used as a flag by Save2: 1 when a matrix object follows the header, 0 when none
            /// does.
            /// </summary>
            public int M_nClassMatrixLen { get; set; }

            /// <summary>
            /// Number of value-coding objects Save2 writes after the header and optional matrix.
            /// </summary>
            public int M_nClassValueCodingLen { get; set; }

            /// <summary>
            /// Number of parameter-coding objects Save2 writes last.
            /// </summary>
            public int M_nClassParameterCodingLen { get; set; }

            /// <summary>
            /// For the default header this yields "RST; Version001", because enums format by member
            /// name.
            /// </summary>
            public override string ToString()
            {
                string strInfo = string.Format("{0}", M_strKennung);
                strInfo += string.Format("; {0}", M_enVersion);
                return strInfo;
            }

            public enum EnumVersion { Version001 = 1, }
        }

        /// <summary>
        /// Default header; Save2 overwrites its three counts on every call, so they reflect the
        /// most recent save.
        /// </summary>
        private StructInfo m_structInfo = new StructInfo("RST", StructInfo.EnumVersion.Version001);

        /// <summary>
        /// Value codings keyed by node/value number; a second coding with the same key replaces the
        /// first.
        /// </summary>
        private Dictionary<StructNodeValueNum, ClassValueCoding> m_dicClassValueCoding = new Dictionary<StructNodeValueNum, ClassValueCoding>();

        /// <summary>
        /// Parameter codings keyed by node/parameter number; GetParameter, Save, Save2 and ToString
        /// all enumerate this dictionary.
        /// </summary>
        private Dictionary<StructNodeParameterNum, ClassParameterCoding_ParameterData> m_dicClassParameterCoding = new Dictionary<StructNodeParameterNum, ClassParameterCoding_ParameterData>();

        /// <summary>
        /// Set data that GetData hands out as an array copy.
        /// </summary>
        private List<ClassParameterCoding_SetData> m_listClassParameterCoding_SetData = new List<ClassParameterCoding_SetData>();

        public ClassDataBase(CMatrix cMatrix)
        {
            m_cMatrix = cMatrix;
        }

        /// <summary>
        /// Assigns new collections instead of clearing the old ones, so arrays already returned
        /// from them keep their contents.
        /// </summary>
        private void Empty()
        {
            m_dicClassValueCoding = new Dictionary<StructNodeValueNum, ClassValueCoding>();
            m_dicClassParameterCoding = new Dictionary<StructNodeParameterNum, ClassParameterCoding_ParameterData>();
            m_listClassParameterCoding_SetData = new List<ClassParameterCoding_SetData>();
        }

        /// <summary>
        /// Only swaps the matrix reference; the stored codings are kept and are then looked up
        /// against the new matrix.
        /// </summary>
        public void Add(CMatrix cMatrix)
        {
            m_cMatrix = cMatrix;
        }

        public void Add(ClassValueCoding classValueCoding)
        {
            StructNodeValueNum key = classValueCoding.M_structNodeValueNum;
            // The indexer overwrites an existing key rather than throwing as Dictionary.Add would,
            // so re-adding a coding updates it.
            m_dicClassValueCoding[key] = classValueCoding;
        }

        public void Add(ClassParameterCoding_ParameterData classParameterCoding)
        {
            StructNodeParameterNum key = classParameterCoding.M_structNodeParameterNum;
            m_dicClassParameterCoding[key] = classParameterCoding;
        }

        /// <summary>
        /// loads the exported parameter list from an xml-file
        /// </summary>
        public bool Load(string strFilename)
        {
            // Runs the private overload with the currently held matrix.
            return Load(strFilename, m_cMatrix);
        }

        private bool Load(string strFilename, CMatrix cMatrix)
        {
            // The result is whatever ClassDataSetTrace.Save reports; the parsed records are not
            // added to this object's dictionaries, and any exception is logged and gives false.
            bool bResult = false;

            try
            {
                // load xml-file
                ClassXmlExport.StructXmlParameter[] structArrXmlParameter = ClassXmlExport.Load(strFilename);

                // visualize Parameter-Dataset
                bResult = ClassDataSetTrace.Save(structArrXmlParameter);

                // Only when the command-line info switch is set are the parsed records
                // additionally shown as a table.
                if (mdiMPI.m_classCmdLine.IsInfo)
                {
                    DataTable dataTable = ClassXmlExport.StructXmlParameter.GetTable(structArrXmlParameter);
                    FormShowTable.showDialog(dataTable);
                }
            }
            catch (Exception ex)
            {
                // Log-File
                string strMessage = string.Format("ClassDataBase.Load({0})", strFilename);
                ClassLogFile.TraceException(strMessage, ex);
            }

            return bResult;
        }

        /// <summary>
        /// limits output-parameters to the editable ones visible at the selected user_level
        /// </summary>
        /// <param name="classArrParameterCoding"></param>
        /// <param name="enUserLevel"></param>
        public int GetParameter(out ClassParameterCoding_ParameterData[] classArrParameterCoding, EnumModeLevel enUserLevel)
        {
            // A coding is kept only when the matrix has a profile for its parameter number, that
            // profile passes Check for the level, is editable and has a non-empty name; codings
            // without a profile are dropped.
            List<ClassParameterCoding_ParameterData> listClsPaDt = new List<ClassParameterCoding_ParameterData>();

            // GetParameter without limit on output-parameters
            GetParameter(out classArrParameterCoding);

            // Reused as the out target of every lookup, so its value is only meaningful when
            // GetData returns true.
            ClassParameterProfile classParameterProfile;
            foreach (ClassParameterCoding_ParameterData classParameterCoding in classArrParameterCoding)
            {
                if (m_cMatrix.m_classPM.GetData(classParameterCoding.M_structNodeParameterNum, out classParameterProfile))
                {
                    if (classParameterProfile.Check(enUserLevel))
                    {
                        if (classParameterProfile.M_structAccessID.IsEditable && !string.IsNullOrEmpty(classParameterProfile.M_strParameterName))
                        {
                            listClsPaDt.Add(classParameterCoding);
                        }
                    }
                }
            }

            // Replaces the unfiltered array in the out parameter, so callers only ever see the
            // filtered set, and an empty dictionary yields a zero-length array and 0.
            classArrParameterCoding = listClsPaDt.ToArray();
            return classArrParameterCoding.Length;
        }

        public int GetParameter(out ClassParameterCoding_ParameterData[] classArrParameterCoding)
        {
            List<ClassParameterCoding_ParameterData> listClsPaDt = new List<ClassParameterCoding_ParameterData>();
            // The array follows dictionary enumeration order, not any parameter-number ordering.
            foreach (var entry in m_dicClassParameterCoding)
            {
                listClsPaDt.Add(entry.Value);
            }
            classArrParameterCoding = listClsPaDt.ToArray();

            // Requests a generation-0 collection on every call; the returned array and count do
            // not depend on it.
            GC.Collect(0);

            return listClsPaDt.Count;
        }

        /// <summary>
        /// Resolves the parameter number to its value number through the parameter manager and
        /// returns that value's name; with no matrix the result is an empty string.
        /// </summary>
        public string GetPath(StructNodeParameterNum structNodeParameterNum)
        {
            if (m_cMatrix != null)
            {
                StructNodeValueNum structNodeValueNum;
                m_cMatrix.m_classPM.GetData(structNodeParameterNum, out structNodeValueNum);
                return GetPath(structNodeValueNum);
            }
            return "";
        }

        /// <summary>
        /// Picks the CMatrix.GetData overload for value numbers; the overload below does the same
        /// for parameter numbers.
        /// </summary>
        public void GetInfo(StructNodeValueNum structNodeValueNum, out StructNodePath2 structNodePath2)
        {
            m_cMatrix.GetData(structNodeValueNum, out structNodePath2);
        }

        public void GetInfo(StructNodeParameterNum structNodeParameterNum, out StructNodePath2 structNodePath2)
        {
            m_cMatrix.GetData(structNodeParameterNum, out structNodePath2);
        }

        /// <summary>
        /// Builds "&lt;node path&gt; &lt;full path&gt;" separated by one space, using the path
        /// struct's own ToString.
        /// </summary>
        public string GetInfo(StructNodeParameterNum structNodeParameterNum)
        {
            string strInfo = "";
            StructNodePath structNodePath;

            m_cMatrix.GetData(structNodeParameterNum, out structNodePath);

            string strFullPath = m_cMatrix.GetFullPath(structNodeParameterNum);

            strInfo = string.Format("{0} {1}", structNodePath, strFullPath);

            return strInfo;
        }

        /// <summary>
        /// The help code from GetValueName is discarded; only the name is returned, or "" when no
        /// matrix is held.
        /// </summary>
        public string GetPath(StructNodeValueNum structNodeValueNum)
        {
            string strValueName = "";
            if (m_cMatrix != null)
            {
                int nHelpCode = 0;
                m_cMatrix.m_classVM.GetValueName(structNodeValueNum, out strValueName, out nHelpCode);
            }
            return strValueName;
        }

        /// <summary>
        /// The out array is never null: an empty list gives a zero-length array together with
        /// false.
        /// </summary>
        public bool GetData(out ClassParameterCoding_SetData[] classArrParameterCoding_SetData)
        {
            if (m_listClassParameterCoding_SetData.Count > 0)
            {
                classArrParameterCoding_SetData = m_listClassParameterCoding_SetData.ToArray();
                return true;
            }
            classArrParameterCoding_SetData = new ClassParameterCoding_SetData[0];
            return false;
        }
        /// <summary>
        /// Drops trailing zero bytes but keeps interior ones: {1,0,2,0,0} gives {1,0,2}, while an
        /// all-zero or empty input gives a zero-length array.
        /// </summary>
        private byte[] GetData(byte[] uData)
        {
            // find last data-value != 0
            int uDataLen = 0;
            for (int i = 0; i < uData.Length; i++)
            {
                if (uData[i] != 0)
                {
                    uDataLen = i + 1;
                }
            }
            // 'uDataLen' = length of array from where data != 0 is left
            byte[] uData_2 = new byte[uDataLen];
            for (int i = 0; i < uDataLen; i++)
            {
                uData_2[i] = uData[i];
            }
            return uData_2;
        }

        /// <summary>
        /// Saves all value- and parameter-profiles and codings in a file for using overview
        /// </summary>
        public bool Save(string strFilename)
        {
            // Each record is the runtime type name as a length-prefixed string, a 4-byte Int32
            // length and that many bytes; groups follow in the order value profiles, parameter
            // profiles, value codings, parameter codings, with no counts or header.
            bool bResult = false;

            // FileMode.Create overwrites an existing file, and the using declarations dispose
            // writer and stream when the try block ends, on exceptions as well.
            try
            {
                using FileStream fs = new FileStream(strFilename, FileMode.Create, FileAccess.Write);
                using BinaryWriter bw = new BinaryWriter(fs);

                CMatrix.ClassTransfer.ClassValueProfile[] classValueProfileArr;
                // The profiles come from the matrix's value and parameter managers, not from this
                // object's dictionaries.
                m_cMatrix.m_classVM.GetAllData(out classValueProfileArr);
                byte[] uArrData;
                int uDataLen;
                foreach (CMatrix.ClassTransfer.ClassValueProfile classValueProfile in classValueProfileArr)
                {
                    // Trailing zero bytes are trimmed, so the written length can be shorter than
                    // M_uData itself.
                    uArrData = GetData(classValueProfile.M_uData);
                    uDataLen = uArrData.Length;

                    // The full name of the runtime type is written, so a derived instance records
                    // its own type name and group boundaries show only through these names.
                    bw.Write(classValueProfile.GetType().ToString());
                    bw.Write(uDataLen);
                    bw.Write(uArrData, 0, uDataLen);
                }

                CMatrix.ClassTransfer.ClassParameterProfile[] classParameterProfileArr;
                m_cMatrix.m_classPM.GetAllData(out classParameterProfileArr);

                foreach (CMatrix.ClassTransfer.ClassParameterProfile classParameterProfile in classParameterProfileArr)
                {
                    uArrData = GetData(classParameterProfile.M_uData);
                    uDataLen = uArrData.Length;

                    bw.Write(classParameterProfile.GetType().ToString());
                    bw.Write(uDataLen);
                    bw.Write(uArrData, 0, uDataLen);
                }

                // This object's own codings follow the matrix profiles, in dictionary enumeration
                // order.
                foreach (KeyValuePair<StructNodeValueNum, ClassValueCoding> pair in m_dicClassValueCoding)
                {

                    uArrData = GetData(pair.Value.M_uData);
                    uDataLen = uArrData.Length;

                    bw.Write(pair.Value.GetType().ToString());
                    bw.Write(uDataLen);
                    bw.Write(uArrData, 0, uDataLen);
                }

                foreach (KeyValuePair<StructNodeParameterNum, ClassParameterCoding_ParameterData> pair in m_dicClassParameterCoding)
                {
                    uArrData = GetData(pair.Value.M_uData);

                    uDataLen = uArrData.Length;

                    bw.Write(pair.Value.GetType().ToString());
                    bw.Write(uDataLen);
                    bw.Write(uArrData, 0, uDataLen);
                }
                fs.Flush();

                fs.Close();

                // Reached only when every write and the close succeeded; a failure part way leaves
                // a partial file and returns false after logging.
                bResult = true;
            }
            catch (Exception ex)
            {
                // Log-File
                string strMessage = string.Format("ClassDataBase.Save({0})", strFilename);
                ClassLogFile.TraceException(strMessage, ex);
            }

            return bResult;
        }

        public bool Save2(string strFilename)
        {
            // The stream holds the StructInfo header, then the matrix when the flag is 1, then
            // each value coding and each parameter coding; every serialized type must be
            // serializable or the exception is logged and false returned.
            bool bResult = false;

            try
            {
                using FileStream fs = new FileStream(strFilename, FileMode.Create, FileAccess.Write, FileShare.None);

                BinaryFormatter binForm = new BinaryFormatter();

                // The counts are stored into the field itself, so they remain in m_structInfo
                // after the save.
                if (m_cMatrix == null)
                {
                    m_structInfo.M_nClassMatrixLen = 0;
                }
                else
                {
                    m_structInfo.M_nClassMatrixLen = 1;
                }

                m_structInfo.M_nClassValueCodingLen = m_dicClassValueCoding.Count;

                m_structInfo.M_nClassParameterCodingLen = m_dicClassParameterCoding.Count;

                // The header goes first so the counts are known before the objects they describe.
                binForm.Serialize(fs, m_structInfo);

                if (m_structInfo.M_nClassMatrixLen != 0)
                {
                    binForm.Serialize(fs, m_cMatrix);
                }

                if (m_structInfo.M_nClassValueCodingLen != 0)
                {
                    // The loop count matches M_nClassValueCodingLen because both come from the
                    // same dictionary with nothing changing it in between.
                    foreach (var entry in m_dicClassValueCoding)
                    {
                        binForm.Serialize(fs, entry.Value);
                    }
                }

                if (m_structInfo.M_nClassParameterCodingLen != 0)
                {
                    foreach (var entry in m_dicClassParameterCoding)
                    {
                        binForm.Serialize(fs, entry.Value);
                    }
                }
                fs.Flush();
                fs.Close();

                bResult = true;
            }
            catch (Exception ex)
            {
                // Log-File
                string strMessage = string.Format("ClassDataBase.Save2({0})", strFilename);
                ClassLogFile.TraceException(strMessage, ex);
            }

            return bResult;
        }

        public override string ToString()
        {
            // 1024 is only the initial capacity; the builder grows as needed.
            StringBuilder sbInfo = new StringBuilder(1024);

            // One summary line with both counts and a blank line, then one line per value coding,
            // a blank line, one line per parameter coding and a final blank line.
            sbInfo.AppendFormat("Info: ClassValueCoding-Size: {0}; ClassParameterCoding_ParameterData-Info: {1}\r\n\r\n",
                m_dicClassValueCoding.Count, m_dicClassParameterCoding.Count);

            foreach (KeyValuePair<StructNodeValueNum, ClassValueCoding> pair in m_dicClassValueCoding)
            {
                sbInfo.AppendFormat("ClassValueCoding: {0}; {1}\r\n", pair.Key, pair.Value);
            }
            sbInfo.AppendLine();

            foreach (KeyValuePair<StructNodeParameterNum, ClassParameterCoding_ParameterData> pair in m_dicClassParameterCoding)
            {
                sbInfo.AppendFormat("ClassParamterCoding: {0}; {1}\r\n", pair.Key, pair.Value);
            }
            sbInfo.AppendLine();

            return sbInfo.ToString();
        }

        /// <summary>
        /// Describes one parameter as displayed text plus unit, range and format flags, and derives
        /// M_uParData, the 16-bit raw value, either by scaling the number or from its index in a
        /// semicolon-separated list.
        /// </summary>
        private class ClassInData
        {
            public ClassInData(StructNodeParameterNum structNodeParameterNum, byte uValNum, uint uOffsParDat, ClassUnitRangeBase classUnitRangeBase,
                string strUnit, ClassDP classDP, EnumFormatID enFormatID, Object objParShowData, string strParList = null)
            {
                M_structNodeParameterNum = structNodeParameterNum;
                // The value number reuses the parameter's node and takes the index from uValNum.
                M_structNodeValueNum = new StructNodeValueNum(structNodeParameterNum.M_structNode, uValNum);
                M_classUnitRangeBase = classUnitRangeBase;
                M_strUnit = strUnit;
                M_classDP = classDP;
                M_objParShowData = objParShowData;
                M_uParData = 0;
                M_enFormatID = enFormatID;
                // These defaults (empty list, offset -1 meaning no list match, raw value 0) stay
                // in place when strParList is null, because all conversion below is skipped then.
                M_strArrParList = new string[]{};
                M_nOffset = -1;
                M_uOffsParDat = uOffsParDat;

                if (strParList != null)
                {
                    // if string strParList doesn't contain "(d:" it can be handled as a drop-down list
                    if (strParList.IndexOf("(d:") == -1)
                    {
                        // Newlines are removed before splitting, so "Off;\nOn" gives ["Off","On"];
                        // an empty string gives one empty entry.
                        M_strArrParList = strParList.Replace("\n", "").Split(';');

                        if (M_objParShowData != null)
                        {
                            // The text compared is the value plus a space and the unit, e.g. 5
                            // with unit "s" gives "5 s"; the comparison is exact and
                            // case-sensitive, and the first matching entry sets M_nOffset.
                            string strDisplayValue = M_objParShowData.ToString();
                            if (!string.IsNullOrEmpty(M_strUnit))
                            {
                                strDisplayValue += " " + M_strUnit;
                            }
                            for (int i = 0; i < M_strArrParList.Length; i++)
                            {

                                if (strDisplayValue == M_strArrParList[i])
                                {
                                    M_nOffset = i;
                                    break;
                                }
                            }
                        }
                    }

                    // Numeric scaling only applies when the text-list flag is clear.
                    if ((M_enFormatID & EnumFormatID.IsTextList) == 0)
                    {
                        try
                        {
                            string strResult;
                            double dbResult;

                            // (physicalValue*multiplicator_2-unit_2)*65536/range_2 = Value

                            strResult = M_objParShowData.ToString();

                            dbResult = Convert.ToDouble(strResult);

                            dbResult *= M_classDP.Multiplicator_2;

                            dbResult -= Convert.ToDouble(M_classUnitRangeBase.M_dbUnitBase);

                            // Range 65536 is skipped because dividing and multiplying by it
                            // changes nothing, and range 0 to avoid dividing by zero; e.g. 12.5
                            // times 10, base 0, range 1000 gives 125*65536/1000 = 8192.
                            if (M_classUnitRangeBase.M_dbUnitRange != 65536 && M_classUnitRangeBase.M_dbUnitRange != 0)
                            {
                                dbResult /= Convert.ToDouble(M_classUnitRangeBase.M_dbUnitRange);
                                dbResult *= 65536;
                            }

                            // Math.Round rounds midpoints to even (2.5 becomes 2); a result below
                            // 0 or above 65535 throws OverflowException, which is logged and
                            // leaves M_uParData at 0.
                            M_uParData = Convert.ToUInt16(Math.Round(dbResult));
                        }
                        catch (Exception ex)
                        {
                            ClassLogFile.TraceException("ClassDataBase.ClassInData -> Constructor()", ex);
                        }
                    }

                    ushort valcalc;
                    Calculated(M_classDP, M_classUnitRangeBase, Convert.ToString(M_objParShowData), out valcalc);

                    // With the offset flag set and a list entry matched, the list position
                    // overrides any scaled value: offset 100 and index 2 give 102; a sum above
                    // 65535 throws, and that is not caught inside the constructor.
                    if (((int)enFormatID & (int)EnumFormatID.IsOffset) > 0 && M_nOffset != -1)
                    {
                        M_uParData = Convert.ToUInt16(uOffsParDat + Convert.ToUInt32(M_nOffset)); // offset
                    }

                }
            }

            public StructNodeParameterNum M_structNodeParameterNum { get; private set; }

            public StructNodeValueNum M_structNodeValueNum { get; private set; }

            public ClassUnitRangeBase M_classUnitRangeBase { get; private set; }

            public uint M_uOffsParDat { get; private set; }

            public string M_strUnit { get; private set; }

            public ClassDP M_classDP { get; private set; }

            public Object M_objParShowData { get; private set; }

            public string[] M_strArrParList { get; private set; }

            /// <summary>
            /// Index of the matching list entry, or -1 when there is no list, no display value or
            /// no match.
            /// </summary>
            public int M_nOffset { get; private set; }

            public EnumFormatID M_enFormatID { get; private set; }

            /// <summary>
            /// Free text that ToString appends inside double angle brackets; nothing in this class
            /// sets it.
            /// </summary>
            public string InfoMag { get; set; }

            public ushort M_uParData { get; private set; }

            /// <summary>
            /// uParData is always 0 on return; the result is only the success flag from
            /// CalculateValueDisplayToPrmData, called with a get-value of 0 and error number 1.
            /// </summary>
            private static bool Calculated(ClassDP classDP, ClassUnitRangeBase classUnitRangeBase, string strParShowData, out ushort uParData)
            {
                uint nParGetValue = 0;
                uint nParSetValue;
                int nErrorNumber = 1;

                uParData = 0;
                if (ClassGlobalFunction.CalculateValueDisplayToPrmData(nParGetValue, nErrorNumber, classDP, classUnitRangeBase, out nParSetValue))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// returns all infos of <see cref="ClassDataBase.ClassInData"/> in one string
            /// </summary>
            public override string ToString()
            {
                // Entries with the offset flag leave out the decimal-point object, since their raw
                // value comes from the list position rather than from scaling.
                string strInfo = "";

                if (((int)M_enFormatID & (int)EnumFormatID.IsOffset) > 0)
                {
                    strInfo = string.Format("{0}.{1}.{2}. {3} {4} ValuePrf: \"{5}\"",
                            M_structNodeParameterNum.M_structNode, M_structNodeValueNum.M_uValNum, M_structNodeParameterNum.M_uParNum,
                            M_classUnitRangeBase, M_enFormatID,
                            (M_objParShowData != null) ? M_objParShowData.ToString() : "null");
                }
                else
                {
                    strInfo = string.Format("{0}.{1}.{2}. {3} {4} {5} ValuePrf: \"{6}\"",
                            M_structNodeParameterNum.M_structNode, M_structNodeValueNum.M_uValNum, M_structNodeParameterNum.M_uParNum,
                            M_classUnitRangeBase, M_enFormatID, M_classDP,
                            (M_objParShowData != null) ? M_objParShowData.ToString() : "null");
                }

                // The matched index is shown in brackets before the list, so an unmatched list
                // shows [-1].
                if (M_strArrParList.Length > 0)
                {
                    strInfo += string.Format(" [{0}]; ", M_nOffset);

                    strInfo += string.Join(";", M_strArrParList);
                }

                // Shows the parameter offset and the resulting raw value; the raw value appears
                // both inside the parentheses and after the equals sign.
                strInfo += string.Format(" -> ({0}+{1})={2}", M_uOffsParDat, M_uParData, M_uParData);

                // A null InfoMag prints as empty, because string.Format renders null arguments as
                // empty strings.
                strInfo += string.Format(" <<{0}>>", InfoMag);

                return strInfo;
            }
        }
    }
}

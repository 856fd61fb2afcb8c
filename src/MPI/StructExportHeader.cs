/*
 * Holds the header fields written with exported data: a serial number, mounting unit, measuring
 * point, tag number, who changed the parameters and when, plus a node selection mask. ReadRegistry
 * and SaveRegistry move the five text fields between the struct and the registry values named by
 * the private constants; the serial number and the node mask are not moved. GetXmlFilename turns
 * the serial number and tag into the export file name. Every string property maps a null field to
 * "", while GetData hands back the raw fields, which are null on a default struct.
 */
using System;
using MPI;
using CALDAZA;


namespace MPI
{
    //*************************************************************************
    public struct StructExportHeader
    //*************************************************************************
    {
        #region // Type Definations ...........................................

        //---------------------------------------------------------------------
        public enum EnumDataID : int
        {
            /// <summary>
            /// Selectors for GetData, in the same order as the fields; any value outside this list
            /// makes GetData return "".
            /// </summary>
            SerienNo = 0,
            MountingUnit,
            MeasuringPoint,
            TagNumber,
            ParametersChangedBy,
            ParametersChangeDate
        }

        /// <summary>
        /// Value names passed to ClassRegistry. There is no entry for the serial number, so it is
        /// neither read from nor written to the registry.
        /// </summary>
        private const string cnstrMeasuringPoint = "strMeasuringPoint";
        private const string cnstrMountingUnit = "strMountingUnit";
        private const string cnstrTagNumber = "strTagNumber";
        private const string cnstrParametersChangeDate = "strParametersChangeDate";
        private const string cnstrParametersChangedBy = "strParametersChangedBy";

        #endregion  // Type Definations ...........................................


        /// <summary>
        /// These backing fields can be null when the struct was made with new StructExportHeader()
        /// or default, as ReadRegistry does. The properties below hide that, but GetData does not.
        /// </summary>
        private string m_strSerienNo;

        private string m_strMountingUnit;
        private string m_strMeasuringPoint;
        private string m_strTagNumber;
        private string m_strParametersChangedBy;
        private string m_strParametersChangeDate;

        //---------------------------------------------------------------------
        public StructExportHeader(string strSerienNo) : this()
        //---------------------------------------------------------------------
        {
            // Starts with all eight nodes selected. The : this() chain zeroes the struct first,
            // which lets the auto-property setter be called inside a struct constructor.
            this.M_enNodeID_Selected        = EnumNodeID.Node0 | EnumNodeID.Node1 | EnumNodeID.Node2 | EnumNodeID.Node3 | EnumNodeID.Node4 | EnumNodeID.Node5 | EnumNodeID.Node6 | EnumNodeID.Node7;
            m_strSerienNo               = strSerienNo;
            // Text fields start as "" rather than null, so GetData on a struct built through this
            // constructor returns "" for unset fields.
            this.m_strMountingUnit      = "";
            this.m_strMeasuringPoint    = "";
            this.m_strTagNumber         = "";
            this.m_strParametersChangedBy = "";
            this.m_strParametersChangeDate = "";
        }

        //---------------------------------------------------------------------
        public StructExportHeader(string strSerienNo, string strTag)
            :this(strSerienNo)
        //---------------------------------------------------------------------
        {
            // Only the tag differs from the one-argument constructor; the node mask stays at all
            // eight nodes.
            m_strTagNumber = strTag;
        }

        //---------------------------------------------------------------------
        public StructExportHeader(EnumNodeID enNodeID,string strSerienNo, string strMountingUnit, string strMeasuringPoint, string strTagNumber, string strParametersChangedBy, string strParametersChangeDate)
            : this(strSerienNo)
        //---------------------------------------------------------------------
        {
            // Replaces the all-nodes mask that the chained constructor has just set; the text
            // fields it set to "" are overwritten the same way.
            M_enNodeID_Selected = enNodeID;

            m_strMountingUnit = strMountingUnit;
            m_strMeasuringPoint = strMeasuringPoint;
            m_strTagNumber = strTagNumber;
            m_strParametersChangedBy = strParametersChangedBy;
            m_strParametersChangeDate = strParametersChangeDate;
        }

        //---------------------------------------------------------------------
        public static StructExportHeader ReadRegistry()
        //---------------------------------------------------------------------
        {
            // Uses the parameterless struct constructor, so the serial number stays null (read
            // back as "") and the node mask stays zero. Only the fields for which GetRegData
            // succeeds are filled; the others stay null.
            StructExportHeader structExportHeaderRet = new StructExportHeader();
            try
            {
                // One buffer is reused for all five reads, and each field is assigned only when
                // GetRegData returns true for its own name.
                string strBuff = "";
                if (MPI.mdiMPI.ClassRegistry.GetRegData(cnstrMeasuringPoint, ref strBuff))
                {
                    structExportHeaderRet.m_strMeasuringPoint = strBuff;
                }
                if (MPI.mdiMPI.ClassRegistry.GetRegData(cnstrMountingUnit, ref strBuff))
                {
                    structExportHeaderRet.m_strMountingUnit = strBuff;
                }
                if (MPI.mdiMPI.ClassRegistry.GetRegData(cnstrTagNumber, ref strBuff))
                {
                    structExportHeaderRet.m_strTagNumber = strBuff;
                }

                if (MPI.mdiMPI.ClassRegistry.GetRegData(cnstrParametersChangeDate, ref strBuff))
                {
                    structExportHeaderRet.m_strParametersChangeDate = strBuff;
                }

                if (MPI.mdiMPI.ClassRegistry.GetRegData(cnstrParametersChangedBy, ref strBuff))
                {
                    structExportHeaderRet.m_strParametersChangedBy = strBuff;
                }

            }
            catch (Exception ex)
            {
                // An exception stops the remaining reads, but the fields read so far are kept. The
                // partly filled struct is still returned, so the caller gets no signal apart from
                // the log entry.
                ClassLogFile.TraceException("exportData.ClassRegistry.GetRegData()", ex);
            }

            return structExportHeaderRet;
        }

        //---------------------------------------------------------------------
        public bool SaveRegistry()
        //---------------------------------------------------------------------
        {
            // Returns true unless a write throws. Writes made before the throw are not undone, so
            // the registry can end up holding a mix of old and new values.
            bool bRet = true;

            try
            {

                // Writes go through the properties, so a null field is stored as "" rather than
                // skipped.
                MPI.mdiMPI.ClassRegistry.SetRegData(cnstrMeasuringPoint, this.M_strMeasuringPoint);
                MPI.mdiMPI.ClassRegistry.SetRegData(cnstrMountingUnit, this.M_strMountingUnit);
                MPI.mdiMPI.ClassRegistry.SetRegData(cnstrTagNumber, this.M_strTagNumber);
                MPI.mdiMPI.ClassRegistry.SetRegData(cnstrParametersChangeDate, this.M_strParametersChangeDate);
                MPI.mdiMPI.ClassRegistry.SetRegData(cnstrParametersChangedBy, this.M_strParametersChangedBy);
            }
            catch (Exception ex)
            {
                ClassLogFile.TraceException("exportData.ClassRegistry.GetRegData()", ex);
                bRet = false;
            }
            return bRet;
        }

        //**********************************************************************
        public string M_strSerienNo { get { if (string.IsNullOrEmpty(m_strSerienNo)) { return ""; } else { return m_strSerienNo; } } set { m_strSerienNo = value; } }
        //**********************************************************************
        public string M_strMountingUnit { get { if (string.IsNullOrEmpty(m_strMountingUnit)) { return ""; } else { return m_strMountingUnit; } } set { m_strMountingUnit = value; } }
        //**********************************************************************
        public string M_strMeasuringPoint { get { if (string.IsNullOrEmpty(m_strMeasuringPoint)) { return ""; } else { return m_strMeasuringPoint; } } set { m_strMeasuringPoint = value; } }
        //**********************************************************************
        public string M_strTagNumber { get { if (string.IsNullOrEmpty(m_strTagNumber)) { return ""; } else { return m_strTagNumber; } } set { m_strTagNumber = value; } }
        //**********************************************************************
        public string M_strParametersChangedBy
        {
            get
            {
                if (string.IsNullOrEmpty(m_strParametersChangedBy))
                {
                    return "";
                }
                return m_strParametersChangedBy;
            }
            set
            {
                m_strParametersChangedBy = value;
            }
        }
        //**********************************************************************
        public string M_strParametersChangeDate
        {
            get
            {
                if (string.IsNullOrEmpty(m_strParametersChangeDate))
                {
                    return "";
                }
                return m_strParametersChangeDate;
            }
            set
            {
                m_strParametersChangeDate = value;
            }
        }
        //**********************************************************************
        public EnumNodeID M_enNodeID_Selected { get; private set; }
        //**********************************************************************

        //---------------------------------------------------------------------
        public string GetXmlFilename()
        //---------------------------------------------------------------------
        {
            // Fallback used when both the serial number and the tag are empty.
            string strDefaultXmlFilename = "MPI_Data.xml";
            string strFilename = "";
            if (!string.IsNullOrEmpty(this.M_strSerienNo))
            {
                strFilename = this.M_strSerienNo;
            }
            // Joins the serial number and tag with an underscore. For example, serial "4711" with
            // tag "TI-3" gives "4711_TI-3.xml", a tag alone gives "TI-3.xml", and neither gives
            // "MPI_Data.xml".
            if (!string.IsNullOrEmpty(this.M_strTagNumber))
            {
                if (strFilename != "")
                {
                    strFilename = strFilename + "_" + this.M_strTagNumber;
                }
                else
                {
                    strFilename = this.M_strTagNumber;
                }
            }

            if(!string.IsNullOrEmpty(strFilename))
            {
                strDefaultXmlFilename = strFilename + ".xml";
            }

            return strDefaultXmlFilename;
        }

        //---------------------------------------------------------------------
        public string GetData(StructExportHeader.EnumDataID enDataID)
        //---------------------------------------------------------------------
        {
            // Returns the raw backing fields, so unlike the properties the result can be null. For
            // example, SerienNo is null after ReadRegistry.
            switch (enDataID)
            {
                case EnumDataID.SerienNo: return m_strSerienNo;
                case EnumDataID.MountingUnit: return m_strMountingUnit;
                case EnumDataID.MeasuringPoint: return m_strMeasuringPoint;
                case EnumDataID.TagNumber: return m_strTagNumber;
                case EnumDataID.ParametersChangedBy: return m_strParametersChangedBy;
                case EnumDataID.ParametersChangeDate: return m_strParametersChangeDate;
                default: return "";
            }
        }

        //---------------------------------------------------------------------
        public override string ToString()
        //---------------------------------------------------------------------
        {
            // Prints six semicolon-separated fields with a trailing ';', so serial "4711" and tag
            // "TI-3" alone give "4711; ; ; TI-3; ; ;". The node mask is not included.
            return string.Format("{0}; {1}; {2}; {3}; {4}; {5};", M_strSerienNo, M_strMountingUnit, M_strMeasuringPoint, M_strTagNumber, M_strParametersChangedBy, M_strParametersChangeDate);
        }
    }
}

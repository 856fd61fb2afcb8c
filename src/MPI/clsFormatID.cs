/*
 * Wraps the format byte of an entry and answers questions about it. Each Is property masks a
 * single EnumFormatID bit, IsList combines the two list bits, and M_enListFormat translates them
 * into the separate EnumListFormat values. The byte is the only state, so changing M_FormatID
 * changes every answer at once.
 */
using System;
using CALDAZA;

namespace MPI
{
    //*************************************************************************
    public struct StructFormatID:IHashCode
    //*************************************************************************
    {
        #region // Type Definations ........................................
        /// <summary>
        /// These values are not bit positions in the format byte. M_enListFormat builds this value
        /// from the Is tests rather than by casting the byte.
        /// </summary>
        [Flags]
        public enum EnumListFormat : byte
        {
            TextList    = 0x01,
            NumberList  = 0x02,
            PrnMag      = 0x04
        }
        #endregion // Type Definations
        private byte m_uFormatID;
        //---------------------------------------------------------------------
        public StructFormatID(byte uFormatID) : this()
        //---------------------------------------------------------------------
        {
            // The IHashCode text is the decimal byte followed by ';', so 42 gives "42;".
            M_FormatID = uFormatID;
        }

        //**********************************************************************
        public string HashCode { get { return string.Format("{0};", m_uFormatID); } }
        //**********************************************************************

        /// <summary>
        /// M_FormatID
        /// </summary>
        //**********************************************************************
        public byte M_FormatID 
        //**********************************************************************
        {
            get { return m_uFormatID; }
            set 
            {
                m_uFormatID = value;
            }
        }
        //**********************************************************************
        public bool IsSelfTimed
        //**********************************************************************
        {
            get 
            {
                // Convert.ToBoolean on the masked enum gives true for any nonzero result, that is,
                // when the bit is set in M_FormatID. The tests below work the same way, each with
                // its own EnumFormatID bit.
                return Convert.ToBoolean((EnumFormatID)(M_FormatID & (byte)EnumFormatID.SelfTimed));
            }
        }
        //**********************************************************************
        public bool IsFunction
        //**********************************************************************
        {
            get 
            {
                return Convert.ToBoolean((EnumFormatID)(M_FormatID & (byte)EnumFormatID.Function));
            }
        }
        //**********************************************************************
        public bool IsLink
        //**********************************************************************
        {
            get 
            {
                return Convert.ToBoolean((EnumFormatID)(M_FormatID & (byte)EnumFormatID.Link));
            }
        }
        //**********************************************************************
        public bool IsDataSet
        //**********************************************************************
        {
            get
            {  
                return Convert.ToBoolean((EnumFormatID)(M_FormatID & (byte)EnumFormatID.DataSet));
            }
        }
        //**********************************************************************
        public bool IsTextList
        //**********************************************************************
        {
            get 
            {
                return Convert.ToBoolean((EnumFormatID)(M_FormatID & (byte)EnumFormatID.TextList));
            }
        }
        //**********************************************************************
        public bool IsNumberList
        //**********************************************************************
        {
            get 
            {
                return Convert.ToBoolean((EnumFormatID)(M_FormatID & (byte)EnumFormatID.NumberList));
            }
        }
        //**********************************************************************
        public bool IsList
        //**********************************************************************
        {
            get
            {
                // True when either the text-list bit or the number-list bit is set.
                return IsTextList || IsNumberList;
            }
        }

        //**********************************************************************
        public bool IsImpact
        //**********************************************************************
        {
            get
            {
                return Convert.ToBoolean((EnumFormatID)(M_FormatID & (byte)EnumFormatID.Impact));
            }
        }

        //**********************************************************************
        public bool IsScaleable
        //**********************************************************************
        {
            get
            {
                return Convert.ToBoolean((EnumFormatID)(M_FormatID & (byte)EnumFormatID.Scalable));
            }
        }

        //**********************************************************************
        public EnumListFormat M_enListFormat
        //**********************************************************************
        {
            get
            {
                // Starts with no flags and adds one flag for each list bit that is set.
                EnumListFormat enListFormat = (EnumListFormat)0x00;

                if (IsTextList) { enListFormat |= EnumListFormat.TextList; }

                if (IsNumberList) { enListFormat |= EnumListFormat.NumberList; }

                if (enListFormat != (EnumListFormat)0x00)
                {
                    return enListFormat;
                }
                // When neither list bit is set, the result is PrnMag rather than an empty value. A
                // byte with both list bits gives TextList | NumberList (0x03), and one with
                // neither gives PrnMag (0x04).
                return EnumListFormat.PrnMag;
            }
        }

        //---------------------------------------------------------------------
        public override string ToString()
        //---------------------------------------------------------------------
        {
            EnumFormatID enFormatID = (EnumFormatID)M_FormatID;
            // Prints the byte as two hex digits and then as EnumFormatID text, so 42 shows as
            // "FormatID: 0x2A; " followed by the enum text.
            return string.Format("FormatID: 0x{0:X2}; {1}; ", M_FormatID, enFormatID);
        }
    }
}

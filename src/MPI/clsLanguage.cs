/*
 * Decodes and re-encodes a language byte. Bit 7 marks advanced mode, bit 6 marks full profile
 * length and the low four bits hold the language code. The constructor splits the byte into three
 * pieces of state and M_uData puts them back together. M_enLanguage returns the code with the
 * advanced bit but without the profile bit.
 */
using System;
using CALDAZA;

namespace MPI
{
    //*************************************************************************
    public struct StructLanguage
    //*************************************************************************
    {
        #region // Type Definations ...........................................
        /// <summary>
        /// EnglishAdv and MaskAdv share 0x80, and the masks sit alongside the languages, so
        /// printing the value 0x80 can show either name.
        /// </summary>
        public enum EnumLanguage : byte
        {
            English     = 0,                 // English
            German      = 1,                // German
            EnglishAdv  = 0x80,             // English Advanced
            GermanAdv   = 0x81,             // German Advanced 
            MaskAdv     = 0x80,
            MaskLanguageCode = 0x0F,
            MaskLanguage     = MaskAdv | MaskLanguageCode
        }

        public enum EnumLanguageCode : byte
        {
            English = 0,                 // English
            German  = 1                  // German
        }
        #endregion // Type Definations


        /// <summary>
        /// Stored inverted so that a default struct, where every field is false, reads as advanced.
        /// </summary>
        private bool                        m_bNotAdvanced;
        private EnumLanguageCode            m_enLanguageCode;

        //---------------------------------------------------------------------
        public StructLanguage(byte uLanguage) : this()
        //---------------------------------------------------------------------
        {
            // Bits 4 and 5 are not kept, so M_uData cannot return them. For example, 0xC1 gives
            // advanced, full profile length and code 1 (German), and M_uData rebuilds 0xC1; 0xF1
            // also rebuilds as 0xC1.
            m_bNotAdvanced = (Convert.ToBoolean(uLanguage & (byte)EnumLanguage.MaskAdv))? false : true;    
            IsProfileLengthFull = (Convert.ToBoolean(uLanguage & 0x40))? true : false;    
            m_enLanguageCode = (EnumLanguageCode)((byte)EnumLanguage.MaskLanguageCode & uLanguage);
        }

        //---------------------------------------------------------------------
        public StructLanguage(EnumLanguage enLanguage) :
            this((byte)enLanguage)
        //---------------------------------------------------------------------
        {
        }

        //**********************************************************************
        public EnumLanguageCode M_enLanguageCode
        //**********************************************************************
        {
            get { return m_enLanguageCode; }
            set { m_enLanguageCode = value; }
        }

        //**********************************************************************
        public EnumLanguage M_enLanguage
        //**********************************************************************
        {
            get 
            {
                // Advanced English becomes 0x80 and advanced German 0x81; the profile bit never
                // appears in this value.
                EnumLanguage enLanguage = (EnumLanguage)M_enLanguageCode;
                if (IsAdvanced)
                {
                    // Advanced Flag Setzen
                    enLanguage = (EnumLanguage)((byte)enLanguage | (byte)EnumLanguage.MaskAdv);
                }
                return enLanguage;
            }
        }

        //**********************************************************************
        public bool IsProfileLengthFull { get; private set; }
        //**********************************************************************

        //**********************************************************************
        public bool IsAdvanced 
        //**********************************************************************
        {
            get { return !m_bNotAdvanced; }
            set { m_bNotAdvanced = !value; }
        } 

        //**********************************************************************
        public byte M_uData
        //**********************************************************************
        {
            get 
            {
                // The stored code is ORed with 0x80 when advanced and 0x40 when the profile length
                // is full. For example, German, advanced and not full gives 0x81.
                byte uData = (byte)M_enLanguageCode;
                if (IsAdvanced)
                {
                    // Advanced Flag Setzen
                    uData |= (byte)EnumLanguage.MaskAdv;
                }

                if (IsProfileLengthFull)
                {
                    uData |= 0x40;
                }
                return uData;
            }
        } 

        //---------------------------------------------------------------------
        public static StructLanguage Default()
        //---------------------------------------------------------------------
        {
            // Uses 0x80, which means English, advanced, and profile length not full.
            return new StructLanguage(EnumLanguage.EnglishAdv);
        }

        //---------------------------------------------------------------------
        public override string ToString()
        //---------------------------------------------------------------------
        {
            // Advanced German with full profile length prints "GermanAdv, (True)".
            return string.Format("{0}, ({1})", this.M_enLanguage, IsProfileLengthFull);
        }

    }
}

/*
 * Decodes the access byte of an entry. Bit 0 marks the extended menu, bits 1 to 3 hold the mode
 * level a user needs, bits 4 to 6 mark the entry as setable, editable and push-set, and bit 7 is
 * reserved. The flag properties each test one bit and M_enModusLevel extracts the level. Check,
 * CheckEditable and CheckEditMode compare that level with a caller's level before looking at the
 * flags.
 */
using System;
using CALDAZA;

namespace MPI
{
    //*************************************************************************
    public struct StructAccessID : IHashCode
    //*************************************************************************
    {
        #region // Type Definations ...........................................

        /// <summary>
        /// Bit values inside the access byte. The level in bits 1 to 3 is not part of this enum; it
        /// is read through M_enModusLevel.
        /// </summary>
        [Flags]
        public enum EnumAccess : byte
        {
            ExtendedMenu    = 0x01,
            Setable         = 0x10,
            Editable        = 0x20,
            PushSet         = 0x40,
            Reserved        = 0x80    // reserviert
        }

        /// <summary>
        /// Keeps bits 0 and 4 to 7 and drops the level bits 1 to 3, so 0x35 becomes 0x31, which is
        /// ExtendedMenu | Setable | Editable.
        /// </summary>
        private const byte cnMask = 0xF1;
        private const byte cnAccessLevelMask = 0xE0;    // Bit7,6,5
        #endregion // Type Definations

        /// <summary>
        /// Public and writable, and nothing is cached, so every decoded property reflects the byte
        /// as it is at that moment.
        /// </summary>
        public byte m_uAccessID;
        /// <summary>
        /// Consructor
        /// </summary>
        /// <param name="uAccessID">AccessID</param>
        public StructAccessID(byte uAccessID)
        {
            m_uAccessID = uAccessID;
        }

        //**********************************************************************
        public string HashCode { get { return string.Format("{0};", m_uAccessID); } }
        //**********************************************************************

        //**********************************************************************
        public EnumAccess M_enAccess
        //**********************************************************************
        {
            get
            {
                return (EnumAccess)(m_uAccessID & cnMask);
            }
        }

        //**********************************************************************
        public bool IsPushSet
        //**********************************************************************
        {
            get
            {
                // Convert.ToBoolean gives true for any nonzero masked value, that is, when the bit
                // is set. The three tests below work the same way with their own bits.
                return Convert.ToBoolean(m_uAccessID & (byte)EnumAccess.PushSet);
            }
        }

        //**********************************************************************
        public bool IsEditable
        //**********************************************************************
        {
            get
            {
                return Convert.ToBoolean(m_uAccessID & (byte)EnumAccess.Editable);
            }
        }

        //**********************************************************************
        public bool IsSetable
        //**********************************************************************
        {
            get
            {
                return Convert.ToBoolean(m_uAccessID & (byte)EnumAccess.Setable);
            }
        }

        //**********************************************************************
        public bool IsExtendedMenu
        //**********************************************************************
        {
            get
            {
                return Convert.ToBoolean(m_uAccessID & (byte)EnumAccess.ExtendedMenu);
            }
        }

        //**********************************************************************
        public EnumModeLevel M_enModusLevel
        //**********************************************************************
        {
            get
            {
                // Shifts out bit 0 and keeps three bits, so the level is 0 to 7. For example, 0x35
                // gives (0x35 >> 1) & 7 = 0x1A & 7 = 2. A value with no name in EnumModeLevel is
                // still returned.
                return (EnumModeLevel)((m_uAccessID >> 1) & 0x07);
            }
        }

        //**********************************************************************
        public string M_strInfoUserLevel
        //**********************************************************************
        {
            get
            {
                // Prints the level's enum name, or its number when EnumModeLevel has no name for
                // that value.
                return M_enModusLevel.ToString();
            }
        }

        //---------------------------------------------------------------------
        public bool Check(EnumModeLevel enUserLevel)
        //---------------------------------------------------------------------
        {
            EnumModeLevel enLevel = this.M_enModusLevel;
            // Relies on the numeric order of EnumModeLevel, and equal levels pass. A user at level
            // 3 passes an entry that needs level 2, while a user at level 1 does not.
            if (enUserLevel >= enLevel)
            {
                return true;
            }

            return false;
        }

        //---------------------------------------------------------------------
        public bool CheckEditable(EnumModeLevel enUserLevel)
        //---------------------------------------------------------------------
        {
            // Modus kann Eingeben

            if (this.Check(enUserLevel))
            {
                // ist der gesuchte Eintrag auch eingebbar?
                if (!this.IsEditable)
                {
                    // Node oder nicht eingebbar Modus
                    return false;
                }
                // Reached only when the level check passes and the Editable bit is set. For
                // example, byte 0x35 has level 2 and Editable set, so a user at level 2 gets true.
                return true;
            }
            // Modus kann nicht eingeben
            return false;
        }

        //---------------------------------------------------------------------
        public bool CheckEditMode(EnumModeLevel enUserLevel)
        //---------------------------------------------------------------------
        {
            // Modus kann nur Menu editieren

            if (this.Check(enUserLevel))
            {
                // ist der gesuchte Eintrag auch eingebbar?
                if (!this.IsEditable || !this.IsSetable)
                {
                    // Node oder nicht eingebbar Modus
                    return false;
                }
                // Stricter than CheckEditable because both Editable and Setable must be set. Byte
                // 0x25 (level 2, editable, not setable) passes CheckEditable at level 2 but fails
                // here.
                return true;
            }
            // Modus kann nicht eingeben
            return false;
        }

        //---------------------------------------------------------------------
        public override string ToString()
        //---------------------------------------------------------------------
        {
            // For 0x35 this prints level 2 (its enum name if one is defined), then "ExtendedMenu,
            // Setable, Editable", then (53).
            return string.Format("{0}; {1}; ({2});", M_enModusLevel, M_enAccess, m_uAccessID);
        }
    }
}

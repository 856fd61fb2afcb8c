/*
 * Decodes a diagram marker from its marker byte. Bit 0 says whether the marker is active, bits 1
 * to 3 pick its type and bits 4 and 5 give its number, while the position is stored as passed. The
 * raw byte is kept alongside the decoded values.
 */
using System;
using CALDAZA;

namespace MPI
{
    //*************************************************************************
    public struct MarkerType
    //*************************************************************************
    {
        #region // Type Definations ...........................................
        //---------------------------------------------------------------------
        public enum EnumType : int
        {
            /// <summary>
            /// Empty is used for any type code other than 0, 1 or 2.
            /// </summary>
            Empty       = -1,
            Color       = 0,
            Horizontal  = 1,
            Vertical    = 2
        }
        #endregion // Type Definations

        //**********************************************************************
        public MarkerType(byte uMarkerType, short uMarkerPos) : this()
        //**********************************************************************
        {
            M_uMarkerType = uMarkerType;
            M_uMarkerPos = uMarkerPos;

            // Two bits, so the marker number is 0 to 3; bits 6 and 7 are ignored.
            M_uMarkerNo = (byte)(((uMarkerType) >> 4) & 0x03);

            M_enType = EnumType.Empty;
            // For marker byte 0x25, (0x25 >> 1) & 7 = 2 gives Vertical, (0x25 >> 4) & 3 = 2 gives
            // marker 2, and the set bit 0 makes it active. Type codes 3 to 7 leave the type as
            // Empty.
            switch ((((uMarkerType) >> 1) & 0x07))
            {
                case 0: M_enType = EnumType.Color; break;
                case 1: M_enType = EnumType.Horizontal; break;
                case 2: M_enType = EnumType.Vertical; break;
            }

            IsActive = (((uMarkerType) & 0x01) > 0) ? true : false;
        }

        //**********************************************************************
        public short M_uMarkerPos { get; private set; }
        //**********************************************************************

        //**********************************************************************
        public byte M_uMarkerType { get; private set; }
        //**********************************************************************

        //**********************************************************************
        public byte M_uMarkerNo { get; private set; }
        //**********************************************************************

        //**********************************************************************
        public EnumType M_enType { get; private set; }
        //*********************************************************************

        //**********************************************************************
        public bool IsActive { get; private set; }
        //**********************************************************************

        //---------------------------------------------------------------------
        public override string ToString()
        //---------------------------------------------------------------------
        {
            // Byte 0x25 at position 120 prints "37: [2]->120; Vertical; True;".
            return string.Format("{0}: [{1}]->{2}; {3}; {4};", M_uMarkerType, M_uMarkerNo, M_uMarkerPos, M_enType, IsActive);
        }
    }
}

/*
 * Decodes a diagram description from a type byte, a marker byte and a marker position. The type
 * byte yields both a diagram data type and a data type, and the marker byte and position are
 * passed to MarkerType for decoding.
 */
using System;
using CALDAZA;

namespace MPI
{
    //*************************************************************************
    public struct StructDiagramType
    //*************************************************************************
    {
        #region // Type Definations ........................................

        //     Datatype:
        //        0 = Byte
        //        1 = Ratio
        //        2 = 
        //        3 = 
        //        4 = 
        //        5 = 
        //        6 = 
        //        7 = 
        //---------------------------------------------------------------------
        public enum EnumDataType : int
        {
            /// <summary>
            /// Only 0 and 1 carry meanings here; res2 to res7 fill the rest of the three-bit range
            /// so that every decoded value has a name.
            /// </summary>
            TypeByte = 0,
            TypeRatio = 1,
            res2 = 2,
            res3 = 3,
            res4 = 4,
            res5 = 5,
            res6 = 6,
            res7 = 7
        }

        #endregion // Type Definations


        //***********************************************************************
        public StructDiagramType(byte uDataType, byte uMarker, short uMarkerPosition) : this()
        //***********************************************************************
        {
            // Keeps bits 0 and 4 to 7 and drops bits 1 to 3, which the next line reads as the data
            // type. For example, 0x23 gives 0x21 here and (0x23 >> 1) & 7 = 1, which is TypeRatio.
            M_enDiagramDataType = (EnumDiagramDataType)((uDataType) & 0xF1);
            M_enDataType = (StructDiagramType.EnumDataType)(((uDataType) >> 1) & 0x07);
            M_MarkerType = new MarkerType(uMarker, uMarkerPosition);
        }

        //***********************************************************************
        public EnumDiagramDataType M_enDiagramDataType { get; private set; }
        //*********************************************************************
        public StructDiagramType.EnumDataType M_enDataType { get; private set; } 
        //*********************************************************************
        public MarkerType M_MarkerType { get; private set; } 
        //*********************************************************************

        //---------------------------------------------------------------------
        public override string  ToString()
        //---------------------------------------------------------------------
        {
            // Prints the data type first, then the diagram data type, then the marker's own text.
            return string.Format("{0}; {1}; {2};", M_enDataType, M_enDiagramDataType, M_MarkerType);
        }
    }
}

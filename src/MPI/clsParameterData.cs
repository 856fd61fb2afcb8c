/*
 * Pairs a node/parameter number with its 32-bit parameter value and sorts such pairs. The second
 * constructor copies both from a ClassParameterCoding_ParameterData. CompareTo orders first by
 * StructNodeParameterNum's own comparison and then by the value.
 */
using System;
using MPI;
using CALDAZA;

namespace MPI
{
    //*****************************************************************************
    public struct StructParameterNodeNumAndData : IComparable<StructParameterNodeNumAndData>
    //*****************************************************************************
    {
        //---------------------------------------------------------------------
        public StructParameterNodeNumAndData(StructNodeParameterNum structNodeParameterNum, uint uParData) : this()
        //---------------------------------------------------------------------
        {
            M_structNodeParameterNum = structNodeParameterNum;
            M_uParData = uParData;
        }

        //---------------------------------------------------------------------
        public StructParameterNodeNumAndData(CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding) :
            this(classParameterCoding.M_structNodeParameterNum, classParameterCoding.M_uParData)
        //---------------------------------------------------------------------
        {
        }

        //**********************************************************************
        public StructNodeParameterNum M_structNodeParameterNum { get; private set; }
        //**********************************************************************
        public uint M_uParData { get; private set; }
        //**********************************************************************

        //---------------------------------------------------------------------
        public int CompareTo(StructParameterNodeNumAndData structParameterNum_Data)
        //---------------------------------------------------------------------
        {
            int iCompare = 0;
            // The node/parameter order comes entirely from StructNodeParameterNum.CompareTo; the
            // value is used only to break ties.
            iCompare = M_structNodeParameterNum.CompareTo(structParameterNum_Data.M_structNodeParameterNum);
            if (iCompare == 0)
            {
                // Larger values sort first: 10 against 20 returns 1, so 20 comes before 10. Equal
                // values return 0.
                if (M_uParData < structParameterNum_Data.M_uParData)
                {
                    return 1;
                }
                else if (M_uParData > structParameterNum_Data.M_uParData)
                {
                    return -1;
                }
            }
            return iCompare;
        }

        //---------------------------------------------------------------------
        public override string ToString()
        //---------------------------------------------------------------------
        {
            // The value is printed in decimal after the label "praData", following the
            // node/parameter text in brackets.
            return string.Format("[{0}]; praData: {1}", M_structNodeParameterNum, M_uParData);
        }
    }
}

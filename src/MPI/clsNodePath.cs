/*
 * Addresses an item in the node tree by node mask, node number, value number and parameter number,
 * where 0xFF means that number is not set. Which numbers are set decides EnDataLevel, which
 * ToString and IsDevice rely on. CompareTo sorts paths by node, value and parameter number and
 * puts empty paths last. StructNodePath2 pairs a path with a full path string and sorts by the
 * path alone.
 */
using System;
using CALDAZA;

namespace MPI
{
    //*************************************************************************
    public struct StructNodePath : IComparable<StructNodePath>
    //*************************************************************************
    {
        #region // Type Definations ........................................

        /// <summary>
        /// Marks an unset number, so a real number of 255 cannot be told apart from an unset one.
        /// </summary>
        private const byte cnEmpty = 0xFF;
        /// <summary>
        /// Data levels from the least to the most specific; EnDataLevel picks one from the numbers
        /// that are set.
        /// </summary>
        public enum EnumDataLevel : int
        {
            Empty       = 0,
            Device      = 1,
            ModuleNum   = 2,
            ValNum      = 3,
            PaNum       = 4
        }
        /// <summary>
        /// False only in a default struct. Every constructor sets it, so IsEmpty can tell a default
        /// value from a real path.
        /// </summary>
        private bool m_bData;
        #endregion // Type Definations

        //---------------------------------------------------------------------
        public EnumNodeID m_enNodeID;
        /// <summary>
        /// Mask-only path: all three numbers are 0xFF, so EnDataLevel is Device, and the mask may
        /// hold several node bits.
        /// </summary>
        public StructNodePath(EnumNodeID enNodeID) : this()
        //---------------------------------------------------------------------
        {
            m_bData = true;
            m_enNodeID = enNodeID;
            M_uNodeNum = M_uValueNum = M_uParameterNum = cnEmpty;
        }

        //---------------------------------------------------------------------
        public StructNodePath(byte uNodeNum) :
            this((EnumNodeID)((byte)(1<<uNodeNum)))
        //---------------------------------------------------------------------
        {
            // The chained constructor has already set the mask to 1 << uNodeNum, so 3 gives 0x08
            // and level ModuleNum. For node numbers 8 to 31, the cast to byte leaves a mask of 0,
            // which makes the path empty.
            m_bData = true;
            M_uNodeNum = uNodeNum;
            M_uValueNum = cnEmpty;
            M_uParameterNum = cnEmpty;
        }

        //---------------------------------------------------------------------
        public StructNodePath(byte uNodeNum, byte uValueNum) :
            this(uNodeNum)
        //---------------------------------------------------------------------
        {
            // Value level, ValNum. A value number of 0 here is what IsDevice treats as a device.
            M_uValueNum = uValueNum;
        }

        //---------------------------------------------------------------------
        public StructNodePath(byte uNodeNum, byte uValueNum, byte uParameterNum) :
            this(uNodeNum, uValueNum)
        //---------------------------------------------------------------------
        {
            // Parameter level, PaNum; the node and value numbers come from the chained
            // constructors.
            M_uParameterNum = uParameterNum;
        } 

        //---------------------------------------------------------------------
        public StructNodePath(StructNode structNode) :
            this(structNode.M_uNode)
        //---------------------------------------------------------------------
        {

        }
        //---------------------------------------------------------------------
        public StructNodePath(StructNodeValueNum structNodeValueNum) :
            this(structNodeValueNum.M_uNode, structNodeValueNum.M_uValNum)
        //---------------------------------------------------------------------
        {

        }

        //---------------------------------------------------------------------
        public StructNodePath(StructNodeParameterNum structNodeParameterNum, byte uValueNum) :
            this(structNodeParameterNum.M_uNode, uValueNum, structNodeParameterNum.M_uParNum)
        //---------------------------------------------------------------------
        {
        }

        //**********************************************************************
        public bool IsEmpty
        //**********************************************************************
        {
            get 
            {
                // Empty for a default struct or a zero mask, such as one produced by a node number
                // of 8 or more.
                if (m_bData && (byte)m_enNodeID != 0x00)
                {
                    return false;
                }
                return true;
            }
        }
        //**********************************************************************
        public bool IsDevice
        //**********************************************************************
        {
            get
            {
                // Device here means value number 0 at ValNum level, such as new StructNodePath(2,
                // 0). A mask-only path has EnDataLevel Device but IsDevice false.
                if (!IsEmpty && EnDataLevel == EnumDataLevel.ValNum && M_uValueNum == 0x00)
                {
                    return true;
                }
                return false;
            }
        }
        //**********************************************************************
        public EnumDataLevel EnDataLevel
        //**********************************************************************
        {
            get
            {
                EnumDataLevel enDataLevel = EnumDataLevel.Empty;
                if (!IsEmpty && (byte)m_enNodeID > 0x00)
                {
                    // The level follows from which numbers are set, checked from node down to
                    // parameter. A parameter number set while the value number is 0xFF still gives
                    // ModuleNum.
                    if (M_uNodeNum != cnEmpty)
                    {
                        if (M_uValueNum != cnEmpty)
                        {
                            if (M_uParameterNum != cnEmpty)
                            {
                                enDataLevel = EnumDataLevel.PaNum;
                            }
                            else
                            {
                                enDataLevel = EnumDataLevel.ValNum;
                            }
                        }
                        else
                        {
                            enDataLevel = EnumDataLevel.ModuleNum;
                        }
                    }
                    else
                    {
                        enDataLevel = EnumDataLevel.Device;
                    }
                }
                return enDataLevel;
            }
        }
        //**********************************************************************
        public byte M_uNodeNum { get; private set; }
        //**********************************************************************
        public byte M_uValueNum { get; private set; }
        //**********************************************************************
        public byte M_uParameterNum { get; private set; }
        //**********************************************************************

        //---------------------------------------------------------------------
        public int CompareTo(StructNodePath structNodePath1)
        //---------------------------------------------------------------------
        {
            int iResult = 0;
            // Empty paths sort after non-empty ones and compare equal to each other. Non-empty
            // paths compare node number, then value number, then parameter number. The size of the
            // result shows which field decided, but a sort uses only its sign.
            if (!IsEmpty)
            {
                if (!structNodePath1.IsEmpty)
                {
                    // A smaller node number returns a positive result, so higher node numbers sort
                    // first, as in ClassNodeID. For example, [1.3] against [2.0] returns 2, so
                    // [1.3] sorts after it. A mask-only path has node number 0xFF and therefore
                    // sorts before every numbered node.
                    if (M_uNodeNum < structNodePath1.M_uNodeNum)
                    {
                        return 2;
                    }
                    if (M_uNodeNum > structNodePath1.M_uNodeNum)
                    {
                        return -2;
                    }

                    if (M_uNodeNum < structNodePath1.M_uNodeNum)
                    {
                        return 3;
                    }
                    if (M_uNodeNum > structNodePath1.M_uNodeNum)
                    {
                        return -3;
                    }

                    // Value and parameter numbers sort ascending, so [2.1] against [2.3] returns
                    // -4. An unset 0xFF compares as 255, which puts [2] after [2.3] and [2.3]
                    // after [2.3.0].
                    if (M_uValueNum > structNodePath1.M_uValueNum)
                    {
                        return 4;
                    }
                    if (M_uValueNum < structNodePath1.M_uValueNum)
                    {
                        return -4;
                    }

                    if (M_uParameterNum > structNodePath1.M_uParameterNum)
                    {
                        return 5;
                    }
                    if (M_uParameterNum < structNodePath1.M_uParameterNum)
                    {
                        return -5;
                    }
                    return 0;
                }
                else
                {
                    // structNodePath1 ist leer
                    return -1;
                }
            }

            //--------------------------------------------
            return structNodePath1.IsEmpty ? iResult : 1;   // dieser ist leer: nach den nicht leeren
        }

        //---------------------------------------------------------------------
        public override string ToString()
        //---------------------------------------------------------------------
        {
            switch (EnDataLevel)
            {
                // Device prints the mask's enum text, ModuleNum prints only the node number, and
                // deeper levels join the numbers with dots. An empty path prints "".
                case EnumDataLevel.Device:      return string.Format("[{0}]", m_enNodeID);
                case EnumDataLevel.ModuleNum:   return string.Format("[{0}]", M_uNodeNum);
                case EnumDataLevel.ValNum:      return string.Format("[{0}.{1}]", M_uNodeNum, M_uValueNum);
                case EnumDataLevel.PaNum:       return string.Format("[{0}.{1}.{2}]", M_uNodeNum, M_uValueNum, M_uParameterNum);
                default:                        return "";
            }
        }
    }

    //*************************************************************************
    public struct StructNodePath2:IComparable<StructNodePath2>
    //*************************************************************************
    {
        //---------------------------------------------------------------------
        public StructNodePath2(StructNodePath structNodePath, string strFullPath) : this()
        //---------------------------------------------------------------------
        {
            M_structNodePath = structNodePath;
            M_strFullPath = strFullPath;
        }

        //**********************************************************************
        public StructNodePath M_structNodePath { get; private set; }
        //**********************************************************************
        public string M_strFullPath { get; private set; }
        //**********************************************************************

        //---------------------------------------------------------------------
        public int CompareTo(StructNodePath2 structNodePath2b)
        //---------------------------------------------------------------------
        {
            // Only the path is compared, so two entries with different full path strings but equal
            // paths compare as 0.
            return M_structNodePath.CompareTo(structNodePath2b.M_structNodePath);
        }

        //---------------------------------------------------------------------
        public override string ToString()
        //---------------------------------------------------------------------
        {
            return string.Format("{0}; {1}", M_structNodePath, M_strFullPath);
        }

    }
}

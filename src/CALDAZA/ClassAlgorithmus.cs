/*
 * Identifies an item on one of eight nodes by a node number plus a second byte, using two value
 * types. StructNodeValueNum pairs the node with a value number: IsDevice reports 0, and IsValueNum
 * reports 1 to 254. It sorts through a string key. StructNodeParameterNum pairs the node with a
 * parameter number and sorts through an integer key. Each type is filled only by its byte
 * constructor, which every other constructor forwards to. Both treat a default instance, a node of
 * 8 or more, or a second byte of 255 as empty, and GetData then hands out 0xFF for both parts.
 */
using System;
using MPI;

namespace CALDAZA
{
    /// <summary>
    /// This struct (Node, ValueNum) identifies a given parameters.
    /// <para>Node        with uNode{1}uValNum{0} = [0, 7] </para>
    /// <para>ValueNum   with uNode{1}uValNum{0} = [0, 254]</para>
    /// </summary>
    public struct StructNodeValueNum : IDisposable, IHashCode, IComparable<StructNodeValueNum>
    {
        private const int cnNUM_OF_NODES = 8;
        private const int cnValNumEmpty = 0x0FF;
        private const byte cnNodeEmpty = 0x0FF;

        private const Int32 cnValueNumberSize = cnValNumEmpty;

        /// <summary>
        /// Leading part of the sort key. 73 minus the node gives 73 down to 66 for nodes 0 to 7,
        /// always two digits. String order therefore puts higher node numbers first.
        /// </summary>
        private const int cnSortIDOffs = 73;

        /// <summary>
        /// Set only by the byte constructor, so a default-constructed struct keeps false and
        /// reports IsEmpty.
        /// </summary>
        private bool m_bData; // ist true wenn die Struktur Daten enthält.

        public StructNodeValueNum(byte uNode, byte uValNum)
            : this()
        {
            Int32 nSortID = cnSortIDOffs - uNode;
            // Key is the sort prefix, then node and value number as two uppercase hex digits each;
            // node 2 with value number 10 gives "71020A".
            HashCode = String.Format("{0}{1:X2}{2:X2}", nSortID, uNode, uValNum);
            M_structNode = new StructNode(uNode);
            M_uValNum = uValNum;
            m_bData = true;
        }
        public StructNodeValueNum(byte uNode, Int32 uValNum)
            : this(uNode, (byte)uValNum)
        {

        }
        public StructNodeValueNum(StructNode structNode, Int32 uValNum)
            : this(structNode.M_uNode, (byte)uValNum)
        {

        }
        public StructNodeValueNum(StructNodeValueNum structNodeValueNum)
            : this(structNodeValueNum.M_uNode, structNodeValueNum.M_uValNum)
        {

        }


        /// <summary> 
        /// Gibt true zurück wenn keine gültigen Daten ind der Struktur enthalten sind, das Priramterobjekt ist nicht gefüllt mit den Werten.
        ///  <para>uNode   : [0, 7]</para>
        ///  <para>uValNum : [0, 254]</para>
        /// </summary>

        public bool IsEmpty {

            // Empty when no constructor filled the struct, when the node is 8 or more, or when the
            // value number reaches 255, which is the empty marker.
            get {
                bool bIsEmpty = !m_bData;
                if (!bIsEmpty)
                {
                    if (M_uNode >= cnNUM_OF_NODES) return true;
                    if (M_uValNum >= cnValueNumberSize) return true;
                    if (M_uValNum >= cnValueNumberSize) return true;
                }
                return bIsEmpty;
            }
        }


        public bool IsDevice 
        {
            get
            {
                // A value number of 0 addresses the node as a whole; IsValueNum below covers 1 to
                // 254, so exactly one of the two holds for a non-empty struct.
                if (!IsEmpty && M_uValNum < cnValueNumberSize && M_uValNum == 0) return true;
                return false;
            }
        }

        public bool IsValueNum
        {
            get 
            {
                if (!IsEmpty && M_uValNum < cnValueNumberSize  && M_uValNum != 0) return true;
                return false;
            }
        }

        public byte M_uNode
        {
            get { return M_structNode.M_uNode; }
        }

        public EnumNodeID M_enNodeID
        {
            get 
            {
                // Turns the node number into a one-bit flag: node 0 gives 1 and node 3 gives 8.
                // Node 8 gives 256, which Convert.ToByte rejects with an OverflowException.
                uint uEnNodeID = (uint)(1 << M_uNode);
                return (EnumNodeID)(Convert.ToByte(uEnNodeID));
            }
        }


        public StructNode M_structNode
        {
            get;
            private set;
        }

        public byte M_uValNum
        {
            get;
            private set;
        }

        public string HashCode
        {
            get;
            private set;
        }

        #region IDisposable Member

        public void Dispose()
        { }

        #endregion

        #region IComparable<StructNodeValueNum> Member
        public int CompareTo(StructNodeValueNum structValNum)
        {
            // Ordering follows the hash key, so higher nodes come first and, within one node,
            // value numbers ascend by their hex digits.
            return String.Compare(HashCode, structValNum.HashCode);
        }
        #endregion

        /// <summary>
        /// Pure range check on node and value number; unlike IsEmpty it does not look at whether a
        /// constructor filled the struct.
        /// </summary>
        public bool CheckOffset()
        {
            if (M_uNode >= 0 && M_uNode < cnNUM_OF_NODES &&
                M_uValNum >= 0 && M_uValNum < cnValueNumberSize) return true;
            return false;
        }


        public bool GetData(out byte uNode, out byte uValNum)
        {
            // On failure both outputs are the 0xFF markers, so callers can test either the return
            // value or the bytes.
            if (this.CheckOffset() == true && !IsEmpty)
            {
                uNode = M_uNode;
                uValNum = M_uValNum;
                return true;
            }
            else
            {
                uNode = cnNodeEmpty;
                uValNum = cnValNumEmpty;
                return false;
            }
        }

        public override string ToString()
        {
            // Empty instances print as "[Empty,Empty]"; otherwise the format is "[node.value]",
            // for example "[2.10]".
            if (IsEmpty || ((M_uNode == cnNodeEmpty) && (M_uValNum == cnValNumEmpty)))
                return "[Empty,Empty]";
            return String.Format("[{0}.{1}]", M_uNode, M_uValNum);
        }
    }


    /// <summary>
    /// This struct (Node, ParameterNum) identifies a given parameters.
    /// <para>Node        with uNode.n.uParNum = [0, 7] </para>
    /// <para>ParameterNum with uNode.n.uParNum = [0, 254]</para>
    /// <para>ParameterNum with uNode.n.uParNum = 255 means invalid or empty</para> 
    /// </summary>
    public struct StructNodeParameterNum : IComparable<StructNodeParameterNum>
    {
        #region IComparable<StructNodeParameterNum> Member
        public int CompareTo(StructNodeParameterNum structParameterNum)
        {
            // Keys lie in 0 to 0xFFFF, so the difference cannot overflow; the sign gives ascending
            // node, then ascending parameter number.
            Int32 iRes = this.HashCode - structParameterNum.HashCode;
            return iRes;
        }
        #endregion

        private const int cnNUM_OF_NODES = 8;
        private const byte cnNodeEmpty = 0x0FF;

        private const Int32 cnParameterNumberSize = 255;
        private const byte cnParNumEmpty = 0x0FF;
        private bool m_bData;

        public StructNodeParameterNum(byte uNode, byte uParNum)
            : this()
        {
            // Node in the high byte, parameter number in the low byte; node 3 with parameter 5
            // gives 773.
            int iHashCode = (0xFFFF & ((uNode * 256) + uParNum));

            HashCode = iHashCode;
            M_structNode = new StructNode(uNode);
            M_uParNum = uParNum;
            m_bData = true;

        }
        public StructNodeParameterNum(byte uNode, Int32 uParNum)
            : this(uNode, (byte)uParNum)
        {

        }
        public StructNodeParameterNum(StructNode structNode, Int32 uParNum)
            : this(structNode.M_uNode, (byte)uParNum)
        {

        }
        public StructNodeParameterNum(StructNodeParameterNum structNodeParameterNum)
            : this(structNodeParameterNum.M_uNode, structNodeParameterNum.M_uParNum)
        {

        }


        /// <summary> 
        /// Gibt true zurück wenn keine gültigen Daten ind der Struktur enthalten sind, das Priramterobjekt ist nicht gefüllt mit den Werten.
        ///  <para>uNode   : [0, 7]</para>
        ///  <para>uParNum : [0, 254]</para>
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Same emptiness rule as the value-number struct, written as one condition: filled
                // by a constructor, node 0 to 7, parameter number 0 to 254.
                if (M_uNode >= 0 && M_uNode < cnNUM_OF_NODES &&
                    M_uParNum >= 0 && M_uParNum < cnParameterNumberSize &&
                    m_bData
                    ) return false;
                return true;
            }

        }

        /// <summary>
        /// Wird für das Sortieren verwendet
        /// </summary>
        public Int32 HashCode
        {
            get;
            private set;
        }

        public byte M_uNode
        {
            get { return M_structNode.M_uNode; }
        }

        public EnumNodeID M_enNodeID
        {
            get
            {
                uint uEnNodeID = (uint)(1 << M_uNode);
                // Same one-bit node flag as in StructNodeValueNum; nodes above 7 make
                // Convert.ToByte throw.
                return (EnumNodeID)(Convert.ToByte(uEnNodeID));
            }
        }
        public StructNode M_structNode
        {
            get;
            private set;
        }

        public byte M_uParNum
        {
            get;
            private set;
        }

        public bool GetData(out byte uNode, out byte uParNum)
        {
            if (!IsEmpty)
            {
                uNode = M_uNode;
                uParNum = M_uParNum;
                return true;
            }
            else
            {
                uNode = cnNodeEmpty;
                uParNum = cnParNumEmpty;
                return false;
            }
        }

        public override string ToString()
        {
            if (this.IsEmpty)
                return "Empty";
            // Non-empty instances print as node, ".n.", parameter, for example "3.n.5".
            return String.Format("{0}.n.{1}", M_uNode, M_uParNum);
        }

    }
}

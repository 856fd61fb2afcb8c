/*
 * Represents one node address from 0 to 7 and converts between that number, a single-bit
 * EnumNodeID and the low bits of an identifier byte. The private m_bData flag is set by every
 * constructor and by the M_uNode setter. It tells a real node 0 apart from a default struct, which
 * IsEmpty reports as empty. The copy constructor takes only the number, so its result always
 * counts as set.
 */
using System;
using CALDAZA;


namespace MPI
{

    //*****************************************************************************
    public struct StructNode : IHashCode, IComparable<StructNode>
    //*****************************************************************************
    {
        //---------------------------------------------------------------------
        public StructNode(byte uNode) : this()
        //---------------------------------------------------------------------
        {
            M_uNode = uNode;
            // Marks the node as set; without this flag a default struct and node 0 would look the
            // same.
            m_bData = true;
        }
        //---------------------------------------------------------------------
        public StructNode(StructNode structNode):this(structNode.M_uNode)
        //---------------------------------------------------------------------
        {
        }

        /// <summary>
        /// GetNodeID
        /// </summary>
        /// <param name="uIdentifierData">Nodeadresse und Identifier</param>        
        /// <returns>Nodeadresse</returns>
        //---------------------------------------------------------------------
        public static StructNode GetNodeID(byte uIdentifierData)
        //---------------------------------------------------------------------
        {
            // The node address is the low three bits of the identifier byte, so 0x2B gives node 3.
            StructNode nodeId = new StructNode((byte)((uIdentifierData) & 0x07));
            return nodeId;
        }

        /// <summary>
        /// GetIdentifierID
        /// </summary>
        /// <param name="uIdentifierData">Nodeadresse und Identifier</param>        
        /// <returns>Identifier</returns>
        //---------------------------------------------------------------------
        public static EnumIdentifierID GetIdentifierID(byte uIdentifierData)
        //---------------------------------------------------------------------
        {
            // Keeps only the bits of MASK_INST_SUB_BITS, the same mask that ClassCmd applies to
            // frame byte 3.
            return (EnumIdentifierID)((uIdentifierData) & (byte)EnumIdentifierID.MASK_INST_SUB_BITS);
        }

        //---------------------------------------------------------------------
        public string HashCode { get { return string.Format("{0}", M_uNode); } }
        //---------------------------------------------------------------------

        //**********************************************************************
        public byte M_uNode { get { return m_uNode; } set { m_uNode = value; m_bData = true; } }
        //**********************************************************************
        // Nodeadresse
        private byte m_uNode;
        //**********************************************************************
        public EnumNodeID M_enNodeID { get { return (EnumNodeID)Convert.ToByte(1 << M_uNode); } }
        //**********************************************************************
        private bool m_bData;
        //**********************************************************************
        public bool IsEmpty
        //**********************************************************************
        {
            get
            {
                if (!m_bData)
                {
                    return true;
                }
                // Numbers above 7 have no node bit. For them M_enNodeID shifts 1 past bit 7, and
                // Convert.ToByte throws OverflowException, for example for node 8 whose bit value
                // is 256.
                if (M_uNode < 0 || M_uNode > 0x07)
                {
                    return true;
                }

                return false;
            }
        }
        //---------------------------------------------------------------------
        public int CompareTo(StructNode structNode) 
        //---------------------------------------------------------------------
        {
            // Orders by node number ascending and ignores m_bData, so a default struct compares
            // equal to node 0. ClassNodeID sorts nodes in the opposite direction.
            if (M_uNode != structNode.M_uNode)
            {
                if (M_uNode < structNode.M_uNode)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
                return 0;
        } 

        //---------------------------------------------------------------------
        public override string ToString()
        //---------------------------------------------------------------------
        {
            // Node 3 prints "[3]", while its HashCode text is the bare number "3".
            return string.Format("[{0}]", M_uNode);
        }
    }
}

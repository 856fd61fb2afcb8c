/*
 * Turns a node bit mask into arrays of node IDs, StructNode values or node/value-number pairs,
 * each ordered from node 7 down to node 0. Two fixed tables list the eight nodes in that
 * descending order. The private CompareTo overloads sort the StructNode and value-number lists the
 * same way, so the table order and the sort agree.
 */
using System;
using System.Collections.Generic;
using CALDAZA;

namespace MPI
{
    //*************************************************************************
    public class ClassNodeID
    //*************************************************************************
    {
        private const int cnNodeSize = 8;

        // absteigende Darstellung 
        private static readonly EnumNodeID[] cnenArrNodeID =
        {
            EnumNodeID.Node7, EnumNodeID.Node6, EnumNodeID.Node5, EnumNodeID.Node4, EnumNodeID.Node3, EnumNodeID.Node2, EnumNodeID.Node1, EnumNodeID.Node0
        };

        /// <summary>
        /// Shared instances for nodes 7 down to 0; each entry is built through the constructor, so
        /// none reports IsEmpty.
        /// </summary>
        public static readonly StructNode[] cnArrStructNode = 
        {
              new StructNode(7) , new StructNode(6) , new StructNode(5) , new StructNode(4) ,new StructNode(3) , new StructNode(2) , new StructNode(1) , new StructNode(0) 
        };

        //---------------------------------------------------------------------
        private static int CompareTo(StructNode structNode1, StructNode structNode2)
        //---------------------------------------------------------------------
        {
            // Compares the single-bit node IDs (1 << node) and puts the larger one first, so node
            // 5 (0x20) sorts before node 2 (0x04).
            if (structNode1.M_enNodeID != structNode2.M_enNodeID)
            {
                if ((byte)structNode1.M_enNodeID > (byte)structNode2.M_enNodeID)
                {
                    return -1;
                }
                return 1;
            }
            return 0;
        }

        //---------------------------------------------------------------------
        private static int CompareTo(StructNodeValueNum structNodeValueNum1, StructNodeValueNum structNodeValueNum2)
        //---------------------------------------------------------------------
        {
            // Sorts by node number descending, then by value number ascending. Node 3 with value 1
            // sorts before node 3 with value 4, and both sort after any node-5 entry.
            if (structNodeValueNum1.M_uNode != structNodeValueNum2.M_uNode)
            {
                if (structNodeValueNum1.M_uNode > structNodeValueNum2.M_uNode)
                {
                    return -1;
                }
                return 1;
            }
            else 
            {
                if (structNodeValueNum1.M_uValNum != structNodeValueNum2.M_uValNum)
                {
                    if (structNodeValueNum1.M_uValNum > structNodeValueNum2.M_uValNum)
                    {
                        return 1;
                    }
                    return -1;
                }
            }
            return 0;
        }

        //---------------------------------------------------------------------
        public static EnumNodeID[] GetNodeIDs(EnumNodeID enNodeIDMask)
        //---------------------------------------------------------------------
        {
            List<EnumNodeID> listEnNodeId = new List<EnumNodeID>();
            foreach (EnumNodeID enNodeID in cnenArrNodeID)
            {
                // Keeps each node whose bit is in the mask, in the table's order from Node7 down.
                // An empty mask gives an empty array, and mask bits outside the eight nodes are
                // ignored.
                if (((byte)enNodeID & (byte)enNodeIDMask) > 0)
                {
                    // NodeID in der Liste notiert
                    listEnNodeId.Add(enNodeID);
                }

            }
            // Liste in einen Array wandeln
            return listEnNodeId.ToArray();
        }

        //---------------------------------------------------------------------
        public static StructNode[] GetStructNodeIDs(EnumNodeID enNodeIDMask)
        //---------------------------------------------------------------------
        {
            List<StructNode> listStructNode = new List<StructNode>();

            for (byte uCntNode = 0; uCntNode < cnArrStructNode.Length; uCntNode++)
            {

                EnumNodeID enNodeID = cnArrStructNode[uCntNode].M_enNodeID;
                if (((byte)enNodeID & (byte)enNodeIDMask) > 0)
                {
                    // NodeID in der Liste notiert
                    listStructNode.Add(cnArrStructNode[uCntNode]);
                }
            }
            
            // Liste in einen Array wandeln
            listStructNode.Sort(CompareTo);
            // The table is already descending and no two entries are equal, so the sort leaves the
            // filtered order unchanged.
            return listStructNode.ToArray();
        }

        //---------------------------------------------------------------------
        public static StructNodeValueNum[] GetStructNodeValueNumDeviceIDs(EnumNodeID enNodeIDMask)
        //---------------------------------------------------------------------
        {
            List<StructNodeValueNum> listStructNodeValueNum = new List<StructNodeValueNum>();

            for (byte uCntNode = 0; uCntNode < cnArrStructNode.Length; uCntNode++)
            {

                EnumNodeID enNodeID = cnArrStructNode[uCntNode].M_enNodeID;
                if (((byte)enNodeID & (byte)enNodeIDMask) > 0)
                {
                    // NodeID in der Liste notiert
                    listStructNodeValueNum.Add(new StructNodeValueNum(cnArrStructNode[uCntNode],0x00));
                }
            }

            // Liste in einen Array wandeln
            listStructNodeValueNum.Sort(CompareTo);
            // Each pair is created with 0x00 as its value-number argument. A StructNodePath with
            // value number 0 at ValNum level is what StructNodePath.IsDevice reports as a device.
            return listStructNodeValueNum.ToArray();
        }

    }
}

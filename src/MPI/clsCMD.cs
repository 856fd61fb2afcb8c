/*
 * Reads the command code and the node address out of one received frame held in a one-row byte
 * matrix. The constructor checks the frame shape with IsFrame and then calls the static GetCmd and
 * GetAdress, which callers can also use on their own. When the frame is rejected, the object keeps
 * EMPTY and -1.
 */
using CALDAZA;
namespace MPI
{
    //*************************************************************************
    internal class ClassCmd
    //*************************************************************************
    {
        private const int cnRcvBuffSize = 0x41;

        //---------------------------------------------------------------------
        private ClassCmd()
        //---------------------------------------------------------------------
        {
            // Defaults for a rejected frame. The address is an int, so -1 cannot be mistaken for
            // any real byte address.
            M_enCMD = EnumCMD.EMPTY;
            M_uAdress = -1;
        }      

        //---------------------------------------------------------------------
        public ClassCmd(byte[,] Data) : this()
        //---------------------------------------------------------------------
        {
            if (IsFrame(Data))
            {
                EnumCMD enCmd;
                if (GetCmd(Data, out enCmd))
                {
                    M_enCMD = enCmd;
                }

                byte uAdress;
                // Only a successful read overwrites -1, so the 0xFF that GetAdress returns on
                // failure never reaches M_uAdress.
                if (GetAdress(Data, out uAdress))
	            {		 
                    M_uAdress = uAdress;
	            }
            }
        }

        //***********************************************************************
        public EnumCMD M_enCMD { get; private set; }
        //***********************************************************************
        public int M_uAdress { get; private set; }
        //***********************************************************************        

        //---------------------------------------------------------------------
        private static bool IsFrame(byte[,] Data)
        //---------------------------------------------------------------------
        {
            // A valid frame has exactly one row, at least four bytes so that index 3 exists, and a
            // nonzero address byte at index 1. Null input, several rows or a shorter row are all
            // rejected.
            if (Data != null && Data.GetLength(0) == 1 && Data.GetLength(1) > 3 && (Data[0, 1] != 0x00))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //---------------------------------------------------------------------
        public static bool GetCmd(byte[,] Data, out EnumCMD enCMD)
        //---------------------------------------------------------------------
        {
            if (IsFrame(Data) && (Data[0, 1] != 0x00))
            {
                // The command is byte 3 with only the bits of MASK_INST_SUB_BITS kept.
                enCMD = (EnumCMD)(Data[0, 3] & (byte)EnumIdentifierID.MASK_INST_SUB_BITS);
                return true;
            }
            enCMD = EnumCMD.EMPTY;
            return false;
        }

        //---------------------------------------------------------------------
        public static bool GetAdress(byte[,] Data, out byte uAdress)
        //---------------------------------------------------------------------
        {
            if (IsFrame(Data))
            {
                uAdress = Data[0, 1];
                return true;
            }
            uAdress = 0xFF;
            return false;
        }
    }
}

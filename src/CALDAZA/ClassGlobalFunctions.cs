/*
 * Converts 16-bit raw parameter magnitudes into displayed numbers and back, builds and decodes the
 * outer bytes of protocol frames, and searches tree controls by node text. ClassDP decodes one
 * settings byte. Bits 0 to 2 give the number of decimals and the divisor 10 to that power
 * (Multiplicator_2). Bits 4 and 5 pick a factor of 1, 2, 3 or 5 (Multiplicator_1). Bits 6 and 7
 * pick a further factor of 1, 10, 100 or 1000 for the step. ClassUnitRangeBase holds the real
 * range and base, and every raw-to-display conversion goes through the private core overload of
 * CalculateValuePrmDataToDisplay. PcPrepareFrame encodes the address byte and appends a checksum
 * and trailer to an outgoing frame. PcPrepareFrameFromDevice decodes the address of a received
 * frame, and GetSrcNodeNum can read the source address from either kind of frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms;
using System.Data.OleDb;
using MPI;


namespace CALDAZA
{
    internal static class ClassGlobalFunction
    {
        static readonly string[] cnstrArrUnit = {    
            "0.0", 
            "0.00", 
            "0.000", 
            "0.0000",  
            "0.00000",  
            "0.000000",
            "0.0000000"
};


          /// <summary>
          /// SOF =Start Of Frame ( Begin des Datengramms)
          /// </summary>
        private const byte SOFRM = 90;

        /// <summary>
        /// EOFRM =Ende Of Frame ( Ende des Datengramms)
        /// </summary>
        private const byte EOFRM = 165;


        /// <summary>
        /// SOF =Start Of Frame ( Begin des Datengramms)
        /// </summary>
        private const int cnPROT_SOF = 0;


        /// <summary>
        /// PROT_ADRESS_INDEX  Index wo die Sender und Empfängeradresse steht.
        /// </summary>
        private const int cnPROT_ADRESS_INDEX = 1;


        /// <summary>
        /// LENGHTH  Index wo die Komplette Datenlänge als Byte (0x01..0x6E) ( ohne EOF SOF CRC ADRESSE1 ADRESSE2 )
        /// </summary>
        private const int cnPROT_LENGTH = 2;


        /// <summary>
        /// Identifier  Index wo die drei Bytes für Timing-Identifier, ClientID und CommandID steht.
        /// </summary>
        private const int cnPROT_Identifier = 3;


        /// <summary>
        /// Parameterbereich  Index wo die Zahlenwert Parameternummer(DevUnitNumber) beginnt.
        /// </summary>
        private const int cnPROT_ValNum = 4;




        /// <summary>
        /// Keine Node ist für das setzen des Parameters reservierd
        /// </summary>

        private const byte cnEDIT_PRM_NUM_255 = 255;



        //-------------------------------------------------------------
        // Startprotokoll
        //-------------------------------------------------------------

        private const byte cnSRC_NODE_NUM_EMPTY = 0xFF;
        private const byte cnSRC_VALUE_EMPTY = 0xFF;



        public const string cnstrUnitUniversal = "(%)";
        public const double cnMultB_65536 = 65536.0f;


        //-------------------------------------------------------------
        // GLOBALE BASIS FUNKTIONEN
        //-------------------------------------------------------------
        //
        // MIN Compare
        //
		public static T min<T>(T d1 ,T d2)
        {
            // T carries no constraint, so the cast to IComparable fails at run time for types that
            // do not implement it; on a tie the first argument is returned.
            if (((IComparable)d1).CompareTo(d2) <= 0)
                return d1;
            else
                return d2;
        }


        //-------------------------------------------------------------
        // MAX (Vergleich)
        //-------------------------------------------------------------
		
		
        public static T max<T>(T d1, T d2)
        {
            // On a tie the first argument is returned, the same as in min.
            int iRet = ((IComparable)d1).CompareTo(d2);

            if (iRet < 0)
                return d2;
            else
                return d1;
        }

        //-------------------------------------------------------------
        // Calculation
        //-------------------------------------------------------------

        public static string GetTimeDiff(DateTime dtStart)
        {
            string strTS;

            TimeSpan tDiff = new TimeSpan();
            // Elapsed time from dtStart to now. The cut at the last '.' drops the fractional
            // seconds, so "00:05:12.3456789" becomes "00:05:12".
            tDiff = DateTime.Now - dtStart;
            string strtmp = tDiff.ToString();
            strTS = strtmp;

            //15:27:01.2864496  -> 15:27:01
            int iPoint = strtmp.LastIndexOf('.') ;
            if ( iPoint != -1)
            {
                strTS = strtmp.Substring(0, iPoint);
            }

            return strTS;
        }

        //-------------------------------------------------------------
        //
        // unit display GROUP
        //
        //

        public static double CalculateValuePrmDataToDisplay(
            ClassDP classDP, 
            uint uValMag, 
            ClassUnitRangeBase classUnitRangeBase)
        {
            // servicefunction
            uValMag &= 0x0FFFF;
            if (uValMag == 65536)
            {
                uValMag = 0; // 0x10000
            }
            // Only the low 16 bits of the raw value are converted; the result is neither rounded
            // nor formatted here.
            Double dbValMag = Convert.ToDouble(uValMag);

            return CalculateValuePrmDataToDisplay(
                classDP: classDP,
                valMag : dbValMag,
                classUnitRangeBase: classUnitRangeBase, 
                enRound :EnumRound.NoRound);
        }


        public static double CalculateValuePrmDataToDisplay(
            ClassDP classDP, 
            double valMag, 
            ClassUnitRangeBase classUnitRangeBase,
               EnumRound enRound = EnumRound.NoRound)
        {
            // Unpacks range and base and hands over to the private core overload, which does the
            // actual arithmetic.
            return CalculateValuePrmDataToDisplay(
                classDP,
                valMag, 
                classUnitRangeBase.M_dbUnitRange, 
                classUnitRangeBase.M_dbUnitBase, 
                enRound );
        }

        public static bool CalculateValuePrmDataToDisplay(
            ClassDP classDP, 
            UInt32 uValMag,
            ClassUnitRangeBase classUnitRangeBase,
            out StructShowData structValueRet,
            string strUnit = null /* z.B.: "(mm)" */)
        {
            // Same 16-bit masking as the uint overload above, then continues with the double
            // overload that returns formatted text.
            uValMag &= 0x0FFFF;
            if (uValMag == 65536)
            {
                uValMag = 0; // 0x10000
            }
            Double dbValMag = Convert.ToDouble(uValMag);
            return CalculateValuePrmDataToDisplay(
                classDP,
                dbValMag,
                classUnitRangeBase,
                out structValueRet,
                strUnit);
        }


        public static bool CalculateValuePrmDataToDisplay(
            ClassDP classDP, 
            double      valMag,
            ClassUnitRangeBase classUnitRangeBase, 
            out StructShowData structValueRet,
            string strUnit = null /* z.B.: "(mm)" */)
        {
            // servicefunction
            Boolean bRet = false;
            Double dbValRet = 0; // 0.000
            try
            {
                // Number format taken from the decimals in the settings byte: 2 decimals give
                // "0.00", so 5 prints as "5.00". With 0 decimals the pattern is empty and the
                // default ToString is used.
                String strFactor = classDP.GetUnitString();
                structValueRet = new StructShowData();
                string strValue = "";
                // This call catches its own exceptions and reports success through bRet; the try
                // here only covers formatting and building the display struct.
                bRet = CalculateValuePrmDataToDisplay(
                    classDP,
                    valMag,
                    classUnitRangeBase,
                    out dbValRet);
                if (!string.IsNullOrEmpty(strFactor))
                {
                    strValue = dbValRet.ToString(strFactor);
                }
                else
                {
                    strValue = dbValRet.ToString();
                }

                if (!string.IsNullOrEmpty(strUnit))
                {
                    structValueRet = new StructShowData(strValue, strUnit);
                }
                else
                {
                    // Without a unit text the display struct gets an empty unit rather than null.
                    structValueRet = new StructShowData(strValue, "");
                }
            }
            catch (Exception ex)
            {
                // Any failure leaves an empty StructShowData and a false result, so callers never
                // see a partly built struct.
                ClassLogFile.TraceException("CalculateValuePrmDataToDisplay(string)", ex);
                structValueRet = new StructShowData();
                bRet = false;
            }

            return bRet;
        }


        public static bool CalculateValueDisplayToPrmData(
            uint uValMag,
            int nStep,
            ClassDP classDP,
            ClassUnitRangeBase classUnitRangeBase,
            out uint uPrnData)
        {
            // Moves a raw value by nStep in units of its last displayed digit and converts the
            // result back to a raw 16-bit value.
            double dblValMag = Convert.ToDouble(uValMag);
            double dbFactor = classDP.Multiplicator_1;

            double dbVal;
            CalculateValuePrmDataToDisplay(classDP, uValMag, classUnitRangeBase, out dbVal);
            // Scales the displayed value to a whole number of last-digit units: 5.00 with 2
            // decimals becomes 500.
            dbVal = dbVal * classDP.Multiplicator_2;
            Int32 nValEditScaled = Convert.ToInt32(dbVal);
            // Remainder taken as a magnitude, so it is comparable for negative values; nStep must
            // not be zero, or the modulo throws DivideByZeroException.
            Int32 nRest = Math.Abs(nValEditScaled % nStep);
          
    
            // Aligned values and unit steps just add nStep. Otherwise the value snaps to the next
            // multiple of the step in the step's direction. With nStep 5: 502 becomes 505 and -502
            // becomes -500. With nStep -5: 502 becomes 500 and -502 becomes -505.
            if (Math.Abs(nStep) == 1 || nRest == 0)
            {
                nValEditScaled += nStep;
            }else if(nStep>0)
            {
                nValEditScaled += (nValEditScaled >= 0) ? nStep - nRest : nRest;
            }
            else 
            {
                nValEditScaled -= (nValEditScaled >= 0) ? nRest : Math.Abs(nStep) - nRest;
            }

            double dbValEditScaled = Convert.ToDouble(nValEditScaled);

            // Inverts the core formula display times 10^decimals = raw / 65536 * range + base.
            // With range 1000, base 0 and the scaled value 505, this gives 505 / 1000 * 65536 =
            // 33095.68. That becomes 33096 after clamping to 0 to 65535 and Convert.ToUInt32's
            // round-to-nearest.
            if (classUnitRangeBase.M_dbUnitRange != 0 && dbFactor != 0)
            {
                dblValMag = dbValEditScaled;
                // Scaled values below the base are lifted to the base, so the raw result cannot go
                // negative before the clamp.
                if (dblValMag < classUnitRangeBase.M_dbUnitBase)
                {
                    dblValMag = classUnitRangeBase.M_dbUnitBase;
                }
                dblValMag = dblValMag - classUnitRangeBase.M_dbUnitBase;

                dblValMag = dblValMag / classUnitRangeBase.M_dbUnitRange;
                dblValMag = dblValMag * cnMultB_65536;

                double dbMin = Convert.ToDouble(UInt16.MinValue);
                double dbMax = Convert.ToDouble(UInt16.MaxValue);

                if (dblValMag <= dbMin)
                {
                    dblValMag = dbMin;
                }
                if (dblValMag >= dbMax)
                {
                    dblValMag = dbMax;
                }

                uPrnData = Convert.ToUInt32(dblValMag);

                if (uPrnData == 65536)
                {
                    uPrnData = 0; // 0x10000
                    return true;
                }

                return true;
            }
            else
            {
                // A zero range or zero factor gives no conversion: the output is 0 and the result
                // false.
                uPrnData = 0;
                return false;
            }
        }

        public static bool CalculateValuePrmDataToDisplay(
            ClassDP classDP,
            double dbValMag,
            ClassUnitRangeBase classUnitRangeBase,
            out double dbValueRet)
        {
            // servicefunction
            Boolean bRet = false;

            try
            {
                // Always without rounding to steps; only the decimal rounding inside the core
                // overload applies on its scaled branch.
                double dbTmp = CalculateValuePrmDataToDisplay(
                    classDP,
                    dbValMag,
                    classUnitRangeBase.M_dbUnitRange,
                   classUnitRangeBase.M_dbUnitBase,
                   EnumRound.NoRound);

                dbValueRet = dbTmp;
                bRet = true;
               
            }
            catch (Exception ex)
            {
                // On failure the output is 0 and the result false, matching the formatting
                // overload above.
                ClassLogFile.TraceException("CalculateValuePrmDataToDisplay(double)",ex);
                dbValueRet = 0;
                bRet = false;
            }

            return bRet;
        }

        
        private static double CalculateValuePrmDataToDisplay(
            ClassDP classDP,
            double dbValMag, 
            double UnitRange, 
            double UnitBase, 
            EnumRound enRound = EnumRound.NoRound)
        {
            // A range of 0 is treated like 65536, so the raw value counts directly in last-digit
            // units.
            if (UnitRange == 0)
            {
                UnitRange = cnMultB_65536;
            }

            // Identity branch: raw plus base, divided by 10^decimals. Raw 1234 with base 0 and 2
            // decimals gives 12.34; no Math.Round is applied here.
            if (UnitRange == cnMultB_65536)
            {
                if (classDP.Multiplicator_2 != 0)
                {
                    return (dbValMag + UnitBase)/ classDP.Multiplicator_2;
                }
                else
                {
                    return dbValMag + UnitBase;
                }

            }
            else
            {
                // Scaled branch: raw as a fraction of 65536, times range, plus base, then divided
                // by 10^decimals. Raw 32768 with range 1000 and 2 decimals gives 5.
                Double dbTmp = ((dbValMag / cnMultB_65536) * UnitRange) + UnitBase;
                dbTmp = dbTmp / classDP.Multiplicator_2;

                if (enRound == EnumRound.Round)
                {
                    // The step is the factor divided by 10^decimals: settings byte 0x12 has factor
                    // 2 and 2 decimals, so the step is 0.02.
                    Double dbStep = classDP.Multiplicator_1;
                    if (classDP.Multiplicator_2 != 0)
                    {
                        dbStep = dbStep / classDP.Multiplicator_2;
                    }

                    if (dbStep != 1 && dbStep != 0 && dbTmp != 0 && dbTmp != 0xFFFF)
                    {
                        double dbRest = dbTmp % dbStep;

                        double dbHalbStep = dbTmp % dbStep;

                        // Rounds to the nearest step, with half steps going down. With step 0.02,
                        // 5.035 has a remainder of about 0.015 and rises to 5.04, while 5.03 has
                        // about 0.01 and drops to 5.02.
                        if (Math.Abs(dbHalbStep) > dbStep / 2)
                        {
                            dbTmp += Math.Sign(dbRest) * dbStep - dbRest;
                        }
                        else
                        {
                            dbTmp -= (dbRest);
                        }
                    }

                }

                // Final rounding to the decimals in bits 0 to 2, which also removes floating-point
                // residue left by the step rounding.
                dbTmp = Math.Round(dbTmp, (classDP.M_u8DP & 0x07));
                return dbTmp;
            }
        }


        public static int CalculateValueSliderToPrmData(int nPrmData, ClassUnitRangeBase classUnitRangeBase)
        {
            return CalculateValueSliderToPrmData(Convert.ToDouble(nPrmData),
                classUnitRangeBase);
        }




        public static int CalculateValueSliderToPrmData(Double dbPrmData, ClassUnitRangeBase classUnitRangeBase)
        {
            // Linear mapping from display value to raw value: (value - base) / range * 65536. With
            // range 1000 and base 0, the value 250 gives 16384; results are clamped to 0 to
            // 0xFFFF.
            Double dbTmp = (dbPrmData - classUnitRangeBase.M_dbUnitBase) / classUnitRangeBase.M_dbUnitRange * cnMultB_65536;
            Int32 nRet = Convert.ToInt32(dbTmp);

            if(nRet>=0x10000)
            {
                return 0xFFFF;
            }

            if (nRet <= 0)
            {
                return 0;
            }

            return nRet;
        }

        public static uint CalculateValueSliderToPrmData2(double dbPrmValMag, ClassDP classDP,
            ClassUnitRangeBase classUnitRangeBase)
        {
            Double dbFactor = classDP.Multiplicator_2;


            // Unlike the overload above, this takes the value in display units and multiplies by
            // 10^decimals first, so 2.5 with 2 decimals and range 1000 also gives 16384.
            Double dbValMag = dbPrmValMag *(dbFactor);
            Double dbValCalc = (dbValMag - classUnitRangeBase.M_dbUnitBase) / classUnitRangeBase.M_dbUnitRange;
            Double dbValCalc2 = dbValCalc * cnMultB_65536;
            // Returning before Convert.ToUInt32 keeps negative values away from that conversion,
            // which throws OverflowException on negative numbers below -0.5.
            if (dbValCalc2 <= 0)
            {
                return 0;
            }
            UInt32 uTmp = Convert.ToUInt32(dbValCalc2);

            // Raw values top out at 0xFFFF; anything reaching 65536 is clamped there.
            if (uTmp >= cnMultB_65536)
            {
                return 0xFFFF;
            }
            if (uTmp <= 0)
            {
                return 0;
            }

            return uTmp;
        }



        //-------------------------------------------------------------
        //
        //  CalculateProtocols
        //
        //-------------------------------------------------------------

        /// <summary>
        /// Die Funktion versucht schon mal im Vorraus die Quelladresse aus einem Frame zu holen.
        /// Da das Format des Frames nicht immer einheitlich ist prüft diese aktuell nur byte[] und byte[,].
        /// </summary>
        private static bool GetSrcNodeNum(object objDATA_FRAME, out byte? uSrcNodeNum)
        {
            // Both kinds of frame keep the start byte at index 0 and the address at index 1; for
            // byte[,], row 0 holds the frame.
            byte SOF = 0;
            byte DATA_FRAME_ADR = 0;
            if (objDATA_FRAME.GetType() == typeof(Byte[]))
            {
                byte[] uDATA_FRAME = (byte[])objDATA_FRAME;
                SOF = uDATA_FRAME[cnPROT_SOF];
                DATA_FRAME_ADR = uDATA_FRAME[cnPROT_ADRESS_INDEX];
            }
            else if (objDATA_FRAME.GetType() == typeof(Byte[,]))
            {
                byte[,] uDATA_FRAME = (byte[,])objDATA_FRAME;
                SOF = uDATA_FRAME[0, cnPROT_SOF];
                DATA_FRAME_ADR = uDATA_FRAME[0, cnPROT_ADRESS_INDEX];
            }
            else
            {
                throw new System.ArgumentException("Error 844: Wrong typeof(" + objDATA_FRAME.GetType() + ")");
            }


            // An address byte of 0 counts as no address, giving null and false.
            if (DATA_FRAME_ADR != 0)
            {
                if (SOF == 0)
                {
                    // A start byte of 0 is what PcPrepareFrameFromDevice leaves behind after
                    // decoding the address. In that case the address is taken as stored; otherwise
                    // it is still XOR-encoded with SOFRM and is decoded here.
                    uSrcNodeNum = DATA_FRAME_ADR;  // Es wurde schon vorher SOF und Adresse getauscht
                }
                else
                {
                    uSrcNodeNum = (byte)(DATA_FRAME_ADR ^ SOFRM);
                }
                return true;
            }
            else
            {
                uSrcNodeNum = null;
                return false;
            }
        }

        public static bool GetSrcNodeNum(object objDATA_FRAME, out EnumNodeID enSrcNodeNum)
        {
            byte? uSrcNodeNum = null;
            bool rVal = GetSrcNodeNum(objDATA_FRAME, out uSrcNodeNum);
            if (rVal == true)
            {
                // The decoded address byte is cast unchanged to EnumNodeID; on failure the output
                // is 0.
                enSrcNodeNum = (EnumNodeID)uSrcNodeNum.Value;
                return true;
            }
            else
            {
                enSrcNodeNum = (EnumNodeID)0;
                return rVal;
            }
        }


        /// <summary>
        /// Frame layout: start byte at 0, address at 1, and the payload length n at 2. Indexes 3 to
        /// n+3 hold the identifier and payload. Index n+4 holds the checksum low byte and n+5 the
        /// high byte, n+6 holds EOFRM, and n+7 holds the inverted address. Row 0 needs at least n+8
        /// columns.
        /// </summary>
        public static void PcPrepareFrame(ref byte[,] Frame)
        {
            Frame[0, cnPROT_SOF] = SOFRM;     // erstes Zeichen

            //             0 SOF         3 Block 4...N+3  N+4             N+5     N+6  N+7   
            // PC_SENDET:  90 00 90 03 00 3E ?? ??  00 00 ?? ?? ?? ?? ?? 00 CRC_L, CRC_H, A5 
            // DEV_GET :  XX 00 XX 03 01 01 01 63 4D 0E 00 00 6F 00 00 69 FF XX XX  A5 XX, 

            // 1. einmaliges XOR von destAdr mit SOFRM
            // 2. einmaliger NOT von destAdr mit Vorzeichenlos = firstInvert! binNOT


            UInt32 uCheckSum = 0;
            int iLength = Convert.ToInt32(Frame[0, cnPROT_LENGTH]);
            // The address is encoded before the checksum loop, so the checksum covers the encoded
            // byte; swapping the two steps would change the checksum.
            Frame[0, cnPROT_ADRESS_INDEX] = Convert.ToByte(Frame[0, cnPROT_ADRESS_INDEX] ^ SOFRM); //PC-SenderAdr (Server Adresse)
            for (int i = 1; i <= (iLength + 3); i++)
            {
                // Sums address, length and every byte up to n+3 as a 16-bit total; the largest
                // frames stay far below 65535, so Convert.ToUInt16 does not overflow.
                uCheckSum = Convert.ToUInt16(uCheckSum + Convert.ToUInt16(Frame[0, i]));
            }

            // Two's complement of the sum. A sum of 0x0123 gives 0xFFFFFEDD, so 0xDD and 0xFE are
            // stored, and 0x0123 + 0xFEDD leaves 0 in the low 16 bits.
            uCheckSum = (~(uCheckSum) + 1);
            Frame[0, iLength + 4] = Convert.ToByte(uCheckSum & 0x0FF);

            uint uFirstByte = uCheckSum >> 8;
            Frame[0, iLength + 5] = Convert.ToByte(uFirstByte & 0x0FF);


            Frame[0,
                iLength + 6] = EOFRM;     // letztes Zeichen   

            // The trailing byte is the bitwise inverse of the already encoded address, cut to one
            // byte.
            uFirstByte = Frame[0, cnPROT_ADRESS_INDEX];
            uFirstByte = (~uFirstByte);

            Frame[0, iLength + 7] = Convert.ToByte(uFirstByte & 0x0FF);
        }

        public static void PcPrepareFrameFromDevice(ref byte[,] Frame)
        {
            // Zeroing the start byte marks the frame as decoded; GetSrcNodeNum then reads the
            // address without another XOR. Because XOR is its own inverse, a second call on the
            // same frame would encode the address again.
            Frame[0, cnPROT_SOF] = 0;     // erstes Zeichen

            // 1. einmaliges XOR (SOFRM) von destAdr(ganzesByte) 


            uint uSrcAdr = Convert.ToByte(Frame[0, cnPROT_ADRESS_INDEX]
                ^ SOFRM);

            Frame[0, cnPROT_ADRESS_INDEX] = Convert.ToByte(uSrcAdr);
        }




        #region find

        /// <summary>
        /// Sucht im Threenode, in allen Subnodes nach einem Nodes mit dem passenden Namen
        /// </summary>
        /// <param name="trNode"></param>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static TreeNode[] Find(TreeNode trNode, string strName)
        {
            // Depth-first search that compares each child's Text, not its Name. A match is added
            // before any matches below it. A null or empty search text returns an empty array.
            List<TreeNode> listFound = new List<TreeNode>();

            if (!string.IsNullOrEmpty(strName))
            {
                for (int i = 0; i < trNode.Nodes.Count; ++i)
                {
                    if (trNode.Nodes[i].Text == strName)
                        listFound.Add(trNode.Nodes[i]);
                    if (trNode.Nodes[i].Nodes.Count > 0)
                        listFound.AddRange(ClassGlobalFunction.Find(trNode.Nodes[i], strName));
                }
            }

            return listFound.ToArray();
        }

        /// <summary>
        /// Sucht im TreeView, in allen Nodes nach einem Nodes mit dem passenden Namen
        /// </summary>
        /// <param name="trView"></param>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static TreeNode[] Find(TreeView trView, string strName)
        {
            // Same search started from the root nodes of the TreeView, delegating each subtree to
            // the TreeNode overload.
            List<TreeNode> listFound = new List<TreeNode>();

            if (!string.IsNullOrEmpty(strName))
            {
                for (int i = 0; i < trView.Nodes.Count; ++i)
                {
                    if (trView.Nodes[i].Text == strName)
                        listFound.Add(trView.Nodes[i]);
                    if (trView.Nodes[i].Nodes.Count > 0)
                        listFound.AddRange(ClassGlobalFunction.Find(trView.Nodes[i], strName));
                }
            }

            return listFound.ToArray();
        }
        #endregion
    }




    /// <summary>
    /// Einstell-Dimension
    /// </summary>


    public class ClassDP : IComparable
    {
        /// <summary>
        /// Number patterns for 1 to 7 decimals, indexed by the low three bits of the settings byte
        /// minus one.
        /// </summary>
        static readonly string[] cnstrArrUnit = {
                "0.0",
                "0.00", 
                "0.000", 
                "0.0000",  
                "0.00000",  
                "0.000000",
                "0.0000000"
        };


        /// <summary>
        /// Composite format strings for the same decimal counts, used when formatting an actual
        /// value rather than building a pattern.
        /// </summary>
        static readonly string[] cnstrArrFormat = {
                "{0:F1}",
                "{0:F2}", 
                "{0:F3}", 
                "{0:F4}",  
                "{0:F5}",  
                "{0:F6}",
                "{0:F7}"
        };

        static readonly double[] cndbMult2 = {
                1                                                                                                ,
                10                                                                                               ,
                100                                                                                              ,
                1000
        };
        /// <summary>
        /// Factors selected by bits 4 and 5 of the settings byte; GetMultiplicator_1 uses the same
        /// values.
        /// </summary>
        static readonly int[] cnnMult1 = {
                1,
                2,
                3,
                5
        };
        /// <summary>
        /// Step multipliers selected by bits 6 and 7 of the settings byte.
        /// </summary>
        static readonly int[] cnnMult2 = {
                1,
                10,
                100,
                1000
        };

        public ClassDP(byte u8DP)
        {
            m_u8DP = u8DP;
        }

        public ClassDP(ClassDP classDP) : this(classDP.M_u8DP)
        {

        }
        private byte m_u8DP;

        public byte M_u8DP
        {
            get { return m_u8DP; }
            set { m_u8DP = value; }
        }


        public int M_uStep
        {
            get
            {
                int nIndexMult2;
                int nIndexMult1;

                // The step combines both bit fields. 0x52 has 1 in bits 6 and 7 and 1 in bits 4
                // and 5, giving 10 * 2 = 20.
                nIndexMult2 = ((m_u8DP >> 6) & 0x03);
                int nStep = cnnMult2[nIndexMult2];

                nIndexMult1 = (m_u8DP >> 4) & 0x03;
                nStep *= cnnMult1[nIndexMult1];

                return nStep;
            }
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            if (obj is ClassDP)
            {
                ClassDP classDP = (ClassDP)obj;

                // Orders by the raw settings byte; the byte difference cannot overflow an int. Any
                // other object compares as smaller.
                return m_u8DP-classDP.M_u8DP;
            }
            else
            {
                return -1;
            }
        }

        #endregion
        public string M_strInfoUnit
        {
            get
            {
                return GetUnitString(m_u8DP);
            }
        }
        public string M_strInfoFactor
        {
            get
            {
                String strRet = "";


                // Text for the factor in bits 4 and 5, used by the info string below.
                switch ((m_u8DP >> 4) & 0x03)
                {
                    case 0: strRet = "1"; break;
                    case 1: strRet = "2"; break;
                    case 2: strRet = "10 / 3"; break;
                    default: strRet = "5"; break;
                }

                return strRet;
            }
        }
        public  string M_strInfoUnitAndFaktor
        {
            get
            {
                // Shows the pattern, factor text and the product from GetIncData, then both
                // multiplicators. For 0x12 the product is 2 * 100 = 200.
                string strRes = string.Format("{0} * {1} = {2} => ({3} * {4} -> {5})",
                    M_strInfoUnit,M_strInfoFactor,GetIncData(m_u8DP),
                    this.Multiplicator_1,Multiplicator_2,
                    M_strInfoUnit);
                return strRes;
            }
        }

        public int M_nFormatFaktor
        {
            get
            {
                return Convert.ToInt32(this.ConvertPow());
            }
        }

        public string GetUnitString(double dbVal)
        {
            // Formats a value with 1 to 7 fixed decimals taken from bits 0 to 2. With 0 decimals
            // the value is formatted without a pattern.
            int i = (m_u8DP & 0x07) - 1;
            if (i >= 0 && i < cnstrArrFormat.Length)
            {
                return String.Format(cnstrArrFormat[i], dbVal);
            }
            else
            {
                return String.Format("{0}", dbVal);
            }
        }

        public static double ConvertPow(ClassDP classDP)
        {
            return GetMultiplicator_2(classDP.m_u8DP);
        }
        public double ConvertPow()
        {
            return GetMultiplicator_2(m_u8DP);
        }
        /// <summary>
        /// Hilfsfunktion: Konvertiert m_u8DP in ein Formatkonverterungsfaktor 10 hoch x.x
        /// z.B.  0x01 ->10
        /// z.B.: 0x02 ->100
        /// z.B: 0x03 -> 1000
        /// </summary>
        /// <returns></returns>
        private static double GetMultiplicator_2(byte u8DP)
        {
            // Only the low three bits count, so results range from 1 for 0 decimals to 10^7 for 7;
            // the result is never zero.
            double dbFormat = Math.Pow(10, Convert.ToDouble(u8DP & 0x07));
            return dbFormat;
        }

        public double GetIncData()
        {
            return GetIncData(m_u8DP);
        }

        public double Multiplicator_1
        {
            get
            {
                return GetMultiplicator_1(m_u8DP);
            }
        }

        public static double GetMultiplicator_1(byte u8DP)
        {
            double dbMult1 = 1f;
            switch ((u8DP >> 4) & 0x03)
            {
                case 0: dbMult1 = 1; break;
                case 1: dbMult1 = 2; break;
                case 2: dbMult1 = 3; break;
                default: dbMult1 = 5; break;
            }
            return dbMult1;
        }


        public double Multiplicator_2
        {
            get
            {
                return GetMultiplicator_2(this.M_u8DP);
            }
        }


        public static double GetIncData(byte DP)
        {
            double dbMult1 = 0;
            double dbMult2 = 0;

            dbMult1 = GetMultiplicator_1(DP);


            dbMult2 = GetMultiplicator_2(DP);
            return dbMult1 * dbMult2;
        }

        public string GetUnitString()
        {
            // The byte field binds to the static byte overload, which returns a pattern such as
            // "0.00", not to the instance overload that formats a double value.
            return GetUnitString(m_u8DP);
        }
        public static string GetUnitString(byte dp)
        {
            int idx = (dp & 0x07) - 1;
            // Decimal count 0 gives the empty pattern, which callers treat as using default number
            // formatting.
            if (idx >= 0 && idx < cnstrArrUnit.Length)
            {
                return cnstrArrUnit[idx];
            }
            else
            {
                return "";
            }
        }

        public override string ToString()
        {
            return String.Format("0x{0:X2}; {1};", m_u8DP, M_strInfoUnitAndFaktor);
        }
    }





    public class ClassUnitRangeBase
    {
        #region Fields (2)

        private double m_dbUnitBase;
        /// <summary>
        /// Starts at 1 when built by the default constructor; setters below replace a zero range
        /// with 65536.
        /// </summary>
        private double m_dbUnitRange = 1f;

        #endregion Fields

        #region Constructors (2)

        public ClassUnitRangeBase()
        {

        }

        /// <summary>
        /// Erzeugt ein ClassUnitRangeBase Objekt.
        /// </summary>
        /// <param name="uUnitRange">Realer Messbereich.</param>
        /// <param name="nUnitBase">Basiswert des Messbereichs.</param>
        public ClassUnitRangeBase(uint uUnitRange, int nUnitBase)
        {

            // Goes through the property setter, so a range of 0 is stored as 65536.
            M_dbUnitRange = Convert.ToDouble(uUnitRange);
            M_dbUnitBase = Convert.ToDouble(nUnitBase);

            if (M_dbUnitRange < 0)
            {
                Console.WriteLine(M_dbUnitRange);
            }

            // Bases outside the Int16 range are only written to the console and are still kept.
            if (nUnitBase < Int16.MinValue || nUnitBase > Int16.MaxValue)
            {
                Console.WriteLine(nUnitBase);
            }
        }

        #endregion Constructors

        #region Properties (3)
        public double M_dbUnitRange
        {
            get
            {
                return m_dbUnitRange;
            }
            set
            {
                m_dbUnitRange = value;

                if (M_dbUnitRange < 0)
                {
                    Console.WriteLine(M_dbUnitRange);
                }

                // A zero range would divide by zero in the display-to-raw conversions; 65536
                // instead makes raw values count one to one.
                if (m_dbUnitRange == 0)
                {
                    m_dbUnitRange = 65536;
                }
            }
        }

        public double M_dbUnitBase
        {
            get
            {
                return m_dbUnitBase;
            }
            set
            {
                m_dbUnitBase = value;

                if (M_dbUnitRange < 0)
                {
                    Console.WriteLine(M_dbUnitRange);
                }

                // As in the constructor, an out-of-range base is only logged, not rejected.
                if (value < Int16.MinValue || value > Int16.MaxValue)
                {
                    Console.WriteLine(value);
                }
            }
        }

        #endregion Properties

        #region Compare
        public int CompareTo(object obj)
        {
            if (obj is ClassUnitRangeBase)
            {
                ClassUnitRangeBase classUnitRange = (ClassUnitRangeBase)obj;

                int  iRes;
                // Sorts by larger range first, then by larger base; any other object compares as
                // smaller.
                iRes = (m_dbUnitRange > classUnitRange.M_dbUnitRange) ? -1 :
                    (m_dbUnitRange < classUnitRange.M_dbUnitRange) ? 1 : 0;
                if (iRes != 0)
                {
                    return iRes; // -1 oder  1
                }


                iRes = (m_dbUnitBase > classUnitRange.M_dbUnitBase) ? -1 :
                    (m_dbUnitBase < classUnitRange.M_dbUnitBase) ? 1 : 0;

                if (iRes != 0)
                {
                    return iRes; // -1 oder  1
                }



                return 0;
            }
            else
            {
                return -1;
            }
        }

        #endregion

        public string M_strInfo
        {
            get
            {
                return ToString();
            }
        }

        #region Methods (5)

        public void SetUnitRange(Double dbUnitRange)
        {
            M_dbUnitRange = dbUnitRange;

            if (M_dbUnitRange < 0)
            {
                Console.WriteLine(M_dbUnitRange);
            }
        }

        public void SetUnitRange(int nUnitRange)
        {
            M_dbUnitRange = Convert.ToDouble(nUnitRange);

            if (M_dbUnitRange < 0)
            {
                Console.WriteLine(M_dbUnitRange);
            }


            // A range outside the Int16 range is only written to the console; the value set above
            // stays.
            if (nUnitRange < Int16.MinValue || nUnitRange > Int16.MaxValue)
            {
                Console.WriteLine(nUnitRange);
            }
        }

        public void SetUnitBase(Double dbUnitBase)
        {
            M_dbUnitBase = dbUnitBase;
        }

        public void SetUnitBase(int nUnitBase)
        {
            M_dbUnitBase = Convert.ToDouble(nUnitBase);
        }

        public override string ToString()
        {
            return String.Format("Range: {0}; Unit-Base: {1}; ", M_dbUnitRange, M_dbUnitBase);
        }

        #endregion Methods
    }
}

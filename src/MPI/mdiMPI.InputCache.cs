/*
 * Nested helpers of the main form. ClassInputCache takes raw received bytes under a lock and finds
 * frames between 0x5A and 0xA5 marker bytes, with doubled markers collapsed to one. It stores each
 * complete frame in a 20-row ring, and GetDataFrom hands the oldest frame out. ClassSimulatorFlag
 * loads debug and simulation bits from the registry, saves them back and lists them as a
 * DataTable. ClassChangeUnitVNN replaces "(NN#)" and "(VNx)" unit placeholders with value names
 * from the matrix. The remaining types collect parameter results, designator-to-node mappings and
 * device and sensor lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

using MPI.Versuch;
using CALDAZA;

namespace MPI
{
	/// <summary>
	/// Standard-Klasse des Messeprozesses
	/// </summary>
	public partial class mdiMPI : Form{

		#region Member...
		/// <summary>
		/// Producers call Add with byte chunks of any size and consumers call GetDataFrom, and both
		/// hold the same lock. A frame can span several Add calls because the partial frame and the
		/// last byte seen are kept between calls.
		/// </summary>
		internal class ClassInputCache{
			/// <summary>
			/// Start row (m_nFrameIndex) and count (m_nFrameLen) of the stored frames in the ring
			/// m_DataFromSc. The count stays between 0 and cnFramesSize.
			/// </summary>
			struct StructFrameHeader{
				public int m_nFrameIndex;
				public int m_nFrameLen;
			}
			/// <summary>
			/// Static, so every ClassInputCache instance locks on this one object.
			/// </summary>
			static object _objectDataLock = new object();
			/// <summary>
			/// Assembly buffer for the frame now being received. It keeps bytes from a leading SOF
			/// onward.
			/// </summary>
			private class ClassDataCache{
				int m_nIndex;
				byte[]  m_uDataCache = new byte[CMatrix.cnRcvBuffSize];
				public ClassDataCache(){
				}
				public void Empty(){
					m_nIndex = 0;
				}
				public int Length{
					get{ return m_nIndex; }
				}
				public bool IsFrame{
					get{
						// Byte 2 holds the payload length, and the EOF must sit at offset 6 +
						// length. Example: a length byte of 4 puts the EOF at index 10, so at
						// least 11 bytes must be cached. Every check prints the byte at that
						// position to the console.
						if(Length > 5 && m_uDataCache[0] == cnSOF && Length > cnOffEOF + m_uDataCache[2]){
							int nLen = m_uDataCache[2];
							Console.WriteLine("[{0}] 0x{1:X2}", cnOffEOF + nLen, this[cnOffEOF + nLen]);
							if(this[cnOffEOF + nLen] == cnEOF){
								return true;
							}
						}
						return false;
					}
				}
				/// <summary>
				/// While empty, the buffer discards every byte except SOF, so it always starts with
				/// SOF. It also silently drops bytes once the buffer holds cnRcvBuffSize - 1 of
				/// them. The return value is always false.
				/// </summary>
				public bool Add(byte uData){
					if(m_nIndex + 1 < m_uDataCache.Length){
						if(m_nIndex == 0){
							if(uData == cnSOF){
								m_uDataCache[m_nIndex++] = uData;
							}
						}
						else{
							m_uDataCache[m_nIndex++] = uData;
						}
					}
					return false;
				}
				/// <summary>
				/// Copies the cached bytes into row nOffs and zero-fills the rest of the row. The
				/// buffer is emptied only if it held at least one byte. When it returns false, the
				/// caller does not count a new frame.
				/// </summary>
				public bool GetData(ref byte[,] uDataOut, int nOffs){
					bool bLoaded = false;
					for(int i = 0; i < Length; ++i){
						uDataOut[nOffs, i] = this[i];
						bLoaded = true;
					}
					for(int i = uDataOut.GetLength(1), j = Length; j < i; ++j){
						uDataOut[nOffs, j] = 0;
					}
					if(bLoaded){
						Empty();
					}
					return bLoaded;
				}
				/// <summary>
				/// Reads only the filled range 0..Length-1. Any other index throws, even if it lies
				/// inside the array.
				/// </summary>
				public byte this[int nIndex]{
					get{
						if(nIndex >= 0 && nIndex < m_nIndex){
							return m_uDataCache[nIndex];
						}
						throw new ArgumentOutOfRangeException("Error 932! Out of Range");
					}
				}
				public override string ToString(){
					return Length.ToString();
				}
			}
			/// <summary>
			/// Counts every incoming byte in m_ulDataCounter, including bytes that are discarded.
			/// </summary>
			public void Add(byte[] arrData){
				lock(_objectDataLock){
					for(int i = 0; i < arrData.Length; ++i){
						++m_ulDataCounter;
						// A second SOF right after a SOF is dropped and the previous byte is
						// cleared. The first SOF, already cached, then stands as an ordinary data
						// byte. Example: 5A 5A 12 leaves one 5A in the data and starts no frame.
						if(m_uDataPrevious == cnSOF && arrData[i] == cnSOF){
							m_uDataPrevious = 0;
							continue;
						}
						else if(m_uDataPrevious == cnSOF){
							if(m_classDataCache.IsFrame){
								// With the ring full (20 frames), the oldest frame is overwritten
								// by moving the start forward.
								if(m_structFrameHeader.m_nFrameLen >= cnFramesSize){
									m_structFrameHeader.m_nFrameIndex = (m_structFrameHeader.m_nFrameIndex + 1)%cnFramesSize;
									m_structFrameHeader.m_nFrameLen--;
								}
								// The next free slot follows the last stored frame, modulo the
								// ring size. Example: start 18 and count 5 give slot 23 % 20 = 3.
								int ind = m_structFrameHeader.m_nFrameIndex + m_structFrameHeader.m_nFrameLen;
								int si = ind%cnFramesSize;	// Ringpuffer
								if(m_classDataCache.GetData(ref m_DataFromSc, si)){
									m_structFrameHeader.m_nFrameLen++;
								}
								m_classDataCache.Empty();
							}
							else m_classDataCache.Empty();	// kein ganzer Frame vor diesem SOF: verwerfen
							// The SOF is put back so the new frame's buffer begins with its start
							// marker. The current byte is then added below.
							m_classDataCache.Add(cnSOF);	// SOF des neuen Frames
						}
						// A second EOF right after an EOF is dropped, so A5 A5 yields a single A5
						// in the data.
						if(m_uDataPrevious == cnEOF && arrData[i] == cnEOF){
							m_uDataPrevious = 0;
						}
						else{
							m_classDataCache.Add(arrData[i]);
							m_uDataPrevious = arrData[i];
						}
					}//for
				}//lock
			}
			/// <summary>
			/// Dequeues the oldest frame as a new 1 × cnRcvBuffSize array, rows padded with zeros.
			/// When no frame is waiting, it returns false and the out array is null.
			/// </summary>
			public bool GetDataFrom(out byte[,] DataFromSc){
				lock(_objectDataLock){
					if(m_structFrameHeader.m_nFrameLen > 0){
						DataFromSc = new byte[1, CMatrix.cnRcvBuffSize];
						for(int i = 0; i < DataFromSc.GetLength(1); ++i){
							DataFromSc[0, i] = m_DataFromSc[m_structFrameHeader.m_nFrameIndex, i];
						}
						m_structFrameHeader.m_nFrameIndex = (m_structFrameHeader.m_nFrameIndex + 1)%cnFramesSize;
						m_structFrameHeader.m_nFrameLen--;
						return true;
					}
					else{
						DataFromSc = null;
						return false;
					}
				}//lock
			}
			/// <summary>
			/// The marker bytes are compared against every received byte, so changing them changes
			/// which bytes start and end frames.
			/// </summary>
			private const byte cnSOF = 0x5A;
			private const byte cnEOF = 0xA5;
			private const int cnHeaderLen = 6;
			private const int cnOffEOF = 6;
			/// <summary>
			/// Ring depth. When it is full, the oldest frame is dropped.
			/// </summary>
			private const int cnFramesSize = 20;
			/// <summary>
			/// Last byte seen, kept across Add calls. It is reset to 0 after a doubled marker so
			/// that three markers in a row do not all collapse.
			/// </summary>
			private byte m_uDataPrevious;
			private UInt64 m_ulDataCounter;
			private StructFrameHeader m_structFrameHeader = new StructFrameHeader();
			private ClassDataCache m_classDataCache = new ClassDataCache();
			/// <summary>
			/// One row per ring slot, each row as wide as the receive buffer.
			/// </summary>
			private Byte[,] m_DataFromSc = new byte[cnFramesSize, CMatrix.cnRcvBuffSize];

			public ClassInputCache()
			{
				M_nFrame = 0;
				Empty();
			}
			/// <summary>
			/// Clears the ring start and count. It does not touch the stored rows or the assembly
			/// buffer.
			/// </summary>
			private void Empty()
			{
				m_structFrameHeader = new StructFrameHeader();
			}
			public int M_nFrame { get; private set; }
			/// <summary>
			/// Number of frames that are waiting, not a byte count.
			/// </summary>
			public int Length { get { return m_structFrameHeader.m_nFrameLen; } }
		}
		#region ClassSimulatorFlag
		/// <summary>
		/// Wraps the 64-bit flag word kept under the registry key Simulation and derives the Is*
		/// switches from it.
		/// </summary>
		internal class ClassSimulatorFlag{
			const string cnstrColEnabled = "aktiv";
			const string cnstrColName = "Name";
			const string cnstrColInfo = "Info";
			[FlagsAttribute]
			public enum EnumSimulatorFlag : ulong
			{
				Test_Deb = 1,
				Protokol_Deb = 2,
				ShowSimulationsFlag = 4,
				ShowPrmData_new = 8,
				StatusVisual = 0x10,
				InfoFenster = 0x20,
				ScanAllInfoForm = 0x40,
				FillData = 0x100,
				AddTree = 0x200,
				SearchTreeLevel = 0x400,
				DumpTree = 0x800,
				DisplayValue = 0x1000,
				AddExtendedNode = 0x2000,
				LoadTreeParameters = 0x4000,
				CreateTreeValues = 0x10000,
				CreateTreeParameter = 0x20000,
				ScanAllDataMatrix = 0x100000,
				ClassVersuch = 0x200000,
			}
			public EnumSimulatorFlag m_enSimulation;

			public ClassSimulatorFlag(){}
			public ClassSimulatorFlag(ClassSimulatorFlag.EnumSimulatorFlag enSimulatorFlag) : this(){
				m_enSimulation = enSimulatorFlag;
			}

			/// <summary>
			/// If the registry value cannot be read, 0 is written there and an object with no flags
			/// set is returned.
			/// </summary>
			public static ClassSimulatorFlag ReadRegistry(){
				EnumSimulatorFlag enSimulatorFlag = ((EnumSimulatorFlag)0);
				UInt64 ulSimulator = 0;
				if(ClassRegistry.GetRegData(ClassRegistry.EnumKeyID.Simulation, ref ulSimulator)){
					enSimulatorFlag = (EnumSimulatorFlag)ulSimulator;
				}
				else{
					ClassRegistry.SetRegData(ClassRegistry.EnumKeyID.Simulation, (UInt64)0);
				}
				return new ClassSimulatorFlag(enSimulatorFlag);
			}
			/// <summary>
			/// Builds ten rows with the columns aktiv, Name and Info, one for each Is* property
			/// below, in the order of the array. The Info text of the first row shows only the
			/// lower 32 bits of the flag word.
			/// </summary>
			public DataTable GetDataTable(){
				DataTable dataTable = new DataTable("SimulastionsFlag");
				dataTable.Columns.Add(cnstrColEnabled, typeof(bool));
				dataTable.Columns.Add(cnstrColName, typeof(string));
				dataTable.Columns.Add(cnstrColInfo, typeof(string));
				object[,] arrContentObj ={
					 {"IsSimulation", IsSimulation, string.Format("Schaltet die gesamte Simulation und Info ein (m_enSimulation = 0)! -> 0x{0:X8}",(UInt32)m_enSimulation)}
					,{"IsProtokol_Deb", IsProtokol_Deb, "Schaltet die DebugInfo ein!" }
					,{"IsShowSimulationsFlag", IsShowSimulationsFlag, "Schaltet das Infofenster für die Simulation ein! (Flag-Anzeige)" }
					,{"IsDumpTree", IsDumpTree , "DebugInfo und DumpTree" }
					,{"IsFillData", IsFillData, "DebugInfo und FilleData" }
					,{"IsLoadTreeParameters", IsLoadTreeParameters, "DebugInfo und LoadTreeParameters" }
					,{"IsStatusVisual", IsStatusVisual, "StatusVisual" }
					,{"IsInfoFenster", IsInfoFenster, "zeigt das Zusatz-InfoFenster an!" }
					,{"IsClassVersuch", IsClassVersuch, "ClassVersuch" }
					,{"IsScanAllDataMatrix", IsScanAllDataMatrix, "ScanAllDataMatrix" }
				 };
				for(int i = 0; i < arrContentObj.GetLength(0); ++i){
					DataRow row = dataTable.Rows.Add();
					row[cnstrColEnabled] = arrContentObj[i, 1];
					row[cnstrColName] = arrContentObj[i, 0];
					row[cnstrColInfo] = arrContentObj[i, 2];
				}
				return dataTable;
			}
			/// <summary>
			/// Writes the flag word, then reads it back. It returns true only if the value read
			/// matches, and false if the read fails or differs.
			/// </summary>
			public bool SaveRegistry(){
				bool bRet = false;
				EnumSimulatorFlag enSimulatorFlag = ((EnumSimulatorFlag)0);
				UInt64 ulSimulator = 0;
				ClassRegistry.SetRegData(ClassRegistry.EnumKeyID.Simulation, (UInt64)m_enSimulation);
				if(ClassRegistry.GetRegData(ClassRegistry.EnumKeyID.Simulation, ref ulSimulator)){
					enSimulatorFlag = (EnumSimulatorFlag)ulSimulator;
					if(enSimulatorFlag == m_enSimulation){
						return true;
					}
				}
				return bRet;
			}
			/// <summary>
			/// True as soon as any bit is set, including bits not defined in the enum.
			/// </summary>
			public bool IsSimulation{
				get{
					if(m_enSimulation == (EnumSimulatorFlag)0){
						return false;
					}
					return true;
				}
			}
			public bool IsProtokol_Deb{
				get{
					// Convert.ToBoolean on the masked enum gives true for any non-zero result.
					return Convert.ToBoolean(m_enSimulation & EnumSimulatorFlag.Protokol_Deb );
				}
			}
			public bool IsDumpTree{
				get{
					// Protokol_Deb alone also makes this true, and likewise for IsFillData and
					// IsLoadTreeParameters. Example: the flag word 0x2 switches all three on,
					// while 0x800 switches only IsDumpTree on.
					return Convert.ToBoolean(m_enSimulation & (EnumSimulatorFlag.Protokol_Deb | EnumSimulatorFlag.DumpTree));
				}
			}
			public bool IsFillData{
				get{
					return Convert.ToBoolean(m_enSimulation & (EnumSimulatorFlag.Protokol_Deb | EnumSimulatorFlag.FillData));
				}
			}
			public bool IsLoadTreeParameters{
				get{
					return Convert.ToBoolean(m_enSimulation & (EnumSimulatorFlag.Protokol_Deb | EnumSimulatorFlag.LoadTreeParameters));
				}
			}
			public bool IsShowSimulationsFlag{
				get{
					return Convert.ToBoolean(m_enSimulation & EnumSimulatorFlag.ShowSimulationsFlag);
				}
			}
			public bool IsStatusVisual{
				get{
					return Convert.ToBoolean(m_enSimulation & EnumSimulatorFlag.StatusVisual);
				}
			}
			public bool IsInfoFenster{
				get{
					return Convert.ToBoolean(m_enSimulation & EnumSimulatorFlag.InfoFenster);
				}
			}
			public bool IsClassVersuch{
				get{
					return Convert.ToBoolean(m_enSimulation & EnumSimulatorFlag.ClassVersuch);
				}
			}
			public bool IsScanAllDataMatrix{
				get{
					return Convert.ToBoolean(m_enSimulation & EnumSimulatorFlag.ScanAllDataMatrix);
				}
			}
		}//ClassSimulatorFlag
		#endregion
		/// <summary>
		/// Turns unit placeholders into readable names. "(NN#)" means the data is a node number,
		/// and "(VN0)" to "(VN7)" mean the data is a value number of node 0 to 7.
		/// </summary>
		static class ClassChangeUnitVNN{
			public const string cnstrChangeUnitNNNum = "(NN#)";
			public const string cnstrChangeUnitVNNum0 = "(VN0)";
			public const string cnstrChangeUnitVNNum1 = "(VN1)";
			public const string cnstrChangeUnitVNNum2 = "(VN2)";
			public const string cnstrChangeUnitVNNum3 = "(VN3)";
			public const string cnstrChangeUnitVNNum4 = "(VN4)";
			public const string cnstrChangeUnitVNNum5 = "(VN5)";
			public const string cnstrChangeUnitVNNum6 = "(VN6)";
			public const string cnstrChangeUnitVNNum7 = "(VN7)";
			static readonly string[] cnstrArrChangeUnitVNN = new string[]{cnstrChangeUnitNNNum
				, cnstrChangeUnitVNNum0
				, cnstrChangeUnitVNNum1
				, cnstrChangeUnitVNNum2
				, cnstrChangeUnitVNNum3
				, cnstrChangeUnitVNNum4
				, cnstrChangeUnitVNNum5
				, cnstrChangeUnitVNNum6
				, cnstrChangeUnitVNNum7};
			/// <summary>
			/// Searches for the placeholders as substrings, for example " mm (VN3)" matches.
			/// ChangeUnitVNN below needs the trimmed unit to equal a placeholder exactly. A null
			/// unit throws.
			/// </summary>
			public static bool IsChangeUnitVNN(string strUnit){
				foreach(string strChangeUnitVNN in cnstrArrChangeUnitVNN){
					if( strUnit.IndexOf(strChangeUnitVNN) != -1){
						return true;
					}
				}
				return false;
			}
			/// <summary>
			/// Liest DesignatoStrings für VN0...VN7 und für NN# aus dem Matrix
			/// </summary>
			/// <param name="bSetNumber">hängt im Ergebnis die Nummern an den Namen an</param>
			public static bool ChangeUnitVNN(CMatrix cMatrix, ref StructShowData structCurrentParameterValue, bool bSetNumber){
				bool bRet = false;
				if(cMatrix != null){
					try{
						string strUnit = structCurrentParameterValue.M_strUnit;
						switch(strUnit.Trim(' ')){
							case cnstrChangeUnitNNNum:{
									string strDescription = "";
									string strValueName = "";
									int nHelpCode = 0;
									byte uNode = 0;
									// For NN#, the data text is the node number, and that node's
									// value 0 supplies the name.
									if(byte.TryParse(structCurrentParameterValue.M_strData, out uNode)){
										// The fallback text is built before the lookup. Example:
										// data "5" gives "(N5)", shown alone if no name is found,
										// or appended to the name when bSetNumber is set.
										string strNNNum = string.Format("(N{0})", uNode);
										if(cMatrix.m_classVM.GetValueName(new StructNodeValueNum(uNode, 0), out strValueName, out nHelpCode)){
											if(!string.IsNullOrEmpty(strValueName)){
												if(bSetNumber){
													structCurrentParameterValue = new StructShowData(string.Format("{0} {1}", strValueName, strNNNum), strDescription);
												}
												else{
													structCurrentParameterValue = new StructShowData(strValueName, strDescription);
												}
											}
											else{
												structCurrentParameterValue = new StructShowData(strNNNum, strDescription);
											}
										}
										else{
											structCurrentParameterValue = new StructShowData(strNNNum, strDescription);
										}
										bRet = true;
									}
								}
								break;
							case cnstrChangeUnitVNNum0:
							case cnstrChangeUnitVNNum1:
							case cnstrChangeUnitVNNum2:
							case cnstrChangeUnitVNNum3:
							case cnstrChangeUnitVNNum4:
							case cnstrChangeUnitVNNum5:
							case cnstrChangeUnitVNNum6:
							case cnstrChangeUnitVNNum7:{
									// The character at index 3 of the trimmed unit is the node
									// digit. Example: "(VN3)" gives '3' - '0' = 3.
									byte uNode = System.Convert.ToByte(strUnit.Trim(' ')[3] - '0');
									byte uValueNum = 0;
									if(byte.TryParse(structCurrentParameterValue.M_strData, out uValueNum)){
										StructNodeValueNum structValueNode = new StructNodeValueNum(uNode, uValueNum);
										string strDescription = "";

										int nHelpCode = 0;
										string strValueName = "";

										string strVNNum = string.Format("(N{0}:V{1})", uNode, uValueNum);
										// The return value of the lookup is not checked here. An
										// empty name alone leads to the fallback text, for example
										// "(N2:V7)" for unit "(VN2)" with data "7".
										cMatrix.m_classVM.GetValueName(structValueNode, out strValueName, out nHelpCode);
										if(!string.IsNullOrEmpty(strValueName)){
											if(bSetNumber){
												structCurrentParameterValue = new StructShowData(string.Format("{0} {1}", strValueName, strVNNum), strDescription);
											}
											else{
												structCurrentParameterValue = new StructShowData(strValueName, strDescription);
											}
										}
										else{
											structCurrentParameterValue = new StructShowData(strVNNum, strDescription);
										}
										bRet = true;
									}
								}
								break;
						}
					}
					catch(Exception){
						return false;
					}
				}
				return bRet;
			}
			/// <summary>
			/// ChangeUnitVNN
			/// </summary>
			/// <param name="bSetNumber">hängt im Ergebnis die Nummern an den Namen an</param>
			public static bool ChangeUnitVNN(CMatrix cMatrix, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding_ParameterData, ref StructShowData structCurrentParameterValue, bool bSetNumber){
				bool bRet = false;
				if(ChangeUnitVNN(cMatrix, ref structCurrentParameterValue, bSetNumber)){
					return true;
				}
				// This path has no try block, so exceptions from the lookups reach the caller.
				if(cMatrix != null && classParameterCoding_ParameterData != null){
					StructNodeParameterNum structNodeParameterNum = classParameterCoding_ParameterData.M_structNodeParameterNum;
					CMatrix.ClassTransfer.ClassParameterProfile classParameterProfile;
					if(cMatrix.m_classPM.GetData(structNodeParameterNum, out classParameterProfile)){
						CMatrix.ClassTransfer.ClassParameterProfile.EnumDataTyp enumDataType = classParameterProfile.M_enDataTyp;
						UInt32 uParMag = classParameterCoding_ParameterData.M_uParMag;
						string strUnit = structCurrentParameterValue.M_strUnit;
						switch(strUnit.Trim(' ')){
							case cnstrChangeUnitNNNum:{
									string strDescription = "";
									string strValueName = "";
									int nHelpCode = 0;
									// For NN#, the low byte of the coded value is the node number,
									// and value 0 of that node is looked up.
									StructNodeValueNum structValueNode = new StructNodeValueNum((byte)(0xFF&uParMag), 0);
									cMatrix.m_classVM.GetValueName(structValueNode, out strValueName, out nHelpCode);
									if(!string.IsNullOrEmpty(strValueName)){
										structCurrentParameterValue = new StructShowData(strValueName, strDescription);
									}
									else{
										// Without a name, the raw data object stays as the display
										// value, and the fallback texts of the text-based overload
										// are not used.
										structCurrentParameterValue = new StructShowData(structCurrentParameterValue.M_objData, strDescription);
									}
									bRet = true;
								}
								break;
							case cnstrChangeUnitVNNum0:
							case cnstrChangeUnitVNNum1:
							case cnstrChangeUnitVNNum2:
							case cnstrChangeUnitVNNum3:
							case cnstrChangeUnitVNNum4:
							case cnstrChangeUnitVNNum5:
							case cnstrChangeUnitVNNum6:
							case cnstrChangeUnitVNNum7:{
									// Node from the placeholder digit and value number from the
									// low byte. Example: "(VN1)" with M_uParMag 0x0107 gives node
									// 1 and value 7. The fallback "N1:V7" has no parentheses,
									// unlike the text-based overload.
									byte uNode = System.Convert.ToByte(strUnit.Trim(' ')[3] - '0');
									byte uValueNum = (byte)(0xFF&uParMag);
									StructNodeValueNum structValueNode = new StructNodeValueNum(uNode, uValueNum);
									string strDescription = "";

									int nHelpCode = 0;
									string strValueName = "";
									cMatrix.m_classVM.GetValueName(structValueNode, out strValueName, out nHelpCode);
									if(!string.IsNullOrEmpty(strValueName)){
										structCurrentParameterValue = new StructShowData(strValueName, strDescription);
									}
									else{
										string strVNNum = string.Format("N{0}:V{1}",uNode, uValueNum);
										structCurrentParameterValue = new StructShowData(strVNNum , strDescription);
									}
									bRet = true;
								}
								break;
						}
					}
				}
				return bRet;
			}
		}//ClassChangeUnitVNN
		private struct StructNodeLength{
			public StructNode m_structNode;
			public int m_nValLength, m_nPrmLength;
			public override string ToString() {
				return string.Format("{0} {1} {2}", m_structNode, m_nValLength, m_nPrmLength);
			}
		}//StructNodeLength
		#region ClassSetPrmData
		/// <summary>
		/// Collects the results of computing parameter values. Entries with a usable value go into
		/// one list, and entries marked with the cnFail sentinel go into the other.
		/// </summary>
		class ClassSetPrmData{
			/// <summary>
			/// Sentinel for "no value". A real value equal to 0xFFFFFFFF therefore cannot be stored
			/// as a success.
			/// </summary>
			public const UInt32 cnFail = 0xFFFFFFFF;
			public enum EnumInfo{
				Empty
				, List
				, NoList
				, Err_ListCalculate
				, Err_NoNode1
				, Err_NoNode2
				, Err_NoFoundCurrentDesignator
				, Err_Calculate
				, Err_NoSetPrmData
			}
			List<StructPrmData> m_listParameterNode_Fail = new List<StructPrmData>();
			List<StructPrmData> m_listParameterNode = new List<StructPrmData>();
			public ClassSetPrmData(){
			}
			public int M_PrmData_Length{
				get{
					return m_listParameterNode.Count;
				}
			}
			public int M_PrmData_Fail_Length{
				get{
					return m_listParameterNode_Fail.Count;
				}
			}
			public StructPrmData[] GetFailData(){
				return m_listParameterNode_Fail.ToArray();
			}
			/// <summary>
			/// Always files the entry as failed, with uPrmData set to cnFail, whatever enInfo is.
			/// </summary>
			public void Add(EnumInfo enInfo, StructNodeParameterNum structNodeParameterNum, StructShowData structShowData){
				StructPrmData structPrmData = new StructPrmData();
				structPrmData.structNodeParameterNum = structNodeParameterNum;
				structPrmData.uPrmData = cnFail;
				structPrmData.m_enErrInfo = enInfo;
				structPrmData.structShowData = structShowData;

				m_listParameterNode_Fail.Add(structPrmData);
			}
			public void Add(EnumInfo enInfo, StructNodeParameterNum structNodeParameterNum, StructShowData structShowData, UInt32 uPrmData){
				// Passing cnFail as the value redirects the entry to the fail list.
				if(uPrmData == cnFail){
					Add(enInfo, structNodeParameterNum, structShowData);
					return;
				}
				StructPrmData structPrmData = new StructPrmData();
				structPrmData.structNodeParameterNum = structNodeParameterNum;
				structPrmData.uPrmData = uPrmData;
				structPrmData.m_enErrInfo = enInfo;
				structPrmData.structShowData = structShowData;
				m_listParameterNode.Add(structPrmData);
			}
			/// <summary>
			/// Returns only entries tagged List or NoList. Successful entries with any other
			/// EnumInfo stay in the list but are not handed out. The out array is replaced by the
			/// filtered copy, and the count is its length.
			/// </summary>
			public int GetData(out StructPrmData[] structPrmData){
				structPrmData = m_listParameterNode.ToArray();
				List<StructPrmData> listPrmData = new List<StructPrmData>();
				for(int i = 0; i < m_listParameterNode.Count; ++i){
					switch(m_listParameterNode[i].m_enErrInfo){
						case EnumInfo.List:
						case EnumInfo.NoList:
							break;
						default:
							continue;
					}
					listPrmData.Add(m_listParameterNode[i]);
				}
				structPrmData = listPrmData.ToArray();
				return listPrmData.Count;
			}
			public struct StructPrmData{
				public StructNodeParameterNum structNodeParameterNum;
				public UInt32 uPrmData;
				public EnumInfo m_enErrInfo;
				public StructShowData structShowData;
				public override string ToString() {
					StringBuilder builder = new StringBuilder();
					builder.AppendFormat("{0} {1}; {2};", structNodeParameterNum, m_enErrInfo, structShowData);
					// Failed entries print "Fail" in place of the value. Both forms end with CRLF,
					// so several entries can be joined into lines.
					if(uPrmData != cnFail)
						builder.AppendFormat(" {0}\r\n", uPrmData);
					else
						builder.AppendFormat(" Fail\r\n");
					return builder.ToString();
				}
			}
		}//ClassSetPrmData
		#endregion
		#region ClassDesignator
		private class ClassDesignatorNode {
			#region StructDesignatorNode
			private struct StructDesignatorNode{
				public StructNode m_structNode;
				public int m_nDesignator;
				public StructDesignatorNode(StructNode structNode, int nDesignator) : this() {
					m_structNode = structNode;
					m_nDesignator = nDesignator;
				}
			}//StructDesignatorNode
			#endregion
			/// <summary>
			/// One designator per node. A repeated Set for the same node overwrites the earlier
			/// designator.
			/// </summary>
			Dictionary<StructNode, int> m_dicDesignatorNode = new Dictionary<StructNode, int>();
			public ClassDesignatorNode() {
			}
			public void Set(StructNode structNode, int nDesignator) {
				m_dicDesignatorNode[structNode] = nDesignator;
			}
			/// <summary>
			/// Reverse lookup by linear search. If several nodes share the designator, the first
			/// one in dictionary enumeration order wins. When nothing matches, it returns false and
			/// a default StructNode.
			/// </summary>
			public bool GetStructNode(int nModuleDesignator, out StructNode structNode) {
				bool bRet = false;
				structNode = new StructNode();
				foreach (KeyValuePair<StructNode, int> kvp in m_dicDesignatorNode) {
					if (kvp.Value == nModuleDesignator) {
						structNode = kvp.Key;
						bRet = true;
						break;
					}
				}
				return bRet;
			}
		}//ClassDesignatorNode
		#endregion
		#region ClassDeviceInfo
		partial class ClassDeviceInfo{
			/// <summary>
			/// A device owns a bit mask of nodes. A sensor belongs to it when the sensor's node bit
			/// overlaps that mask.
			/// </summary>
			private class ClassDevice : ClassNode {
				List<ClassSensor> m_listSensor = new List<ClassSensor>();
				public string M_strDeviceName;
				public ClassDevice(byte uNodeID, byte uMask, string strDeviceName) : base(uNodeID) {
					M_uMask = uMask;
					M_strDeviceName = strDeviceName;
				}
				public byte M_uMask { get; private set; }

				public bool Add(ClassSensor classSensor) {
					// Example: a device mask of 0x0C accepts sensors of nodes 2 and 3, with masks
					// 0x04 and 0x08.
					if ((classSensor.M_uNodeMask & M_uMask) > 0) {
						m_listSensor.Add(classSensor);
						return true;
					}
					return false;
				}
			}
			private class ClassSensor : ClassNode {
				List<ClassValuePrf> listValuePrf = new List<ClassValuePrf>();
				public byte M_uNodeID;
				public string M_strName;
				public ClassSensor(byte uNodeID, string strName) : base(uNodeID) {
					M_uNodeID = uNodeID;
					M_strName = strName;
				}
			}
			private class ClassValuePrf : ClassNode {
				List<ClassParameterPrf> listParameterPrf = new List<ClassParameterPrf>();
				public byte M_uNodeID;
				public byte M_uValueNum;
				public string M_strName;
				public ClassValuePrf(byte uNodeID, byte uValueNum, string strName) : base(uNodeID) {
					M_uNodeID = uNodeID;
					M_uValueNum = uValueNum;
					M_strName = strName;
				}
			}
			List<CMatrix.ClassTransfer.ClassValueProfile> m_listValueProfile = new List<CMatrix.ClassTransfer.ClassValueProfile>();
			List<CMatrix.ClassTransfer.ClassParameterProfile> m_listParameterProfile = new List<CMatrix.ClassTransfer.ClassParameterProfile>();
			/// <summary>
			/// Gets both value and parameter profiles from Add2, in call order.
			/// </summary>
			List<object> m_listObjectProfile = new List<object>();

			List<ClassDevice> listDevice = new List<ClassDevice>();
			List<ClassSensor> listSensor = new List<ClassSensor>();
			List<ClassValuePrf> listValuePrf = new List<ClassValuePrf>();
			List<ClassParameterPrf> listParameterPrf = new List<ClassParameterPrf>();
			public ClassDeviceInfo() {
			}
			public bool Add2(CMatrix.ClassTransfer.ClassValueProfile classDataProfile) {
				m_listObjectProfile.Add(classDataProfile);
				return true;
			}
			public bool Add2(CMatrix.ClassTransfer.ClassParameterProfile classDataProfile) {
				m_listObjectProfile.Add(classDataProfile);
				return true;
			}
			public void Add(CMatrix.ClassTransfer.ClassParameterProfile classParameterProfile) {
				m_listParameterProfile.Add(classParameterProfile);
			}
			/// <summary>
			/// A value profile flagged as a device with value number 0 describes a node. It creates
			/// a device if it has a unit name, with M_DP as the device mask, and a sensor if it has
			/// a value name, so one profile can produce both. All other value profiles become
			/// ClassValuePrf entries.
			/// </summary>
			public void Add(CMatrix.ClassTransfer.ClassValueProfile classValueProfile) {
				m_listValueProfile.Add(classValueProfile);
				if(classValueProfile.IsDevice && classValueProfile.M_ValueNumber == 0){
					if(!string.IsNullOrEmpty(classValueProfile.M_strUnitName)){
						byte uNode = classValueProfile.M_dstNodeNum;
						byte uMask = classValueProfile.M_DP;
						string strDeviceName = classValueProfile.M_strUnitName;

						listDevice.Add(new ClassDevice(uNode, uMask, strDeviceName));
					}
					if(!string.IsNullOrEmpty(classValueProfile.M_ValueName)){
						byte uNode = classValueProfile.M_dstNodeNum;
						string strName = classValueProfile.M_ValueName;

						listSensor.Add(new ClassSensor(uNode, strName));
					}
				}
				else{
					byte uNode = classValueProfile.M_dstNodeNum;
					byte uValueNum = classValueProfile.M_ValueNumber;
					string strName = classValueProfile.M_ValueName;

					listValuePrf.Add(new ClassValuePrf(uNode, uValueNum, strName));
				}
			}
			/// <summary>
			/// Returns the first device, in order of addition, whose mask overlaps the given node
			/// mask, or null if none does.
			/// </summary>
			private ClassDevice GetDevice(byte uNodeMask) {
				for (int i = 0; i < listDevice.Count; ++i) {
					if ((listDevice[i].M_uMask & uNodeMask) > 0) {
						return listDevice[i];
					}
				}
				return null;
			}
			/// <summary>
			/// Builds one line "node;device;name;" per sensor, in order of addition. A sensor with
			/// no matching device gets the unknown-device name. It returns false when there are no
			/// sensors, with an empty array.
			/// </summary>
			public bool GetDataInfo(out string[] strDataInfo) {
				bool bRet = false;
				List<string> listDataInfo = new List<string>();
				StringBuilder builder = new StringBuilder();
				for (int i = 0; i < listSensor.Count; ++i) {
					builder.Length = 0;
					ClassDevice classDevice = GetDevice(listSensor[i].M_uNodeMask);
					builder.AppendFormat("{0};", listSensor[i].uNode);
					builder.AppendFormat("{0};", classDevice != null ? classDevice.M_strDeviceName : cnstrUnknownDeviceName);
					builder.AppendFormat("{0};", listSensor[i].M_strName);

					listDataInfo.Add(builder.ToString());
				}
				if (listDataInfo.Count > 0) {
					bRet = true;
				}
				strDataInfo = listDataInfo.ToArray();
				return bRet;
			}
			private abstract class ClassNode : NodeMask {
				public ClassNode(byte uNode) : base(uNode) {
					// The node number is kept next to the mask computed by the NodeMask
					// constructor. ToString shows both, for example "3 -> 08".
					this.uNode = uNode;
				}
				public byte uNode { get; private set; }

				public override string ToString() {
					return string.Format("{0} -> {1:X2}", uNode,base.ToString());
				}
			}
			private abstract class NodeMask {
				public NodeMask(byte uNode) {
					M_uNodeMask = ChangeNodeMask(uNode);
				}
				/// <summary>
				/// Nodes 0 to 7 map to a single bit, so node 3 gives 0x08. Any node from 8 upward
				/// has a bit in 0xF8 set and gives 0. A 0 mask overlaps no device, so such sensors
				/// fall back to the unknown-device name in GetDataInfo.
				/// </summary>
				public static byte ChangeNodeMask(byte uNode) {
					if ((uNode & 0xF8) > 0) {
						return 0;
					} else {
						return (byte)(1 << uNode);
					}
				}
				public byte M_uNodeMask { get; private set;}
				public override string ToString() {
					return string.Format("{0:X2}", M_uNodeMask);
				}
			}
		}
		#endregion
		#endregion
	}
}

/*
 * Declares part of the main form: a P/Invoke binding to Galviren_C_Code_DLL2.dll, plus the
 * delegates, enums and small structs used with it. Each managed wrapper in ClassDllApi forwards to
 * one native export and supplies the fixed application number cnAPLN_NO. Node and parameter
 * structs are unpacked into plain byte arguments before the call. Request and response frames
 * travel as Byte[,] buffers; a blittable array is passed as a pointer to its data, so the native
 * side can fill the caller's buffer in place. The enums below encode command bytes, scan states,
 * queue modes and display-reset flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Forms;
using MPI.Slider;
using static MPI.CMatrix;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using CALDAZA;

namespace MPI
{
	public partial class mdiMPI : Form
	{
		/// <summary>
		/// Holds the extern declarations and their thin internal wrappers; callers elsewhere in the
		/// form go through the Dll-prefixed methods rather than the externs.
		/// </summary>
		static class ClassDllApi
		{
			/// <summary>
			/// Passed as the APLN_NO argument by every wrapper whose native function takes one;
			/// PrHApplnCheckPrmEdtMode, the parameter-array calls, the handlers and InitDatabase
			/// take no application number.
			/// </summary>
			const Byte cnAPLN_NO = 0;
			#region Galviren_C_Code_DLL2.dll

			/// <summary>
			/// SetLastError is set only here and on InitDatabase, so Marshal.GetLastWin32Error is
			/// meaningful only after these two calls.
			/// </summary>
			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnTrnsReqValPfl", SetLastError = true)]
			internal static extern Byte PrHApplnTrnsReqValPfl(Byte APLN_NO, Byte DestNdNum, Byte ValNum, Byte Lang, Byte[,] str);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnTrnsReqVal")]
			internal static extern void PrHApplnTrnsReqVal(Byte APLN_NO, Byte DestNdNum, Byte ValNum, Byte[,] frReq);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnTrnsReqPrmPfl")]
			internal static extern void PrHApplnTrnsReqPrmPfl(Byte APLN_NO, Byte DestNdNum, Byte PrmNum, Byte Lang, Byte[,] frReq);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnTrnsReqPrm")]
			internal static extern void PrHApplnTrnsReqPrm(Byte APLN_NO, Byte DestNdNum, Byte PrmNum, Byte Lang, Byte[,] frReq);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnGetParameterDataMag")]
			internal static extern int PrHApplnGetParameterDataMag(Byte APLN_NO, Byte PrmNum);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnTrnsSetPrm")]
			internal static extern void PrHApplnTrnsSetPrm(Byte APLN_NO, Byte DestNdNum, Byte PrmNum, Int32 PrmData, Byte[,] frReq);

			/// <summary>
			/// Takes a filled request frame and a response frame buffer; the response array must be
			/// allocated by the caller with the size the native side expects.
			/// </summary>
			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHandler")]
			internal static extern void PrHandler(Byte[,] frReq, Byte[,] frResp);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnTrnsEdtPrm")]
			internal static extern void PrHApplnTrnsEdtPrm(Byte APLN_NO, Byte DestNdNum, Byte PrmNum, Int32 PrmData, Byte[,] frReq);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnCheckPrmEdtMode")]
			internal static extern Byte PrHApplnCheckPrmEdtMode(Byte PrmNumber, Byte NodeNo);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnSavePrmAry")]
			internal static extern void PrHApplnSavePrmAry(ushort[,] saveSettings);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnInitPrmAry")]
			internal static extern void PrHApplnInitPrmAry(ushort[,] saveSettings);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnTrnsEdtDflt")]
			internal static extern void PrHApplnTrnsEdtDflt(Byte APLN_NO, Byte DestNdNum, Byte PrmNum, Byte[,] frReq);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnTrnsSetDflt")]
			internal static extern void PrHApplnTrnsSetDflt(Byte APLN_NO, Byte DestNdNum, Byte AccLvl, Byte[,] frReq);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnTrnsDatSetReq")]
			internal static extern void PrHApplnTrnsDatSetReq(Byte APLN_NO, Byte DestNdNum, Byte ValNum, UInt32 DatCnt, Byte[,] frReq);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "DiscardEditMode")]
			internal static extern void DiscardEditMode();

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnBroadcastVal")]
			internal static extern void PrHApplnBroadcastVal(Byte APLN_NO, Byte ValNum, Byte[,] frReq);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnTrnsReqRstDflt")]
			internal static extern void PrHApplnTrnsReqRstDflt(Byte APLN_NO, Byte DestNdNum, Byte PrmNum, Byte[,] frReq);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnGetValue")]
			internal static extern void PrHApplnGetValue(Byte APLN_NO, Byte ValNum, Byte[,] frReq);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHApplnWriteValue")]
			internal static extern void PrHApplnWriteValue(Byte APLN_NO, Byte ValNum, Int32 ValData, Byte ValStatus);

			/// <summary>
			/// The delegate is marshaled as a native function pointer; if the native code keeps
			/// that pointer after the call returns, the caller must keep the delegate referenced so
			/// it is not garbage collected.
			/// </summary>
			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHandlerReqRstDflt")]
			internal static extern void PrHandlerReqRstDflt(MyCallback objCallFromDll, Byte[,] REQUEST, Byte[,] RESPONSE);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "InitPrmAry")]
			internal static extern void InitPrmAry();
					
			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "InitPrmEditBuf")]
			internal static extern void InitPrmEditBuf();

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "PrHandlerSetParam")]
			internal static extern void PrHandlerSetParam(Byte[,] REQUEST, Byte[,] RESPONSE);

			[DllImport("Galviren_C_Code_DLL2.dll", EntryPoint = "InitDatabase", SetLastError = true)]
			internal static extern Byte InitDatabase(Byte[,] RESPONSE);

			#endregion

			/// <summary>
			/// Returns the native byte result unchanged; the node ID enum is narrowed to a byte for
			/// the call.
			/// </summary>
			static internal Byte DllPrHApplnTrnsReqValPfl(StructNodeValueNum structValNum, StructLanguage enLang, Byte[,] frReq)
			{
				Byte uRetVal = PrHApplnTrnsReqValPfl(cnAPLN_NO, (byte)structValNum.M_enNodeID, structValNum.M_uValNum, enLang.M_uData, frReq);
				return uRetVal;
			}

			static internal void DllPrHApplnTrnsReqValData(StructNodeValueNum structValNum, Byte[,] frReq)
			{
				PrHApplnTrnsReqVal(cnAPLN_NO, (byte)structValNum.M_enNodeID, structValNum.M_uValNum, frReq);
			}

			static internal void DllPrHApplnTrnsReqPrmPfl(StructNodeParameterNum structParameterNum, StructLanguage enLang, Byte[,] frReq)
			{
				PrHApplnTrnsReqPrmPfl(cnAPLN_NO, (byte)structParameterNum.M_enNodeID, structParameterNum.M_uParNum, enLang.M_uData, frReq);
			}

			static internal void DllPrHApplnTrnsReqPrmData(StructNodeParameterNum structParameterNum, StructLanguage enLang, Byte[,] frReq)
			{
				PrHApplnTrnsReqPrm(cnAPLN_NO, (byte)structParameterNum.M_enNodeID, structParameterNum.M_uParNum, enLang.M_uData, frReq);
			}

			/// <summary>
			/// Returns the native int unchanged; no node is involved, only the application number
			/// and parameter number.
			/// </summary>
			static internal Int32 DllPrHApplnGetParameterDataMag(byte PrmNum)
			{
				Int32 uRetVal = PrHApplnGetParameterDataMag(cnAPLN_NO, PrmNum);
				return uRetVal;
			}

			static internal void DllPrHApplnTrnsSetPrm(StructNodeParameterNum structParameterNum, UInt32 PrmData, Byte[,] frReq)
			{
				// The mask keeps the low 16 bits, e.g. PrmData 0x00012345 becomes 0x2345 (9029);
				// because the result is at most 65535, Convert.ToInt32 cannot overflow.
				PrHApplnTrnsSetPrm(cnAPLN_NO, (byte)structParameterNum.M_enNodeID, structParameterNum.M_uParNum, Convert.ToInt32(PrmData & 0x0000FFFF), frReq);
			}

			static internal void DllPrHandler(Byte[,] frReq, Byte[,] frResp)
			{
				PrHandler(frReq, frResp);
			}

			static internal void DllPrHApplnTrnsEdtPrm(StructNodeParameterNum structNodeParameterNum, UInt32 PrmData, Byte[,] frReq)
			{
				// Same 16-bit masking as DllPrHApplnTrnsSetPrm, so edited values above 65535 wrap
				// to their low word before reaching the native side.
				PrHApplnTrnsEdtPrm(cnAPLN_NO, (byte)structNodeParameterNum.M_enNodeID, structNodeParameterNum.M_uParNum, Convert.ToInt32(PrmData & 0x0000FFFF), frReq);
			}

			static internal Byte DllPrHApplnCheckPrmEdtMode(Byte PrmNumber, Byte NodeNo)
			{
				Byte uRetVal = PrHApplnCheckPrmEdtMode(PrmNumber, NodeNo);
				return uRetVal;
			}

			/// <summary>
			/// UInt16[,] is the same type as the ushort[,] in the extern signature, so the array is
			/// passed straight through.
			/// </summary>
			static internal void DllPrHApplnSavePrmAry(UInt16[,] saveSettings)
			{
				PrHApplnSavePrmAry(saveSettings);
			}

			static internal void DllPrHApplnInitPrmAry(UInt16[,] saveSettings)
			{
				PrHApplnInitPrmAry(saveSettings);
			}

			static internal void DllPrHApplnTrnsEdtDflt(StructNodeParameterNum structParameterNum, Byte[,] frReq)
			{
				PrHApplnTrnsEdtDflt(cnAPLN_NO, (byte)structParameterNum.M_enNodeID, structParameterNum.M_uParNum, frReq);
			}

			/// <summary>
			/// Takes the destination node as a raw byte rather than a node struct, unlike the
			/// parameter-based wrappers above.
			/// </summary>
			static internal void DllPrHApplnTrnsSetDflt(Byte DestNdNum, Byte AccLvl, Byte[,] frReq)
			{
				PrHApplnTrnsSetDflt(cnAPLN_NO, DestNdNum, AccLvl, frReq);
			}

			static internal void DllPrHApplnTrnsDatSetReq(Byte DestNdNum, Byte ValNum, UInt32 DatCnt, Byte[,] frReq)
			{
				PrHApplnTrnsDatSetReq(cnAPLN_NO, DestNdNum, ValNum, DatCnt, frReq);
			}

			static internal void DllDiscardEditMode()
			{
				DiscardEditMode();
			}

			static internal void DllPrHApplnBroadcastVal(Byte ValNum, Byte[,] frReq)
			{
				PrHApplnBroadcastVal(cnAPLN_NO, ValNum, frReq);
			}

			static internal void DllPrHApplnTrnsReqRstDflt(Byte DestNdNum, Byte PrmNum, Byte[,] frReq)
			{
				PrHApplnTrnsReqRstDflt(cnAPLN_NO, DestNdNum, PrmNum, frReq);
			}

			/// <summary>
			/// The slider status enum is cast to a byte because the native function takes the
			/// status as one byte.
			/// </summary>
			static internal void DllPrHApplnWriteValue(Byte ValNum, Int32 ValData, EnumSliderStatus enValStatus)
			{
				PrHApplnWriteValue(cnAPLN_NO, ValNum, ValData, (Byte)enValStatus);
			}

			static internal void DllPrHandlerReqRstDflt(MyCallback objCallFromDll, Byte[,] REQUEST, Byte[,] RESPONSE)
			{
				PrHandlerReqRstDflt(objCallFromDll, REQUEST, RESPONSE);
			}

			static internal void DllInitPrmAry()
			{
				InitPrmAry();
			}

			static internal void DllInitPrmEditBuf()
			{
				InitPrmEditBuf();
			}

			static internal void DllPrHandlerSetParam(Byte[,] REQUEST, Byte[,] RESPONSE)
			{
				PrHandlerSetParam(REQUEST, RESPONSE);
			}

			/// <summary>
			/// Returns the native status byte directly; the response buffer is filled by the native
			/// call.
			/// </summary>
			static internal byte DllInitDatabase(byte[,] RESPONSE)
			{
				return InitDatabase(RESPONSE);
			}
		}



		/// <summary>
		/// Signature of the callback handed to PrHandlerReqRstDflt: it receives a node number and a
		/// parameter number and returns an int to the native code.
		/// </summary>
		public delegate int MyCallback(int NodeNum, int PrmNum);

		public delegate void OnReconnected(object sender, EventArgs e);

		/// <summary>
		/// Bundles the slider form and a file name into one value so both can be handed over as a
		/// single argument; the setters are private, so the values can be set only in the
		/// constructor.
		/// </summary>
		struct StructThreadImportParameter
		{
			/// <summary>
			/// Chaining to this() fully assigns the struct before the auto-property setters run,
			/// which a struct constructor needs in order to call them.
			/// </summary>
			public StructThreadImportParameter(FormSlider formSlider, String strFilename) : this()
			{
				m_formSlider = formSlider;
				m_strFilename = strFilename;
			}

			public FormSlider m_formSlider { get; private set; }
			public String m_strFilename { get; private set; }
		}

		#region Fields

		//shortHand for the optical module
		public enum EnumCommand : Byte
		{
			/// <summary>
			/// The values follow a bit layout: 0x08 marks profile (text) frames, 0x10 marks
			/// parameters rather than values, and the top bits select the kind (0x00 data, 0x40
			/// set, 0x80 request, 0xC0 edit), e.g. REQ_PRM_PFL = 0x80 | 0x10 | 0x08 = 0x98. The
			/// reset-default codes share the low pattern 0x38, and GET_TRNS_ND falls outside this
			/// layout.
			/// </summary>
			DATA_VAL_PFL = 0x08,		// 0000 1000b = 8		SD C7		setting valuetext by device			70.5 bytes
			DATA_VAL = 0x00,			// 0000 0000b = 0
			DATA_PRM_PFL = 0x18,		// 0001 1000b = 24		SD C8		setting paramtertext by device		69 bytes
			DATA_PRM = 0x10,			// 0001 0000b = 16

			SET_VAL_PFL = 0x48,			// 0100 1000b = 72		SD 06		request settings from module
			SET_PRM = 0x50,				// 0101 0000b = 80		SD 0C		sending settings to module, change currentvalue
			SET_RST_DFLT = 0x78,		// 0101 1000b = 120

			REQ_VAL = 0x80,				// 1000 0000b = 128		SD 06		answering of right packages
			REQ_VAL_PFL = 0x88,			// 1000 1000b = 136		SD C7		requesting valuetext by master			
			REQ_PRM = 0x90,				// 1001 0000b = 144		SD 0C		requesting parametervalue by master
			REQ_PRM_PFL = 0x98,			// 1001 1000b = 152		SD C8		requesting paramtertext by master
			REQ_RST_DFLT = 0xB8,		// 1011 1000b = 184

			EDIT_PRM = 0xD0,			// 1101 0000b = 208
			EDIT_RST_DFLT = 0xF8,		// 1111 1000b = 248

			GET_TRNS_ND	= 0x07,			// 0000 0111b =   7
		}

		private enum EnumConfirm
		{
			Yes,	// new settings loaded from xml flash
			No,		// default settings initialized
			/// <summary>
			/// With Ask = 2, Ask | No gives 3, a value distinct from Yes (0), No (1) and plain Ask.
			/// </summary>
			Ask = 2	// nachfragen: Ask | 1 heisst nicht fragen
		}

		private enum EnumIncSlider
		{
			Empty,
			Increment,
			Decrement
		}

		private enum EnumQueueType
		{
			WithCache,
			/// <summary>
			/// Default is an alias with the same value (0) as WithCache, so a switch cannot list
			/// both as separate case labels, and ToString may report either name.
			/// </summary>
			Default = WithCache,
			Direct,
			NodeScanning
		}

		//structure for scanning
		private enum EnumScanEbene
		{
			/// <summary>
			/// The members take consecutive values 0 to 7 in declaration order, so comparisons or
			/// arithmetic on the stage depend on this order.
			/// </summary>
			Empty,
			VMDevice,
			VMDeviceLength,
			PMDevice,
			PMDeviceLength,
			VMValueNumEmpty,
			VMParameterNumEmpty,
			AllFound
		}

		//structure for database values to extract
		public enum EnumStructDataBaseValues
		{	
			/// <summary>
			/// Members mirror the fields of StructDataBaseValues in the same order; the struct
			/// additionally has MONITORING_NUM, which has no member here.
			/// </summary>
			VAL_NUM_VALUE_SIM,				 
			VAL_NUM_VALUE_SIM_SELF,			 
			VAL_NUM_VALUE_SIGNALING_TEST,	 
			PRM_NUM_PC_NODE,				 
			PRM_NUM_PC_NODE_NUMBER,			
			PRM_NUM_PC_VALUE_COUNT,			
			PRM_NUM_PC_PARAMETER_COUNT,		
			PRM_NUM_PC_PROTOCOL_VERSION,	
			PRM_NUM_PC_BUFFER_SIZE,			
			PRM_NUM_PC_NODE_TYPE,			
			PRM_NUM_PC_RESERVED_1,			
			PRM_NUM_BROADCAST_VALUE_NODES,	
			PRM_NUM_COM_NUM,				 
			PRM_NUM_FTDI_NO,				 
			PRM_NUM_PC_LANG,				 
			PRM_NUM_CONF,					
			PRM_NUM_SELF_TIMED_PERIOD,		
			PRM_NUM_VALUE_SIM_UNIT_SEL,		
			PRM_NUM_VALUE_SIM_OVERRANGE,	
			PRM_NUM_VALUE_SIM_UNDERRANGE,	
			PRM_NUM_VALUE_SIM_OVERFLOW,		
			PRM_NUM_VALUE_SIM_UNDERFLOW,	
			PRM_NUM_PW_ADJUST,				
			PRM_NUM_PW_SETUP,				 
			PRM_NUM_PW_CALIBRATION,			
			PRM_NUM_PW_SYSTEM,				
			PRM_NUM_SIGNALING_TEST_SOURCE_VAL_NR, 
			PRM_NUM_PAR_MPI_POWER,				
			PRM_NUM_TEXT_SELECTION,			
		}

		private enum EnumUpDown
		{
			Up,
			Down
		}

		/// <summary>
		/// Bit value 8 is unused; ClearDisplay combines the three display bits into 7, and
		/// AllBufferAndDisplayAndTreeView sets all 16 low bits, including ones that have no named
		/// member.
		/// </summary>
		[FlagsAttribute]
		private enum EnumUserControl
		{
			SourceValue	= 1,
			ProcessValue = 2,
			Parameter = 4,
			TreeView = 16,
			ResetBuffer = 32,
			Queue = 64,
			TextHelp = 128,

			ClearDisplay = SourceValue | ProcessValue | Parameter,
			AllBufferAndDisplayAndTreeView = 0xFFFF
		}

		private enum EnumWaitForResponse
		{
			/// <summary>
			/// RecOk is 0x84 and includes the Send bit, so a test such as (state &amp; Send) != 0
			/// is also true once a response has arrived.
			/// </summary>
			Empty = 1,
			TimeOut1 = 2,
			Send = 4,
			RecOk = 0x80 | Send
		}

		#region Form event handler

		/// <summary>
		/// Handler signatures that pass the sender together with a raw response frame, value
		/// profiles or a list of profile objects.
		/// </summary>
		public delegate void DelFillDataModulSerienNo(object sender, byte[,] DATA_FRAME);
		public delegate void DelCreateTreeValue(object sender, CMatrix.ClassTransfer.ClassValueProfile[] DATA_FRAME);
		public delegate void DelCreateTree3(object sender, List<object> DATA_FRAME);
		public delegate void DelUpdateTree3(object sender, List<object> objArrPrf);
		public delegate void DelUpdateTree2(object sender, byte[,] DATA_FRAME);
		public delegate void DelUpdateTreePrms2(object sender, byte[,] DATA_FRAME);
		public delegate void ValuePrmsCnt2(object sender, byte[,] DATA_FRAME);
		public delegate void DelPrmSet(object sender, byte[,] DATA_FRAME);
		public delegate void DelShowValueData2(object sender, byte[,] DATA_FRAME);
		public delegate void DelUpdateFillData(object sender, byte[,] DATA_FRAME);
		public delegate void DelReconnectToolStripMenuItem(object sender, EventArgs e);
		#endregion

		#region Scan Parameter

		/// <summary>
		/// Both scan delegates report the node they resolve as an EnumNodeID; the value-number
		/// variant also takes a sender.
		/// </summary>
		private delegate EnumNodeID DelScanParameterNum(StructNodeParameterNum structParameterNum, EnumQueueType enQueueType);
		private delegate EnumNodeID DelScanValueNum(object sender, StructNodeValueNum structNodeValNum, EnumQueueType enQueueType);

		#endregion

		#region DllImports

		private delegate void EventSaveParameterNumAndDataHandler(object sender, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding);
		private delegate void DelOnSaveParameterNumAndData(object sender, CMatrix.ClassTransfer.ClassParameterCoding_ParameterData classParameterCoding);

		private delegate void DelOnEventUpdateTree(object sender, ChangeValue0EventArgs e);

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Extends IHashCode with accessors for the node number, help code, node text and tree
		/// name.
		/// </summary>
		public interface IInterfaceTag : IHashCode
		{
			Byte GetNodesNumber();
			Int32 GetHelpCode();
			String GetNodeText();
			String GetTreeName();
		}

		/// <summary>
		/// Holds one byte per entry of EnumStructDataBaseValues, in the same order, to store the
		/// value and parameter numbers read from the database.
		/// </summary>
		struct StructDataBaseValues
		{
			public Byte VAL_NUM_VALUE_SIM;					 
			public Byte VAL_NUM_VALUE_SIM_SELF;			 
			public Byte VAL_NUM_VALUE_SIGNALING_TEST;	 
			public Byte PRM_NUM_PC_NODE;				 
			public Byte PRM_NUM_PC_NODE_NUMBER;			
			public Byte PRM_NUM_PC_VALUE_COUNT;			
			public Byte PRM_NUM_PC_PARAMETER_COUNT;		
			public Byte PRM_NUM_PC_PROTOCOL_VERSION;	
			public Byte PRM_NUM_PC_BUFFER_SIZE;			
			public Byte PRM_NUM_PC_NODE_TYPE;			
			public Byte PRM_NUM_PC_RESERVED_1;			
			public Byte PRM_NUM_BROADCAST_VALUE_NODES;	
			public Byte PRM_NUM_COM_NUM;				 
			public Byte PRM_NUM_FTDI_NO;				 
			public Byte PRM_NUM_PC_LANG;				 
			public Byte PRM_NUM_CONF;					
			public Byte PRM_NUM_SELF_TIMED_PERIOD;		
			public Byte PRM_NUM_VALUE_SIM_UNIT_SEL;		
			public Byte PRM_NUM_VALUE_SIM_OVERRANGE;	
			public Byte PRM_NUM_VALUE_SIM_UNDERRANGE;	
			public Byte PRM_NUM_VALUE_SIM_OVERFLOW;		
			public Byte PRM_NUM_VALUE_SIM_UNDERFLOW;	
			public Byte PRM_NUM_PW_ADJUST;				
			public Byte PRM_NUM_PW_SETUP;				 
			public Byte PRM_NUM_PW_CALIBRATION;			
			public Byte PRM_NUM_PW_SYSTEM;				
			public Byte PRM_NUM_SIGNALING_TEST_SOURCE_VAL_NR;
			public Byte PRM_NUM_PAR_MPI_POWER;				
			public Byte PRM_NUM_TEXT_SELECTION;	
		
			/// <summary>
			/// Has no counterpart in EnumStructDataBaseValues, so code that walks the enum to fill
			/// this struct does not set this field.
			/// </summary>
			public Byte MONITORING_NUM;
		}

		#endregion
	}
}

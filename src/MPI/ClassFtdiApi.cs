/*
 * Lists FTDI USB adapters through the native D2XX library and reports for each one its COM port,
 * serial number, library version and driver version. Scann2 asks the library for its device list
 * and reads each device's details. It then briefly opens each device by index to query the COM
 * port number and driver version, and closes it again. Devices that cannot be opened are still
 * listed, with an empty COM name; devices whose details cannot be read are skipped. If the library
 * or one of its functions cannot be loaded, the exception is logged and the devices collected so
 * far are returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace MPI
{
	/// <summary>
	/// FTDI-Adapter über den D2XX-Treiber (FTD2XX.DLL): welcher COM-Port zu welchem Adapter gehört
	/// (ClassSerial.ReOpen, Menü Test FTDI)
	/// </summary>
	public static class ClassFtdiApi
	{
		#region FTD2XX.DLL
		private const string cnstrFtd2xx = "FTD2XX.DLL";
		private const uint FT_OK = 0;
		/// <summary>
		/// Buffer sizes handed to FT_GetDeviceInfoDetail for the serial number and the description.
		/// </summary>
		private const int cnSerialNumberSize = 16;
		private const int cnDescriptionSize = 64;

		[DllImport(cnstrFtd2xx)]
		private static extern uint FT_CreateDeviceInfoList(out uint lpdwNumDevs);

		[DllImport(cnstrFtd2xx)]
		private static extern uint FT_GetDeviceInfoDetail(uint dwIndex, out uint lpdwFlags, out uint lpdwType, out uint lpdwID,
			out uint lpdwLocId, [Out] byte[] pcSerialNumber, [Out] byte[] pcDescription, out IntPtr ftHandle);

		[DllImport(cnstrFtd2xx)]
		private static extern uint FT_Open(int iDevice, out IntPtr ftHandle);

		[DllImport(cnstrFtd2xx)]
		private static extern uint FT_Close(IntPtr ftHandle);

		[DllImport(cnstrFtd2xx)]
		private static extern uint FT_GetComPortNumber(IntPtr ftHandle, out int lpdwComPortNumber);

		[DllImport(cnstrFtd2xx)]
		private static extern uint FT_GetLibraryVersion(out uint lpdwDLLVersion);

		[DllImport(cnstrFtd2xx)]
		private static extern uint FT_GetDriverVersion(IntPtr ftHandle, out uint lpdwDriverVersion);
		#endregion

		#region StructFtdiInfo
		/// <summary>
		/// Ein Adapter: COM-Port, Name (Seriennummer), Versionen von Bibliothek und Treiber
		/// </summary>
		public struct StructFtdiInfo
		{
			/// <summary>
			/// Both versions are set to 0, which ToString shows as "0.00.00".
			/// </summary>
			public StructFtdiInfo(string strComPortName, string strFtdiName)
				: this(strComPortName, strFtdiName, 0, 0)
			{
			}

			internal StructFtdiInfo(string strComPortName, string strFtdiName, uint uLibVersion, uint uDriverVersion)
				: this()
			{
				M_strComPortName = strComPortName;
				M_strFtdiName = strFtdiName;
				M_uLibVersion = uLibVersion;
				M_uDriverVersion = uDriverVersion;
			}

			public string M_strComPortName { get; private set; }
			public string M_strFtdiName { get; private set; }
			public uint M_uLibVersion { get; private set; }
			public uint M_uDriverVersion { get; private set; }

			/// <summary>IsEmpty == true, wenn kein COM-Port bekannt ist</summary>
			public bool IsEmpty { get { return string.IsNullOrEmpty(M_strComPortName); } }

			public override string ToString()
			{
				return string.Format("{0}; {1}; Lib: {2}; Driver: {3};", M_strComPortName, M_strFtdiName,
					VersionToString(M_uLibVersion), VersionToString(M_uDriverVersion));
			}
		}
		#endregion

		#region Methodes
		/// <summary>
		/// Alle angeschlossenen Adapter; leer, wenn der Treiber fehlt
		/// </summary>
		public static StructFtdiInfo[] Scann2()
		{
			List<StructFtdiInfo> listInfo = new List<StructFtdiInfo>();
			try
			{
				uint uLibVersion;
				uint uCount;
				// A failed library version query does not stop the scan; the version is reported
				// as 0.
				if (FT_GetLibraryVersion(out uLibVersion) != FT_OK) uLibVersion = 0;
				if (FT_CreateDeviceInfoList(out uCount) != FT_OK) return listInfo.ToArray();
				for (uint i = 0; i < uCount; i++)
				{
					uint uFlags, uType, uId, uLocId;
					IntPtr ftHandle;
					byte[] arrSerial = new byte[cnSerialNumberSize];
					byte[] arrDescription = new byte[cnDescriptionSize];
					// If the details cannot be read, this device is dropped and the scan goes on
					// with the next index.
					if (FT_GetDeviceInfoDetail(i, out uFlags, out uType, out uId, out uLocId, arrSerial, arrDescription, out ftHandle) != FT_OK)
						continue;
					string strComPortName = "";
					uint uDriverVersion = 0;
					// The handle from FT_GetDeviceInfoDetail is replaced by the one from FT_Open.
					// That handle is closed again after the port and driver queries.
					if (FT_Open((int)i, out ftHandle) == FT_OK)
					{
						int nComPort;
						// Only a positive port number makes a name: 5 gives "COM5". Otherwise the
						// name stays empty and the entry's IsEmpty is true.
						if (FT_GetComPortNumber(ftHandle, out nComPort) == FT_OK && nComPort > 0) strComPortName = "COM" + nComPort;
						if (FT_GetDriverVersion(ftHandle, out uDriverVersion) != FT_OK) uDriverVersion = 0;
						FT_Close(ftHandle);
					}
					// The adapter name stored is the serial number, not the description.
					listInfo.Add(new StructFtdiInfo(strComPortName, GetString(arrSerial), uLibVersion, uDriverVersion));
				}
			}
			catch (DllNotFoundException ex)
			{
				mdiMPI.ClassLogFile.TraceException("ClassFtdiApi.Scann2()", ex);
			}
			catch (EntryPointNotFoundException ex)
			{
				mdiMPI.ClassLogFile.TraceException("ClassFtdiApi.Scann2()", ex);
			}
			return listInfo.ToArray();
		}

		private static string GetString(byte[] arrData)
		{
			// The text ends at the first zero byte, or takes the whole buffer when there is none,
			// e.g. a serial number that fills all 16 bytes.
			int nLen = Array.IndexOf(arrData, (byte)0);
			return Encoding.ASCII.GetString(arrData, 0, nLen < 0 ? arrData.Length : nLen);
		}

		/// <summary>0x00030215 -> "3.02.15"</summary>
		private static string VersionToString(uint uVersion)
		{
			// Each field is one byte shown in hex. The top byte is dropped and only the first
			// field has no padding, so 0x00021000 gives "2.10.00".
			return string.Format("{0:X}.{1:X2}.{2:X2}", (uVersion >> 16) & 0xFF, (uVersion >> 8) & 0xFF, uVersion & 0xFF);
		}
		#endregion
	}
}

/*
 * Declares contracts shared across the program: a text key for data objects, getters for a format
 * ID and an access ID, and the members a print class must offer to list a header, devices,
 * modules, values and parameters with optional help text. It also defines StructMagStatus, a
 * magnitude and a status that are set once through the constructor and cannot be changed from
 * outside afterwards.
 */
using System;
using System.Data;
using System.Drawing.Printing;
using CALDAZA;
using static MPI.CMatrix.ClassTransfer;

namespace MPI
{
    #region IHashCode ...
    /// <summary>
    /// Eindeutiger Schlüssel eines Datenobjekts (als Text)
    /// </summary>
    public interface IHashCode
    {
        string HashCode { get; }
    }
    #endregion

    #region IStructFormatID, IStructAccessID ...
    public interface IStructFormatID
    {
        StructFormatID M_structFormatID { get; }
    }

    public interface IStructAccessID
    {
        StructAccessID M_structAccessID { get; }
    }
    #endregion

    #region IClassPrint ...
    /// <summary>
    /// Ausdruck der Geräte-/Parameterliste (ClassPrint: Text, ClassPrint3: Text und Tabelle)
    /// </summary>
    public interface IClassPrint
    {
        string M_strPrintername { get; set; }
        PrinterSettings M_printerSettings { get; set; }
        bool IsExtendedMenu { get; set; }
        StructLanguage M_enLanguage { get; set; }
        string M_strHeader { get; }
        DataTable M_dataTable { get; }

        string ToShortString();

        /// <summary>
        /// Each Add method takes strHelp last, with a default of null, so callers can leave it out
        /// when there is no help text.
        /// </summary>
        void AddHeader(StructExportHeader structExportHeader, EnumModeLevel enModusLevel);
        void AddDevice(EnumNodeID enNodeIdMask, string strDeviceName, ClassValueProfile classValueProfileDevice, string strHelp = null);
        void AddModule(EnumNodeID enNodeIdMask, string strFullPath, ClassValueProfile classValueProfileModule, string strHelp = null);
        void AddValuePrf(StructNodeValueNum structNodeValueNum, string strFullPathVal, ClassValueProfile classValueProfileModule, string strUnitName, string strHelp = null);
        void AddParenthesis(StructNodeValueNum structNodeValueNumM0, string strFullPathVal, string strHelp = null);
        void AddParameterPrfAndData(ClassPrint.StructParameterPrfAndData structParameterPrfAndData);
    }
    #endregion

    #region StructMagStatus ...
    /// <summary>
    /// Magnitude und Status eines Wertes (DataSet)
    /// </summary>
    public struct StructMagStatus
    {
        /// <summary>
        /// The chain to this() sets every field to its default first, which struct constructors in
        /// older C# versions require before auto-property setters may run.
        /// </summary>
        public StructMagStatus(UInt16 uMag, EnumShowStatus enStatus)
            : this()
        {
            M_uMag = uMag;
            M_enStatus = enStatus;
        }

        /// <summary>
        /// The setter is private, so the magnitude can only be set through the constructor.
        /// </summary>
        public UInt16 M_uMag { get; private set; }
        public EnumShowStatus M_enStatus { get; private set; }

        public override string ToString()
        {
            // Prints the magnitude, then the status; for example, 12 with Ok gives "12; Ok".
            return string.Format("{0}; {1}", M_uMag, M_enStatus);
        }
    }
    #endregion
}

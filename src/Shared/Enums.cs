using System;

namespace MPI
{
    #region EnumNodeID ...
    /// <summary>
    /// Node-Maske: ein Bit je Node (Adressbyte des Frames = 1 &lt;&lt; Node)
    /// </summary>
    [Flags]
    public enum EnumNodeID : byte
    {
        NONE = 0x00,

        // Gerätenamen der Nodes (Kommandozeile N0..N7), gleiche Bits
        N0DOWN = 0x01,
        N1ACS = 0x02,
        N2FA = 0x04,
        N3CDS = 0x08,
        N4DCMC = 0x10,
        N5FDC = 0x20,
        N6CANTMC = 0x40,
        N7CANSW = 0x80,

        // gleiche Bits zuletzt deklariert, damit ToString() (Mono) diese Namen liefert
        Node0 = 0x01,
        Node1 = 0x02,
        Node2 = 0x04,
        Node3 = 0x08,
        Node4 = 0x10,
        Node5 = 0x20,
        Node6 = 0x40,
        Node7 = 0x80,
    }
    #endregion

    #region EnumModeLevel ...
    /// <summary>
    /// Benutzer-Ebene, aufsteigend; im Access-Byte: (access &gt;&gt; 1) &amp; 7
    /// </summary>
    public enum EnumModeLevel : byte
    {
        Monitoring = 0,
        Adjust = 1,
        Setup = 2,
        Calibration = 3,
        Factory = 4,
    }
    #endregion

    #region EnumIdentifierID ...
    /// <summary>
    /// Identifier des Frames (Byte 3, Bits 7..3); Bits 2..0 = Node-Nummer
    /// </summary>
    public enum EnumIdentifierID : byte
    {
        // Reihenfolge der gleichen Werte so, dass ToString() (Mono) DATA_VAL und EDIT_RST_DFLT liefert
        DATA_FRAME = 0x00,                  // Antwort mit Daten (= DATA_VAL)
        DATA_VAL = 0x00,
        DATA_VAL_PFL = 0x08,
        DATA_PRM = 0x10,
        DATA_PRM_PFL = 0x18,
        DATA_SET = 0x28,

        SET_VAL_PFL = 0x48,
        SET_PRM = 0x50,
        SET_RST_DFLT = 0x78,

        REQ_VAL = 0x80,
        REQ_VAL_PFL = 0x88,
        REQ_PRM = 0x90,
        REQ_PRM_PFL = 0x98,
        REQ_DATA_SET = 0xA8,
        REQ_RST_DFLT = 0xB8,

        EDIT_PRM = 0xD0,
        EDIT_RST_DFLT = 0xF8,
        MASK_INST_SUB_BITS = 0xF8,          // Maske der Kommando-Bits (= EDIT_RST_DFLT)
    }
    #endregion

    #region EnumCMD ...
    /// <summary>
    /// Kommando eines Frames (Identifier &amp; 0xF8), EMPTY = kein Frame
    /// </summary>
    public enum EnumCMD : int
    {
        EMPTY = -1,
        DATA_VAL = (int)EnumIdentifierID.DATA_VAL,
        DATA_VAL_PFL = (int)EnumIdentifierID.DATA_VAL_PFL,
        DATA_PRM = (int)EnumIdentifierID.DATA_PRM,
        DATA_PRM_PFL = (int)EnumIdentifierID.DATA_PRM_PFL,
        DATA_SET = (int)EnumIdentifierID.DATA_SET,
        SET_VAL_PFL = (int)EnumIdentifierID.SET_VAL_PFL,
        SET_PRM = (int)EnumIdentifierID.SET_PRM,
        SET_RST_DFLT = (int)EnumIdentifierID.SET_RST_DFLT,
        REQ_VAL = (int)EnumIdentifierID.REQ_VAL,
        REQ_VAL_PFL = (int)EnumIdentifierID.REQ_VAL_PFL,
        REQ_PRM = (int)EnumIdentifierID.REQ_PRM,
        REQ_PRM_PFL = (int)EnumIdentifierID.REQ_PRM_PFL,
        REQ_DATA_SET = (int)EnumIdentifierID.REQ_DATA_SET,
        REQ_RST_DFLT = (int)EnumIdentifierID.REQ_RST_DFLT,
        EDIT_PRM = (int)EnumIdentifierID.EDIT_PRM,
        EDIT_RST_DFLT = (int)EnumIdentifierID.EDIT_RST_DFLT,
    }
    #endregion

    #region EnumFormatID ...
    /// <summary>
    /// FormatID-Byte des Value-/Parameter-Profils
    /// </summary>
    [Flags]
    public enum EnumFormatID : byte
    {
        // Namen der Abfragen (CMatrix, ClassDataBase)
        IsImpact = 0x02,
        IsNumList = 0x04,
        IsTextList = 0x08,
        IsOffset = 0x04,                    // Parameterwert = Offset + Index der Auswahlliste (Zahlenliste)

        // gleiche Bits zuletzt deklariert, damit ToString() (Mono) diese Namen liefert
        Scalable = 0x01,
        Impact = 0x02,
        NumberList = 0x04,
        TextList = 0x08,
        DataSet = 0x10,
        Link = 0x20,
        Function = 0x40,
        SelfTimed = 0x80,                   // Value-Profil: Wert wird vom Gerät selbst gesendet
    }
    #endregion

    #region EnumAccessFormatID ...
    /// <summary>
    /// AccessID * 0x100 + FormatID, maskiert mit 0xF1FF (ohne Benutzer-Ebene)
    /// </summary>
    [Flags]
    public enum EnumAccessFormatID : ushort
    {
        // FormatID (Low-Byte)
        Scalable = 0x0001,
        Impact = 0x0002,
        NumberList = 0x0004,
        TextList = 0x0008,
        DataSet = 0x0010,
        Link = 0x0020,
        Function = 0x0040,
        SelfTimed = 0x0080,
        // AccessID (High-Byte)
        ExtendedMenu = 0x0100,
        Setable = 0x1000,
        Editable = 0x2000,
        PushSet = 0x4000,
        Reserved = 0x8000,
    }
    #endregion

    #region EnumRound ...
    public enum EnumRound
    {
        NoRound,
        Round,
    }
    #endregion

    #region EnumShowStatus ...
    /// <summary>
    /// Status eines Wertes: Status-Byte &gt;&gt; 5
    /// </summary>
    public enum EnumShowStatus : int
    {
        Empty = -1,                         // kein Wert / keine Anzeige
        Ok = 0,
        OutOfSpecification = 1,
        NoMedia = 2,
        Fail = 3,
    }
    #endregion

    #region EnumSliderStatus ...
    /// <summary>
    /// Status des Werte-Simulators als Status-Byte (Bits 7..5 = EnumShowStatus)
    /// </summary>
    public enum EnumSliderStatus : byte
    {
        OK = 0x00,                          // EnumShowStatus.Ok << 5
        OUT_OF_SPEC = 0x20,                 // EnumShowStatus.OutOfSpecification << 5
        NO_MEDIA = 0x40,                    // EnumShowStatus.NoMedia << 5
        FAIL = 0x60,                        // EnumShowStatus.Fail << 5
    }
    #endregion

    #region EnumDiagramDataType ...
    /// <summary>
    /// Datentyp-Byte des DataSets &amp; 0xF1 (Bits 3..1 = StructDiagramType.EnumDataType)
    /// </summary>
    [Flags]
    public enum EnumDiagramDataType : byte
    {
        None = 0x00,
        Special0 = 0x01,
        Special4 = 0x10,
        Special5 = 0x20,
        Special6 = 0x40,
        Special7 = 0x80,
    }
    #endregion

    #region EnumPrintTreeLvl ...
    /// <summary>
    /// Ebene einer Druckzeile (ClassPrint3 "Ebende")
    /// </summary>
    public enum EnumPrintTreeLvl : int
    {
        Device = 1,
        Module = 2,
        ValuePrf = 3,
        ParameterPrfData = 4,
    }
    #endregion

    #region EnumDataTyp ...
    /// <summary>
    /// Typ eines Eintrags der XML-Datei
    /// </summary>
    public enum EnumDataTyp
    {
        Value,
        Parameter,
    }
    #endregion

    #region EnumNodeTyp ...
    /// <summary>
    /// Tabellen-Namen des DataSets der Matrix
    /// </summary>
    public enum EnumNodeTyp
    {
        Device,
        Module,
        ValuePrf,
        ParameterPrf,
        ParameterData,
    }
    #endregion

    #region EnumTab... (Spalten-Namen) ...
    public enum EnumTabDeviceName
    {
        StructNodePath,
        DeviceMask,
        Name,
        HelpID,
        Data,
    }

    public enum EnumTabModuleName
    {
        StructNodePath,
        ModuleID,
        StructNode,
        Name,
        HelpID,
        Data,
    }

    public enum EnumTabValuePrfName
    {
        StructNodePath,
        StructNodeValueNumID,
        Name,
        HelpID,
        Data,
    }

    public enum EnumTabParameterPrfName
    {
        StructNodePath,
        StructNodeParameterNumID,
        ExtendedMenu,
        StructNodeValueNumID,
        Name,
        HelpID,
        Data,
    }

    public enum EnumTabPrmDataListName
    {
        StructNodePath,
        StructNodeParameterNum,
        ClassParameterCoding_ParameterData,
        ClassDP2,
        ClassUnitRangeBase2,
        ShowPrnData,
        ShowDefPrnData,
        ShowListPrnData,
    }
    #endregion
}

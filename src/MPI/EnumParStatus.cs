using System;

namespace MPI
{
    /// <summary>
    /// Parameter-Status aus DATA_PRM (Byte 9 des Frames, ParData.ParStatus)
    /// </summary>
    [Flags]
    public enum EnumParStatus : byte
    {
        Idle = 0x00,        // kein Edit-Modus
        ENON = 0x01,        // Edit nicht aktiv (Startwert)
        IsEdit = 0x80,      // Bit 7: der Parameter ist im Edit-Modus (vgl. IsEditModusActive)
    }

    /// <summary>
    /// Muss nach dem Speichern eines Parameters neu verbunden werden?
    /// </summary>
    [Flags]
    public enum EnumReconnect
    {
        NoReconnect = 0,
        ReconnectImpact = 0x01,     // Parameter mit Impact-Format: der Baum wird neu aufgebaut
    }
}

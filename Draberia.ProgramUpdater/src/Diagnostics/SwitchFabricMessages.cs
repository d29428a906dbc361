namespace Draberia.Diagnostics
{
    /// <summary>
    /// Opcodes (the first byte of a datagram) of the messages exchanged over the switch fabric, shared by
    /// DeskPcWs and ProgramUpdater's diagnostics messages. DeskPcWs sends 0x07 (wake-up), 0x09 (MCS info)
    /// and 0x14 (network time) itself, so no opcode here takes those values.
    /// </summary>
    public enum SwitchFabricMessages : byte
    {
        GO = 0x01,
        ROUTER_FIRST_GO = 0x02,
        PanelGo = 0x03,
        McsRequestMessage = 0x04,
        SetArp = 0x05,
        DspGoOverride = 0x06,
        DspCardReset = 0x08,
    }

    /// <summary>
    /// UDP ports of the switch fabric: the switch's port that DeskPcWs and the diagnostics messages use,
    /// the MCS application's time port and the local Java agent's port.
    /// </summary>
    public enum SwitchFabricPorts
    {
        Switch = 49165,
        MCSApplication = 49166,
        Java = 49167,
    }
}

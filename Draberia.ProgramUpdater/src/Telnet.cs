/*
 * Names the Telnet protocol's command bytes, 240 to 255, where IAC (255) is the escape byte that
 * begins each command, and the option codes that WILL, WONT, DO and DONT negotiate.
 */
namespace Draberia.ProgramUpdater
{
    enum Commands
    {
        SE = 240,
        NOP = 241,
        DM = 242,
        BRK = 243,
        IP = 244,
        AO = 245,
        AYT = 246,
        EC = 247,
        EL = 248,
        GA = 249,
        SB = 250,
        WILL = 251,
        WONT = 252,
        DO = 253,
        DONT = 254,
        IAC = 255
    }

    enum Options
    {
        Echo = 1,
        SuppressGoAhead = 3,
        Status = 5,
        TimingMark = 6,
        TerminalType = 24,
        WindowSize = 31,
        TerminalSpeed = 32,
        RemoteFlowControl = 33,
        LineMode = 34,
        EnivoVaribales = 36
    }
}

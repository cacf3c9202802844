/*
 * Gives the numeric code for each device operation, and every value fits in one byte (the highest
 * is 0x39). From 0x0A on, each read code is even and its matching write code is the next odd
 * value.
 */
namespace IXSALIA.Journal.SUP3Communication.Protocol
{
    public enum Opcode
    {
        GetFirmwareVersion = 0x01,
        StartBootloader = 0x02,
        GetChipVersion = 0x03,
        DoFactoryReset = 0x04,
        /// <summary>
        /// Codes 0x05 to 0x08 are unassigned.
        /// </summary>
        GetBootLoaderStatus = 0x09,
        GetFrequency = 0x0A,
        SetFrequency = 0x0B,
        GetStation1 = 0x0C,
        SetStation1 = 0x0D,
        GetStation2 = 0x0E,
        SetStation2 = 0x0F,
        GetStation3 = 0x10,
        SetStation3 = 0x11,
        GetPower = 0x12,
        SetPower = 0x13,
        GetRdsState = 0x14,
        SetRdsState = 0x15,
        GetRdsText = 0x16,
        SetRdsText = 0x17,
        GetRdsText2 = 0x18,
        SetRdsText2 = 0x19,
        GetRdsPs = 0x1A,
        SetRdsPs = 0x1b,
        /// <summary>
        /// SaveRds takes an even slot without a paired write. Codes 0x1D to 0x1F are unassigned, so
        /// the get/set pairs resume at 0x20.
        /// </summary>
        SaveRds = 0x1C,
        GetRdsPty = 0x20,
        SetRdsPty = 0x21,
        GetTp = 0x22,
        SetTp = 0x23,
        GetTa = 0x24,
        SetTa = 0x25,
        GetInputMode = 0x26,
        SetInputMode = 0x27,
        GetInputLevel = 0x28,
        SetInputLevel = 0x29,
        GetPreemphasis = 0x2A,
        SetPreemphasis = 0x2B,
        GetLimiterState = 0x2C,
        SetLimiterState = 0x2D,
        GetRfState = 0x2E,
        SetRfState = 0x2F,
        GetMute = 0x30,
        SetMute = 0x31,
        /// <summary>
        /// This member is spelled with a lowercase d, unlike IDeviceCommand.GetAudioDeviation.
        /// </summary>
        GetAudiodeviation = 0x32,
        SetAudioDeviation = 0x33,
        GetPilotDeviation = 0x34,
        SetPilotDeviation = 0x35,
        GetRdsDeviation = 0x36,
        SetRdsDeviation = 0x37,
        GetStereo = 0x38,
        SetStereo = 0x39
    }
}

/*
 * Declares one method per device operation, each named after an Opcode member. Getters take no
 * arguments, and setters take the value to send. Every operation method returns void, so the bytes
 * come back only through GetCommand. ICommunication.Write accepts this interface.
 */
using IXSALIA.Journal.SUP3Communication.Protocol;
using IXSALIA.Journal.SUP3Communication.Protocol.preEmphasis;
using IXSALIA.Journal.SUP3Communication.Protocol.rds;

namespace IXSALIA.Journal.SUP3Communication
{
    public interface IDeviceCommand
    {
        void GetFirmwareVersion();

        void StartBootloader();

        void GetChipVersion();

        void GetBootLoaderStatus();

        void DoFactoryReset();

        void GetFrequency();

        /// <summary>
        /// The frequency is a plain int here, and nothing in the signature limits it;
        /// FrequencyRange gives bounds of 8750 to 10800.
        /// </summary>
        void SetFrequency(int frequency);

        void GetStation1();

        void SetStation1(int frequency);

        void GetStation2();

        void SetStation2(int frequency);

        void GetStation3();

        void SetStation3(int frequency);

        void GetPower();

        void SetPower(int sendLevel);

        void GetRdsState();

        void SetRdsState(ValueOnOff value);

        void GetRdsText();

        void SetRdsText(string text);

        /// <summary>
        /// Only this interface and Opcode (0x18 and 0x19) carry a second RDS text; ISUP3 has no
        /// matching members.
        /// </summary>
        void GetRdsText2();

        void SetRdsText2(string text);

        void GetRdsPs();

        /// <summary>
        /// Both programme-service names go in one call, matching the single SetRdsPs opcode 0x1B.
        /// </summary>
        void SetRdsPs(string ps1Name, string ps2Name);

        void SaveRds();

        void GetRdsPty();

        void SetRdsPty(RdsPtyValue value);

        void GetTp();

        void SetTp(ValueOnOff value);

        void GetTa();

        void SetTa(ValueOnOff value);

        void SetInputMode(InputAudioMode mode);

        void GetInputMode();

        void GetInputLevel();

        void SetInputLevel(int value);

        void GetPreemphasis();

        void SetPreemphasis(PreEmphasisValue value);

        void GetLimiterState();

        void SetLimiterState(ValueOnOff value);

        void GetRfState();

        void SetRfState(ValueOnOff value);

        void GetMute();

        void SetMute(AudioMute muteMode);

        void GetAudioDeviation();

        void SetAudioDeviation(int value);

        void GetPilotDeviation();

        void SetPilotDeviation(int value);

        void GetRdsDeviation();

        void SetRdsDeviation(int value);

        void GetStereo();

        void SetStereo(ValueOnOff value);

        /// <summary>
        /// This is the only member that returns data, as the raw byte array for the operation.
        /// </summary>
        byte[] GetCommand();
    }
}

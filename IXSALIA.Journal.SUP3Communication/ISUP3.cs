/*
 * Offers typed access to the device. It combines the connection members of ICommunication with
 * decoded reads and writes. Getters return a string, an int or an enum, and setters return a
 * DeviceAnswer. It extends IDisposable, so callers own an instance and must dispose it.
 */
using System;
using IXSALIA.Journal.SUP3Communication.Protocol;
using IXSALIA.Journal.SUP3Communication.Protocol.frequency;
using IXSALIA.Journal.SUP3Communication.Protocol.preEmphasis;
using IXSALIA.Journal.SUP3Communication.Protocol.rds;
using IXSALIA.Library.USB.HID.ConnectionState;

namespace IXSALIA.Journal.SUP3Communication
{
    public interface ISUP3 : IDisposable
    {
        event HidDeviceConnectionStateEventHandler ConnectionStateChanged;

        void Connect();

        bool IsConnected();

        void Disconnect();

        byte[] Read();

        void InitHidCommunication();

        void WriteUpdateFrame(byte[] frame);

        string GetFirmwareVersion();

        DeviceAnswer StartBootloader();

        string GetChipVersion();

        void DoFactoryReset();

        /// <summary>
        /// Returns a bool, whereas IDeviceCommand exposes GetBootLoaderStatus for the same opcode
        /// 0x09.
        /// </summary>
        bool InBootLoaderStatus();

        int GetFrequency();

        DeviceAnswer SetFrequency(int frequency);

        int GetStation1();

        DeviceAnswer SetStation1(int frequency);

        int GetStation2();

        DeviceAnswer SetStation2(int frequency);

        int GetStation3();

        DeviceAnswer SetStation3(int frequency);

        int GetPower();

        /// <summary>
        /// The parameter is named sendLevel; the SendLevel enum spans 88 to 118.
        /// </summary>
        DeviceAnswer SetPower(int sendLevel);

        ValueOnOff GetRdsState();

        DeviceAnswer SetRdsState(ValueOnOff value);

        string GetRdsText();

        DeviceAnswer SetRdsText(string text);

        /// <summary>
        /// Unlike the other getters, this returns a DeviceAnswer rather than a decoded value.
        /// </summary>
        DeviceAnswer GetRdsPs();

        DeviceAnswer SetRdsPs(string ps1Name, string ps2Name);

        /// <summary>
        /// The two programme-service names can also be read and written one at a time, though
        /// Opcode has only one pair of codes for them (0x1A and 0x1B).
        /// </summary>
        string GetRdsPs1();

        DeviceAnswer SetRdsPs1(string ps1Name);

        string GetRdsPs2();

        DeviceAnswer SetRdsPs2(string ps2Name);

        DeviceAnswer SaveRds();

        RdsPtyValue GetRdsPty();

        DeviceAnswer SetRdsPty(RdsPtyValue value);

        ValueOnOff GetTp();

        DeviceAnswer SetTp(ValueOnOff value);

        ValueOnOff GetTa();

        DeviceAnswer SetTa(ValueOnOff value);

        DeviceAnswer SetInputMode(InputAudioMode mode);

        InputAudioMode GetInputMode();

        int GetInputLevel();

        DeviceAnswer SetInputLevel(int value);

        PreEmphasisValue GetPreemphasis();

        DeviceAnswer SetPreemphasis(PreEmphasisValue value);

        ValueOnOff GetLimiterState();

        DeviceAnswer SetLimiterState(ValueOnOff value);

        ValueOnOff GetRfState();

        DeviceAnswer SetRfState(ValueOnOff value);

        AudioMute GetMute();

        DeviceAnswer SetMute(AudioMute muteMode);

        int GetAudioDeviation();

        DeviceAnswer SetAudioDeviation(int value);

        int GetPilotDeviation();

        DeviceAnswer SetPilotDeviation(int value);

        int GetRdsDeviation();

        DeviceAnswer SetRdsDeviation(int value);

        ValueOnOff GetStereo();

        DeviceAnswer SetStereo(ValueOnOff value);
    }
}

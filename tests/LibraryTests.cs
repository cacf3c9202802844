using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IXSALIA.Journal.SUP3Communication;
using IXSALIA.Journal.SUP3Communication.Protocol;
using IXSALIA.Journal.SUP3Communication.Protocol.preEmphasis;
using IXSALIA.Journal.SUP3Communication.Protocol.rds;
using IXSALIA.Library.USB.HID.ConnectionState;
using Xunit;

namespace IXSALIA.Journal.Tests
{
    [Collection("device")]
    public class LibraryTests
    {
        private readonly StandIn standIn;

        public LibraryTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void ConnectionIsFoundByTheWatcherAndEndsWithDisconnect()
        {
            using (var device = new SUP3())
            {
                var states = new List<bool>();
                // The handler may run on another thread than the test, hence the lock around the
                // list.
                device.ConnectionStateChanged += (sender, e) => { lock (states) states.Add(e.IsConnected); };
                // No Connect is called, so the connection has to be found by the periodic watch,
                // and the test waits up to five seconds for the first event. SpinUntil just
                // returns false on timeout, and the next assert then fails.
                SpinWait.SpinUntil(() => { lock (states) return states.Count > 0; }, 5000);
                Assert.True(device.IsConnected());
                device.Disconnect();
                Assert.False(device.IsConnected());
                // Disconnect reports the drop itself, so exactly one true and then one false are
                // expected.
                lock (states) Assert.Equal(new[] { true, false }, states);
            }
            using (var device = StandIn.Unreachable())
            {
                Assert.Throws<IOException>(() => device.Connect());
            }
        }

        public static IEnumerable<object[]> RoundTrips()
        {
            yield return Row("frequency", d => d.SetFrequency(9550), d => d.GetFrequency(), 9550);
            yield return Row("station 1", d => d.SetStation1(8760), d => d.GetStation1(), 8760);
            yield return Row("station 2", d => d.SetStation2(10790), d => d.GetStation2(), 10790);
            yield return Row("station 3", d => d.SetStation3(9120), d => d.GetStation3(), 9120);
            yield return Row("power", d => d.SetPower(118), d => d.GetPower(), 118);
            yield return Row("RDS", d => d.SetRdsState(ValueOnOff.Off), d => d.GetRdsState(), ValueOnOff.Off);
            yield return Row("PTY", d => d.SetRdsPty(RdsPtyValue.AlarmTest), d => d.GetRdsPty(), RdsPtyValue.AlarmTest);
            yield return Row("TP", d => d.SetTp(ValueOnOff.On), d => d.GetTp(), ValueOnOff.On);
            yield return Row("TA", d => d.SetTa(ValueOnOff.On), d => d.GetTa(), ValueOnOff.On);
            yield return Row("input mode", d => d.SetInputMode(InputAudioMode.Khz10), d => d.GetInputMode(), InputAudioMode.Khz10);
            yield return Row("input level", d => d.SetInputLevel(42), d => d.GetInputLevel(), 42);
            yield return Row("pre-emphasis", d => d.SetPreemphasis(PreEmphasisValue.Usa), d => d.GetPreemphasis(), PreEmphasisValue.Usa);
            yield return Row("limiter", d => d.SetLimiterState(ValueOnOff.Off), d => d.GetLimiterState(), ValueOnOff.Off);
            yield return Row("RF", d => d.SetRfState(ValueOnOff.Off), d => d.GetRfState(), ValueOnOff.Off);
            yield return Row("stereo", d => d.SetStereo(ValueOnOff.Off), d => d.GetStereo(), ValueOnOff.Off);
            yield return Row("mute", d => d.SetMute(AudioMute.Both), d => d.GetMute(), AudioMute.Both);
            yield return Row("audio deviation", d => d.SetAudioDeviation(9000), d => d.GetAudioDeviation(), 9000);
            yield return Row("pilot deviation", d => d.SetPilotDeviation(700), d => d.GetPilotDeviation(), 700);
            yield return Row("RDS deviation", d => d.SetRdsDeviation(0), d => d.GetRdsDeviation(), 0);
        }

        private static object[] Row(string setting, Func<ISUP3, DeviceAnswer> set, Func<ISUP3, object> get, object expected)
        {
            return new object[] { setting, set, get, expected };
        }

        [Theory]
        [MemberData(nameof(RoundTrips))]
        public void SettingIsHeldByTheDevice(string setting, Func<ISUP3, DeviceAnswer> set, Func<ISUP3, object> get, object expected)
        {
            using (var device = StandIn.Connected())
            {
                Assert.Equal(AnswerCode.Ok, set(device).AnswerCode);
                // Equals on the boxed expected value needs the getter to return the same type: a
                // boxed int 42 does not equal a boxed byte 42.
                Assert.True(expected.Equals(get(device)), setting);
            }
        }

        [Fact]
        public void RdsTextIsSplitAt32AndCutAt64()
        {
            using (var device = StandIn.Connected())
            {
                // Forty characters: the first 32 and the remaining eight (" the SUP") show up as
                // two logged frames, each with its text in quotes, which the two waits look for.
                string forty = "Forty characters of RDS text for the SUP";
                int from = this.standIn.LogLength;
                Assert.Equal(AnswerCode.Ok, device.SetRdsText(forty).AnswerCode);
                Assert.Equal(forty, device.GetRdsText());
                this.standIn.WaitForLog("\"" + forty.Substring(0, 32) + "\"", from);
                this.standIn.WaitForLog("\"" + forty.Substring(32) + "\"", from);

                string seventy = forty + "3 transmitter, seventy in all";
                device.SetRdsText(seventy + "!");
                Assert.Equal(seventy.Substring(0, 64), device.GetRdsText());

                // A shorter text must read back without leftovers from the 64 characters before
                // it.
                device.SetRdsText("short");
                Assert.Equal("short", device.GetRdsText());
            }
        }

        [Fact]
        public void PsNamesAreSetTogetherOrOneKeepingTheOther()
        {
            using (var device = StandIn.Connected())
            {
                // LONGNAME1 is cut to eight characters; the raw parameter is both eight-byte names
                // back to back.
                Assert.Equal(AnswerCode.Ok, device.SetRdsPs("LONGNAME1", "NEWS").AnswerCode);
                byte[] raw = device.GetRdsPs().Parameter;
                Assert.Equal(16, raw.Length);
                Assert.Equal("LONGNAME", device.GetRdsPs1());
                Assert.Equal("NEWS\0\0\0\0", device.GetRdsPs2());

                Assert.Equal(AnswerCode.Ok, device.SetRdsPs1("RADIO").AnswerCode);
                Assert.Equal("RADIO\0\0\0", device.GetRdsPs1());
                Assert.Equal("NEWS\0\0\0\0", device.GetRdsPs2());

                Assert.Equal(AnswerCode.Ok, device.SetRdsPs2("MUSIC").AnswerCode);
                Assert.Equal("RADIO\0\0\0", device.GetRdsPs1());
                Assert.Equal("MUSIC\0\0\0", device.GetRdsPs2());
            }
        }

        [Fact]
        public void SaveRdsIsAnsweredOk()
        {
            using (var device = StandIn.Connected())
            {
                int from = this.standIn.LogLength;
                Assert.Equal(AnswerCode.Ok, device.SaveRds().AnswerCode);
                this.standIn.WaitForLog("FB 01 1C", from);
            }
        }

        [Fact]
        public void VersionsAreDecoded()
        {
            using (var device = StandIn.Connected())
            {
                Assert.Equal("2.3.20161024", device.GetFirmwareVersion());
                Assert.Equal("B20", device.GetChipVersion());
            }
        }

        [Fact]
        public void FactoryResetRestoresDefaultsAndClosesTheLink()
        {
            using (var device = StandIn.Connected())
            {
                device.SetFrequency(9000);
                device.DoFactoryReset();
                Assert.False(device.IsConnected());
                device.Connect();
                Assert.Equal(10000, device.GetFrequency());
            }
        }

        [Fact]
        public void BootloaderTakesFirmwareChunksAndRestarts()
        {
            using (var device = StandIn.Connected())
            {
                Assert.False(device.InBootLoaderStatus());
                Assert.Equal(AnswerCode.Ok, device.StartBootloader().AnswerCode);
                Assert.True(device.InBootLoaderStatus());
                int from = this.standIn.LogLength;
                device.WriteUpdateFrame(new byte[] { 0x00, 0x04, 1, 2, 3, 4 });
                Assert.Equal(0x11, device.Read()[0]);
                Assert.Equal(0x11, device.Read()[0]);
                this.standIn.WaitForLog("firmware image of 6 bytes", from);
                Assert.False(device.InBootLoaderStatus());
            }
        }

        [Fact]
        public void FramesAreBuiltAndOutOfRangeSetsKeepThePreviousFrame()
        {
            // The length byte counts the opcode plus the parameters: 02 for SetPower with 100 =
            // 0x64, and 01 for a bare get.
            Assert.Equal(new byte[] { 0xFB, 0x02, 0x13, 0x64 }, new DeviceCommandBuilder().Build(Opcode.SetPower, 100));
            Assert.Equal(new byte[] { 0xFB, 0x01, 0x0A }, new DeviceCommandBuilder().Build(Opcode.GetFrequency));

            var command = new DeviceCommand();
            command.SetFrequency(10800);
            // 10800 = 0x2A30, sent high byte first after opcode 0B.
            byte[] frame = new byte[] { 0xFB, 0x03, 0x0B, 0x2A, 0x30 };
            Assert.Equal(frame, command.GetCommand());
            // DeviceCommand rejects each of these, 10801 for instance being one above the 10800
            // just accepted, and none of them replaces the frame built last.
            command.SetFrequency(10801);
            command.SetStation1(8749);
            command.SetPower(87);
            command.SetInputLevel(101);
            command.SetAudioDeviation(9001);
            command.SetRdsText(new string('x', 33));
            Assert.Equal(frame, command.GetCommand());

            command.SetRdsPs("AB", "CD");
            // Length 0x11 = 17: the opcode plus two names, each padded with zeros to eight bytes.
            Assert.Equal(new byte[] { 0xFB, 0x11, 0x1B, 0x41, 0x42, 0, 0, 0, 0, 0, 0, 0x43, 0x44, 0, 0, 0, 0, 0, 0 }, command.GetCommand());
            // Nine-character names are cut to eight, so the frame stays 3 + 16 = 19 bytes.
            command.SetRdsPs("ABCDEFGHI", "NEWSDESK1");
            Assert.Equal(19, command.GetCommand().Length);
            Assert.Equal("ABCDEFGHNEWSDESK", System.Text.Encoding.ASCII.GetString(command.GetCommand(), 3, 16));
        }

        [Fact]
        public void RepliesAreParsedAsAnswerCodesOrParameters()
        {
            Assert.Equal(AnswerCode.Ok, new DeviceAnswer(new byte[] { 0xFB, 0x01, 0xFA }).AnswerCode);
            Assert.Equal(AnswerCode.WrongError, new DeviceAnswer(new byte[] { 0xFB, 0x01, 0xFF }).AnswerCode);

            // Length 3 covers the opcode and the two parameter bytes 27 10 (10000), so the
            // trailing 99 is left out of Parameter.
            var answer = new DeviceAnswer(new byte[] { 0xFB, 0x03, 0x0A, 0x27, 0x10, 0x99 });
            Assert.Equal(Opcode.GetFrequency, answer.Opcode);
            Assert.Equal(new byte[] { 0x27, 0x10 }, answer.Parameter);
            Assert.Equal(3, answer.Length);
        }

        [Fact]
        public void SettersAnswerWrongErrorAndGettersThrowWhenTheDeviceIsGone()
        {
            using (var device = StandIn.Unreachable())
            {
                // Without a device, setters report WrongError in their answer while getters throw
                // IOException, so callers must handle both.
                Assert.Equal(AnswerCode.WrongError, device.SetFrequency(9550).AnswerCode);
                Assert.Equal(AnswerCode.WrongError, device.SetRdsPs1("RADIO").AnswerCode);
                Assert.Throws<IOException>(() => device.GetFrequency());
            }
        }
    }
}

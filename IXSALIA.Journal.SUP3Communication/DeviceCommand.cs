/*
 * Builds one outgoing device frame at a time and keeps it for sending. Each Get or Set method
 * replaces the stored frame through DeviceCommandBuilder, and GetCommand hands out the latest one,
 * which is what Communication.Write sends. Until a builder method has run, GetCommand returns
 * null. Set methods with numeric ranges or text limits build nothing for input outside them, so
 * the previous frame stays and is sent again. Get methods carry no parameter, while setters send
 * one byte for enum and single values, two big-endian bytes for frequencies and deviations, and
 * ASCII bytes for text.
 */
using System;
using System.Text;
using IXSALIA.Journal.SUP3Communication.Protocol;
using IXSALIA.Journal.SUP3Communication.Protocol.frequency;
using IXSALIA.Journal.SUP3Communication.Protocol.rds;
using IXSALIA.Journal.SUP3Communication.Protocol.preEmphasis;

namespace IXSALIA.Journal.SUP3Communication
{
	// commands that are initiated by the software
	public class DeviceCommand : IDeviceCommand
	{
		/// <summary>
		/// The builder's only fields are static constants, so one instance serves every call.
		/// </summary>
		private DeviceCommandBuilder commandBuilder = new DeviceCommandBuilder();
		private byte[] command;
		
		/// <summary>
		/// Returns the stored array itself, so a caller that changes it also changes the frame sent
		/// next.
		/// </summary>
		public byte[] GetCommand()
		{
			return command;
		}

		/// <summary>
		/// A parameterless request comes out as the three bytes {0xFB, 1, opcode}.
		/// </summary>
		public void GetFirmwareVersion()
		{
			command = commandBuilder.Build(Opcode.GetFirmwareVersion);
		}
		
		public void StartBootloader()
		{
			command = commandBuilder.Build(Opcode.StartBootloader);
		}
		
		public void GetBootLoaderStatus()
		{
			command = commandBuilder.Build(Opcode.GetBootLoaderStatus);
		}
		
		public void GetChipVersion()
		{
			command = commandBuilder.Build(Opcode.GetChipVersion);
		}
		
		public void DoFactoryReset()
		{
			command = commandBuilder.Build(Opcode.DoFactoryReset);
		}
		
		// FM source frequency
		// Min Frequency = 87.50MHz: 0x222E, max Frequency = 108.00MHz: 0x2A30
		public void GetFrequency()
		{
			command = commandBuilder.Build(Opcode.GetFrequency);
		}

		public void SetFrequency(int frequency)
		{
			// Frequency is in units of 10 kHz: 10800 is 108.00 MHz, sent big-endian as 0x2A30;
			// 8750 is 0x222E.
			// Out-of-range values leave the previous command unchanged, so a later send repeats
			// the old frame.
			if (frequency <= (int)FrequencyRange.Max && frequency >= (int)FrequencyRange.Min)
			{
				byte[] parameter = new byte[2];
				// The shift takes the high byte and the byte cast keeps the low 8 bits; for 10800
				// the frame becomes {0xFB, 3, opcode, 0x2A, 0x30}.
				parameter[0] = (byte)(frequency >> 8);
				parameter[1] = (byte)(frequency);
				command = commandBuilder.Build(Opcode.SetFrequency, parameter);
			}
		}
		
		public void GetStation1()
		{
			this.command = commandBuilder.Build(Opcode.GetStation1);
		}

		/// <summary>
		/// Uses the same inclusive range check and two-byte split as SetFrequency; SetStation2 and
		/// SetStation3 repeat this with their own opcodes.
		/// </summary>
		public void SetStation1(int frequency)
		{
			if (frequency <= (int)FrequencyRange.Max && frequency >= (int)FrequencyRange.Min)
			{
				byte[] parameter = new byte[2];
				parameter[0] = (byte)(frequency >> 8);
				parameter[1] = (byte)(frequency);
				command = commandBuilder.Build(Opcode.SetStation1, parameter);
			}
		}
		
		public void GetStation2()
		{
			command = commandBuilder.Build(Opcode.GetStation2);
		}
		
		public void SetStation2(int frequency)
		{
			if (frequency <= (int)FrequencyRange.Max && frequency >= (int)FrequencyRange.Min)
			{
				byte[] parameter = new byte[2];
				parameter[0] = (byte)(frequency >> 8);
				parameter[1] = (byte)(frequency);
				command = commandBuilder.Build(Opcode.SetStation2, parameter);
			}
		}
		
		public void GetStation3()
		{
			command = commandBuilder.Build(Opcode.GetStation3);
		}
		
		public void SetStation3(int frequency)
		{
			if (frequency <= (int)FrequencyRange.Max && frequency >= (int)FrequencyRange.Min)
			{
				byte[] parameter = new byte[2];
				parameter[0] = (byte)(frequency >> 8);
				parameter[1] = (byte)(frequency);
				command = commandBuilder.Build(Opcode.SetStation3, parameter);
			}
		}
		
		// TX send Power
		public void GetPower()
		{
			command = commandBuilder.Build(Opcode.GetPower);
		}
		
		/// <summary>
		/// The level is checked against the inclusive SendLevel bounds and sent as a single byte,
		/// giving {0xFB, 2, opcode, level}; a level outside the range keeps the earlier frame.
		/// </summary>
		public void SetPower(int sendLevel)
		{
			if (sendLevel <= (int)SendLevel.Max && sendLevel >= (int)SendLevel.Min)
			{
				command = commandBuilder.Build(Opcode.SetPower, (byte)sendLevel);
			}
		}
		
		public void GetRdsState()
		{
			command = commandBuilder.Build(Opcode.GetRdsState);
		}
		
		/// <summary>
		/// The enum's numeric value becomes the single parameter byte with no range check, so any
		/// value cast to ValueOnOff is sent as it stands.
		/// </summary>
		public void SetRdsState(ValueOnOff value)
		{
			command = commandBuilder.Build(Opcode.SetRdsState, (byte)value);
		}
		
		public void GetRdsText()
		{
			command = commandBuilder.Build(Opcode.GetRdsText);
		}
		
		public void SetRdsText(string text)
		{
			// The limit counts characters, and ASCII encoding gives one byte per character, so the
			// parameter has at most 32 bytes and the frame at most 35. Characters outside ASCII
			// are encoded as '?', a null text throws on Length, and longer text builds nothing.
			if (text.Length <= 32)
			{
				byte[] parameter = Encoding.ASCII.GetBytes(text);
				command = commandBuilder.Build(Opcode.SetRdsText, parameter);
			}
		}
		
		public void GetRdsText2()
		{
			command = commandBuilder.Build(Opcode.GetRdsText2);
		}
		
		/// <summary>
		/// Follows the same 32-character rule as SetRdsText, under its own opcode.
		/// </summary>
		public void SetRdsText2(string text)
		{
			if (text.Length <= 32)
			{
				byte[] parameter = Encoding.ASCII.GetBytes(text);
				command = commandBuilder.Build(Opcode.SetRdsText2, parameter);
			}
		}
		
		public void GetRdsPs()
		{
			command = commandBuilder.Build(Opcode.GetRdsPs);
		}
		
		/// <summary>
		/// Builds a fixed 16-byte parameter: first name in bytes 0-7, second in bytes 8-15,
		/// zero-padded. A name longer than 8 characters is cut to its first 8.
		/// </summary>
		public void SetRdsPs(string ps1Name, string ps2Name)
		{
			byte[] ps1 = Encoding.ASCII.GetBytes(ps1Name);
			byte[] ps2 = Encoding.ASCII.GetBytes(ps2Name);
			// With "RADIO" and "NEWS", bytes 0-4 hold RADIO, bytes 8-11 hold NEWS and the rest
			// stay zero, giving a 19-byte frame with length byte 17. A null name throws from
			// GetBytes before any frame is built.
			byte[] parameter = new byte[16];
			Array.Copy(ps1, parameter, Math.Min(ps1.Length, 8));
			Array.Copy(ps2, 0, parameter, 8, Math.Min(ps2.Length, 8));
			command = commandBuilder.Build(Opcode.SetRdsPs, parameter);
		}
		
		public void SaveRds()
		{
			command = commandBuilder.Build(Opcode.SaveRds);
		}
		
		public void GetRdsPty()
		{
			command = commandBuilder.Build(Opcode.GetRdsPty);
		}
		
		public void SetRdsPty(RdsPtyValue value)
		{
			command = commandBuilder.Build(Opcode.SetRdsPty, (byte)value);
		}
		
		public void GetTp()
		{
			command = commandBuilder.Build(Opcode.GetTp);
		}
		
		public void SetTp(ValueOnOff value)
		{
			command = commandBuilder.Build(Opcode.SetTp, (byte)value);
		}
		
		public void GetTa()
		{
			command = commandBuilder.Build(Opcode.GetTa);
		}
		
		public void SetTa(ValueOnOff value)
		{
			command = commandBuilder.Build(Opcode.SetTa, (byte)value);
		}
		
		public void GetInputMode()
		{
			command = commandBuilder.Build(Opcode.GetInputMode);
		}
		
		public void SetInputMode(InputAudioMode mode)
		{
			command = commandBuilder.Build(Opcode.SetInputMode, (byte)mode);
		}
		
		public void GetInputLevel()
		{
			command = commandBuilder.Build(Opcode.GetInputLevel);
		}
		
		/// <summary>
		/// Accepts the inclusive InputLevelValue range and sends the level as one byte;
		/// out-of-range values keep the previous frame.
		/// </summary>
		public void SetInputLevel(int value)
		{
			if (value >= (int)InputLevelValue.Min && value <= (int)InputLevelValue.Max)
			{
				command = commandBuilder.Build(Opcode.SetInputLevel, (byte)value);
			}
		}
		
		public void GetPreemphasis()
		{
			command = commandBuilder.Build(Opcode.GetPreemphasis);
		}
		
		public void SetPreemphasis(PreEmphasisValue value)
		{
			command = commandBuilder.Build(Opcode.SetPreemphasis, (byte)value);
		}
		
		public void GetLimiterState()
		{
			command = commandBuilder.Build(Opcode.GetLimiterState);
		}
		
		public void SetLimiterState(ValueOnOff value)
		{
			command = commandBuilder.Build(Opcode.SetLimiterState, (byte)value);
		}
		
		public void GetRfState()
		{
			this.command = commandBuilder.Build(Opcode.GetRfState);
		}
		
		public void SetRfState(ValueOnOff value)
		{
			command = commandBuilder.Build(Opcode.SetRfState, (byte)value);
		}
		
		public void GetMute()
		{
			command = commandBuilder.Build(Opcode.GetMute);
		}
		
		/// <summary>
		/// The mute mode is sent as one byte with no range check.
		/// </summary>
		public void SetMute(AudioMute muteMode)
		{
			command = commandBuilder.Build(Opcode.SetMute, (byte)muteMode);
		}

		public void GetAudioDeviation()
		{
			command = commandBuilder.Build(Opcode.GetAudiodeviation);
		}
		
		/// <summary>
		/// The deviation is split into two big-endian bytes like a frequency, so 0x0123 becomes
		/// {0x01, 0x23}; the pilot and RDS setters below use the same DeviationValue bounds and
		/// layout.
		/// </summary>
		public void SetAudioDeviation(int value)
		{
			if (value >= (int)DeviationValue.Min && value <= (int)DeviationValue.Max)
			{
				byte[] parameter = new byte[2];
				parameter[0] = (byte)(value >> 8);
				parameter[1] = (byte)(value);
				command = commandBuilder.Build(Opcode.SetAudioDeviation, parameter);
			}
		}
		
		public void GetPilotDeviation()
		{
			command = commandBuilder.Build(Opcode.GetPilotDeviation);
		}
		
		public void SetPilotDeviation(int value)
		{
			if (value >= (int)DeviationValue.Min && value <= (int)DeviationValue.Max)
			{
				byte[] parameter = new byte[2];
				parameter[0] = (byte)(value >> 8);
				parameter[1] = (byte)(value);
				command = commandBuilder.Build(Opcode.SetPilotDeviation, parameter);
			}
		}
		
		public void GetRdsDeviation()
		{
			this.command = commandBuilder.Build(Opcode.GetRdsDeviation);
		}
		
		public void SetRdsDeviation(int value)
		{
			if (value >= (int)DeviationValue.Min && value <= (int)DeviationValue.Max)
			{
				byte[] parameter = new byte[2];
				parameter[0] = (byte)(value >> 8);
				parameter[1] = (byte)(value);
				command = commandBuilder.Build(Opcode.SetRdsDeviation, parameter);
			}
		}
		
		public void GetStereo()
		{
			command = commandBuilder.Build(Opcode.GetStereo);
		}
		
		public void SetStereo(ValueOnOff value)
		{
			command = commandBuilder.Build(Opcode.SetStereo, (byte)value);
		}
	}
}

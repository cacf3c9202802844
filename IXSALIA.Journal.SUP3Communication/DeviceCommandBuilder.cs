/*
 * Builds the byte frames sent to the device: start byte 0xFB, a length byte, the opcode, then any
 * parameter bytes. The length counts the opcode and the parameters but not the first two bytes, so
 * a bare opcode gives {0xFB, 1, opcode} and a two-byte parameter gives five bytes with length 3.
 * The single-byte and parameterless overloads forward to the array version.
 */
using System;
using IXSALIA.Journal.SUP3Communication.Protocol;

namespace IXSALIA.Journal.SUP3Communication
{
	public class DeviceCommandBuilder : IDeviceCommandBuilder
	{
		private static int PAYLOAD_POSITION = 2;
		private static int COMMAND_LENGTH = 1;
		private static byte START_SIGNAL = 0xFB;
		
		public byte[] Build(Opcode opcode, byte[] parameter)
		{
			byte[] command = null;
			int length;
			// A null parameter takes the shorter branch, while an empty array goes through the
			// first branch and still yields the same three bytes with length 1.
			if (parameter != null)
			{
				command = new byte[PAYLOAD_POSITION + COMMAND_LENGTH + parameter.Length];
				length = COMMAND_LENGTH + parameter.Length;
				command[0] = START_SIGNAL;
				command[1] = (byte)length;
		    	command[2] = (byte)opcode;
		    	Array.Copy(parameter, 0, command, 3, parameter.Length);
			}
			else
			{
				command = new byte[PAYLOAD_POSITION + COMMAND_LENGTH];
				length = COMMAND_LENGTH;
		    	command[0] = START_SIGNAL;
				command[1] = (byte)length;
		    	command[2] = (byte)opcode;
			}
			
			return command;
		}

		public byte[] Build(Opcode opcode, byte parameter)
		{			
			return this.Build(opcode, new byte[]{parameter});
		}
		
		public byte[] Build(Opcode opcode)
		{			
			return this.Build(opcode, (byte[])null);
		}
	}
}

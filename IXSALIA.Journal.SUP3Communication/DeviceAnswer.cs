/*
 * Holds a device frame either parsed from received bytes or built in memory, as an opcode with
 * parameter bytes or as a lone answer code. Byte 1 of a received frame is the length: above 1 it
 * means an opcode in byte 2 followed by length-1 parameter bytes from byte 3, otherwise byte 2 is
 * an answer code.
 */
using System;
using IXSALIA.Journal.SUP3Communication.Protocol;

namespace IXSALIA.Journal.SUP3Communication
{
	public class DeviceAnswer
	{
		private static int OPCODE_LENGTH = 1;
		private static int PARAMETER_POSITION = 3;
		private static int LENGTH_POSITION = 1;
		private static int DESTINATION_INDEX = 0;
		
		private static int ANSWERCODE_LENGTH = 1;
		
		private Opcode opcode;
		private AnswerCode answerCode;
		private int length;
		private byte[] parameter;
		private int parameterLength;
		
		public DeviceAnswer(byte[] answer)
		{
			length = answer[1];

			// For example {x, 3, op, 0x2A, 0x30} gives opcode op and parameter {0x2A, 0x30}, while
			// a length of 1 sets only the answer code and leaves opcode and parameter at their
			// defaults.
			if (length > 1) 
			{
				opcode = (Opcode)answer[2];
				parameterLength = answer[LENGTH_POSITION] - OPCODE_LENGTH;
				parameter = new byte[parameterLength];
				Array.Copy(answer, PARAMETER_POSITION, parameter, DESTINATION_INDEX, parameterLength);
			}
			else
			{
				answerCode = (AnswerCode)answer[2];
			}
		}

		// Dies braucht man nur für eine Antwort an den USB-Stick und bei Anfragen...
		public DeviceAnswer(Opcode opcode, byte[] parameter)
		{
			// Length counts the opcode plus the parameter bytes, matching byte 1 of a received
			// frame.
			length = (byte)(OPCODE_LENGTH + parameter.Length);
			this.opcode = opcode;
			this.parameter = parameter;
		}
		
		public DeviceAnswer(AnswerCode answerCode)
		{
			this.answerCode = answerCode;
			this.Length = ANSWERCODE_LENGTH;
		}
		
		public int Length
		{
			get
			{
				return this.length;
			}
			set
			{
				this.length = value;
			}
		}
		
		public Opcode Opcode
		{
			get
			{
				return this.opcode;
			}
			set
			{
				this.opcode = value;
			}
		}
		public AnswerCode AnswerCode
		{
			get
			{
				return this.answerCode;
			}
			set
			{
				this.answerCode = value;
			}
		}
		public byte[] Parameter
		{
			get
			{
				return this.parameter;
			}
			set
			{
				this.parameter = value;
			}
		}
		
	}
}

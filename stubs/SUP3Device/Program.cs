// Plain stand-in for the SUP3 transmitter, which is a USB device and not here. It listens on
// localhost, port HID_DEVICE_PORT (default 4711), for the HID library stand-in
// (stubs/IXSALIA.Library.USB.HID), takes 64-byte reports framed as DeviceCommandBuilder builds them
// (FB len opcode params), keeps one setting state for all connections and logs one line per
// command and reply.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SUP3Device
{
	public static class Program
	{
		public static void Main()
		{
			string setting = Environment.GetEnvironmentVariable("HID_DEVICE_PORT");
			int port = string.IsNullOrEmpty(setting) ? 4711 : int.Parse(setting);
			Transmitter transmitter = new Transmitter();
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Transmitter.Log("SUP3 stand-in listening on localhost:" + port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => transmitter.Serve(client)) { IsBackground = true }.Start();
			}
		}
	}

	public class Transmitter
	{
		private const int ReportLength = 64;
		private const byte StartSignal = 0xFB;
		private const byte Ok = 0xFA;
		private const byte WrongError = 0xFF;
		private const byte Ack = 0x11;
		private const int RestartDelay = 3000;

		private readonly object sync = new object();
		private readonly Dictionary<byte, byte[]> values = new Dictionary<byte, byte[]>();
		private readonly Timer restart;
		private bool inBootloader;
		private int chunkRemaining;
		private int imageSize;

		public Transmitter()
		{
			this.restart = new Timer(this.Restart);
			this.Reset();
		}

		public static void Log(string line)
		{
			Console.WriteLine(line);
			Console.Out.Flush();
		}

		public void Serve(TcpClient client)
		{
			Log("connected");
			using (client)
			{
				NetworkStream stream = client.GetStream();
				byte[] report = new byte[ReportLength];
				while (ReadReport(stream, report))
				{
					List<byte[]> replies;
					lock (this.sync)
					{
						replies = this.inBootloader ? this.Bootloader(report) : this.Command(report);
					}
					foreach (byte[] reply in replies)
					{
						byte[] padded = new byte[ReportLength];
						reply.CopyTo(padded, 0);
						stream.Write(padded, 0, ReportLength);
					}
				}
			}
			Log("disconnected");
		}

		private static bool ReadReport(NetworkStream stream, byte[] report)
		{
			for (int count = 0; count < ReportLength; )
			{
				int received;
				try
				{
					received = stream.Read(report, count, ReportLength - count);
				}
				catch (System.IO.IOException)
				{
					return false;
				}
				if (received == 0)
				{
					return false;
				}
				count += received;
			}
			return true;
		}

		/// <summary>
		/// Factory defaults, also restored by DoFactoryReset.
		/// </summary>
		private void Reset()
		{
			this.values.Clear();
			this.values[0x0A] = Word(10000);            // frequency 100.00 MHz
			this.values[0x0C] = Word(8850);             // station 1
			this.values[0x0E] = Word(10000);            // station 2
			this.values[0x10] = Word(10470);            // station 3
			this.values[0x12] = new byte[] { 100 };     // power level
			this.values[0x14] = new byte[] { 1 };       // RDS on
			this.values[0x16] = Text("SUP3 FM transmitter", 32);
			this.values[0x18] = Text("", 32);
			this.values[0x1A] = Text("SUP3", 8).Concat(Text("FM", 8)).ToArray();
			this.values[0x20] = new byte[] { 10 };      // PTY pop music
			this.values[0x22] = new byte[] { 0 };       // TP
			this.values[0x24] = new byte[] { 0 };       // TA
			this.values[0x26] = new byte[] { 0 };       // input mode analog
			this.values[0x28] = new byte[] { 80 };      // input level
			this.values[0x2A] = new byte[] { 1 };       // pre-emphasis 50 us
			this.values[0x2C] = new byte[] { 1 };       // limiter
			this.values[0x2E] = new byte[] { 1 };       // RF
			this.values[0x30] = new byte[] { 0 };       // mute off
			this.values[0x32] = Word(6825);             // audio deviation
			this.values[0x34] = Word(675);              // pilot deviation
			this.values[0x36] = Word(200);              // RDS deviation
			this.values[0x38] = new byte[] { 1 };       // stereo
		}

		private List<byte[]> Command(byte[] report)
		{
			byte length = report[1];
			byte opcode = report[2];
			byte[] parameter = report.Skip(3).Take(Math.Max(length - 1, 0)).ToArray();
			byte[] reply;
			if (report[0] != StartSignal)
			{
				reply = Frame(WrongError);
			}
			else if (opcode == 0x01)
			{
				// firmware 2.3, build 20161024
				reply = Frame(opcode, new byte[] { 0, 2, 0, 3, 0x01, 0x33, 0xA2, 0x00 });
			}
			else if (opcode == 0x02)
			{
				this.inBootloader = true;
				this.imageSize = 0;
				reply = Frame(Ok);
			}
			else if (opcode == 0x03)
			{
				reply = Frame(opcode, new byte[] { 0x01, (byte)'B', (byte)'2', (byte)'0' });
			}
			else if (opcode == 0x04)
			{
				this.Reset();
				reply = null;
			}
			else if (opcode == 0x09)
			{
				reply = Frame(opcode, new byte[] { 0 });
			}
			else if (opcode == 0x1C)
			{
				reply = Frame(Ok);
			}
			else if (opcode % 2 == 0 && this.values.ContainsKey(opcode))
			{
				reply = Frame(opcode, this.values[opcode]);
			}
			else if (opcode % 2 == 1 && this.values.ContainsKey((byte)(opcode - 1)))
			{
				// A register keeps its size: shorter values are padded with zeros.
				byte[] value = new byte[this.values[(byte)(opcode - 1)].Length];
				Array.Copy(parameter, value, Math.Min(parameter.Length, value.Length));
				this.values[(byte)(opcode - 1)] = value;
				reply = Frame(Ok);
			}
			else
			{
				reply = Frame(WrongError);
			}
			LogExchange(report, length + 2, reply);
			return reply == null ? new List<byte[]>() : new List<byte[]> { reply };
		}

		/// <summary>
		/// In the bootloader each report is firmware, sent in chunks of a two-byte length (high byte
		/// first) plus that many bytes, unless it is a framed command between chunks.
		/// </summary>
		private List<byte[]> Bootloader(byte[] report)
		{
			this.restart.Change(Timeout.Infinite, Timeout.Infinite);
			List<byte[]> replies = new List<byte[]>();
			if (this.chunkRemaining == 0 && report[0] == StartSignal)
			{
				if (report[1] == 1 && report[2] == 0x09)
				{
					replies.Add(Frame(0x09, new byte[] { Ok }));
				}
				LogExchange(report, report[1] + 2, replies.FirstOrDefault());
			}
			else
			{
				if (this.chunkRemaining == 0)
				{
					this.chunkRemaining = (report[0] << 8 | report[1]) + 2;
				}
				int taken = Math.Min(ReportLength, this.chunkRemaining);
				this.chunkRemaining -= taken;
				this.imageSize += taken;
				replies.Add(new byte[] { Ack });
				if (this.chunkRemaining == 0)
				{
					replies.Add(new byte[] { Ack });
				}
				Log("bootloader: " + taken + " firmware bytes, " + (this.chunkRemaining == 0 ? "chunk complete" : this.chunkRemaining + " left in chunk") + " -> Ack");
			}
			if (this.chunkRemaining == 0 && this.imageSize > 0)
			{
				this.restart.Change(RestartDelay, Timeout.Infinite);
			}
			return replies;
		}

		private void Restart(object state)
		{
			lock (this.sync)
			{
				this.inBootloader = false;
				Log("restarted in normal mode after a firmware image of " + this.imageSize + " bytes");
			}
		}

		private static void LogExchange(byte[] report, int length, byte[] reply)
		{
			byte[] frame = report.Take(length).ToArray();
			string text = new string(frame.Skip(3).Select(b => b >= 0x20 && b < 0x7F ? (char)b : ' ').ToArray());
			Log(Hex(frame) + " \"" + text.TrimEnd() + "\" -> " + (reply == null ? "no answer" : Hex(reply)));
		}

		private static string Hex(byte[] bytes)
		{
			return BitConverter.ToString(bytes).Replace('-', ' ');
		}

		private static byte[] Frame(byte answerCode)
		{
			return new byte[] { StartSignal, 1, answerCode };
		}

		private static byte[] Frame(byte opcode, byte[] value)
		{
			return new byte[] { StartSignal, (byte)(value.Length + 1), opcode }.Concat(value).ToArray();
		}

		private static byte[] Word(int value)
		{
			return new byte[] { (byte)(value >> 8), (byte)value };
		}

		private static byte[] Text(string text, int length)
		{
			byte[] value = new byte[length];
			Encoding.ASCII.GetBytes(text).CopyTo(value, 0);
			return value;
		}
	}
}

// Stand-in for the maker's HID library (IXSALIA.Library.USB.HID), with only the members the SUP3
// software calls. There is no USB device here, so the 64-byte HID reports travel over a TCP
// connection to localhost, port from the environment variable HID_DEVICE_PORT (default 4711),
// where the transmitter stand-in (stubs/SUP3Device) listens.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using IXSALIA.Library.USB.HID.ConnectionState;

namespace IXSALIA.Library.USB.HID.ConnectionState
{
	public delegate void HidDeviceConnectionStateEventHandler(object sender, HidDeviceConnectionStateEventArgs e);

	public class HidDeviceConnectionStateEventArgs : EventArgs
	{
		public HidDeviceConnectionStateEventArgs(bool isConnected)
		{
			this.IsConnected = isConnected;
		}

		public bool IsConnected { get; private set; }
	}
}

namespace IXSALIA.Library.USB.HID
{
	public interface IHidDevice
	{
		event HidDeviceConnectionStateEventHandler ConnectionStateChanged;

		bool IsConnected { get; }

		void Connect();

		void Disconnect();

		byte[] Read();

		void Write(byte[] data);
	}

	/// <summary>
	/// From construction until Disconnect the device is looked for about once a second;
	/// ConnectionStateChanged tells when it comes and when the link is lost.
	/// </summary>
	public class HidDevice : IHidDevice
	{
		private const int ReportLength = 64;
		private const int ReadTimeout = 2500;
		private const int WatchPeriod = 1000;

		private readonly object sync = new object();
		private readonly int port;
		private readonly Timer watcher;
		private TcpClient client;
		private volatile NetworkStream stream;
		private bool watching = true;
		private bool reportedConnected;

		public HidDevice(int vendorId, int productId)
		{
			string setting = Environment.GetEnvironmentVariable("HID_DEVICE_PORT");
			this.port = string.IsNullOrEmpty(setting) ? 4711 : int.Parse(setting);
			this.watcher = new Timer(this.Watch, null, WatchPeriod, WatchPeriod);
		}

		public event HidDeviceConnectionStateEventHandler ConnectionStateChanged;

		public bool IsConnected
		{
			get { return this.stream != null; }
		}

		/// <summary>
		/// Connects now, or throws IOException when the device does not answer.
		/// </summary>
		public void Connect()
		{
			bool changed;
			lock (this.sync)
			{
				this.watching = true;
				if (this.stream == null)
				{
					this.Open();
				}
				changed = this.StateChanged();
			}
			this.watcher.Change(WatchPeriod, WatchPeriod);
			this.Raise(changed, true);
		}

		public void Disconnect()
		{
			bool changed;
			lock (this.sync)
			{
				this.watching = false;
				this.watcher.Change(Timeout.Infinite, Timeout.Infinite);
				this.Close();
				changed = this.StateChanged();
			}
			this.Raise(changed, false);
		}

		/// <summary>
		/// Returns the next report, or throws IOException when the link is down or nothing comes in
		/// time.
		/// </summary>
		public byte[] Read()
		{
			lock (this.sync)
			{
				NetworkStream current = this.Current();
				byte[] report = new byte[ReportLength];
				for (int count = 0; count < ReportLength; )
				{
					int received = current.Read(report, count, ReportLength - count);
					if (received == 0)
					{
						this.Close();
						throw new IOException("the link to the device was lost");
					}
					count += received;
				}
				return report;
			}
		}

		/// <summary>
		/// Sends the data as one report, padded with zeros to 64 bytes.
		/// </summary>
		public void Write(byte[] data)
		{
			lock (this.sync)
			{
				NetworkStream current = this.Current();
				byte[] report = new byte[ReportLength];
				Array.Copy(data, report, Math.Min(data.Length, ReportLength));
				current.Write(report, 0, ReportLength);
			}
		}

		private NetworkStream Current()
		{
			if (this.stream == null)
			{
				throw new IOException("the device is not connected");
			}
			return this.stream;
		}

		private void Open()
		{
			TcpClient candidate = new TcpClient { NoDelay = true, ReceiveTimeout = ReadTimeout };
			try
			{
				candidate.Connect("localhost", this.port);
			}
			catch (SocketException exception)
			{
				candidate.Dispose();
				throw new IOException("the device was not found on port " + this.port, exception);
			}
			this.client = candidate;
			this.stream = candidate.GetStream();
		}

		private void Close()
		{
			if (this.client != null)
			{
				this.client.Dispose();
			}
			this.client = null;
			this.stream = null;
		}

		private void Watch(object state)
		{
			// A link busy with an exchange is alive; it is looked at again on the next round.
			if (!Monitor.TryEnter(this.sync))
			{
				return;
			}
			bool changed = false, connected = false;
			try
			{
				if (!this.watching)
				{
					return;
				}
				Socket socket = this.client == null ? null : this.client.Client;
				if (socket != null && socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
				{
					this.Close();
				}
				if (this.stream == null)
				{
					try
					{
						this.Open();
					}
					catch (IOException)
					{
					}
				}
				changed = this.StateChanged();
				connected = this.reportedConnected;
			}
			finally
			{
				Monitor.Exit(this.sync);
			}
			this.Raise(changed, connected);
		}

		/// <summary>
		/// Called under the lock, so that each change is told once and none is missed.
		/// </summary>
		private bool StateChanged()
		{
			bool changed = this.IsConnected != this.reportedConnected;
			this.reportedConnected = this.IsConnected;
			return changed;
		}

		private void Raise(bool changed, bool connected)
		{
			HidDeviceConnectionStateEventHandler handler = this.ConnectionStateChanged;
			if (changed && handler != null)
			{
				handler(this, new HidDeviceConnectionStateEventArgs(connected));
			}
		}
	}
}

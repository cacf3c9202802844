/*
 * Wraps one USB HID device, identified by the vendor and product IDs below, behind ICommunication.
 * The constructor creates the device and hooks its connection event, after which Connect, Read,
 * Write and Disconnect go straight through to it. Write sends the frame held by an IDeviceCommand,
 * so one of that object's command methods must run first. Read and Write rewrap IOException with a
 * short message, while WriteUpdateFrame sends raw bytes without that wrapping.
 */
using IXSALIA.Library.USB.HID;
using IXSALIA.Library.USB.HID.ConnectionState;
using System.IO;

namespace IXSALIA.Journal.SUP3Communication
{
	public class Communication : ICommunication
	{
		public const int VendorId = 0x18F7;
		public const int ProductId = 0xE02A;
        public const int PauseBetweenReadAndWrite = 50;
        
        private IHidDevice hidDevice;
		
		public Communication()
		{
			InitCommunication();
		}

		public event HidDeviceConnectionStateEventHandler ConnectionStateChanged;

		public void InitCommunication()
		{
			hidDevice = new HidDevice(VendorId, ProductId);
			hidDevice.ConnectionStateChanged += hidDevice_ConnectionStateChanged;
		}
		
		public void Connect()
		{
			hidDevice.Connect();
		}

		public bool IsConnected()
		{
			return hidDevice.IsConnected;
		}
		
		public byte[] Read()
		{
			try
			{
				return hidDevice.Read();
			}
			catch (IOException exception)
			{
				throw new IOException("could not read from device", exception);
			}
		}
		
		public void Write(IDeviceCommand command)
		{
			try
			{
				hidDevice.Write(command.GetCommand());
			}
			catch (IOException exception)
			{
				throw new IOException("could not write to device", exception);
			}
		}

        public void WriteUpdateFrame(byte[] frame)
        {
            hidDevice.Write(frame);
        }
		
		public void Disconnect()
		{
			hidDevice.Disconnect();
		}
		
		/// <summary>
		/// Re-raises the device's event with this wrapper as sender, so subscribers never see the
		/// inner device; the null check skips raising when nobody has subscribed.
		/// </summary>
		private void hidDevice_ConnectionStateChanged(object sender, HidDeviceConnectionStateEventArgs e)
		{
			if (ConnectionStateChanged != null)
			{
				ConnectionStateChanged(this, e);
			}
		}
	}
}

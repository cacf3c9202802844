/*
 * Declares the device link: connect, disconnect, raw byte Read, Write taking an IDeviceCommand,
 * raw update-frame writes, and a connection-state event.
 */
using IXSALIA.Library.USB.HID.ConnectionState;

namespace IXSALIA.Journal.SUP3Communication
{
    public interface ICommunication
    {
        event HidDeviceConnectionStateEventHandler ConnectionStateChanged;

        void Connect();

        byte[] Read();

        void InitCommunication();

        void Write(IDeviceCommand command);

        void Disconnect();

        bool IsConnected();

        void WriteUpdateFrame(byte[] frame);
    }
}

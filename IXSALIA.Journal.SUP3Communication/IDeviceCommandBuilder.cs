/*
 * Turns an Opcode, plus either a byte array, a single byte or no parameter, into command bytes.
 */
using IXSALIA.Journal.SUP3Communication.Protocol;

namespace IXSALIA.Journal.SUP3Communication
{
    public interface IDeviceCommandBuilder
    {
        byte[] Build(Opcode opcode, byte[] parameter);

        byte[] Build(Opcode opcode, byte parameter);

        byte[] Build(Opcode opcode);
    }
}

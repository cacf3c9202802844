/*
 * On is 1 and Off is 0, although On is declared first.
 */
namespace IXSALIA.Journal.SUP3Communication.Protocol
{
    public enum ValueOnOff
    {
        On = 0x01,
        Off = 0x00
    }
}

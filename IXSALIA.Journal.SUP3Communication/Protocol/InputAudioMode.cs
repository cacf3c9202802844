/*
 * Input modes numbered 0 to 4 in declaration order.
 */
namespace IXSALIA.Journal.SUP3Communication.Protocol
{
    public enum InputAudioMode
    {
        AudioAnalog = 0,
        AudioDigital,
        Hz100,
        Khz1,
        Khz10
    }
}

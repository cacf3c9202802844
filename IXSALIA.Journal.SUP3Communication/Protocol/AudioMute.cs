/*
 * Mute settings from 0 for Off to 3 for Both.
 */
namespace IXSALIA.Journal.SUP3Communication.Protocol
{
    public enum AudioMute
    {
        Off = 0,
        Left,
        Right,
        Both
    }
}

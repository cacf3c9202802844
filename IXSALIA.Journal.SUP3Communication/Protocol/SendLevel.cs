/*
 * Gives bounds for the send level, from 88 to 118.
 */
namespace IXSALIA.Journal.SUP3Communication.Protocol
{
    public enum SendLevel
    {
        Min = 88,
        Max = 118
    }
}

/*
 * Gives bounds for the input level, from 0 to 100.
 */
namespace IXSALIA.Journal.SUP3Communication.Protocol
{
    public enum InputLevelValue
    {
        Min = 0,
        Max = 100
    }
}

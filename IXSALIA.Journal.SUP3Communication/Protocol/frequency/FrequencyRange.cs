/*
 * Gives frequency bounds from 8750 to 10800.
 */
namespace IXSALIA.Journal.SUP3Communication.Protocol.frequency
{
    public enum FrequencyRange
    {
        Min = 8750,
        Max = 10800
    }
}

/*
 * Gives deviation bounds of 0 to 9000 and default values for RDS, pilot and audio.
 */
namespace IXSALIA.Journal.SUP3Communication.Protocol
{
    public enum DeviationValue
    {
        Min = 0,
        Max = 9000
    }

    public enum DefaultDeviation
    {
        Rds = 200,
        Pilot = 675,
        /// <summary>
        /// The three defaults add up to 7700, which is within Max.
        /// </summary>
        Audio = 6825
    }
}

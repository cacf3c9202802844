/*
 * Numbers the three stored stations 1 to 3.
 */
namespace IXSALIA.Journal.SUP3Communication.Protocol
{
    public enum Station
    {
        Station1 = 1,
        Station2 = 2,
        Station3 = 3
    }
}

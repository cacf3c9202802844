/*
 * Pre-emphasis modes, declared in reverse order: Usa is 0 and Disabled is 2.
 */
namespace IXSALIA.Journal.SUP3Communication.Protocol.preEmphasis
{
    public enum PreEmphasisValue
    {
        Disabled = 2,
        EuAusJ = 1,
        Usa = 0
    }
}

/*
 * Names two reply codes: 250 as Ok and 255 as WrongError.
 */
namespace IXSALIA.Journal.SUP3Communication.Protocol
{
    public enum AnswerCode
    {
        Ok = 250,
        WrongError = 255
    }
}

/*
 * Parses the arguments into a new Options object and keeps the parser result only when it is a
 * failure.
 */
namespace IXSALIA.Journal.SUP3_ConsoleApplication
{
    using CommandLine;

    using IXSALIA.Journal.SUP3ConsoleApplication;

    public class ArgumentParser
    {
        public Options Parse(string[] args)
        {
            var options = new Options();

            if (args.Length > 0)
            {
                var parser = new Parser(settings => { });

                // The factory returns the same options object, so the parsed values land in it. A
                // successful result is not NotParsed, so it becomes null.
                options.LastParserState = parser.ParseArguments(() => options, args) as NotParsed<Options>;
            }

            return options;
        }
    }
}

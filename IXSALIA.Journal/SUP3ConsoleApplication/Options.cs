/*
 * Holds the command-line options for the RDS tool and decides whether to show help instead of
 * talking to the device. The parser fills the properties through their setters. TA and TP arrive
 * as text and are stored as nullable bools, so a flag that is left out stays null. LastParserState
 * is set by the caller after parsing and marks a failure; IsValid, IsHelpNeeded and GetUsage all
 * read it.
 */
namespace IXSALIA.Journal.SUP3ConsoleApplication
{
    using CommandLine;
    using CommandLine.Text;

    public class Options
    {
        [Option('d', "debug", Required = false, HelpText = "Enables debug mode.")]
        public bool Debug { get; set; }

        /// <summary>
        /// The parser's result is kept only when parsing fails, which is what IsValid relies on.
        /// </summary>
        public NotParsed<Options> LastParserState { get; set; }

        [Option("rdstext", Required = false, HelpText = "Sets the RDS-Text. 64 Characters are supported.")]
        public string RdsText { get; set; }

        [Option("ps1", Required = false, HelpText = "Sets the PS1. 8 Characters are supported.")]
        public string Ps1 { get; set; }

        [Option("ps2", Required = false, HelpText = "Sets the PS2. 8 Characters are supported.")]
        public string Ps2 { get; set; }

        [Option("pty", Required = false, HelpText = "Sets the program type. The values 0 to 31 are available.")]
        public int? Pty { get; set; }

        [Option('?', "help", HelpText = "Displays this help screen.")]
        public bool ShouldShowHelp { get; set; }

        #region Properties

        [Option("ta", Required = false, HelpText = "Sets the RDS TA flag to on or off. The values are true or false.")]
        public string TaAsString
        {
            get
            {
                // Gives "True" or "False" from bool.ToString, or null when the flag was not given.
                return Ta.HasValue ? Ta.ToString() : null;
            }

            set
            {
                // Any text other than true or false throws, which the parser reports as an error,
                // so the help is shown and nothing is sent.
                Ta = bool.Parse(value);
            }
        }

        public bool? Ta { get; private set; }

        [Option("tp", Required = false, HelpText = "Sets the RDS TP flag to on or off. The values are true or false.")]
        public string TpAsString
        {
            get
            {
                return Tp.HasValue ? Tp.ToString() : null;
            }

            set
            {
                // As with TA, unparsable text is a parse error.
                Tp = bool.Parse(value);
            }
        }

        public bool? Tp { get; private set; }

        public bool IsValid
        {
            get
            {
                // Also true when no parsing happened, as with an empty argument list.
                return LastParserState == null;
            }
        }
        #endregion

        public string GetUsage()
        {
            System.Console.WriteLine(ShouldShowHelp);
            // Without a failed result there are no errors to report, so an empty argument list is
            // parsed to get a result whose help lists the options.
            var result = this.LastParserState ?? new Parser().ParseArguments<Options>(new string[0]);
            // The errors handler puts any parse errors into the help text, and example => example
            // leaves the usage examples unchanged.
            return HelpText.AutoBuild(result, (HelpText current) => HelpText.DefaultParsingErrorsHandler(result, current), example => example);
        }

        public bool IsHelpNeeded()
        {
            var needHelp = !this.IsValid;

            // Having nothing to send and no debug mode also means help. With no arguments, every
            // value is null and Debug is false, so help is shown. With -d alone, the check passes
            // and the program connects without sending anything.
            needHelp = needHelp || (this.Ps1 == null && this.Ps2 == null && this.Pty == null && this.RdsText == null && this.Ta == null && this.Tp == null && !this.Debug);

            return needHelp || this.ShouldShowHelp;
        }
    }
}

/*
 * Entry point: parses the arguments, then either shows help or sends the settings to the device,
 * and in debug mode waits for a key before closing.
 */
namespace IXSALIA.Journal.SUP3_ConsoleApplication
{
    using System;

    using IXSALIA.Journal.SUP3ConsoleApplication;

    internal class Program
    {
        /// <summary>
        /// Help ends with exit code 0, a communication failure with exit code 1.
        /// </summary>
        private static void Main(string[] args)
        {
            var argumentParser = new ArgumentParser();

            var options = argumentParser.Parse(args);

            // Covers parse failures, an empty command line and --help.
            if (options.IsHelpNeeded())
            {
                Console.WriteLine(options.GetUsage());
                ShowMessageToExit();
                return;
            }

            try
            {
                var deviceCommunicator = new DeviceCommunicator();
                deviceCommunicator.SendToDevice(options);
            }
            catch
            {
                // Any exception from connecting or sending lands here.
                Console.Error.WriteLine("The communication with the device was not successful!");
                Environment.ExitCode = 1;
            }

            // Invalid options have already returned through the help branch, so here only Debug
            // decides whether to wait.
            if (options.IsValid && options.Debug)
            {
                ShowMessageToExit();
            }
        }

        private static void ShowMessageToExit()
        {
            var newline = Environment.NewLine;
            Console.WriteLine("{0}Press enter to exit", newline);
            // Blocks until a key is pressed so the console output stays readable.
            Console.ReadKey();
        }
    }
}

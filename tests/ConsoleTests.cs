using IXSALIA.Journal.SUP3_ConsoleApplication;
using IXSALIA.Journal.SUP3Communication.Protocol;
using IXSALIA.Journal.SUP3Communication.Protocol.rds;
using IXSALIA.Journal.SUP3ConsoleApplication;
using Xunit;

namespace IXSALIA.Journal.Tests
{
    [Collection("device")]
    public class ConsoleTests
    {
        private readonly StandIn standIn;

        public ConsoleTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Parses and sends as Program does when no help is needed.
        /// </summary>
        private static void Run(params string[] args)
        {
            var options = new ArgumentParser().Parse(args);
            // A misspelt option would turn into help here and fail the test at once rather than at
            // the read-back.
            Assert.False(options.IsHelpNeeded());
            new DeviceCommunicator().SendToDevice(options);
        }

        [Fact]
        public void OptionsReachTheDeviceEachOnlyWhenGiven()
        {
            Run("--rdstext", "Hello from the SUP3 console", "--ps1", "RADIO", "--ps2", "NEWS", "--pty", "10", "--ta", "true", "--tp", "false");
            using (var device = StandIn.Connected())
            {
                Assert.Equal("Hello from the SUP3 console", device.GetRdsText());
                Assert.Equal("RADIO\0\0\0", device.GetRdsPs1());
                Assert.Equal("NEWS\0\0\0\0", device.GetRdsPs2());
                Assert.Equal(RdsPtyValue.PopMusik, device.GetRdsPty());
                Assert.Equal(ValueOnOff.On, device.GetTa());
                Assert.Equal(ValueOnOff.Off, device.GetTp());

                // The second run names only PS1 and TA; the asserts below show that options left
                // out don't touch the values from the first run.
                Run("--ps1", "JAZZ", "--ta", "false");
                Assert.Equal("JAZZ\0\0\0\0", device.GetRdsPs1());
                Assert.Equal("NEWS\0\0\0\0", device.GetRdsPs2());
                Assert.Equal(ValueOnOff.Off, device.GetTa());
                Assert.Equal("Hello from the SUP3 console", device.GetRdsText());
                Assert.Equal(RdsPtyValue.PopMusik, device.GetRdsPty());
            }
        }

        [Fact]
        public void DebugAloneConnects()
        {
            // The log length is taken first, so only lines written after it count toward the wait.
            int from = this.standIn.LogLength;
            Run("-d");
            this.standIn.WaitForLog("connected", from);
        }

        [Fact]
        public void HelpIsShownForNoArgumentsHelpAndParseErrors()
        {
            var parser = new ArgumentParser();
            Assert.True(parser.Parse(new string[0]).IsHelpNeeded());
            Assert.True(parser.Parse(new[] { "--help" }).IsHelpNeeded());

            // Unlike the parse errors below, -? is valid and still needs help.
            var question = parser.Parse(new[] { "-?" });
            Assert.True(question.IsValid);
            Assert.True(question.IsHelpNeeded());
            Assert.Contains("--rdstext", question.GetUsage());

            // A non-numeric PTY and an unknown option both make the parse invalid and put an error
            // heading in the usage.
            foreach (var args in new[] { new[] { "--pty", "abc" }, new[] { "--ps1", "X", "--bogus" } })
            {
                var options = parser.Parse(args);
                Assert.False(options.IsValid);
                Assert.True(options.IsHelpNeeded());
                Assert.Contains("ERROR(S)", options.GetUsage());
            }
        }

        [Fact]
        public void UnreachableDeviceIsReported()
        {
            using (var process = StandIn.StartDotnet("SUP3_ConsoleApplication.dll", "--pty 3", StandIn.FreePort()))
            {
                // Standard error is read to the end before waiting, so a full pipe can't stall the
                // child process.
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Contains("The communication with the device was not successful!", error);
            }
        }
    }
}

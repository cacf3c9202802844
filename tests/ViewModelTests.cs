using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using IXSALIA.Journal.SUP3_Bediensoftware;
using IXSALIA.Journal.SUP3_Bediensoftware.Viewmodel;
using IXSALIA.Journal.SUP3Communication;
using IXSALIA.Journal.SUP3Communication.Protocol;
using IXSALIA.Journal.SUP3Communication.Protocol.preEmphasis;
using IXSALIA.Journal.SUP3Communication.Protocol.rds;
using Xunit;

namespace IXSALIA.Journal.Tests
{
    /// <summary>
    /// The WPF program's view model and firmware update, driven as its window drives them.
    /// </summary>
    [Collection("device")]
    public class ViewModelTests
    {
        private readonly StandIn standIn;

        public ViewModelTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// A view model whose device was found and read, as when the window opens.
        /// </summary>
        private static MainViewModel Open()
        {
            var read = new ManualResetEventSlim();
            var viewModel = new MainViewModel();
            // The first ChipVersion notification is taken as the end of the initial read. The
            // handler is attached only after the constructor returns, so a notification raised
            // earlier is missed and the assertion fails after 10 seconds.
            viewModel.PropertyChanged += (sender, e) => { if (e.PropertyName == "ChipVersion") read.Set(); };
            Assert.True(read.Wait(10000), "the initial read did not finish");
            return viewModel;
        }

        private static void Close(MainViewModel viewModel)
        {
            // Calls the window-closing handler directly, with a null sender and an uncancelled
            // CancelEventArgs.
            viewModel.OnWindowClosing(null, new CancelEventArgs());
        }

        [Fact]
        public void InitialReadShowsWhatTheDeviceHolds()
        {
            using (var device = StandIn.Connected())
            {
                // Written through a separate connection before the view model opens, so the
                // asserts show what its initial read picked up; 9880 is both station 2 and the
                // frequency, and station 2 is then expected as the selection.
                device.SetStation2(9880);
                device.SetFrequency(9880);
                device.SetPower(95);
                device.SetRdsPty(RdsPtyValue.Wetter);
                var viewModel = Open();
                Assert.True(viewModel.IsConnected);
                Assert.False(viewModel.InBootLoader);
                Assert.Equal(9880, viewModel.Frequency);
                Assert.Equal(Station.Station2, viewModel.SelectedStation);
                Assert.Equal(95, viewModel.Level);
                Assert.Equal(RdsPtyValue.Wetter, viewModel.SelectedRdsPtyValue);
                Assert.Equal(31, viewModel.RdsPtyValues.Count);
                Assert.Equal(device.GetRdsText(), viewModel.RdsText);
                // The total is compared with the sum of the three deviations read from the device
                // itself.
                Assert.Equal(device.GetAudioDeviation() + device.GetPilotDeviation() + device.GetRdsDeviation(), viewModel.DeviationTotal);
                Assert.Equal("2.3.20161024", viewModel.FirmwareVersion);
                Assert.Equal("B20", viewModel.ChipVersion);
                Close(viewModel);
            }
        }

        [Fact]
        public void FrequencyStepsByTenAndClampsAtTheBand()
        {
            var viewModel = Open();
            // Steps are 10 within 8750 to 10800: 9000 goes to 9010, 10795 stops at 10800 rather
            // than 10805, and 8755 stops at 8750, where a further decrease leaves it.
            viewModel.Frequency = 9000;
            viewModel.IncreaseFrequencyCommand.Execute(null);
            Assert.Equal(9010, viewModel.Frequency);
            viewModel.Frequency = 10795;
            viewModel.IncreaseFrequencyCommand.Execute(null);
            Assert.Equal(10800, viewModel.Frequency);
            viewModel.Frequency = 8755;
            viewModel.DecreaseFrequencyCommand.Execute(null);
            Assert.Equal(8750, viewModel.Frequency);
            viewModel.DecreaseFrequencyCommand.Execute(null);
            Assert.Equal(8750, viewModel.Frequency);
            // A fresh connection reads back the clamped value, showing it reached the device.
            using (var device = StandIn.Connected()) Assert.Equal(8750, device.GetFrequency());
            Close(viewModel);
        }

        [Fact]
        public void StationIsStoredAndSelected()
        {
            var viewModel = Open();
            // The station is chosen first, so SetStationCommand stores the current frequency under
            // Station3.
            viewModel.SelectedStation = Station.Station3;
            viewModel.Frequency = 9330;
            viewModel.SetStationCommand.Execute(null);
            Assert.Equal(9330, viewModel.Station3);

            // Selecting a station moves Frequency to that station's stored value.
            viewModel.SelectedStation = Station.Station1;
            Assert.Equal(viewModel.Station1, viewModel.Frequency);
            viewModel.SelectedStation = Station.Station3;
            Assert.Equal(9330, viewModel.Frequency);
            using (var device = StandIn.Connected()) Assert.Equal(9330, device.GetStation3());
            Close(viewModel);
        }

        [Fact]
        public void PowerStepsByOneWithinItsRange()
        {
            var viewModel = Open();
            // Level steps by one: 100 goes to 101, two decreases give 99, and at 118 an increase
            // leaves it unchanged.
            viewModel.Level = 100;
            viewModel.IncreasePowerCommand.Execute(null);
            Assert.Equal(101, viewModel.Level);
            viewModel.DecreasePowerCommand.Execute(null);
            viewModel.DecreasePowerCommand.Execute(null);
            Assert.Equal(99, viewModel.Level);
            viewModel.Level = 118;
            viewModel.IncreasePowerCommand.Execute(null);
            Assert.Equal(118, viewModel.Level);
            Close(viewModel);
        }

        [Fact]
        public void DeviationsStepAndTheirTotalIsCheckedAgainstTheLimit()
        {
            var viewModel = Open();
            // The defaults sum to 7700, within the limit; the steps below show them as audio 6825,
            // pilot 675 and so RDS 200.
            viewModel.SetDeviatioDefaultCommand.Execute(null);
            Assert.Equal(7700, viewModel.DeviationTotal);
            Assert.False(viewModel.DeviationOverLimt);

            // Audio +10 to 6835 makes 7710, which is over the limit, while 7700 was not.
            viewModel.IncreaseAudioDeviationCommand.Execute(null);
            Assert.Equal(6835, viewModel.AudioDeviation);
            Assert.Equal(7710, viewModel.DeviationTotal);
            Assert.True(viewModel.DeviationOverLimt);

            // Pilot −10 to 665 brings the total back to 7700 and clears the flag.
            viewModel.DecreasePilotDeviationCommand.Execute(null);
            Assert.Equal(665, viewModel.PilotDeviation);
            Assert.False(viewModel.DeviationOverLimt);

            // From 5, one decrease stops at 0; the following increase gives 10, as the device
            // reads back below.
            viewModel.RdsDeviation = 5;
            viewModel.DecreaseRdsDeviationCommand.Execute(null);
            Assert.Equal(0, viewModel.RdsDeviation);
            viewModel.IncreaseRdsDeviationCommand.Execute(null);
            viewModel.IncreasePilotDeviationCommand.Execute(null);
            viewModel.DecreaseAudioDeviationCommand.Execute(null);
            // 6825 + 675 + 10 = 7510 once the pilot and audio steps are undone.
            Assert.Equal(7510, viewModel.DeviationTotal);
            using (var device = StandIn.Connected())
            {
                Assert.Equal(6825, device.GetAudioDeviation());
                Assert.Equal(675, device.GetPilotDeviation());
                Assert.Equal(10, device.GetRdsDeviation());
            }
            // 9001 is refused and the previous audio value stays.
            viewModel.AudioDeviation = 9001;
            Assert.Equal(6825, viewModel.AudioDeviation);
            Close(viewModel);
        }

        [Fact]
        public void RdsIsSetReadBackAndSaved()
        {
            var viewModel = Open();
            viewModel.RdsPs1 = "RADIO";
            viewModel.RdsPs2 = "NEWS";
            viewModel.RdsText = "Now on air: the SUP3 control program";
            // Position taken before SetRds, so the wait below only matches lines written after it.
            int from = this.standIn.LogLength;
            viewModel.SetRdsCommand.Execute(null);
            Assert.Equal("Now on air: the SUP3 control program", viewModel.RdsText);
            // PS names come back padded with NUL to eight characters: RADIO has five plus three,
            // NEWS four plus four.
            Assert.Equal("RADIO\0\0\0", viewModel.RdsPs1);
            Assert.Equal("NEWS\0\0\0\0", viewModel.RdsPs2);
            viewModel.SaveRdsCommand.Execute(null);
            this.standIn.WaitForLog("FB 01 1C", from);
            Close(viewModel);
        }

        [Fact]
        public void ChoicesReachTheDeviceWithTheLibrarysValues()
        {
            var viewModel = Open();
            // Each property is set with no apply command, and a separate connection reads every
            // value back, so each setter must write to the device at once.
            viewModel.SelectedRdsPtyValue = RdsPtyValue.Jazz;
            viewModel.SelectedAudioMute = AudioMute.Right;
            viewModel.SelectedInputAudioMode = InputAudioMode.Khz1;
            viewModel.RdsState = ValueOnOff.Off;
            viewModel.TpState = ValueOnOff.On;
            viewModel.TaState = ValueOnOff.On;
            viewModel.RfState = ValueOnOff.Off;
            viewModel.StereoState = ValueOnOff.Off;
            viewModel.LimiterState = ValueOnOff.Off;
            viewModel.PreEmphasis = PreEmphasisValue.Disabled;
            using (var device = StandIn.Connected())
            {
                Assert.Equal(RdsPtyValue.Jazz, device.GetRdsPty());
                Assert.Equal(AudioMute.Right, device.GetMute());
                Assert.Equal(InputAudioMode.Khz1, device.GetInputMode());
                Assert.Equal(ValueOnOff.Off, device.GetRdsState());
                Assert.Equal(ValueOnOff.On, device.GetTp());
                Assert.Equal(ValueOnOff.On, device.GetTa());
                Assert.Equal(ValueOnOff.Off, device.GetRfState());
                Assert.Equal(ValueOnOff.Off, device.GetStereo());
                Assert.Equal(ValueOnOff.Off, device.GetLimiterState());
                Assert.Equal(PreEmphasisValue.Disabled, device.GetPreemphasis());
            }
            Close(viewModel);
        }

        [Fact]
        public void UpdateValuesRereadsTheDevice()
        {
            var viewModel = Open();
            using (var device = StandIn.Connected())
            {
                // Changed through another connection; the view model shows the new values only
                // after UpdateValuesCommand rereads them.
                device.SetFrequency(9770);
                device.SetPower(110);
            }
            viewModel.UpdateValuesCommand.Execute(null);
            Assert.Equal(9770, viewModel.Frequency);
            Assert.Equal(110, viewModel.Level);
            Close(viewModel);
        }

        [Fact]
        public void ClosingTheWindowDisconnects()
        {
            var viewModel = Open();
            int from = this.standIn.LogLength;
            Close(viewModel);
            Assert.False(viewModel.IsConnected);
            this.standIn.WaitForLog("disconnected", from);
        }

        /// <summary>
        /// A hex firmware file of two chunks: 70 bytes and 4 bytes, each after its two-byte length.
        /// </summary>
        private static string FirmwareFile()
        {
            string path = Path.GetTempFileName();
            // 0046 is the hex length 70, followed by the bytes 00 to 45 as two hex digits each;
            // 0004 then prefixes four bytes.
            string first = "0046" + string.Concat(Enumerable.Range(0, 70).Select(i => i.ToString("X2")));
            File.WriteAllText(path, first + "0004" + "DEADBEEF");
            return path;
        }

        private static Exception RunUpdate(ISUP3 device, out FirmwareUpdateWorker worker)
        {
            var done = new ManualResetEventSlim();
            string file = FirmwareFile();
            worker = new FirmwareUpdateWorker(device, file);
            // The worker's outcome is read from ExceptionDuringExecution after completion rather
            // than caught here; the unreachable-device test shows completion is still signalled
            // when the update fails.
            worker.RunWorkerCompleted += (sender, e) => done.Set();
            worker.RunWorkerAsync();
            Assert.True(done.Wait(60000), "the firmware update did not end");
            // Deleted only after the worker has finished with it.
            File.Delete(file);
            return worker.ExceptionDuringExecution;
        }

        [Fact]
        public void FirmwareUpdateSendsTheImageAndTheDeviceRestarts()
        {
            using (var device = StandIn.Connected())
            {
                int from = this.standIn.LogLength;
                FirmwareUpdateWorker worker;
                Assert.Null(RunUpdate(device, out worker));
                Assert.True(worker.WasSuccessful);
                // 78 is the whole file as bytes: 2 + 70 for the first chunk and 2 + 4 for the
                // second, length fields included.
                this.standIn.WaitForLog("firmware image of 78 bytes", from);
                // After the update the device is no longer in the boot loader.
                Assert.False(device.InBootLoaderStatus());
            }
        }

        [Fact]
        public void FirmwareUpdateFailsWhenTheDeviceIsGone()
        {
            using (var device = StandIn.Unreachable())
            {
                FirmwareUpdateWorker worker;
                // With no listener, the failure surfaces as an IOException or a subclass of it,
                // and WasSuccessful stays false.
                Assert.IsAssignableFrom<IOException>(RunUpdate(device, out worker));
                Assert.False(worker.WasSuccessful);
            }
        }

        [Fact]
        public void EveryBindingOfTheViewsNamesAViewModelMember()
        {
            // The views are read as source from the program's project folder, four levels above
            // the test output folder.
            string folder = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "IXSALIA.Journal.SUP3_Bediensoftware");
            foreach (string view in new[] { "MainWindow.xaml", "ProgressBar.xaml" })
            {
                string xaml = File.ReadAllText(Path.Combine(folder, view));
                // Matches {Binding Name followed by a comma or brace, or Binding Path="Name"; each
                // match fills one group, so concatenating them gives the name, e.g. {Binding
                // Frequency} gives Frequency, while dotted paths or an unquoted Path= do not
                // match.
                var paths = Regex.Matches(xaml, @"\{Binding (\w+)(?=[,}])|Binding Path=""(\w+)""").Select(m => m.Groups[1].Value + m.Groups[2].Value).ToList();
                // Fails if the pattern matches nothing, which would otherwise let the loop pass
                // vacuously.
                Assert.NotEmpty(paths);
                foreach (string path in paths)
                {
                    // GetProperty finds public properties by exact, case-sensitive name, so each
                    // bound command or value must exist on MainViewModel under that name.
                    Assert.True(typeof(MainViewModel).GetProperty(path) != null, view + " binds " + path);
                }
            }
        }
    }
}

/*
 * Keeps a WPF view in step with a SUP3 device over USB HID. Each settable property stores its
 * value and raises PropertyChanged, and device settings are also written to the device at once. A
 * connection-state handler reads the bootloader flag and, outside the bootloader, loads every
 * setting through GetInitialValues. That load goes through the same setters, so most loaded values
 * are written straight back to the device. The internal step methods at the end write a new value
 * to the device and then read it back, so the view shows what the device holds. The firmware
 * update path detaches the connection handler while its worker runs and attaches it again when the
 * worker completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using IXSALIA.Journal.SUP3_Bediensoftware;
using IXSALIA.Journal.SUP3_Bediensoftware.Command;
using IXSALIA.Journal.SUP3Communication;
using IXSALIA.Journal.SUP3Communication.Protocol;
using IXSALIA.Journal.SUP3Communication.Protocol.frequency;
using IXSALIA.Journal.SUP3Communication.Protocol.preEmphasis;
using IXSALIA.Journal.SUP3Communication.Protocol.rds;
using IXSALIA.Library.USB.HID;
using IXSALIA.Library.USB.HID.ConnectionState;
using Microsoft.Win32;

namespace IXSALIA.Journal.SUP3_Bediensoftware.Viewmodel
{
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The single device link for this view model: every device read and write in this class
        /// goes through it, and its ConnectionStateChanged event drives connect and disconnect
        /// handling. The field initializer runs before the constructor body, so the object already
        /// exists when the constructor subscribes.
        /// </summary>
        private ISUP3 sup = new SUP3();

        private int frequency;
        private int level;
        private int audioDeviation;
        /// <summary>
        /// Set only by the DeviationTotal setter: true when the summed deviation is above 7700.
        /// </summary>
        private bool deviationOverLimt;
        private int pilotDeviation;
        private int rdsDeviation;
        /// <summary>
        /// Cached sum of pilot, RDS and audio deviation. It is always computed from the three
        /// fields and never read from the device.
        /// </summary>
        private int deviationTotal;
        private string rdsPs1;
        private string rdsPs2;
        private string rdsText;
        private ValueOnOff rfState;
        private ValueOnOff stereoState;
        private bool isConnected;
        private bool inBootLoader;
        private ValueOnOff limiterState;
        private ValueOnOff tpState;
        private ValueOnOff taState;
        private ValueOnOff rdsState;
        /// <summary>
        /// Written by the setter but never returned: the FirmwareVersion getter queries the device
        /// instead, and ChipVersion below works the same way.
        /// </summary>
        private string firmwareVersion;
        private string chipVersion;
        private PreEmphasisValue preEmphasis;
        private AudioMute selectedAudioMute;
        /// <summary>
        /// Backs InputAudioMode. GetInitialValues fills selectedInputAudioMode, not this field.
        /// </summary>
        private InputAudioMode inputAudioMode;
        /// <summary>
        /// The selected preset slot. SetStation stores the current frequency into this slot, and
        /// GetInitialValues chooses it by comparing presets with the current frequency.
        /// </summary>
        private Station selectedStation;
        private InputAudioMode selectedInputAudioMode;
        /// <summary>
        /// Cached preset frequencies. GetInitialValues compares them with the current frequency to
        /// pick SelectedStation.
        /// </summary>
        private int station1;
        private int station2;
        private int station3;
        /// <summary>
        /// Firmware update percentage, written from the update worker's ProgressChanged handler.
        /// </summary>
        private int progress;
        /// <summary>
        /// Filled with all members of the RdsPtyValue enum on each GetInitialValues call.
        /// </summary>
        private IList<RdsPtyValue> rdsPtyValues;
        private RdsPtyValue selectedRdsPtyValue;

        /// <summary>
        /// Command fields exposed through the properties below. InitCommands creates every one of
        /// them with this view model as its target.
        /// </summary>
        private ICommand firmwareUpdaterCommand;
        private ICommand updateValuesCommand;
        private ICommand aboutCommand;
        private ICommand saveRdsCommand;

        private ICommand decreaseFrequencyCommand;
        private ICommand increaseFrequencyCommand;
        private ICommand increaseAudioDeviationCommand;
        private ICommand decreaseAudioDeviationCommand;
        private ICommand increasePilotDeviationCommand;
        private ICommand decreasePilotDeviationCommand;
        private ICommand increaseRdsDeviationCommand;
        private ICommand decreaseRdsDeviationCommand;
        private ICommand decreasePowerCommand;
        private ICommand increasePowerCommand;
        private ICommand setRdsCommand;
        private ICommand setStationCommand;
        private ICommand setDeviatioDefaultCommand;

        /// <summary>
        /// Constructor registers for connection state changes and initializes the commands.
        /// </summary>
        public MainViewModel()
        {
            // After this subscription, every connect or disconnect reported by the device link
            // updates IsConnected and InBootLoader. When connected outside the bootloader, it also
            // reloads all settings. FirmwareUpdater removes this same handler and adds it again
            // around an update.
            this.sup.ConnectionStateChanged += new HidDeviceConnectionStateEventHandler(this.hidDevice_ConnectionStateChanged);
            this.InitCommands();
        }

        /// <summary>
        /// A connect sets IsConnected before any device access, so the view reflects the connection
        /// even while the reads below run. A disconnect clears both flags and touches the device
        /// not at all.
        /// </summary>
        private void hidDevice_ConnectionStateChanged(object sender, HidDeviceConnectionStateEventArgs e)
        {
            if (e.IsConnected)
            {
                this.IsConnected = true;
                try
                {
                    // The bootloader state is read first. In the bootloader no settings are read.
                    // Any exception while reading clears IsConnected, so the view does not show
                    // stale values as those of a connected device.
                    this.InBootLoader = sup.InBootLoaderStatus();                    
                    // Tests the field that the InBootLoader setter has just written, so the result
                    // of InBootLoaderStatus decides whether settings are read.
                    if (!this.inBootLoader)
                    {
                        this.GetInitialValues();
                    }
                }
                catch
                {
                    // The catch takes every exception type, not only IOException. Values that
                    // GetInitialValues read before the failing call stay in their properties.
                    this.IsConnected = false;
                }
            }
            else
            {
                this.IsConnected = false;
                // Resets the bootloader flag so the view does not keep showing bootloader state
                // after the device is gone.
                this.InBootLoader = false;
            }
        }
        
        /// <summary>
        /// Reads all device settings and writes it to the ViewModel.
        /// </summary>
        private void GetInitialValues() 
        {
            // Each value goes through its public setter. Besides raising PropertyChanged, setters
            // such as Frequency, PreEmphasis, Level and the deviations send the value just read
            // back to the device.
            this.Frequency = this.sup.GetFrequency();
            this.PreEmphasis = this.sup.GetPreemphasis();
            this.Level = this.sup.GetPower();
            this.AudioDeviation = this.sup.GetAudioDeviation();
            this.PilotDeviation = this.sup.GetPilotDeviation();
            this.RdsDeviation = this.sup.GetRdsDeviation();
            // The three deviation setters already recompute the total. This assignment only
            // triggers one more recompute, because the DeviationTotal setter ignores the assigned
            // value and sums the fields itself.
            this.DeviationTotal = this.pilotDeviation + this.rdsDeviation + this.audioDeviation;
            this.RdsPs1 = this.sup.GetRdsPs1();
            this.RdsPs2 = this.sup.GetRdsPs2();
            this.RdsText = this.sup.GetRdsText();
            this.RfState = this.sup.GetRfState();
            this.StereoState = this.sup.GetStereo();
            this.LimiterState = this.sup.GetLimiterState();
            this.TpState = this.sup.GetTp();
            this.TaState = this.sup.GetTa();
            // The presets must be loaded before the comparison below, which uses these cached
            // values.
            this.Station1 = this.sup.GetStation1();
            this.Station2 = this.sup.GetStation2();
            this.Station3 = this.sup.GetStation3();
            // Picks the first preset equal to the current frequency, checked in order 1, 2, 3. For
            // example, frequency 9800 with Station1 9500 and Station2 9800 selects Station2. If
            // none matches, SelectedStation keeps its previous value. A match runs the
            // SelectedStation setter, which writes that preset's frequency to the device and sets
            // Frequency again.
            if(this.Frequency == this.Station1) 
            {
                this.SelectedStation = Station.Station1;
            }else if(this.Frequency == this.Station2) 
            {
                this.SelectedStation = Station.Station2;
            }else if(this.Frequency == this.Station3) 
            {
                this.SelectedStation = Station.Station3;
            }
            this.RdsState = this.sup.GetRdsState();
            // The SelectedAudioMute and SelectedInputAudioMode setters forward a value to the
            // device only for the enum members they list.
            this.SelectedAudioMute = this.sup.GetMute();
            this.SelectedInputAudioMode = this.sup.GetInputMode();
            // The PTY setter only acts when the value differs from the cached one. A reload with
            // an unchanged PTY therefore raises no notification and sends nothing.
            this.SelectedRdsPtyValue = this.sup.GetRdsPty();
            // Enum.GetValues returns an array of the enum's element type, and that array type is
            // what lets the cast to IList<RdsPtyValue> succeed.
            this.RdsPtyValues = (IList<RdsPtyValue>) Enum.GetValues(typeof(RdsPtyValue));
            // These two setters only store and notify. The view gets the actual strings from the
            // getters, which ask the device on every read.
            this.FirmwareVersion = this.sup.GetFirmwareVersion();
            this.ChipVersion = this.sup.GetChipVersion();
        }

        /// <summary>
        /// Links commands with views.
        /// </summary>
        private void InitCommands()
        {
            // Each command object receives this view model. The command properties below return
            // these same instances until one is replaced.
            this.setRdsCommand = new SetRdsCommand(this);
            this.saveRdsCommand = new SaveRdsCommand(this);
            this.decreaseFrequencyCommand = new DecreaseFrequencyCommand(this);
            this.increaseFrequencyCommand = new IncreaseFrequencyCommand(this);
            this.decreasePowerCommand = new DecreasePowerCommand(this);
            this.increasePowerCommand = new IncreasePowerCommand(this);
            this.decreaseAudioDeviationCommand = new DecreaseAudioDeviationCommand(this);
            this.increaseAudioDeviationCommand = new IncreaseAudioDeviationCommand(this);
            this.decreasePilotDeviationCommand = new DecreasePilotDeviationCommand(this);
            this.increasePilotDeviationCommand = new IncreasePilotDeviationCommand(this);
            this.decreaseRdsDeviationCommand = new DecreaseRdsDeviationCommand(this);
            this.increaseRdsDeviationCommand = new IncreaseRdsDeviationCommand(this);
            this.setDeviatioDefaultCommand = new SetDeviatioDefaultCommand(this);
            this.firmwareUpdaterCommand = new FirmwareUpdateCommand(this);
            this.setStationCommand = new SetStationCommand(this);
            this.aboutCommand = new AboutCommand(this);
            this.updateValuesCommand = new UpdateValuesCommand(this);

        }
        
        /// <summary>
        /// Get/Set for the current Frequency. Send it to the device.
        /// </summary>
        public int Frequency
        {
            get
            {
                return this.frequency;
            }
            set
            {
                // The field and the notification come before the device write, so if SetFrequency
                // throws, the new value is already held by the view model.
                this.frequency = value;
                this.NotifyPropertyChanged("Frequency");
                // No range check here. DecreaseFrequency and IncreaseFrequency do their own
                // clamping to FrequencyRange before they write to the device.
                this.sup.SetFrequency(value);
            }
        }

        /// <summary>
        /// Get/Set for the current Level. Send it to the device.
        /// </summary>
        public int Level
        {
            get
            {
                return this.level;
            }
            set
            {
                this.level = value;
                this.NotifyPropertyChanged("Level");
                // No range check here. IncreasePower and DecreasePower step by 1 without clamping
                // and then read the device's value back through updatePower.
                this.sup.SetPower(value);
            }
        }

        /// <summary>
        /// Get/Set for the current Audio Deviation. Send it to the device.
        /// </summary>
        public int AudioDeviation
        {
            get
            {
                return this.audioDeviation;
            }
            set
            {
                // Values outside DeviationValue.Min..Max are ignored: no field change, no
                // notification, no device write, no new total. For example, assigning Max + 1
                // leaves the previous audio deviation in place.
                if (value <= (int)DeviationValue.Max && value >= (int)DeviationValue.Min)
                {
                    this.audioDeviation = value;
                    this.NotifyPropertyChanged("AudioDeviation");
                    this.sup.SetAudioDeviation(value);
                    // Recomputes the total after every accepted change, so DeviationOverLimt
                    // follows at once.
                    this.DeviationTotal = this.pilotDeviation + this.rdsDeviation + this.audioDeviation;
                }
            }
        }

        /// <summary>
        /// Warning flag for the view, set only by the DeviationTotal setter. Assigning it touches
        /// neither the device nor the total.
        /// </summary>
        public bool DeviationOverLimt
        {
            get
            {

                return this.deviationOverLimt;
            }
            set
            {
                this.deviationOverLimt = value;
                this.NotifyPropertyChanged("DeviationOverLimt");
            }
        }
        /// <summary>
        /// Get/Set for the current Pilot Deviation. Send it to the device.
        /// </summary>
        public int PilotDeviation
        {
            get
            {
                return this.pilotDeviation;
            }
            set
            {
                // Same range rule as AudioDeviation: out-of-range values change nothing.
                if (value <= (int)DeviationValue.Max && value >= (int)DeviationValue.Min)
                {
                    this.pilotDeviation = value;
                    this.NotifyPropertyChanged("PilotDeviation");
                    this.sup.SetPilotDeviation(value);
                    this.DeviationTotal = this.pilotDeviation + this.rdsDeviation + this.audioDeviation;
                }
            }
        }

        /// <summary>
        /// Get/Set for the current RDS Deviation. Send it to the device.
        /// </summary>
        public int RdsDeviation
        {
            get
            {
                return this.rdsDeviation;
            }
            set
            {
                // Same range rule as AudioDeviation. The total is refreshed only when the value is
                // accepted.
                if (value <= (int)DeviationValue.Max && value >= (int)DeviationValue.Min)
                {
                    this.rdsDeviation = value;
                    this.NotifyPropertyChanged("RdsDeviation");
                    this.sup.SetRdsDeviation(value);
                    this.DeviationTotal = this.pilotDeviation + this.rdsDeviation + this.audioDeviation;
                }
            }
        }

        /// <summary>
        /// Sum of the three deviations, with an over-limit flag. The setter ignores the value
        /// passed in and sums the cached fields, so any assignment, whatever its value, is simply a
        /// recompute.
        /// </summary>
        public int DeviationTotal
        {
            get
            {
                return this.deviationTotal;
            }
            set
            {
                // Example: audio 7000, pilot 500 and RDS 300 give 7800, which is above 7700 and
                // sets DeviationOverLimt. A total of exactly 7700 leaves it false.
                this.deviationTotal = this.pilotDeviation + this.rdsDeviation + this.audioDeviation;
               
                if (this.deviationTotal > 7700)
                {
                    DeviationOverLimt = true;
                }
                else
                {
                    DeviationOverLimt = false;
                }
                // The flag is updated before DeviationTotal is notified, so a view reacting to the
                // total already sees the matching flag.
                NotifyPropertyChanged("DeviationTotal");
            }
        }

        /// <summary>
        /// Get/Set for RDS PS1. Bound to UI view.
        /// </summary>
        public string RdsPs1
        {
            get
            {
                return this.rdsPs1;
            }
            set
            {
                // Only cached here. Nothing reaches the device until SetRds sends both PS strings
                // and the text together.
                this.rdsPs1 = value;
                this.NotifyPropertyChanged("RdsPs1");
            }
        }

        /// <summary>
        /// Get/Set for RDS PS2. Bound to UI view.
        /// </summary>
        public string RdsPs2
        {
            get
            {
                return this.rdsPs2;
            }
            set
            {
                this.rdsPs2 = value;
                this.NotifyPropertyChanged("RdsPs2");
            }
        }

        /// <summary>
        /// Get/Set for RDS Text. Bound to UI view.
        /// </summary>
        public string RdsText
        {
            get
            {
                return this.rdsText;
            }
            set
            {
                // Cache only, like the PS strings. SetRds sends it and replaces it with the text
                // read back from the device.
                this.rdsText = value;
                this.NotifyPropertyChanged("RdsText");
            }
        }

        /// <summary>
        /// Get/Set for RF state. Bound to UI view.
        /// </summary>
        public ValueOnOff RfState
        {
            get
            {
                return this.rfState;
            }
            set
            {
                this.rfState = value;
                this.NotifyPropertyChanged("RfState");
                // Every assignment writes the RF state to the device, including the one made while
                // loading in GetInitialValues.
                this.sup.SetRfState(value);
            }
        }

        /// <summary>
        /// Get/Set for stereo state. Bound to UI view.
        /// </summary>
        public ValueOnOff StereoState
        {
            get
            {
                return this.stereoState;
            }
            set
            {
                this.stereoState = value;
                this.NotifyPropertyChanged("StereoState");
                // Every assignment writes the stereo state to the device.
                this.sup.SetStereo(value);
            }
        }

        /// <summary>
        /// Get/Set IsConnected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this.isConnected;
            }
            set
            {
                // View state only, never sent to the device. It is set by the connection handler
                // and cleared when reads fail there or in FirmwareUpdater.
                this.isConnected = value;
                this.NotifyPropertyChanged("IsConnected");
            }
        }

        /// <summary>
        /// Get/Set InBootLoader
        /// </summary>
        public bool InBootLoader
        {
            get
            {
                return this.inBootLoader;
            }
            set
            {
                // Holds the result of InBootLoaderStatus. The connection handler reads this field
                // to decide whether settings are loaded.
                this.inBootLoader = value;
                this.NotifyPropertyChanged("InBootLoader");
            }
        }

        /// <summary>
        /// Get/Set for limiter state. Bound to UI view.
        /// </summary>
        public ValueOnOff LimiterState
        {
            get
            {
                return this.limiterState;
            }
            set
            {
                this.limiterState = value;
                this.NotifyPropertyChanged("LimiterState");
                // Every assignment writes the limiter state to the device.
                this.sup.SetLimiterState(value);
            }
        }

        /// <summary>
        /// Get/Set for TP state. Bound to UI view.
        /// </summary>
        public ValueOnOff TpState
        {
            get
            {
                return this.tpState;
            }
            set
            {
                this.tpState = value;
                this.NotifyPropertyChanged("TpState");
                // Every assignment writes the TP flag to the device.
                this.sup.SetTp(value);
            }
        }

        /// <summary>
        /// Get/Set for TA state. Bound to UI view.
        /// </summary>
        public ValueOnOff TaState
        {
            get
            {
                return this.taState;
            }
            set
            {
                this.taState = value;
                this.NotifyPropertyChanged("TaState");
                // Every assignment writes the TA flag to the device.
                this.sup.SetTa(value);
            }
        }
        
        /// <summary>
        /// Get/Set for RDS state. Bound to UI view.
        /// </summary>
        public ValueOnOff RdsState
        {
            get
            {
                return this.rdsState;
            }
            set
            {
                this.rdsState = value;
                this.NotifyPropertyChanged("RdsState");
                // Every assignment writes the RDS on/off state to the device.
                this.sup.SetRdsState(value);
            }
        }

        /// <summary>
        /// Get/Set for firmware version. Bound to UI view.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                // Reads from the device on every get instead of returning firmwareVersion, so each
                // read by the view or by About is a device request.
                return this.sup.GetFirmwareVersion();
            }         
            set
            {
                // The getter never uses this field. The effect that matters is the notification,
                // which makes the view read the getter again.
                this.firmwareVersion = value;
                this.NotifyPropertyChanged("FirmwareVersion");
            }
        }

        /// <summary>
        /// Get/Set for chip version. Bound to UI view.
        /// </summary>
        public string ChipVersion
        {
            get
            {
                // Like FirmwareVersion, every get is a device request and chipVersion is never
                // returned.
                return this.sup.GetChipVersion();
            }
            set
            {
                this.chipVersion = value;
                this.NotifyPropertyChanged("ChipVersion");
            }
        }

        /// <summary>
        /// Get/Set pre emphasis. Send it to the device.
        /// </summary>
        public PreEmphasisValue PreEmphasis
        {
            get
            {
                return this.preEmphasis;
            }
            set
            {
                this.preEmphasis = value;
                this.NotifyPropertyChanged("PreEmphasis");
                // Every assignment writes the pre-emphasis setting to the device.
                this.sup.SetPreemphasis(value);
            }
        }
        
        /// <summary>
        /// Get/Set for selected audio mute. Bound to UI view.
        /// </summary>
        public AudioMute SelectedAudioMute
        {
            get
            {
                return this.selectedAudioMute;
            }
            set
            {
                this.selectedAudioMute = value;
                this.NotifyPropertyChanged("SelectedAudioMute");
                // Only the four listed members are sent. Any other value is stored and notified
                // but not written to the device.
                if (this.selectedAudioMute.Equals(AudioMute.Off))
                {
                    this.sup.SetMute(AudioMute.Off);
                }
                else if (this.selectedAudioMute.Equals(AudioMute.Left))
                {
                    this.sup.SetMute(AudioMute.Left);
                }
                else if (this.selectedAudioMute.Equals(AudioMute.Right))
                {
                    this.sup.SetMute(AudioMute.Right);
                }
                else if (this.selectedAudioMute.Equals(AudioMute.Both))
                {
                    this.sup.SetMute(AudioMute.Both);
                }
            }
        }

        /// <summary>
        /// Sends the mode to the device like SelectedInputAudioMode does, but uses its own field.
        /// GetInitialValues does not refresh it from the device.
        /// </summary>
        public InputAudioMode InputAudioMode
        {
            get
            {
                return this.inputAudioMode;
            }
            set
            {
                this.inputAudioMode = value;
                this.NotifyPropertyChanged("InputAudioMode");
                this.sup.SetInputMode(value);
            }
        }

        /// <summary>
        /// Get/Set for selected station. Bound to UI view.
        /// </summary>
        public Station SelectedStation
        {
            get
            {
                return this.selectedStation;
            }
            set
            {
                this.selectedStation = value;
                this.NotifyPropertyChanged("SelectedStation");
                // Selecting a preset tunes to it, taking the frequency from the device's stored
                // preset rather than the cached Station fields. The preset is read from the device
                // twice, and the frequency is written twice: once directly, and once through the
                // Frequency setter, which also updates the view.
                if (this.selectedStation.Equals(Station.Station3))
                {
                    this.sup.SetFrequency(this.sup.GetStation3());
                    this.Frequency = this.sup.GetStation3();
                }
                else if (this.selectedStation.Equals(Station.Station2))
                {
                    this.sup.SetFrequency(this.sup.GetStation2());
                    this.Frequency = this.sup.GetStation2();
                }
                else if (this.selectedStation.Equals(Station.Station1))
                {
                    this.sup.SetFrequency(this.sup.GetStation1());
                    this.Frequency = this.sup.GetStation1();
                }
            }
        }

        /// <summary>
        /// Get/Set for selected input audio mode. Bound to UI view.
        /// </summary>
        public InputAudioMode SelectedInputAudioMode
        {
            get
            {
                return this.selectedInputAudioMode;
            }
            set
            {
                this.selectedInputAudioMode = value;
                this.NotifyPropertyChanged("SelectedInputAudioMode");
                // Only the five listed modes are forwarded to the device. Any other value is
                // stored and notified only.
                if (this.selectedInputAudioMode.Equals(InputAudioMode.AudioAnalog))
                {
                    this.sup.SetInputMode(InputAudioMode.AudioAnalog);
                }
                else if (this.selectedInputAudioMode.Equals(InputAudioMode.AudioDigital))
                {
                    this.sup.SetInputMode(InputAudioMode.AudioDigital);
                }
                else if (this.selectedInputAudioMode.Equals(InputAudioMode.Hz100))
                {
                    this.sup.SetInputMode(InputAudioMode.Hz100);
                }
                else if (this.selectedInputAudioMode.Equals(InputAudioMode.Khz1))
                {
                    this.sup.SetInputMode(InputAudioMode.Khz1);
                }
                else if (this.selectedInputAudioMode.Equals(InputAudioMode.Khz10))
                {
                    this.sup.SetInputMode(InputAudioMode.Khz10);
                }
            }
        }

        /// <summary>
        /// Get/Set for station 1. Bound to UI view.
        /// </summary>
        public int Station1
        {
            get
            {
                return this.station1;
            }
            set
            {
                // Cache only. Storing a preset on the device is done by SetStation, which then
                // reloads this value from the device.
                this.station1 = value;
                this.NotifyPropertyChanged("Station1");
            }
        }

        /// <summary>
        /// Get/Set for station 2. Bound to UI view.
        /// </summary>
        public int Station2
        {
            get
            {
                return this.station2;
            }
            set
            {
                this.station2 = value;
                this.NotifyPropertyChanged("Station2");
            }
        }

        /// <summary>
        /// Get/Set for station 3. Bound to UI view.
        /// </summary>
        public int Station3
        {
            get
            {
                return this.station3;
            }
            set
            {
                this.station3 = value;
                this.NotifyPropertyChanged("Station3");
            }
        }

        public int Progress
        {
            get
            {
                return this.progress;
            }
            set
            {
                // Written from the update worker's ProgressChanged handler. The ProgressBar dialog
                // is given this view model.
                this.progress = value;
                this.NotifyPropertyChanged("Progress");
            }
        }
        /// <summary>
        /// Get/Set for RDS PTY list. Bound to UI view.
        /// </summary>
        public IList<RdsPtyValue> RdsPtyValues
        {
            get
            {
                return this.rdsPtyValues;
            }
            set
            {
                // Notifies only when a different list instance is assigned.
                if (this.rdsPtyValues != value)
                {
                    this.rdsPtyValues = value;
                    this.NotifyPropertyChanged("RdsPtyValues");
                }
            }
        }

        /// <summary>
        /// Get/Set for selected RDS PTY. Bound to UI view.
        /// </summary>
        public RdsPtyValue SelectedRdsPtyValue
        {
            get
            {
                return this.selectedRdsPtyValue;
            }
            set
            {
                // Because of the equality check, assigning the current PTY again sends nothing to
                // the device.
                if (this.selectedRdsPtyValue != value)
                {
                    this.selectedRdsPtyValue = value;
                    this.NotifyPropertyChanged("SelectedRdsPtyValue");
                    this.sup.SetRdsPty(this.selectedRdsPtyValue);
                }
            }
        }

        /// <summary>
        /// Get/Set for firmware update command. Bound to UI view.
        /// </summary>
        public ICommand FirmwareUpdaterCommand
        {
            get
            {
                return this.firmwareUpdaterCommand;
            }
            set
            {
                // Assigning a new command replaces the instance from InitCommands and notifies the
                // view, so its binding picks up the new command. The other command properties
                // below behave the same way.
                this.firmwareUpdaterCommand = value;
                this.NotifyPropertyChanged("FirmwareUpdaterCommand");
            }
        }

        /// <summary>
        /// Get/Set for initial value update command. Bound to UI view.
        /// </summary>
        public ICommand UpdateValuesCommand
        {
            get
            {
                return this.updateValuesCommand;
            }
            set
            {
                this.updateValuesCommand = value;
                this.NotifyPropertyChanged("UpdateValuesCommand");
            }
        }

        /// <summary>
        /// Get/Set for about command. Bound to UI view.
        /// </summary>
        public ICommand AboutCommand
        {
            get
            {
                return this.aboutCommand;
            }
            set
            {
                this.aboutCommand = value;
                this.NotifyPropertyChanged("AboutCommand");
            }
        }

        /// <summary>
        /// Get/Set for save RDS command. Bound to UI view.
        /// </summary>
        public ICommand SaveRdsCommand
        {
            get
            {
                return this.saveRdsCommand;
            }
            set
            {
                this.saveRdsCommand = value;
                this.NotifyPropertyChanged("SaveRdsCommand");
            }
        }

        /// <summary>
        /// Get/Set for decrease frequency command. Bound to UI view.
        /// </summary>
        public ICommand DecreaseFrequencyCommand
        {
            get
            {
                return this.decreaseFrequencyCommand;
            }
            set
            {
                this.decreaseFrequencyCommand = value;
                this.NotifyPropertyChanged("DecreaseFrequencyCommand");
            }
        }

        /// <summary>
        /// Get/Set for increase frequency command. Bound to UI view.
        /// </summary>
        public ICommand IncreaseFrequencyCommand
        {
            get
            {
                return this.increaseFrequencyCommand;
            }
            set
            {
                this.increaseFrequencyCommand = value;
                this.NotifyPropertyChanged("IncreaseFrequencyCommand");
            }
        }

        /// <summary>
        /// Get/Set for increase audio deviation command. Bound to UI view.
        /// </summary> 
        public ICommand IncreaseAudioDeviationCommand
        {
            get
            {
                return this.increaseAudioDeviationCommand;
            }
            set
            {
                this.increaseAudioDeviationCommand = value;
                this.NotifyPropertyChanged("IncreaseAudioDeviationCommand");
            }
        }

        /// <summary>
        /// Get/Set for decrease audio deviation command. Bound to UI view.
        /// </summary> 
        public ICommand DecreaseAudioDeviationCommand
        {
            get
            {
                return this.decreaseAudioDeviationCommand;
            }
            set
            {
                this.decreaseAudioDeviationCommand = value;
                this.NotifyPropertyChanged("DecreaseAudioDeviationCommand");
            }
        }


        /// <summary>
        /// Get/Set for increase pilot deviation command. Bound to UI view.
        /// </summary>
        public ICommand IncreasePilotDeviationCommand
        {
            get
            {
                return this.increasePilotDeviationCommand;
            }
            set
            {
                this.increasePilotDeviationCommand = value;
                this.NotifyPropertyChanged("IncreasePilotDeviationCommand");
            }
        }

        /// <summary>
        /// Get/Set for decrease pilot deviation command. Bound to UI view.
        /// </summary>
        public ICommand DecreasePilotDeviationCommand
        {
            get
            {
                return this.decreasePilotDeviationCommand;
            }
            set
            {
                this.decreasePilotDeviationCommand = value;
                this.NotifyPropertyChanged("DecreasePilotDeviationCommand");
            }
        }

        /// <summary>
        /// Get/Set for increase RDS deviation command. Bound to UI view.
        /// </summary>
        public ICommand IncreaseRdsDeviationCommand
        {
            get
            {
                return this.increaseRdsDeviationCommand;
            }
            set
            {
                this.increaseRdsDeviationCommand = value;
                this.NotifyPropertyChanged("IncreaseRdsDeviationCommand");
            }
        }

        /// <summary>
        /// Get/Set for decrease RDS deviation command. Bound to UI view.
        /// </summary>
        public ICommand DecreaseRdsDeviationCommand
        {
            get
            {
                return this.decreaseRdsDeviationCommand;
            }
            set
            {
                this.decreaseRdsDeviationCommand = value;
                this.NotifyPropertyChanged("DecreaseRdsDeviationCommand");
            }
        }

        /// <summary>
        /// Get/Set for decrease power command. Bound to UI view.
        /// </summary>
        public ICommand DecreasePowerCommand
        {
            get
            {
                return this.decreasePowerCommand;
            }
            set
            {
                this.decreasePowerCommand = value;
                this.NotifyPropertyChanged("DecreasePowerCommand");
            }
        }

        /// <summary>
        /// Get/Set for increase power command. Bound to UI view.
        /// </summary>
        public ICommand IncreasePowerCommand
        {
            get
            {
                return this.increasePowerCommand;
            }
            set
            {
                this.increasePowerCommand = value;
                this.NotifyPropertyChanged("IncreasePowerCommand");
            }
        }    
        
        /// <summary>
        /// Get/Set for set RDS command. Bound to UI view.
        /// </summary>
        public ICommand SetRdsCommand
        {
            get
            {
                return this.setRdsCommand;
            }
            set
            {
                this.setRdsCommand = value;
                this.NotifyPropertyChanged("SetRdsCommand");
            }
        }      

        /// <summary>
        /// Get/Set for set station command. Bound to UI view.
        /// </summary>
        public ICommand SetStationCommand
        {
            get
            {
                return this.setStationCommand;
            }
            set
            {
                this.setStationCommand = value;
                this.NotifyPropertyChanged("SetStationCommand");
            }
        }

        /// <summary>
        /// Get/Set for set deviation default values command. Bound to UI view.
        /// </summary>
        public ICommand SetDeviatioDefaultCommand
        {
            get
            {
                return this.setDeviatioDefaultCommand;
            }
            set
            {
                this.setDeviatioDefaultCommand = value;
                this.NotifyPropertyChanged("SetDeviatioDefaultCommand");
            }
        }

        /// <summary>
        /// Notifcation for changed property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event occures when property changed.
        /// </summary>
        /// <param name="info"></param>
        private void NotifyPropertyChanged(String info)
        {
            // With no subscriber the event is null. The check keeps every setter usable before any
            // view has bound to this object.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }          
        }

        /// <summary>
        /// Event occure when main view closes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Closes the device link when the main window closes. The cancel argument is not
            // touched, so closing is never blocked.
            this.sup.Disconnect();
        }

        /// <summary>
        /// Sends PS1 and PS2 in one call and then the text, using the cached fields the view
        /// filled. Afterwards all three are read back, so the view shows the device's stored
        /// strings rather than the typed ones.
        /// </summary>
        internal void SetRds()
        {
            this.sup.SetRdsPs(this.rdsPs1, this.rdsPs2);
            this.sup.SetRdsText(this.rdsText);
            this.RdsText = this.sup.GetRdsText();
            this.RdsPs1 = this.sup.GetRdsPs1();
            this.RdsPs2 = this.sup.GetRdsPs2();
            
        }

        /// <summary>
        /// Passes the save request straight to the device. Unlike SetRds, it sends no strings and
        /// reads nothing back.
        /// </summary>
        internal void SaveRds()
        {
            this.sup.SaveRds();
        }

        /// <summary>
        /// Steps down by 10 but never below FrequencyRange.Min. When fewer than 10 units remain,
        /// the else branch sends frequency - (frequency - Min), which is Min itself. With frequency
        /// Min + 4, diff is 4 and Min is sent. With Min + 25, diff is 25 and Min + 15 is sent.
        /// </summary>
        internal void DecreaseFrequency()
        {
            int next = this.frequency - 10;
            int diff = this.frequency - (int)FrequencyRange.Min;
            if (diff >= 10)
            {
                this.sup.SetFrequency(next);
            }
            else
            {
                this.sup.SetFrequency(this.frequency - diff);
            }
            // Reading back rather than assigning next keeps the view in line with the value the
            // device holds.
            this.updateFrequency();
        }

        /// <summary>
        /// Mirror of DecreaseFrequency towards FrequencyRange.Max. With frequency Max - 3, diff is
        /// 3 and the else branch sends Max itself. At Max it sends Max again.
        /// </summary>
        internal void IncreaseFrequency()
        {
            int next = this.frequency + 10;
            int diff = (int)FrequencyRange.Max - this.frequency;

            if (diff >= 10)
            {
                this.sup.SetFrequency(next);
            }
            else
            {
                this.sup.SetFrequency(this.frequency + diff);
            }
            this.updateFrequency();
        }
        
        /// <summary>
        /// Refreshes Frequency from the device, and the setter then writes that value back to the
        /// device as well. On IOException the cached frequency is reassigned, which sends it again
        /// and raises the notification. Other exception types reach the caller.
        /// </summary>
        internal void updateFrequency()
        {
            try
            {
                this.Frequency = this.sup.GetFrequency();
            }
            catch(IOException)
            {
                this.Frequency = this.frequency;
            }
        }
        /// <summary>
        /// The lower bound used here is 0, because diff is the deviation itself. With 6, the else
        /// branch sends 6 - 6 = 0. With 25, it sends 15.
        /// </summary>
        internal void DecreaseAudioDeviation()
        {
            int next = this.audioDeviation - 10;
            int diff = this.audioDeviation;
            if (diff >= 10)
            {
                this.sup.SetAudioDeviation(next);
            }
            else
            {
                this.sup.SetAudioDeviation(this.audioDeviation - diff);
            }
            this.updateAudioDeviation();
        }
        /// <summary>
        /// If the device returns a value outside DeviationValue.Min..Max, the setter drops it and
        /// the view keeps the old value. The IOException branch reassigns the cached value, which,
        /// if in range, is sent to the device again and recomputes the total.
        /// </summary>
        internal void updateAudioDeviation()
        {
            try
            {
                
                this.AudioDeviation = this.sup.GetAudioDeviation();
            }
            catch(IOException)
            {
                this.AudioDeviation = this.audioDeviation;
            }
        }
        /// <summary>
        /// Clamps at DeviationValue.Max. With Max - 7, diff is 7 and Max is sent. A deviation
        /// already at Max sends Max again.
        /// </summary>
        internal void IncreaseAudioDeviation()
        {
            int next = this.audioDeviation + 10;
            int diff = (int)DeviationValue.Max - this.audioDeviation;

            if (diff >= 10)
            {
                this.sup.SetAudioDeviation(next);
            }
            else
            {
                this.sup.SetAudioDeviation(this.audioDeviation + diff);
            }

            this.updateAudioDeviation();
        }

        /// <summary>
        /// Steps by exactly 1 with no range check here. The value updatePower reads back from the
        /// device decides what the view shows.
        /// </summary>
        internal void IncreasePower()
        {
            this.sup.SetPower(this.level + 1);
            this.updatePower();          
        }

        /// <summary>
        /// Same as IncreasePower, one step down, again with no lower bound checked here.
        /// </summary>
        internal void DecreasePower()
        {
            this.sup.SetPower(this.level - 1);
            this.updatePower();          
        }

        /// <summary>
        /// Same read-back pattern as updateFrequency. The IOException branch sends the cached level
        /// again through the Level setter.
        /// </summary>
        internal void updatePower()
        {
            try
            {
                this.Level = this.sup.GetPower();
            }
            catch(IOException)
            {
                this.Level = this.level;
            }
        }
        /// <summary>
        /// Same clamping to DeviationValue.Max as IncreaseAudioDeviation, applied to the pilot
        /// deviation.
        /// </summary>
        internal void IncreasePilotDeviation()
        {
            int next = this.pilotDeviation + 10;
            int diff = (int)DeviationValue.Max - this.pilotDeviation;

            if (diff >= 10)
            {
                this.sup.SetPilotDeviation(next);
            }
            else
            {
                this.sup.SetPilotDeviation(this.pilotDeviation + diff);
            }

            this.updatePilotDeviation();
        }

        /// <summary>
        /// Same as DecreaseAudioDeviation. The floor is 0, so a pilot deviation of 4 sends 0.
        /// </summary>
        internal void DecreasePilotDeviation()
        {
            int next = this.pilotDeviation - 10;
            int diff = this.pilotDeviation;
            if (diff >= 10)
            {
                this.sup.SetPilotDeviation(next);
            }
            else
            {
                this.sup.SetPilotDeviation(this.pilotDeviation - diff);
            }
            this.updatePilotDeviation();
        }
        /// <summary>
        /// Reads back the pilot deviation, which is subject to the same range filter and
        /// IOException fallback as updateAudioDeviation.
        /// </summary>
        internal void updatePilotDeviation()
        {
            try
            {
                this.PilotDeviation = this.sup.GetPilotDeviation();
            }
            catch(IOException)
            {
                this.PilotDeviation = this.pilotDeviation;
            }
        }

        /// <summary>
        /// Same clamping to DeviationValue.Max, applied to the RDS deviation.
        /// </summary>
        internal void IncreaseRdsDeviation()
        {
            int next = this.rdsDeviation + 10;
            int diff = (int)DeviationValue.Max - this.rdsDeviation;

            if (diff >= 10)
            {
                this.sup.SetRdsDeviation(next);
            }
            else
            {
                this.sup.SetRdsDeviation(this.rdsDeviation + diff);
            }

            this.updateRdsDeviation();
        }

        /// <summary>
        /// Same step of 10 with a floor of 0. An RDS deviation of 9 sends 0.
        /// </summary>
        internal void DecreaseRdsDeviation()
        {
            int next = this.rdsDeviation - 10;
            int diff = this.rdsDeviation;

            if (diff >= 10)
            {
                this.sup.SetRdsDeviation(next);
            }
            else
            {
                this.sup.SetRdsDeviation(this.rdsDeviation - diff);
            }

            this.updateRdsDeviation();
        }

        /// <summary>
        /// Reads back the RDS deviation, which is subject to the same range filter and IOException
        /// fallback as the other deviations.
        /// </summary>
        internal void updateRdsDeviation()
        {
            try
            {
                this.RdsDeviation = this.sup.GetRdsDeviation();
            }
            catch (IOException)
            {
                this.RdsDeviation = this.rdsDeviation;
            }
        }

        /// <summary>
        /// Stores the current frequency into the selected preset slot, then reloads that slot from
        /// the device. Station3 and Station2 are matched explicitly. Any other selection, including
        /// Station1, writes slot 1.
        /// </summary>
        internal void SetStation()
        {
            try
            {
                if (this.selectedStation.Equals(Station.Station3))
                {
                    this.sup.SetStation3(this.frequency);
                    this.Station3 = this.sup.GetStation3();
                }
                else if (selectedStation.Equals(Station.Station2))
                {
                    this.sup.SetStation2(this.frequency);
                    this.Station2 = this.sup.GetStation2();
                }
                else
                {
                    this.sup.SetStation1(this.frequency);
                    this.Station1 = this.sup.GetStation1();
                }
            }
            catch(IOException)
            {
                // On IOException only Station1 is reassigned its cached value, raising its
                // notification, whichever slot was selected. Other exception types reach the
                // caller.
                this.Station1 = this.station1;
            }
        }

        /// <summary>
        /// Asks the device for its connection and bootloader state at call time instead of using
        /// IsConnected and InBootLoader. The firmware version comes from the FirmwareVersion
        /// getter, so it is read from the device when the dialog is built. Otherwise the dialog
        /// shows "-".
        /// </summary>
        internal void About()
        {
            AboutDialog about;

            // The && short-circuits, so InBootLoaderStatus is only queried when the device reports
            // a connection.
            if (sup.IsConnected() && !sup.InBootLoaderStatus())
            {
                about = new AboutDialog(this.FirmwareVersion);
            }
            else
            {
                about = new AboutDialog("-");
            }

            // ShowDialog blocks until the user closes the About dialog.
            about.ShowDialog();
        }

        /// <summary>
        /// Runs a firmware update the user chooses: a file dialog, then a worker with a progress
        /// dialog, then a reload of the device state. The progress dialog's ShowDialog blocks here
        /// until the completion handler closes it, so the reload below runs after the update. If
        /// the file dialog is cancelled, the update is skipped but the pause and reload still run.
        /// </summary>
        internal void FirmwareUpdater()
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            // DefaultExt only applies to names typed without an extension. No Filter is set, so
            // any file can be chosen.
            fileDialog.DefaultExt = "SUP3.enc";
            fileDialog.Title = "Firmware-Update";
            
            bool? fileDialogResult = fileDialog.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true, meaning the user
            // confirmed a file, starts the update.
            if (fileDialogResult.HasValue && fileDialogResult.Value == true)
            {
                // The worker receives the same device link this view model uses.
                FirmwareUpdateWorker updater = new FirmwareUpdateWorker(this.sup, fileDialog.FileName); 
                ProgressBar progressDialog = new ProgressBar(this);

                // All event wiring and the worker start wait for ContentRendered, so the update
                // begins only after the progress dialog has been displayed.
                progressDialog.ContentRendered += new EventHandler(
                    delegate(object renderedSender, EventArgs renderedArgs)
                    {
                        updater.ProgressChanged += new ProgressChangedEventHandler(
                            delegate(object sender, ProgressChangedEventArgs e)
                            {
                                // Each progress report goes to Progress, which the dialog can read
                                // through this view model.
                                this.Progress = e.ProgressPercentage;
                            });
                        
                        updater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                            delegate(object sender, RunWorkerCompletedEventArgs e)
                            {
                                // Success is judged by the worker's ExceptionDuringExecution, not
                                // by the event arguments.
                                if (updater.ExceptionDuringExecution == null)
                                {
                                          // The message tells the user the firmware update was
                                          // carried out successfully.
                                          MessageBox.Show("Das Firmware-Update konnte erfolgreich durchgeführt werden.", "Info",
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                else
                                {
                                    // The failure message asks the user to disconnect the power
                                    // supply and restore it so the device restarts.
                                    MessageBox.Show("Das Firmware-Update konnte nicht erfolgreich durchgeführt werden.\nBitte trennen Sie die Spannungsversorgung und stellen Sie sie anschließend wieder her, damit das Gerät neustartet.",
                                        "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                                // While the worker runs, connection changes are not handled by
                                // this view model. The handler is attached again only once the
                                // worker has finished, whatever the outcome.
                                this.sup.ConnectionStateChanged += new HidDeviceConnectionStateEventHandler(this.hidDevice_ConnectionStateChanged);

                                // IsClosingPossible is set before Close is called on the progress
                                // dialog, which ends its ShowDialog call.
                                progressDialog.IsClosingPossible = true;
                                progressDialog.Close();
                       
                                
                            });

                        // Removing with a new delegate works because delegates compare equal by
                        // target and method, so this detaches the handler added in the
                        // constructor. It happens before RunWorkerAsync, so the handler is already
                        // detached when the worker starts.
                        this.sup.ConnectionStateChanged -= new HidDeviceConnectionStateEventHandler(this.hidDevice_ConnectionStateChanged);
                        updater.RunWorkerAsync();

                    });

                progressDialog.ShowDialog();
            }

            // update view
            Thread.Sleep(1000);
            // After a one-second pause, the bootloader flag and every setting are read again.
            // Unlike the connection handler, GetInitialValues runs here even if the device reports
            // the bootloader. An IOException from either call marks the view disconnected, while
            // other exception types reach the caller.
            try
            {
                this.InBootLoader = this.sup.InBootLoaderStatus();
                this.GetInitialValues();
            }
            catch (IOException)
            {
                this.IsConnected = false;
            }
        }

        /// <summary>
        /// Applies the defaults in the order RDS, pilot, audio. Each setter range-checks its value,
        /// sends it to the device and recomputes DeviationTotal, so the total is recalculated three
        /// times and is final after the audio step.
        /// </summary>
        internal void SetDeviatioDefault()
        {
            this.RdsDeviation = (int)DefaultDeviation.Rds;
            this.PilotDeviation = (int)DefaultDeviation.Pilot;
            this.AudioDeviation = (int)DefaultDeviation.Audio;
        }

        /// <summary>
        /// Reloads all settings on request. There is no exception handling and no bootloader check
        /// here, so a failing read reaches the caller and values read before it stay set.
        /// </summary>
        internal void UpdateValues()
        {
            this.GetInitialValues();
        }
    }
}

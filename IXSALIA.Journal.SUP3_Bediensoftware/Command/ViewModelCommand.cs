/*
 * Turns methods of a MainViewModel into WPF commands. Each subclass hands one bound method of the
 * given view model to the base constructor, which keeps it and calls it on every Execute. The
 * parameter WPF passes is ignored. CanExecute answers true whatever it gets, and the
 * CanExecuteChanged accessors keep no handlers, so controls bound to these commands stay enabled
 * and are never asked again. Adding a command takes one more subclass that names a parameterless
 * void method of the view model.
 */
using System;
using System.Windows.Input;
using IXSALIA.Journal.SUP3_Bediensoftware.Viewmodel;

namespace IXSALIA.Journal.SUP3_Bediensoftware.Command
{
    /// <summary>
    /// A command that is always executable and calls one method of the MainViewModel.
    /// </summary>
    public abstract class ViewModelCommand : ICommand
    {
        /// <summary>
        /// The delegate carries its view model instance, so the command always acts on the object
        /// given at construction and not on any later DataContext.
        /// </summary>
        private readonly Action execute;

        protected ViewModelCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscriptions are dropped; with CanExecute fixed at true there is never a change to
            // announce.
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Any exception from the view model method goes straight back to the WPF caller.
            this.execute();
        }
    }

    public class SetRdsCommand : ViewModelCommand
    {
        /// <summary>
        /// The method group converts to the Action the base expects, so the named method must take
        /// no parameters and return nothing, or this line does not compile.
        /// </summary>
        public SetRdsCommand(MainViewModel viewModel) : base(viewModel.SetRds) { }
    }

    public class SaveRdsCommand : ViewModelCommand
    {
        public SaveRdsCommand(MainViewModel viewModel) : base(viewModel.SaveRds) { }
    }

    public class DecreaseFrequencyCommand : ViewModelCommand
    {
        public DecreaseFrequencyCommand(MainViewModel viewModel) : base(viewModel.DecreaseFrequency) { }
    }

    public class IncreaseFrequencyCommand : ViewModelCommand
    {
        public IncreaseFrequencyCommand(MainViewModel viewModel) : base(viewModel.IncreaseFrequency) { }
    }

    public class DecreasePowerCommand : ViewModelCommand
    {
        public DecreasePowerCommand(MainViewModel viewModel) : base(viewModel.DecreasePower) { }
    }

    public class IncreasePowerCommand : ViewModelCommand
    {
        public IncreasePowerCommand(MainViewModel viewModel) : base(viewModel.IncreasePower) { }
    }

    public class DecreaseAudioDeviationCommand : ViewModelCommand
    {
        public DecreaseAudioDeviationCommand(MainViewModel viewModel) : base(viewModel.DecreaseAudioDeviation) { }
    }

    public class IncreaseAudioDeviationCommand : ViewModelCommand
    {
        public IncreaseAudioDeviationCommand(MainViewModel viewModel) : base(viewModel.IncreaseAudioDeviation) { }
    }

    public class DecreasePilotDeviationCommand : ViewModelCommand
    {
        public DecreasePilotDeviationCommand(MainViewModel viewModel) : base(viewModel.DecreasePilotDeviation) { }
    }

    public class IncreasePilotDeviationCommand : ViewModelCommand
    {
        public IncreasePilotDeviationCommand(MainViewModel viewModel) : base(viewModel.IncreasePilotDeviation) { }
    }

    public class DecreaseRdsDeviationCommand : ViewModelCommand
    {
        public DecreaseRdsDeviationCommand(MainViewModel viewModel) : base(viewModel.DecreaseRdsDeviation) { }
    }

    public class IncreaseRdsDeviationCommand : ViewModelCommand
    {
        public IncreaseRdsDeviationCommand(MainViewModel viewModel) : base(viewModel.IncreaseRdsDeviation) { }
    }

    public class SetDeviatioDefaultCommand : ViewModelCommand
    {
        public SetDeviatioDefaultCommand(MainViewModel viewModel) : base(viewModel.SetDeviatioDefault) { }
    }

    public class FirmwareUpdateCommand : ViewModelCommand
    {
        public FirmwareUpdateCommand(MainViewModel viewModel) : base(viewModel.FirmwareUpdater) { }
    }

    public class SetStationCommand : ViewModelCommand
    {
        public SetStationCommand(MainViewModel viewModel) : base(viewModel.SetStation) { }
    }

    public class AboutCommand : ViewModelCommand
    {
        public AboutCommand(MainViewModel viewModel) : base(viewModel.About) { }
    }

    public class UpdateValuesCommand : ViewModelCommand
    {
        public UpdateValuesCommand(MainViewModel viewModel) : base(viewModel.UpdateValues) { }
    }
}

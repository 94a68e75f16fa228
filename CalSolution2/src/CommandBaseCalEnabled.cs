/*
 * Base for commands that may run only while calibration is enabled: CanExecute adds
 * CalVm.CalEnabled to the base check, and a CalEnabled change on CalVm raises CanExecuteChanged
 * again so bound controls re-query.
 */
using nLnSChNS;

using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using UserControlsLib;

using UtilsStandard;

using WPF_Helper;

namespace CalSolution2
{
    public abstract class CommandBaseCalEnabled : CommandBase
    {
        protected CommandBaseCalEnabled([NotNull] TCommands owner) : base(owner)
        {
            CanExecuteIfLoggerRecording = true;
            // owner.Vm.CalVm must already exist when a derived command is constructed.
            owner.Vm.CalVm.PropertyChanged += CalVm_PropertyChanged;
        }

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter) && Owner.Vm.CalVm.CalEnabled;
        }

        private void CalVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (INotifyPropertyChangedBase.HasChanged(e, nameof(TVmCal.CalEnabled)))
                FireCanExecuteChanged();
        }
    }
}

using System;
using System.Windows;
using System.Windows.Input;
using UtilsStandard;

namespace CalSolution2
{
    /// <summary>
    /// Base of the commands of TCommands: they can execute while no job runs and, unless
    /// CanExecuteIfLoggerRecording is set, while nothing is recorded.
    /// </summary>
    public abstract class CommandBase : ICommand
    {
        protected CommandBase(TCommands owner)
        {
            Owner = owner;
            owner.Vm.PropertyChanged += (se, ea) =>
            {
                if (INotifyPropertyChangedBase.HasChanged(ea, nameof(TVmMain.IsNoJobRunning))
                    || INotifyPropertyChangedBase.HasChanged(ea, nameof(TVmMain.IsNoJobAndNoRecording)))
                    FireCanExecuteChanged();
            };
            owner.Vm.LogVm.PropertyChanged += (se, ea) =>
            {
                if (INotifyPropertyChangedBase.HasChanged(ea, nameof(TVmLog.Recording)))
                    FireCanExecuteChanged();
            };
        }

        public TCommands Owner { get; private set; }

        public bool CanExecuteIfLoggerRecording { get; set; }

        public event EventHandler CanExecuteChanged;

        public virtual bool CanExecute(object parameter)
        {
            return Owner.Vm.IsNoJobRunning && (CanExecuteIfLoggerRecording || !Owner.Vm.LogVm.Recording);
        }

        public abstract void Execute(object parameter);

        /// <summary>
        /// Raised on the UI thread, where the bound controls ask CanExecute again.
        /// </summary>
        public void FireCanExecuteChanged()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            else
                dispatcher.BeginInvoke(new Action(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty)));
        }
    }
}

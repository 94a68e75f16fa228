using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UtilsStandard
{
	/**
	 * A command whose sole purpose is to relay its functionality to other
	 * objects by invoking delegates. The default return value for the CanExecute
	 * method is 'true'.
	 * 
	 */
	public class RelayCommand : System.Windows.Input.ICommand, System.ComponentModel.INotifyPropertyChanged
	{
		#region Constructors

		// Create ICommand object to define actions and to activate or deactivate associated buttons with it
		readonly Action<object> _execute;
		readonly Predicate<object> _canExecute;
		string _icon;

		public string Icon
		{
			get { return _icon; }
			set { SetProperty(ref _icon, value); }
		}

		/// <summary>
		/// Raises PropertyChanged under the calling property's name, and only when the value
		/// differs by the type's default equality.
		/// </summary>
		protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = "")
		{
			if (!EqualityComparer<T>.Default.Equals(field, value))
			{
				field = value;
				PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Creates a new command that can always execute.
		/// </summary>
		/// <param name="execute">The execution logic.</param>
		public RelayCommand(Action<object> execute)
			: this(execute, null)
		{
		}

		// Constructor
		public RelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			if (execute == null)
				throw new ArgumentNullException("execute");
			_execute = execute;
			_canExecute = canExecute;
			// Starts empty so Icon is never null before a setter runs.
			_icon = string.Empty;
		}
		#endregion

		[System.Diagnostics.DebuggerStepThrough]
		public bool CanExecute(object parameter)
		{
			// A null predicate means the command can always execute.
			return _canExecute == null || _canExecute(parameter);
		}

		/// <summary>
		/// Refreshes current state of CanExecute.
		/// </summary>
		public event EventHandler CanExecuteChanged;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public void Execute(object parameter)
		{
			_execute(parameter);
		}

		/// <summary>
		/// CanExecuteChanged fires only through this call, so callers must invoke it whenever the
		/// predicate's outcome may have changed.
		/// </summary>
		public void RaiseCanExecuteChanged()
		{
			// Raise event "CanExecuteChanged" => refresh commands
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}

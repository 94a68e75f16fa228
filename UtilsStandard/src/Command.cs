using System;

namespace UtilsStandard
{
	/// <summary>
	/// A command is a command object that implements the ICommand interface that
	/// is bound to a button. Commands are raised when the button is clicked
	/// and can pass user-provided command parameters to the function that is
	/// being invoked.
	///
	/// Commands are well defined in the MVVM pattern 
	/// and simplify the work of controlling 
	/// what happens when a certain property is bound to a button
	/// until the property is being executed as response to the command.
	/// </summary>
	public class Command : System.Windows.Input.ICommand
	{
		#region Fields
		/// <summary>
		/// Stays null when no predicate is given, which CanExecute treats as always executable.
		/// </summary>
		private readonly Func<object, Boolean> _canExecute;				
		private readonly Action<Object> _execute;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new command that can always execute.
		/// </summary>
		/// <param name="execute">The execution logic.</param>
		public Command(Action<Object> execute)
		{
			if (execute == null)
			{
				throw new ArgumentNullException("execute");
			}

			_execute = execute;
		}

		/// <summary>
		/// Default constructor.
		/// Sets up the icommand object for a voidvoid delegate with true as default value
		/// for be able to activate utilized controls.
		/// </summary>
		/// <param name="execute">Action delegate with void(void) fingerprint</param>
		public Command(Action execute) : this(o => execute())
		{
			// The chained constructor receives a wrapping lambda, which is never null. A null
			// execute can therefore only be caught here; otherwise it would fail on the first
			// Execute.
			if (execute == null)
			{
				throw new ArgumentNullException("execute");
			}
		}

		/// <summary>
		/// Creates a new command with conditional execution.
		/// </summary>
		/// <param name="execute">The execution logic.</param>
		/// <param name="canExecute">The execution status logic.</param>
		public Command(Action<Object> execute, Func<object,Boolean> canExecute) : this(execute)
		{
			// Unlike RelayCommand, an explicit null predicate is rejected rather than read as
			// always executable.
			if (canExecute == null)
			{
				throw new ArgumentNullException("canExecute");
			}

			_canExecute = canExecute;
		}

		/// <summary>
		/// Constructor with delegate for execution of a simple void(void) function,
		/// e.g. for a simple setter or getter, and an explicit canExecute logic.
		/// </summary>
		/// <param name="execute"></param>
		/// <param name="canExecute"></param>
		public Command(Action execute, Func<Boolean> canExecute) : this(o => execute(), o => canExecute())
		{
			// Both wrapping lambdas are non-null, so the delegates passed in are checked here.
			if (execute == null)
			{
				throw new ArgumentNullException("execute");
			}

			if (canExecute == null)
			{
				throw new ArgumentNullException("canExecute");
			}
		}

		#endregion

		public Boolean CanExecute(Object parameter)
		{
			return this._canExecute == null || this._canExecute(parameter);
		}

		public event EventHandler CanExecuteChanged;

		public void Execute(Object parameter)
		{
			_execute(parameter);
		}

		/// <summary>
		/// Raises the CanExecuteChaged event in order to disable or enable assigned buttons
		/// </summary>
		public void ChangeCanExecute()
		{
			// Raise event "CanExecuteChanged" => refresh commands
			if (CanExecuteChanged != null)
			{
				CanExecuteChanged(this, EventArgs.Empty);
			}
		}
	}
}

using System;
using System.ComponentModel;

namespace UtilsStandard
{
	/// <summary>
	/// BackgroundWorker that tells when a wait cursor should be shown: from RunWorkerAsync until
	/// the work has completed.
	/// </summary>
	public class WaitCursorBgw : BackgroundWorker
	{
		public class WaitCursorChangedEventArgs : EventArgs
		{
			public bool WaitCursorActive { get; set; }
		}

		public event EventHandler<WaitCursorChangedEventArgs> WaitCursorChanged;

		public new void RunWorkerAsync(object argument = null)
		{
			WaitCursorChanged?.Invoke(this, new WaitCursorChangedEventArgs { WaitCursorActive = true });
			base.RunWorkerAsync(argument);
		}

		protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
		{
			base.OnRunWorkerCompleted(e);
			WaitCursorChanged?.Invoke(this, new WaitCursorChangedEventArgs { WaitCursorActive = false });
		}
	}
}

using System.Windows;
using System.Windows.Controls;

namespace belbeDorCal
{
	/// <summary>
	/// Additional content of the sensor error window: the error code and the object it came from.
	/// </summary>
	public class ErrorWindowContent : UserControl
	{
		public static readonly DependencyProperty ErrorObjProperty = DependencyProperty.Register(nameof(ErrorObj), typeof(ErrorObj), typeof(ErrorWindowContent),
			new PropertyMetadata(null, (dp, ea) => ((ErrorWindowContent)dp).Content = new TextBlock
			{
				Text = ((ErrorObj)ea.NewValue)?.ErrorSens?.ToString(),
				TextWrapping = TextWrapping.Wrap,
				Margin = new Thickness(0, 10, 0, 0)
			}));

		public ErrorObj ErrorObj
		{
			get { return (ErrorObj)GetValue(ErrorObjProperty); }
			set { SetValue(ErrorObjProperty, value); }
		}
	}
}

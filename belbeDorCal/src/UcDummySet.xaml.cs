/*
 * A user control whose view model lives in its own resources under the key "UcDummySetVm".
 * LocalViewModel starts as that resource, and any later assignment writes the new object back
 * under the same key so resource lookups find it.
 */
using nSensProfile.DataTypes.NovaxTypes;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WPF_Helper;

namespace belbeDorCal
{
	/// <summary>
	/// Interaction logic for UcDummySet.xaml
	/// </summary>
	public partial class UcDummySet : UserControl
	{
		public UcDummySet()
		{
			InitializeComponent();
			// The lookup runs after InitializeComponent, so resources declared in the control's
			// XAML already exist.
			LocalViewModel = (UcDummySetVm)FindResource(nameof(UcDummySetVm));
		}

		public static readonly DependencyProperty LocalViewModelProperty = DependencyProperty.Register(
			 nameof(LocalViewModel), typeof(UcDummySetVm), typeof(UcDummySet),
			 new UIPropertyMetadata(null, (dp, ea) => ((UcDummySet)dp).Resources[nameof(UcDummySetVm)] = ea.NewValue));
		public UcDummySetVm LocalViewModel
		{
			get { return (UcDummySetVm)GetValue(LocalViewModelProperty); }
			set { SetValue(LocalViewModelProperty, value); }
		}
	}
}

/*
 * A user control that shows version information for a DLL through a read-only dependency property,
 * filled once when the control is built.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace belbeDorCal
{
	/// <summary>
	/// Interaction logic for UcAboutContent.xaml
	/// </summary>
	public partial class UcAboutContent : UserControl
	{
		public static readonly DependencyPropertyKey SelreroDllVersionPropertyKey
		   = DependencyProperty.RegisterReadOnly(
				 nameof(SelreroDllVersion), typeof(FileVersionInfo), typeof(UcAboutContent),
				 new UIPropertyMetadata(null));
		public static readonly DependencyProperty SelreroDllVersionProperty = SelreroDllVersionPropertyKey.DependencyProperty;
		public FileVersionInfo SelreroDllVersion
		{
			get { return (FileVersionInfo)GetValue(SelreroDllVersionProperty); }
			private set { SetValue(SelreroDllVersionPropertyKey, value); }
		}

		public UcAboutContent()
		{
			InitializeComponent();

			// The value is read once, after InitializeComponent. A later change to the source is
			// not seen unless the property is set again.
			this.SelreroDllVersion = AlsaRel.Wrp.SelreroDllVersionInfo;
		}
	}
}

// Stand-in for the plain controls of the maker's WPF control library (assembly UserControlsLib):
// small working replacements with only the members this suite calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace UserControlsLib
{
	/// <summary>
	/// A caption and, beside it, a value element.
	/// </summary>
	public abstract class PairBase : UserControl
	{
		public static readonly DependencyProperty CaptionContentProperty = DependencyProperty.Register(nameof(CaptionContent), typeof(object), typeof(PairBase));
		public object CaptionContent { get => GetValue(CaptionContentProperty); set => SetValue(CaptionContentProperty, value); }

		protected PairBase(DependencyProperty valueProperty)
		{
			var panel = new DockPanel();
			var caption = new Label { VerticalAlignment = VerticalAlignment.Center };
			caption.SetBinding(ContentProperty, new Binding(nameof(CaptionContent)) { Source = this });
			DockPanel.SetDock(caption, Dock.Left);
			var value = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };
			value.SetBinding(ContentPresenter.ContentProperty, new Binding { Source = this, Path = new PropertyPath(valueProperty) });
			panel.Children.Add(caption);
			panel.Children.Add(value);
			Content = panel;
		}
	}

	public class CaptionValuePair : PairBase
	{
		public static readonly DependencyProperty ValueContentProperty = DependencyProperty.Register(nameof(ValueContent), typeof(object), typeof(CaptionValuePair));
		public object ValueContent { get => GetValue(ValueContentProperty); set => SetValue(ValueContentProperty, value); }

		public CaptionValuePair() : base(ValueContentProperty)
		{
		}
	}

	public class LabelValuePair : PairBase
	{
		public static readonly DependencyProperty ValueContentProperty = DependencyProperty.Register(nameof(ValueContent), typeof(FrameworkElement), typeof(LabelValuePair));
		public FrameworkElement ValueContent { get => (FrameworkElement)GetValue(ValueContentProperty); set => SetValue(ValueContentProperty, value); }

		public LabelValuePair() : base(ValueContentProperty)
		{
		}
	}

	/// <summary>
	/// A file name box with a button that fills it from the FileDialog, when one is given.
	/// </summary>
	public class SelectFile : PairBase
	{
		public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register(nameof(FileName), typeof(string), typeof(SelectFile),
			new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public string FileName { get => (string)GetValue(FileNameProperty); set => SetValue(FileNameProperty, value); }

		static readonly DependencyProperty ValueContentProperty = DependencyProperty.Register("ValueContent", typeof(object), typeof(SelectFile));

		readonly Button btn = new Button { Content = "...", Padding = new Thickness(6, 0, 6, 0), Margin = new Thickness(4, 0, 0, 0), Visibility = Visibility.Collapsed };
		Microsoft.Win32.FileDialog fileDialog;

		/// <summary>The "..." button is shown only while there is a dialog to open.</summary>
		public Microsoft.Win32.FileDialog FileDialog
		{
			get => fileDialog;
			set { fileDialog = value; btn.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible; }
		}

		public Window OwnerWindow { get; set; }

		public SelectFile() : base(ValueContentProperty)
		{
			var box = new TextBox { MinWidth = 150 };
			box.SetBinding(TextBox.TextProperty, new Binding(nameof(FileName)) { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			btn.Click += (se, ea) =>
			{
				FileDialog.FileName = FileName;
				if (FileDialog.ShowDialog(OwnerWindow ?? Window.GetWindow(this)) == true)
					FileName = FileDialog.FileName;
			};
			DockPanel.SetDock(btn, Dock.Right);
			SetValue(ValueContentProperty, new DockPanel { Children = { btn, box } });
		}
	}

	public class MenuItemEx : MenuItem
	{
	}

	public class ButtonEx : Button
	{
	}

	/// <summary>
	/// A text box that selects its whole text when it gets the focus.
	/// </summary>
	public class TextBoxAutoSelect : TextBox
	{
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			SelectAll();
		}
	}
}

// Stand-in for the popup window of the maker's WPF control library (assembly UserControlsLib), which
// no registry serves: a small working modal message window with only the members this suite calls.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace UserControlsLib
{
	/// <summary>
	/// Shows a modal message or password window built from a view model that is also its
	/// DataContext. Each ShowMessageDialog or ShowPasswordDialog call goes through Show, which
	/// fills the view model by kind (button set, default button, answer on close, symbol), sets
	/// caption, message and content, raises BevoreShow and then opens the window with ShowDialog.
	/// OnSourceInitialized builds the caption, message, extra content and one button per answer
	/// from the view model; the OK and Yes buttons bind to OkYesBtnEnabled and BtnOkText. A click
	/// records that button's answer and closes the window, raising BevoreClose. Show returns that
	/// answer, or the view model's CloseButton when no button was pressed.
	/// </summary>
	public enum InfoKind { Info, Information, Ok, Question, Warning, WarningMessage, Error, ErrorMessage, Exclamation, Hint }

	public enum Buttons { OK, Yes, No, Cancel, Close }

	/// <summary>
	/// What a PopupWindow shows; the window's DataContext, so additional content can bind to it.
	/// </summary>
	public class PopupWindowViewModell : DependencyObject
	{
		public static readonly DependencyProperty BtnOkTextProperty = DependencyProperty.Register(nameof(BtnOkText), typeof(string), typeof(PopupWindowViewModell));
		public string BtnOkText { get => (string)GetValue(BtnOkTextProperty); set => SetValue(BtnOkTextProperty, value); }

		public static readonly DependencyProperty OkYesBtnEnabledProperty = DependencyProperty.Register(nameof(OkYesBtnEnabled), typeof(bool), typeof(PopupWindowViewModell), new PropertyMetadata(true));
		public bool OkYesBtnEnabled { get => (bool)GetValue(OkYesBtnEnabledProperty); set => SetValue(OkYesBtnEnabledProperty, value); }

		public double BtnOkMinWidth { get; set; } = 75;
		public object ImageLeftContent { get; set; }
		public Thickness MarginForMessage { get; set; } = new Thickness(0, 0, 0, 10);
		public double MessageMaxWidth { get; set; } = 500;
		public string Title { get; set; }
		public string Caption { get; set; }
		public object Message { get; set; }
		/// <summary>Content shown in the place of the message, below its text.</summary>
		public object MessageAsContent { get; set; }
		public object AdditionalContent { get; set; }
		public object AdditionalContentValue { get; set; }
		public Visibility ButtonVisibility { get; set; } = Visibility.Visible;
		/// <summary>The answer when the window is closed without a button.</summary>
		public Buttons CloseButton { get; set; } = Buttons.OK;
		internal MessageBoxButton ButtonKind { get; set; } = MessageBoxButton.OK;
		internal Buttons? DefaultButton { get; set; }

		/// <summary>
		/// Image by kind, the buttons (Yes and No for a question, else OK when none are given) and
		/// the answer on close.
		/// </summary>
		public void InitAsMessageView(InfoKind kind, MessageBoxButton? buttons, Buttons? defaultButton)
		{
			ButtonKind = buttons ?? (kind == InfoKind.Question ? MessageBoxButton.YesNo : MessageBoxButton.OK);
			DefaultButton = defaultButton;
			CloseButton = ButtonKind == MessageBoxButton.OK ? Buttons.OK : ButtonKind == MessageBoxButton.YesNo ? Buttons.No : Buttons.Cancel;
			ImageLeftContent = new TextBlock { Text = KindSymbol(kind), FontSize = 28, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 12, 0) };
		}

		static string KindSymbol(InfoKind kind)
		{
			switch (kind)
			{
			case InfoKind.Question: return "?";
			case InfoKind.Ok: return "\u2714";
			case InfoKind.Warning: case InfoKind.WarningMessage: case InfoKind.Exclamation: return "!";
			case InfoKind.Error: case InfoKind.ErrorMessage: return "\u2716";
			default: return "i";
			}
		}
	}

	public class PopupWindow : Window
	{
		public class BevoreShowEventArgs : EventArgs
		{
			public PopupWindowViewModell PopWindVm { get; set; }
		}

		public event EventHandler<BevoreShowEventArgs> BevoreShow;
		public event EventHandler BevoreClose;

		Buttons? pressed;
		PopupWindowViewModell popWindVm;

		public PopupWindowViewModell PopWindVm
		{
			get => popWindVm;
			set { popWindVm = value; DataContext = value; }
		}

		public PopupWindow() : this(null)
		{
		}

		public PopupWindow(Window owner)
		{
			if (owner != null && owner.IsLoaded)
				Owner = owner;
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
			ShowInTaskbar = false;
			PopWindVm = new PopupWindowViewModell { Title = owner?.Title ?? Application.Current?.MainWindow?.Title };
		}

		public Buttons ShowMessageDialog(InfoKind kind, object text)
		{
			return Show(kind, null, null, null, text, null);
		}

		public Buttons ShowMessageDialog(InfoKind kind, MessageBoxButton? buttons = null, Buttons? defaultButton = null, string caption = null, string text = null, object additionalContent = null)
		{
			return Show(kind, buttons, defaultButton, caption, text, additionalContent);
		}

		public Buttons ShowMessageDialog(InfoKind kind, MessageBoxButton? buttons, Buttons? defaultButton, string caption, Span text, object additionalContent = null)
		{
			return Show(kind, buttons, defaultButton, caption, text, additionalContent);
		}

		/// <summary>
		/// The typed password, or null when cancelled.
		/// </summary>
		public string ShowPasswordDialog(string initial, string text, int maxLength)
		{
			var pbox = new PasswordBox { Password = initial ?? "", MaxLength = maxLength, MinWidth = 150 };
			Loaded += (se, ea) => pbox.Focus();
			return Show(InfoKind.Question, MessageBoxButton.OKCancel, Buttons.OK, null, text, pbox) == Buttons.OK ? pbox.Password : null;
		}

		Buttons Show(InfoKind kind, MessageBoxButton? buttons, Buttons? defaultButton, string caption, object text, object content)
		{
			PopWindVm.InitAsMessageView(kind, buttons, defaultButton);
			PopWindVm.Caption = caption;
			PopWindVm.Message = text;
			PopWindVm.MessageAsContent = content;
			BevoreShow?.Invoke(this, new BevoreShowEventArgs { PopWindVm = PopWindVm });
			ShowDialog();
			return pressed ?? PopWindVm.CloseButton;
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			var vm = PopWindVm;
			Title = vm.Title;
			var text = new StackPanel { MaxWidth = vm.MessageMaxWidth };
			if (!string.IsNullOrEmpty(vm.Caption))
				text.Children.Add(new TextBlock { Text = vm.Caption, FontWeight = FontWeights.Bold, Margin = vm.MarginForMessage });
			if (vm.Message is Inline inline)
				text.Children.Add(new TextBlock(inline) { TextWrapping = TextWrapping.Wrap, Margin = vm.MarginForMessage });
			else if (vm.Message is string s)
				text.Children.Add(new TextBlock { Text = s, TextWrapping = TextWrapping.Wrap, Margin = vm.MarginForMessage });
			else if (vm.Message != null)
				text.Children.Add(new ContentPresenter { Content = vm.Message });
			foreach (var c in new[] { vm.MessageAsContent, vm.AdditionalContent }.Where(c => c != null))
				text.Children.Add(new ContentPresenter { Content = c });

			var btns = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Visibility = vm.ButtonVisibility };
			foreach (var b in ButtonsOf(vm.ButtonKind))
			{
				var okYes = b == Buttons.OK || b == Buttons.Yes;
				var btn = new Button { Content = b.ToString(), MinWidth = okYes ? vm.BtnOkMinWidth : 75, Margin = new Thickness(6, 0, 0, 0),
					IsDefault = vm.DefaultButton == b, IsCancel = b == Buttons.Cancel || (b == Buttons.No && vm.ButtonKind == MessageBoxButton.YesNo) };
				if (okYes)
				{
					btn.SetBinding(IsEnabledProperty, new Binding(nameof(vm.OkYesBtnEnabled)));
					if (vm.BtnOkText != null)
						btn.SetBinding(ContentProperty, new Binding(nameof(vm.BtnOkText)));
				}
				// The focus moves to the button first, so a box bound on LostFocus writes its last edit.
				btn.Click += (se, ea) => { btn.Focus(); pressed = b; Close(); };
				btns.Children.Add(btn);
			}

			var body = new DockPanel { Margin = new Thickness(12) };
			DockPanel.SetDock(btns, Dock.Bottom);
			body.Children.Add(btns);
			if (vm.ImageLeftContent != null)
			{
				var img = new ContentPresenter { Content = vm.ImageLeftContent, VerticalAlignment = VerticalAlignment.Top };
				DockPanel.SetDock(img, Dock.Left);
				body.Children.Add(img);
			}
			body.Children.Add(text);
			Content = body;
		}

		static Buttons[] ButtonsOf(MessageBoxButton kind)
		{
			switch (kind)
			{
			case MessageBoxButton.OKCancel: return new[] { Buttons.OK, Buttons.Cancel };
			case MessageBoxButton.YesNo: return new[] { Buttons.Yes, Buttons.No };
			case MessageBoxButton.YesNoCancel: return new[] { Buttons.Yes, Buttons.No, Buttons.Cancel };
			default: return new[] { Buttons.OK };
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			BevoreClose?.Invoke(this, EventArgs.Empty);
			base.OnClosing(e);
		}
	}
}

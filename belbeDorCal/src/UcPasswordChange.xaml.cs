/*
 * A WPF password-change control that mirrors the text of two password boxes into the bindable
 * OldPassword and NewPassword properties and back. Typing raises PasswordChanged, and the handler
 * copies the text into the matching property. Setting a property from outside runs its changed
 * callback, which writes the value into the box. When the new-password area finishes loading,
 * focus moves to the old-password box if OldPasswordWrong is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace belbeDorCal {
  public partial class UcPasswordChange : UserControl {

    public UcPasswordChange() {
      InitializeComponent();
    }

    public static readonly DependencyProperty OldPasswordProperty =
      DependencyProperty.Register("OldPassword", typeof(string), typeof(UcPasswordChange), new UIPropertyMetadata("",
        (DependencyObject de, DependencyPropertyChangedEventArgs ea) => {
          // The callback looks up the PasswordBox held in LvpOldPsw.ValueContent, so that content
          // must be a PasswordBox.
          System.Windows.Controls.PasswordBox pbox = ((UcPasswordChange)de).LvpOldPsw.ValueContent as System.Windows.Controls.PasswordBox;
          // The box is written only when its text differs, so a value that came from the box
          // through PboxOld_PasswordChanged is not written back into it.
          if(string.Compare((string)ea.NewValue, pbox.Password) != 0) pbox.Password = (string)ea.NewValue;
        }));
    public string OldPassword { get => (string)GetValue(OldPasswordProperty); set => SetValue(OldPasswordProperty, value); }

    public static readonly DependencyProperty NewPasswordProperty =
      DependencyProperty.Register("NewPassword", typeof(string), typeof(UcPasswordChange), new UIPropertyMetadata("",
        (DependencyObject de, DependencyPropertyChangedEventArgs ea) => {
          System.Windows.Controls.PasswordBox pbox = ((UcPasswordChange)de).LvpNewPsw.ValueContent as System.Windows.Controls.PasswordBox;
          // The same guard as for the old password keeps typed text from being reassigned to the
          // box it came from.
          if(string.Compare((string)ea.NewValue, pbox.Password) != 0) pbox.Password = (string)ea.NewValue;
        }));
    public string NewPassword { get => (string)GetValue(NewPasswordProperty); set => SetValue(NewPasswordProperty, value); }

    public static readonly DependencyProperty MaxLengthProperty =
      DependencyProperty.Register("MaxLength", typeof(int), typeof(UcPasswordChange), new UIPropertyMetadata(int.MaxValue));
    public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }

    public static readonly DependencyProperty OldPasswordVisibleProperty =
      DependencyProperty.Register("OldPasswordVisible", typeof(bool), typeof(UcPasswordChange), new UIPropertyMetadata(true));
    public bool OldPasswordVisible { get => (bool)GetValue(OldPasswordVisibleProperty); set => SetValue(OldPasswordVisibleProperty, value); }

    public static readonly DependencyProperty OldPasswordWrongProperty =
      DependencyProperty.Register("OldPasswordWrong", typeof(bool), typeof(UcPasswordChange), new UIPropertyMetadata(false));
    public bool OldPasswordWrong { get => (bool)GetValue(OldPasswordWrongProperty); set => SetValue(OldPasswordWrongProperty, value); }

    private void PboxOld_PasswordChanged(object sender, RoutedEventArgs e) {
      // This copy is how typed text reaches OldPassword and any binding on it.
      this.OldPassword = (sender as PasswordBox).Password;
    }

    private void PboxNew_PasswordChanged(object sender, RoutedEventArgs e) {
      this.NewPassword = (sender as PasswordBox).Password;
    }

    private void LvpNewPsw_Loaded(object sender, RoutedEventArgs e) { // https://social.msdn.microsoft.com/Forums/vstudio/en-US/21430008-0c84-4e1a-a367-d8d9b31b25b4/wpf-setting-focus-of-a-control-on-a-usercontrol-when-usercontrol-is-activated?forum=wpf
      // Focus moves only when the old password was marked wrong, and otherwise focus is left as it
      // is.
      if (OldPasswordWrong) FocusManager.SetFocusedElement(this, LvpOldPsw.ValueContent);
    }
  }
}

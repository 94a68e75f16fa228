/*
 * WPF user control whose code-behind only builds its XAML-defined tree and exposes one main view
 * model, VmMain, as a bindable dependency property with no default value.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalSolution2 {
   public partial class UcAboutContent : UserControl {
      public UcAboutContent() {
         InitializeComponent();
      }

      #region "Dependency Properties"
      // VmMain
      public static readonly DependencyProperty VmMainProperty = DependencyProperty.Register(
         "VmMain", typeof(TVmMain), typeof(UcAboutContent));
      public TVmMain VmMain {
         get {
            return (TVmMain)GetValue(VmMainProperty);
         }

         set {
            SetValue(VmMainProperty, value);
         }
      }
      #endregion "Dependency Properties"
   }
}

/*
 * Code-behind for a WPF control that builds its XAML tree and exposes the persistent parameters
 * object as the bindable Settings dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using UserControlsLib;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace CalSolution2 {
   public partial class UcPreferences : UserControl {
      public UcPreferences() {
         InitializeComponent();
      }

      #region "Dependency Properties"
      // Settings
      public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
         "Settings", typeof(TPersistentParameters), typeof(UcPreferences), new PropertyMetadata(new TPersistentParameters()));
      /// <summary>
      /// The metadata default is a single TPersistentParameters created once at registration and
      /// shared by every UcPreferences whose Settings is never set.
      /// </summary>
      public TPersistentParameters Settings {
         get {
            return (TPersistentParameters)GetValue(SettingsProperty);
         }

         set {
            SetValue(SettingsProperty, value);
         }
      }
      #endregion "Dependency Properties"
   }
}

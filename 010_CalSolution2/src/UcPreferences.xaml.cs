using System.Windows;
using System.Windows.Controls;
using UserControlsLib;
using xUtils;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using static CalSolution2.Globals;
using TTypeWord = WordApi.TTypeWord;

namespace CalSolution2 {
   public partial class UcPreferences : UserControl {
      public UcPreferences() {
         InitializeComponent();
      }

      #region "Dependency Properties"
      // Settings
      public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
         "Settings", typeof(TPersistentParameters), typeof(UcPreferences), new PropertyMetadata(new TPersistentParameters()));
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

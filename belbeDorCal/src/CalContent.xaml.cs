/*
 * Code-behind for a calibration view that pushes the typed password into its view model, plus two
 * serializable command parameters cloned by binary deep copy.
 */
using AlsaRel;
using nSensSeriesProgrUI;
using System;
using System.Windows;
using System.Windows.Controls;
using UtilsStandard;

namespace belbeDorCal
{
  /// <summary>
  /// Interaction logic for CalContent.xaml
  /// </summary>
  public partial class CalContent : UserControl
  {

    private ViewModelCalContent vm;
    public CalContent()
    {
      InitializeComponent();
      // Looked up after InitializeComponent, which loads the XAML resources; FindResource throws
      // if vmc is missing.
      vm = (ViewModelCalContent)this.FindResource("vmc");
    }

    private void Psw_PasswordChanged(object sender, RoutedEventArgs e)
    {
      // PasswordBox.Password is not bindable, so each change is copied into the view model here.
      vm.Password = ((PasswordBox)sender).Password;
    }
  }

  /// <summary>
  /// Marked Serializable so CloneManager.CopyObjectBinary can copy it.
  /// </summary>
  [Serializable]
  public class ClearCalCommandParameter : ICloneable
  {
    public string Password { get; set; }
    public bool ClearAll { get; set; }
    public bool TempCal { get; set; }

    public object Clone()
    {
      return CloneManager.CopyObjectBinary(this);
    }
  }

  [Serializable]
  public class CalibrateCommandParameter : ICloneable
  {
    public string Password { get; set; }
    public bool TempCal { get; set; }
    public ToCalibrate ToCalibrate { get; set; }
    public double? SollVal { get; set; }

    public object Clone()
    {
      // Binary copying also requires the ToCalibrate value to be serializable.
      return CloneManager.CopyObjectBinary(this);
    }
  }



}

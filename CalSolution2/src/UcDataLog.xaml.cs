/*
 * Hosts a log view whose view model is held in the VmLog dependency property. The default TVmLog
 * is created once at registration and is what every instance reads until VmLog is set.
 */
namespace CalSolution2
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Markup;

  /// <summary>
  /// Interaktionslogik für UcDataLog.xaml
  /// </summary>
  public partial class UcDataLog : UserControl, IComponentConnector
  {
    public static readonly DependencyProperty VmLogProperty = DependencyProperty.Register(
      nameof(VmLog),typeof(TVmLog),typeof(UcDataLog),new PropertyMetadata(new TVmLog()));

    public UcDataLog()
    {
      InitializeComponent();
    }

    public TVmLog VmLog
    {
      get
      {
        return (TVmLog)GetValue(VmLogProperty);
      }

      set
      {
        SetValue(VmLogProperty,value);
      }
    }
  }
}

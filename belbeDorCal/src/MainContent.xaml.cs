/*
 * A WPF user control whose button handler opens a popup owned by the main window, embeds a
 * UcDummySet control in a message dialog, then reports that control's temperature.
 */
namespace belbeDorCal
{
    using System.Windows;
    using System.Windows.Threading;
    using UserControlsLib;
    using System.Windows.Controls;
    using System.Windows.Markup;
    /// <summary>
    /// Interaction logic for MainContent.xaml
    /// </summary>
    public partial class MainContent : UserControl
    {
        public MainContent()
        {
            this.InitializeComponent();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            PopupWindow p = new PopupWindow(Application.Current.MainWindow);
            var d = new UcDummySet();
            // The value is preset to 181 before the dialog is shown.
            d.LocalViewModel.Conf.Temperature = 181;
            p.ShowMessageDialog(InfoKind.Info, MessageBoxButton.OKCancel, null, "Hallöchen", "Wir sind die besten!", d);
            // The value is read after ShowMessageDialog returns, so it reflects any change made by
            // then.
            MessageBox.Show(d.LocalViewModel.Conf.Temperature.ToString());
        }
    }
}

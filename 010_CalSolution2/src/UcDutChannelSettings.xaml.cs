using System.Windows;
using System.Windows.Controls;
using UserControlsLib;

namespace CalSolution2
{
    /// <summary>
    /// Interaction logic for UcDutChannelSettings.xaml
    /// </summary>
    public partial class UcDutChannelSettings : UserControl
    {
        /// <summary>
        /// The default TUcDutChannelSettings instance is created once and shared by every control
        /// that never sets this property, so changes made through one unset control show in all of
        /// them.
        /// </summary>
        public static readonly DependencyProperty DutChannelSettingsProperty = DependencyProperty.Register(nameof(DutChannelSettings),
            typeof(TUcDutChannelSettings), typeof(UcDutChannelSettings), new PropertyMetadata(new TUcDutChannelSettings()));

        public TUcDutChannelSettings DutChannelSettings
        {
            get { return (TUcDutChannelSettings)GetValue(DutChannelSettingsProperty); }
            set { SetValue(DutChannelSettingsProperty, value); }
        }

        public static readonly DependencyProperty DutChannelViewProperty = DependencyProperty.Register(nameof(DutChannelView),
            typeof(UcDutChannelView), typeof(UcDutChannelSettings), new PropertyMetadata(null));

        public UcDutChannelView DutChannelView
        {
            get { return (UcDutChannelView)GetValue(DutChannelViewProperty); }
            set { SetValue(DutChannelViewProperty, value); }
        }

        public UcDutChannelSettings()
        {
            InitializeComponent();
            // Focus is deferred to Loaded because the field is not in the visual tree yet and
            // cannot take focus inside the constructor; the cast throws if the content is not a
            // TextBoxAutoSelect.
            Loaded += (se, ea) =>
            {
                ((UIElement)(CvpName.ValueContent as TextBoxAutoSelect)).Focus();
            };
        }
    }
}

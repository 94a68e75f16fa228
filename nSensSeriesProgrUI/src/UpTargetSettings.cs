using iSensPrg_;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using iSensNKP = nSensProfile;

namespace nSensSeriesProgrUI
{
    /// <summary>
    /// One device that the wizard can update: its kind, name, bootloader target, image, the adapters
    /// it is reached through and the texts that guide the user.
    /// </summary>
    public class UpTargetSettings
    {
        /// <summary>
        /// The highest page that iSensPrg can address (commands 0xE001/0xE002 with an 8-bit index).
        /// </summary>
        public const int LastAddressablePage = 0x1FF;

        public UpTargetSettings(iSensNKP.DeviceKindPrecise kindPrecise, string salesName, T_Target progrTarget, BitmapImage image,
            bool useNlinkUsb, bool useNcom_485, Span adapterSelectionContent, Span manualRestartContent)
        {
            KindPrecise = kindPrecise;
            SalesName = salesName;
            ProgrTarget = progrTarget;
            Image = image;
            UseNlinkUsb = useNlinkUsb;
            UseNcom_485 = useNcom_485;
            AdapterSelectionContent = adapterSelectionContent;
            ManualRestartContent = manualRestartContent;
        }

        public iSensNKP.DeviceKindPrecise KindPrecise { get; }
        public string SalesName { get; }
        public T_Target ProgrTarget { get; }
        public BitmapImage Image { get; }
        public bool UseNlinkUsb { get; }
        public bool UseNcom_485 { get; }
        public Span AdapterSelectionContent { get; }
        public Span ManualRestartContent { get; }
        public bool NeedManualRestart => ManualRestartContent != null;

        public bool Enabled { get; set; } = true;
        public bool PowerCycleBevoreManualRestart { get; set; }
        public int PowerCycleOffTime { get; set; } = 500;
        public NSensSeriesProgrUI.RequestHwResetEventDelegate RequestHwResetEventOverride { get; set; }
        public Span OnFailTip { get; set; }

        // Every target is programmed from page 0 up to the last page that iSensPrg's page
        // addressing reaches; the image's own length decides how many pages are written.
        public int StartPage { get; set; } = 0;
        public int EndPage { get; set; } = LastAddressablePage;
    }
}

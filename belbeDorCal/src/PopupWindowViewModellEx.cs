/*
 * Sets a popup view model up as an error view: an error-kind message view, an ErrorWindowContent
 * bound to the stored ErrorObj, and a 38 by 38 error image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UserControlsLib;

namespace belbeDorCal
{
    public class PopupWindowViewModellEx : PopupWindowViewModell
    {
        public void InitAsSensorErrorView(ErrorObj errObj)
        {
            InitAsMessageView(InfoKind.Error, null, null);
            ErrorWindowContent erwc = new ErrorWindowContent();
            AdditionalContentValue = errObj;
            // The binding has no explicit source, so it resolves against the control's
            // DataContext.
            erwc.SetBinding(ErrorWindowContent.ErrorObjProperty, new System.Windows.Data.Binding("AdditionalContentValue"));
            AdditionalContent = erwc;
            ImageLeftContent = new Image
            {
                Height = 38,
                Width = 38,
                Source = ((App)Application.Current).FindResource("ImgError") as ImageSource
            };
        }
    }
}

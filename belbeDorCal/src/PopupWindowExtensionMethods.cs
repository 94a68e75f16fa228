/*
 * Shows an ErrorObj in a modal popup window, taking the title from the owner window when there is
 * one.
 */
using System;
using System.Windows.Documents;
using UserControlsLib;

namespace belbeDorCal
{
    static class PopupWindowExtensionMethods
    {
        public static Boolean? ShowSensError(this PopupWindow instance, ErrorObj errObj)
        {
            PopupWindowViewModellEx pwv = new PopupWindowViewModellEx();
            pwv.InitAsSensorErrorView(errObj);
            if (instance.Owner != null)
            {
                pwv.Title = instance.Owner.Title;
            }
            // Caption must be a String or null, because the cast throws for any other type.
            pwv.Caption = (String)errObj.Caption;
            pwv.Message = new Span(new Run(errObj.ErrorMsg));
            instance.PopWindVm = pwv;
            // Blocks until the dialog closes and returns its result.
            return instance.ShowDialog();
        }
    }
}

/*
 * Bundles a caption, a display message and an optional sensor error into one object that the error
 * popup shows. Constructors given an ErrorSens build the message from its code by looking up
 * resource texts. Every constructor chains down to the three-argument one. A subclass fills every
 * field with fixed placeholder values.
 */
using AlsaRel;
using System;
using WPF_Helper;

namespace belbeDorCal
{
    public class ErrorObj
    {
        public ErrorSens ErrorSens { get; set; }
        public Object Caption { get; set; }
        public String ErrorMsg { get; set; }

        /// <summary>
        /// Maps the integer error code to a text resource key, falling back to TbErrInfo for any
        /// unlisted code. It then appends a blank line and the TbContactDravivik text, so every
        /// result ends with that text.
        /// </summary>
        private static String GetErrorMessage(ErrorSens errorSens)
        {
            String retVal;
            switch (errorSens.ErrorCodeAsInt)
            {
                case (int)ErrorSens.ErrSens.CapMasterToLow:
                    retVal = WpfHelper.FindTextRes("TbErrCapMaster");
                    break;
                case (int)ErrorSens.ErrSens.CapDeviceToLow:
                    retVal = WpfHelper.FindTextRes("TbErrDeviceCapDevice");
                    break;
                case (int)ErrorSens.ErrSens.DeviceUnknown:
                    retVal = WpfHelper.FindTextRes("TbErrDeviceUnknown");
                    break;
                // A protocol-level code from ErrorsNovax is matched against the same integer as
                // the sensor codes.
                case (int)ErrorsNovax.ErrProt.ComNotOpen:
                    retVal = WpfHelper.FindTextRes("TbErrComNotOpen");
                    break;
                default:
                    retVal = WpfHelper.FindTextRes("TbErrInfo");
                    break;
            }
            retVal = retVal + "\r\n\r\n" + WpfHelper.FindTextRes("TbContactDravivik");
            return retVal;
        }

        /// <summary>
        /// The caption defaults to the TbError resource text.
        /// </summary>
        public ErrorObj(ErrorSens ErrorSens) : this(WpfHelper.FindTextRes("TbError"), GetErrorMessage(ErrorSens), ErrorSens)
        { }

        public ErrorObj(Object Caption, ErrorSens ErrorSens) : this(Caption, GetErrorMessage(ErrorSens), ErrorSens)
        { }

        /// <summary>
        /// A message that no sensor error code stands behind, e.g. the measurement flags.
        /// </summary>
        public ErrorObj(Object Caption, String ErrorMsg) : this(Caption, ErrorMsg, null)
        { }

        public ErrorObj(Object Caption, String ErrorMsg, ErrorSens ErrorSens) : this()
        {
            this.Caption = Caption;
            this.ErrorMsg = ErrorMsg;
            this.ErrorSens = ErrorSens;
        }

        public ErrorObj()
        { }
    }

    /// <summary>
    /// Sets Caption, ErrorMsg and ErrorSens to fixed placeholder values, with ErrorSens wrapping a
    /// protocol header error.
    /// </summary>
    public class ErrorObjDummy : ErrorObj
    {
        public ErrorObjDummy()
        {
            Caption = "*Caption*";
            ErrorMsg = "*ErrorMsg*";
            ErrorSens = new ErrorSens(new ErrorsNovax(ErrorsNovax.ErrProt.ErrProtHeader, new ErrorsNovax.NovaxObjectInfo("DummyFunction", 0xABCD, 24)));
        }
    }
}

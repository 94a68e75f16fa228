/*
 * Wraps sensor error codes so that results from profile calls and protocol errors share one type.
 * A local enum of negative codes sits on top of the base error type. The ErrorCode getter returns
 * the local enum member when the integer code matches one, and otherwise falls back to the base
 * class's reading. The constructors copy the code, and where given the last object info, from
 * other error objects.
 */
using System;
using AlsaRel;
using nSensProfile;
using WPF_Helper;

namespace belbeDorCal
{
    [Serializable]
    public class ErrorSens : ErrorsProf
    {
        public enum ErrSens
        {
            OK = 0,
            CapMasterToLow = -1,
            CapDeviceToLow = -2,
            DeviceUnknown = -3,
            NoInit = -4,
            USB_AdapterNotFound = -5,
            USB_AdapterSnrDoubles = -6
        }


        public ErrorSens()
        {
        }

        public ErrorSens(Enum ErrorCode) : base(ErrorCode)
        {
        }

        /// <summary>
        /// The implicit parameterless base constructor runs first, then the protected setter stores
        /// the local code.
        /// </summary>
        public ErrorSens(ErrSens errSens)
        {
            this.ErrorCode = errSens;
        }

        public ErrorSens(ErrorsProf errorsProf) : base()
        {
            this.ErrorCode = errorsProf.ErrorCode;
            this.LastObjectInfo = errorsProf.LastObjectInfo;

        }

        public ErrorSens(ErrorsNovax errorsNovax) : base()
        {
            this.ErrorCode = errorsNovax.ErrorCode;
            this.LastObjectInfo = errorsNovax.LastObjectInfo;
        }

        public override Enum ErrorCode
        {
            get
            {
                Enum ret;

                // The integer code is tested against the local enum first. For example, -5 reads
                // as USB_AdapterNotFound, and 0 reads as this enum's OK rather than the base
                // value.
                if (Enum.IsDefined(typeof(ErrSens), ErrorCodeAsInt))
                {
                    ret = (ErrSens)ErrorCodeAsInt;
                }
                else
                {
                    ret = base.ErrorCode;
                }

                return ret;
            }
            protected set
            {
                base.ErrorCode = value;
            }
        }

    }
}

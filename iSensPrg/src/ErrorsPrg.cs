using System;
using AlsaRel;

namespace iSensPrg_
{
    /// <summary>
    /// Result of a programming run: the programmer's own states and internal errors (negative codes
    /// -(0x10000 + n)), or the code of the connection and the bootloader, passed through.
    /// </summary>
    [Serializable]
    public class ErrorsPrg : ErrorsNovax, ICloneable
    {
        public enum ErrPrg
        {
            OK = 0,
            ABORT = -0x10001,
            BUSY = -0x10002,
            IntErr_LastPageViolation = -0x10003,
            IntErr_WRONG_PARAMETER = -0x10004,
            IntErr_MasterCapability = -0x10005,
            /// <summary>
            /// An exception ended the run.
            /// </summary>
            IntErr_Exception = -0x10006
        }

        public ErrorsPrg()
        {
        }

        public ErrorsPrg(ErrPrg errPrg) : base(errPrg)
        {
        }

        public ErrorsPrg(ErrorsNovax errorsNovax) : base(errorsNovax.ErrorCode, errorsNovax.LastObjectInfo)
        {
        }

        public bool IsBusy => ErrorCodeAsInt == (int)ErrPrg.BUSY;
        public bool IsAbort => ErrorCodeAsInt == (int)ErrPrg.ABORT;

        public object Clone() => MemberwiseClone();
    }
}

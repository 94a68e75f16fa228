using System;

using FtStat = FTD2XX_NET.FTDI.FT_STATUS;

namespace FTDI_Com_NS
{
    /// <summary>
    /// Error returned by the FtCom class.
    /// </summary>
    [Serializable]
    public class ErrorsFtCom
    {

        /// <summary>
        /// Error types
        /// </summary>
        public enum Errors
        {
            /// <summary>
            /// No Error
            /// </summary>
            Err_Ok = 0,
            /// <summary>
            /// FTDI D2XX library error
            /// </summary>
            Err_FtStatus = 1,
            /// <summary>
            /// Internal error.
            /// </summary>
            Err_Internal = 2,

            /// <summary>
            /// Method not Supported
            /// </summary>
            Err_NotSupported = 3,
            /// <summary>
            /// Internal exception
            /// </summary>
            Err_Exception = 4
        }

        /// <summary>
        /// Initializes a new instance of the ErrorsFtCom class.
        /// </summary>
        public ErrorsFtCom()
        {
            // A default instance means success, so callers can chain steps by testing IsOk before
            // each driver call.
            Error = Errors.Err_Ok;
            FtStatus = FtStat.FT_OK;
        }

        /// <summary>
        /// Initializes a new instance of the ErrorsFtCom class giving a generic error.
        /// </summary>
        /// <param name="error">Generic error to report.</param>
        public ErrorsFtCom(Errors error) : this()
        {
            // FtStatus stays FT_OK here, so only Error tells this failure apart from a driver
            // failure.
            Error = error;
        }
        /// <summary>
        /// Initializes a new instance of the ErrorsFtCom class starting from an exception.
        /// </summary>
        /// <param name="exception">Exception that caused the error.</param>
        public ErrorsFtCom(Exception exception): this(Errors.Err_Exception)
        {
            // Error is Err_Exception through the chained constructor; FtStatus stays FT_OK.
            Exception = exception;
        }

        /// <summary>
        /// Initializes a new instance of the ErrorsFtCom class giving an error returned by the FtCom class.
        /// </summary>
        /// <param name="FtStatus">Status coming from the FTDI D2XX wrapper.</param>
        public ErrorsFtCom(FtStat FtStatus) : this()
        {
            // Error is set only for a non-OK status, so FT_OK yields an IsOk instance while
            // FtStatus still records the raw driver value.
            if (FtStatus != FtStat.FT_OK)
                Error = Errors.Err_FtStatus;
            this.FtStatus = FtStatus;
        }

        /// <summary>
        /// Returns true if no errors are present.
        /// </summary>
        public Boolean IsOk { get { return (Error == Errors.Err_Ok); } }

        /// <summary>
        /// Gets the last FtCom class error.
        /// </summary>
        public FtStat FtStatus { get; private set; }

        /// <summary>
        /// Gets the eventual Exception.
        /// </summary>
        public Exception Exception { get; private set; }
        /// <summary>
        /// Gets the Generic error number.
        /// </summary>
        public Errors Error { get; private set; }

        /// <summary>
        /// Returns ErrorsFtCom as a string.
        /// </summary>
        /// <returns>Object formatted as a string.</returns>
        public override string ToString() => "Error: " + Error + " FtStatus: " + FtStatus;

        /// <summary>
        /// Checks for errors and throw an exception if found.
        /// </summary>
        /// <param name="errorsFtCom">Error to test.</param>
        public static void CheckOk(ErrorsFtCom errorsFtCom)
        {
            // Throws IOException rather than returning, for callers that prefer exceptions over
            // checking IsOk.
            if (!errorsFtCom.IsOk)
                throw new System.IO.IOException(string.Format("{0} {1}", nameof(ErrorsFtCom),errorsFtCom)) ;
        }
    }


}

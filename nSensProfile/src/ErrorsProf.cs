using System;

namespace nSensProfile
{
    /// <summary>
    /// Profile-specific error codes reported by the device. Several members carry explicit values,
    /// so the numbering has gaps and later members continue from the last explicit value: Senserr
    /// is 0x10, Underflow 0x13, Range 0x14, Status 0x15, Psw 0x16, NoPreCal 0x17 and NotSupported
    /// 26.
    /// </summary>
    [Serializable]
    public class ErrorsProf : AlsaRel.ErrorsNovax
    {
        public ErrorsProf()
        {
        }

        public ErrorsProf(Enum errorCode) : base(errorCode)
        {
        }

        /// <summary>
        /// Profile spezifische Fehler
        /// </summary>
        public enum ErrProfile
        {
            /// <summary>
            /// OK
            /// </summary>
            OK,
            /// <summary>
            /// Tranmissionsfehler
            /// </summary>
            transmissionError,
            /// <summary>
            /// Opcodefehler
            /// </summary>
            opcodeInvalid,
            /// <summary>
            /// Indexfehler (z.B. falscher Messwert)
            /// </summary>
            indexInvalid,
            /// <summary>
            /// Control Char falsch (<>)
            /// </summary>
            ctrlCharInvalid,
            /// <summary>
            /// Falsche Datenlänge
            /// </summary>
            dataLengthWrong,
            /// <summary>
            /// Parameterfehler
            /// </summary>
            ParErr,
            /// <summary>
            /// Mapping nicht gesetzt
            /// </summary>
            MapNotSet = 0xF,
            /// <summary>
            /// Sensorfehler
            /// </summary>
            Senserr,
            /// <summary>
            /// Overflow
            /// </summary>
            Overflow = 0x12,
            /// <summary>
            /// Underflow
            /// </summary>
            Underflow,
            /// <summary>
            /// Range
            /// </summary>
            Range,
            /// <summary>
            /// Status follows Range implicitly, so inserting a member above it shifts Status, Psw
            /// and NoPreCal to other wire values.
            /// </summary>
            Status,
            /// <summary>
            /// Falsches Passwort bei Abgleich
            /// </summary>
            Psw,
            /// <summary>
            /// Es gibt noch keine Vorabgleichung
            /// </summary>
            NoPreCal,
            /// <summary>
            /// Falsche Kalibrierkurve
            /// </summary>
            WrongSig = 25,
            /// <summary>
            /// Cmd nicht unterstützt
            /// Status bei Einstellung oder Lesen von Zeit und Datum
            /// </summary>
            NotSupported,
            /// <summary>
            /// Range Correction
            /// </summary>
            WRN_ranCorr = 0x80
        }
    }

}

namespace AlsaRel
{
    using System;

    /// <summary>
    /// Ergebnis einer Anfrage: OK, ein Fehler des Protokolls (ErrProt) oder der Code, den das Gerät meldet.
    /// </summary>
    [Serializable]
    public class ErrorsNovax
    {
        /// <summary>
        /// Fehler des Protokolls; ab 256, so dass sie sich nicht mit den Codes des Geräts (0..255) überschneiden.
        /// </summary>
        public enum ErrProt
        {
            OK = 0,
            /// <summary>
            /// Die Schnittstelle konnte nicht geöffnet werden oder ist nicht offen.
            /// </summary>
            ComNotOpen = 256,
            Timeout,
            ErrProtHeader,
            CommunicationError_No_Hardware_Connection_with_Sensor,
            /// <summary>
            /// Antwort mit falscher Länge oder nicht lesbaren Daten.
            /// </summary>
            DataLength
        }

        /// <summary>
        /// Codes des Geräts (Nummerierung ErrorsProf.ErrProfile).
        /// </summary>
        public const int DevOpcodeInvalid = 2, DevIndexInvalid = 3, DevWRN_ranCorr = 0x80;

        [Serializable]
        public class NovaxObjectInfo
        {
            public NovaxObjectInfo() { }
            public NovaxObjectInfo(string function, int group, int index)
            {
                Function = function;
                Group = group;
                Index = index;
            }
            public string Function { get; set; }
            public int Group { get; set; }
            public int Index { get; set; }
            public override string ToString() => string.Format("{0} 0x{1:X4}/{2}", Function, Group, Index);
        }

        public ErrorsNovax() : this(ErrProt.OK) { }

        public ErrorsNovax(Enum errorCode)
        {
            ErrorCode = errorCode;
        }

        public ErrorsNovax(ErrProt errProt, NovaxObjectInfo info) : this(errProt)
        {
            LastObjectInfo = info;
        }

        public ErrorsNovax(Enum errorCode, NovaxObjectInfo info) : this(errorCode)
        {
            LastObjectInfo = info;
        }

        /// <summary>
        /// Type and value of the code as stored; public so that an XML copy keeps them.
        /// </summary>
        public string ErrorCodeType { get; set; }
        public int ErrorCodeValue { get; set; }

        public virtual Enum ErrorCode
        {
            get { return (Enum)Enum.ToObject(Type.GetType(ErrorCodeType) ?? typeof(ErrProt), ErrorCodeValue); }
            protected set
            {
                ErrorCodeType = value.GetType().AssemblyQualifiedName;
                ErrorCodeValue = Convert.ToInt32(value);
            }
        }

        public NovaxObjectInfo LastObjectInfo { get; protected set; }

        public int ErrorCodeAsInt => ErrorCodeValue;
        public bool IsOk => ErrorCodeValue == 0;
        public bool IsTimeout => ErrorCodeValue == (int)ErrProt.Timeout;
        public bool IsObjectNotAvailable => ErrorCodeValue == DevOpcodeInvalid || ErrorCodeValue == DevIndexInvalid;
        public bool IsWRN_ranCorr => ErrorCodeValue == DevWRN_ranCorr;

        /// <summary>
        /// Ergebnis von ISelreroConverter.FromByteBuff: null heißt, die Daten waren nicht lesbar.
        /// </summary>
        public static ErrorsNovax ConvResultToErrorsNovax(object fromByteBuffResult)
        {
            return fromByteBuffResult != null ? new ErrorsNovax() : new ErrorsNovax(ErrProt.DataLength);
        }

        public override string ToString()
        {
            return ErrorCode + " (" + ErrorCodeValue + ")" + (LastObjectInfo != null ? " " + LastObjectInfo : "");
        }
    }
}

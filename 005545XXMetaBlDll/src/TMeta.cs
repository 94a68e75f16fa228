/*
 * Describes a metadata block and moves it between objects and bytes: a TClH header, a 16-bit file
 * kind, a three-byte TVersion, a 16-byte GUID and an ASCII marker at the end. Reading uses the
 * header's length to find and check the marker, then checks required capability. It reads the
 * fields in order and verifies that it stopped exactly at that length. MetaStream holds one TMeta
 * for writing it to a stream or reading it from one.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UtilsStandard;
using System.IO;

namespace _005545.XX_MetaBlDll
{
    /// <summary>
	/// Class TMeta
	/// </summary>
    [Serializable]
    public class TMeta : IByteBuffOperations
    {
        /// <summary>
        /// Это Исключение используется если не смогли найти Мету
        /// </summary>
        [Serializable]
        public class NoMetaException : Exception
        {
            public NoMetaException() { }
            public NoMetaException(string message) : base(message) { }
            public NoMetaException(string message, Exception innerException) : base(message, innerException) { }
        }

        /// <summary>
        /// Это Исключение используется если больше возможности текущей библиотеки
        /// </summary>
        [Serializable]
        public class NotCompatibleException : Exception
        {
            public NotCompatibleException() { }
            public NotCompatibleException(string message) : base(message) { }
            public NotCompatibleException(string message, Exception innerException) : base(message, innerException) { }
        }
        /// <summary>
        /// Capability level this code supports. New blocks are written with both header fields set
        /// to it, and a read rejects any block whose required capability is above it.
        /// </summary>
        public const int Capability = 0;

        public int ByteBuffSize
        {
            get
            {
                return CapLengthHeader.Lenght;
            }
        }

        public TClH CapLengthHeader { get; private set; }

        public enum TFileKind : UInt16
        {
            Unknown = 0x0000,
            FwNotEncrypted = 0x0001,
            FwEncrypted = 0x0002
        }
        public TFileKind FileKind { get; set; }


        public TVersion Version { get; set; }

        public Guid GUID
        {
            get
            {
                return _GUID.GUID;
            }
            // Each set replaces the wrapper with a new T_GUID instead of changing the existing
            // one.
            set { _GUID = new T_GUID(value); }
        }


        private T_GUID _GUID;

        public const string MARKER = "DravivikFileInfo";

        public string Marker { get; set; }
        public TMeta(
                Guid GUID, 
                TFileKind FileKind
            )
        {

            CapLengthHeader = new TClH { 
                Capability = Capability, 
                RequiredCapability = Capability, 
                Lenght = TClH.byteBuffSize + sizeof(UInt16) + TVersion.byteBuffSize + T_GUID.byteBuffSize + TMeta.MARKER.Length 
            };
            Version = new TVersion();
            this.FileKind = FileKind;
            Marker = TMeta.MARKER;
            this.GUID = GUID;
        }
        public TMeta() : this(Guid.Empty, TFileKind.Unknown)
        {
        }

        public void FromByteBuff(byte[] buff, int startIndex)
        {
                // The stream is wrapped from startIndex so that position 0 is the block's first
                // byte. The stream overload needs this because it treats positions as absolute.
                MemoryStream ms = new MemoryStream(buff, startIndex, buff.Length - startIndex);
                using (ms)
                    FromByteBuff(ms);
        }

        /// <summary>
        /// Расчитано, что имя само запишется с начала и будет до конца линии.
        /// </summary>
        private static string ReadMarker(Stream dataStream,int LL)
        {
            string Marker = "";
            long rPosition = dataStream.Position;
            // A declared length too short to hold the marker means there is no header.
            if (LL < TMeta.MARKER.Length)
                return Marker;

            try
            {
                 BinaryReader br = new BinaryReader(dataStream);
                // Position is absolute: the marker is expected in the last marker-length bytes
                // before the declared length, so with length 43 it is read from 27 to 42. The
                // finally block restores the position right after the header.
                dataStream.Position = LL-TMeta.MARKER.Length;  
                
                Marker = Conv.StringASCIIFromByteArr(br.ReadBytes(TMeta.MARKER.Length), TMeta.MARKER.Length);
            }
            finally
            {
                dataStream.Position = rPosition;
            }
            return Marker;
        }

        public void FromByteBuff(Stream dataStream)
        {
            BinaryReader br = new BinaryReader(dataStream);
            CapLengthHeader.FromByteBuff(br.ReadBytes(CapLengthHeader.ByteBuffSize), 0);
            // The marker is checked before any field is read, so a stream that is not a metadata
            // block fails with NoMetaException rather than with a later length error.
            Marker = ReadMarker(dataStream, CapLengthHeader.Lenght);

            if (Marker != TMeta.MARKER)
            {
                throw new NoMetaException("TFromByteBuffErr.WrongMarker");
            }

            if (CapLengthHeader.RequiredCapability > Capability)
            {
                throw new NotCompatibleException("RequiredCapability > Capability");
            }
            
     		// The kind is cast without checking, so any 16-bit value is accepted even if no
     		// TFileKind member matches.
     		FileKind = (TMeta.TFileKind)(BitConverter.ToUInt16(br.ReadBytes(sizeof(UInt16)), 0));
			Version = new TVersion();
			Version.FromByteBuff(br.ReadBytes(TVersion.byteBuffSize), 0);
			// Setting Guid.Empty first gives _GUID a new instance, which the next line then fills
			// in place.
			GUID = Guid.Empty;
			_GUID.FromByteBuff(br.ReadBytes(T_GUID.byteBuffSize), 0);
           
            dataStream.Seek(TMeta.MARKER.Length, SeekOrigin.Current);
            // Seeking over the marker should land exactly on the declared length. A block that
            // declares a longer length than these fields fill fails here.
            if (dataStream.Position != CapLengthHeader.Lenght)
            {
                throw new NotCompatibleException("Data Lenght");
            }


        }
        public byte[] ToByteBuff(byte[] buff, int startIndex)
        {
            int i = 0;
            byte[] b = new byte[ByteBuffSize];
            CapLengthHeader.ToByteBuff(b, i); i += CapLengthHeader.ByteBuffSize;



            BitConverter.GetBytes ((UInt16)FileKind).CopyTo(b, i);
				i+= sizeof(UInt16);
			Version.ToByteBuff(b,i);
			i+=TVersion.byteBuffSize;
			_GUID.ToByteBuff(b,i);
			i+=T_GUID.byteBuffSize;
			


            Array.Copy(Conv.StringASCIIToByteArr(Marker, TMeta.MARKER.Length+1), 0, b, i,
                TMeta.MARKER.Length);
            i += Marker.Length;
            if (buff != null)
                b.CopyTo(buff, startIndex);
            return b;
        }
        /// <summary>
        /// <see cref="Object.ToString"/>
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}, KK: {2}", Version.ToString(), GUID.ToString(), FileKind);
        }
    }

    public class MetaStream
    {
        public MetaStream()
        {
        }
        public TMeta Header
        {
            get;
            set;
        }
        public void InsertHeader(Stream stream)
        {
            stream.Write(Header.ToByteBuff(null, 0), 0, Header.ByteBuffSize);
        }
        public void ReadHeader(Stream stream)
        {
            if (Header == null)
            {
                Header = new TMeta();
            }
            try
            {
                // Reading treats stream positions as absolute, so the block has to start at
                // position 0 of this stream.
                Header.FromByteBuff(stream);
            }
            catch
            {
                // On any failure the half-filled header is discarded before the exception is
                // passed on, so Header is null after a failed read.
                Header = null;
                throw;
            }
        }
    }
}

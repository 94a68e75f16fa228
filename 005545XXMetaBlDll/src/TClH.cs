/*
 * Holds a six-byte header of three 16-bit fields: capability, required capability and length. It
 * converts the header to and from bytes in BitConverter's machine byte order. Both directions walk
 * the fields in the same order, two bytes each, at offsets 0, 2 and 4.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UtilsStandard;

namespace _005545.XX_MetaBlDll
{
    /// <summary>
	/// Class TClH
	/// </summary>
    [Serializable]
    public class TClH : IByteBuffOperations
    {

        public int ByteBuffSize { get { return TClH.byteBuffSize; } }

        /// <summary>
        /// Величина буфера для сериализации.
        /// </summary>
        public const int byteBuffSize = 6;

        public Int32 Capability { get; set; }
        public Int32 RequiredCapability { get; set; }
        public Int32 Lenght { get; set; }

        /// <summary>
        /// <see cref="IByteBuffOperations.FromByteBuff"/>
        /// </summary>
        public void FromByteBuff(byte[] buff, int startIndex)
        {
            int sI;
            sI = startIndex;
       		// Each field is read as unsigned, so after a read the properties lie in 0..65535.
       		Capability = BitConverter.ToUInt16(buff, sI);
				sI+= sizeof(UInt16);
			RequiredCapability = BitConverter.ToUInt16(buff, sI);
				sI+= sizeof(UInt16);
			Lenght = BitConverter.ToUInt16(buff, sI);
				sI+= sizeof(UInt16);
        }
        /// <summary>
        /// <see cref="IByteBuffOperations.ToByteBuff"/>
        /// </summary>
        public byte[] ToByteBuff(byte[] buff, int startIndex)
        {
            int eI;
            eI=0;
            // Fields are packed into a fresh array first. When buff is not null, it only receives
            // a copy of that array at startIndex, and the fresh array is returned either way.
            byte[] b = new byte[byteBuffSize];
            BitConverter.GetBytes(Conv.IntToUint16(Capability)).CopyTo(b, eI); eI += sizeof(UInt16);
            BitConverter.GetBytes(Conv.IntToUint16(RequiredCapability)).CopyTo(b, eI); eI += sizeof(UInt16);
            BitConverter.GetBytes(Conv.IntToUint16(Lenght)).CopyTo(b, eI); eI += sizeof(UInt16);
            if (buff != null)
                b.CopyTo(buff, startIndex);
            return b;
        }
        public TClH()
		{
		}
    }
}

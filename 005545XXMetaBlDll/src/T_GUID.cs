/*
 * Wraps a Guid and converts it to and from 16 bytes through its hexadecimal text, so the bytes
 * follow the 32-digit "N" form from left to right. Writing turns each pair of digits into a byte.
 * Reading turns each byte back into two digits and parses the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UtilsStandard;

namespace _005545.XX_MetaBlDll
{
    /// <summary>
	/// Class T_GUID
	/// </summary>
    [Serializable]
    public class T_GUID : IByteBuffOperations
    {
        /// <summary>
        /// Величина буфера для сериализации.
        /// </summary>
        public const int byteBuffSize = 16;
        public T_GUID(Guid GUID)
        {
            this.GUID = GUID;
        }
        public T_GUID()
            : this(Guid.Empty)
        {
        }
        public int ByteBuffSize
        {
            get
            {
                return T_GUID.byteBuffSize;
            }
        }
        /// <summary>
        /// <see cref="IByteBuffOperations.FromByteBuff"/>
        /// </summary>
        public void FromByteBuff(byte[] buff, int startIndex)
        {
            // Any failure, including a buffer shorter than startIndex plus 16, leaves the value as
            // Guid.Empty instead of throwing.
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = startIndex; i < (startIndex + byteBuffSize); i++)
                {
                    sb.Append(Conv.IntToHexString(buff[i], 2, ""));
                }
                GUID = new Guid(sb.ToString());
            }
            catch
            {
                GUID = Guid.Empty;
            }
        }
        public Guid GUID { get; set; }
        public string ToSelreroBString()
        {
            // Gives the 32 digits without separators, in upper case.
            return GUID.ToString("N").ToUpper();
        }
        /// <summary>
        /// <see cref="IByteBuffOperations.ToByteBuff"/>
        /// </summary>
        public byte[] ToByteBuff(byte[] buff, int startIndex)
        {
            string s = ToSelreroBString();

            var Q = from x in Enumerable.Range(0, s.Length)
                       where x % 2 == 0
                       select Convert.ToByte(s.Substring(x, 2), byteBuffSize);
            byte[] b = Q.ToArray();
            if (buff != null)
                b.CopyTo(buff, startIndex);
            return b;
        }
        /// <summary>
        /// <see cref="Object.ToString"/>
        /// </summary>
        public override string ToString()
        {
            return GUID.ToString();
        }
    }
}

/*
 * Converts primitive values to and from byte arrays. The GetBytes overloads for multi-byte types
 * return little-endian order: BitConverter's output is reversed only on a big-endian machine, so
 * on little-endian machines the bytes pass through unchanged. The To* and ToString methods and the
 * double/Int64 bit reinterpretations hand their arguments straight to BitConverter with no
 * reordering.
 */
using System;

namespace DataModels
{
    public static class EndianBitConverter
    {
        /// <summary>
        /// Reinterprets the IEEE 754 bit pattern of the double as a 64-bit integer without numeric
        /// conversion, so 1.0 becomes 0x3FF0000000000000.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public static Int64 DoubleToInt64Bits(Double value)
        {
            return BitConverter.DoubleToInt64Bits(value);
        }
        /// <summary>
        /// A bool takes one byte, so there is no byte order to adjust.
        /// </summary>
        public static byte[] GetBytes(Boolean value)
        {
            return BitConverter.GetBytes(value);
        }
        public static byte[] GetBytes(Char value)
        {

            // A char is one UTF-16 code unit of two bytes; 'A' (0x0041) yields {0x41, 0x00} on
            // either kind of machine.
            Byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        [System.Security.SecuritySafeCritical]
        public static byte[] GetBytes(Int16 value)
        {
            // Example: (short)0x1234 gives {0x34, 0x12} regardless of host byte order.
            Byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        [System.Security.SecuritySafeCritical]
        public static byte[] GetBytes(Int32 value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        [System.Security.SecuritySafeCritical]
        public static byte[] GetBytes(Int64 value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        /// <summary>
        /// The unsigned overloads follow the same rule; (ushort)0xFFFE gives {0xFE, 0xFF}.
        /// </summary>
        public static byte[] GetBytes(UInt16 value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        public static byte[] GetBytes(UInt32 value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        public static byte[] GetBytes(UInt64 value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        /// <summary>
        /// A float is reversed as one whole 4-byte IEEE 754 pattern; 1.0f gives {0x00, 0x00, 0x80,
        /// 0x3F}.
        /// </summary>
        public static byte[] GetBytes(Single value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        [System.Security.SecuritySafeCritical]
        public static byte[] GetBytes(Double value)
        {
            Byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
        /// <summary>
        /// Inverse of DoubleToInt64Bits: the integer's 64 bits are read back as a double.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        public static Double Int64BitsToDouble(Int64 value)
        {
            return BitConverter.Int64BitsToDouble(value);
        }
        /// <summary>
        /// BitConverter throws if value is null or startIndex leaves too few bytes for the type;
        /// any nonzero byte reads as true.
        /// </summary>
        public static Boolean ToBoolean(Byte[] value, Int32 startIndex)
        {
            return BitConverter.ToBoolean(value, startIndex);
        }
        public static Char ToChar(Byte[] value, Int32 startIndex)
        {
            return BitConverter.ToChar(value, startIndex);
        }
        [System.Security.SecuritySafeCritical]
        public static Double ToDouble(Byte[] value, Int32 startIndex)
        {
            return BitConverter.ToDouble(value, startIndex);
        }
        [System.Security.SecuritySafeCritical]
        public static Int16 ToInt16(Byte[] value, Int32 startIndex)
        {
            return BitConverter.ToInt16(value, startIndex);
        }
        [System.Security.SecuritySafeCritical]
        public static Int32 ToInt32(Byte[] value, Int32 startIndex)
        {
            return BitConverter.ToInt32(value, startIndex);
        }
        [System.Security.SecuritySafeCritical]
        public static Int64 ToInt64(Byte[] value, Int32 startIndex)
        {
            return BitConverter.ToInt64(value, startIndex);
        }
        [System.Security.SecuritySafeCritical]
        public static Single ToSingle(Byte[] value, Int32 startIndex)
        {
            return BitConverter.ToSingle(value, startIndex);
        }
        /// <summary>
        /// Produces hyphen-separated hex pairs such as "0A-FF"; length counts bytes, not output
        /// characters.
        /// </summary>
        public static String ToString(Byte[] value, Int32 startIndex, Int32 length)
        {
            return BitConverter.ToString(value, startIndex, length);
        }
        public static String ToString(Byte[] value)
        {
            return BitConverter.ToString(value);
        }
        public static String ToString(Byte[] value, Int32 startIndex)
        {
            return BitConverter.ToString(value, startIndex);
        }
        /// <summary>
        /// Reads the ushort in BitConverter's own layout, without the reversal that GetBytes
        /// applies on big-endian machines.
        /// </summary>
        public static UInt16 ToUInt16(Byte[] value, Int32 startIndex)
        {
            return BitConverter.ToUInt16(value, startIndex);
        }
        public static UInt32 ToUInt32(Byte[] value, Int32 startIndex)
        {
            return BitConverter.ToUInt32(value, startIndex);
        }
        public static UInt64 ToUInt64(Byte[] value, Int32 startIndex)
        {
            return BitConverter.ToUInt64(value, startIndex);
        }
    }
}

// FloatConverter: the byte-reversed bit pattern FloatWriter/FloatReader store.
using System;
using System.Buffers.Binary;

namespace Belvavio.Engine.Util
{
    /// <summary>
    /// Converts floats to and from the integer that FloatWriter and FloatReader store. The engine
    /// keeps floats big-endian, so the IEEE bits are taken with their four bytes reversed; written
    /// by a (little-endian) BinaryWriter they come out high byte first.
    /// </summary>
    public static class FloatConverter
    {
        /// <summary>
        /// The float's bit pattern with its bytes reversed. IntToFloat is its exact inverse.
        /// </summary>
        public static int FloatToInt(float f)
        {
            return BinaryPrimitives.ReverseEndianness(BitConverter.SingleToInt32Bits(f));
        }

        /// <summary>
        /// Reverses the bytes back and reads them as an IEEE single.
        /// </summary>
        public static float IntToFloat(int bits)
        {
            return BitConverter.Int32BitsToSingle(BinaryPrimitives.ReverseEndianness(bits));
        }
    }
}

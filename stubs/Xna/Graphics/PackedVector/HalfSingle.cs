// Stands in for XNA 3.1's HalfSingle: one float packed into an IEEE 754 half (16 bits) and back.
using System;

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    public struct HalfSingle
    {
        private ushort packedValue;

        public HalfSingle(float single)
        {
            packedValue = BitConverter.HalfToUInt16Bits((Half)single);
        }

        public ushort PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        public float ToSingle()
        {
            return (float)BitConverter.UInt16BitsToHalf(packedValue);
        }
    }
}

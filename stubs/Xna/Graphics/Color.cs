// Stands in for XNA 3.1's Color (in Microsoft.Xna.Framework.Graphics, as in 3.1): four bytes packed as
// 0xAARRGGBB, packed from floats with clamping and rounding, unpacked by /255, and the named colours the
// game uses.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        private uint packedValue;

        public Color(byte r, byte g, byte b)
            : this(r, g, b, 255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            packedValue = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b;
        }

        public Color(Vector3 vector)
        {
            packedValue = Pack(vector.X, vector.Y, vector.Z, 1f);
        }

        public Color(Vector4 vector)
        {
            packedValue = Pack(vector.X, vector.Y, vector.Z, vector.W);
        }

        public byte R
        {
            get { return (byte)(packedValue >> 16); }
            set { packedValue = (packedValue & 0xff00ffff) | ((uint)value << 16); }
        }

        public byte G
        {
            get { return (byte)(packedValue >> 8); }
            set { packedValue = (packedValue & 0xffff00ff) | ((uint)value << 8); }
        }

        public byte B
        {
            get { return (byte)packedValue; }
            set { packedValue = (packedValue & 0xffffff00) | value; }
        }

        public byte A
        {
            get { return (byte)(packedValue >> 24); }
            set { packedValue = (packedValue & 0x00ffffff) | ((uint)value << 24); }
        }

        public uint PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        public Vector3 ToVector3()
        {
            return new Vector3(R / 255f, G / 255f, B / 255f);
        }

        public Vector4 ToVector4()
        {
            return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
        }

        // As in 3.1, the amount becomes a 16.16 fixed-point weight and each channel is blended in integers.
        public static Color Lerp(Color value1, Color value2, float amount)
        {
            int weight = (int)PackUNorm(65536f, amount);
            Color result = new Color();
            result.R = (byte)(value1.R + (((value2.R - value1.R) * weight) >> 16));
            result.G = (byte)(value1.G + (((value2.G - value1.G) * weight) >> 16));
            result.B = (byte)(value1.B + (((value2.B - value1.B) * weight) >> 16));
            result.A = (byte)(value1.A + (((value2.A - value1.A) * weight) >> 16));
            return result;
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.packedValue == b.packedValue;
        }

        public static bool operator !=(Color a, Color b)
        {
            return a.packedValue != b.packedValue;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && ((Color)obj).packedValue == packedValue;
        }

        public override int GetHashCode()
        {
            return packedValue.GetHashCode();
        }

        private static uint Pack(float r, float g, float b, float a)
        {
            return (PackUNorm(255f, a) << 24) | (PackUNorm(255f, r) << 16) | (PackUNorm(255f, g) << 8) | PackUNorm(255f, b);
        }

        private static uint PackUNorm(float bitmask, float value)
        {
            value *= bitmask;
            if (float.IsNaN(value))
                return 0;
            if (value < 0f)
                return 0;
            if (value > bitmask)
                return (uint)bitmask;
            return (uint)Math.Round(value);
        }

        /// <summary>
        /// XNA defines many more named colours; only these fifteen exist here, with the same values
        /// as XNA's.
        /// </summary>
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color Blue { get { return new Color(0, 0, 255, 255); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128, 255); } }
        public static Color Green { get { return new Color(0, 128, 0, 255); } }
        public static Color LightGray { get { return new Color(211, 211, 211, 255); } }
        public static Color LimeGreen { get { return new Color(50, 205, 50, 255); } }
        public static Color Magenta { get { return new Color(255, 0, 255, 255); } }
        public static Color Orange { get { return new Color(255, 165, 0, 255); } }
        public static Color Pink { get { return new Color(255, 192, 203, 255); } }
        public static Color Purple { get { return new Color(128, 0, 128, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }
    }
}

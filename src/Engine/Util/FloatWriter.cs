/*
 * Writes a float as the integer FloatConverter.FloatToInt returns for it.
 */
using System.IO;

namespace Belvavio.Engine.Util
{
    public static class FloatWriter
    {
        public static void Write( BinaryWriter writer, float f)
        {
            writer.Write(FloatConverter.FloatToInt(f));
        }
    }
}

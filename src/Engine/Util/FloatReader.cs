namespace Belvavio.Engine.Util {
	using System.IO;

	/// <summary>
	/// Floats are stored as their 32-bit integer bit pattern and converted back through
	/// FloatConverter.
	/// </summary>
	public static class FloatReader {
		/// <summary>
		/// Reads a float from a stream.
		/// </summary>
		/// <param name="reader">The BinaryReader for the stream.</param>
		/// <returns>The float in native format.</returns>
		public static float Read(BinaryReader reader) {
			return FloatConverter.IntToFloat(reader.ReadInt32());
		}
	}
}

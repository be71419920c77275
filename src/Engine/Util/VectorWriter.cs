/*
 * Writes vector components through FloatWriter in X, Y, Z, W order, the same component order
 * VectorReader reads.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Util {
	public class VectorWriter {
		private VectorWriter() { }

		public static void Write2(BinaryWriter bw, ref Vector2 v) {
			FloatWriter.Write(bw, v.X);
			FloatWriter.Write(bw, v.Y);
		}
		public static void Write3(BinaryWriter bw, ref Vector3 v) {
			FloatWriter.Write(bw, v.X);
			FloatWriter.Write(bw, v.Y);
			FloatWriter.Write(bw, v.Z);
		}
		public static void Write4(BinaryWriter bw, ref Vector4 v) {
			FloatWriter.Write(bw, v.X);
			FloatWriter.Write(bw, v.Y);
			FloatWriter.Write(bw, v.Z);
			FloatWriter.Write(bw, v.W);
		}
	}
}

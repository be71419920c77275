using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Belvavio.Engine.Core
{
	/// <summary>
	/// Quick helper for frequent numbers
	/// </summary>
	public static class Rand
	{
		private static float[] numbers;
		private static int index = 0;
		/// <summary>
		/// Numbers are drawn once into a ring buffer, so the sequence repeats after Init's buffer
		/// length; Init must run before any other call.
		/// </summary>
		private static Random generator = new Random();
		public static void Init(int floatBuffer)
		{
			numbers = new float[floatBuffer];
			lock (numbers)
			{
				for (int i = 0; i < numbers.Length; i++)
				{
					numbers[i] = (float)generator.NextDouble();
				}
				index = 0;
			}
		}

		/// <summary>
		/// Returns a random float in the range [0.0f, 1.0f).
		/// </summary>
		public static float Unit()
		{
			float result = 0.0f;
			lock (numbers)
			{
				result = numbers[index];
				if (++index == numbers.Length) index = 0;
			}
			return result;
		}

		/// <summary>
		/// Generates a random float in the range [min, max).
		/// </summary>
		public static float Range(float min, float max)
		{
			float result = 0.0f;
			lock (numbers)
			{
				result = numbers[index];
				if (++index == numbers.Length) index = 0;
			}
			return (max - min) * result + min;
		}

		/// <summary>
		/// Generates a random int in the range [min, max]
		/// </summary>
		public static int Range(int min, int max)
		{
			float result = 0.0f;
			lock (numbers)
			{
				// Nudging down keeps a value near 1 from giving max + 1 after scaling; e.g. with
				// min 0, max 2 the value 0.99 gives 2.
				result = numbers[index] - 0.0000001f;
				if (++index == numbers.Length) index = 0;
			}
			// The span is max + 1 - min, so max is included.
			return (int)((max + 1 - min) * result) + min;
		}

		/// <summary>
		/// Constructs a random vector 3 with x,y,z in the range [0.0f, 1.0f).
		/// </summary>
		public static Vector3 Vector3()
		{
			return new Vector3(Unit(), Unit(), Unit());
		}

		/// <summary>
		/// Constructs a random quaternion with x,y,z,w in the range [0.0f, 1.0f).
		/// </summary>
		public static Quaternion Quaternion()
		{
			return new Quaternion(Unit(), Unit(), Unit(), Unit());
		}

		/// <summary>
		/// Constructs a random matrix with x,y,z,w in the range [0.0f, 1.0f).
		/// </summary>
		public static Matrix Matrix()
		{
			return new Matrix(
				Unit(), Unit(), Unit(), Unit(),
				Unit(), Unit(), Unit(), Unit(),
				Unit(), Unit(), Unit(), Unit(),
				Unit(), Unit(), Unit(), Unit()
				);
		}
	}
}

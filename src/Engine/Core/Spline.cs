/*
 * Defines a curve through control points as cubic Hermite segments whose tangents are half the
 * difference of each point's neighbours, plus a normalized arc-length table for moving along it at
 * even speed. BuildTangents must run before Interpolate and also rebuilds the arc-length table,
 * which itself samples Interpolate. A spline file holds the concrete type name followed by
 * type-specific data, so DeSerialise can create a subclass and let its override read the rest.
 */
using System.IO;
using System.Reflection;

using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Core {
	public class Spline {
		public float Length { get { return length; } }
		/// <summary>
		/// When false, AddPoint, InsertPoint and Remove leave tangents and arc lengths stale until
		/// BuildTangents is called; the indexer setter rebuilds either way.
		/// </summary>
		public bool AutoCalculate { get { return autoCalculate; } set { autoCalculate = value; } }
		
		public Vector3 this[int index] {
			get {
				return points[index];
			}

			set {
				points[index] = value;
				BuildTangents();
			}
		}

		public int NumPoints { get { return points.Count; } }
		public int ArcLengthAccuracy { 
			get {
				if (arcLengths == null) {
					return 0;
				} else {
					return (arcLengths.Length - 1);
				}
			}
		}

		public void AddPoint(Vector3 point) {
			points.Add(point);

			if (autoCalculate) {
				BuildTangents();
			}
		}
		public void UpdatePoint(int index, Vector3 newPoint) {
			points[index] = newPoint;
			
		}

		/// <summary>
		/// Adds the point at local t = 0.5 of the segment starting at index, just after it; nothing
		/// happens with fewer than three points or on the last index, which starts no segment.
		/// </summary>
		public virtual void InsertPoint(int index) {
			if (points.Count < 3 || index == points.Count - 1) {
				return;
			}

			Vector3 newPoint = Interpolate(index, 0.5f);

			points.Insert(index+1, newPoint);

			if (autoCalculate) {
				BuildTangents();
			}
			
		}

		public virtual void Remove(int index) {
			points.RemoveAt(index);

			if (autoCalculate) {
				BuildTangents();
			}
		}

		/// <summary>
		/// Converts a fraction of the curve's length into the spline parameter. A binary search
		/// over the normalized table narrows to the sample index middle that ends the interval
		/// holding t, and t is mapped linearly inside it: with accuracy 100, arcLengths[40] = 0.38,
		/// arcLengths[41] = 0.42 and t = 0.40, the result is 0.40 + (0.02 / 0.04) × 0.01 = 0.405.
		/// </summary>
		public float ParameterizeByArcLength(float t) {
			if (t == 0.0f) {return 0.0f;}
			if (t == 1.0f) {return 1.0f;}

			int middle = arcLengths.Length / 2;		// Guess for t-value
			int high = arcLengths.Length - 1;
			int low = 0;

			int interval;
			while (true) {
				interval = (high - low) / 2;
				if (arcLengths[middle] > t) {
					if (interval == 0) {
						middle = high;
						break;
					}
					high = middle;
					middle -= interval;
				} else {
					if (interval == 0) {
						middle = high;
						break;
					}
					low = middle;
					middle += interval;
				}
			}

			float fToSubtract = t - arcLengths[middle - 1];
			float difference = arcLengths[middle] - arcLengths[middle-1];
			float interLenMiniStep = (1.0f / (arcLengths.Length-1));
			float miniStep = interLenMiniStep * (middle - 1);


			return (miniStep + ((fToSubtract / difference) * interLenMiniStep));

		}

		/// <summary>
		/// Interpolates bewteen 0 and 1 using S curve.
		/// </summary>
		public float EaseCubicSCurve(float t) {
			// t = 0.25 gives 0.1875 - 0.03125 = 0.15625; 0, 0.5 and 1 map to themselves.
			return 3 * (t*t) - 2 * (t*t*t);
		}
		public Vector3 InterpolateByArcLength(float t) {
			return Interpolate(ParameterizeByArcLength(t));
		}
		public Vector3 InterpolateByArcLength(float t, out Vector3 tangent) {
			return Interpolate(ParameterizeByArcLength(t), out tangent);
		}

		/// <summary>
		/// With 5 points, t = 0.6 scales to 2.4, the segment from point 2 at local t 0.4; t = 1
		/// returns the last point.
		/// </summary>
		public Vector3 Interpolate(float t) {
			float scaledT = t * (float)(points.Count - 1);
			int pfrom = (int)scaledT;
			t = (scaledT - pfrom);

			return Interpolate(pfrom, t);
		}

		public Vector3 Interpolate(float t, out Vector3 tangent) {
			float scaledT = t * (float)(points.Count - 1);
			int pfrom = (int)scaledT;
			t = (scaledT - pfrom);

			return Interpolate(pfrom, t, out tangent);
		}

		public Vector3 Interpolate(int from, float t) {
			if ((from + 1) == points.Count) {
				return points[from];
			} else {
				Vector3 pos = Vector3.Hermite(points[from],
												tangents[from],
												points[from + 1],
												tangents[from + 1],
												t);

				return pos;
			}


		}

		public Vector3 Interpolate(int from, float t, out Vector3 tangent) {
			if ((from + 1) == points.Count) {
				tangent = tangents[from];
				return points[from];
			} else {
				Vector3 pos = Vector3.Hermite(points[from],
											tangents[from],
											points[from + 1],
											tangents[from + 1],
											t);

				Vector3.Lerp(ref tangents[from], ref tangents[from + 1], t, out tangent);
				return pos;
			}
		}

		public void BuildTangents() {
			int s = points.Count;
			// Don't allow the use of < 2 point splines.
			if (s < 2) {
			    return;
            }

			// Equal first and last points make the spline closed, so the start tangent wraps
			// around using points[1] and points[s - 2].
			bool isclosed = (points[0] == points[s - 1]);
            tangents = new Vector3[s];

            for (int i = 0; i < s; ++i) {
                if (i == 0) {
                    // Special case start
					if (isclosed) {
						tangents[i] = 0.5f * (points[1] - points[s - 2]);
					} else {
						tangents[i] = 0.5f * (points[1] - points[0]);
					}
                } else if (i == (s - 1)) {
                    // Special case end
					if (isclosed) {
						// Use same tangent as already calculated for first point
						tangents[i] = tangents[0];
					} else {
						tangents[i] = 0.5f * (points[i] - points[i - 1]);
					}
                } else { 
                    tangents[i] = 0.5f * (points[i + 1] - points[i - 1]);
                }
            }

			// Keeps the current accuracy when a table exists, otherwise uses 100 samples.
			if (arcLengths != null) {
				BuildArcLengthTable(arcLengths.Length-1);
			} else {
				BuildArcLengthTable(100);
			}
		}

		/// <summary>
		/// Samples the curve at t = i / accuracy, adds each chord length to a running total, stores
		/// the total as Length, then divides every entry by it so the table runs from 0 to 1.
		/// Tangents must already exist because each sample uses Interpolate.
		/// </summary>
		public void BuildArcLengthTable(int accuracy) {

			arcLengths = new float[accuracy + 1];
			float step = 1.0f / (float)(accuracy);
			Vector3 target = points[0];


			float t = step;
			for (int i = 1; i <= accuracy; i++) {
				// Repeated float steps can pass 1 on the last sample; clamping keeps it on the end
				// point.
				if (t > 1) { t = 1; }
				Vector3 f = Interpolate(t);
				
				Vector3 l = f - target;
				float csl = l.Length();
				target = f;
				arcLengths[i] = arcLengths[i - 1] + csl;
				t += step;
			}
			length = arcLengths[arcLengths.Length-1];
			//normalize
			for (int i = 0; i < arcLengths.Length; i++) {
				arcLengths[i] /= arcLengths[arcLengths.Length-1];
			}

		}

		public void Serialise(string filename) {
            FileStream fs = new FileStream(filename, FileMode.Create);
			BinaryWriter bw = new BinaryWriter(fs);

			bw.Write(GetType().FullName);
			DoSerialise(bw);
			fs.Close();
		}

		public void Serialise(BinaryWriter bw) {
			bw.Write(GetType().FullName);
			DoSerialise(bw);
		}

		/// <summary>
		/// The type is looked up in the executing assembly and built through its parameterless
		/// constructor, which a serialised subclass therefore needs; the virtual DoDeSerialise then
		/// reads that subclass's own layout.
		/// </summary>
		public static Spline DeSerialise(BinaryReader br) {
			string typeName = br.ReadString();
            var assm = Assembly.GetExecutingAssembly();
			System.Type type = assm.GetType(typeName);
			Spline spline = (Spline)System.Activator.CreateInstance(type);
			spline.DoDeSerialise(br);
			return spline;
		}
		public static Spline DeSerialise(string filename) {
			FileStream fs = File.OpenRead(filename);
			byte[] buffer = new byte[fs.Length];
			fs.Read(buffer, 0, buffer.Length);
			fs.Close();

			MemoryStream ms = new MemoryStream(buffer, false);

			BinaryReader br = new BinaryReader(ms);

			string typeName = br.ReadString();
            var assm = Assembly.GetExecutingAssembly();
            System.Type type = assm.GetType(typeName);
			Spline spline = (Spline)System.Activator.CreateInstance(type);
			spline.DoDeSerialise(br);
			return spline;
		}


		protected virtual void DoSerialise(BinaryWriter bw) {
			bw.Write(points.Count);
			for (int i = 0; i < points.Count; i++) {
				Vector3 p = points[i];
				Util.VectorWriter.Write3(bw, ref p);
			}

			// The last value is the arc-length accuracy, the table size minus one.
			bw.Write(arcLengths.Length - 1);
		}

		protected virtual void DoDeSerialise(BinaryReader br) {
			autoCalculate = false;

			int numpoints = br.ReadInt32();
			points = new System.Collections.Generic.List<Vector3>(numpoints);
			for (int i = 0; i < numpoints; i++) {
				points.Add(Util.VectorReader.Read3(br));
			}


			int accuracy = br.ReadInt32();

			// On a new instance BuildTangents builds a 100-sample table first, and the next call
			// replaces it at the stored accuracy.
			BuildTangents();
			BuildArcLengthTable(accuracy);
		}

		public override string ToString() {
			return "Spline";
		}

		// Points
		protected System.Collections.Generic.List<Vector3> points = new System.Collections.Generic.List<Vector3>();
		
		private float length = 0;
		protected bool autoCalculate = false;
		private Vector3[] tangents = null;
		protected float[] arcLengths = null;


	}
}

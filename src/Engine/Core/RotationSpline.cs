/*
 * Extends the position spline with one rotation per control point, kept in a list parallel to the
 * points and blended by spherical interpolation. Inserting, removing and (de)serialising touch
 * both lists together, so index i pairs a point with its rotation.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Core {
	public class RotationSpline : Spline {

        public RotationSpline() { }


		public void AddRotation(Quaternion rotation) {
			rotations.Add(rotation);
		}

		public Quaternion GetRotation(int index) {
			return rotations[index];
		}
		
		public void SetRotation(int index, Quaternion rot) {
			rotations[index] = rot;
		}

		/// <summary>
		/// After the base inserts a midpoint position, the matching rotation is the slerp halfway
		/// between rotations index and index+1, placed at index+1. The guard checks the count
		/// before insertion, which is the same condition the base checked.
		/// </summary>
		public override void InsertPoint(int index) {
			base.InsertPoint(index);

			if (rotations.Count < 3 || index == rotations.Count - 1) {
				return;
			}

			Quaternion newRot = InterpolateRotation(index, 0.5f);
			rotations.Insert(index+1, newRot);

		}

		/// <summary>
		/// Each point is stored as a position followed by its rotation; the arc-length accuracy
		/// comes last.
		/// </summary>
		protected override void DoDeSerialise(BinaryReader br) {
			autoCalculate = false;

			int numpoints = br.ReadInt32();
			points = new List<Vector3>(numpoints);
			rotations = new List<Quaternion>(numpoints);
			for (int i = 0; i < numpoints; i++) {
				points.Add(Util.VectorReader.Read3(br));

				Quaternion rot = Quaternion.Identity;
				Util.QuaternionReader.Read(br, ref rot);
				rotations.Add(rot);
			}


			int accuracy = br.ReadInt32();

			BuildTangents();
			BuildArcLengthTable(accuracy);
		}

		public override void Remove(int index) {
			base.Remove(index);
			rotations.RemoveAt(index);
		}

		protected override void DoSerialise(BinaryWriter bw) {
			bw.Write(points.Count);
			for (int i = 0; i < points.Count; i++) {
				Vector3 p = points[i];
				Quaternion q = rotations[i];

				Util.VectorWriter.Write3(bw, ref p);
				Util.QuaternionWriter.Write(bw, ref q);
			}

			bw.Write(arcLengths.Length - 1);
		}


		public void UpdatePoint(int index, Vector3 newPoint, Quaternion newRotation) {
			base.UpdatePoint(index, newPoint);
			rotations[index] = newRotation;
		}

		public void UpdatePoint(int index, Quaternion newRotation) {
			rotations[index] = newRotation;
		}


		/// <summary>
		/// With 5 rotations, t = 0.6 scales to 2.4, so rotations 2 and 3 are slerped at 0.4; t = 1
		/// lands on the last index and returns it unchanged.
		/// </summary>
		public Quaternion InterpolateRotation(float t) {
			float scaledT = t * (float)(rotations.Count - 1);
			int pfrom = (int)scaledT;
			t = (scaledT - pfrom);

			return InterpolateRotation(pfrom, t);
		}

		public Quaternion InterpolateRotation(int from, float t) {
			if ((from + 1) == rotations.Count)
				return rotations[from];
			return Quaternion.Slerp(rotations[from], rotations[from + 1], t);
		}

		// Points
		private System.Collections.Generic.List<Quaternion> rotations = new System.Collections.Generic.List<Quaternion>();
	}
}

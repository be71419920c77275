/*
 * Models an ellipse lying in the local X–Z plane, with two radii, a center and a rotation, and
 * finds its two focal points in world space. Both main constructors square the radii, take the
 * center-to-focus distance from them, store the reciprocals of the squares and then place the
 * foci. Changing Center, Rotation or a radius later needs a new CalculateFocalPoints call.
 * Serilise and DeSerilise use the same order: radii, center, rotation.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;

using Belvavio.Engine.Util;

namespace Belvavio.Engine.Collision {
	public class Ellipse {
		public Ellipse(float radiusX, float radiusZ) {
			this.RadiusX = radiusX;
			this.RadiusZ = radiusZ;
			
			// These fields hold the squared radii only until the focus distance is found, and are
			// inverted below; radius 2 gives 4, then 0.25.
			this.InvSqRadiusX = radiusX * radiusX;
			this.InvSqRadiusZ = radiusZ * radiusZ;

			// The focus distance is the square root of the larger squared radius minus the
			// smaller; radii 5 and 3 give sqrt(25 - 9) = 4.
			if (this.InvSqRadiusX > this.InvSqRadiusZ)
				centerToFocus = (float)Math.Sqrt((double)this.InvSqRadiusX - (double)this.InvSqRadiusZ);
			else
				centerToFocus = (float)Math.Sqrt((double)this.InvSqRadiusZ - (double)this.InvSqRadiusX);

			this.InvSqRadiusX = 1 / this.InvSqRadiusX;
			this.InvSqRadiusZ = 1 / this.InvSqRadiusZ;

			this.CalculateFocalPoints();
		}

		public Ellipse(float radiusX, float radiusZ, Vector3 center) {
			this.Center = center;
			this.RadiusX = radiusX;
			this.RadiusZ = radiusZ;

			this.InvSqRadiusX = radiusX * radiusX;
			this.InvSqRadiusZ = radiusZ * radiusZ;

			if (this.InvSqRadiusX > this.InvSqRadiusZ)
				centerToFocus = (float)Math.Sqrt((double)this.InvSqRadiusX - (double)this.InvSqRadiusZ);
			else
				centerToFocus = (float)Math.Sqrt((double)this.InvSqRadiusZ - (double)this.InvSqRadiusX);

			this.InvSqRadiusX = 1 / this.InvSqRadiusX;
			this.InvSqRadiusZ = 1 / this.InvSqRadiusZ;

			this.CalculateFocalPoints();
		}

		public Vector3 FocusPoint1 { get { return focusPoint1; } }
		public Vector3 FocusPoint2 { get { return focusPoint2; } }

        public Quaternion Rotation = Quaternion.Identity;

        public Vector3 Center;
		public float RadiusX;
		public float RadiusZ;
		public float InvSqRadiusX;
		public float InvSqRadiusZ;
		private float centerToFocus;

		private Vector3 focusPoint1 = Vector3.Zero;
		private Vector3 focusPoint2 = Vector3.Zero;

		public string Name;

		/// <summary>
		/// Places the foci on the longer local axis at plus and minus sqrt(major² - minor²), then
		/// rotates them by Rotation and moves them by Center. Radii 5 and 3 at the origin with
		/// identity rotation give (4,0,0) and (-4,0,0); equal radii put both foci on the center.
		/// </summary>
		public void CalculateFocalPoints() {
			double majorAxis = Math.Max(this.RadiusX, this.RadiusZ);
			double minorAxis = Math.Min(this.RadiusX, this.RadiusZ);

			float foci = (float)Math.Sqrt((majorAxis * majorAxis - minorAxis * minorAxis));
			this.focusPoint1 = Vector3.Zero;
			this.focusPoint2 = Vector3.Zero;

			// A tie or a longer Z radius puts the foci on Z.
			if (this.RadiusX > this.RadiusZ) {
				focusPoint1.X = foci;
				focusPoint2.X = -foci;
			} else {
				focusPoint1.Z = foci;
				focusPoint2.Z = -foci;
			}

			Vector3.Transform(ref focusPoint1, ref Rotation, out focusPoint1);
			Vector3.Transform(ref focusPoint2, ref Rotation, out focusPoint2);

			focusPoint1 = focusPoint1 + Center;
			focusPoint2 = focusPoint2 + Center;
		}
		/// <summary>
		/// Copies the radii, derived values, center, foci and rotation, so the copy is usable
		/// without recomputing its foci.
		/// </summary>
		public Ellipse(Ellipse source) {
			this.RadiusX = source.RadiusX;
			this.RadiusZ = source.RadiusZ;
			this.InvSqRadiusX = source.InvSqRadiusX;
			this.InvSqRadiusZ = source.InvSqRadiusZ;
			this.centerToFocus = source.centerToFocus;

			this.Center = source.Center;
			this.focusPoint1 = source.focusPoint1;
			this.focusPoint2 = source.focusPoint2;
			this.Rotation = source.Rotation;
		}

		public override string ToString() {
			return this.Name;
		}

		public static Ellipse DeSerilise(BinaryReader br) {
			// Rotation is read after construction, so the focal points are built with an identity
			// rotation; CalculateFocalPoints is called again to apply the loaded one.
			Ellipse e = new Ellipse(br.ReadSingle(), br.ReadSingle(), VectorReader.Read3(br));
			QuaternionReader.Read(br, ref e.Rotation);
			e.CalculateFocalPoints();
			return e;
		}

		/// <summary>
		/// The field order here must match the reads in DeSerilise.
		/// </summary>
		public void Serilise(BinaryWriter bw) {
			bw.Write(this.RadiusX);
			bw.Write(this.RadiusZ);
			VectorWriter.Write3(bw, ref this.Center);
			QuaternionWriter.Write(bw, ref this.Rotation);
		}
	}
}

/*
 * Draws a flat grid of light-gray lines in the XZ plane at y = 0, centred on the origin, and finds
 * the grid point nearest a position for snapping. Render and GetClosestCorner walk the same
 * lattice, from minus half the size upward in steps of scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Belvavio.Engine.Core;

namespace Belvavio.Engine.Graphics
{
	/// <summary>
	/// A simple grid for snap-to-grid objects
	/// </summary>
	public class Grid : SceneObject
	{
		private bool hide;
		public bool HideGrid { get { return hide; } set { hide = value; } }
		private float width;
		private float height;
		private float scale;

		public Grid(string name, float width, float height, float scale)
			: base(name)
		{
			this.width = width;
			this.height = height;
			this.scale = scale;
		}

		public override void Update()
		{
			base.Update();
		}

		public override void Render()
		{
			if (!hide)
			{
				// Despite their names these hold minus half the size: width 4 and scale 1 give
				// lines at x = -2, -1, 0 and 1, stopping below +2.
				float halfHeight = -height * 0.5f;
				float halfWidth = -width * 0.5f;

				for (float x = halfWidth; x < -halfWidth; x += scale)
				{
					LineRenderer.Instance.DrawLine(new Vector3(x, 0, halfHeight), new Vector3(x, 0, -halfHeight), Color.LightGray);
				}

				for (float z = halfHeight; z < -halfHeight; z += scale)
				{
					LineRenderer.Instance.DrawLine(new Vector3(halfWidth, 0, z), new Vector3(-halfWidth, 0, z), Color.LightGray);
				}
			}

			base.Render();
		}

		public Vector3 GetClosestCorner(Vector3 pos)
		{
			float halfHeight = -height * 0.5f;
			float halfWidth = -width * 0.5f;

			float distance = float.MaxValue;
			Vector3 closest = Vector3.Zero;

			for (float x = halfWidth; x < -halfWidth; x += scale)
			{
				// check corner at x
				Vector3 locA = new Vector3(x, 0, halfHeight);
				// Squared lengths order points as real distances do; the strict comparison keeps
				// the first of equally near points, and Vector3.Zero comes back if no point is
				// visited.
				float adist = (pos - locA).LengthSquared();
				if (adist < distance)
				{
					distance = adist;
					closest = locA;
				}

				// check corners at x, z
				for (float z = halfHeight; z < -halfHeight; z += scale)
				{
					Vector3 locB = new Vector3(x, 0, z);
					float bdist = (pos - locB).LengthSquared();
					if (bdist < distance)
					{
						distance = bdist;
						closest = locB;
					}
				}
			}

			return closest;
		}
	}
}

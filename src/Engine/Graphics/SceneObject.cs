/*
 * A node in a scene tree: each object keeps a local position, rotation and scale, and optionally a
 * bone and a parent. Update turns these into a world matrix, a world position and a world bounding
 * box that also encloses the children, recursing down the tree. Every constructor chains to the
 * one that registers the object with SceneManager, and Dispose unregisters it. AttachChild and
 * Detach move nodes between parents and call OnAttach or OnDetach only when the tree's top node is
 * SceneManager's Root. Each child list is guarded by a lock on that list, and helper methods turn
 * or move an object toward targets.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Belvavio.Engine.Core;
using Belvavio.Engine.Physics;

namespace Belvavio.Engine.Graphics
{
	public abstract class SceneObject
	{
		//Node stuff
		protected SceneObject parent;

		/// <summary>
		/// Rebuilt on every Update from scale, rotation, position, bone and parent, so values
		/// written here directly last only until the next Update.
		/// </summary>
		public Matrix WorldTransform = Matrix.Identity;
		public Vector3 Position = Vector3.Zero;
		public Vector3 WorldPosition = Vector3.Zero;
		public Quaternion Rotation = Quaternion.Identity;
		public Vector3 Scale = new Vector3(1, 1, 1);
		/// <summary>
		/// Velocity-like push applied by Update; only X and Z move the object, and it decays each
		/// update while large enough.
		/// </summary>
		public Vector3 Force = Vector3.Zero;

		/// <summary>
		/// Shared by all objects and read by Update and the controller call; it is set outside this
		/// class.
		/// </summary>
		public static float DeltaTimeSeconds;
		public static float TotalTimeSeconds;

		/// <summary>
		/// Cleared at each Update and set only by Visible(camera), so it reflects the most recent
		/// culling test made after the last Update.
		/// </summary>
		private bool isVisible;
		public bool IsVisible { get { return isVisible; } }

		/// <summary>
		/// Counts updates so that the rotation can be renormalised periodically.
		/// </summary>
		private int numUpdates;

		private SceneObjectController sceneController = null;
		public SceneObjectController SceneController
		{
			get { return this.sceneController; }
			set { this.sceneController = value; }
		}

		public delegate void Visitor(SceneObject node);

		private Bone attachedBone = null;

		public BoundingBox WorldBoundingBox = new BoundingBox();
		/// <summary>
		/// Unscaled local box; scaledBoundingBox is derived from it by the Scale methods.
		/// </summary>
		private BoundingBox boundingBox = new BoundingBox();
		private BoundingBox scaledBoundingBox = new BoundingBox();

		private List<SceneObject> childObjects = new List<SceneObject>();

		/// <summary>
		/// Composes rotations up the parent chain: parent's derived rotation, then the bone's
		/// rotation if one is attached, then this object's own Rotation.
		/// </summary>
		public Quaternion GetDerivedRotation()
		{
			if (this.attachedBone != null)
			{
				if (this.parent == null) { return Quaternion.CreateFromRotationMatrix(this.attachedBone.Transform) * this.Rotation; }
				else { return parent.GetDerivedRotation() * Quaternion.CreateFromRotationMatrix(this.attachedBone.Transform) * this.Rotation; }
			}
			else
			{
				if (this.parent == null) { return this.Rotation; }
				else { return parent.GetDerivedRotation() * this.Rotation; }
			}
		}

		public SceneObject Parent { get { return parent; } }
		public Bone AttachedBone { get { return attachedBone; } set { attachedBone = value; } }

		protected List<SceneObject> Children { get { return childObjects; } }
		public IEnumerable<SceneObject> DepthFirst
		{
			get
			{
				// The iterator holds this node's list lock across its yields, so the lock stays
				// held until enumeration has moved past this subtree or the enumerator is
				// disposed.
				lock (childObjects)
				{
					yield return this;

					foreach (SceneObject child in childObjects)
					{
						foreach (SceneObject descendant in child.DepthFirst)
						{
							yield return descendant;
						}
					}
				}
			}
		}

		private static int objectsCreated =0;
		public String Name { get {return name;} }

		/// <summary>
		/// Setting the box overwrites both the original and the scaled box, so any earlier scale is
		/// not applied to it until a Scale method is called again.
		/// </summary>
		public BoundingBox BoundingBox { get { return boundingBox; } set { this.scaledBoundingBox = this.boundingBox = value; } }

		protected Color boundingBoxColor = Color.Yellow;
		// Constructors
		private String name = String.Empty;
		protected SceneObject(String name)
		{
			this.name = name;
			SceneManager.Instance.RegisterSceneObject(this);
		}


		/// <summary>
		/// Copies only position and rotation from the source; the name gets a counter from the
		/// shared static, e.g. "Tree" becomes "Tree7".
		/// </summary>
		protected SceneObject(SceneObject source, String name)
			: this(name + Interlocked.Increment(ref objectsCreated))
		{
			this.Position = source.Position;
			this.Rotation = source.Rotation;
		}

		// Constructors
		protected SceneObject(String name, Vector3 position, Quaternion rotation)
			: this(name)
		{
			this.Position = position;
			this.Rotation = rotation;

			SceneManager.Instance.RegisterSceneObject(this);
		}

		/// <summary>
		/// Interlocked.Increment keeps generated names like "SceneObject3" distinct even when
		/// objects are created on several threads.
		/// </summary>
		protected SceneObject()
			: this("SceneObject" + Interlocked.Increment(ref objectsCreated))
		{

		}

		protected SceneObject(SceneObject parent)
			: this("SceneObject" + Interlocked.Increment(ref objectsCreated))
		{
			if (parent != null) { parent.AttachChild(this); }
		}

		protected SceneObject(String name, SceneObject parent)
			: this(name)
		{
			if (parent != null) { parent.AttachChild(this); }
		}

		protected SceneObject(String name, SceneObject parent, Vector3 position, Quaternion rotation)
			: this(name, position, rotation)
		{
			parent.AttachChild(this);
		}

		/// <summary>
		/// Recurses down the subtree so that every descendant is hidden as well.
		/// </summary>
		public virtual void OnDetach()
		{
			Hide();
			lock (Children)
			{
				foreach (SceneObject child in Children)
				{
					child.OnDetach();
				}
			}
		}

		public virtual void OnAttach()
		{
			Show();
			lock (Children)
			{
				foreach (SceneObject child in Children)
				{
					child.OnAttach();
				}
			}
		}

		public virtual void Show() { }
		public virtual void Hide() { }

		// Node hierachy stuff

        /// <summary>
        /// Attaches child to this
        /// </summary>
		public virtual void AttachChild(SceneObject childObject)
		{
			System.Diagnostics.Trace.Assert(childObject != this);

			// Detaching first removes the child from any previous parent's list, so a node is
			// never listed under two parents.
			childObject.Detach();
			childObject.parent = this;

			// Walks up to the top node; OnAttach is only called when that node is the scene root.
			SceneObject ancestor = this;
			for (; ancestor.parent != null; ancestor = ancestor.parent);

			if (ancestor == SceneManager.Instance.Root) { childObject.OnAttach(); }

			// The list is changed last, after OnAttach has run on the child's own subtree.
			lock (childObjects) { childObjects.Add(childObject); }
		}

        /// <summary>
        /// Attaches child to this and offset it
        /// </summary>
		public void AttachChild(SceneObject childObject, Vector3 posOffset, Quaternion rotOffset)
		{
			lock (childObject)
			{
				this.AttachChild(childObject);
				// Position and rotation become offsets from the parent, because Update multiplies
				// them by the parent's world matrix.
				childObject.Position = posOffset;
				childObject.Rotation = rotOffset;
			}
		}

        /// <summary>
        /// Detaches this node from its parent
        /// </summary>
		public virtual void Detach()
		{
			this.attachedBone = null;

			// The walk to the top runs before parent is cleared, since after that this node would
			// be its own top node.
			SceneObject ancestor = this;
			for (; ancestor.parent != null; ancestor = ancestor.parent) ;

			if (ancestor == SceneManager.Instance.Root) { this.OnDetach(); }

			if (this.parent != null)   // not root node
			{
				// Monitor locks are reentrant, so this works when called from Dispose while the
				// same thread already holds the parent's list lock.
				lock (this.parent.childObjects) { this.parent.childObjects.Remove(this); }
			}
			this.parent = null;
		}

        /// <summary>
        /// Returns if this is seen by the camera
        /// </summary>
		public bool Visible(Camera fromCamera)
		{
			// Records the result in isVisible as well as returning it; a box that is only partly
			// inside the frustum still counts as visible.
			return this.isVisible = (fromCamera.Frustum.Contains(this.WorldBoundingBox) != ContainmentType.Disjoint);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			this.Rotation = Quaternion.CreateFromAxisAngle(axis, angle) * this.Rotation;
			// Keeps the quaternion at unit length so that float error does not build up into
			// scaling.
			this.Rotation.Normalize();
		}

		public void Translate(Vector3 direction, float scale)
		{
			// The direction is taken in the object's local frame; TranslateWorld below uses it
			// unrotated.
			Vector3 pos = Vector3.Transform(direction, this.Rotation);

			this.Position += (pos * scale);
		}

		public void TranslateWorld(Vector3 direction, float scale)
		{
			this.Position += (direction * scale);
		}

		protected virtual void OnScaleChange() { }

        /// <summary>
        /// Scales object uniformly
        /// </summary>
        public void ScaleUniform(float scale)
        {
            this.Scale.X = this.Scale.Y = this.Scale.Z = scale;
            // Example: a box from (-1,-2,-1) to (1,2,1) scaled by 2 becomes (-2,-4,-2) to (2,4,2).
            this.scaledBoundingBox.Min = this.boundingBox.Min * scale;
            this.scaledBoundingBox.Max = this.boundingBox.Max * scale;
            this.OnScaleChange();
        }

        /// <summary>
        /// Scales object non uniformly along original axes
        /// </summary>
        public void ScaleNoneUniform(float x, float y, float z)
        {
            this.Scale.X = x;
            this.Scale.Y = y;
            this.Scale.Z = z;

            // Adjust bounding box
            float minX = this.boundingBox.Min.X * x;
            float minY = this.boundingBox.Min.Y * y;
            float minZ = this.boundingBox.Min.Z * z;
            float maxX = this.boundingBox.Max.X * x;
            float maxY = this.boundingBox.Max.Y * y;
            float maxZ = this.boundingBox.Max.Z * z;

            // The scaled box becomes a cube: scaling (-1,-2,-1)..(1,2,1) by (3,1,1) gives minimums
            // -3,-2,-1 and maximums 3,2,1, so every axis spans -3..3.
            float newMin = Math.Min(minZ, Math.Min(minX, minY));
            float newMax = Math.Max(maxZ, Math.Max(maxX, maxY));

            this.scaledBoundingBox.Min.X = this.scaledBoundingBox.Min.Y = this.scaledBoundingBox.Min.Z = newMin;
            this.scaledBoundingBox.Max.X = this.scaledBoundingBox.Max.Y = this.scaledBoundingBox.Max.Z = newMax;

            this.OnScaleChange();
        }

        /// <summary>
        /// Scales object non uniformly along original axes
        /// </summary>
        public void ScaleNoneUniform(Vector3 scale)
        {
            this.Scale.X = scale.X;
            this.Scale.Y = scale.Y;
            this.Scale.Z = scale.Z;

            // Adjust bounding box
            float minX = this.boundingBox.Min.X * scale.X;
            float minY = this.boundingBox.Min.Y * scale.Y;
            float minZ = this.boundingBox.Min.Z * scale.Z;
            float maxX = this.boundingBox.Max.X * scale.X;
            float maxY = this.boundingBox.Max.Y * scale.Y;
            float maxZ = this.boundingBox.Max.Z * scale.Z;

            // Same cube-shaped result as the float overload.
            float newMin = Math.Min(minZ, Math.Min(minX, minY));
            float newMax = Math.Max(maxZ, Math.Max(maxX, maxY));

            this.scaledBoundingBox.Min.X = this.scaledBoundingBox.Min.Y = this.scaledBoundingBox.Min.Z = newMin;
            this.scaledBoundingBox.Max.X = this.scaledBoundingBox.Max.Y = this.scaledBoundingBox.Max.Z = newMax;

            this.OnScaleChange();
        }

        /// <summary>
        /// Get local coordinate system for this object.
        /// </summary>
        public Matrix GetLocalAxes()
        {
            Matrix axes = Matrix.CreateFromQuaternion(this.Rotation);
            // Negates the third row, so the returned local Z axis points opposite to the rotation
            // matrix's Z row.
            axes.M31 = -axes.M31; axes.M32 = -axes.M32; axes.M33 = -axes.M33;
            return axes;
        }

		public virtual void Update()
		{
			float LenghtSq = this.Force.LengthSquared();
			// Squared length 0.1 is a length of about 0.32; below it the force is left untouched
			// and no movement is applied.
			if (LenghtSq > 0.1f)
			{
				// 625 is 25 squared, so the force is capped at length 25: (30,0,40) becomes
				// (15,0,20).
				if (LenghtSq > 625)
				{
					this.Force.Normalize();
					this.Force *= 25;
				}
				this.Position.X += this.Force.X * SceneObject.DeltaTimeSeconds;
				this.Position.Z += this.Force.Z * SceneObject.DeltaTimeSeconds;
				// Damping: (15,0,20) becomes (13.5,0,18) after one update.
				this.Force *= 0.9f;
			}

			if (this.sceneController != null)
			{
				// The controller runs after the force step and before the world matrix is built,
				// so changes it makes to position or rotation show in this frame.
				this.sceneController.Update(this, SceneObject.DeltaTimeSeconds);
			}

			this.isVisible = false;

			// A diagonal scale matrix; new Matrix() is all zeros, so M44 must be set to 1 here.
			Matrix scalarTransform = new Matrix();
			scalarTransform.M11 = this.Scale.X;
			scalarTransform.M22 = this.Scale.Y;
			scalarTransform.M33 = this.Scale.Z;
			scalarTransform.M44 = 1; //Do not scale the w axis

			Matrix.CreateFromQuaternion(ref this.Rotation, out this.WorldTransform);
			// Scale is applied before rotation, and translation is then written into the fourth
			// row, following XNA's row-vector layout.
			Matrix.Multiply(ref scalarTransform, ref this.WorldTransform, out this.WorldTransform);
			this.WorldTransform.M41 = this.Position.X;
			this.WorldTransform.M42 = this.Position.Y;
			this.WorldTransform.M43 = this.Position.Z;

			if (this.attachedBone != null)
			{
				// The bone transform and then the parent's world matrix are applied after the
				// local transform; the parent's matrix is already current because a parent updates
				// itself before its children.
				Matrix.Multiply(ref this.WorldTransform, ref this.attachedBone.Transform, out this.WorldTransform);
			}

			if (this.parent != null)
			{
				Matrix.Multiply(ref this.WorldTransform, ref this.parent.WorldTransform, out this.WorldTransform);
			}

            this.WorldPosition.X = this.WorldTransform.M41;
            this.WorldPosition.Y = this.WorldTransform.M42;
            this.WorldPosition.Z = this.WorldTransform.M43;

            // Only translated by the world position, not rotated or scaled further, so a rotated
            // object keeps an axis-aligned box built from the scaled local box.
            this.WorldBoundingBox.Min.X = this.scaledBoundingBox.Min.X + this.WorldPosition.X;
            this.WorldBoundingBox.Min.Y = this.scaledBoundingBox.Min.Y + this.WorldPosition.Y;
            this.WorldBoundingBox.Min.Z = this.scaledBoundingBox.Min.Z + this.WorldPosition.Z;
            this.WorldBoundingBox.Max.X = this.scaledBoundingBox.Max.X + this.WorldPosition.X;
            this.WorldBoundingBox.Max.Y = this.scaledBoundingBox.Max.Y + this.WorldPosition.Y;
            this.WorldBoundingBox.Max.Z = this.scaledBoundingBox.Max.Z + this.WorldPosition.Z;

			SceneObject child = null;
			SceneObject[] children;
			lock (childObjects) { children = childObjects.ToArray(); }
			for (int i = 0; i < children.Length; i++)
			{
				// Children are read from a copy taken under the lock, so the list may change
				// while Update runs.
				child = children[i];
				child.Update();

				// After each child updates, the box grows to take in that child's world box, which
				// already includes the child's own descendants.
				this.WorldBoundingBox.Min.X = this.WorldBoundingBox.Min.X < child.WorldBoundingBox.Min.X ? this.WorldBoundingBox.Min.X : child.WorldBoundingBox.Min.X;
				this.WorldBoundingBox.Min.Y = this.WorldBoundingBox.Min.Y < child.WorldBoundingBox.Min.Y ? this.WorldBoundingBox.Min.Y : child.WorldBoundingBox.Min.Y;
				this.WorldBoundingBox.Min.Z = this.WorldBoundingBox.Min.Z < child.WorldBoundingBox.Min.Z ? this.WorldBoundingBox.Min.Z : child.WorldBoundingBox.Min.Z;

				this.WorldBoundingBox.Max.X = this.WorldBoundingBox.Max.X > child.WorldBoundingBox.Max.X ? this.WorldBoundingBox.Max.X : child.WorldBoundingBox.Max.X;
				this.WorldBoundingBox.Max.Y = this.WorldBoundingBox.Max.Y > child.WorldBoundingBox.Max.Y ? this.WorldBoundingBox.Max.Y : child.WorldBoundingBox.Max.Y;
				this.WorldBoundingBox.Max.Z = this.WorldBoundingBox.Max.Z > child.WorldBoundingBox.Max.Z ? this.WorldBoundingBox.Max.Z : child.WorldBoundingBox.Max.Z;

			}

			//Realign
			if ((++this.numUpdates) > 60)
			{
				// The counter goes up before the test, so renormalisation happens on every 61st
				// update.
				this.numUpdates = 0;
				this.Rotation.Normalize();
			}
		}

        public virtual void Render()
        {
            // The base implementation only recurses into children under the list lock; subclasses
            // draw the object itself.
            lock (childObjects) { for (int i = 0; i < this.childObjects.Count; i++) { this.childObjects[i].Render(); } }
        }

		public virtual void Dispose(bool disposeChildren)
		{
			if (disposeChildren)
			{
				lock (childObjects)
				{
					// Each child's Dispose calls Detach, which removes it from this list, so the
					// loop ends once the list is empty.
					while (childObjects.Count > 0)
					{
						this.childObjects[0].Dispose(true);
					}
				}
			}
			// Detach runs after the children are gone, so OnDetach then only reaches this node.
			this.Detach();
			SceneManager.Instance.UnRegisterSceneObject(this);
		}

		public virtual void DisposeChildren()
		{
			lock (childObjects)
			{
				while (childObjects.Count > 0)
				{
					this.childObjects[0].Dispose(true);
				}
			}
		}

		public void VisitDepthFirst(Visitor visitor)
		{
			// Pre-order: the visitor sees a node before any of its children.
			visitor(this);

			lock (childObjects)
			{
				for (int i = 0; i < this.childObjects.Count; i++)
				{
					this.childObjects[i].VisitDepthFirst(visitor);
				}
			}
		}

        /// <summary>
        /// Rotates this object to face a world object
        /// </summary>
        public void FaceObject(SceneObject target)
        {
            Vector3 toObj = target.WorldPosition - this.WorldPosition;
            // Only the bearing in the XZ plane counts; height differences are ignored.
            toObj.Y = 0;
            // A target straight above or below gives a zero vector after Y is cleared;
            // as in FaceLocation, the rotation is then reset.
            if (toObj.LengthSquared() < float.Epsilon) { this.Rotation = Quaternion.Identity; return; }
            toObj.Normalize();
            // Replaces the whole rotation, so any earlier pitch or roll is lost.
            this.Rotation = SpecialMath.GetRotationTo(Vector3.UnitZ, toObj);
        }

        /// <summary>
        /// Turn to face a location
        /// </summary>
        public void FaceLocation(Vector3 location)
        {
            Vector3 toLocation = location - this.WorldPosition;
            toLocation.Y = 0;
            if (toLocation.LengthSquared() < float.Epsilon) { this.Rotation = Quaternion.Identity; return; }
            toLocation.Normalize();
            this.Rotation = SpecialMath.GetRotationTo(Vector3.UnitZ, toLocation);
        }

        //Custom look at
        public void LookAt(Vector3 target, Vector3 upVector)
        {
            // Skipped when the eye is on the target or the look direction is parallel to up, where
            // the look-at matrix is not defined.
            if (Vector3.Cross(upVector, target - this.Position) == Vector3.Zero || this.Position == target) { return; }
            Matrix view = Matrix.Identity;
            // Uses the local Position, not WorldPosition, as the eye point.
            Matrix.CreateLookAt(ref this.Position, ref target, ref upVector, out view);
            // Inverting the view matrix gives the eye's world matrix, from which the rotation is
            // taken.
            this.Rotation = Quaternion.CreateFromRotationMatrix(Matrix.Invert(view));
        }

        /// <summary>
        /// Rotates to a specific object
        /// </summary>
        public void RotateToObject(SceneObject target, float maxAngle)
        {
            Vector2 toTarget = Vector2.Zero;
            Vector2 ourFacing = Vector2.Zero;
            toTarget.X = target.WorldPosition.X - this.WorldPosition.X;
            toTarget.Y = target.WorldPosition.Z - this.WorldPosition.Z;
            // Uses the negated first row of the world matrix (the local X axis) in the XZ plane as
            // the reference direction.
            ourFacing.X = -WorldTransform.M11;
            ourFacing.Y = -WorldTransform.M13;
            toTarget.Normalize();
            ourFacing.Normalize();
            // Clamped so that float error cannot push the dot product outside the domain of Acos.
            float result = MathHelper.Clamp(toTarget.X * ourFacing.X + toTarget.Y * ourFacing.Y, -1.0f, 1.0f);
            // Measures how far the target is from perpendicular to the reference axis: a dot of
            // 0.5 gives pi/3 - pi/2, about -0.52.
            float temp = (float)Math.Acos(result) - (float)Math.PI / 2;
            // The step becomes the smaller of maxAngle and the remaining offset, e.g. 0.1 stays
            // 0.1 when the offset is 0.52.
            if (temp > 0 && temp < maxAngle) { maxAngle = temp; }
            else if (temp <= 0 && -temp < maxAngle) { maxAngle = -temp; }
            // The sign of the dot product picks the turning direction about Y; a dot of 0.5 turns
            // by -0.1.
            if (result < 0) { this.Rotation *= Quaternion.CreateFromAxisAngle(Vector3.UnitY, maxAngle); }
            else { this.Rotation *= Quaternion.CreateFromAxisAngle(Vector3.UnitY, -maxAngle); }
        }

        /// <summary>
        /// Rotates to specific object if main with in a certain angle
        /// </summary>
        public bool RotateToObjectIf(SceneObject target, float maxTargetAngle, float maxAngle)
        {
            Vector2 toTarget = Vector2.Zero;
            Vector2 ourFacing = Vector2.Zero;
            toTarget.X = target.WorldPosition.X - this.WorldPosition.X;
            toTarget.Y = target.WorldPosition.Z - this.WorldPosition.Z;
            ourFacing.X = -WorldTransform.M11;
            ourFacing.Y = -WorldTransform.M13;
            toTarget.Normalize();
            ourFacing.Normalize();
            float result = MathHelper.Clamp(toTarget.X * ourFacing.X + toTarget.Y * ourFacing.Y, -1.0f, 1.0f);
            float temp = (float)Math.Acos(result) - (float)Math.PI / 2;
            // Returns without turning when the target's offset exceeds maxTargetAngle in either
            // direction.
            if (temp > 0 && temp > maxTargetAngle) { return false; }
            else if (temp < 0 && -temp > maxTargetAngle) { return false; }
            if (temp > 0 && temp < maxAngle) { maxAngle = temp; }
            else if (temp <= 0 && -temp < maxAngle) { maxAngle = -temp; }
            if (result < 0) { this.Rotation *= Quaternion.CreateFromAxisAngle(Vector3.UnitY, maxAngle); }
            else { this.Rotation *= Quaternion.CreateFromAxisAngle(Vector3.UnitY, -maxAngle); }
            // True means a turn was applied, even one of zero when the offset was already zero.
            return true;
        }
	}
}

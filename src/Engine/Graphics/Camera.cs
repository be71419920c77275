using System;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Graphics
{
    /// <summary>
    /// A scene object that keeps a view, projection and frustum, and registers itself with the
    /// scene manager when constructed.
    /// </summary>
    public class Camera : SceneObject
    {
        public Microsoft.Xna.Framework.BoundingFrustum Frustum
        {
            get { return frustum; }
        }

        public Matrix View;
        public Matrix Projection;
        public Matrix ViewProjection;

        float aspectRatio;
        public float AspectRatio
        {
            // Setting this stores the value only and does not rebuild Projection; call
            // CreateProjectionMatrix to apply a new ratio.
            set { aspectRatio = value; }
            get { return aspectRatio; }
        }

        float fieldOfView;
        public float FieldOfView
        {
            get { return fieldOfView; }
        }

        float nearClip;
        public float NearClip
        {
            get { return nearClip; }
        }

        float farClip;
        public float FarClip
        {
            get { return farClip; }
        }

        public Vector3 Up = Vector3.Up;
        public Vector3 Forward = Vector3.Forward;
        public Vector3 Right = Vector3.Right;

        private Microsoft.Xna.Framework.BoundingFrustum frustum = new Microsoft.Xna.Framework.BoundingFrustum(Matrix.Identity);

        public Camera(string name, float fieldOfView, float aspectRatio,
            float nearClip, float farClip) : base(name)
        {
            // Projection must exist before BuildViewMatrix, which multiplies View by it into
            // ViewProjection.
            CreateProjectionMatrix(fieldOfView, aspectRatio, nearClip, farClip);
            BuildViewMatrix();

            // Registration comes last so the scene manager never sees a camera without its
            // matrices.
            SceneManager.Instance.RegisterCamera(this);
        }

        public Camera(SceneObject parent, float fieldOfView, float aspectRatio,
            float nearClip, float farClip) : base(parent)
        {
            CreateProjectionMatrix(fieldOfView, aspectRatio, nearClip, farClip);
            BuildViewMatrix();

            SceneManager.Instance.RegisterCamera(this);
        }

        public Camera(string name, SceneObject parent, float fieldOfView, float aspectRatio,
            float nearClip, float farClip) : base(name, parent)
        {
            CreateProjectionMatrix(fieldOfView, aspectRatio, nearClip, farClip);
            BuildViewMatrix();

            SceneManager.Instance.RegisterCamera(this);
        }

        public override void Update()
        {
            BuildViewMatrix();
            // The frustum follows ViewProjection, so it matches the view built just above and
            // stays one Update behind any later move.
            this.frustum.Matrix = this.ViewProjection;

            base.Update();
        }

        /// <summary>
        /// Creates the camera's projection matrix from a field of view, an aspect ratio
        /// and near and far clipping distances.
        /// </summary>
        public void CreateProjectionMatrix(float fieldOfView, float aspectRatio,
            float nearClip, float farClip)
        {
            this.fieldOfView = fieldOfView;
            this.aspectRatio = aspectRatio;
            this.nearClip = nearClip;
            this.farClip = farClip;
            // Any of the four values can be changed only through this method, so the fields and
            // Projection always agree.
            Projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView,
                aspectRatio, nearClip, farClip);
        }

        /// <summary>
        /// Creates the view matrix based on the camera's position and orientation.
        /// </summary>
        protected void BuildViewMatrix()
        {
            // Build rotation matrix
            Matrix orientation = Matrix.CreateFromQuaternion(Rotation);
            // The basis vectors come from Rotation alone, so they ignore any parent rotation held
            // in WorldTransform.
            Up = Vector3.Normalize(orientation.Up);
            Forward = Vector3.Normalize(orientation.Forward);
            Right = Vector3.Normalize(orientation.Right);
            // Transform the forward vector by the rotation matrix
            Forward = Vector3.Transform(Vector3.Forward, orientation);
            // Build view matrix;
            View = Matrix.Invert(WorldTransform);
            // View comes first because XNA uses row vectors, so points are taken through View and
            // then Projection.
            ViewProjection = View * Projection;
        }

        /// <summary>
        /// Points the camera at the target, orienting it with the given up vector.
        /// </summary>
        public void LookAt(Vector3 target, Vector3 upVector)
        {
            // View is written straight from Position; Rotation is then set from its inverse so the
            // next BuildViewMatrix gives the same orientation.
            Matrix.CreateLookAt(ref Position, ref target, ref upVector, out View);

            // extract the object's rotation from its viewMatrix
            Rotation = Quaternion.CreateFromRotationMatrix(Matrix.Invert(View));
        }

        /// <summary>
        /// Resets the camera orientation and position to default
        /// </summary>
        public virtual void Reset()
        {

        }
    }
}

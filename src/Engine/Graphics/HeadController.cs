/*
 * Turns a bone so that its owner's head faces a target object on the horizontal plane. Each Update
 * builds the world-space rotation toward the target and measures how closely the current head
 * direction already points at it. It then ramps a blend weight up or down at blendSpeed per unit
 * of dt, depending on a dot-product threshold. Last, it slerps the bone's rotation toward the
 * target rotation, expressed relative to the entity's derived rotation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace Belvavio.Engine.Graphics
{
    public class HeadController : BoneController
    {
        private SceneObject lookat;

        /// <summary>
        /// Blend weight, kept between 0 and 1 across frames; a null LookAt returns early and leaves
        /// it unchanged.
        /// </summary>
        private float ammount;
        private float constraint;
        private float blendSpeed;

        public SceneObject LookAt { set { this.lookat = value; } get { return this.lookat; } }

        public HeadController(Entity slavedObject, Bone slavedBone, float constraint, float blendSpeed)
            : base(slavedObject, slavedBone)
        {
            this.constraint = constraint;
            this.blendSpeed = blendSpeed;
        }

        public override void Update(float dt)
        {
            if (lookat == null) return;

            Vector3 bonePos = (slavedBone.v0 + slavedObject.WorldPosition);

            Vector3 look = lookat.WorldPosition - bonePos;
            // Flattening to Y = 0 keeps the head turning only left and right; a target straight
            // above or below leaves a zero vector, so the bone keeps its last rotation then.
            look.Y = 0.0f;
            if (look.LengthSquared() == 0.0f) return;
            look.Normalize();
            // Z is negated on both look and headDir, which leaves their dot product unchanged; the
            // flip matters only for the direction handed to CreateLookAt.
            look.Z = -look.Z;

            Matrix lookMatrix = Matrix.CreateLookAt(Vector3.Zero, look, Vector3.UnitY);
            Quaternion rotation = Quaternion.CreateFromRotationMatrix(lookMatrix);

            Vector3 headDir = Vector3.Transform(Vector3.UnitZ, slavedBone.q0 * slavedObject.GetDerivedRotation());
            headDir.Normalize();
            headDir.Z = -headDir.Z;
            float dot = Vector3.Dot(look, headDir);

            rotation.Normalize();

            // Inside the cone set by constraint the weight rises, and outside it the weight falls:
            // with blendSpeed 2 and dt 0.1 it moves 0.2 per call, so it goes from 0 to 1 in five
            // calls.
            if (dot > constraint)
            {
                ammount += dt * blendSpeed;
                if (ammount > 1.0f) ammount = 1.0f;
            }
            else
            {
                ammount -= dt * blendSpeed;
                if (ammount < 0.0f) ammount = 0.0f;
            }

            // XNA quaternion division multiplies by the inverse, which moves the world-space
            // target rotation into the entity's own frame before blending.
            slavedBone.q0 = Quaternion.Slerp(slavedBone.q0, rotation / slavedObject.GetDerivedRotation(), ammount);
            System.Diagnostics.Trace.Assert(!float.IsNaN(slavedBone.q0.X));
            System.Diagnostics.Trace.Assert(!float.IsNaN(slavedBone.q0.Y));
            System.Diagnostics.Trace.Assert(!float.IsNaN(slavedBone.q0.Z));
            System.Diagnostics.Trace.Assert(!float.IsNaN(slavedBone.q0.W));

            System.Diagnostics.Trace.Assert(!float.IsInfinity(slavedBone.q0.X));
            System.Diagnostics.Trace.Assert(!float.IsInfinity(slavedBone.q0.Y));
            System.Diagnostics.Trace.Assert(!float.IsInfinity(slavedBone.q0.Z));
            System.Diagnostics.Trace.Assert(!float.IsInfinity(slavedBone.q0.W));
        }
    }
}

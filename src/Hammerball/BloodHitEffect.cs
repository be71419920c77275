/*
 * Simulates one blood droplet flung from a hit player. BeginEffect launches the system's first
 * emitter from the spine on a randomized upward arc away from the attacker, and each Update bends
 * that arc under gravity. When the emitter's world height drops below zero, it lays a decal
 * through the owning group and disables itself. The next Update then detaches the emitter and
 * returns its index to the group's free list, and the Detached flag limits that return to one per
 * use.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Util;
using Belvavio.Engine.Core;
using Belvavio.Engine.Physics;

namespace Belvavio.Hammerball
{
    public class BloodHitEffect : BloodEffectInstance
    {
        /// <summary>
        /// Lets BloodEffectGroup build pooled BloodHitEffect instances through the abstract factory
        /// it is given.
        /// </summary>
        public class BloodHitEffectFactory : BloodEffectFactory
        {
            public override BloodEffectInstance Construct(BloodEffectGroup effectGroup, int id, ParticleSystem system)
            {
                return new BloodHitEffect(effectGroup, id, system);
            }
        }

        private ParticleEmitter effectEmitter;
        private Vector3 arcDirection;
        private float arcVelocity;
        private float arcGravity;

        Vector2 minSize;
        Vector2 maxSize;

        private CommonAffector3 particleAffector;
        private float time;

        private Vector3 lastFramePos;

        /// <summary>
        /// Set after the emitter has been detached and freed; cleared when a decal is laid, which
        /// arms the one-time release in Update.
        /// </summary>
        private bool Detached;

        public BloodHitEffect(BloodEffectGroup effectGroup, int effectId, ParticleSystem effectSystem)
            : base(effectGroup, effectId, effectSystem)
        {
            this.effectEmitter = effectSystem.GetEmitter(0);
            this.particleAffector = effectSystem.GetAffector(0) as CommonAffector3;

            // Base sizes are read once so that the per-hit size factor in BeginEffect scales these
            // values instead of compounding on the last hit's sizes.
            minSize = this.effectEmitter.MinSize;
            maxSize = this.effectEmitter.MaxSize;
        }

        public override void BeginEffect(HB_Player hitPlayer, Entity attacker)
        {
            Bone spineBone = hitPlayer.Model.GetBoneByName("spine");

            effectEmitter.InterpolationDirty = true;
            effectSystem.KillParticles = true;

            // Horizontal direction from attacker to hit player; Y is zeroed on both points so that
            // a height difference does not tilt the spray.
            Vector3 Direction = Vector3.Normalize(new Vector3(hitPlayer.WorldPosition.X, 0, hitPlayer.WorldPosition.Z) - new Vector3(attacker.WorldPosition.X, 0, attacker.WorldPosition.Z));
            // RandomDeviant receives an angle of π/8, that direction and the hit player's up
            // vector; the result then has its vertical part cut to a quarter.
            Vector3 arc = SpecialMath.RandomDeviant(0.5f * MathHelper.PiOver4, Direction, hitPlayer.WorldTransform.Up);
            arc.Y *= 0.25f;
            // Adding 1.5 upward before normalizing tilts the launch up: a flat (1,0,0) becomes
            // (1,1.5,0), which normalizes to about (0.55,0.83,0), roughly 56° above the ground.
            arcDirection = Vector3.Normalize(arc + Vector3.UnitY * 1.5f);
            // Speed is 5 + 3.5·Rand.Unit() and stays constant in flight, because Update only turns
            // the direction; gravity is a fixed 6.
            arcVelocity = (5.0f + Rand.Unit() * 3.5f);
            arcGravity = 6.0f;

            // Starts at the hit player's position offset by the spine bone's v0, and WorldPosition
            // is set to the same point.
            effectEmitter.Position = hitPlayer.WorldPosition + spineBone.v0;
            effectEmitter.WorldPosition = effectEmitter.Position;
            // One lifetime of 0.15 + 0.15·Rand.Unit() is used for both min and max, and the size
            // factor 0.6 + 0.6·Rand.Unit() scales the cached base sizes.
            float lifeTime = 0.15f + Rand.Unit() * 0.15f;
            effectEmitter.MinLifeTime = lifeTime;
            effectEmitter.MaxLifeTime = lifeTime;

            float size = 0.6f + Rand.Unit() * 0.6f;
            effectEmitter.MinSize = minSize * size;
            effectEmitter.MaxSize = maxSize * size;

            effectEmitter.MinSpawnCount = 1;
            effectEmitter.MaxSpawnCount = 1;

            effectEmitter.Enable = true;

            // Attached to the scene root here; Update detaches it after landing.
            SceneManager.Instance.Root.AttachChild(effectEmitter);

            lastFramePos = effectEmitter.Position;

            time = 0.0f;
        }

        public override void Update(SceneObject player, float dt)
        {
            if (effectEmitter.Enable)
            {
                time += dt;
                // interp reaches 1 once time is 0.5, shrinking the affector's three scale keys
                // from 2, 1.5 and 1 to 0.75, 0.5 and 0.25; at time 0.25 they sit halfway, so
                // Scale0 is 1.375.
                float interp = Math.Min(1.0f, time * 2);
                particleAffector.Scale0 = Vector2.Lerp(new Vector2(2, 2), new Vector2(0.75f, 0.75f), interp);
                particleAffector.Scale1 = Vector2.Lerp(new Vector2(1.5f, 1.5f), new Vector2(0.5f, 0.5f), interp);
                particleAffector.Scale2 = Vector2.Lerp(new Vector2(1, 1), new Vector2(0.25f, 0.25f), interp);

                // The emitter moves along the direction from before this call's gravity step. The
                // direction's Y then drops by arcGravity·dt and is renormalized, so speed stays
                // arcVelocity while the path curves down; at dt 0.1, Y drops by 0.6 before
                // renormalizing.
                Vector3 move = arcDirection * arcVelocity * dt;
                arcDirection.Y -= arcGravity * dt;

                effectEmitter.Position += move;

                arcDirection.Normalize();

                //Handle Collisions
                Vector3 dir = effectEmitter.Position - lastFramePos;
                float length = dir.Length();
                dir.Normalize();

                Ray trajectory = new Ray(lastFramePos, dir);

                // Landing test on world height below zero: the decal goes at the emitter's
                // Position with Y raised to 0.05, a random yaw about the up axis, and a scale of
                // 0.2 + 0.15·Rand.Unit().
                if (effectEmitter.WorldPosition.Y < 0)
                {
                    Vector3 position = effectEmitter.Position;
                    position.Y = 0.05f;

                    float rotAngle = Rand.Unit() * MathHelper.TwoPi;
                    Quaternion rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, rotAngle);

                    float scale = Rand.Unit() * 0.15f + 0.2f;

                    effectGroup.CreateDecal(position, rotation, scale);

                    // Disabling the emitter and clearing Detached sends the next Update into the
                    // else-if branch once, which detaches the emitter and frees this pool slot.
                    effectEmitter.Enable = false;
                    Detached = false;
                }

                lastFramePos = effectEmitter.Position;
            }
            else if (!Detached)
            {
                // Detached becomes true so that later Updates, while the emitter stays disabled,
                // do not free the same id again.
                effectEmitter.Detach();
                effectGroup.FreeEffect(effectId);
                Detached = true;
            }
        }
    }
}

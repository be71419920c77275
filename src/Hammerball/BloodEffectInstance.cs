/*
 * Abstract base for a pooled blood effect. It keeps its owning group, its particle system and its
 * pool index so that a subclass can hand the index back to the group when done; BeginEffect starts
 * one use.
 */
using Microsoft.Xna.Framework;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Util;
using Belvavio.Engine.Core;
using Belvavio.Engine.Physics;

namespace Belvavio.Hammerball
{
    public abstract class BloodEffectInstance : SceneObjectController
    {
        protected BloodEffectGroup effectGroup;
        protected ParticleSystem effectSystem;
        protected int effectId;

        public BloodEffectInstance(BloodEffectGroup effectGroup, int effectId, ParticleSystem effectSystem)
        {
            this.effectGroup = effectGroup;
            this.effectSystem = effectSystem;
            this.effectId = effectId;
        }

        public abstract void BeginEffect(HB_Player hitPlayer, Entity attacker);
    }
}

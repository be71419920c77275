// Builds the pooled blood effects of a BloodEffectGroup, one per slot.
using Belvavio.Engine.Graphics;

namespace Belvavio.Hammerball
{
    /// <summary>
    /// Stateless; BloodEffectGroup calls Construct once for each slot id with that slot's own
    /// particle system.
    /// </summary>
    public abstract class BloodEffectFactory
    {
        public abstract BloodEffectInstance Construct(BloodEffectGroup group, int id, ParticleSystem system);
    }
}

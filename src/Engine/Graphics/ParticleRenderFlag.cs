/*
 * Bit flags that can be combined; NORMAL_DISTORT is 1 | 4 = 5 and GLOW_DISTORT is 2 | 4 = 6.
 */
using System;

namespace Belvavio.Engine.Graphics
{
    [Flags]
    public enum ParticleRenderFlag
    {
        NORMAL = 1 << 0,
        GLOW = 1 << 1,
        DISTORT = 1 << 2,

        NORMAL_DISTORT = NORMAL | DISTORT,
        GLOW_DISTORT = GLOW | DISTORT
    }
}

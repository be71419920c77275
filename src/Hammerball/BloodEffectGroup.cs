/*
 * Keeps a fixed pool of identical particle systems, each paired with an effect instance built by
 * the factory and identified by its index. CreateEffect pops a free index, registers that system
 * with ParticleManager and starts the instance. The instance later returns the index through
 * FreeEffect, which unregisters the system and pushes the index back. Decals use one static system
 * and emitter shared by every group, which InitDecals must set up before any CreateDecal call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Util;
using Belvavio.Engine.Core;
using Belvavio.Engine.Physics;

namespace Belvavio.Hammerball
{
    public class BloodEffectGroup
    {
        private List<BloodEffectInstance> effectInstances;
        private List<ParticleSystem> systems;
        /// <summary>
        /// Indices of pool entries not in use; they are pushed from 0 to stackSize−1, so the first
        /// CreateEffect gets the highest index.
        /// </summary>
        private Stack<int> freeList;

        public static void InitDecals(String decalPS)
        {
            decalSystem = ParticleManager.LoadSystem_NEW(decalPS, "Level");
            decalEmitter = decalSystem.GetEmitter(0);
            // The base decal sizes are captured once so that CreateDecal scales from them each
            // time rather than from the previous decal's size.
            MinSize = decalEmitter.MinSize;
            MaxSize = decalEmitter.MaxSize;
            ParticleManager.AddSystem(decalSystem);
        }

        private static Vector2 MinSize = Vector2.Zero;
        private static Vector2 MaxSize = Vector2.Zero;

        private static ParticleEmitter decalEmitter;
        private static ParticleSystem decalSystem;

        public BloodEffectGroup(string particleEffect, int stackSize, BloodEffectFactory factory)
        {
            freeList = new Stack<int>(stackSize);
            systems = new List<ParticleSystem>(stackSize);
            effectInstances = new List<BloodEffectInstance>(stackSize);

            for (int i = 0; i < stackSize; ++i)
            {
                freeList.Push(i);
                ParticleSystem system = ParticleManager.LoadSystem_NEW(particleEffect, "Level");
                systems.Add(system);
                effectInstances.Add(factory.Construct(this, i, system));
            }
        }
        public bool StackEmpty()
        {
            return freeList.Count <= 0;
        }

        public BloodEffectInstance CreateEffect(HB_Player hitPlayer, Entity attacker)
        {
            // StackEmpty must be false before this call, since Stack.Pop throws
            // InvalidOperationException on an empty stack.
            int particleID = freeList.Pop();
            ParticleManager.AddSystem(systems[particleID]);
            effectInstances[particleID].BeginEffect(hitPlayer, attacker);

            return effectInstances[particleID];
        }

        public void FreeEffect(int id)
        {
            // id must be one handed out by CreateEffect and freed once per use; it is pushed
            // without any check against the free list.
            ParticleManager.RemoveActiveSystem(systems[id]);
            freeList.Push(id);
        }

        public void CreateDecal(Vector3 pos, Quaternion rot, float scale)
        {
            // The single shared emitter is set up again for each decal; for example, scale 0.3
            // with a base MinSize of (2,2) gives (0.6,0.6). Update and GenerateParticles(0.0f)
            // then emit at the new position and rotation.
            decalEmitter.Position = pos;
            decalEmitter.Rotation = rot;
            decalEmitter.Enable = true;
            decalEmitter.InterpolationDirty = true;
            decalEmitter.MinSize = MinSize * scale;
            decalEmitter.MaxSize = MaxSize * scale;
            decalEmitter.Update();

            decalSystem.GenerateParticles(0.0f);
        }
    }
}

// ParticleSystem: what Serialise writes holds the system's emitters and affectors; an emitter's
// scheduled burst becomes particles through GenerateParticles, which Update ages and kills.
using System;
using System.IO;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class ParticleSystemTests
    {
        // Model3DSystem, the one concrete system, with its pool and affector list opened up.
        class Probe : Model3DSystem
        {
            public Probe(int maxParticles, Shader shader) : base(maxParticles, shader) { }
            public Particle[] Particles { get { return particles; } }
            public void AddAffector(ParticleAffector pa) { affectors.Add(pa); }
        }

        public ParticleSystemTests()
        {
            Rand.Init(10000);
            // The stand-in's content hands out a blank effect for any name.
            if (ContentLoader.Instance == null)
                new DefaultContentLoader(null, string.Empty);
        }

        // The emitter classes are internal; the loaders make them by name in the same way.
        static ParticleEmitter NewEmitter(string type)
        {
            return (ParticleEmitter)Activator.CreateInstance(
                typeof(ParticleEmitter).Assembly.GetType("Belvavio.Engine.Graphics." + type));
        }

        [Fact]
        public void WrittenSystemHoldsItsEmittersAndAffectors()
        {
            Shader shader = new Shader(new Material("Particles", "Particles.fx"), ContentLoader.Instance, RenderWindow.GraphicsDevice, "Tests");
            Probe ps = new Probe(32, shader);
            ParticleEmitter pe = NewEmitter("PointEmitter");
            pe.MaxLifeTime = 2.5f;
            pe.AffectorId = 1;
            ps.Emitters.Add(pe);
            ps.AddAffector(new CommonAffector3("Fade") { Id = 1, ScaleInterval = 0.25f });

            string path = Path.GetTempFileName();
            ps.Serialise(path);

            // Model3DSystem's reader loads a model instance that its writer does not write, so
            // ParticleSystem.DeSerialise cannot read this back yet: the file is read here with the
            // record readers that ParticleSystem.DeSerialise uses, in its order.
            using (BinaryReader br = new BinaryReader(File.OpenRead(path)))
            {
                Assert.Equal(typeof(Probe).FullName, br.ReadString());
                Assert.Equal(32, br.ReadInt32());
                Assert.Equal(ParticleRenderFlag.NORMAL, (ParticleRenderFlag)br.ReadInt32());
                Shader readShader = Shader.DeSerialise(br, ContentLoader.Instance, RenderWindow.GraphicsDevice, "Tests");
                Assert.Equal("Particles.fx", readShader.Material.EffectAsset);

                Assert.Equal(1, br.ReadInt32());
                ParticleEmitter readEmitter = ParticleEmitter.DoDeSerialise(br);
                Assert.Equal(pe.GetType(), readEmitter.GetType());
                Assert.Equal(2.5f, readEmitter.MaxLifeTime);
                Assert.Equal(1, readEmitter.AffectorId);

                Assert.Equal(1, br.ReadInt32());
                CommonAffector3 readAffector = Assert.IsType<CommonAffector3>(ParticleAffector.DoDeSerialise(br));
                Assert.Equal("Fade", readAffector.Name);
                Assert.Equal(1, readAffector.Id);
                Assert.Equal(0.25f, readAffector.ScaleInterval);
            }
            File.Delete(path);
        }

        [Fact]
        public void BurstIsSpawnedThenAgedAndKilledByUpdate()
        {
            Probe ps = new Probe(8, null);
            ParticleEmitter pe = NewEmitter("PointEmitter");
            pe.MaxSpawnCount = 3;
            pe.MinSpawnCount = 3;
            pe.MaxLifeTime = 1f;
            pe.MinLifeTime = 1f;
            ps.Emitters.Add(pe);

            pe.Update();    // schedules the burst
            ps.GenerateParticles(0f);
            Assert.Equal(0, pe.SpawnCount);
            for (int i = 0; i < 8; i++)
            {
                Particle p = ps.Particles[i];
                Assert.Equal(i < 3, p.Alive);
                if (p.Alive)
                {
                    Assert.Equal(0f, p.Age);
                    Assert.Equal(p.Size, p.StartSize);
                }
            }

            ps.Update(0.5f);
            ps.Update(0.6f);
            Assert.All(ps.Particles[0..3], p => { Assert.True(p.Alive); Assert.Equal(1.1f, p.Age, 4); });

            ps.Update(0.1f);    // past their life of 1 s
            Assert.All(ps.Particles, p => Assert.False(p.Alive));
        }

        [Fact]
        public void BurstIsSpreadFromLastSpawnPositionUnlessDirty()
        {
            Probe ps = new Probe(8, null);
            ParticleEmitter pe = NewEmitter("PointEmitter");
            pe.MaxSpawnCount = 4;
            pe.MinSpawnCount = 4;
            ps.Emitters.Add(pe);

            pe.Update();
            pe.InterpolationDirty = false;
            pe.LastSpawnPosition = new Vector3(4, 0, 0);
            ps.GenerateParticles(0f);
            for (int i = 0; i < 4; i++)
                Assert.Equal(3f - i, ps.Particles[i].Position.X, 4);
            Assert.Equal(pe.WorldPosition, pe.LastSpawnPosition);

            // Marked dirty, the emitter has jumped: the next burst starts where it is.
            Probe ps2 = new Probe(8, null);
            ps2.Emitters.Add(pe);
            pe.Update();
            pe.InterpolationDirty = true;
            pe.LastSpawnPosition = new Vector3(4, 0, 0);
            ps2.GenerateParticles(0f);
            Assert.All(ps2.Particles[0..4], p => Assert.Equal(0f, p.Position.X));
        }
    }
}

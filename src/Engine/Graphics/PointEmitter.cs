/*
 * Particle emitter that spawns from a single point, giving each new particle a velocity from
 * SpecialMath.RandomDeviant around a forward and an up axis with the emitter's angle. When solid,
 * the angle is scaled by Rand.Unit() for each particle; otherwise the full angle is passed.
 * Initial force copies the velocity, and the position is either the local origin or the emitter's
 * world position. The base class's GenerateParticle runs afterwards, and Serialise/DeSerialise
 * persist the two settings.
 */
using System;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Core;
using Belvavio.Engine.Physics;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
namespace Belvavio.Engine.Graphics{
  class PointEmitter:ParticleEmitter{
    bool solid = true;
    /// <summary>
    /// Default is π.
    /// </summary>
    float angle = (float)Math.PI;
    public bool Solid { get { return solid; } set { solid = value; } }
    public float Angle { get { return angle; } set { angle = value; } }

    public PointEmitter() : base() { }
    public PointEmitter(string name):base(name) { }
    public PointEmitter(string name, float angle, bool solid):base(name) {
      this.angle = angle;
      this.solid = solid;
    }
    private PointEmitter(PointEmitter source)
      : base(source) {
      this.solid = source.solid;
      this.angle = source.angle;
    }


    public override void GenerateParticle(ref Particle particle, float dt) {
      
      // When both position and rotation are inherited, fixed local axes (UnitZ forward, UnitY up)
      // are used instead of the world transform.
      if (inheritPosition && inheritRotation) {
        Vector3 forceDir = Vector3.Zero;

        if (solid) {
          // Example: with angle π and Rand.Unit() returning 0.5, RandomDeviant receives 0.5π.
          float forceAngle = Rand.Unit() * angle;
          forceDir = SpecialMath.RandomDeviant(forceAngle, Vector3.UnitZ, Vector3.UnitY);
        } else {
          forceDir = SpecialMath.RandomDeviant(angle, Vector3.UnitZ, Vector3.UnitY);
        }
        particle.Velocity = forceDir;

      } else {

        if (solid) {
          particle.Velocity = SpecialMath.RandomDeviant(Rand.Unit() * angle, WorldTransform.Forward, WorldTransform.Up);
        } else {
          particle.Velocity = SpecialMath.RandomDeviant(angle, WorldTransform.Forward, WorldTransform.Up);
        }
      }
      // Force starts equal to velocity, component by component.
      particle.Force.X = particle.Velocity.X;
      particle.Force.Y = particle.Velocity.Y;
      particle.Force.Z = particle.Velocity.Z;
      // With inherited position the particle starts at the local origin; otherwise at the
      // emitter's current world position.
      if (inheritPosition) {
        particle.Position.X = 0;
        particle.Position.Y = 0;
        particle.Position.Z = 0;
      } else {

        particle.Position.X = WorldPosition.X;
        particle.Position.Y = WorldPosition.Y;
        particle.Position.Z = WorldPosition.Z;

      }
      particle.Rotation = 0.0F;


      // The base runs last, after direction, position and rotation are set.
      base.GenerateParticle(ref particle, dt);
    }


    public override string ToString() {
      return "Point Emitter";
    }


    /// <summary>
    /// Writes solid then angle; DeSerialise reads them in the same order, so the two methods must
    /// change together.
    /// </summary>
    protected override void Serialise(BinaryWriter bw) {
      bw.Write(solid);
      bw.Write(angle);
    }

    protected override void DeSerialise(BinaryReader br) {
      solid = br.ReadBoolean();
      angle = br.ReadSingle();
    }

    /// <summary>
    /// The private copy constructor copies solid and angle as well as the base state.
    /// </summary>
    public override ParticleEmitter Clone() {
      PointEmitter clone = new PointEmitter(this);
      return clone;
    }
  }
}

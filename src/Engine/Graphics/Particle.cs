/*
 * Holds one particle's state: position, velocity and two force vectors, age against lifetime,
 * current and starting size, rotation and its speed, colour, and texture coordinates.
 */
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Graphics
{
    /// <summary>
    /// As a struct, a Particle is copied on assignment, so edits made to a copy don't change the
    /// stored one.
    /// </summary>
    public struct Particle
    {
        public byte AffectorId;
        public ParticleEmitter Emitter;
        public bool Alive;
        public Vector3 Position;
        public Vector3 Velocity;
        public Vector3 Force;
        public Vector3 WorldForce;
        public float LifeTime;
        public float Age;
        public Vector2 Size;
        public Vector2 StartSize;
        public float Rotation;
        public float RotationSpeed;
        public Vector4 Color;
        public Vector2 uv0;
        public float uvX;
        public float uvY;
    }
}

/*
 * Moves objects on a 2D plane with force, velocity, friction and turning. A static list holds
 * every instance, so one static Update call advances them all with a shared delta time. Callers
 * add forces or thrust between updates, and each step turns the accumulated force into velocity,
 * applies friction, caps speed, moves the position and decays the turn rate. The 2D X and Y map to
 * world X and Z in the 3D properties, and turn input uses the delta time of the last Update.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Physics
{
    public class QPLObject
    {
        /// <summary>
        /// Delta time of the latest static Update, used by every object's step and by TurnLeft and
        /// TurnRight.
        /// </summary>
        private static float s_deltaTime = 0;
        /// <summary>
        /// Every constructed object is added here, and nothing in this class removes it.
        /// </summary>
        private static ArrayList s_PhysicsObjectList = new ArrayList();
        private Vector2 startLocation = new Vector2(50, 50);
        private Vector2 position = new Vector2();
        private Vector2 velocity = new Vector2();
        private Vector2 acceleration = new Vector2();
        private Vector2 force = new Vector2();
        private float mass = 1;
        private float maxVelocity = 120000;
        private float maxTurnRate = 80;
        /// <summary>
        /// Applied in each step before the speed cap; it stays zero unless thruster friction mode
        /// sets it at the end of a step.
        /// </summary>
        private float airFriction;
        private float groundFriction;
        private float direction;
        private float turnRate;
        private float turnAcceleration;
        private float turnFriction;
        private Boolean specialFrictionOnline;
        private float thrusterPower;
        private float thrusterMaxSpeed;
        private float thrusterFriction;
        private float dimensionLessConstant;

        protected Vector2 Force
        {
            get { return force; }
            set { force = value; }
        }

        public Vector3 Position3D
        {
            // The height is fixed at 1, and the setter discards Y.
            get { return new Vector3(position.X, 1f, position.Y); }
            set { position = new Vector2(value.X, value.Z); }
        }

        public Vector2 Position2D
        {
            get { return position; }
            set { position = value; }
        }

        public Vector2 Velocity2D
        {
            get { return velocity; }
            set
            {
                velocity = value;
            }
        }

        public Vector3 Velocity3D
        {
            get { return new Vector3(velocity.X, 0, velocity.Y); }
            set
            {
                velocity = new Vector2(value.X, value.Z);
            }
        }

        public float Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public float MaxVelocity
        {
            get { return maxVelocity; }
            set { maxVelocity = value; }
        }

        /// <summary>
        /// Maps to groundFriction, which is applied after movement when thruster friction mode is
        /// off.
        /// </summary>
        public float LinearFriction
        {
            get { return groundFriction; }
            set { groundFriction = value; }
        }

        /// <summary>
        /// Reads and writes the cap maxTurnRate, not the current turnRate.
        /// </summary>
        public float TurnRate
        {
            get { return maxTurnRate; }
            set { maxTurnRate = value; }
        }

        public float ThrusterFriction
        {
            get { return thrusterFriction; }
            set { thrusterFriction = value; }
        }

        public Boolean UseAdvancedThrusterFriction
        {
            get { return specialFrictionOnline; }
            set { specialFrictionOnline = value; }
        }

        public float TurnFriction
        {
            get { return turnFriction; }
            set { turnFriction = value; }
        }

        public float TurnAccelerationRate
        {
            get { return turnAcceleration; }
            set { turnAcceleration = value; }
        }

        public QPLObject()
        {
            s_PhysicsObjectList.Add(this);
        }

        protected static void SetDeltaTime(float deltaTime)
        {
            s_deltaTime = deltaTime;
        }

        public static void Update(float gameTime)
        {
            // Sets the shared delta before stepping the objects in list order.
            SetDeltaTime(gameTime);
            foreach (QPLObject theObject in s_PhysicsObjectList)
                theObject.Update();
        }

        private void Update()
        {
            // For example, mass 2, force (10, 0) and delta 0.1 give force (5, 0), acceleration
            // (0.5, 0) after scaling, and a velocity gain of 0.5 along X. With zero or negative
            // mass the force is used undivided. Force and acceleration are cleared so that each
            // step starts fresh.
            if (mass > 0) force *= 1f / mass;
            acceleration += force;
            force = new Vector2(0f, 0f);

            acceleration *= s_deltaTime;
            velocity += acceleration;
            acceleration = new Vector2(0f, 0f);

            float multi = airFriction * s_deltaTime;
            ApplyFriction(ref velocity, multi);

            // The plain length, so it compares directly against maxVelocity.
            float speed = velocity.Length();

            // Only the length is capped; normalising and rescaling keeps the direction.
            if (speed > maxVelocity)
            {
                velocity.Normalize();
                velocity *= maxVelocity;
            }


            // Scaling a separate vector keeps velocity in units per second for the next step.
            Vector2 vel = new Vector2(velocity.X, velocity.Y);

            vel *= s_deltaTime;
            position += vel;

            // Thruster mode sets airFriction for the next step to speed times power/maxSpeed, or
            // to ThrusterFriction below half the thruster's maximum speed. For example, power 100
            // and maxSpeed 50 give a constant of 2, so at speed 40 airFriction is 80, and at speed
            // 20 it is ThrusterFriction.
            if (specialFrictionOnline)
            {
                airFriction = velocity.Length() * dimensionLessConstant;

                if (velocity.Length() < thrusterMaxSpeed * 0.5)
                {
                    airFriction = thrusterFriction;
                }
            }

            else
            {
                // Ground friction is applied after the move, so it affects the following step's
                // displacement.
                ApplyFriction(ref velocity, groundFriction * s_deltaTime);
            }

            direction += turnRate * s_deltaTime;

            // The turn rate decays toward zero by turnFriction per second and stops at zero
            // instead of changing sign.
            if (turnRate > 0)
            {
                turnRate -= turnFriction * s_deltaTime;
                if (turnRate < 0)
                    turnRate = 0;
            }
            else
            {
                turnRate += turnFriction * s_deltaTime;
                if (turnRate > 0)
                    turnRate = 0;
            }

        }

        /// <summary>
        /// Shortens the given vector by amount without reversing it: (3, 4) with amount 2 becomes
        /// (1.8, 2.4), length 3, and an amount of 5 or more gives zero. The parameter hides the
        /// velocity field, so any vector can be passed.
        /// </summary>
        public void ApplyFriction(ref Vector2 velocity, float amount)
        {
            if (amount <= 0)
                return;
            float currentVelocity = velocity.Length();
            if (currentVelocity <= 0)
                return;
            if (amount >= currentVelocity)
            {
                velocity = new Vector2(0f, 0f);
                return;
            }
            Vector2 frictionForce = new Vector2(
                (velocity.X / currentVelocity),
                (velocity.Y / currentVelocity)
                );
            frictionForce *= -amount;
            velocity += frictionForce;
        }
        public void SetThruster(float power, float maxSpeed)
        {
            thrusterPower = power;
            thrusterMaxSpeed = maxSpeed;

            // A maxSpeed of zero makes this float division give infinity or NaN rather than
            // throwing.
            dimensionLessConstant = thrusterPower / thrusterMaxSpeed;
        }

        public void UseThruster(float multiplier)
        {
            ApplyForceForward(thrusterPower*multiplier);
        }

        public void ApplyForce(Vector2 applyForce)
        {
            force += applyForce;
        }

        public void ApplyForce(Vector3 force, float force_amount)
        {
            Vector2 vec = new Vector2(force.X, force.Z);
            // Only X and Z of the direction are used. A zero vector is ignored so Normalize never
            // sees zero length, and because the parameter named force hides the field, the Force
            // property is used instead.
            if (vec.LengthSquared() == 0)
                return;
            vec.Normalize();
            Force += vec * force_amount;
        }

        public void ApplyForceForward(float amount)
        {
            ApplyForceInDirection(direction, amount);
        }

        public void ApplyForceInDirection(float direction, float amount)
        {
            Vector2 newForce = new Vector2(0, 0);

            // The angle is in radians with Y negated: 0 pushes along +X, and pi/2 pushes along -Y.
            newForce.X = (float)Math.Cos((double)direction) * amount;
            newForce.Y = (float)(-(Math.Sin((double)direction))) * amount;

            ApplyForce(newForce);
        }



        public void TurnRight()
        {
            // The turn rate changes by turnAcceleration per second and is clamped to plus or minus
            // maxTurnRate; negative values turn right.
            turnRate -= turnAcceleration * s_deltaTime;
            if (turnRate < -maxTurnRate)
                turnRate = -(maxTurnRate);
        }
        public void TurnLeft()
        {
            turnRate += turnAcceleration * s_deltaTime;
            if (turnRate > maxTurnRate)
                turnRate = maxTurnRate;
        }
    }
}

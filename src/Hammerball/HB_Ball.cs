/*
 * The game ball. It moves with simple Euler physics, gravity, floor bounces and friction while
 * free, and is attached to a player's hand bone while carried. Owner is the ball itself when it is
 * free, or the player who hit or holds it, and LastOwner keeps the most recent player. PickUp
 * attaches the ball and sets IsCarried, which stops Update from moving it. Drop puts the ball back
 * under the scene root at its world position. Each Update also picks a trail particle affector
 * from LastEffect, rolls the model by the distance it travelled, and places an on-screen arrow
 * clamped to the screen border.
 */
#region

using System;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Collision;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Gui;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Belvavio.Hammerball
{
    public class HB_Ball : Entity
    {
        #region Public
        /// <summary>
        /// Seconds added each Update. PickUp refuses while it is below 0.2, and Drop sets it to 99,
        /// so a dropped ball can be taken at once.
        /// </summary>
        public float PassTime = 99;
        /// <summary>
        /// Divides every impulse, e.g. an impulse of 100 changes velocity by 10.
        /// </summary>
        public float Mass = 10;
        /// <summary>
        /// Sets the uniform model scale and turns travelled distance into a rolling angle.
        /// </summary>
        public float Radius = 1;

        public bool grounded;
        public float BallOwnerDistance;
        private Vector3 Gravity = Vector3.Zero;
        public Vector3 Velocity = Vector3.Zero;
        public bool IsCarried = false;
        public bool GhostMode = false;
        public bool AlleyOopTry = false;
        public bool Hidden = false;

        /// <summary>
        /// Refers to the ball itself when nobody owns it; anything else is treated as an HB_Player.
        /// </summary>
        public Entity Owner;
        public HB_Player LastOwner;

        public TeamEnum TeamAssociation;

        public Ellipse ArenaElipse;

        #region GUI ELEMENTS
        public GuiScreen ArrowGui;
        private Sprite ArrowSprite;
        private Vector3 screenPos = Vector3.Zero;
        private float arrowMovementTimer = 0;
        public Vector2 ArrowGuiPos = Vector2.Zero;
        #endregion

        #region ParitleSystems
        public ParticleSystem BallFireParticles;
        public BallEffectEnum LastEffect;
        #endregion

        #endregion

        #region Private

        /// <summary>
        /// World position sampled every fifth Update, so the rolling distance covers up to five
        /// frames of travel.
        /// </summary>
        private Vector3 LastFramePos = Vector3.Zero;
        private float SpeedSquared;

        private float AlleyOopTimer;

        private int framecounter;

        #region SaveCheck
        /// <summary>
        /// Scratch values for SaveCheck.
        /// </summary>
        private Vector3 ToEnemyGoal = Vector3.Zero;
        private Vector3 NormalizedVelociy = Vector3.Zero;
        private float DistanceToEnemyGoal;
        private float AngleToEnemygoal;
        private float VelocityLength;
        #endregion

        #endregion

        public HB_Ball(Ellipse arenaElipse)
            : base(ModelManager.LoadModel("HB_ball", ContentLoader.Instance, RenderWindow.GraphicsDevice, BufferUsage.WriteOnly, "Persistant"), "Ball")
        {
            ScaleUniform(Radius);

            ArenaElipse = arenaElipse;
            // Starts ownerless; Owner is never null in this class.
            Owner = this;
            LastOwner = null;
            DoesCastShadow = false;
            #region GUI
            ArrowGui = GuiScreen.DeSerialise_NEW("HammerballArrow.gui");
            ArrowSprite = (Sprite)ArrowGui.Root["Panel"].GetChild("hammerball_arrow");
            ArrowSprite.Enabled = true;
            ArrowSprite.Rotation = MathHelper.Pi;
            ArrowSprite.Scale = new Vector2(0.15f, 0.15f);
            ArrowGui.Root.GetChild("Panel").GetChild("name").Enabled = false;
            #endregion

            #region Particle Systems
            BallFireParticles = ParticleManager.LoadSystem_NEW("Hammerball_ball_ejected.ps", "Persistent");
            ParticleManager.AddSystem(BallFireParticles);
            // The fire emitters become children so they follow the ball, and they start switched
            // off.
            foreach (var emitter in BallFireParticles.Emitters)
            {
                AttachChild(emitter);
                emitter.Enable = false;
            }
            #endregion
        }

        #region Update

        public override void Update()
        {
            // A NaN position resets the ball to the origin at rest.
            if (float.IsNaN(Position.X))
            {
                Position = Vector3.Zero;
                Velocity = Vector3.Zero;
            }

            // A free ball still owned by a player becomes ownerless once that player's BallTimeout
            // passes 0.1.
            if(this != Owner && !IsCarried)
            if (((HB_Player)Owner).BallTimeout > 0.1f)
            {
                Owner = this;
            }

            PassTime += DeltaTimeSeconds;
            
            if (AlleyOopTry)
            {
                AlleyOopTimer += DeltaTimeSeconds;
            }

            // Only horizontal speed counts, e.g. velocity (0.6, 5, 0.6) gives 0.72, below 1, so
            // effect and team are cleared even while the ball falls fast.
            if (new Vector3(Velocity.X, 0, Velocity.Z).LengthSquared() < 1 && !IsCarried)
            {
                LastEffect = BallEffectEnum.NONE;
                TeamAssociation = TeamEnum.NONE;
            }

            // An alley-oop attempt lasts two seconds of Update time.
            if (AlleyOopTimer > 2 && AlleyOopTry)
            {
                AlleyOopTry = false;
                AlleyOopTimer =0;
            }

            if (Owner != this)
            {
                // Keeps the latest player owner; PickUp reads it before this runs again.
                LastOwner = Owner as HB_Player;
            }

            if (!IsCarried)
            {
                if (!HB_Rules.Instance.Pause)
                {
                    #region Movement
                    // Explicit Euler step using this frame's velocity.
                    Position.X += Velocity.X * DeltaTimeSeconds;
                    Position.Y += Velocity.Y * DeltaTimeSeconds;
                    Position.Z += Velocity.Z * DeltaTimeSeconds;

                    #region Ground Check
                    // The ball counts as grounded when its center is within 0.3 of the floor,
                    // which also ends any alley-oop and effect.
                    if (Position.Y - 0.3f < 0)
                    {
                        grounded = true;
                        AlleyOopTry = false;
                        AlleyOopTimer = 0;
                        LastEffect = BallEffectEnum.NONE;

                        // It bounces only while moving down. Y is snapped to 0.28, the vertical
                        // part keeps 65% and the horizontal parts 90%, e.g. (10, -8, 0) becomes
                        // (9, 5.2, 0). A rebound below 0.5 is zeroed so the ball settles.
                        if (Velocity.Y < 0)
                        {
                            Position.Y = 0.28f;
                            Vector3 reflect = Vector3.Reflect(Velocity, Vector3.UnitY);
                            reflect.Y *= 0.65f;
                            reflect.X *= 0.9f;
                            reflect.Z *= 0.9f;
                            Velocity = reflect;
                            if (Velocity.Y < 0.5f)
                                Velocity.Y = 0;
                            // Dust is shown only on bounces whose squared speed exceeds 5.
                            if (Velocity.LengthSquared() > 5)
                            {
                                foreach (var emitter in HB_GameManager.Instance.ParticleSystemBallDust.Emitters)
                                {
                                    emitter.Enable = true;
                                    emitter.Position = Position;
                                    emitter.InterpolationDirty = true;
                                }
                            }
                        }

                        // Friction per Update, not scaled by DeltaTimeSeconds; on a bounce frame
                        // it stacks with the step above, so 10 horizontally becomes 8.1.
                        Velocity.X *= 0.9f;
                        Velocity.Z *= 0.9f;
                    }
                    else
                    {
                        grounded = false;
                    }
                    #endregion

                    // Gravity of 12 per second squared while airborne. It stops only when the ball
                    // is out of bounds at height 3 or more.
                    if (Position.Y < 3 || !HB_Collision.Instance.BallOutOfBounds)
                    {
                        if (!grounded)
                            Velocity.Y -= 12 * DeltaTimeSeconds;
                    }
                    #endregion
                }
            }

            #region Particle Status

            // Shot-type effects select affector 1, a pass selects 2, and no effect or carrying
            // selects 0; other effects leave it unchanged.
            if ((LastEffect == BallEffectEnum.SHOOT ||
                LastEffect == BallEffectEnum.CHARGED_SHOT ||
                LastEffect == BallEffectEnum.ALLEYOOP ||
                LastEffect == BallEffectEnum.CHARGED_ALLEYOOP ||
                LastEffect == BallEffectEnum.MIRROR_SHOT) && !IsCarried)
            {
                HB_GameManager.Instance.ParticleSystemTraceIdle.Emitters[0].AffectorId = 1;
            }
            else
                if (LastEffect == BallEffectEnum.PASS && !IsCarried)
            {
                HB_GameManager.Instance.ParticleSystemTraceIdle.Emitters[0].AffectorId = 2;
            }
            else
                if (LastEffect == BallEffectEnum.NONE || IsCarried)
            {
                HB_GameManager.Instance.ParticleSystemTraceIdle.Emitters[0].AffectorId = 0;
            }
            #endregion

            #region Ball Rotation and ArrowGUI

            SpeedSquared = Velocity.LengthSquared();
            // The outer check allows squared speed above 0.1, but rolling needs more than 1, which
            // also keeps Normalize away from a zero vector.
            if (SpeedSquared > 0.1 && !HB_Rules.Instance.Pause)
            {
                if (SpeedSquared > 1)
                {
                    float distance = Vector3.Distance(LastFramePos, WorldPosition);
                    // Arc length divided by radius gives radians, e.g. 0.5 travelled with radius 1
                    // turns 0.5 rad about the axis across the motion.
                    float anglePerUnit = distance/Radius;
                    Rotate(
                        Vector3.Cross(Vector3.Normalize(Velocity), Vector3.Up),
                        (-anglePerUnit));
                }
            }

            // Ghost mode ends once the ball rises above 4.
            if (GhostMode && WorldPosition.Y > 4)
            {
                GhostMode = false;
            }            

            if (framecounter > 4)
            {
                LastFramePos = WorldPosition;
                framecounter = 0;
            }
            framecounter++;

            if (SceneManager.Instance.ActiveCamera != null)
            {
                // Identity world matrix because WorldPosition is already in world space. The pixel
                // result is divided by the window size to give 0..1 screen coordinates.
                screenPos = RenderWindow.GraphicsDevice.Viewport.Project(WorldPosition,
                                                                    SceneManager.Instance.ActiveCamera.Projection,
                                                                    SceneManager.Instance.ActiveCamera.View,
                                                                    Matrix.Identity);

                screenPos.X = screenPos.X/RenderWindow.Width;
                screenPos.Y = screenPos.Y/RenderWindow.Height;

                if (!IsCarried)
                {
                    arrowMovementTimer += DeltaTimeSeconds;
                    // The bob offset stays between -0.05 and -0.01, and 0.02 is subtracted below,
                    // which places the arrow higher on screen than the ball.
                    float MoveY = ((float) Math.Sin(arrowMovementTimer*5)*0.02f) - 0.03f;
                    screenPos.Y += MoveY;
                }

                ArrowGuiPos = new Vector2(screenPos.X, screenPos.Y - 0.02f);
                ArrowSprite.Position = ArrowGuiPos;
                ArrowToEdges();
            }
            ArrowGui.Update(DeltaTimeSeconds);
            #endregion

            base.Update();
        }

        private void ArrowToEdges()
        {
            // Corner cases are checked before single edges. Both bottom-right and top-left go to
            // (0.95, 0.95), and the other two corners to (0.05, 0.95). A position only above the
            // top edge has no case of its own and takes the final branch.
            if ((ArrowSprite.Position.Y > .95f && ArrowSprite.Position.X > .95f) || 
                (ArrowSprite.Position.Y < .05f && ArrowSprite.Position.X < .05f))
            {
                ArrowSprite.Position = new Vector2(.95f, .95f);
                ArrowSprite.Rotation = MathHelper.Pi / 1.3333f;
            }
            else
            if ((ArrowSprite.Position.Y > .95f && ArrowSprite.Position.X < .05f) ||
                (ArrowSprite.Position.Y < .05f && ArrowSprite.Position.X > .95f))
            {
                ArrowSprite.Position = new Vector2(.05f, .95f);
                ArrowSprite.Rotation = MathHelper.Pi * 1.25f;
            }
            else
            if (ArrowSprite.Position.Y > .95f)
            {
                ArrowSprite.Position = new Vector2(ArrowSprite.Position.X, .95f);
                ArrowSprite.Rotation = MathHelper.Pi;
            }
            else
            if (ArrowSprite.Position.X > .95f)
            {
                ArrowSprite.Position = new Vector2(.95f, ArrowSprite.Position.Y);
                ArrowSprite.Rotation = MathHelper.PiOver2;
            }
            else
            if (ArrowSprite.Position.X < .05f)
            {
                ArrowSprite.Position = new Vector2(.05f, ArrowSprite.Position.Y);
                ArrowSprite.Rotation = -MathHelper.PiOver2;
            }
            else
            {
                ArrowSprite.Rotation = MathHelper.Pi;
            }
        }
        #endregion

        #region Utility Funtions

        public bool SaveCheck()
        {
            // Without a previous player there is no enemy goal, so the result is false.
            if (LastOwner != null)
            {
                DistanceToEnemyGoal = Vector3.Distance(WorldPosition, LastOwner.EnemyGoal.WorldPosition);
                ToEnemyGoal = LastOwner.EnemyGoal.WorldPosition - WorldPosition;
                ToEnemyGoal.Normalize();
                NormalizedVelociy = Velocity;
                // A zero velocity normalizes to NaN, so the dot test fails and the result is
                // false.
                NormalizedVelociy.Normalize();
                AngleToEnemygoal = Vector3.Dot(ToEnemyGoal, NormalizedVelociy);
                VelocityLength = Velocity.Length();
                // True within 10 of the goal, heading within about 25.8 degrees of it (cosine
                // above 0.9), at a speed above 10.
                return ((DistanceToEnemyGoal < 10) && (AngleToEnemygoal > 0.90f) && (VelocityLength > 10));
            }
            return false;
        }

        public override void Hide()
        {
            Hidden = true;
            base.Hide();
        }

        public override void Show()
        {
            Hidden = false;
            base.Show();
        }

        public void ApplyImpulse(Vector3 impulse, HB_Player hitter)
        {
            // E.g. impulse (0, 50, 100) on mass 10 adds (0, 5, 10); the hitter becomes owner and
            // its team is copied.
            Velocity += impulse/Mass;
            Owner = hitter;
            TeamAssociation = (hitter).TeamAssociation;
        }

        public void ApplyImpulse(Vector3 impulse)
        {
            // Same velocity change, but the ball becomes ownerless and teamless.
            Velocity += impulse/Mass;
            Owner = this;
            TeamAssociation = TeamEnum.NONE;
        }

        public void PickUp(HB_Player player)
        {
            // The checks below reject pickups too soon after a pass, in ghost mode, while already
            // carried, by a dead player, or during the five listed main-track animations.
            if (PassTime < 0.2f)
                return;

            if (!GhostMode)
            {
                if (!IsCarried)
                {
                    if (!player.Dead)
                    {
                        if (player.GetTrack(player.MainTrack).Name != "smash" &&
                            player.GetTrack(player.MainTrack).Name != "smash2" &&
                            player.GetTrack(player.MainTrack).Name != "fatality" &&
                            player.GetTrack(player.MainTrack).Name != "run_shoot" &&
                            player.GetTrack(player.MainTrack).Name != "stand_shoot")
                        {
                            HB_AudioManager.Play("ball_gained");
                            foreach (var emitter in HB_GameManager.Instance.Ball.BallFireParticles.Emitters)
                            {
                                emitter.Enable = false;
                            }

                            foreach (var emitter in HB_GameManager.Instance.ParticleSystemTraceIdle.Emitters)
                            {
                                emitter.Enable = true;
                            }

                            if (player.SceneController is HB_AIController)
                            {
                                ((HB_AIController)player.SceneController).DecisionTimer = 0; //reset decision timer;
                            }

                            // Runs before Velocity is zeroed and TeamAssociation is overwritten,
                            // so it judges the incoming shot of the other team.
                            if (SaveCheck() && player.TeamAssociation != TeamAssociation)
                            {
                                HB_GUI.Instance.Activate("Splashes", "save",
                                    player.WorldPosition);
                            }

                            Velocity = Vector3.Zero;
                            IsCarried = true;

                            // Attaches to the hand bone with a fixed offset and a half turn about
                            // X.
                            player.AttachObjectToBone(this, "l_weapon_rotate",
                                new Vector3(0.2f, -0.65f, 1.5f),
                                Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.Pi));
                            Owner = player;


                            // LastOwner still holds the previous player here. A pass caught by a
                            // teammate opens the alley-oop window.
                            if (LastOwner != null && ((HB_Player)Owner).TeamAssociation == LastOwner.TeamAssociation)
                            {
                                if (LastEffect == BallEffectEnum.PASS)
                                {
                                    AlleyOopTry = true;
                                }
                            }

                            if (LastOwner == null)
                            {
                                LastOwner = (HB_Player)Owner;
                            }

                            TeamAssociation = player.TeamAssociation;

                            foreach (var emitter in player.OwnerEmitters)
                            {
                                emitter.Enable = true;
                            }
                        }
                    }
                }
            }
        }

        public void Drop(bool sound)
        {
            // Resetting PassTime lets anyone pick the ball up at once.
            PassTime = 99f;
            if (IsCarried)
            {
                ((HB_Player)Owner).BallTimeout = 0f;
                if (sound)
                {
                    HB_AudioManager.Play("ball_lost");
                    foreach (var emitter in HB_GameManager.Instance.ParticleSystemSparks.Emitters)
                    {
                        emitter.Enable = true;
                    }
                }

                if (Owner is HB_Player)
                {
                    foreach (var emitter in ((HB_Player)Owner).OwnerEmitters)
                    {
                        emitter.Enable = false;
                    }
                }
                // Reattaching at the current world position and derived rotation leaves the ball
                // where it was visibly held. Owner stays the player until Update sees BallTimeout,
                // reset above, pass 0.1.
                SceneManager.Instance.Root.AttachChild(this, WorldPosition, GetDerivedRotation());
                IsCarried = false;
            }
        }

        public bool Carried()
        {
            return IsCarried;
        }
        #endregion
    }
}

/*
 * Resolves each frame's overlaps for a ball-and-players arena on the XZ plane. The ball and
 * players are treated as circles, and the arena edge and the goals as ellipses. SetParameters
 * hands in the shared players, ball, edge and goal lists, and HandleBallCollision and
 * HandlePlayerCollision then use the two circle-circle overloads and the circle-ellipse test. Ball
 * handling covers wall bounces, a hold-and-relaunch when the ball leaves high, pick-ups,
 * charged-shot kills, and goal scoring or bouncing. Player handling pushes players back inside the
 * edge, apart from each other and out of goals. Flags and the relaunch timer live in fields, so
 * that state carries across frames.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine;
using Belvavio.Engine.Collision;
using Belvavio.Engine.Graphics;
using Belvavio.Hammerball;

namespace Belvavio.Hammerball
{
    public class HB_Collision
    {
        #region Fields

        // Members
        List<HB_Player> Players = new List<HB_Player>();
        List<HB_Goal> Goals = new List<HB_Goal>();
        /// <summary>
        /// Stays null until SetParameters runs, and HandleBallCollision reads it at once.
        /// </summary>
        private HB_Ball Ball;

        // Temporary data holders
        Vector3 Distance = Vector3.Zero;
        /// <summary>
        /// Scratch values that the test methods overwrite instead of allocating per call, so each
        /// result is valid only until the next call, and two calls running at once would overwrite
        /// each other's values.
        /// </summary>
        Vector3 Focus1ToCircle = Vector3.Zero;
        Vector3 Focus2ToCircle = Vector3.Zero;
        Vector3 Point = Vector3.Zero;
        Vector3 WallNormal = Vector3.Zero;
        Vector3 FocalToBall = Vector3.Zero;
        Vector3 BallGoalNormal = Vector3.Zero;
        Vector3 BallFocalToGoal = Vector3.Zero;
        Vector3 BallLaunchImpulse = Vector3.Zero;
        Vector3 CollisionNormal = Vector3.Zero;
        Vector3 PlayersDistance = Vector3.Zero;
        Vector3 PlayerGoalCollisionNormal = Vector3.Zero;
        float LengthSq;
        float CE_Distance;
        float BallPlayerDistance;
        /// <summary>
        /// Seconds the ball has spent on hold outside the edge; it counts up only while BallOnHold
        /// is set and is reset to zero on relaunch.
        /// </summary>
        float BallLaunchTimer;

        // Flags
        private Boolean BallInGoal;
        private bool chargedKillDone;  // Used to make sure the player is killed only once.
        /// <summary>
        /// Set on the first frame the ball overlaps a non-scoreable goal and cleared only once the
        /// ball overlaps no goal at all, so each entry bounces once.
        /// </summary>
        private bool BallGoalBounceBool;
        /// <summary>
        /// True from the frame the ball leaves the edge high until it is relaunched; the ball is
        /// hidden meanwhile.
        /// </summary>
        private Boolean BallOnHold;
        /// <summary>
        /// Set on relaunch and cleared once the ball is back inside the edge, so one exit gives one
        /// relaunch.
        /// </summary>
        private Boolean BallLaunched;
        private Boolean PlayerTryingToGetOut;
        private Boolean PlayerInGoal;

        // Collidables
        private Ellipse WorldEdges;
        /// <summary>
        /// Public so callers can read whether the last HandleBallCollision found the ball's circle
        /// reaching past the edge ellipse.
        /// </summary>
        public Boolean BallOutOfBounds;

        // Collision methods
        private float PlayerLengthSq;
        /// <summary>
        /// Holds 2*r1*r2 from the first HB_CircleCircle overload, not a squared radius; the player
        /// overlap test compares the squared distance against it.
        /// </summary>
        private float PlayersRadiusSq;

        /// <summary>
        /// Push scale and mass shares, rewritten for every player pair in HandlePlayerCollision.
        /// </summary>
        private float PlayerPlayerScale;
        private float Player1Mass;
        private float Player2Mass;
        private float PlayersTotalMass;
        #endregion

        #region Properties

        private static HB_Collision instance = null;
        /// <summary>
        /// Created on first read and reused after that, so every caller through Instance shares the
        /// same scratch fields, flags and timer.
        /// </summary>
        public static HB_Collision Instance
        {
            get
            {
                if (instance == null)
                    instance = new HB_Collision();

                return instance;
            }
        }

        #endregion

        #region Methods

        public void SetParameters(List<HB_Player> players, HB_Ball ball, Ellipse worldEdges, List<HB_Goal> goals)
        {
            // The lists are stored as references, so later changes to the caller's lists are seen
            // here; this must run before either Handle method.
            this.Players = players;
            this.Ball = ball;
            this.WorldEdges = worldEdges;
            Goals = goals;
        }

        /// <summary>
        /// Circle-Circle collision test, with 3D provision
        /// </summary>
        /// <param name="Radius1">Radius of the first circle</param>
        /// <param name="Radius2">Radius of the second circle</param>
        /// <param name="Position1">Position of the first circle</param>
        /// <param name="Position2">Position of the second circle</param>
        /// <param name="DistanceOut">Distance vector as an out</param>
        /// <param name="RadiusSqOut">Twice the product of both radii as an out</param>
        /// <returns>The squared distance between both circles</returns>
        public float HB_CircleCircle(float Radius1, float Radius2, Vector3 Position1, Vector3 Position2, out Vector3 DistanceOut, out float RadiusSqOut)
        {
            // Example with r1 = r2 = 1: RadiusSqOut is 2, and the player test d² - 2 <= 2 becomes
            // d² <= 4, which means centres within 2 = r1 + r2; for unequal radii, 4*r1*r2 is below
            // (r1 + r2)², so the reach is a little shorter.
            RadiusSqOut = Radius1 * Radius2;
            RadiusSqOut = RadiusSqOut + RadiusSqOut;
            DistanceOut = Vector3.Zero;
            DistanceOut.X = Position1.X - Position2.X;
            // World Z is packed into DistanceOut.Y and Z is zeroed, so callers read the planar
            // offset from X and Y; HandlePlayerCollision relies on this when it adds
            // PlayersDistance.Y to Position.Z.
            DistanceOut.Y = Position1.Z - Position2.Z;
            LengthSq = DistanceOut.X * DistanceOut.X + DistanceOut.Y * DistanceOut.Y;
            DistanceOut.Z = 0.0f;
            return LengthSq;
        }
        /// <summary>
        /// Circle-Circle collision test
        /// </summary>
        /// <param name="Position1">Position of the first circle</param>
        /// <param name="Position2">Position of the second circle</param>
        /// <returns>The squared distance between both circles</returns>
        public float HB_CircleCircle(Vector3 Position1, Vector3 Position2)
        {
            // Only X and Z count, so height is ignored; for example, (3,5,4) against (0,0,0) gives
            // 9 + 16 = 25. The offset is left in the shared Distance field.
            Distance.X = Position1.X - Position2.X;
            Distance.Y = Position1.Z - Position2.Z;
            LengthSq = Distance.X * Distance.X + Distance.Y * Distance.Y;
            return LengthSq;
        }
        /// <summary>
        /// Circle-Ellipse collision test
        /// </summary>
        /// <param name="CircleCenter">Position of the circle in 3D provision </param>
        /// <param name="Radius">Radius of the circle</param>
        /// <param name="Elipse">Ellipse</param>
        /// <param name="Result">Normal vector from this collision as an out</param>
        /// <returns>Whether the circle reaches outside the ellipse</returns>
        public bool HB_CircleEllipse(Vector3 CircleCenter, float Radius, Ellipse Elipse, out Vector3 Result)
        {
            // Approximates the test by moving one point of the circle by Radius along the
            // direction from the foci midpoint to the centre, then checking that point against the
            // ellipse equation in X and Z. A negative Radius moves the tested point toward the
            // middle instead, which the goal checks use to ask whether the circle overlaps the
            // ellipse at all.
            Result = Vector3.Zero;
            Focus1ToCircle = new Vector3(CircleCenter.X - Elipse.FocusPoint1.X, CircleCenter.Y - Elipse.FocusPoint1.Y, CircleCenter.Z - Elipse.FocusPoint1.Z);
            Focus2ToCircle = new Vector3(CircleCenter.X - Elipse.FocusPoint2.X, CircleCenter.Y - Elipse.FocusPoint2.Y, CircleCenter.Z - Elipse.FocusPoint2.Z);
            // The midpoint (f1 + f2) * 0.5 is the offset from the ellipse centre to the circle. The
            // direction is only an approximate outward normal.
            Result.X = (Focus1ToCircle.X + Focus2ToCircle.X) * 0.5f;
            Result.Y = (Focus1ToCircle.Y + Focus2ToCircle.Y) * 0.5f;
            Result.Z = (Focus1ToCircle.Z + Focus2ToCircle.Z) * 0.5f;
            // Within 0.1 units of the midpoint the direction is too short to normalize reliably,
            // so +Z is used as a fixed fallback.
            if (Result.LengthSquared() > 0.01f)
                Result.Normalize();
            else
                Result = Vector3.UnitZ;

            Point = new Vector3(CircleCenter.X + Result.X * Radius - Elipse.Center.X, CircleCenter.Y + Result.Y * Radius - Elipse.Center.Y, CircleCenter.Z + Result.Z * Radius - Elipse.Center.Z);
            // Y is ignored here. Example with foci on X symmetric about an origin centre,
            // InvSqRadiusX 0.01 and InvSqRadiusZ 0.04, and a circle at (9,0,0) with radius 2:
            // direction (1,0,0), tested point (11,0,0), 121*0.01 = 1.21 > 1, so it returns true.
            // Radius -2 would test (7,0,0), giving 0.49.
            CE_Distance = Point.X * Point.X * Elipse.InvSqRadiusX + Point.Z * Point.Z * Elipse.InvSqRadiusZ;

            return CE_Distance > 1.0f;

        }

        /// <summary>
        /// Handles all collision of the ball with the world bounds, the players and the goals
        /// </summary>
        public void HandleBallCollision(float dt)
        {
            // Ghost mode is switched on below after a goal; from then on every call returns here
            // until GhostMode is cleared.
            if (Ball.GhostMode)
            {
                return;
            }

            #region World <-> Ball (Ball <=> Bounds)

            BallOutOfBounds = HB_CircleEllipse(Ball.Position, Ball.Radius, WorldEdges, out WallNormal);

            // Only a ball at height 3 or below bounces off the wall; a higher one takes the
            // hold-and-relaunch path.
            if (BallOutOfBounds && Ball.WorldPosition.Y <= 3.0f)
            {
                Ball.LastEffect = BallEffectEnum.NONE;

                // Intersects the segment from the world origin to the ball with the edge, takes
                // the crossing nearer the ball, and sets the ball radius + 0.1 back toward the
                // origin from it, keeping its height. With no crossing, the ball stays put and
                // only its velocity changes.
                Vector3[] Iter = Test2D.LineEllipseIntersect(Vector3.Zero, Ball.Position, WorldEdges);
                if (Iter.Length > 0)
                {
                    int ClosestIndex = 0;
                    if (Iter.Length > 1)
                    {
                        if (Vector3.DistanceSquared(Ball.Position, Iter[0]) < Vector3.DistanceSquared(Ball.Position, Iter[1]))
                            ClosestIndex = 0;
                        else
                            ClosestIndex = 1;
                    }
                    Vector3 ballDirection = Ball.Position;
                    ballDirection.Normalize();
                    float y = Ball.Position.Y;
                    Ball.Position = Iter[ClosestIndex] - (ballDirection * (Ball.Radius + 0.1f));
                    Ball.Position.Y = y;
                }

                // Reflects off the approximate wall normal and keeps 10 percent of the planar
                // speed; vertical velocity is left alone. For example, velocity (10, y, 0) with
                // normal (1,0,0) becomes (-1, y, 0).
                Vector3 Bounce = Vector3.Reflect(Ball.Velocity, WallNormal);
                Ball.Velocity.X = Bounce.X * 0.1f;
                Ball.Velocity.Z = Bounce.Z * 0.1f;

                foreach (ParticleEmitter PE in HB_GameManager.Instance.ParticleSystemBallSparks.Emitters)
                {
                    PE.Position = HB_GameManager.Instance.Ball.WorldPosition;
                    PE.InterpolationDirty = true;

                    PE.Enable = true;
                }
                HB_AudioManager.Play("bounce", HB_GameManager.Instance.Ball);
            }
            else if (BallOutOfBounds && !BallOnHold && Ball.WorldPosition.Y > 3.0f)
            {
                // On a high exit the ball is hidden, its negated planar velocity is saved as the
                // relaunch impulse, and it stops. Because this branch comes before the timer
                // branch, the timer starts counting on the next frame.
                HB_AudioManager.Play("leave", HB_GameManager.Instance.Ball);
                BallOnHold = true;
                HB_GameManager.Instance.Ball.Hide();
                BallLaunchImpulse.X = -Ball.Velocity.X;
                BallLaunchImpulse.Y = 0.0f;
                BallLaunchImpulse.Z = -Ball.Velocity.Z;

                Ball.Velocity = Vector3.Zero;

                HB_GUI.Instance.Activate("Splashes", "out", Ball.WorldPosition);
            }
            else if (BallOnHold)
            {
                // At a steady 60 frames per second, dt is about 0.0167, so the 0.5 threshold below
                // is passed after about 31 frames on hold.
                BallLaunchTimer += dt;
            }

            // BallOnHold is not checked here; the timer grows only while on hold and is reset on
            // relaunch, which gates this branch.
            if (BallOutOfBounds && !BallLaunched && BallLaunchTimer > 0.5f && Ball.WorldPosition.Y > 3.0f)
            {
                HB_GameManager.Instance.Ball.Show();
                Vector3[] Iter = Test2D.LineEllipseIntersect(Vector3.Zero, Ball.Position, WorldEdges);
                if (Iter.Length > 0)
                {
                    int ClosestIndex = 0;
                    if (Iter.Length > 1)
                    {
                        if (Vector3.DistanceSquared(Ball.Position, Iter[0]) < Vector3.DistanceSquared(Ball.Position, Iter[1]))
                            ClosestIndex = 0;
                        else
                            ClosestIndex = 1;
                    }
                    Vector3 ballDirection = Ball.Position;
                    ballDirection.Normalize();
                    float y = Ball.Position.Y;
                    Ball.Position = Iter[ClosestIndex] - (ballDirection * (Ball.Radius + 0.1f));
                    Ball.Position.Y = y;
                }

                // The ball returns at 10 percent of its exit planar speed, heading the other way;
                // an exit velocity of (6, y, -2) gives the impulse (-6,0,2) and a relaunch
                // velocity of (-0.6,0,0.2).
                Ball.Velocity = BallLaunchImpulse * 0.1f;
                BallLaunched = true;
                BallOnHold = false;
                BallLaunchTimer = 0.0f;
                Ball.LastEffect = BallEffectEnum.NONE;
                HB_AudioManager.Play("eject", HB_GameManager.Instance.Ball);
            }

            // Because this is cleared only once the ball is inside again, the relaunch branch runs
            // once per exit.
            if (!BallOutOfBounds)
                BallLaunched = false;

            #endregion

            #region Ball <-> BallOwner

            foreach (HB_Player Player1 in Players)
            {
                // A squared planar distance below 2 means the centres are within about 1.41 units.
                BallPlayerDistance = HB_CircleCircle(Player1.Position, Ball.Position);

                // The ball must be its own owner, not carried, below height 2, and the player must
                // be alive.
                if (BallPlayerDistance < 2.0f &&
                    Ball.Owner == Ball &&
                    !Ball.Carried() &&
                    Ball.WorldPosition.Y < 2.0f &&
                    !Player1.Dead)
                {

                    // An ordinary ball goes to the first qualifying player in list order, and that
                    // pick-up re-arms the one-kill flag.
                    if (Ball.LastEffect != BallEffectEnum.CHARGED_SHOT && 
                        Ball.LastEffect != BallEffectEnum.MIRROR_SHOT && 
                        Ball.LastEffect != BallEffectEnum.CHARGED_ALLEYOOP)
                    {
                        Ball.PickUp(Player1);
                        chargedKillDone = false;
                    }
                    else if ((Ball.LastEffect == BallEffectEnum.CHARGED_SHOT || Ball.LastEffect == BallEffectEnum.CHARGED_ALLEYOOP || Ball.LastEffect == BallEffectEnum.MIRROR_SHOT) && Player1 != Ball.LastOwner)
                    {
                        // chargedKillDone blocks further kills until the ball is picked up normally
                        // again, so one charged ball kills at most one player.
                        if (!chargedKillDone)
                        {
                            // The victim is turned to face against the ball's planar velocity,
                            // toward where the ball came from.
                            Player1.Direction = new Vector3(-Ball.Velocity.X, 0.0f, -Ball.Velocity.Z);
                            Player1.Direction.Normalize();
                            Player1.FaceLocation(Player1.Direction + Player1.WorldPosition);

                            Player1.TookDamage(Ball, 0);

                            Player1.FSM.ChangeState(HB_State_Dead.Instance);
                            // The kill goes to the owner if it is a player, otherwise to the last
                            // owner; any controller that is not a player controller is cast to the
                            // AI controller.
                            if (HB_GameManager.Instance.Ball.Owner is HB_Player)
                            {
                                if (HB_GameManager.Instance.Ball.Owner.SceneController is HB_PlayerController)
                                {
                                    (HB_GameManager.Instance.Ball.Owner.SceneController as HB_PlayerController).Kills++;
                                }
                                else
                                {
                                    (HB_GameManager.Instance.Ball.Owner.SceneController as HB_AIController).Kills++;
                                }
                            }
                            else
                            {
                                if (HB_GameManager.Instance.Ball.LastOwner.SceneController is HB_PlayerController)
                                {
                                    (HB_GameManager.Instance.Ball.LastOwner.SceneController as HB_PlayerController).Kills++;
                                }
                                else
                                {
                                    (HB_GameManager.Instance.Ball.LastOwner.SceneController as HB_AIController).Kills++;
                                }
                            }

                            // Exactly one splash is shown: alley-oop first, then SaveCheck,
                            // otherwise a normal kill with the fatality sound; the camera focuses
                            // on the victim in every case.
                            if (Ball.AlleyOopTry)
                            {
                                HB_GUI.Instance.Activate("Splashes", "coopballkill", Ball.LastOwner.WorldPosition);
                                HB_CameraManager.Instance.ActionCamera(Player1, true);
                            }
                            else if (Ball.SaveCheck())
                            {
                                HB_GUI.Instance.Activate("Splashes", "suicidesave", Player1.WorldPosition);
                                HB_CameraManager.Instance.ActionCamera(Player1, true);
                            }
                            else
                            {
                                HB_GUI.Instance.Activate("Splashes", "ballkill", Ball.LastOwner.WorldPosition);
                                HB_CameraManager.Instance.ActionCamera(Player1, true);
                                HB_AudioManager.Play("fatality", Player1);
                            }                            

                            foreach (ParticleEmitter PE in Player1.SmashedEmitters)
                            {
                                PE.Enable = true;
                            }

                            foreach (ParticleEmitter PE in Player1.BloodEmitters)
                            {
                                PE.Enable = true;
                            }

                            foreach (ParticleEmitter PE in Player1.BloodEmitters2)
                            {
                                PE.Enable = true;
                            }

                            HB_Crowd.PleaseCrowd();

                            // The velocity is cleared before the negated pre-hit velocity is
                            // passed to ApplyImpulse.
                            Vector3 Hit = Ball.Velocity;
                            Ball.Velocity = Vector3.Zero;
                            Ball.ApplyImpulse(-Hit);

                            chargedKillDone = true;
                        }
                    }
                }
            }

            #endregion

            #region World <-> Ball (Ball <=> Goals)

            // Gathers overlap across all goals checked this frame, so the bounce flag is cleared
            // only when the ball is clear of every goal.
            bool ballInAnyGoal = false;
            foreach (HB_Goal Goal in Goals)
            {
                // The negative radius means any overlap with the goal ellipse counts, but only
                // below height 2.5.
                BallInGoal = !HB_CircleEllipse(Ball.Position, -Ball.Radius, Goal.GoalElipse, out BallGoalNormal);
                BallInGoal &= Ball.WorldPosition.Y < 2.5f;
                ballInAnyGoal |= BallInGoal;

                if (BallInGoal && Goal.Scoreable)  // Ball inside a scoreable goal scores, inside a non-scoreable goal it bounces off.
                {
                    // Measures the offset from the nearer focus. Scoring needs it above 0.05, a
                    // height below 2.0, and the goal neither scored nor flagged BallPresent.
                    BallFocalToGoal = Ball.Position;
                    if (Vector3.DistanceSquared(Ball.Position, Goal.GoalElipse.FocusPoint1) < Vector3.DistanceSquared(Ball.Position, Goal.GoalElipse.FocusPoint2))
                        BallFocalToGoal -= Goal.GoalElipse.FocusPoint1;
                    else
                        BallFocalToGoal -= Goal.GoalElipse.FocusPoint2;

                    float BallFocalToGoalLength = BallFocalToGoal.Length();
                    if (BallFocalToGoalLength > 0.05f && !Goal.Scored && !Goal.BallPresent && Ball.WorldPosition.Y < 2.0f)
                    {
                        // After stopping the ball and scoring, ghost mode is set and the loop
                        // breaks, so later goals are skipped this frame and later frames return
                        // early.
                        Ball.Velocity = Vector3.Zero;
                        Goal.Score();

                        if (Ball.LastEffect == BallEffectEnum.ALLEYOOP)
                        {
                            HB_GUI.Instance.Activate("Splashes", "alleyoop", Ball.LastOwner.WorldPosition);
                        }
                        if (Ball.LastEffect == BallEffectEnum.CURVE_BALL)
                        {
                            HB_GUI.Instance.Activate("Splashes", "curveball", Ball.LastOwner.WorldPosition);
                        }

                        Ball.GhostMode = true;
                        break;
                    }

                }
                else if (BallInGoal && !Goal.Scoreable && !BallGoalBounceBool)
                {
                    BallGoalBounceBool = true;
                    // Places the ball at the goal centre plus its planar offset scaled by radius +
                    // 0.1, keeping its height.
                    Vector3 goalCollisionNormal = HB_GameManager.Instance.Ball.WorldPosition - Goal.GoalElipse.Center;
                    goalCollisionNormal.Y = 0.0f;
                    float temp = Ball.Position.Y;
                    Ball.Position = Goal.GoalElipse.Center + goalCollisionNormal * (Ball.Radius + 0.1f);
                    Ball.Position.Y = temp;

                    Vector3 Bounce = Vector3.Reflect(Ball.Velocity, BallGoalNormal);
                    // Planar velocity is reversed and halved, so (4, y, -2) becomes (-2, y, 1); y
                    // is untouched.
                    Ball.Velocity.X = -Ball.Velocity.X * 0.5f;
                    Ball.Velocity.Z = -Ball.Velocity.Z * 0.5f;
                    Ball.LastEffect = BallEffectEnum.NONE;

                    foreach (ParticleEmitter PE in HB_GameManager.Instance.ParticleSystemBallSparks.Emitters)
                    {
                        PE.Position = HB_GameManager.Instance.Ball.WorldPosition;
                        PE.InterpolationDirty = true;

                        PE.Enable = true;
                    }

                    HB_AudioManager.Play("bounce", Ball);
                }
                else if (!BallInGoal)
                {
                    // A goal's BallPresent flag is cleared whenever the ball does not overlap it,
                    // and the scoring branch needs it clear before it scores.
                    Goal.BallPresent = false;
                }
            }

            if (!ballInAnyGoal)
                BallGoalBounceBool = false;

            #endregion
        }

        /// <summary>
        /// Handles all collision of the players with the world bounds, each other and the goals
        /// </summary>
        public void HandlePlayerCollision()
        {
            #region World <-> Player (Player <=> Bounds)

            // Players are pushed back inside the edge first, then apart, then out of goals, each
            // in list order, so a later stage can move a player an earlier stage has just
            // corrected.
            foreach (HB_Player player1 in Players)
            {
                PlayerTryingToGetOut = HB_CircleEllipse(player1.Position, player1.PLAYER_CIRCLE_RADIUS, WorldEdges, out CollisionNormal);

                // Dead players, and players in the dead or fatality states, are left where they
                // are.
                if (PlayerTryingToGetOut && player1.FSM.CurrentState != HB_State_Dead.Instance && player1.FSM.CurrentState != HB_State_Fatality.Instance && !player1.Dead)
                {
                    // D is the offset from the nearer edge focus, and its length sets how far the
                    // loop below moves the player.
                    Vector3 D = player1.Position;
                    if (Vector3.DistanceSquared(player1.Position, WorldEdges.FocusPoint1) < Vector3.DistanceSquared(player1.Position, WorldEdges.FocusPoint2))
                        D -= WorldEdges.FocusPoint1;
                    else
                        D -= WorldEdges.FocusPoint2;

                    float dLength = D.Length();
                    // Each pass halves the step and moves the player inward against the refreshed
                    // normal. From 8 the steps are 4, 2, 1 … 0.03125: eight steps totalling about
                    // 7.97, ending once the step is not above 0.05. The loop does not recheck
                    // whether the player is still outside.
                    while (dLength > 0.05f)
                    {
                        dLength *= 0.5f;

                        player1.Position.X -= CollisionNormal.X * dLength;
                        player1.Position.Z -= CollisionNormal.Z * dLength;

                        Test2D.CircleEllipseNormal(ref player1.Position, player1.PLAYER_CIRCLE_RADIUS, WorldEdges, out CollisionNormal);
                    }
                }
            }

            #endregion

            #region Player <-> Player

            // Every ordered pair is visited, so each pair of players is pushed twice per call,
            // once from each side.
            foreach (HB_Player player1 in Players)
            {
                foreach (HB_Player player2 in Players)
                {
                    if (player1 != player2)
                    {
                        PlayerLengthSq = HB_CircleCircle(player1.PLAYER_CIRCLE_RADIUS, player2.PLAYER_CIRCLE_RADIUS, player1.Position, player2.Position, out PlayersDistance, out PlayersRadiusSq);

                        // Nearly coincident centres, within about 0.03 units, get a fixed diagonal
                        // shove of player1's radius on X and Z.
                        if (PlayerLengthSq < 0.001)
                        {
                            player1.Position.X += player1.PLAYER_CIRCLE_RADIUS;
                            player1.Position.Z += player1.PLAYER_CIRCLE_RADIUS;
                            player2.Position.X -= player1.PLAYER_CIRCLE_RADIUS;
                            player2.Position.Z -= player1.PLAYER_CIRCLE_RADIUS;
                        }
                        else if (PlayerLengthSq - PlayersRadiusSq <= PlayersRadiusSq)
                        {
                            // Example with radii 1, equal masses and centres 1.2 apart on X: scale
                            // = 1 - 0.6 = 0.4, push (0.48, 0), and each player moves 0.24, leaving
                            // them 1.68 apart before the reverse pair runs.
                            PlayerPlayerScale = player1.PLAYER_CIRCLE_RADIUS - (float)Math.Sqrt(PlayerLengthSq) * 0.5f;
                            PlayersDistance *= PlayerPlayerScale;

                            PlayersTotalMass = player1.PLAYER_MASS + player2.PLAYER_MASS;

                            // Each player moves by the other's mass share, so the lighter one
                            // shifts further; masses 1 and 3 give shares 0.25 and 0.75, and
                            // player1 (mass 1) moves 0.75 of the push.
                            Player1Mass = player1.PLAYER_MASS / PlayersTotalMass;
                            Player2Mass = player2.PLAYER_MASS / PlayersTotalMass;

                            player1.Position.X += PlayersDistance.X * Player2Mass;
                            player1.Position.Z += PlayersDistance.Y * Player2Mass;
                            player2.Position.X -= PlayersDistance.X * Player1Mass;
                            player2.Position.Z -= PlayersDistance.Y * Player1Mass;
                        }
                    }
                }

                // Normal player-vs-statics collision tests for goals.
                foreach (HB_Goal Goal in Goals)
                {
                    // Runs for each player right after its pair pass; the negative radius makes
                    // any overlap count, and dead players are not excluded here.
                    PlayerInGoal = !HB_CircleEllipse(player1.Position, -player1.PLAYER_CIRCLE_RADIUS, Goal.GoalElipse, out PlayerGoalCollisionNormal);

                    if (PlayerInGoal)
                    {
                        Vector3 D = player1.Position;
                        if (Vector3.DistanceSquared(player1.Position, Goal.GoalElipse.FocusPoint1) < Vector3.DistanceSquared(player1.Position, Goal.GoalElipse.FocusPoint2))
                            D -= Goal.GoalElipse.FocusPoint1;
                        else
                            D -= Goal.GoalElipse.FocusPoint2;

                        float dLength = D.Length();
                        // The step shrinks to a fifth each pass and moves outward along the
                        // normal. From 5 the steps are 1, 0.2 and 0.04, totalling 1.24, so the
                        // push stays under a quarter of the starting distance.
                        while (dLength > 0.05f)
                        {
                            dLength *= 0.2f;

                            player1.Position.X += PlayerGoalCollisionNormal.X * dLength;
                            player1.Position.Z += PlayerGoalCollisionNormal.Z * dLength;

                            Test2D.CircleEllipseNormal(ref player1.Position, -player1.PLAYER_CIRCLE_RADIUS, Goal.GoalElipse, out PlayerGoalCollisionNormal);
                        }
                    }
                }
            }

            #endregion
        }
        #endregion
    }
}

// The player states on the live game's own players (the demo match behind the main menu): tackle,
// push and pull, the charge that starts on entry, the smash mark and the states
// that refuse others. Each test stands the players it needs apart and puts everyone back after.
using System;
using System.Collections.Generic;
using Belvavio.Engine.Graphics;
using Belvavio.Hammerball;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The "Game" collection makes these tests share one GameFixture and keeps them from running
    /// alongside the other classes that drive the same live game, so every change made here to a
    /// player or the ball has to be undone in Dispose.
    /// </summary>
    [Collection("Game")]
    public class PlayerStateTests : IDisposable
    {
        private readonly GameFixture game;
        private readonly HB_Player blue, red;
        private readonly HB_Ball ball;
        /// <summary>
        /// Only positions are saved; states and cooldowns are not restored but set to fixed values
        /// in Dispose.
        /// </summary>
        private readonly Dictionary<HB_Player, Vector3> before = new Dictionary<HB_Player, Vector3>();

        /// <summary>
        /// xUnit builds a fresh instance for each test, so this setup runs before every test.
        /// </summary>
        public PlayerStateTests(GameFixture game)
        {
            this.game = game;
            blue = HB_GameManager.Instance.PlayerOneBlue;
            red = HB_GameManager.Instance.PlayerOneRed;
            ball = HB_GameManager.Instance.Ball;

            // Everyone else stands far apart, out of every reach.
            int i = 1;
            // Round_Start is the state that the last test shows is taken even from Tackled and
            // Dead, so it brings every player to the same start whatever the demo left them in.
            foreach (HB_Player p in HB_GameManager.Instance.PlayerList)
            {
                before[p] = p.Position;
                p.FSM.ChangeState(HB_State_Round_Start.Instance);
                // Zeroed so that the first Activate in each test is not refused; the cooldown
                // tests show that a nonzero cooldown blocks a second try.
                p.TackleCooldown = p.PushCooldown = p.PullCooldown = p.SmashCooldown = 0;
                // The post-increment puts the players at x = 1000, 2000, 3000 and so on, far from
                // the origin where blue is then set and where the tests place red.
                Place(p, new Vector3(1000 * i++, 0, 0));
            }
            Place(blue, Vector3.Zero);
            // Facing +Z, "in front" means positive Z, which is where the tests put targets such as
            // red at (0, 0, 2).
            blue.LastKnownDirection = Vector3.UnitZ;
            ball.Drop(false);
            // Dropping the ball and making it its own Owner is how these tests leave it loose with
            // no carrier; Dispose and Throw in RuleTests do the same.
            ball.Owner = ball;
            ball.GhostMode = false;
            ball.Velocity = Vector3.Zero;
            // At x = -500 the ball is away from blue and from the others at positive x, so a push
            // or pull moves it only when a test brings it near.
            Place(ball, new Vector3(-500, 0, 0));
        }

        /// <summary>
        /// Puts each player back where the constructor found them and back in Round_Start. It
        /// clears ChargeSound, which the charge test sets, and returns the ball to the game's
        /// starting spot.
        /// </summary>
        public void Dispose()
        {
            foreach (KeyValuePair<HB_Player, Vector3> p in before)
            {
                Place(p.Key, p.Value);
                p.Key.FSM.ChangeState(HB_State_Round_Start.Instance);
                p.Key.TackleCooldown = p.Key.PushCooldown = p.Key.PullCooldown = p.Key.SmashCooldown = 0;
                p.Key.ChargeSound = false;
            }
            ball.Drop(false);
            ball.Owner = ball;
            Place(ball, HB_GameManager.Instance.BallStartingPosition);
        }

        private static void Place(SceneObject o, Vector3 at)
        {
            // Both are written so that whichever of the two the game reads, it sees the new spot
            // without waiting for a scene update.
            o.Position = o.WorldPosition = at;
        }

        [Fact]
        public void TheStickRunsAlongTheGroundWhereTheCameraLooks()
        {
            Camera camera = SceneManager.Instance.ActiveCamera;
            Quaternion rotation = camera.Rotation;
            try
            {
                // A yaw of 0.5 rad with a downward pitch of 0.8 rad, so the camera looks down at
                // the ground; the pitch must not tilt the run off the ground.
                camera.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, 0.5f) * Quaternion.CreateFromAxisAngle(Vector3.UnitX, -0.8f);
                // The expected run direction is the camera's forward with its height dropped and
                // renormalised; only X and Z are compared, to three places.
                Vector3 ahead = Vector3.Transform(Vector3.Forward, camera.Rotation);
                ahead.Y = 0f;
                ahead.Normalize();
                Vector3 run = HB_PlayerController.TransformStickDirection(new Vector2(0f, 1f));
                Assert.Equal(ahead.X, run.X, 3);
                Assert.Equal(ahead.Z, run.Z, 3);
            }
            finally
            {
                camera.Rotation = rotation;
            }
        }

        [Fact]
        public void TackleInReachAndConeFellsTheOpponentAndLoosensItsBallButSparesTeammates()
        {
            HB_Player mate = HB_GameManager.Instance.PlayerTwoBlue;
            // Red is 3 ahead and slightly off to one side, inside reach and cone. The teammate is
            // nearer still, at 2 ahead, to show that the tackle passes over its own side.
            Place(red, new Vector3(0.5f, 0, 3));
            Place(mate, new Vector3(-0.5f, 0, 2));
            // Red carries the ball so that the tackle's loosening of it can be seen.
            ball.PickUp(red);
            HB_State_Tackle.Instance.Activate(blue);
            Assert.Same(HB_State_Tackled.Instance, red.FSM.CurrentState);
            Assert.False(ball.IsCarried);
            Assert.NotSame(HB_State_Tackled.Instance, mate.FSM.CurrentState);
        }

        [Fact]
        public void TackleOutsideReachOrConeMissesAndTooCloseBesideOnlyKnocks()
        {
            Place(red, new Vector3(3, 0, 0));       // beside the tackler, outside the cone
            HB_State_Tackle.Instance.Activate(blue);
            Assert.NotSame(HB_State_Tackled.Instance, red.FSM.CurrentState);

            blue.TackleCooldown = 0;
            Place(red, new Vector3(0, 0, 4.5f));    // in front, beyond TACKLE_RADIUS
            HB_State_Tackle.Instance.Activate(blue);
            Assert.NotSame(HB_State_Tackled.Instance, red.FSM.CurrentState);

            // Beside and within BAD_TACKLE_RADIUS: a knock, not a fall; the ball stays.
            blue.TackleCooldown = 0;
            Place(red, new Vector3(1.5f, 0, 0));
            ball.PickUp(red);
            HB_State_Tackle.Instance.Activate(blue);
            Assert.NotSame(HB_State_Tackled.Instance, red.FSM.CurrentState);
            // The knock shows in the light-tackle clip and in a force along +X, away from the
            // tackler toward the side red stands on.
            Assert.Equal("tackled_light", red.GetTrack(red.MainTrack).Name);
            Assert.True(red.Force.X > 0);
            Assert.True(ball.IsCarried);
        }

        [Fact]
        public void TackleCooldownRefusesSecondTry()
        {
            HB_State_Tackle.Instance.Activate(blue);
            // Activate sets the cooldown to TACKLE_TIMER; red then stands 2 ahead, nearer than the
            // first tackle test's 3, and is still not felled.
            Assert.Equal(blue.TACKLE_TIMER, blue.TackleCooldown);

            Place(red, new Vector3(0, 0, 2));
            HB_State_Tackle.Instance.Activate(blue);
            Assert.NotSame(HB_State_Tackled.Instance, red.FSM.CurrentState);
        }

        [Fact]
        public void PushSendsBallAndOpponentAway()
        {
            // Blue faces +Z with the ball on its +X side and red on its -X side, so "away" shows
            // as a positive velocity for the ball and a negative force for red.
            Place(ball, new Vector3(2, 0.28f, 0));
            Place(red, new Vector3(-2, 0, 0));
            HB_State_Push.Instance.Activate(blue);

            Assert.True(ball.Velocity.X > 0);
            Assert.Equal(BallEffectEnum.PUSH, ball.LastEffect);
            Assert.True(red.Force.X < 0);
        }

        [Fact]
        public void PullDrawsBallAndOpponentInAndTearsTheBallFromAnOpponent()
        {
            // The mirror of the push test, at distance 3: "in" shows as ball velocity toward -X
            // and red's force toward +X.
            Place(ball, new Vector3(3, 0.28f, 0));
            Place(red, new Vector3(-3, 0, 0));
            HB_State_Pull.Instance.Activate(blue);

            Assert.True(ball.Velocity.X < 0);
            Assert.Equal(BallEffectEnum.PULL, ball.LastEffect);
            Assert.True(red.Force.X > 0);

            blue.PullCooldown = 0;
            Place(red, new Vector3(0, 0, 2));
            ball.PickUp(red);
            // The ball is put where its carrier stands, so the pull finds it at red's position
            // rather than where the first half left it.
            ball.WorldPosition = red.WorldPosition;
            HB_State_Pull.Instance.Activate(blue);
            Assert.False(ball.IsCarried);
        }

        [Fact]
        public void PushCooldownRefusesSecondTry()
        {
            HB_State_Push.Instance.Activate(blue);
            Assert.Equal(blue.PUSH_TIMER, blue.PushCooldown);

            Place(ball, new Vector3(2, 0.28f, 0));
            HB_State_Push.Instance.Activate(blue);
            // The ball is at the same spot as in the push test, yet it stays still because
            // PUSH_TIMER is still running.
            Assert.Equal(Vector3.Zero, ball.Velocity);
        }

        [Fact]
        public void ChargeUpStartsTheChargeClipAndSoundOnEntryOnlyAndAgainAfterTheSmashItEndsIn()
        {
            ball.PickUp(blue);
            blue.ChangeAnimation("idle_ball", TrackMode.LOOP);
            // A carried ball, the idle clip and no charge sound: the state a player is in before a
            // charge has ever run.
            blue.ChargeSound = false;
            int mark = game.Mark;
            blue.FSM.ChangeState(HB_State_Charge_Up.Instance);
            Assert.Equal("stand_charge_to_shoot", blue.GetTrack(blue.MainTrack).Name);
            // The trailing newline makes this match the charge line itself and not a longer sound
            // name that begins with it.
            Assert.Contains("sound: charge\n", game.Printed(mark));

            // A held B enters the state again every frame; that restarts neither.
            blue.ChangeAnimation("charge_to_shoot", TrackMode.LOOP);
            mark = game.Mark;
            blue.FSM.ChangeState(HB_State_Charge_Up.Instance);
            Assert.Equal("charge_to_shoot", blue.GetTrack(blue.MainTrack).Name);
            Assert.DoesNotContain("sound: charge", game.Printed(mark));

            // Once the ball is gone the charge ends in a smash; the next charge sounds again.
            ball.Drop(false);
            ball.Owner = ball;
            blue.FSM.ChangeState(HB_State_Smash.Instance);
            blue.SmashCooldown = 0;
            mark = game.Mark;
            blue.FSM.ChangeState(HB_State_Charge_Up.Instance);
            Assert.Contains("sound: charge\n", game.Printed(mark));
        }

        [Fact]
        public void ASmashMarkLastsTwoSecondsEvenAfterAnEarlierTwoHitKill()
        {
            try
            {
                // Nobody else in the demo behind the menu smashes meanwhile.
                foreach (HB_Player p in HB_GameManager.Instance.PlayerList)
                    p.SmashCooldown = p.TackleCooldown = p.PushCooldown = p.PullCooldown = 1000;
                // Cleared so that the first assertion sees a mark made by this test.
                red.smashed = false;
                game.Ticks(1);
                Smash(); // mark
                game.Ticks(60);
                Assert.True(red.smashed);
                Smash(); // the second hit kills, a second into the mark
                Assert.True(red.Dead);
                // Round_Start revives red, as the last test in this class shows, so it can be
                // smashed again.
                red.FSM.ChangeState(HB_State_Round_Start.Instance);

                // After 70 ticks red is still marked, and after 130 it is not. The mark therefore
                // runs about 120 ticks, two seconds, from this smash, whatever the first mark and
                // the kill left behind.
                Smash();
                game.Ticks(70);
                Assert.True(red.smashed);
                game.Ticks(60);
                Assert.False(red.smashed);
            }
            finally
            {
                // The cooldowns go back to zero, as the constructor set them, because the other
                // players in the demo were stopped with 1000.
                foreach (HB_Player p in HB_GameManager.Instance.PlayerList)
                    p.SmashCooldown = p.TackleCooldown = p.PushCooldown = p.PullCooldown = 0;
            }
        }

        // Blue smashes red, standing right in front of it.
        private void Smash()
        {
            Place(blue, Vector3.Zero);
            blue.LastKnownDirection = Vector3.UnitZ;
            blue.SmashModifier = 1f;
            Place(red, new Vector3(0, 0, 1.5f));
            // Smash is called directly rather than through a state change, with the same setup
            // each time so that every hit lands alike.
            HB_State_Smash.Instance.Smash(blue);
        }

        [Fact]
        public void TheHeavilyTackledAndTheDeadRefuseOtherStatesUntilRoundStart()
        {
            red.FSM.ChangeState(HB_State_Tackled.Instance);
            // The move is refused while red is tackled; the same holds below for idle while red is
            // dead.
            red.FSM.ChangeState(HB_State_Move.Instance);
            Assert.Same(HB_State_Tackled.Instance, red.FSM.CurrentState);

            red.FSM.ChangeState(HB_State_Dead.Instance);
            red.FSM.ChangeState(HB_State_Idle.Instance);
            Assert.Same(HB_State_Dead.Instance, red.FSM.CurrentState);
            Assert.True(red.Dead);

            // Round_Start is accepted even from Dead, and it clears the Dead flag.
            red.FSM.ChangeState(HB_State_Round_Start.Instance);
            Assert.False(red.Dead);
        }
    }
}

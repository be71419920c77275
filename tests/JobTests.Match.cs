// J06 and J07: the pre-match screen and the start of a match, then play itself, each from the main
// menu through setup to a match as a player goes (pad 1 alone, so it is seated on red in a trial 2v2),
// and back to the main menu.
using System;
using System.Text.RegularExpressions;
using Belvavio.Hammerball;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    public partial class JobTests
    {
        [Fact]
        public void J06_PreMatchScreenWaitsForStartThenTheCountdownThrowsTheBallUp()
        {
            MatchToPreMatch();
            // Start before the three seconds is ignored; "Press Start" shows after them.
            game.Input("1 Start");
            game.Ticks(60);
            Assert.Equal("FakeLoadingScreen", game.ScreenName);
            Assert.True(game.Shows("Press Start", 200));
            Assert.True(game.Shows("Get ready", 60, "1 Start"));
            Assert.Equal("GamePlayScreen", game.ScreenName);

            // Pad 1 took the first red player; red has one human, blue none.
            Assert.Same(HB_State_2v2_1AI.Instance, HB_HiveMind.Instance.CurrentRedState);
            Assert.Same(HB_State_2v2_2AI.Instance, HB_HiveMind.Instance.CurrentBlueState);
            Assert.Equal(4, HB_GameManager.Instance.PlayerList.Count);
            Assert.IsType<HB_PlayerController>(HB_GameManager.Instance.PlayerOneRed.SceneController);
            Assert.True(HB_Rules.Instance.StartCountDown && HB_Rules.Instance.Pause);

            // The countdown ends with the ball thrown straight up from the centre, and the clock runs.
            HB_Ball ball = HB_GameManager.Instance.Ball;
            Assert.True(game.TickUntil(() => !HB_Rules.Instance.StartCountDown, 400));
            Assert.False(HB_Rules.Instance.Pause);
            // Checked at once, before a computer player can reach the ball.
            game.Ticks(3);
            Assert.True(ball.Position.Y > 0.5f && Math.Abs(ball.Position.X) < 0.1f);
            Assert.True(game.Shows("Blue | 0 | Red | 0 | 0 : 1", 120));
            game.ToMainMenu();
        }

        [Fact]
        public void J07a_RunPassLobShootChargedShotAndSwitch()
        {
            MatchToKickOff();
            HB_Ball ball = HB_GameManager.Instance.Ball;
            try
            {
                HB_Player me = MatchDisarm();
                Vector3 from = me.Position;
                game.Input("1 stick 1 0");
                game.Ticks(30);
                Assert.Same(HB_State_Move.Instance, me.FSM.CurrentState);
                Assert.True(Vector3.Distance(from, me.Position) > 1f);
                game.Input("1 stick 0 0");
                game.Ticks(5);
                Assert.Same(HB_State_Idle.Instance, me.FSM.CurrentState);

                // A tap of A passes: a flat throw.
                int mark = game.Mark;
                MatchSendAway(me);
                MatchGiveBall(me);
                Assert.Contains("sound: ball_gained", game.Printed(mark));
                game.Input("1 A");
                game.Ticks(2);
                Assert.Contains("sound: pass", game.Printed(mark));
                Assert.False(ball.IsCarried);
                Assert.Equal(BallEffectEnum.PASS, ball.LastEffect);
                Assert.True(ball.Velocity.Y < 3f);

                // A held A lobs it high.
                MatchSendAway(me = MatchDisarm());
                MatchGiveBall(me);
                mark = game.Mark;
                game.Input("1 hold A", "wait 60", "1 release A");
                game.Ticks(62);
                Assert.Contains("sound: charge", game.Printed(mark));
                Assert.Contains("sound: pass", game.Printed(mark));
                Assert.True(ball.Velocity.Y > 6f);

                // A tap of B shoots.
                MatchSendAway(me = MatchDisarm());
                MatchGiveBall(me);
                mark = game.Mark;
                game.Input("1 B");
                game.Ticks(2);
                Assert.Contains("sound: shot", game.Printed(mark));
                Assert.Equal(BallEffectEnum.SHOOT, ball.LastEffect);

                // Without the ball, a shoulder button hands pad 1 to the teammate.
                game.Ticks(10);
                Assert.NotSame(me, ball.Owner);
                game.Input("1 RightShoulder");
                game.Ticks(2);
                HB_Player mate = MatchDisarm();
                Assert.NotSame(me, mate);
                Assert.Equal(ControllerType.AI, me.controllerType);

                // A held B charges (the charge clip and sound start on entry), and releasing it
                // fires a charged shot.
                MatchSendAway(mate);
                MatchGiveBall(mate);
                mark = game.Mark;
                game.Input("1 hold B", "wait 60", "1 release B");
                game.Ticks(20);
                Assert.Same(HB_State_Charge_Up.Instance, mate.FSM.CurrentState);
                Assert.Contains("charge_to_shoot", mate.GetTrack(mate.MainTrack).Name);
                game.Ticks(42);
                Assert.Contains("sound: charge\n", game.Printed(mark));
                Assert.Contains("sound: charged_shot", game.Printed(mark));
                Assert.Equal(BallEffectEnum.CHARGED_SHOT, ball.LastEffect);
            }
            finally
            {
                MatchRearm();
            }
            game.ToMainMenu();
        }

        [Fact]
        public void J07b_SmashTwiceKillsAChargedSmashIsAFatalityAndTheDeadRespawn()
        {
            MatchToKickOff();
            HB_Player foe = HB_GameManager.Instance.PlayerOneBlue;
            HB_Player foe2 = HB_GameManager.Instance.PlayerTwoBlue;
            try
            {
                HB_Player me = MatchDisarm();
                MatchParkBall();
                game.Input("1 stick 1 0", "wait 5", "1 stick 0 0");
                game.Ticks(8);
                me.Position = new Vector3(0f, 0f, -5f);

                // The first smash marks the opponent in front, the second kills it.
                int mark = game.Mark;
                MatchPutInFront(me, foe);
                game.Input("1 B");
                game.Ticks(2);
                Assert.True(foe.smashed);
                Assert.Contains("sound: smash", game.Printed(mark));
                Assert.Contains("sound: damage", game.Printed(mark));
                game.Ticks(40);
                MatchPutInFront(me, foe);
                game.Input("1 B");
                game.Ticks(2);
                Assert.Same(HB_State_Dead.Instance, foe.FSM.CurrentState);
                Assert.True(foe.Dead);
                Assert.Contains("sound: death", game.Printed(mark));
                Assert.Equal(1, ((HB_PlayerController)me.SceneController).Kills);

                // A fully charged smash is a fatality.
                game.Ticks(40);
                game.Input("1 hold B");
                game.Ticks(50);
                Assert.Same(HB_State_Charge_Up.Instance, me.FSM.CurrentState);
                MatchPutInFront(me, foe2);
                game.Input("1 release B");
                game.Ticks(2);
                Assert.Same(HB_State_Fatality.Instance, foe2.FSM.CurrentState);
                Assert.Equal(2, ((HB_PlayerController)me.SceneController).Kills);

                // Five seconds on, the dead run back in from the spawn point beside the field.
                Assert.True(game.TickUntil(() => !foe.Dead, 900));
                Assert.InRange(foe.Position.Z, -14f, -12f);
                Assert.True(game.TickUntil(() => !foe2.Dead, 300));
            }
            finally
            {
                MatchRearm();
            }
            game.ToMainMenu();
        }

        [Fact]
        public void J07c_TackleFellsTheCarrierPushShovesAndPullDraws()
        {
            MatchToKickOff();
            HB_Player foe = HB_GameManager.Instance.PlayerOneBlue;
            HB_Player foe2 = HB_GameManager.Instance.PlayerTwoBlue;
            HB_Ball ball = HB_GameManager.Instance.Ball;
            try
            {
                HB_Player me = MatchDisarm();
                game.Input("1 stick 1 0", "wait 5", "1 stick 0 0");
                game.Ticks(8);
                me.Position = new Vector3(0f, 0f, -5f);

                // A without the ball tackles the carrier in front, who loses the ball.
                MatchPutInFront(me, foe);
                MatchGiveBall(foe);
                int mark = game.Mark;
                game.Input("1 A");
                game.Ticks(2);
                Assert.Same(HB_State_Tackled.Instance, foe.FSM.CurrentState);
                Assert.Equal("tackle", me.GetTrack(me.MainTrack).Name);
                Assert.False(ball.IsCarried);
                Assert.Contains("sound: ball_lost", game.Printed(mark));
                Assert.Contains("sound: damage", game.Printed(mark));

                // Y pushes the loose ball ahead and the opponent behind away.
                game.Ticks(60);
                MatchSendAway(me);
                MatchPutBall(me.Position + me.LastKnownDirection * 2.5f);
                foe2.Position = me.Position - me.LastKnownDirection * 2f;
                game.Ticks(1);
                game.Input("1 Y");
                game.Ticks(2);
                Assert.Equal(BallEffectEnum.PUSH, ball.LastEffect);
                Assert.True(Vector3.Dot(ball.Velocity, me.LastKnownDirection) > 5f);
                Assert.True(Vector3.Dot(foe2.Force, me.LastKnownDirection) < 0f);

                // X draws the loose ball in front to the puller's feet.
                MatchSendAway(me);
                MatchPutBall(me.Position + me.LastKnownDirection * 3f);
                game.Ticks(1);
                mark = game.Mark;
                game.Input("1 X");
                Assert.True(game.TickUntil(() => ball.IsCarried, 60));
                Assert.Same(me, ball.Owner);
                Assert.Contains("sound: ball_gained", game.Printed(mark));
            }
            finally
            {
                MatchRearm();
            }
            game.ToMainMenu();
        }

        [Fact]
        public void J07d_GoalsOpenAndCloseScoreOwnGoalAndTheBallOutOfPlay()
        {
            MatchToKickOff();
            HB_GameManager gm = HB_GameManager.Instance;
            HB_Ball ball = gm.Ball;
            try
            {
                MatchDisarm();
                MatchParkBall();
                // Each goal sinks (closed) and rises (open) in turn.
                Assert.True(game.TickUntil(() => !gm.RedGoal.Scoreable, 600));
                Assert.True(game.TickUntil(() => gm.RedGoal.Scoreable, 300));

                // Red scores in the red goal, at -X: stick down faces that way.
                int mark = game.Mark;
                MatchShootFrom(new Vector3(-9f, 0f, 0f), "1 stick 0 -1");
                Assert.True(game.Shows("Red | 1", 60));
                Assert.Contains("Goal!", game.Screen);
                Assert.Contains("sound: score", game.Printed(mark));
                // The goal throws the ball back out three seconds on.
                Assert.True(game.TickUntil(() => game.Printed(mark).Contains("sound: eject"), 240));

                // A high ball over the wall is out, and comes back in half a second later.
                mark = game.Mark;
                MatchPutBall(new Vector3(0f, 0f, 13f));
                ball.Position.Y = 5f;
                ball.Velocity = new Vector3(0f, 0f, 10f);
                Assert.True(game.Shows("Out!", 60));
                Assert.True(ball.Hidden);
                Assert.True(game.TickUntil(() => !ball.Hidden, 60));
                Assert.Contains("sound: leave", game.Printed(mark));
                Assert.Contains("sound: eject", game.Printed(mark));
                Assert.True(ball.Velocity.Z < 0f);

                // Red shooting into the blue goal, at +X, scores for blue: an own goal.
                Assert.True(game.TickUntil(() => gm.BlueGoal.Scoreable && gm.BlueGoal.PauseCounter < 3f, 600));
                MatchShootFrom(new Vector3(9f, 0f, 0f), "1 stick 0 1");
                Assert.True(game.Shows("Own goal!", 60));
                Assert.Contains("Blue | 1", game.Screen);
            }
            finally
            {
                MatchRearm();
            }
            game.ToMainMenu();
        }

        [Fact]
        public void J07e_PauseMenuResumesShowsTheControlsAndQuits()
        {
            MatchToKickOff();
            HB_Ball ball = HB_GameManager.Instance.Ball;
            game.Ticks(60);
            int clock = MatchClock();

            // Start pauses: the world and the clock stand still.
            Assert.True(game.Shows("Paused | [Resume] | Controls | Quit match", 10, "1 Start"));
            Vector3 at = ball.WorldPosition;
            game.Ticks(120);
            Assert.True(HB_Rules.Instance.Pause);
            Assert.Equal(at, ball.WorldPosition);

            // The controls page, B back to the menu, B again resumes where the clock stopped.
            Assert.True(game.Shows("Controls: stick run", 30, "1 DPadDown", "wait 10", "1 A"));
            Assert.True(game.Shows("[Controls]", 30, "wait 10", "1 B"));
            Assert.True(game.Shows(" : ", 30, "wait 10", "1 B"));
            Assert.False(HB_Rules.Instance.Pause);
            Assert.InRange(MatchClock(), clock, clock + 1);

            // Start and Resume; then Start and Quit, to the results.
            Assert.True(game.Shows("[Resume]", 30, "wait 10", "1 Start"));
            Assert.True(game.Shows(" : ", 30, "wait 10", "1 A"));
            Assert.False(HB_Rules.Instance.Pause);
            game.Input("wait 10", "1 Start", "wait 10", "1 DPadDown", "wait 10", "1 DPadDown", "wait 10", "1 A");
            Assert.True(game.TickUntil(() => game.ScreenName == "StatisticsScreen", 120));
            game.ToMainMenu();
        }

        // The HUD clock's seconds.
        private int MatchClock()
        {
            Match m = Regex.Match(game.Screen, @"(\d+) : (\d+)");
            Assert.True(m.Success, game.Screen);
            return int.Parse(m.Groups[1].Value) * 60 + int.Parse(m.Groups[2].Value);
        }

        // Pad 1's player from there, turned by the stick line, shoots.
        private void MatchShootFrom(Vector3 at, string stick)
        {
            HB_Player me = MatchDisarm();
            me.Position = at;
            MatchSendAway(me);
            MatchGiveBall(me);
            game.Input(stick, "wait 3", "1 stick 0 0", "wait 3", "1 B");
            game.Ticks(8);
        }

        // Through the pre-match screen to the end of the countdown.
        private void MatchToKickOff()
        {
            MatchToPreMatch();
            Assert.True(game.Shows("Press Start", 300));
            game.Input("1 Start");
            Assert.True(game.TickUntil(() => game.ScreenName == "GamePlayScreen" && !HB_Rules.Instance.StartCountDown, 600));
        }

        // The player pad 1 drives now; everyone else's smash, tackle, push and pull wait, so the
        // computer players can't knock it down while a test acts.
        private HB_Player MatchDisarm()
        {
            HB_Player me = null;
            foreach (HB_Player p in HB_GameManager.Instance.PlayerList)
            {
                if (p.SceneController is HB_PlayerController)
                {
                    me = p;
                    p.SmashCooldown = p.TackleCooldown = p.PushCooldown = p.PullCooldown = 0f;
                }
                else
                    p.SmashCooldown = p.TackleCooldown = p.PushCooldown = p.PullCooldown = 1000f;
            }
            return me;
        }

        private void MatchRearm()
        {
            foreach (HB_Player p in HB_GameManager.Instance.PlayerList)
                p.SmashCooldown = p.TackleCooldown = p.PushCooldown = p.PullCooldown = 0f;
        }

        // The ball loose and at rest on the ground there.
        private static void MatchPutBall(Vector3 at)
        {
            HB_Ball ball = HB_GameManager.Instance.Ball;
            ball.Drop(false);
            ball.Owner = ball;
            ball.GhostMode = false;
            ball.Velocity = Vector3.Zero;
            ball.Position = new Vector3(at.X, 0.28f, at.Z);
        }

        // The loose ball put at the player's feet, where it picks the ball up.
        private void MatchGiveBall(HB_Player player)
        {
            HB_Ball ball = HB_GameManager.Instance.Ball;
            MatchPutBall(player.Position);
            Assert.True(game.TickUntil(() => ball.IsCarried, 10));
            Assert.Same(player, ball.Owner);
        }

        // The ball out of everyone's reach: ghost mode stops every pick-up until it rises above 4.
        private static void MatchParkBall()
        {
            MatchPutBall(new Vector3(0f, 0f, -12f));
            HB_GameManager.Instance.Ball.GhostMode = true;
        }

        // Everyone else to the other end of the field.
        private static void MatchSendAway(HB_Player player)
        {
            float x = player.Position.X > 0f ? -10f : 10f;
            float z = -6f;
            foreach (HB_Player p in HB_GameManager.Instance.PlayerList)
                if (p != player)
                    p.Position = new Vector3(x, 0f, z += 3f);
        }

        // Everyone else sent away, and the other two units ahead of the player, the way it last faced.
        private static void MatchPutInFront(HB_Player player, HB_Player other)
        {
            MatchSendAway(player);
            other.Position = player.Position + player.LastKnownDirection * 2f;
        }

        // From the main menu through the title, setup, sides and outfits to the pre-match screen.
        private void MatchToPreMatch()
        {
            game.ToMainMenu();
            Assert.True(game.Shows("Press Start", 600, "1 B"));
            Assert.True(game.Shows("[Play]", 300, "1 Start"));
            Assert.True(game.Shows("Game setup", 300, "wait 30", "1 A"));
            Assert.True(game.Shows("Choose sides", 300, "wait 60", "1 A"));
            Assert.True(game.Shows("Choose outfits", 300, "wait 60", "1 A"));
            Assert.True(game.Shows("Match loading", 600, "wait 60", "1 A"));
        }
    }
}

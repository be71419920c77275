// The rules play rests on (HB_Rules, HB_Collision, HB_Ball, HB_Goal), on the live game's own ball,
// goals and players, at the main menu (the end rules in a match): each test sets the field out as it
// needs, and a match reset puts everything back after.
using System;
using Belvavio.Engine.Graphics;
using Belvavio.Hammerball;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shares the one live game with the other "Game" classes and never runs beside them, so
    /// Dispose and the finally blocks undo what each test changes.
    /// </summary>
    [Collection("Game")]
    public class RuleTests : IDisposable
    {
        private readonly GameFixture game;
        private readonly HB_GameManager gm = HB_GameManager.Instance;
        private readonly HB_Ball ball = HB_GameManager.Instance.Ball;
        private readonly HB_Player blue, blue2, red, red2;

        /// <summary>
        /// xUnit builds a new instance per test, so each test starts at the main menu with this
        /// layout.
        /// </summary>
        public RuleTests(GameFixture game)
        {
            this.game = game;
            blue = gm.PlayerOneBlue;
            blue2 = gm.PlayerTwoBlue;
            red = gm.PlayerOneRed;
            red2 = gm.PlayerTwoRed;
            game.ToMainMenu();
            // Everyone alive and standing along the side lines, out of each test's way.
            for (int i = 0; i < gm.PlayerList.Count; i++)
            {
                gm.PlayerList[i].FSM.ChangeState(HB_State_Round_Start.Instance);
                // i % 3 gives x = -8, 0 or 8, and the first three players stand at z = 12, the
                // rest at z = -12; for example, i = 4 goes to (0, 0, -12).
                Place(gm.PlayerList[i], new Vector3(-8f + 8f * (i % 3), 0f, i < 3 ? 12f : -12f));
            }
            ball.Drop(false);
            // Shown, because a score or a ball out of the arena hides it, as the tests below
            // assert.
            ball.Show();
            ball.Owner = ball;
            ball.GhostMode = false;
            ball.AlleyOopTry = false;
            // Scored and BallPresent are cleared so that any score seen comes from the test
            // itself.
            foreach (HB_Goal goal in gm.GoalList)
                goal.Scored = goal.BallPresent = false;
        }

        public void Dispose()
        {
            // The match reset restores the field; Show is called again since the reset is not
            // relied on to unhide the ball.
            HB_Rules.Instance.ResetMatch(false);
            ball.Show();
        }

        private static void Place(SceneObject o, Vector3 at)
        {
            o.Position = o.WorldPosition = at;
        }

        // The loose ball at a point, on its way with a velocity, last touched by a player.
        private void Throw(Vector3 at, Vector3 velocity, HB_Player by, BallEffectEnum effect)
        {
            Place(ball, at);
            ball.Velocity = velocity;
            // Making the ball its own Owner leaves it loose; the thrower is kept only as LastOwner
            // and through the team it passes on.
            ball.Owner = ball;
            ball.LastOwner = by;
            ball.TeamAssociation = by.TeamAssociation;
            ball.LastEffect = effect;
            // The pick-up test shows that a PassTime of 0.1 blocks a pick-up, so 99 puts the ball
            // well past that.
            ball.PassTime = 99f;
        }

        [Fact]
        public void AnOpenGoalCountsEveryBallForItsTeamButCreditsOnlyAScorerOfThatTeam()
        {
            HB_Goal goal = gm.RedGoal;
            // One unit off the ellipse centre and half a unit up, moving at -5 along X: inside the
            // goal on this frame.
            Vector3 inside = gm.RedGoalEllipseCenterPosition + new Vector3(1f, 0.5f, 0f);
            goal.Floating = false;
            // Not floating and scoreable: the goal is open whatever point of its rise-and-sink
            // cycle it has reached.
            goal.Scoreable = true;
            int scores = goal.NumberOfScores;
            // Goal credit is read from each player's controller, cast here to HB_AIController.
            HB_AIController redAi = (HB_AIController)red.SceneController, blueAi = (HB_AIController)blue.SceneController;
            int redGoals = redAi.Goals, blueGoals = blueAi.Goals;
            red.Cheers = blue.Aaws = false;
            int mark = game.Mark;
            Throw(inside, new Vector3(-5f, 0f, 0f), red, BallEffectEnum.SHOOT);
            // One 1/60 s collision step only marks the goal Scored and ghosts the ball. The count,
            // the credit, the cheer and the hiding wait for goal.Update, so both calls are needed,
            // in this order.
            HB_Collision.Instance.HandleBallCollision(1f / 60f);
            Assert.True(goal.Scored);
            Assert.True(ball.GhostMode);
            goal.Update();
            Assert.Equal(scores + 1, goal.NumberOfScores);
            Assert.Equal(redGoals + 1, redAi.Goals);
            Assert.True(red.Cheers);
            Assert.True(ball.Hidden);
            Assert.Contains("sound: score", game.Printed(mark));

            // A blue ball in the red goal: red's count goes up, blue's scorer gets nothing.
            goal.BallPresent = false;
            ball.GhostMode = false;
            Throw(inside, new Vector3(-5f, 0f, 0f), blue, BallEffectEnum.SHOOT);
            HB_Collision.Instance.HandleBallCollision(1f / 60f);
            goal.Update();
            Assert.Equal(scores + 2, goal.NumberOfScores);
            Assert.Equal(blueGoals, blueAi.Goals);
            Assert.True(blue.Aaws);
        }

        [Fact]
        public void AClosedGoalBouncesTheBallBackAtHalfSpeed()
        {
            HB_Goal goal = gm.RedGoal;
            // Closed: the ball thrown in at -10 along X must come back at +5.
            goal.Scoreable = false;
            int mark = game.Mark;
            Throw(gm.RedGoalEllipseCenterPosition + new Vector3(1.5f, 0.5f, 0f), new Vector3(-10f, 0f, 0f), red, BallEffectEnum.SHOOT);
            HB_Collision.Instance.HandleBallCollision(1f / 60f);
            Assert.False(goal.Scored);
            Assert.Equal(5f, ball.Velocity.X, 3);
            // The bounce also clears the ball's effect to NONE.
            Assert.Equal(BallEffectEnum.NONE, ball.LastEffect);
            Assert.Contains("sound: bounce", game.Printed(mark));

            // Still inside on the next frame: one bounce per entry, though the other goal is empty.
            HB_Collision.Instance.HandleBallCollision(1f / 60f);
            Assert.Equal(5f, ball.Velocity.X, 3);
        }

        [Fact]
        public void GoalsStayOpenFiveSecondsAtTheTopAndClosedTwoAtTheBottom()
        {
            HB_Goal goal = gm.BlueGoal;
            // This waits for the goal to close first, so the counts below start at the moment of a
            // change.
            Assert.True(game.TickUntil(() => !goal.Scoreable, 600));
            int ticks = 0;
            // ++ticks > 0 is always true, so the lambda counts every tick it is checked. 118 to
            // 122 brackets 120 ticks, two seconds at the 1/60 s step used in this class.
            Assert.True(game.TickUntil(() => ++ticks > 0 && goal.Scoreable, 600));
            Assert.InRange(ticks, 118, 122);
            ticks = 0;
            // Open while it rises (0.25 s), holds five seconds, and sinks (0.25 s).
            Assert.True(game.TickUntil(() => ++ticks > 0 && !goal.Scoreable, 600));
            // 327 to 333 brackets 330 ticks: 0.25 + 5 + 0.25 = 5.5 s at 60 ticks a second.
            Assert.InRange(ticks, 327, 333);
        }

        [Fact]
        public void AGoalWinsAtTheScoreLimitOnlyWhileAMatchRuns()
        {
            HB_Rules rules = HB_Rules.Instance;
            ToMatch();
            // Kept so that the finally block can put back the limit that the menu's setup set.
            int limit = rules.MaxAllowedScore;
            try
            {
                // Three goals meet the limit of 3 that ToMatch's trial setup leaves, yet with
                // GameStarted false the match goes on.
                gm.RedGoal.NumberOfScores = 3;
                rules.GameStarted = false;
                gm.RedGoal.Update();
                Assert.Equal("GamePlayScreen", game.ScreenName);

                // A limit of 0 is no limit.
                rules.GameStarted = true;
                rules.MaxAllowedScore = 0;
                gm.RedGoal.Update();
                Assert.Equal("GamePlayScreen", game.ScreenName);

                rules.MaxAllowedScore = 3;
                gm.RedGoal.Update();
                // With the match running and the limit met, red wins and play moves to the
                // statistics screen.
                Assert.Equal("StatisticsScreen", game.ScreenName);
                Assert.Equal("team red", rules.WinningTeam);
                Assert.False(rules.GameStarted);
            }
            finally
            {
                rules.MaxAllowedScore = limit;
                // After a match the menu's sides page is left changed, so it is walked through and
                // backed out of.
                SidesAsFound();
            }
        }

        [Fact]
        public void TimeUpGivesTheMatchToTheLeaderAndEndsADrawToo()
        {
            HB_Rules rules = HB_Rules.Instance;
            int time = rules.RoundMaxTime;
            // Hours on: whole minutes are past any limit.
            TimeSpan late = TimeSpan.FromHours(10);
            // Both totals are ten hours and both steps are 166667 ticks (1/60 s), so whichever
            // pair Update reads, it gives the same answer.
            GameTime lateTime = new GameTime(late, TimeSpan.FromTicks(166667), late, TimeSpan.FromTicks(166667));
            try
            {
                ToMatch();
                // A time limit of 0, like a score limit of 0, never ends the match.
                rules.RoundMaxTime = 0;
                rules.Update(lateTime);
                Assert.Equal("GamePlayScreen", game.ScreenName);

                // RoundMaxTime is in seconds, as the 4 * 60 in MenuTests shows: one minute, long
                // past, with blue ahead 1 to 0.
                rules.RoundMaxTime = 60;
                gm.BlueGoal.NumberOfScores = 1;
                rules.Update(lateTime);
                Assert.Equal("StatisticsScreen", game.ScreenName);
                Assert.Equal("team blue", rules.WinningTeam);

                // A fresh match for the draw, since the one before ended on the statistics screen.
                ToMatch();
                gm.RedGoal.NumberOfScores = 1;
                gm.BlueGoal.NumberOfScores = 1;
                rules.Update(lateTime);
                Assert.Equal("StatisticsScreen", game.ScreenName);
                // At 1 to 1 the match still ends; no winner is checked.
                Assert.False(rules.GameStarted);
            }
            finally
            {
                rules.RoundMaxTime = time;
                SidesAsFound();
            }
        }

        // From the main menu to a match under way, as pad 1 alone starts one (the trial's 5 minutes, 3
        // goals, 2 v 2): the end rules are met only there, and the menu is come back to only from a match.
        private void ToMatch()
        {
            game.ToMainMenu();
            // B at the main menu brings up "Press Start", from which pad 1 starts the scripted way
            // into a match.
            Assert.True(game.Shows("Press Start", 600, "1 B"));
            game.Input("1 Start", "wait 60", "1 A", "wait 60", "1 A", "wait 60", "1 A", "wait 60", "1 A", "wait 250", "1 Start");
            // The match counts as under way only once the start countdown is over, and up to 2000
            // ticks are allowed for it.
            Assert.True(game.TickUntil(() => game.ScreenName == "GamePlayScreen" && !HB_Rules.Instance.StartCountDown, 2000));
        }

        // Back at the menu, the sides page as a first visit finds it: every pad's slot unassigned, as
        // Back from that page leaves it. (A match leaves the slots of pads then missing hidden, and a
        // pad connected since is then not offered.)
        private void SidesAsFound()
        {
            game.ToMainMenu();
            Assert.True(game.Shows("Press Start", 600, "1 B"));
            Assert.True(game.Shows("[Play]", 300, "1 Start"));
            // It walks in to the sides page and then backs out with B, leaving each pad's slot as
            // a first visit finds it.
            Assert.True(game.Shows("Choose sides", 300, "wait 30", "1 A", "wait 60", "1 A"));
            Assert.True(game.Shows("Game setup", 300, "wait 60", "1 B"));
            Assert.True(game.Shows("Press Start", 300, "wait 60", "1 B", "wait 60", "1 B"));
        }

        [Fact]
        public void ALooseLowBallWithinReachIsPickedUpButNotHighJustThrownOrByTheDead()
        {
            Place(red, Vector3.Zero);
            // Half a unit from red but 2.5 high: too high to be picked up.
            Throw(new Vector3(0.5f, 2.5f, 0f), Vector3.Zero, blue, BallEffectEnum.NONE);
            HB_Collision.Instance.HandleBallCollision(0f);
            Assert.False(ball.IsCarried);

            // Then low, at 0.28, but only just thrown, with PassTime 0.1.
            Throw(new Vector3(0.5f, 0.28f, 0f), Vector3.Zero, blue, BallEffectEnum.NONE);
            ball.PassTime = 0.1f;
            HB_Collision.Instance.HandleBallCollision(0f);
            Assert.False(ball.IsCarried);

            ball.PassTime = 99f;
            // The same ball, now past its pass time; only red's death stops the pick-up.
            red.Dead = true;
            HB_Collision.Instance.HandleBallCollision(0f);
            Assert.False(ball.IsCarried);

            red.Dead = false;
            int mark = game.Mark;
            HB_Collision.Instance.HandleBallCollision(0f);
            // With nothing left blocking, red takes the ball and the gain sound plays.
            Assert.True(ball.IsCarried);
            Assert.Same(red, ball.Owner);
            Assert.Contains("sound: ball_gained", game.Printed(mark));
        }

        [Fact]
        public void AChargedBallKillsTheFirstPlayerItTouchesOnlyAndCreditsItsShooter()
        {
            // A plain pick-up first: it rearms the one kill a charged ball has.
            Place(red2, Vector3.Zero);
            Throw(new Vector3(0.5f, 0.28f, 0f), Vector3.Zero, blue, BallEffectEnum.NONE);
            HB_Collision.Instance.HandleBallCollision(0f);
            Assert.True(ball.IsCarried);
            // Dropped here; Throw below makes the ball loose again and sets it moving with a
            // charge.
            ball.Drop(false);

            // The shooter stands by his own charged ball too: it spares him.
            Place(blue, new Vector3(0f, 0f, -0.5f));
            Place(red, new Vector3(0f, 0f, 0.5f));
            int kills = ((HB_AIController)blue.SceneController).Kills;
            // Red2 at the origin, red at z = 0.5 and the shooter at z = -0.5 all stand by the
            // ball's path; only red must die.
            Throw(new Vector3(0.5f, 0.5f, 0f), new Vector3(-20f, 0f, 0f), blue, BallEffectEnum.CHARGED_SHOT);
            int mark = game.Mark;
            HB_Collision.Instance.HandleBallCollision(0f);
            Assert.Same(HB_State_Dead.Instance, red.FSM.CurrentState);
            Assert.False(blue.Dead);
            Assert.False(red2.Dead);
            Assert.False(ball.IsCarried);
            // The ball comes back off its victim: X turns from -20 to positive and it is left
            // loose.
            Assert.True(ball.Velocity.X > 0f);
            // The kill is credited to the shooter named in LastOwner.
            Assert.Equal(kills + 1, ((HB_AIController)blue.SceneController).Kills);
            Assert.Contains("sound: death", game.Printed(mark));
        }

        [Fact]
        public void ASaveIsAnOpponentStoppingAFastShotAtItsGoal()
        {
            // Red shoots at the goal it scores in; blue stops it a few units out.
            Place(blue, new Vector3(-8.5f, 0f, 0f));
            // A fast shot at -20 along X, caught by blue half a unit past the ball.
            Throw(new Vector3(-8f, 0.5f, 0f), new Vector3(-20f, 0f, 0f), red, BallEffectEnum.SHOOT);
            int mark = game.Mark;
            HB_Collision.Instance.HandleBallCollision(0f);
            Assert.Same(blue, ball.Owner);
            // The splash sound marks the save.
            Assert.Contains("sound: splash", game.Printed(mark));

            // Caught by red's own teammate, it is no save.
            ball.Drop(false);
            // Blue is sent back to the side line so that red2 is the only player left in the
            // ball's path.
            Place(blue, new Vector3(0f, 0f, 12f));
            Place(red2, new Vector3(-8.5f, 0f, 0f));
            Throw(new Vector3(-8f, 0.5f, 0f), new Vector3(-20f, 0f, 0f), red, BallEffectEnum.SHOOT);
            mark = game.Mark;
            HB_Collision.Instance.HandleBallCollision(0f);
            Assert.Same(red2, ball.Owner);
            Assert.DoesNotContain("sound: splash", game.Printed(mark));
        }

        [Fact]
        public void ATeammatesPassCaughtOpensAnAlleyOopButAnOpponentsDoesNot()
        {
            Place(blue, Vector3.Zero);
            Place(blue2, new Vector3(0f, 0f, 5f));
            blue.LastKnownDirection = blue2.LastKnownDirection = Vector3.UnitZ;
            blue2.SmashModifier = 1f;
            ball.PickUp(blue);
            HB_State_Pass.Instance.Pass(blue);
            // The ball's update sets the effect to PASS; PassTime is then raised so the catch is
            // not refused.
            ball.Update();
            Assert.Equal(BallEffectEnum.PASS, ball.LastEffect);
            ball.PassTime = 99f;
            ball.PickUp(blue2);
            // A teammate's catch arms AlleyOopTry, which turns blue2's next shot into an
            // alley-oop.
            Assert.True(ball.AlleyOopTry);
            HB_State_Shoot.Instance.Shoot(blue2);
            Assert.Equal(BallEffectEnum.ALLEYOOP, ball.LastEffect);

            // The same pass taken by an opponent: no alley-oop.
            ball.AlleyOopTry = false;
            Place(red, new Vector3(0f, 0f, 5f));
            ball.Drop(false);
            ball.PickUp(blue);
            HB_State_Pass.Instance.Pass(blue);
            ball.Update();
            ball.PassTime = 99f;
            ball.PickUp(red);
            Assert.False(ball.AlleyOopTry);
        }

        [Fact]
        public void ALowBallBouncesOffTheWallAndAHighOneIsOutAndThrownBack()
        {
            int mark = game.Mark;
            Throw(new Vector3(19.5f, 0.28f, 0f), new Vector3(10f, 0f, 0f), red, BallEffectEnum.SHOOT);
            HB_Collision.Instance.HandleBallCollision(0f);
            // Into the wall at +10 and back at about -1, with the ball pulled inside x = 19.
            Assert.InRange(ball.Velocity.X, -1.01f, -0.99f);
            Assert.True(ball.Position.X < 19f);
            Assert.Contains("sound: bounce", game.Printed(mark));
            // Off the middle of the wall, it comes back into the field too.
            Throw(new Vector3(-11f, 0.28f, 12.5f), new Vector3(7f, 0f, 7f), red, BallEffectEnum.SHOOT);
            HB_Collision.Instance.HandleBallCollision(0f);
            // A negative dot product means the velocity points back toward the origin, into the
            // field.
            Assert.True(Vector3.Dot(ball.Velocity, ball.Position) < 0f);

            mark = game.Mark;
            Throw(new Vector3(19.5f, 5f, 0f), new Vector3(10f, 0f, 0f), red, BallEffectEnum.SHOOT);
            // A high ball goes out of the arena: hidden, stopped and sounded. Three steps of 0.3 s
            // follow.
            HB_Collision.Instance.HandleBallCollision(0.3f);
            Assert.True(ball.Hidden);
            Assert.Equal(Vector3.Zero, ball.Velocity);
            Assert.Contains("sound: leave", game.Printed(mark));
            HB_Collision.Instance.HandleBallCollision(0.3f);
            // After 0.6 s it is still hidden; after 0.9 s it is back, at -1 along X, inside x =
            // 19, with the eject sound.
            Assert.True(ball.Hidden);
            HB_Collision.Instance.HandleBallCollision(0.3f);
            Assert.False(ball.Hidden);
            Assert.Equal(-1f, ball.Velocity.X, 3);
            Assert.True(ball.Position.X < 19f);
            Assert.Contains("sound: eject", game.Printed(mark));
            HB_Collision.Instance.HandleBallCollision(0f);
        }

        [Fact]
        public void PlayersAreKeptInTheArenaOutOfTheGoalsAndApartButTheDeadMayLeave()
        {
            Place(red, new Vector3(25f, 0f, 0f));
            Place(red2, new Vector3(0f, 0f, 25f));
            // Red2 is dead and 25 out, which is where the dead may stay.
            red2.FSM.ChangeState(HB_State_Dead.Instance);
            Place(blue, new Vector3(-14f, 0f, 0.5f));
            Place(blue2, new Vector3(0f, 0f, 0f));
            HB_Player third = gm.PlayerThreeBlue;
            // Blue2 and the third blue player are 0.4 apart and must end up more than 0.5 apart;
            // blue stands at the red goal and must end up more than 1.2 from its centre.
            Place(third, new Vector3(0.4f, 0f, 0f));
            HB_Player redThree = gm.PlayerThreeRed;
            Place(redThree, new Vector3(0f, 0f, 16f));
            // One player step handles all of these at once: the arena bounds, the goals, the
            // spacing between players, and the dead, who are exempt.
            HB_Collision.Instance.HandlePlayerCollision();

            // Out past the middle of a long side, straight back in.
            Assert.True(redThree.Position.Z < 15f);
            Assert.InRange(redThree.Position.X, -0.1f, 0.1f);

            Assert.True(red.Position.X < 20f);
            // Dead, red2 is left where it stood.
            Assert.Equal(25f, red2.Position.Z);
            Assert.True(Vector3.Distance(blue.Position, gm.RedGoalEllipseCenterPosition) > 1.2f);
            Assert.True(Vector3.Distance(blue2.Position, third.Position) > 0.5f);
        }
    }
}

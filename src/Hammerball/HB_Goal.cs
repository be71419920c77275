/*
 * A goal entity that repeatedly rises and sinks, and processes a reported score. It rises at 2
 * units per second to a height of 1 with its open particles on, holds for 5 s, sinks to 0.5, then
 * holds for 2 s unscoreable with its particles off and its light at zero. Score only sets a flag;
 * the next Update hides the ball, counts the score and updates this team's HUD label. It also
 * credits or reacts through the ball's owner or last owner, shows a splash, and about 3 s later
 * launches the ball back out with a random impulse. When the count reaches a non-zero
 * MaxAllowedScore while the game is running, Win ends the match.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Collision;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Core;
#endregion

namespace Belvavio.Hammerball
{
    public class HB_Goal : Entity
    {
        public Ellipse GoalElipse;
        /// <summary>
        /// Set by Score and handled in the next Update.
        /// </summary>
        public bool Scored = false;
        /// <summary>
        /// Once true, BallLaunchCounter keeps accumulating every frame.
        /// </summary>
        public bool BallPresent = false;
        public int NumberOfScores = 0;
        /// <summary>
        /// Seconds since the ball was taken in; the ball is launched once this exceeds 3.
        /// </summary>
        public float BallLaunchCounter = 0;
        public TeamEnum Team;
        /// <summary>
        /// False during the rise and the 5 s hold at the top; true during the descent and the 2 s
        /// hold at the bottom.
        /// </summary>
        public bool Floating = false;
        /// <summary>
        /// Time spent holding at the top (up to 5 s) or at the bottom (up to 2 s); reset to 0 at
        /// each phase change.
        /// </summary>
        public float PauseCounter = 0;
        public bool Scoreable = true;
        
        public Entity GoalBase;
        public PointLight GoalLight;
        private System.Random random = new System.Random();
        /// <summary>
        /// Three fresh values in [0, 1) are drawn on each score and shaped into LaunchVector.
        /// </summary>
        private float[] LaunchDirection = new float[3];
        private Vector3 LaunchVector = Vector3.Zero;

        /// <summary>
        /// The base sits 0.2 above this team's goal ellipse centre, and the light takes the team
        /// colour with radius 2.
        /// </summary>
        public HB_Goal(TeamEnum team, Ellipse elipse) : base(ModelManager.LoadModel("HB_goal", ContentLoader.Instance, RenderWindow.GraphicsDevice, BufferUsage.WriteOnly, "Persistent"))
        {
            GoalBase = new Entity(ModelManager.LoadModel("HB_goal_base", ContentLoader.Instance, RenderWindow.GraphicsDevice, BufferUsage.WriteOnly, "Persistent"));
            GoalBase.ScaleUniform(0.5f);

            SceneManager.Instance.root.AttachChild(GoalBase);

            GoalLight = new PointLight();
            if (team == TeamEnum.BLUE)
            {     
                GoalLight.DiffuseColor = Color.Blue;
                GoalLight.SpecularColor = Color.Blue;
                GoalLight.AmbientColor = Color.Blue;

                GoalBase.Position = HB_GameManager.Instance.BlueGoalEllipseCenterPosition + (Vector3.UnitY * 0.2f);
            }
            else
            {
                GoalLight.DiffuseColor = Color.Red;
                GoalLight.SpecularColor = Color.Red;
                GoalLight.AmbientColor = Color.Red;

                GoalBase.Position = HB_GameManager.Instance.RedGoalEllipseCenterPosition + (Vector3.UnitY * 0.2f);
            }
            
            GoalLight.Radius = 2.0f;
            ScaleUniform(0.5f);
            Team = team;
            GoalElipse = elipse;

        }

        public override void Update()
        {
            //Code For The Goal Rising When Initializing
            if (!Floating)
            {
                //Make Goaly Score-able!
                Scoreable = true;

                if (Team == TeamEnum.BLUE)
                {
                    foreach (ParticleEmitter emitter in HB_GameManager.Instance.ParticleSystemGoalOpenBlue.Emitters)
                    {
                        emitter.Enable = true;
                    }
                }
                else if (Team == TeamEnum.RED)
                {
                    foreach (ParticleEmitter emitter in HB_GameManager.Instance.ParticleSystemGoalOpenRed.Emitters)
                    {
                        emitter.Enable = true;
                    }
                }
                // Starting from 0.5, reaching 1.0 at 2 units per second takes about 0.25 s. The
                // light intensity rises by the same amount as the height.
                if (Position.Y < 1.0f)
                {
                    Position.Y += DeltaTimeSeconds * 2;
                    GoalLight.LightIntensity += DeltaTimeSeconds * 2;
                }
                else if (Position.Y >= 1.0f)
                {
                    PauseCounter += DeltaTimeSeconds;

                    //Make Goal Go Down
                    if (PauseCounter >= 5)
                    {
                        Floating = true;
                        PauseCounter = 0;   
                    }
                }
            }
            else if (Floating)
            {
                // The descent is symmetric with the rise. Scoreable stays true until the goal is
                // at or below 0.5.
                if (Position.Y > 0.5f)
                {
                    Position.Y -= DeltaTimeSeconds * 2;
                    GoalLight.LightIntensity -= DeltaTimeSeconds * 2;
                }

                else if (Position.Y <= 0.5f)
                {
                    PauseCounter += DeltaTimeSeconds;

                    //Make Goal Non-Score-able!
                    Scoreable = false;

                    if (Team == TeamEnum.BLUE)
                    {
                        foreach (ParticleEmitter emitter in HB_GameManager.Instance.ParticleSystemGoalOpenBlue.Emitters)
                        {
                            emitter.Enable = false;
                        }
                    }
                    else if (Team == TeamEnum.RED)
                    {
                        foreach (ParticleEmitter emitter in HB_GameManager.Instance.ParticleSystemGoalOpenRed.Emitters)
                        {
                            emitter.Enable = false;
                        }
                    }

                    GoalLight.LightIntensity = 0;
                    //Make Goal Go Up
                    if (PauseCounter >= 2)
                    {    
                        Floating = false;
                        PauseCounter = 0f;    
                    }
                }
            }
           
            
                                    
            //Code For When A Goal Is Reported
            if (Scored)
            {
                HB_AudioManager.Play("score", this);

                #region For Particle Fire
                // The fire colour is opposite to the goal's Team: a red goal lights the blue fire
                // system.
                if (Team == TeamEnum.RED)
                {
                    foreach (ParticleEmitter emitter in HB_GameManager.Instance.ParticleSystemScoreFireBlue.Emitters)
                    {
                        emitter.Enable = true;
                    }
                }
                else
                {
                    foreach (ParticleEmitter emitter in HB_GameManager.Instance.ParticleSystemScoreFireRed.Emitters)
                    {
                        emitter.Enable = true;
                    }                
                }
                #endregion

                HB_GameManager.Instance.Ball.Hide();

                // Counts every score into this goal, whichever team put the ball in; the count is
                // shown as this Team's score.
                NumberOfScores++;
                #region For Splashes
                // Check If The Scoring Team Is The Kicking Team From A Player
                if (HB_GameManager.Instance.Ball.Owner is HB_Player && (HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation == Team)
                {
                    // When a player holding the ball is on this Team, that player's controller
                    // gets the goal, whether it is a human or an AI controller.
                    if (HB_GameManager.Instance.Ball.Owner.SceneController is HB_PlayerController)
                    {
                        (HB_GameManager.Instance.Ball.Owner.SceneController as HB_PlayerController).Goals++;
                    }
                    else
                    {
                        (HB_GameManager.Instance.Ball.Owner.SceneController as HB_AIController).Goals++;
                    }

                    HB_Crowd.PleaseCrowd();

                    HB_GUI.Instance.Activate("Splashes", "score");
                }
                // Check If The Scoring Team Is The Kicking Team From The AI
                else if (HB_GameManager.Instance.Ball.LastOwner.TeamAssociation == Team)
                {
                    // Otherwise, when the last owner is on this Team, that player's controller is
                    // credited instead.
                    if (HB_GameManager.Instance.Ball.LastOwner.SceneController is HB_PlayerController)
                    {
                        (HB_GameManager.Instance.Ball.LastOwner.SceneController as HB_PlayerController).Goals++;
                    }
                    else
                    {
                        (HB_GameManager.Instance.Ball.LastOwner.SceneController as HB_AIController).Goals++;
                    }
                    
                    HB_Crowd.PleaseCrowd();
                }
                // Otherwise The Scoring Team Is The Opposing Team
                else
                {
                    // When neither the owner nor the last owner is on this Team, no goal is
                    // credited and the crowd is angered.
                    HB_Crowd.AngerCrowd();
                }

                UpdateLabel();
                #endregion

                // Randomize Force Of The Ball (Before Launching)
                for (int i = 0; i < LaunchDirection.Length; i++)
                {
                    LaunchDirection[i] = (float)random.NextDouble();
                }

                // X falls in [2.5, 3.5), Y in [4, 5) and Z in [-1, 1). For example, draws of 0.2,
                // 0.5 and 0.75 give (2.7, 4.5, 0.5), which becomes an impulse of (74.25, 123.75,
                // 13.75) at launch.
                LaunchVector = new Vector3(LaunchDirection[0] + 2.5f, LaunchDirection[1] + 4, (LaunchDirection[2] * 2 - 1));

                // Celebrate Or Pout Appropriately
                #region Splashes
                if (HB_GameManager.Instance.Ball.Owner != HB_GameManager.Instance.Ball)
                {
                    // Ball.Owner differing from the ball means a player holds it. A holder on this
                    // Team cheers with the "score" splash; otherwise the holder gets the
                    // "own_goal" splash.
                    if ((HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation == Team)
                    {
                        (HB_GameManager.Instance.Ball.Owner as HB_Player).CheerTimer = 0.0f;
                        (HB_GameManager.Instance.Ball.Owner as HB_Player).Cheers = true;

                        HB_GUI.Instance.Activate("Splashes", "score");
                    }
                    else
                    {
                        (HB_GameManager.Instance.Ball.Owner as HB_Player).CheerTimer = 0.0f;
                        (HB_GameManager.Instance.Ball.Owner as HB_Player).Aaws = true;
                        HB_GUI.Instance.Activate("Splashes", "own_goal");
                    }
                }
                else
                {
                    // A ball that owns itself has no holder, so the last owner reacts instead.
                    if (HB_GameManager.Instance.Ball.LastOwner.TeamAssociation == Team)
                    {
                        HB_GameManager.Instance.Ball.LastOwner.CheerTimer = 0.0f;
                        HB_GameManager.Instance.Ball.LastOwner.Cheers = true;

                        HB_GUI.Instance.Activate("Splashes", "score");
                    }
                    else
                    {
                        HB_GameManager.Instance.Ball.LastOwner.CheerTimer = 0.0f;
                        HB_GameManager.Instance.Ball.LastOwner.Aaws = true;
                        HB_GUI.Instance.Activate("Splashes", "own_goal");
                    }
                }
                #endregion
                
                if (Scored && !BallPresent)
                {
                    // Keeps the holder as LastOwner unless the ball or this goal owns it, so the
                    // credit logic can use it later. Ghost mode stops any pickup while the ball
                    // waits inside.
                    BallPresent = true;
                    if (HB_GameManager.Instance.Ball.Owner != HB_GameManager.Instance.Ball && HB_GameManager.Instance.Ball.Owner != this)
                    {
                        HB_GameManager.Instance.Ball.LastOwner = HB_GameManager.Instance.Ball.Owner as HB_Player;
                    }
                    Scored = false;

                    if (Team == TeamEnum.BLUE)
                    {
                        // Blue's launch is mirrored on X so the ball leaves toward the other side.
                        LaunchVector.X *= -1.0f; //Switch Direction For Blue Team
                    }

                    HB_GameManager.Instance.Ball.GhostMode = true; // Scored So Don't Allow To Pickup
                }                
            }

            if (BallPresent)
            {
                BallLaunchCounter += DeltaTimeSeconds;
            }

            // Launch Ball
            if (BallLaunchCounter > 3.0f)
            {
                // The impulse is LaunchVector scaled by 27.5. The counter is reset so the timing
                // starts over, and the ball is shown again.
                HB_GameManager.Instance.Ball.ApplyImpulse(LaunchVector * 27.5f); //NOTE: Launch Force

                //NOTE: Play Shooting Ball Out
                HB_AudioManager.Play("eject", HB_GameManager.Instance.Ball);

                BallLaunchCounter = 0.0f;

                HB_GameManager.Instance.Ball.Show();
 
                #region Resetting Particles After Launch
                foreach (ParticleEmitter emitter in HB_GameManager.Instance.Ball.BallFireParticles.Emitters)
                {
                    emitter.Enable = true;
                }

                foreach (ParticleEmitter emitter in HB_GameManager.Instance.ParticleSystemTraceIdle.Emitters)
                {
                    emitter.Enable = false;
                }
                #endregion
            }
            
            //Kinda Like The Ball Reset - For Win Conditions
            if (NumberOfScores >= HB_Rules.Instance.MaxAllowedScore && HB_Rules.Instance.MaxAllowedScore != 0 && HB_Rules.Instance.GameStarted)
            {
                // A MaxAllowedScore of 0 turns this check off; with 5, the fifth score triggers
                // Win. Win clears GameStarted, so it does not run again on later frames.
                Win();
            }

            base.Update();
        }

        /// <summary>
        /// Takes effect on this goal's next Update, not immediately.
        /// </summary>
        public void Score()
        {
            Scored = true;
        }

        /// <summary>
        /// The returned text becomes HB_Rules.WinningTeam.
        /// </summary>
        public string TeamToString()
        {
            if (Team == TeamEnum.BLUE)
            {
                return "team blue";
            }
            else if (Team == TeamEnum.RED)
            {
                return "team red";
            }
            else
            {
                return " Team Awzumsauce?";
            }
        }

        /// <summary>
        /// Stores the winning team's name and colour in the rules, stops the game and switches to
        /// the "StatisticsScreen" screen.
        /// </summary>
        public void Win()
        {
            HB_Rules.Instance.WinningTeam = TeamToString();

            if (Team == TeamEnum.BLUE)
            {
                HB_Rules.Instance.WinningTeamColor = Color.Blue.ToVector4();

            }
            else
            {
                HB_Rules.Instance.WinningTeamColor = Color.Red.ToVector4();
            }

            HB_Rules.Instance.GameStarted = false;
            ScreenManager.Instance.SetActiveScreenByName("StatisticsScreen");
        }

        /// <summary>
        /// Passing "blue" or "red" makes ChangeLabel update both the score and shade labels under
        /// that team's panel.
        /// </summary>
        public void UpdateLabel()
        {
            if (Team == TeamEnum.BLUE)
            {
                HB_GUI.Instance.ChangeLabel("hud", "blue", NumberOfScores.ToString());
            }
            else if (Team == TeamEnum.RED)
            {
                HB_GUI.Instance.ChangeLabel("hud", "red", NumberOfScores.ToString());
            }
        }
    }
}

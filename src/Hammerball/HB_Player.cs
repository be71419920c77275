/*
 * Models one player of a team ball game as an animated scene entity: it stores team side, goals,
 * region number lists, cooldowns, health, particle emitters, blood hit effects and a screen-space
 * arrow with a name label. The constructor loads the arrow GUI and installs an AI controller.
 * Initialize then sets team, controller and goals, builds the bandana and blood effect group, and
 * fills the team's region lists. InitializeParticles parents the emitter lists once they are
 * filled. Each frame Update advances timers, runs the state machine, steps blood effects, places
 * the arrow and eases the animation blends that ChangeAnimation starts. Dispose unlinks the player
 * from the ball and from the game manager's lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Core;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Gui;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.Hammerball
{
    public class HB_Player : Entity
    {
        #region Variables

        /// <summary>
        /// Created lazily by AddAttachment. It stays null until the first attachment is added, so
        /// GetAttachment needs an earlier AddAttachment call.
        /// </summary>
        private List<Attachment> attachments;
        private HB_PlayerBlueprint blueprint;
        /// <summary>
        /// One slot per ItemSlot value, sized by ItemSlot.COUNT; EquipItem stores each item at its
        /// slot's integer value.
        /// </summary>
        private Entity[] items = new Entity[(int)ItemSlot.COUNT];

        public float PLAYER_CIRCLE_RADIUS = 0.5f;
        public float PLAYER_MASS = 50f;

        public float PULL_TIMER = 3f;
        public float PUSH_TIMER = 3f;
        public float DEATH_TIMER = 5f;
        public float TACKLE_TIMER = 0.5f;

        public float PASS_DISTANCE_MAX = 100f;
        public float MAX_HEALTH = 3f;
        public float PASS_ANGLE_MAX = 0.75f;

        public TeamEnum TeamAssociation;
        public List<HB_Player> TeamMates = new List<HB_Player>();
        /// <summary>
        /// Scratch copy rebuilt by GetPlayersInRadius on every call, so changes to TeamMates or the
        /// manager's player list during the loop do not affect that search.
        /// </summary>
        List<HB_Player> SearchThroughThis;
        public HB_Goal HomeGoal;
        public HB_Goal EnemyGoal;
        public HB_Regions.region HomeRegion = new HB_Regions.region();
        public List<HB_Regions.region> MyRegions = new List<HB_Regions.region>();

        /// <summary>
        /// Support region numbers are set per team in Initialize: 35 and 10 for blue, 37 and 13 for
        /// red.
        /// </summary>
        public int SupportRegionOne;
        public int SupportRegionTwo;
        public int DefenceRegionOne;
        public int DefenceRegionTwo;
        public int DefenceRegionThree;
        public int DefenceRegionFour;
        public int AttackRegionOne;
        public int AttackRegionTwo;
        public int AttackRegionThree;
        public int AttackRegionFour;
        public int AttackRegionFive;
        public int AttackRegionSix;
        public int AttackRegionSeven;
        public int AttackRegionEight;
        public int AttackRegionNine;
        public int AttackRegionTen;
        /// <summary>
        /// Filled in Initialize for the player's team. AttackRegions holds the five Up entries
        /// followed by the five Down entries. None of these lists is cleared first, so a second
        /// Initialize call appends duplicates.
        /// </summary>
        public List<int> AttackRegionsUp = new List<int>();
        public List<int> AttackRegionsDown = new List<int>();
        public List<int> AttackRegions = new List<int>();
        public List<int> DefenceRegions = new List<int>();
        public int RegionNumber;
        public float ChargeTimer;

        public HB_Bandana Bandana;
        public ParticleSystem ParticleSystemBlood;

        /// <summary>
        /// Counts up by elapsed seconds in every Update with no cap here, starting from 99 rather
        /// than zero.
        /// </summary>
        public float BallTimeout = 99f;
        /// <summary>
        /// Cooldowns count down in Update only while positive, so they can settle slightly below
        /// zero; for example, 0.01 minus a 0.016 frame leaves -0.006.
        /// </summary>
        public float PushCooldown = 3f;
        public float PullCooldown = 3f;
        public float TackleCooldown = 1f;
        /// <summary>
        /// Read in Update: while in the charge-up state, a value of at least 1.59 switches the
        /// first charge emitter to affector 1.
        /// </summary>
        public float SmashModifier = 1f;
        public float SmashCooldown = 0.5f;
        public float DeathCooldown = 3f;

        public System.Random ActionRandomizer = new Random();

        public ControllerType controllerType;
        public bool InFocus;
        public bool Dead;
        public bool Revival;
        public bool Hidden;
        /// <summary>
        /// Update clears this flag, and resets smashtimer with it, once it has stayed true for more
        /// than two seconds.
        /// </summary>
        public bool smashed;
        /// <summary>
        /// Initialize sets this to MAX_HEALTH. Update regenerates it by one unit per second of
        /// frame time while it is below MAX_HEALTH, with no clamp afterwards, so it can end a
        /// little above the maximum.
        /// </summary>
        public float Health;
        public float RevivalBlink;

        Vector3 direction = Vector3.Zero;
        public Vector3 LastKnownDirection = Vector3.Zero;

        /// <summary>
        /// Red is the default; Initialize switches it to blue for the blue team before the bandana
        /// is built with it.
        /// </summary>
        Color BandanaColor = Color.Red;

        //Emitters
        public List<ParticleEmitter> PushEmitters = new List<ParticleEmitter>();
        public List<ParticleEmitter> PullEmitters = new List<ParticleEmitter>();
        public List<ParticleEmitter> ChargeEmitters = new List<ParticleEmitter>();
        public List<ParticleEmitter> TackleEmitters = new List<ParticleEmitter>();
        public List<ParticleEmitter> SmashedEmitters = new List<ParticleEmitter>();
        public List<ParticleEmitter> DeathEmitters = new List<ParticleEmitter>();
        public List<ParticleEmitter> BloodEmitters = new List<ParticleEmitter>();
        public List<ParticleEmitter> BloodEmitters2 = new List<ParticleEmitter>();
        public List<ParticleEmitter> OwnerEmitters = new List<ParticleEmitter>();

        //Player STATES
        public HB_FSM FSM;

        //Gui
        public GuiScreen ArrowGui;
        /// <summary>
        /// Holds the projected player position, first in viewport pixels and then as fractions of
        /// the render window, so X and Y run from 0 to 1 while the player is on screen.
        /// </summary>
        Vector3 ArrowScreenPos = Vector3.Zero;
        Sprite ArrowSprite;
        public Vector2 ArrowGuiPos = Vector2.Zero;
        /// <summary>
        /// Set true only when the arrow is clamped to the bottom edge alone, and false only when
        /// the arrow is inside the screen band. The other edge and corner cases keep last frame's
        /// value.
        /// </summary>
        bool ArrowBelowScreen; 

        //Effects
        public BloodEffectGroup bloodHitEffect;
        //Blood Effect
        //current Blood Effect instance
        List<BloodEffectInstance> BloodEffects = new List<BloodEffectInstance>();
        /// <summary>
        /// These five fields are never assigned in this class, so the constructor puts five null
        /// entries into BloodEffects; TookDamage later overwrites those slots.
        /// </summary>
        BloodEffectInstance bloodEffect, bloodEffect2, bloodEffect3, bloodEffect4, bloodEffect5;

        /// <summary>
        /// Y is read in Update: at 0.7 or more during the charge-pass state, the first charge
        /// emitter uses affector 2.
        /// </summary>
        public Vector2 PassModifier = new Vector2(0, 0);

        //Gamertage
        SignedInGamer gamer;
        /// <summary>
        /// Built by InitializeLabel and written to the name label by Update every frame for human
        /// players.
        /// </summary>
        string TrimmedGamerTag = string.Empty;
        /// <summary>
        /// Receives the first MaxGamerTagLength characters of an over-long gamertag. The constant
        /// can be used here before its declaration because C# resolves constants at compile time.
        /// </summary>
        char[] GamerTagBuffer = new char[MaxGamerTagLength];

        //Multitrack
        public int MainTrack = 1; // don't touch
        /// <summary>
        /// Reset to 0 by ChangeAnimation and eased back toward 1 by Update, which writes it into
        /// track 0's blend factor.
        /// </summary>
        float Blend = 1;

        //Fun
        float ArrowScaleTimer;
        public bool ChargeSound;
        /// <summary>
        /// Grows every frame in Update and is not reset there. Cheers or Aaws only trigger their
        /// state once it exceeds one second.
        /// </summary>
        public float CheerTimer = 0;
        public bool Cheers = false;
        public bool Aaws = false;

        float smashtimer = 0;
        float DistanceToTarget;
        #endregion

        const int MaxGamerTagLength = 10;
        #region Methods

        /// <summary>
        /// Loads the arrow GUI and expects a Panel child holding the hammerball_arrow sprite and a
        /// name element. The arrow starts rotated by pi, which ArrowToEdges treats as the on-screen
        /// pose, at scale 0.2.
        /// </summary>
        public HB_Player(HB_PlayerBlueprint blueprint, ModelInstance model, string name)
            :base(model, name)
        {
            this.blueprint = blueprint;
            FSM = new HB_FSM(this);
            MyRegions = HB_Regions.Instance.Regions;

            //Arrow Setup
            ArrowGui = GuiScreen.DeSerialise_NEW("HammerballArrow.gui");
            ArrowSprite = (Sprite)ArrowGui.Root["Panel"].GetChild("hammerball_arrow");
            ArrowSprite.Enabled = true;
            ArrowSprite.Rotation = (float)Math.PI;
            ArrowSprite.Scale = new Vector2(0.2f, 0.2f);
            
            //gamertag setup
            ArrowGui.Root.GetChild("Panel").GetChild("name").Scale = new Vector2(0.2f, 0.2f);
            // Five slots are added. Their count sizes the blood effect group built in Initialize
            // and caps the hits handled in TookDamage.
            BloodEffects.Add(bloodEffect);
            BloodEffects.Add(bloodEffect2);
            BloodEffects.Add(bloodEffect3);
            BloodEffects.Add(bloodEffect4);
            BloodEffects.Add(bloodEffect5);

            // An AI controller is the default until Initialize assigns the real one.
            SceneController = new HB_AIController();
            
        }

        /// <summary>
        /// Throws if no attachment has been added yet, because the list is created lazily, or if
        /// index is out of range.
        /// </summary>
        public Attachment GetAttachment(int index)
        {
            return attachments[index];
        }

        public HB_PlayerBlueprint Blueprint
        {
            get { return blueprint; }
            set { blueprint = value; }
        }

        /// <summary>
        /// Must run before the first Update, which reattaches the Bandana created here. Any team
        /// other than BLUE gets the red bandana colour, but only BLUE and RED receive region
        /// numbers; any other team value leaves the region lists empty.
        /// </summary>
        public void Initialize(List<HB_Player> teamMates, TeamEnum teamAssociation, HB_Goal homeGoal, HB_Goal enemyGoal, SceneObjectController controller, ControllerType controllerType)
        {
            TeamMates = teamMates;
            TeamAssociation = teamAssociation;
            SceneController = controller;
            this.controllerType = controllerType;
            HomeGoal = homeGoal;
            EnemyGoal = enemyGoal;

            if (TeamAssociation == TeamEnum.BLUE)
            {
                BandanaColor = Color.Blue;
            }

            Bandana = new HB_Bandana(Name + "bandana", this, BandanaColor);
            Bandana.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, (float)Math.PI);
            Bandana.Wind = Vector3.UnitX * 10f;
            // The bandana hangs from the neck bone, 0.1 units back along Z, rotated half a turn
            // around Y, with a constant wind along X.
            AttachObjectToBone(Bandana, "neck", Vector3.UnitZ * -0.1f, Quaternion.Identity);

            //create blood effect shit here
            BloodEffectGroup.InitDecals("HB_Blood_Puddle.ps");
            // The group is sized by BloodEffects.Count, which the constructor leaves at five.
            bloodHitEffect = new BloodEffectGroup("HB_Blood.ps", BloodEffects.Count, new BloodHitEffect.BloodHitEffectFactory());

            if (teamAssociation == TeamEnum.BLUE)
            {
                SupportRegionOne = 35;
                SupportRegionTwo = 10;
                AttackRegionsUp.Add(12);
                AttackRegionsUp.Add(13);
                AttackRegionsUp.Add(14);
                AttackRegionsUp.Add(21);
                AttackRegionsUp.Add(20);
                AttackRegionsDown.Add(29);
                AttackRegionsDown.Add(28);
                AttackRegionsDown.Add(36);
                AttackRegionsDown.Add(37);
                AttackRegionsDown.Add(38);
                AttackRegions.Add(12);
                AttackRegions.Add(13);
                AttackRegions.Add(14);
                AttackRegions.Add(21);
                AttackRegions.Add(20);
                AttackRegions.Add(29);
                AttackRegions.Add(28);
                AttackRegions.Add(36);
                AttackRegions.Add(37);
                AttackRegions.Add(38);
                DefenceRegions.Add(17);
                DefenceRegions.Add(18);
                DefenceRegions.Add(25);
                DefenceRegions.Add(26);
            }
            else if (teamAssociation == TeamEnum.RED)
            {
                SupportRegionOne = 37;
                SupportRegionTwo = 13;
                AttackRegionsUp.Add(9);
                AttackRegionsUp.Add(10);
                AttackRegionsUp.Add(11);
                AttackRegionsUp.Add(17);
                AttackRegionsUp.Add(18);
                AttackRegionsDown.Add(25);
                AttackRegionsDown.Add(26);
                AttackRegionsDown.Add(33);
                AttackRegionsDown.Add(34);
                AttackRegionsDown.Add(35);
                AttackRegions.Add(9);
                AttackRegions.Add(10);
                AttackRegions.Add(11);
                AttackRegions.Add(17);
                AttackRegions.Add(18);
                AttackRegions.Add(25);
                AttackRegions.Add(26);
                AttackRegions.Add(33);
                AttackRegions.Add(34);
                AttackRegions.Add(35);
                DefenceRegions.Add(21);
                DefenceRegions.Add(13);
                DefenceRegions.Add(29);
                DefenceRegions.Add(37);
            }

            //set initial health
            Health = MAX_HEALTH;
        }

        /// <summary>
        /// Rebuilds the bandana only after it has been disposed, re-adding it and repeating the
        /// rotation, wind and neck attachment that Initialize used. Otherwise it does nothing.
        /// </summary>
        public void CreateBandana()
        {
            if (Bandana.Disposed)
            {
                HB_Bandana.Add(Bandana);
                Bandana.Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, (float)Math.PI);
                Bandana.Wind = Vector3.UnitX * 10f;
                AttachObjectToBone(Bandana, "neck", Vector3.UnitZ * -0.1f, Quaternion.Identity);
            }
        }

        /// <summary>
        /// Call after the emitter lists are filled. Each emitter becomes a child of the player and
        /// starts disabled, and owner emitters are also marked for interpolation.
        /// </summary>
        public void InitializeParticles()
        {
            foreach (ParticleEmitter emitter in PushEmitters)
            {
                this.AttachChild(emitter);
                emitter.Enable = false;
            }
            foreach (ParticleEmitter emitter in PullEmitters)
            {
                this.AttachChild(emitter);
                emitter.Enable = false;
            }
            foreach (ParticleEmitter emitter in ChargeEmitters)
            {
                this.AttachChild(emitter);
                emitter.Enable = false;
            }
            foreach (ParticleEmitter emitter in TackleEmitters)
            {
                this.AttachChild(emitter);
                emitter.Enable = false;
            }
            foreach (ParticleEmitter emitter in SmashedEmitters)
            {
                this.AttachChild(emitter);
                emitter.Enable = false;
            }
            foreach (ParticleEmitter emitter in DeathEmitters)
            {
                this.AttachChild(emitter);
                emitter.Enable = false;
            }
            foreach (ParticleEmitter emitter in BloodEmitters)
            {
                this.AttachChild(emitter);
                emitter.Enable = false;
            }
            foreach (ParticleEmitter emitter in BloodEmitters2)
            {
                this.AttachChild(emitter);
                emitter.Enable = false;
            }
            foreach (ParticleEmitter emitter in OwnerEmitters)
            {
                this.AttachChild(emitter);
                emitter.Enable = false;
                emitter.InterpolationDirty = true;
            }
        }

        /// <summary>
        /// Runs once per frame. Every step here completes before base.Update at the end, and the
        /// bandana is reattached at the neck each time.
        /// </summary>
        public override void Update()
        {
            AttachObjectToBone(Bandana, "neck", Vector3.UnitZ * -0.1f, Quaternion.Identity);

            // Affector 0 is the default. FSM has a single current state, so at most one of the two
            // checks below can match.
            byte affectorId = 0;

            if (FSM.CurrentState == HB_State_Charge_Up.Instance && SmashModifier >= 1.59f)
            {
                affectorId = 1;
            }
            if (FSM.CurrentState == HB_State_Charge_Pass.Instance && PassModifier.Y >= 0.7f)
            {
                affectorId = 2;
            }
            // Indexes the first charge emitter, so ChargeEmitters must not be empty whenever
            // Update runs.
            ChargeEmitters[0].AffectorId = affectorId;

            BallTimeout += DeltaTimeSeconds;
            // At 60 frames per second, smashed clears after just over two seconds, about 121
            // frames after it was set.
            if (smashed)
            {
                smashtimer += DeltaTimeSeconds;
                if (smashtimer > 2)
                {
                    smashed = false;
                    smashtimer = 0;
                }
            }
            else
                smashtimer = 0;
            // The state machine runs after the timers above and before the cheer checks, so a
            // state it enters can still be replaced by Cheer or Aww later in the same frame.
            FSM.Update(DeltaTimeSeconds);

            //blood effect shit over here
            if (bloodEffect != null)
                bloodEffect.Update(this, DeltaTimeSeconds);
            if (bloodEffect2 != null)
                bloodEffect2.Update(this, DeltaTimeSeconds);
            if (bloodEffect3 != null)
                bloodEffect3.Update(this, DeltaTimeSeconds);
            if (bloodEffect4 != null)
                bloodEffect4.Update(this, DeltaTimeSeconds);
            // Each filled blood slot is stepped with this player; null slots from the constructor
            // are skipped.
            foreach (BloodEffectInstance effect in BloodEffects)
            {
                if (effect != null)
                    effect.Update(this, DeltaTimeSeconds);
            }
            // Cheers takes priority over Aaws when both are set. Whichever flag fires is cleared,
            // so its state is entered only once.
            CheerTimer += DeltaTimeSeconds;
            if (Cheers)
            {
                if (CheerTimer > 1f)
                {
                    FSM.ChangeState(HB_State_Cheer.Instance);
                    Cheers = false;
                }
            }
            else if (Aaws)
            {
                if (CheerTimer > 1f)
                {
                    FSM.ChangeState(HB_State_Aww.Instance);
                    Aaws = false;
                }
            }

            //update menu position
            //arrow position
            if (SceneManager.Instance.ActiveCamera != null)
            {
                //I don't know why but i need to subtract this offset;
                float offset = 0.095f;

                // Projects the world position to viewport pixels with the active camera, then
                // divides by the window size; for example, x 640 in a 1280-wide window gives 0.5.
                // The arrow sits 0.095 above that point, and the name label a further 0.025 above
                // the arrow.
                ArrowScreenPos = RenderWindow.GraphicsDevice.Viewport.Project(this.WorldPosition,
                    SceneManager.Instance.ActiveCamera.Projection,
                    SceneManager.Instance.ActiveCamera.View,
                    Matrix.Identity);

                //To percent

                ArrowScreenPos.X = ArrowScreenPos.X / RenderWindow.Width;
                ArrowScreenPos.Y = ArrowScreenPos.Y / RenderWindow.Height;

                //set sprite position
                ArrowGuiPos = new Vector2(ArrowScreenPos.X, (ArrowScreenPos.Y - offset));

                ArrowSprite.Position = ArrowGuiPos;
                ArrowGui.Root.GetChild("Panel").GetChild("name").Position = new Vector2(ArrowGuiPos.X, ArrowGuiPos.Y - 0.025f);
            }

            //transform arrow to edges
            ArrowToEdges();

            //if the player is the ball carrier, show the indicator always
            if (HB_GameManager.Instance.Ball.Owner == this && HB_GameManager.Instance.Ball.IsCarried)
            {
                // A ball carrier's arrow pulses between 0.1 and 0.15: the sine term gives 0.2 to
                // 0.3, and this is halved. For example, a timer of 0.1 gives about 0.248, then
                // 0.124. This runs after ArrowToEdges and overrides its scale.
                ArrowScaleTimer += DeltaTimeSeconds;

                float scale = (float)(Math.Abs(Math.Sin(ArrowScaleTimer * 5)) * 0.1f + 0.2f);

                ArrowSprite.Scale = Vector2.One * (scale * Vector2.One * 0.5f);
                ArrowSprite.Position = new Vector2(ArrowSprite.Position.X, ArrowSprite.Position.Y);
            }
            else
            {
                // Other players' arrows return to 0.2 only when ArrowToEdges left them in the
                // on-screen pose.
                if (ArrowSprite.Rotation == (float)Math.PI && !ArrowBelowScreen)
                {
                    ArrowSprite.Scale = new Vector2(0.2f, 0.2f);
                }
            }

            //check if player has is taking "over"
            if (SceneController is HB_PlayerController)
            {
                // Reads the signed-in gamer for the controller's index each frame and shows the
                // tag that InitializeLabel built; the tag itself is not rebuilt here.
                gamer = Gamer.SignedInGamers[(SceneController as HB_PlayerController).Controller];
                (ArrowGui.Root.GetChild("Panel").GetChild("name") as Label).Text = TrimmedGamerTag;
            }
            if (SceneController is HB_AIController)
            {
                // AI-controlled players hide the name label; only InitializeLabel enables it.
                ArrowGui.Root.GetChild("Panel").GetChild("name").Enabled = false;
            }
            //update Gui
            ArrowGui.Update(DeltaTimeSeconds);

            //update cooldown timer
            if (PushCooldown > 0f)
            {
                PushCooldown -= DeltaTimeSeconds;
            }
            if (PullCooldown > 0f)
            {
                PullCooldown -= DeltaTimeSeconds;
            }
            if (SmashCooldown > 0f)
            {
                SmashCooldown -= DeltaTimeSeconds;
            }
            if (TackleCooldown > 0f)
            {
                TackleCooldown -= DeltaTimeSeconds;
            }

            //update health
            if (Health < MAX_HEALTH)
            {
                Health += DeltaTimeSeconds;
            }

            // Human players show the arrow once, when they gain focus. AI players hide it and drop
            // focus every frame. Any other controller type leaves both unchanged.
            if (controllerType == ControllerType.HUMAN && InFocus == false)
            {
                InFocus = true;
                ArrowSprite.Enabled = true;
            }
            else if (controllerType == ControllerType.AI)
            {
                InFocus = false;
                ArrowSprite.Enabled = false;
            }

            if (SceneController is HB_PlayerController)
            {
                // The arrow takes the human controller's colour every frame.
                ArrowSprite.ImageColor = (SceneController as HB_PlayerController).ArrowColor.ToVector4();
            }
            if (Blend < 1) // this adds a little ease when switching animations, stops snapping
            {
                // At 60 frames per second, a rate of 5 brings Blend from 0 to 1 in about 12
                // frames, and the smash rate of 8 does it in about 8. Blend is not clamped, so it
                // may end slightly above 1.
                float increment = 5;

                if (GetTrack(1).Name == "smash") increment = 8;

                Blend += increment * DeltaTimeSeconds;
            }
            // Written every frame, so track 0 keeps the final Blend value after the easing ends.
            GetTrack(0).BlendFactor = Blend;
            base.Update();
        }

        /// <summary>
        /// Fills blood slots in order, starting from the first, with new effects from
        /// bloodHitEffect for the given attacker. A slot's previous effect is replaced in the list.
        /// </summary>
        public void TookDamage(Entity attacker, int hits)
        {
            if (hits == 0)
            {
                for (int i = 0; i < BloodEffects.Count; i++)
                {
                    if (!bloodHitEffect.StackEmpty())
                    {
                        BloodEffects[i] = bloodHitEffect.CreateEffect(this, attacker);
                    }
                }
            }
            else
            {
                // hits is capped at the number of slots, so asking for 8 hits with 5 slots fills 5.
                // hits 0 means fill every slot. A slot is replaced only while the effect group's
                // stack still has entries.
                hits = Math.Min(BloodEffects.Count, hits);
                for (int i = 0; i < hits; i++)
                {
                    if (!bloodHitEffect.StackEmpty())
                    {
                        BloodEffects[i] = bloodHitEffect.CreateEffect(this, attacker);
                    }
                }
            }
            
        }

        /// <summary>
        /// For a human controller, clears all vibration state and sets both gamepad motors to zero.
        /// AI players are left as they are.
        /// </summary>
        public void SetVibration(float v)
        {
            if (SceneController is HB_PlayerController)
            {
                (SceneController as HB_PlayerController).LeftMotor = 0.0f;
                (SceneController as HB_PlayerController).RightMotor = 0.0f;
                (SceneController as HB_PlayerController).DiminishingFactor = 0.0f;
                (SceneController as HB_PlayerController).VibrationIsActive = false;

                GamePad.SetVibration((SceneController as HB_PlayerController).Controller, 0.0f, 0.0f);
            }
        }
        /// <summary>
        /// Keeps the arrow within a 0.05 to 0.95 band of the screen and turns it toward the edge
        /// the player has left. Corner checks come first, so they win over the single-edge checks.
        /// Rotation pi is both the normal pose and the bottom-edge pose, which is why
        /// ArrowBelowScreen is needed to tell them apart.
        /// </summary>
        void ArrowToEdges()
        {
            if (ArrowSprite.Position.Y > 0.95f && ArrowSprite.Position.X > 0.95f)
            {
                ArrowSprite.Position = new Vector2(0.95f, 0.95f);
                ArrowSprite.Rotation = (float)Math.PI * 0.75f;
            }
            else if (ArrowSprite.Position.Y < 0.05f && ArrowSprite.Position.X < 0.05f)
            {
                ArrowSprite.Position = new Vector2(0.95f, 0.95f);
                ArrowSprite.Rotation = (float)Math.PI * 0.75f;
            }
            else if (ArrowSprite.Position.Y > 0.95f && ArrowSprite.Position.X < 0.05f)
            {
                ArrowSprite.Position = new Vector2(0.05f, 0.95f);
                ArrowSprite.Rotation = (float)Math.PI * 1.25f;

            }
            else if (ArrowSprite.Position.Y < 0.05f && ArrowSprite.Position.X > 0.95f)
            {
                ArrowSprite.Position = new Vector2(0.05f, 0.95f);
                ArrowSprite.Rotation = (float)Math.PI * 1.25f;

            }
            else if (ArrowSprite.Position.Y > 0.95f)
            {
                ArrowSprite.Position = new Vector2(ArrowSprite.Position.X, 0.95f);
                ArrowSprite.Rotation = (float)Math.PI;
                ArrowBelowScreen = true;
            }
            else if (ArrowSprite.Position.X > 0.95f)
            {
                ArrowSprite.Position = new Vector2(0.95f, ArrowSprite.Position.Y);
                ArrowSprite.Rotation = (float)Math.PI * 0.5f;
            }
            else if (ArrowSprite.Position.X < 0.05f)
            {
                ArrowSprite.Position = new Vector2(0.05f, ArrowSprite.Position.Y);
                ArrowSprite.Rotation = (float)Math.PI * -0.5f;
            }

            else
            {
                ArrowSprite.Rotation = (float)Math.PI;
                ArrowBelowScreen = false;
            }
            // Any off-screen pose pulses the arrow between 0.1 and 0.5: the sine term gives 0.2 to
            // 1.0, and this is halved. For example, a timer of 0.1 gives about 0.58, then about
            // 0.29.
            if (ArrowSprite.Rotation != (float)Math.PI || ArrowBelowScreen == true)
            {

                ArrowScaleTimer += DeltaTimeSeconds;
                float scale = (float)(Math.Abs(Math.Sin(ArrowScaleTimer * 5)) * 0.8f + 0.2f);

                ArrowSprite.Scale = Vector2.One * (scale * Vector2.One * 0.5f);
            }

        }

        /// <summary>
        /// Only AI players update LastKnownDirection, and only for non-zero values, storing the
        /// unit vector; for example, (3, 0, 4) becomes (0.6, 0, 0.8). A zero direction keeps the
        /// last heading.
        /// </summary>
        public Vector3 Direction
        {
            get { return direction; }
            set { direction = value; if (controllerType == ControllerType.AI && value != Vector3.Zero) LastKnownDirection = Vector3.Normalize(value); }
        }
        /// <summary>
        /// Appends every other player within radius to buffer without clearing it first, so callers
        /// must clear it themselves for a fresh result. Distances are compared squared, so no
        /// square root is needed: radius 2 becomes 4, and a player offset by (1, 0, 1) has a
        /// squared distance of 2 and is added. The player itself is never added.
        /// </summary>
        public void GetPlayersInRadius(float radius, bool TeamMatesOnly, ref List<HB_Player> buffer)
        {
            radius *= radius;
            if (TeamMatesOnly)
            {
                SearchThroughThis = new List<HB_Player>(TeamMates);
            }
            else
            {
                SearchThroughThis = new List<HB_Player>(HB_GameManager.Instance.PlayerList);
            }
            foreach (HB_Player player in SearchThroughThis)
            {
                if (player != this)
                {
                    DirectionToTarget = this.WorldPosition - player.WorldPosition;
                    DistanceToTarget = DirectionToTarget.LengthSquared();

                    if (DistanceToTarget <= radius)
                    {
                        buffer.Add(player);
                    }
                }
            }
        }

        public List<SceneObject> GetChildren()
        {
            return this.Children;
        }

        /// <summary>
        /// A ball held by this player is dropped first. Any LastOwner reference to this player is
        /// moved to the game manager's PlayerOneBlue, so the ball never points at a disposed
        /// player. The player then leaves the shared list and its team list; any team other than
        /// BLUE is removed from the red list.
        /// </summary>
        public override void Dispose(bool disposeChildren)
        {
            if (HB_GameManager.Instance.Ball.IsCarried && HB_GameManager.Instance.Ball.Owner == this)
            {
                HB_GameManager.Instance.Ball.Drop(false);
                HB_GameManager.Instance.Ball.LastOwner = HB_GameManager.Instance.PlayerOneBlue;
            }

            if (HB_GameManager.Instance.Ball.LastOwner == this)
                HB_GameManager.Instance.Ball.LastOwner = HB_GameManager.Instance.PlayerOneBlue;

            HB_GameManager.Instance.PlayerList.Remove(this);

            if (this.TeamAssociation == TeamEnum.BLUE)
                HB_GameManager.Instance.BlueList.Remove(this);
            else
                HB_GameManager.Instance.RedList.Remove(this);

            base.Dispose(disposeChildren);
        }
        #endregion


        /// <summary>
        /// Keeps the previous animation by copying track 1 into track 0, then plays the new one on
        /// track 1. When track 1 does not exist, both tracks get the new animation. Blend is reset
        /// to 0 so Update can ease track 0 back in.
        /// </summary>
        public void ChangeAnimation(string anim, TrackMode mode)
        {
            if (GetTrack(1) != null)
            {
                CopyTrack(1, 0);
                SetAnimation(1, anim, mode);
                SetSpatialTrack(1);
                MainTrack = 1;
            }
            else
            {
                SetAnimation(0, anim, mode);
                SetAnimation(1, anim, mode);
                SetSpatialTrack(1);
                MainTrack = 1;
            }

            
            Blend = 0;
        }


        /// <summary>
        /// Creates the list on first use. Duplicates are allowed and kept in insertion order.
        /// </summary>
        public void AddAttachment(Attachment attachment)
        {
            if (attachments == null)
            {
                attachments = new List<Attachment>();
            }

            attachments.Add(attachment);
        }

        /// <summary>
        /// OnEquip runs before the item is attached to the bone its slot names, and the new item
        /// replaces the slot's previous entry in items.
        /// </summary>
        public void EquipItem(ItemSlot slot, HB_Item item)
        {
            item.OnEquip(this, slot);
            AttachObjectToBone(item, item.Bone[(int)slot]);
            items[(int)slot] = item;
        }


        /// <summary>
        /// Call after the controller is set, since only a human controller gets a label. Tags
        /// longer than MaxGamerTagLength keep their first ten characters plus "...", so a
        /// 14-character tag becomes 13 characters. With no signed-in gamer, the label reads Player
        /// followed by the controller index's name.
        /// </summary>
        internal void InitializeLabel()
        {
            if (SceneController is HB_PlayerController)
            {
                gamer = Gamer.SignedInGamers[(SceneController as HB_PlayerController).Controller];
                if (gamer != null)
                {
                    if (gamer.Gamertag.Length > MaxGamerTagLength)
                    {
                        gamer.Gamertag.CopyTo(0, GamerTagBuffer, 0, MaxGamerTagLength);
                        TrimmedGamerTag = string.Empty;

                        for (int i = 0; i < MaxGamerTagLength; i++)
                        {
                            TrimmedGamerTag += GamerTagBuffer[i];
                        }
                        TrimmedGamerTag += "...";
                    }
                    else
                    {
                        TrimmedGamerTag = gamer.Gamertag;
                    }

                    (ArrowGui.Root.GetChild("Panel").GetChild("name") as Label).Text = TrimmedGamerTag;
                    ArrowGui.Root.GetChild("Panel").GetChild("name").Enabled = true;
                }
                else if (SceneController is HB_PlayerController)
                {
                    TrimmedGamerTag = "Player " + (SceneController as HB_PlayerController).Controller.ToString();
                    (ArrowGui.Root.GetChild("Panel").GetChild("name") as Label).Text = TrimmedGamerTag;
                    ArrowGui.Root.GetChild("Panel").GetChild("name").Enabled = true;
                }
            }
            
        }

        /// <summary>
        /// Wraps one particle system, entity or point light, whichever constructor was used.
        /// Dispose releases only that object, checking them in that order. Setup and Remove act
        /// only on a particle system, registering it with the particle manager or taking it out of
        /// the active systems.
        /// </summary>
        public class Attachment
        {
            private ParticleSystem system;
            private Entity entity;
            private PointLight light;

            public Attachment(ParticleSystem s)
            {
                this.system = s;
            }

            public Attachment(Entity e)
            {
                this.entity = e;
            }

            public Attachment(PointLight l)
            {
                this.light = l;
            }

            public ParticleSystem System { get { return system; } }
            public Entity Entity { get { return entity; } }
            public PointLight Light { get { return light; } }

            public void Dispose()
            {
                if (system != null)
                {
                    ParticleManager.RemoveSystem(system);
                    system.Dispose();
                }
                else if (entity != null)
                {
                    entity.Dispose(true);
                }
                else if (light != null)
                {
                    light.Dispose(true);
                }
            }

            public void Remove()
            {
                if (system != null)
                {
                    ParticleManager.RemoveActiveSystem(system);
                }
            }

            public void Setup()
            {
                if (system != null)
                {
                    ParticleManager.AddSystem(system);
                }
            }
        }

        /// <summary>
        /// Scratch vector reused by GetPlayersInRadius for each offset from this player.
        /// </summary>
        Vector3 DirectionToTarget = Vector3.Zero;
        float arrowoffsetoffset = 3;
    }
}

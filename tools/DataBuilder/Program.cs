// DataBuilder: writes every data file the game reads, with the engine's own writers, in the layout its
// readers read. Run from the repository root: dotnet run --project tools/DataBuilder
// The master.dat resources are written to a temp folder first (the GUI screens by GuiData.WriteAll), then
// packed by MasterModelFile.Build; the files read from disk go straight under src/Game/Content.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Belvavio.Engine.Collision;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Resource;
using Belvavio.Engine.Util;
using Belvavio.Hammerball;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.DataBuilder
{
    public static class Program
    {
        private const string ContentDir = "src/Game/Content/";
        private const string ToonRenderer = "DeferredToonRenderer";
        private const string ModelEffect = "DeferredToon.fx";
        private const string ParticleModel = "HB_particle";
        private const string ParticleEffect = "DeferredStaticInstancing.fx";
        private const string Skeleton = "hammerball.bones";
        private const string AnimationLibrary = "hammerball.anim";
        private const string LightSetting = "HB_arena.lighting";
        private const float FrameRate = 25f;    // ModelInstance's default key rate

        // The characters of HB_PlayerBlueprint.ParseCharacterIndices, by CharacterType, and their .char names
        private static readonly string[] Characters = new string[]
        {
            "m_ant", "f_plate", "m_birdie", "m_sharky", "f_reddemon", "f_amazon",
            "m_fishy", "f_pixie", "m_elephant", "f_scuba", "f_money", "m_darko"
        };

        private static Renderer toon;
        private static string temp;
        private static readonly List<string> resources = new List<string>();

        public static int Main()
        {
            if (!File.Exists("Hammerball.slnx"))
            {
                Console.Error.WriteLine("Run from the repository root: dotnet run --project tools/DataBuilder");
                return 1;
            }
            // The stand-in's content hands out a blank effect for each shader record, and a renderer
            // registered under the toon renderer's name makes ModelInstance.Serialise store that name.
            new DefaultContentLoader(null, string.Empty);
            toon = RendererManager.AddRenderer(ToonRenderer, new Renderer(null, null));

            temp = Directory.CreateTempSubdirectory("hammerball-data").FullName;
            Directory.CreateDirectory(ContentDir + "Data");
            Directory.CreateDirectory(ContentDir + "Models");
            Directory.CreateDirectory(ContentDir + "Lighting");

            WriteModels();
            WriteCharacters();
            WriteParticleSystems();
            WriteLevel();
            WriteCrowd();

            foreach (string gui in GuiData.WriteAll(temp))
                resources.Add(Path.GetRelativePath(temp, gui));

            // Build keys each entry by its file name and stores the path it was given, so it runs in
            // the temp folder on bare names and the archive holds no machine's path.
            string master = Path.GetFullPath(ContentDir + "Data/master.dat");
            string root = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(temp);
            MasterModelFile.Build(resources, master);
            Directory.SetCurrentDirectory(root);
            Directory.Delete(temp, true);

            Console.WriteLine("master.dat: " + resources.Count + " resources");
            return 0;
        }

        private static string Resource(string name)
        {
            resources.Add(name);
            return Path.Combine(temp, name);
        }

        #region Models

        private static void WriteModels()
        {
            Save(NewModel("HB_ball", Octahedron(1f), null), "HB_ball.bin");
            Save(NewModel("HB_goal", Box(new Vector3(-1f, 0f, -1f), new Vector3(1f, 3f, 1f)), null), "HB_goal.bin");
            Save(NewModel("HB_goal_base", Box(new Vector3(-2.5f, -0.2f, -2.5f), new Vector3(2.5f, 0f, 2.5f)), null), "HB_goal_base.bin");
            Save(NewModel("mace_hammer", Box(new Vector3(-0.05f, -0.05f, 0f), new Vector3(0.05f, 0.05f, 0.9f)), null), "mace_hammer.bin");
            Save(NewModel("HB_arena", Quad(new Vector3(-20f, 0f, -15f), new Vector3(40f, 0f, 0f), new Vector3(0f, 0f, 30f)), null), "HB_arena.bin");
            // The one mesh every particle system's Model3DSystem draws its instances with
            Save(NewModel(ParticleModel, Quad(new Vector3(-0.5f, -0.5f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f)), null), ParticleModel + ".bin");

            // DeferredToonRenderer's point-light volume, read from disk at start-up
            NewModel("sphere", Octahedron(1f), null).Serialise(ContentDir + "Models/sphere.bin");
        }

        private static void Save(ModelInstance model, string key)
        {
            model.Serialise(Resource(key));
        }

        private static ModelInstance NewModel(string asset, Mesh mesh, Bone[] bones)
        {
            return new ModelInstance(ContentLoader.Instance, new List<Mesh> { mesh }, new List<Shader> { NewShader(asset, ModelEffect) },
                bones, new List<CollisionBox>(), toon, null, asset, Vector3.Zero);
        }

        private static Shader NewShader(string material, string effect)
        {
            return new Shader(ContentLoader.Instance.LoadEffect(effect, "Tool"), new Material(material, effect));
        }

        private static readonly VertexElement[] PositionOnly = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0)
        };

        /// <summary>
        /// One mesh of one triangle-list part, positions only.
        /// </summary>
        private static Mesh NewMesh(Vector3[] positions, int[] indices)
        {
            float[] vertices = new float[positions.Length * 3];
            Vector3 min = positions[0], max = positions[0];
            for (int i = 0; i < positions.Length; i++)
            {
                vertices[i * 3] = positions[i].X;
                vertices[i * 3 + 1] = positions[i].Y;
                vertices[i * 3 + 2] = positions[i].Z;
                min = new Vector3(Math.Min(min.X, positions[i].X), Math.Min(min.Y, positions[i].Y), Math.Min(min.Z, positions[i].Z));
                max = new Vector3(Math.Max(max.X, positions[i].X), Math.Max(max.Y, positions[i].Y), Math.Max(max.Z, positions[i].Z));
            }
            Vector3 center = (min + max) * 0.5f;
            float radius = 0f;
            foreach (Vector3 p in positions)
                radius = Math.Max(radius, Vector3.Distance(center, p));

            Mesh mesh = new Mesh();
            mesh.CreateVertexBuffer(vertices, null, BufferUsage.None);
            mesh.BoundingBox = new BoundingBox(min, max);
            mesh.BoundingSphere = new BoundingSphere(center, radius);

            MeshPart part = new MeshPart();
            part.NumVertices = positions.Length;
            part.PrimitiveType = PrimitiveType.TriangleList;
            part.PrimitiveCount = indices.Length / 3;
            part.VertexStride = 12;
            part.VertexElements = PositionOnly;
            part.CreateIndexBuffer(indices, null, BufferUsage.None);
            mesh.MeshParts = new List<MeshPart> { part };
            return mesh;
        }

        private static Mesh Box(Vector3 min, Vector3 max)
        {
            return NewMesh(BoxCorners(min, max), BoxIndices);
        }

        private static Vector3[] BoxCorners(Vector3 min, Vector3 max)
        {
            Vector3[] corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = new Vector3((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);
            return corners;
        }

        private static readonly int[] BoxIndices = new int[]
        {
            0, 2, 1, 1, 2, 3,   4, 5, 6, 5, 7, 6,   0, 1, 4, 1, 5, 4,
            2, 6, 3, 3, 6, 7,   0, 4, 2, 2, 4, 6,   1, 3, 5, 3, 7, 5
        };

        private static Mesh Octahedron(float r)
        {
            Vector3[] p = new Vector3[]
            {
                new Vector3(r, 0, 0), new Vector3(-r, 0, 0), new Vector3(0, r, 0),
                new Vector3(0, -r, 0), new Vector3(0, 0, r), new Vector3(0, 0, -r)
            };
            int[] indices = new int[]
            {
                0, 2, 4, 4, 2, 1, 1, 2, 5, 5, 2, 0,
                4, 3, 0, 1, 3, 4, 5, 3, 1, 0, 3, 5
            };
            return NewMesh(p, indices);
        }

        private static Mesh Quad(Vector3 corner, Vector3 u, Vector3 v)
        {
            return NewMesh(new Vector3[] { corner, corner + u, corner + v, corner + u + v }, new int[] { 0, 2, 1, 1, 2, 3 });
        }

        #endregion

        #region Characters

        // The shared skeleton, parents before children: the bones the code looks up (players: spine,
        // neck, l_weapon_rotate; item defaults: r_weapon_rotate, l_collar, r_collar, head) under a root
        // whose key frames carry the clip's motion.
        private static readonly string[] BoneNames = new string[]
        {
            "root", "spine", "neck", "head", "l_collar", "l_weapon_rotate", "r_collar", "r_weapon_rotate"
        };
        private static readonly int[] BoneParents = new int[] { -1, 0, 1, 2, 1, 4, 1, 6 };
        private static readonly Vector3[] BoneOffsets = new Vector3[]
        {
            Vector3.Zero, new Vector3(0f, 1.0f, 0f), new Vector3(0f, 0.5f, 0f), new Vector3(0f, 0.15f, 0f),
            new Vector3(0.15f, 0.4f, 0f), new Vector3(0.45f, -0.3f, 0.2f), new Vector3(-0.15f, 0.4f, 0f), new Vector3(-0.45f, -0.3f, 0.2f)
        };

        /// <summary>
        /// Every clip the code plays: key frames (at 25 a second) and forward speed. A player moves by
        /// its root track, so the clips played while on the move carry that speed along +Z, the way
        /// FaceLocation turns a player.
        /// </summary>
        private static readonly (string Name, int Keys, float Speed)[] Clips = new (string, int, float)[]
        {
            ("idle", 25, 0f), ("idle_ball", 25, 0f), ("run", 10, 5f), ("run_ball", 10, 4.5f),
            ("run_pass", 10, 4f), ("stand_pass", 10, 0f), ("run_shoot", 10, 4f), ("stand_shoot", 10, 0f),
            ("charge_to_shoot", 10, 3f), ("stand_charge_to_shoot", 10, 0f),
            ("charge_to_smash", 10, 3f), ("stand_charge_to_smash", 10, 0f),
            ("smash", 15, 0f), ("smash2", 15, 0f), ("fatality", 40, 0f), ("fatality_death", 40, 0f),
            ("tackle", 12, 6f), ("tackled_light", 10, 0f), ("tackled_heavy", 20, 0f), ("death", 25, 0f),
            ("lose", 50, 0f), ("win_01", 50, 0f), ("win_02", 50, 0f), ("win_03", 50, 0f)
        };

        private static void WriteCharacters()
        {
            Bone[] skeleton = NewSkeleton(BoneNames, BoneParents, BoneOffsets, Clips);

            for (int i = 0; i < Characters.Length; i++)
            {
                string asset = Characters[i];
                bool female = asset.StartsWith("f_");
                // A placeholder body: a box the size of a player
                ModelInstance model = NewModel(asset, Box(new Vector3(-0.3f, 0f, -0.2f), new Vector3(0.3f, 1.8f, 0.2f)), skeleton);
                model.SerialiseMeshes(Resource(asset + ".mesh"));
                model.SerialiseShaders(Resource(asset + ".material"));
                if (i == 0)
                {
                    model.SerialiseBones(Resource(Skeleton));
                    model.SerialiseAnimations(Resource(AnimationLibrary));
                }

                // Bones only, no .anim line: the animations come from LoadAnnimations(hammerball.anim)
                File.WriteAllText(ContentDir + "Models/" + asset + ".model",
                    "Renderer=" + ToonRenderer + "\n" + asset + ".mesh\n" + asset + ".material\n" + Skeleton + "\n");

                HB_PlayerBlueprint blueprint = new HB_PlayerBlueprint();
                string character = asset.Substring(2);
                blueprint.Name = char.ToUpperInvariant(character[0]) + character.Substring(1);
                blueprint.ModelFile = asset + ".model";
                blueprint.MaterialFile = asset + ".material";
                blueprint.AnimationFile = AnimationLibrary;
                blueprint.FightingStyleType = FightingStyleType.MACE;
                blueprint.ControllerType = ControllerType.AI;
                blueprint.Gender = female ? Sex.FEMALE : Sex.MALE;
                blueprint.FileAsset = character + ".char";
                using (BinaryWriter bw = new BinaryWriter(File.Create(Resource(character + ".char"))))
                {
                    blueprint.Serialise(bw);
                }
            }
        }

        /// <summary>
        /// Bones with their bind pose and hierarchy, each holding every clip. A bone's key frames are its
        /// pose relative to its parent (the root's stays in place); the root's track also carries the
        /// clip's accumulated motion, which Entity applies to the player.
        /// </summary>
        private static Bone[] NewSkeleton(string[] names, int[] parents, Vector3[] offsets, (string Name, int Keys, float Speed)[] clips)
        {
            Bone[] bones = new Bone[names.Length];
            Matrix[] bind = new Matrix[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                Bone bone = new Bone();
                bone.Name = names[i];
                bone.Index = i;
                Matrix local = Matrix.CreateTranslation(offsets[i]);
                bind[i] = parents[i] < 0 ? local : local * bind[parents[i]];
                bone.BindPose = bind[i];
                bone.InverseBoneBindMatrix = Matrix.Invert(bind[i]);
                if (parents[i] >= 0)
                    bone.Parent = bones[parents[i]];

                bone.Animations = new Dictionary<string, Animation>();
                foreach ((string name, int keys, float speed) in clips)
                {
                    Animation clip = new Animation(name, keys);
                    for (int k = 0; k < keys; k++)
                    {
                        clip.Transforms[k] = local;
                        clip.Translations[k] = i == 0 ? Vector3.UnitZ * speed * (k + 1) / FrameRate : offsets[i];
                    }
                    bone.Animations.Add(name, clip);
                }
                bones[i] = bone;
            }
            for (int i = 0; i < names.Length; i++)
            {
                List<Bone> children = new List<Bone>();
                for (int j = 0; j < names.Length; j++)
                {
                    if (parents[j] == i)
                        children.Add(bones[j]);
                }
                if (children.Count > 0)
                    bones[i].Children = children.ToArray();
            }
            return bones;
        }

        #endregion

        #region Particle systems

        private static void WriteParticleSystems()
        {
            // HB_GameManager's shared systems; the shadow's first emitter is moved under the ball.
            // TraceIdle's first emitter switches among affectors 0 to 2 by ball speed.
            WriteSystem("HB_Shadow.ps", 1);
            WriteSystem("HB_BallDust.ps", 1);
            WriteSystem("HB_BallSparks.ps", 1);
            WriteSystem("HB_TraceIdle.ps", 3);
            WriteSystem("HB_Sparks.ps", 1);
            WriteSystem("HB_GoalOpenBlue.ps", 1);
            WriteSystem("HB_GoalOpenRed.ps", 1);
            WriteSystem("HB_ScoreFireBlue.ps", 1);
            WriteSystem("HB_ScoreFireRed.ps", 1);
            // Each player's own; the charge emitter switches among affectors 0 to 2 by charge
            WriteSystem("HB_Push.ps", 1);
            WriteSystem("HB_Pull.ps", 1);
            WriteSystem("HB_Charge.ps", 3);
            WriteSystem("HB_Tackle.ps", 1);
            WriteSystem("HB_Smashed.ps", 1);
            WriteSystem("HB_Death.ps", 1);
            WriteSystem("HB_PlayerBlood.ps", 1);
            WriteSystem("HB_PlayerBlood2.ps", 1);
            WriteSystem("HB_Owner.ps", 1);
            // The ball's fire, the blood decals (emitter 0's sizes) and the blood hits (emitter 0 and a
            // CommonAffector3 as affector 0)
            WriteSystem("Hammerball_ball_ejected.ps", 1);
            WriteSystem("HB_Blood_Puddle.ps", 1);
            WriteSystem("HB_Blood.ps", 1);
        }

        private static readonly FieldInfo AffectorList = typeof(ParticleSystem).GetField("affectors", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A Model3DSystem (the one concrete system) of one point emitter and CommonAffector3s with ids
        /// 0 up. ParticleSystem.Serialise writes the base part; Model3DSystem's own Serialise writes
        /// nothing, while its DeSerialise reads a Particle3DInstance (a shader record and a model key),
        /// so that part is appended here.
        /// </summary>
        private static void WriteSystem(string key, int affectorCount)
        {
            string name = Path.GetFileNameWithoutExtension(key);
            Model3DSystem ps = new Model3DSystem(32, NewShader(name, ParticleEffect));
            ParticleEmitter emitter = (ParticleEmitter)Activator.CreateInstance(typeof(ParticleEmitter).Assembly.GetType("Belvavio.Engine.Graphics.PointEmitter"));
            ps.Emitters.Add(emitter);
            List<ParticleAffector> affectors = (List<ParticleAffector>)AffectorList.GetValue(ps);
            for (int i = 0; i < affectorCount; i++)
            {
                affectors.Add(new CommonAffector3(name + i) { Id = (byte)i });
            }

            string path = Resource(key);
            ps.Serialise(path);
            using (BinaryWriter bw = new BinaryWriter(new FileStream(path, FileMode.Append)))
            {
                ps.ParticleShader.Serialise(bw);
                bw.Write(ParticleModel);
            }
        }

        #endregion

        #region Level

        private const int StaticCrowd = 90;
        private const int AnimatedCrowd = 60;

        /// <summary>
        /// HB_arena.lvl: the arena (an HB_Arena over the 40 by 30 field HB_Regions divides), its crowd
        /// counts, six spawn points, the goals as collidables and the light setting it names.
        /// </summary>
        private static void WriteLevel()
        {
            HB_Arena arena = new HB_Arena(NewModel("HB_arena", Quad(new Vector3(-20f, 0f, -15f), new Vector3(40f, 0f, 0f), new Vector3(0f, 0f, 30f)), null), "Arena");
            // The public constructors either name the arena or size its bounds, not both
            SetField(arena, "ellipse", new Ellipse(20f, 15f, Vector3.Zero));
            arena.CameraRail.RadiusX = 28f;
            arena.CameraRail.RadiusZ = 22f;
            arena.CameraRail.Center = new Vector3(0f, 12f, 0f);

            HB_Scene.Create(arena);
            HB_Scene scene = HB_Scene.Instance;
            scene.Light = LightSetting;
            SetField(scene, "staticCrowd", StaticCrowd);
            SetField(scene, "staticCrowdPosition", "HB_crowd_static.dat");
            SetField(scene, "animatedCrowd", AnimatedCrowd);
            SetField(scene, "animatedCrowdPosition", "HB_crowd_animated.dat");
            for (int i = 0; i < 6; i++)
            {
                double angle = i * Math.PI / 3;
                scene.SpawnPoints.Add(new Vector3(16f * (float)Math.Cos(angle), 0f, -12f * (float)Math.Sin(angle)));
            }
            scene.Collidables.Add(new Ellipse(2.5f, 2.5f, new Vector3(15f, 0f, 0f)));
            scene.Collidables.Add(new Ellipse(2.5f, 2.5f, new Vector3(-15f, 0f, 0f)));
            scene.Serialise(Resource("HB_arena.lvl"));

            WriteLighting(ContentDir + "Lighting/" + LightSetting);
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// LightSource.SerialiseAll's layout (it reads the live renderer): no skybox, the image and
        /// edge settings, the scene glow, then one directional light.
        /// </summary>
        private static void WriteLighting(string path)
        {
            using (BinaryWriter bw = new BinaryWriter(File.Create(path)))
            {
                bw.Write(false);
                CallNonPublic(new DeferredToonRenderer.ImageCorrectionSettings(), "Serialise", bw);
                CallNonPublic(new DeferredToonRenderer.EdgeSettings(), "Serialise", bw);
                bw.Write(0.4f);
                CallNonPublic(new DirectionalLight("ArenaSun", null), "Serialise", bw);
            }
        }

        private static void CallNonPublic(object target, string method, BinaryWriter bw)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, new Type[] { typeof(BinaryWriter) })
                .Invoke(target, new object[] { bw });
        }

        #endregion

        #region Crowd

        private static readonly string[] CrowdClips = new string[]
        {
            "idle1", "idle2", "idle3", "yey1", "yey2", "yey3", "yey4", "boo1", "boo2", "boo3", "boo4"
        };

        /// <summary>
        /// HB_Crowd's instance meshes (a figure-sized box; the animated one with a root and two child
        /// bones holding every clip it plays) and the seat transforms, rings of seats round the field
        /// facing its centre, more than the level fills.
        /// </summary>
        private static void WriteCrowd()
        {
            Vector3[] figure = BoxCorners(new Vector3(-0.25f, 0f, -0.15f), new Vector3(0.25f, 1.6f, 0.15f));

            using (BinaryWriter bw = new BinaryWriter(File.Create(ContentDir + "Models/HB_crowd.aim")))
            {
                NewShader("HB_crowd", "DeferredSkinnedInstancing.fx").Serialise(bw);
                WriteInstanceMesh(bw, figure, BoxIndices);
                (string, int, float)[] clips = new (string, int, float)[CrowdClips.Length];
                for (int i = 0; i < clips.Length; i++)
                    clips[i] = (CrowdClips[i], 10, 0f);
                Bone[] bones = NewSkeleton(new string[] { "crowd_root", "crowd_body", "crowd_arms" }, new int[] { -1, 0, 0 },
                    new Vector3[] { Vector3.Zero, new Vector3(0f, 0.8f, 0f), new Vector3(0f, 1.3f, 0f) }, clips);
                foreach (Bone bone in bones)
                    bone.Serialise(bw, true);
            }
            using (BinaryWriter bw = new BinaryWriter(File.Create(ContentDir + "Models/HB_crowd_static.sim")))
            {
                NewShader("HB_crowd_static", "DeferredStaticInstancing.fx").Serialise(bw);
                WriteInstanceMesh(bw, figure, BoxIndices);
            }

            WriteSeats(ContentDir + "Data/HB_crowd_animated.dat", 24f, 19f, 3);
            WriteSeats(ContentDir + "Data/HB_crowd_static.dat", 30f, 25f, 3);
        }

        /// <summary>
        /// The instance-mesh layout AnimatedInstanceMesh and StaticInstanceMesh read: vertex elements,
        /// stride, index and vertex counts, big-endian vertex floats, then the indices.
        /// </summary>
        private static void WriteInstanceMesh(BinaryWriter bw, Vector3[] positions, int[] indices)
        {
            bw.Write(PositionOnly.Length);
            foreach (VertexElement element in PositionOnly)
            {
                bw.Write((int)element.VertexElementFormat);
                bw.Write((int)element.VertexElementMethod);
                bw.Write((int)element.VertexElementUsage);
                bw.Write(element.UsageIndex);
                bw.Write(element.Offset);
                bw.Write(element.Stream);
            }
            bw.Write(12);
            bw.Write(indices.Length);
            bw.Write(positions.Length);
            bw.Write(positions.Length * 3);
            foreach (Vector3 p in positions)
            {
                Vector3 v = p;
                VectorWriter.Write3(bw, ref v);
            }
            bw.Write(indices.Length);
            foreach (int index in indices)
                bw.Write(index);
        }

        private static void WriteSeats(string path, float radiusX, float radiusZ, int rows)
        {
            const int perRow = 32;
            using (BinaryWriter bw = new BinaryWriter(File.Create(path)))
            {
                bw.Write(rows * perRow);
                for (int row = 0; row < rows; row++)
                {
                    for (int i = 0; i < perRow; i++)
                    {
                        double angle = (i + 0.5 * row) * 2 * Math.PI / perRow;
                        Vector3 seat = new Vector3((radiusX + 2f * row) * (float)Math.Cos(angle), 1f + 1.2f * row, (radiusZ + 2f * row) * (float)Math.Sin(angle));
                        // Figures face +Z; each is turned towards the field's centre
                        Matrix m = Matrix.CreateFromAxisAngle(Vector3.Up, (float)Math.Atan2(-seat.X, -seat.Z)) * Matrix.CreateTranslation(seat);
                        MatrixWriter.Write(bw, ref m);
                    }
                }
            }
        }

        #endregion
    }
}

/*
 * Describes how to build a player: model, material and animation files, equipment indices,
 * controller, team and network id, plus attachments (entities, particle systems or point lights)
 * that LoadAllAttachments creates on an HB_Player. The blueprint, its attachments and the static
 * ColorSet table keyed by model file each round-trip through BinaryReader/BinaryWriter in fixed
 * field orders, which the paired Serialise and DeSerialise methods must keep matched. Color
 * schemes must be parsed into the shared static table before NumColorSchemes or GetMaterialAsset
 * can find them. A static list that maps model file names to character indices is filled on first
 * lookup.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Core;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Util;
using Belvavio.Engine.Resource;

namespace Belvavio.Hammerball
{
	/// <summary>
	/// This is a quick blueprint that the avatar factory uses to create players.
	/// </summary>
	public partial class HB_PlayerBlueprint
	{
		/// <summary>
		/// One item fixed to a player: a type, an asset name, an optional bone, an optional
		/// transform, an optional scene controller and, for point lights only, light settings.
		/// </summary>
		public class Attachment
		{
			public enum MiscType
			{
				PARTICLESYSTEM,
				ENTITY,
				POINTLIGHT
			}
			/// <summary>
			/// Scale starts at Vector3.Zero, and both constructors overwrite all three fields.
			/// </summary>
			public class Transform
			{
				public Vector3 Position = Vector3.Zero;
				public Vector3 Scale = Vector3.Zero;
				public Quaternion Rotation = Quaternion.Identity;

				public Transform(Vector3 p, Vector3 s, Quaternion r)
				{
					Position = p;
					Scale = s;
					Rotation = r;
				}

				/// <summary>
				/// Reads position, then scale, then rotation, the same order Serialise writes.
				/// </summary>
				public Transform(BinaryReader br)
				{
					VectorReader.Read3(br, ref Position);
					VectorReader.Read3(br, ref Scale);
					QuaternionReader.Read(br, ref Rotation);
				}

				public void Serialise(BinaryWriter bw)
				{
					VectorWriter.Write3(bw, ref Position);
					VectorWriter.Write3(bw, ref Scale);
					QuaternionWriter.Write(bw, ref Rotation);
				}

			}
			public class LightInfo
			{
				public Vector4 Ambient;
				public Vector4 Diffuse;
				public Vector4 Specular;
				public float Radius = 1;
				public float Intensity = 1;

				public LightInfo() { }
				/// <summary>
				/// Reads radius and intensity before the three colours, the same order Serialise
				/// writes.
				/// </summary>
				public LightInfo(BinaryReader br)
				{
					Radius = br.ReadSingle();
					Intensity = br.ReadSingle();
					VectorReader.Read4(br, ref Ambient);
					VectorReader.Read4(br, ref Diffuse);
					VectorReader.Read4(br, ref Specular);
				}

				public PointLight CreateLight()
				{
					PointLight p = new PointLight();
					p.Radius = Radius;
					p.LightIntensity = Intensity;
					// The XNA Color(Vector4) constructor reads each component in the 0 to 1 range.
					p.AmbientColor = new Color(Ambient);
					p.DiffuseColor = new Color(Diffuse);
					p.SpecularColor = new Color(Specular);
					return p;
				}

				public void Serialise(BinaryWriter bw)
				{
					bw.Write(Radius);
					bw.Write(Intensity);
					VectorWriter.Write4(bw, ref Ambient);
					VectorWriter.Write4(bw, ref Diffuse);
					VectorWriter.Write4(bw, ref Specular);
				}
			}

			public MiscType Type;
			public string Asset;
			public string Bone;
			private Transform transform;
			private LightInfo lightInfo;
			private SceneObjectController controller;

			private Attachment() { }

			/// <summary>
			/// Copies only type, asset and bone; transform, lightInfo and controller stay null.
			/// </summary>
			private Attachment(Attachment src)
			{
				this.Type = src.Type;
				this.Asset = src.Asset;
				this.Bone = src.Bone;
			}

			/// <summary>
			/// The layout is the type as an int, then the asset, then a presence flag before each
			/// of bone, transform and controller. Light data follows only for POINTLIGHT and has no
			/// flag of its own.
			/// </summary>
			public void Serialise(BinaryWriter bw)
			{
				bw.Write((int)Type);
				bw.Write(this.Asset);

				if (Bone != null)
				{
					bw.Write(true);
					bw.Write(this.Bone);
				}
				else bw.Write(false);

				if (transform != null)
				{
					bw.Write(true);
					transform.Serialise(bw);
				}
				else bw.Write(false);

				if (controller != null)
				{
					bw.Write(true);
					controller.Serialise(bw);
				}
				else bw.Write(false);

				// No flag precedes the light data, so a POINTLIGHT attachment must have lightInfo
				// set before it is written.
				if (this.Type == MiscType.POINTLIGHT)
				{
					lightInfo.Serialise(bw);
				}
			}

			/// <summary>
			/// Mirrors Serialise: each boolean says whether the optional part follows, and a false
			/// leaves that field null.
			/// </summary>
			public static Attachment DeSerialise(BinaryReader br)
			{
				Attachment att = new Attachment();
				att.Type = (Attachment.MiscType)br.ReadInt32();
				att.Asset = br.ReadString();

				if (br.ReadBoolean())
				{
					att.Bone = br.ReadString();
				}

				if (br.ReadBoolean())
				{
					att.transform = new Transform(br);
				}

				if (br.ReadBoolean())
				{
					att.controller = SceneObjectController.DeSerialise(br);
				}

				if (att.Type == MiscType.POINTLIGHT)
				{
					att.lightInfo = new LightInfo(br);
				}

				return att;
			}

			public override string ToString()
			{
				return Asset;
			}

			/// <summary>
			/// Builds the scene object for this attachment and gives it the stored controller and,
			/// if a transform was read, its placement. It attaches the object to the player's root
			/// when Bone is null, or to the named bone otherwise. It then registers the object with
			/// AddAttachment.
			/// </summary>
			public void Load(HB_Player player, string resourceGroup)
			{

				switch (this.Type)
				{
					case MiscType.ENTITY:
						Entity e = new Entity(ModelManager.LoadModel(Asset, ContentLoader.Instance, RenderWindow.GraphicsDevice, resourceGroup));
						e.SceneController = this.controller;

						if (transform != null)
						{
							e.Position = transform.Position;
							e.Rotation = transform.Rotation;
							e.Scale = transform.Scale;
						}

						if (this.Bone == null)
						{
							player.AttachChild(e);
						}
						else
						{
							player.AttachObjectToBone(e, this.Bone);
						}
						player.AddAttachment(new HB_Player.Attachment(e));

						break;
					case MiscType.PARTICLESYSTEM:
						// The particle system itself is not attached. Each of its emitters is
						// placed and attached, all sharing the same controller instance, and the
						// whole system is registered once.
						ParticleSystem ps = ParticleManager.LoadSystem_NEW(Asset, resourceGroup);
						foreach (ParticleEmitter em in ps.Emitters)
						{
							em.SceneController = this.controller;

							if (transform != null)
							{
								em.Position = transform.Position;
								em.Rotation = transform.Rotation;
								em.Scale = transform.Scale;
							}

							if (this.Bone == null)
							{
								player.AttachChild(em);
							}
							else
							{
								player.AttachObjectToBone(em, this.Bone);
							}
						}
						player.AddAttachment(new HB_Player.Attachment(ps));

						break;
					case MiscType.POINTLIGHT:
						// Point lights ignore any stored transform; only the root or bone
						// attachment places them.
						PointLight p = this.lightInfo.CreateLight();
						p.SceneController = this.controller;

						if (this.Bone == null)
						{
							player.AttachChild(p);
						}
						else
						{
							player.AttachObjectToBone(p, this.Bone);
						}

						player.AddAttachment(new HB_Player.Attachment(p));
						break;
					default:
						break;
				}
			}
		}

		public static string CharacterPath = "Content/Data/Chars/";
		/// <summary>
		/// Keyed by model file name; a position in each list is a color scheme id, matched against
		/// ColorSchemeId.
		/// </summary>
		private static Dictionary<string, List<ColorSet>> colorSchemes = new Dictionary<string, List<ColorSet>>();
		/// <summary>
		/// EntityName indexes this array by ControllerType cast to int, so the names must follow
		/// that enum's order.
		/// </summary>
		private static string[] controllerNames = new string[] { "PLAYER", "CPU", "NETPLAYER" };
		/// <summary>
		/// Filled by ParseCharacterIndices; the position of a file name in this list is its
		/// character index.
		/// </summary>
		private static List<String> characterIndexMap = new List<string>();
		/// <summary>
		/// fileAsset has no initialiser and stays null until it is set, unlike animationFile.
		/// </summary>
		private string fileAsset, animationFile = string.Empty;
		private string materialFile = string.Empty;
		private string modelFile;
		/// <summary>
		/// These are not read from the stream; DeSerialise derives them, and -1 means no match.
		/// </summary>
		private int weaponSet = -1, shoulderSet = -1;

		public int ControllerIndex = -1;
		public string Name = string.Empty;
		public int LeftWeapon = -1, RightWeapon = -1;
		public int LeftShoulderPad = -1, RightShoulderPad = -1;
		public int Helmet = -1;
		public int Accessory = -1;
		private List<Attachment> attachments;
		public ControllerType ControllerType = ControllerType.AI;
		public FightingStyleType FightingStyleType = FightingStyleType.CUSTOM;

		private string gamerTag = string.Empty;
		private Sex gender;
		public bool HasBandana = true;

		//Team/Heat
		public int Team = -1;
		public int NetworkID = -1;

		public int ColorSchemeId;

		public HB_PlayerBlueprint() { }

		/// <summary>
		/// Copies every field. The attachments list is new, but it holds the same Attachment
		/// objects as the original.
		/// </summary>
		public HB_PlayerBlueprint(HB_PlayerBlueprint original)
		{
			this.fileAsset = original.fileAsset;
			this.materialFile = original.materialFile;
			this.animationFile = original.animationFile;
			this.Accessory = original.Accessory;
			this.modelFile = original.modelFile;
			this.ControllerIndex = original.ControllerIndex;
			this.ControllerType = original.ControllerType;
			this.FightingStyleType = original.FightingStyleType;
			gamerTag = original.gamerTag;
			this.Helmet = original.Helmet;
			this.ShoulderSet = original.ShoulderSet;
			this.LeftShoulderPad = original.LeftShoulderPad;
			this.LeftWeapon = original.LeftWeapon;
			this.NetworkID = original.NetworkID;
			this.RightShoulderPad = original.RightShoulderPad;
			this.RightWeapon = original.RightWeapon;
			this.Team = original.Team;
			this.ColorSchemeId = original.ColorSchemeId;
			this.WeaponSet = original.WeaponSet;
			this.Name = original.Name;
			this.gender = original.gender;
			this.HasBandana = original.HasBandana;
			if (original.attachments != null)
			{
				attachments = new List<Attachment>();
				attachments.AddRange(original.attachments);
			}
		}

		/// <summary>
		/// Copies appearance and loadout only: ControllerIndex, ControllerType, gamerTag, Team and
		/// NetworkID keep their current values. When the original has no attachments, the existing
		/// list is kept rather than cleared.
		/// </summary>
		public void CopyFrom(HB_PlayerBlueprint original)
		{
			this.fileAsset = original.fileAsset;
			this.modelFile = original.modelFile;
			this.materialFile = original.materialFile;
			this.animationFile = original.animationFile;
			this.Accessory = original.Accessory;
			this.FightingStyleType = original.FightingStyleType;
			this.Helmet = original.Helmet;
			this.LeftShoulderPad = original.LeftShoulderPad;
			this.LeftWeapon = original.LeftWeapon;
			this.RightShoulderPad = original.RightShoulderPad;
			this.RightWeapon = original.RightWeapon;
			this.ColorSchemeId = original.ColorSchemeId;
			this.WeaponSet = original.WeaponSet;
			this.Name = original.Name;
			this.gender = original.gender;
			this.HasBandana = original.HasBandana;
			this.shoulderSet = original.shoulderSet;
			this.weaponSet = original.weaponSet;
			if (original.attachments != null)
			{
				attachments = new List<Attachment>();
				attachments.AddRange(original.attachments);
			}
		}

		public void LoadAllAttachments(HB_Player player, string resourceGroup)
		{
			if (this.attachments == null) return;
			foreach (Attachment a in this.attachments)
			{
				a.Load(player, resourceGroup);
			}
		}

		public Sex Gender
		{
			get
			{
				return gender;
			}
			set
			{
				this.gender = value;
			}
		}

		public int NumColorSchemes
		{
			get
			{
				// Returns 0 when the model has no entry in the shared table.
				if (!colorSchemes.ContainsKey(this.modelFile) || colorSchemes.Count <= 0) return 0;
				return colorSchemes[this.modelFile].Count;
			}
		}

		public static Dictionary<string, List<ColorSet>> ColorSchemes
		{
			get
			{
				return HB_PlayerBlueprint.colorSchemes;
			}
		}

		public string GamerTag
		{
			get
			{
				return gamerTag;
			}
			set
			{
				gamerTag = value;
			}
		}

		public string ModelFile
		{
			get
			{
				return modelFile;
			}
			set
			{
				modelFile = value;
			}
		}

		public string EntityName
		{
			get
			{
				// ControllerType's int value must be 0 to 2, or the array index throws.
				return controllerNames[(int)this.ControllerType];
			}
		}

		public string AnimationFile
		{
			get
			{
				return animationFile;
			}
			set
			{
				animationFile = value;
			}
		}

		public string FileAsset
		{
			get
			{
				return fileAsset;
			}
			set
			{
				this.fileAsset = value;
			}
		}

		public string MaterialFile
		{
			get
			{
				return materialFile;
			}
			set
			{
				materialFile = value;
			}
		}

		public int WeaponSet
		{
			get
			{
				return this.weaponSet;
			}
			set
			{
				weaponSet = value;
			}
		}

		public void AssignWeaponsFromSet()
		{
		}

		public int ShoulderSet
		{
			get
			{
				return this.shoulderSet;
			}
			set
			{
				shoulderSet = value;
			}
		}

		/// <summary>
		/// This field order is the stream format that DeSerialise reads back. Enums are narrowed to
		/// bytes. BinaryWriter.Write(string) throws on null, so every string field must be set
		/// first; fileAsset starts null. weaponSet and shoulderSet are not written.
		/// </summary>
		public void Serialise(BinaryWriter bw)
		{
			bw.Write(this.Name);
			bw.Write(this.modelFile);
			bw.Write(this.materialFile);
			bw.Write(this.animationFile);
			bw.Write((byte)this.FightingStyleType);
			bw.Write((byte)this.ControllerType);

			bw.Write(this.LeftWeapon);
			bw.Write(this.RightWeapon);
			bw.Write(this.LeftShoulderPad);
			bw.Write(this.RightShoulderPad);
			bw.Write(this.Helmet);
			bw.Write(this.Accessory);

			bw.Write(this.ControllerIndex);
			bw.Write(this.gamerTag);
			bw.Write(this.Team);
			bw.Write(this.NetworkID);
			bw.Write(this.ColorSchemeId);
			bw.Write(this.fileAsset);
			bw.Write((byte)this.gender);

			if (attachments != null)
			{
				bw.Write(true);
				bw.Write(attachments.Count);
				foreach (Attachment a in attachments)
				{
					a.Serialise(bw);
				}
				
			}
			else
			{
				bw.Write(false);
			}
		}

		public void DeSerialise(BinaryReader br)
		{
			this.Name = br.ReadString();
			this.modelFile = br.ReadString();
			this.materialFile = br.ReadString();
			this.animationFile = br.ReadString();
			this.FightingStyleType = (FightingStyleType)br.ReadByte();
			this.ControllerType = (ControllerType)br.ReadByte();

			this.LeftWeapon = br.ReadInt32();
			this.RightWeapon = br.ReadInt32();
			this.LeftShoulderPad = br.ReadInt32();
			this.RightShoulderPad = br.ReadInt32();
			this.Helmet = br.ReadInt32();
			this.Accessory = br.ReadInt32();

			this.ControllerIndex = br.ReadInt32();
			this.gamerTag = br.ReadString();
			this.Team = br.ReadInt32();
			this.NetworkID = br.ReadInt32();
			this.ColorSchemeId = br.ReadInt32();
			this.fileAsset = br.ReadString();
			this.gender = (Sex)br.ReadByte();

			// IndexOf compares with Equals, so the match depends on how HB_Item.ShoulderSet
			// defines equality; -1 means no set matched.
			this.shoulderSet = HB_Item.GetShoulderSets().IndexOf(new HB_Item.ShoulderSet(this.LeftShoulderPad, this.RightShoulderPad, this.Accessory));
			this.weaponSet = this.FindWeaponSet(this.FightingStyleType, this.LeftWeapon, this.RightWeapon);

			// A false flag leaves any earlier attachments list in place.
			bool attachmentsExist = br.ReadBoolean();
			if (attachmentsExist)
			{
				this.attachments = new List<Attachment>();
				int numAttachments = br.ReadInt32();
				for (int i = 0; i < numAttachments; i++)
				{
					this.attachments.Add(Attachment.DeSerialise(br));
				}
			}
		}

		private int FindWeaponSet(FightingStyleType fightingStyleType, int leftWeapon, int rightWeapon)
		{
			return -1;
		}

		/// <summary>
		/// Read in a color file into a series of colours
		/// </summary>
		/// <param name="resource"></param>
		internal static void ParseColorSchemes_NEW(string resource)
		{
			// For each model the stream holds the set count, then the model key, then that many
			// ColorSets; the count comes before the key. A key already in the table is replaced,
			// and other keys are kept.
			using (BinaryReader br = Belvavio.Engine.Resource.MasterModelFile.GetResource(resource))
			{
				int numSchemes = br.ReadInt32();

				for (int i = 0; i < numSchemes; i++)
				{
					//read
					int numSets = br.ReadInt32();
					string key = br.ReadString();
					colorSchemes[key] = new List<ColorSet>(numSets);

					for (int j = 0; j < numSets; j++)
					{
						ColorSet cs = new ColorSet();
						cs.DeSerialise(br);
						colorSchemes[key].Add(cs);
					}
				}
			}
		}

		/// <summary>
		/// Read in a color file into a series of colours
		/// </summary>
		/// <param name="filename"></param>
		public static void ParseColorSchemes(string filename)
		{
			// Reads the whole file into memory, then parses it with the same layout as
			// ParseColorSchemes_NEW.
			FileStream fst = File.OpenRead(filename);
			int size = (int)fst.Length;
			byte[] data = new byte[size];
			fst.Read(data, 0, size);
			fst.Close();
			MemoryStream ms = new MemoryStream(data, false);
			BinaryReader br = new BinaryReader(ms);

			int numSchemes = br.ReadInt32();

			for (int i = 0; i < numSchemes; i++)
			{
				//read
				int numSets = br.ReadInt32();
				string key = br.ReadString();
				colorSchemes[key] = new List<ColorSet>(numSets);

				for (int j = 0; j < numSets; j++)
				{
					ColorSet cs = new ColorSet();
					cs.DeSerialise(br);
					colorSchemes[key].Add(cs);
				}
			}
		}

		public static void SerialiseColorSchemes(string filename)
		{
			// FileMode.Create truncates any existing file; the layout written is the one both
			// parse methods read.
			FileStream fst = File.Open(filename, FileMode.Create);
			BinaryWriter bw = new BinaryWriter(fst);
			//write number of schemes
			bw.Write(colorSchemes.Count);
			foreach (KeyValuePair<string, List<ColorSet>> kvp in colorSchemes)
			{
				//write number of color sets
				bw.Write(kvp.Value.Count);
				//write key
				bw.Write(kvp.Key);
				foreach (ColorSet cs in kvp.Value)
				{
					cs.Serialise(bw);
				}
			}
			fst.Close();
		}

		public string GetMaterialAsset()
		{
			// Uses the body scheme's texture only when the model has a ColorSet at ColorSchemeId.
			// For example, with three sets, ids 0 to 2 use the scheme's texture, while 3 or -1
			// fall back to MaterialFile.
			if (ColorSchemes.ContainsKey(modelFile) && this.ColorSchemeId >= 0 && colorSchemes[modelFile].Count > this.ColorSchemeId)
				return colorSchemes[modelFile][this.ColorSchemeId].BodyScheme.TextureAsset;
			return this.MaterialFile;
		}

		/// <summary>
		/// Reads in a new type of blueprint or character preset.
		/// </summary>
		/// <param name="resource"></param>
		/// <returns></returns>
		public static HB_PlayerBlueprint DeSerialise_NEW(string resource)
		{
			using (BinaryReader br = Belvavio.Engine.Resource.MasterModelFile.GetResource(resource))
			{
				HB_PlayerBlueprint bp = new HB_PlayerBlueprint();
				bp.DeSerialise(br);
				// Set after DeSerialise, so the resource name replaces the fileAsset value read
				// from the stream.
				bp.FileAsset = resource;
				return bp;
			}
		}

		/// <summary>
		/// Reads in a new type of blueprint or character preset.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static HB_PlayerBlueprint DeSerialise(string filename)
		{
			FileStream fst = File.OpenRead(filename);
			BinaryReader br = new BinaryReader(fst);
			HB_PlayerBlueprint bp = new HB_PlayerBlueprint();
			bp.DeSerialise(br);
			// Only the file name, without its directory, is kept.
			bp.FileAsset = Path.GetFileName(filename);
			fst.Close();
			return bp;
		}

		/// <summary>
		/// The resource argument is not read. The index map comes from the order of these Add
		/// calls, and a second call appends a second copy; callers only call it while the map is
		/// empty.
		/// </summary>
		public static void ParseCharacterIndices(string resource)
		{
			characterIndexMap.Add("m_ant.model");
			characterIndexMap.Add("f_plate.model");
			characterIndexMap.Add("m_birdie.model");
			characterIndexMap.Add("m_sharky.model");
			characterIndexMap.Add("f_reddemon.model");
			characterIndexMap.Add("f_amazon.model");
			characterIndexMap.Add("m_fishy.model");
			characterIndexMap.Add("f_pixie.model");
			characterIndexMap.Add("m_elephant.model");
			characterIndexMap.Add("f_scuba.model");
			characterIndexMap.Add("f_money.model");
			characterIndexMap.Add("m_darko.model");

			characterIndexMap.Add("e_rf_stormcaller.model");
			characterIndexMap.Add("e_hs_highlander.model");
			characterIndexMap.Add("e_ds_reanimator.model");
			characterIndexMap.Add("e_ch_cavelord.model");
			characterIndexMap.Add("e_arena_mentor.model");

			
		}

		public int CharacterIndex()
		{
			if (characterIndexMap.Count == 0) ParseCharacterIndices(null);
			// Returns -1 when modelFile is not in the map.
			return characterIndexMap.IndexOf(this.modelFile);
		}

		public string CharacterModel(int index)
		{
			if (characterIndexMap.Count == 0) ParseCharacterIndices(null);
			// index must be within the map, or the indexer throws ArgumentOutOfRangeException.
			return characterIndexMap[index];
		}

		public static int GetModelIndexFromFile(string filename)
		{
			if (characterIndexMap.Count == 0) ParseCharacterIndices(null);
			for (int i = 0; i < characterIndexMap.Count; i++)
			{
				// Linear search with ordinal string equality.
				if (characterIndexMap[i] == filename) return i;
			}
			return -1;
		}

		public static string GetModelFileFromIndex(int id)
		{
			if (characterIndexMap.Count == 0) ParseCharacterIndices(null);
			return characterIndexMap[id];
		}

		public static string GetRandomCharacter()
		{
			return GetIndexedCharacter(Rand.Range(0, 11));
		}

		internal static string GetIndexedCharacter(int i)
		{
			// i is narrowed to a byte before the enum cast. A value without a case calls
			// Trace.Assert(false) and returns an empty string.
			switch ((CharacterType)(byte)i)
			{
				case CharacterType.AMAZON:
					return "amazon.char";
				case CharacterType.ANT:
					return "ant.char";
				case CharacterType.BIRDIE:
					return "birdie.char";
				case CharacterType.DARKO:
					return "darko.char";
				case CharacterType.ELEPHANT:
					return "elephant.char";
				case CharacterType.FISHY:
					return "fishy.char";
				case CharacterType.MONEY:
					return "money.char";
				case CharacterType.PIXIE:
					return "pixie.char";
				case CharacterType.PLATE:
					return "plate.char";
				case CharacterType.REDDEMON:
					return "reddemon.char";
				case CharacterType.SCUBA:
					return "scuba.char";
				case CharacterType.SHARKY:
					return "sharky.char";
				default:
					System.Diagnostics.Trace.Assert(false);
					return string.Empty;
			}
		}

		public string GetFightingStyleName(FightingStyleType type)
		{
			// Styles without a case here, such as CUSTOM, return null.
			switch (type)
			{
				case FightingStyleType.DUAL_WIELD:
					return "dw.fs";
				case FightingStyleType.MACE:
					return "mace.fs";
				case FightingStyleType.SPEAR:
					return "spear.fs";
				case FightingStyleType.SHIELD:
					return "shield.fs";
				default:
					return null;
			}
		}

		/// <summary>
		/// Note: This function is unsafe! Don't call outside of constructor!
		/// </summary>
		public void GetAttachments(List<Attachment> attachments)
		{
			// Appends to the caller's list rather than replacing it, and adds nothing when this
			// blueprint has no attachments.
			if (this.attachments == null) return;
			attachments.AddRange(this.attachments);
		}
	}
}

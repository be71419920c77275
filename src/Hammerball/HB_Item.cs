/*
 * Keeps static, process-wide tables that describe equippable items, and turns them into entities
 * attached to players. ParseItemFile or ParseItemFile_NEW loads the per-slot item lists and the
 * shoulder sets, and CreateItemFile writes them back. ParseItemDataFile or ParseItemDataFile_NEW
 * loads the per-binding bone names and transforms, and CreateItemDataFile writes them back; each
 * writer emits the layout its reader expects. An HB_Item instance builds an ItemBinding from its
 * owner's model file, asset and slot, and uses it as the key into those tables both in its
 * constructor and again in OnEquip. GetItems, GetItem, AddItem and Remove need itemTable filled by
 * an item-file parser first, or the slot lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Belvavio.Engine.Graphics;
using Belvavio.Engine;
using Belvavio.Engine.Resource;
using Belvavio.Engine.Util;
using Microsoft.Xna.Framework;

namespace Belvavio.Hammerball
{
    public class HB_Item : Entity
    {
        public enum EqType
        {
            LEFT_SHOULDER_PAD,
            RIGHT_SHOULDER_PAD,
            HELMET,
            ACCESSORY,

            COUNT
        }

        /// <summary>
        /// Three integer values grouped as one shoulder set, stored in shoulderSets and serialized
        /// as three Int32s in Left, Right, Accessory order.
        /// </summary>
        public struct ShoulderSet
        {
            public int Left;
            public int Right;
            public int Accessory;

            public ShoulderSet(int left, int right, int accessory)
            {
                Left = left;
                Right = right;
                Accessory = accessory;
            }

            /// <summary>
            /// Equal only when all three fields match; the direct cast means the argument must be a
            /// ShoulderSet.
            /// </summary>
            public override bool Equals(object obj)
            {
                ShoulderSet set = (ShoulderSet)obj;

                return set.Left == Left && set.Right == Right && set.Accessory == Accessory;
            }

            /// <summary>
            /// Sums the field hashes, so (1, 2, 3) and (3, 2, 1) share a hash code while Equals
            /// still tells them apart.
            /// </summary>
            public override int GetHashCode()
            {
                return Left.GetHashCode() + Right.GetHashCode() + Accessory.GetHashCode();
            }
        }

        /// <summary>
        /// Shared by all items, and replaced wholesale whenever an item file is parsed, since both
        /// parsers clear it before reading.
        /// </summary>
        private static List<ShoulderSet> shoulderSets = new List<ShoulderSet>();

        /// <summary>
        /// Per-binding scale, offset and rotation, applied to an item entity when it is created or
        /// equipped.
        /// </summary>
        private static Dictionary<ItemBinding, ItemInfo> itemInfoTable = new Dictionary<ItemBinding, ItemInfo>();
        /// <summary>
        /// Per-binding bone names, one per bone index up to HB_PlayerModel.BONE_LENGTH; items that
        /// find their binding here hold the stored array itself, so later edits to an entry show up
        /// in them.
        /// </summary>
        private static Dictionary<ItemBinding, string[]> itemBoneTable = new Dictionary<ItemBinding, string[]>();
        /// <summary>
        /// Maps a slot index to the bindings available in that slot; only the item-file parsers
        /// fill it, creating a list for every slot below ItemSlot.COUNT.
        /// </summary>
        private static Dictionary<int, List<ItemBinding>> itemTable = new Dictionary<int, List<ItemBinding>>();

        private struct ItemInfo
        {
            public float Scale;
            public Vector3 Offset;
            public Quaternion Rotation;
            public ItemInfo(float s, Vector3 o, Quaternion r)
            {
                Scale = s;
                Offset = o;
                Rotation = r;
            }
        }
        /// <summary>
        /// Identifies an item by asset, owner model file and slot; value equality lets a freshly
        /// built binding find entries stored in the dictionaries under another instance.
        /// </summary>
        public class ItemBinding
        {
            public string ModelFile;
            public string Asset;
            public ItemSlot Slot;
            public ItemBinding(string ownerAsset, string asset, ItemSlot slot)
            {
                // Keeps only the bare file name plus a .model extension, so "actors/knight.xml"
                // becomes "knight.model"; passing "knight.model" back in yields the same value,
                // which is how stored model files round-trip through the parsers.
                ModelFile = Path.GetFileNameWithoutExtension(ownerAsset) + ".model";
                Asset = asset;
                Slot = slot;
            }
            public override string ToString()
            {
                return Asset;
            }

            public string Name
            {
                get
                {
                    return Slot.ToString() + ":" + Asset + ":" + ModelFile;
                }
            }

            public override bool Equals(object obj)
            {
                ItemBinding item = obj as ItemBinding;

                if (item == null)
                    return false;

                return item.Asset == Asset && item.ModelFile == ModelFile && item.Slot == Slot;
            }

            public override int GetHashCode()
            {
                // Hashes ModelFile and Asset directly, so a binding with a null Asset cannot be
                // hashed; the constructor's null checks on Asset keep such a binding out of its
                // lookups.
                return ModelFile.GetHashCode() + Asset.GetHashCode() + Slot.GetHashCode();
            }
        }

        /// <summary>
        /// Returns the live list, so changes made through it change itemTable directly.
        /// </summary>
        public static List<ItemBinding> GetItems(ItemSlot type)
        {
            return itemTable[(int)type];
        }
        /// <summary>
        /// Every branch stores the same new value, so the call either inserts the entry or
        /// overwrites the existing one.
        /// </summary>
        public static void SetItemInfo(ItemBinding binding, float scale, Vector3 offset, Quaternion rotation)
        {
            if (itemInfoTable.ContainsKey(binding))
            {
                if (itemInfoTable.ContainsKey(binding))
                    itemInfoTable[binding] = new ItemInfo(scale, offset, rotation);
                else
                    itemInfoTable[binding] = new ItemInfo(scale, offset, rotation);
            }
            else
                itemInfoTable[binding] = new ItemInfo(scale, offset, rotation);
        }
        /// <summary>
        /// The first call for a binding seeds a full array with the default bone names, then
        /// overrides the itemSlot index; later calls change only that index. Any index without a
        /// default stays null. Items already holding the array see the change.
        /// </summary>
        public static void SetAttatchBone(ItemBinding binding, int itemSlot, string boneName)
        {
            if (!itemBoneTable.ContainsKey(binding))
            {
                itemBoneTable[binding] = new string[(int)HB_PlayerModel.BONE_LENGTH];
                itemBoneTable[binding][(int)HB_PlayerModel.BONE_LEFT_WEAPON_ATTACH] = "l_weapon_rotate";
                itemBoneTable[binding][(int)HB_PlayerModel.BONE_RIGHT_WEAPON_ATTACH] = "r_weapon_rotate";
                itemBoneTable[binding][(int)HB_PlayerModel.BONE_LEFT_SHOULDER] = "l_collar";
                itemBoneTable[binding][(int)HB_PlayerModel.BONE_RIGHT_SHOULDER] = "r_collar";
                itemBoneTable[binding][(int)HB_PlayerModel.BONE_HEAD] = "head";
                itemBoneTable[binding][(int)HB_PlayerModel.BONE_ROOT] = "spine";
                itemBoneTable[binding][itemSlot] = boneName;
            }
            else
                itemBoneTable[binding][itemSlot] = boneName;
        }
        /// <summary>
        /// id is a position in the slot's list, so the same id refers to a different binding after
        /// a Remove before it.
        /// </summary>
        public static ItemBinding GetItem(ItemSlot slot, int id)
        {
            return itemTable[(int)slot][id];
        }
        public static void AddItem(ItemSlot slot, ItemBinding item)
        {
            itemTable[(int)slot].Add(item);
        }
        /// <summary>
        /// List.Remove drops the first binding equal to the one at id, which is that entry unless
        /// an equal binding sits earlier in the list; later entries then shift down one index.
        /// </summary>
        public static void Remove(ItemSlot slot, int id)
        {
            ItemBinding item = itemTable[(int)slot][id];
            itemTable[(int)slot].Remove(item);
        }

        /// <summary>
        /// Drops both the transform and bone entries; items that already took this binding's bone
        /// array keep it.
        /// </summary>
        public static void ClearItemInfo(ItemBinding item)
        {
            if (itemInfoTable.ContainsKey(item))
                itemInfoTable.Remove(item);

            if (itemBoneTable.ContainsKey(item))
                itemBoneTable.Remove(item);
        }

        /// <summary>
        /// Starts at ItemSlot.COUNT, a value none of the parsers use as a slot, until the full
        /// constructor or OnEquip sets it.
        /// </summary>
        protected ItemSlot mySlot = ItemSlot.COUNT;
        public ItemSlot MySlot
        {
            get
            {
                return mySlot;
            }
            set
            {
                mySlot = value;
            }
        }

        private ItemBinding itemBinding;
        public ItemBinding Binding
        {
            get
            {
                return itemBinding;
            }
            set
            {
                itemBinding = value;
            }
        }

        /// <summary>
        /// Either the shared array from itemBoneTable or a default array built by the constructor
        /// or OnEquip.
        /// </summary>
        protected string[] bones;
        public string[] Bone
        {
            get
            {
                return bones;
            }
        }
        private HB_Player owner;
        public HB_Player Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }

        /// <summary>
        /// Leaves binding, owner and bones unset; Binding must be assigned before OnEquip, whose
        /// table lookups use it as a key.
        /// </summary>
        public HB_Item(string name, ModelInstance model)
            : base(model)
        {

        }

        public HB_Item(string asset, HB_PlayerBlueprint bluePrint, ItemSlot defaultSlot, ModelInstance model, HB_Player owner)
            : base(model)
        {
            // Keys the item by the blueprint's model file, so the same asset in the same slot on
            // two different player models maps to different table entries.
            ItemBinding bind = new ItemBinding(bluePrint.ModelFile, asset, defaultSlot);
            itemBinding = bind;
            this.owner = owner;
            mySlot = defaultSlot;

            // The Asset check keeps a null asset from being hashed. Without a stored entry, the
            // item gets the same six default bone names that SetAttatchBone seeds.
            if ((bind.Asset != null) && itemBoneTable.ContainsKey(bind))
                bones = itemBoneTable[bind];
            else
            {
                bones = new string[(int)HB_PlayerModel.BONE_LENGTH];
                bones[(int)HB_PlayerModel.BONE_LEFT_WEAPON_ATTACH] = "l_weapon_rotate";
                bones[(int)HB_PlayerModel.BONE_RIGHT_WEAPON_ATTACH] = "r_weapon_rotate";
                bones[(int)HB_PlayerModel.BONE_LEFT_SHOULDER] = "l_collar";
                bones[(int)HB_PlayerModel.BONE_RIGHT_SHOULDER] = "r_collar";
                bones[(int)HB_PlayerModel.BONE_HEAD] = "head";
                bones[(int)HB_PlayerModel.BONE_ROOT] = "spine";
            }

            // Only a stored entry changes the transform; scale is applied uniformly, so a stored
            // 1.5 gives (1.5, 1.5, 1.5).
            if ((bind.Asset != null) && itemInfoTable.ContainsKey(bind))
            {
                Position = itemInfoTable[bind].Offset;
                Rotation = itemInfoTable[bind].Rotation;
                Scale = new Vector3(itemInfoTable[bind].Scale, itemInfoTable[bind].Scale, itemInfoTable[bind].Scale);
            }
        }

        /// <summary>
        /// Reads the whole file into memory, then decodes two sections in CreateItemDataFile's
        /// layout. First comes a count and that many records of asset, model file, slot and
        /// BONE_LENGTH bone names. Then comes a count and that many records of asset, model file,
        /// slot, scale, offset and rotation. Bone records overwrite existing entries, while
        /// transform records use Add and throw on a binding already present, including one left by
        /// an earlier parse.
        /// </summary>
        public static void ParseItemDataFile(string filename)
        {
            FileStream fs = File.OpenRead(filename);
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, data.Length);
            fs.Close();

            MemoryStream stream = new MemoryStream(data, false);
            BinaryReader reader = new BinaryReader(stream);

            int length = reader.ReadInt32();

            for (int i = 0; i < length; i++)
            {
                string asset = reader.ReadString();
                string owner = reader.ReadString();
                ItemSlot slot = (ItemSlot)reader.ReadInt32();

                ItemBinding bind = new ItemBinding(owner, asset, slot);
                string[] bones = new string[(int)HB_PlayerModel.BONE_LENGTH];

                for (int j = 0; j < (int)HB_PlayerModel.BONE_LENGTH; j++)
                    bones[j] = reader.ReadString();

                itemBoneTable[bind] = bones;
            }

            length = reader.ReadInt32();

            for (int i = 0; i < length; i++)
            {
                string asset = reader.ReadString();
                string owner = reader.ReadString();
                ItemSlot slot = (ItemSlot)reader.ReadInt32();

                ItemBinding bind = new ItemBinding(owner, asset, slot);
                ItemInfo info = new ItemInfo();
                info.Scale = reader.ReadSingle();
                VectorReader.Read3(reader, ref info.Offset);
                QuaternionReader.Read(reader, ref info.Rotation);
                itemInfoTable.Add(bind, info);
            }

            stream.Close();
        }

        /// <summary>
        /// Same two-section layout as ParseItemDataFile, read from a resource supplied by
        /// MasterModelFile; the using block disposes the reader even when a read throws.
        /// </summary>
        internal static void ParseItemDataFile_NEW(string resource)
        {
            using (BinaryReader reader = MasterModelFile.GetResource(resource))
            {
                int length = reader.ReadInt32();

                for (int i = 0; i < length; i++)
                {
                    string asset = reader.ReadString();
                    string owner = reader.ReadString();
                    ItemSlot slot = (ItemSlot)reader.ReadInt32();

                    ItemBinding bind = new ItemBinding(owner, asset, slot);
                    string[] bones = new string[(int)HB_PlayerModel.BONE_LENGTH];

                    for (int j = 0; j < (int)HB_PlayerModel.BONE_LENGTH; j++)
                        bones[j] = reader.ReadString();

                    itemBoneTable[bind] = bones;
                }

                length = reader.ReadInt32();

                for (int i = 0; i < length; i++)
                {
                    string asset = reader.ReadString();
                    string owner = reader.ReadString();
                    ItemSlot slot = (ItemSlot)reader.ReadInt32();

                    ItemBinding bind = new ItemBinding(owner, asset, slot);
                    ItemInfo info = new ItemInfo();
                    info.Scale = reader.ReadSingle();
                    VectorReader.Read3(reader, ref info.Offset);
                    QuaternionReader.Read(reader, ref info.Rotation);
                    itemInfoTable.Add(bind, info);
                }
            }
        }

        /// <summary>
        /// Replaces itemTable with an empty list for every slot before reading, so slots the file
        /// lists nothing for still exist for GetItems and AddItem. For each slot in enum order the
        /// file holds a count followed by asset and model-file pairs, then a count of shoulder sets
        /// stored as three Int32s each. The slot itself is never stored, only implied by position.
        /// </summary>
        public static void ParseItemFile(string filename)
        {
            for (int i = 0; i < (int)ItemSlot.COUNT; i++)
                itemTable[i] = new List<ItemBinding>();

            FileStream fs = File.OpenRead(filename);
            BinaryReader reader = new BinaryReader(fs);

            for (int i = 0; i < (int)ItemSlot.COUNT; i++)
            {
                int assetLength = reader.ReadInt32();
                for (int j = 0; j < assetLength; j++)
                {
                    string asset = reader.ReadString();
                    string owner = reader.ReadString();

                    itemTable[i].Add(new ItemBinding(owner, asset, (ItemSlot)i));
                }
            }

            int count = reader.ReadInt32();
            shoulderSets.Clear();
            for (int i = 0; i < count; i++)
            {
                // C# evaluates arguments left to right, so the three reads land in Left, Right and
                // Accessory in the order CreateItemFile writes them.
                shoulderSets.Add(new ShoulderSet(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()));
            }

            reader.Close();
        }

        /// <summary>
        /// Same layout as ParseItemFile, but each slot's list is created as it is read, sized to
        /// the stored count; a read failure partway leaves earlier slots replaced and later ones as
        /// they were.
        /// </summary>
        public static void ParseItemFile_NEW(string resource)
        {
            using (BinaryReader reader = MasterModelFile.GetResource(resource))
            {
                for (int i = 0; i < (int)ItemSlot.COUNT; i++)
                {
                    int assetLength = reader.ReadInt32();
                    itemTable[i] = new List<ItemBinding>(assetLength);

                    for (int j = 0; j < assetLength; j++)
                    {
                        string asset = reader.ReadString();
                        string owner = reader.ReadString();

                        itemTable[i].Add(new ItemBinding(owner, asset, (ItemSlot)i));
                    }
                }
                int count = reader.ReadInt32();
                shoulderSets.Clear();

                for (int i = 0; i < count; i++)
                {
                    shoulderSets.Add(new ShoulderSet(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()));
                }
            }
        }

        /// <summary>
        /// Writes the layout ParseItemFile reads. A slot missing from itemTable is written as a
        /// zero count, so the reader still finds one count per slot. ModelFile goes where the
        /// reader expects the owner string.
        /// </summary>
        public static void CreateItemFile(string filename)
        {
            FileStream fs = File.Create(filename);
            BinaryWriter writer = new BinaryWriter(fs);


            for (int i = 0; i < (int)ItemSlot.COUNT; ++i)
            {
                if (!itemTable.ContainsKey(i))
                    writer.Write(0);
                else
                {
                    writer.Write(itemTable[i].Count);
                    for (int j = 0; j < itemTable[i].Count; ++j)
                    {
                        writer.Write(itemTable[i][j].Asset);
                        writer.Write(itemTable[i][j].ModelFile);
                    }
                }
            }

            writer.Write(shoulderSets.Count);
            foreach (HB_Item.ShoulderSet set in shoulderSets)
            {
                writer.Write(set.Left);
                writer.Write(set.Right);
                writer.Write(set.Accessory);
            }

            writer.Close();
        }

        /// <summary>
        /// Writes both tables in the order the data-file parsers read them; each bone array is
        /// written element by element, so its length must equal BONE_LENGTH for the file to read
        /// back.
        /// </summary>
        public static void CreateItemDataFile(string filename)
        {
            FileStream fs = File.Create(filename);
            BinaryWriter writer = new BinaryWriter(fs);

            writer.Write(itemBoneTable.Count);
            foreach (KeyValuePair<ItemBinding, string[]> pair in itemBoneTable)
            {
                writer.Write(pair.Key.Asset);
                writer.Write(pair.Key.ModelFile);
                writer.Write((int)pair.Key.Slot);

                foreach (string s in pair.Value)
                    writer.Write(s);
            }

            writer.Write(itemInfoTable.Count);
            foreach (KeyValuePair<ItemBinding, ItemInfo> pair in itemInfoTable)
            {
                writer.Write(pair.Key.Asset);
                writer.Write(pair.Key.ModelFile);
                writer.Write((int)pair.Key.Slot);

                writer.Write(pair.Value.Scale);
                Vector3 offset = pair.Value.Offset;
                Quaternion rotation = pair.Value.Rotation;
                VectorWriter.Write3(writer, ref offset);
                QuaternionWriter.Write(writer, ref rotation);
            }

            writer.Close();
        }

        /// <summary>
        /// Rebinds the item to player and slot and reloads bones and transform for the current
        /// Binding; the slot argument does not change the binding key. Without a bone entry,
        /// position and rotation are reset, and a transform entry, checked afterwards, overrides
        /// them and also sets scale.
        /// </summary>
        internal void OnEquip(HB_Player player, ItemSlot slot)
        {
            owner = player;
            mySlot = slot;

            HB_PlayerBlueprint bp = player.Blueprint;

            if (itemBoneTable.ContainsKey(itemBinding))
                bones = itemBoneTable[itemBinding];
            else
            {
                bones = new string[(int)HB_PlayerModel.BONE_LENGTH];
                bones[(int)HB_PlayerModel.BONE_LEFT_WEAPON_ATTACH] = "l_weapon_rotate";
                bones[(int)HB_PlayerModel.BONE_RIGHT_WEAPON_ATTACH] = "r_weapon_rotate";
                bones[(int)HB_PlayerModel.BONE_LEFT_SHOULDER] = "l_collar";
                bones[(int)HB_PlayerModel.BONE_RIGHT_SHOULDER] = "r_collar";
                bones[(int)HB_PlayerModel.BONE_HEAD] = "head";
                bones[(int)HB_PlayerModel.BONE_ROOT] = "spine";

                // Scale is not reset here, so an item with neither entry keeps whatever scale it
                // had.
                Position = Vector3.Zero;
                Rotation = Quaternion.Identity;
            }

            if (itemInfoTable.ContainsKey(itemBinding))
            {
                ItemInfo info = itemInfoTable[itemBinding];
                Position = info.Offset;
                Rotation = info.Rotation;
                Scale = new Vector3(info.Scale, info.Scale, info.Scale);
            }

        }

        /// <summary>
        /// id is a list index; ShoulderSet is a struct, so the caller gets a copy and must pass
        /// changes back through SetShoulderSet.
        /// </summary>
        public static ShoulderSet GetShoulderSet(int id)
        {
            return shoulderSets[id];
        }
        public static void SetShoulderSet(int id, ShoulderSet set)
        {
            shoulderSets[id] = set;
        }
        public static void AddShoulderSet(int left, int right, int accessory)
        {
            shoulderSets.Add(new ShoulderSet(left, right, accessory));
        }
        /// <summary>
        /// Later sets move down one index.
        /// </summary>
        public static void RemoveShoulderSet(int id)
        {
            shoulderSets.RemoveAt(id);
        }

        /// <summary>
        /// Returns the live list, so edits through it change what CreateItemFile writes.
        /// </summary>
        public static List<ShoulderSet> GetShoulderSets()
        {
            return shoulderSets;
        }
    }
}

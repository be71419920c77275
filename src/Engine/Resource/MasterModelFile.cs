/*
 * Packs many content files into one archive and serves them from memory by name. Build reads each
 * input file, tags it with a resource type taken from its extension, and writes a count, a header
 * length, one index entry per file, then all file bytes back to back. Read parses that index into
 * a name-keyed table and loads the data block into one shared byte array, and the lookup methods
 * hand out readers positioned at a resource's start. Read must run before any lookup, since the
 * index table is not created until then.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Belvavio.Engine.Resource {
    public static class MasterModelFile {
        private static bool isLoaded;
        public static bool IsLoaded {
            get {
                return isLoaded;
            }
        }

        public struct Resource {
            public ContentResourceType ResourceType;
            /// <summary>
            /// Byte position within the data block, not within the archive file; Length is the
            /// resource's byte count.
            /// </summary>
            public long Offset;
            public long Length;
            public string Path;

            public Resource(ContentResourceType type, long offset, long length, string path) {
                this.ResourceType = type;
                this.Offset = offset;
                this.Length = length;
                this.Path = path;
            }
        }

        private static byte[] data;
        private static Dictionary<string, Resource> indexTable;
        /// <summary>
        /// The reader spans the whole data array from the resource's offset, so it does not stop at
        /// the resource's end; callers need Length from GetResourceInfo to know where to stop. An
        /// unknown name returns null.
        /// </summary>
        public static BinaryReader GetResource(string resource) {
            if (indexTable.ContainsKey(resource)) {
                Resource r = indexTable[resource];
                MemoryStream ms = new MemoryStream(data);
                ms.Seek(r.Offset, SeekOrigin.Begin);
                BinaryReader br = new BinaryReader(ms);
                return br;
            }
            return null;
        }

        /// <summary>
        /// Behaves like GetResource, returning null for an unknown name.
        /// </summary>
        public static BinaryReader TryGetResource(string resource) {
            if (indexTable.ContainsKey(resource)) {
                Resource r = indexTable[resource];
                MemoryStream ms = new MemoryStream(data);
                ms.Seek(r.Offset, SeekOrigin.Begin);
                BinaryReader br = new BinaryReader(ms);
                return br;
            } else {
                return null;
            }
        }

        public static Resource GetResourceInfo(string resource) {
            if (indexTable.ContainsKey(resource)) {
                return indexTable[resource];
            }
            // An unknown name yields a default Resource with zero offset and length and a null
            // path.
            return new Resource();
        }

        public static List<string> GetAllResources(ContentResourceType resourceType) {
            List<string> resources = new List<string>();

            foreach (KeyValuePair<string, Resource> pair in indexTable) {
                if (pair.Value.ResourceType == resourceType) {
                    // Keys are file names without their directory, as Build writes them.
                    resources.Add(pair.Key);
                }
            }
            return resources;
        }

        /// <summary>
        /// Gets a list of all available asset objects.
        /// Note that the paths are those on the machine the model file
        /// was built on.
        /// </summary>
        /// <param name="resourceType">Type of resource to find</param>
        /// <returns>Returns a List of paths</returns>
        public static List<string> GetAllPaths(ContentResourceType resourceType) {
            List<string> paths = new List<string>();

            foreach (KeyValuePair<string, Resource> pair in indexTable) {
                if (pair.Value.ResourceType == resourceType) {
                    paths.Add(pair.Value.Path);
                }
            }
            return paths;
        }

        public static void Build(List<string> files, string output) {

            List<byte[]> file_compiled_list = new List<byte[]>();
            List<ContentResourceType> file_types_list = new List<ContentResourceType>();
            List<string> file_paths_list = new List<string>();

            foreach (string f in files) {
                ContentResourceType t = ContentResourceType.UNKNOWN;
                string ext = Path.GetExtension(f);

                // string.Compare is case-sensitive, so ".MESH" stays UNKNOWN; files with unmatched
                // extensions are still packed, typed UNKNOWN.
                if (string.Compare(ext, ".bin") == 0) {
                    t = ContentResourceType.BIN;
                } else if (string.Compare(ext, ".mesh") == 0) {
                    t = ContentResourceType.MESH;
                } else if (string.Compare(ext, ".anim") == 0) {
                    t = ContentResourceType.ANIM;
                } else if (string.Compare(ext, ".bones") == 0) {
                    t = ContentResourceType.BONE;
                } else if (string.Compare(ext, ".material") == 0) {
                    t = ContentResourceType.MATERIAL;
                } else if (string.Compare(ext, ".collision") == 0) {
                    t = ContentResourceType.COLLISION;
                } else if (string.Compare(ext, ".ps") == 0) {
                    t = ContentResourceType.PARTICLE_SYSTEM;
                } else if (string.Compare(ext, ".gui") == 0) {
                    t = ContentResourceType.GUI_SCREEN;
                } else if (string.Compare(ext, ".lvl") == 0) {
                    t = ContentResourceType.LEVEL;
                } else if (string.Compare(ext, ".fs") == 0) {
                    t = ContentResourceType.FIGHTING_STYLE;
                } else if (string.Compare(ext, ".wdb") == 0) {
                    t = ContentResourceType.WEAPON_DB;
                } else if (string.Compare(ext, ".idb") == 0) {
                    t = ContentResourceType.ITEM_DB;
                } else if (string.Compare(ext, ".dat") == 0) {
                    t = ContentResourceType.DATA;
                } else if (string.Compare(ext, ".char") == 0) {
                    t = ContentResourceType.CHARACTER_TEMPLATE;
                } else if (string.Compare(ext, ".critter") == 0) {
                    t = ContentResourceType.CREATURE;
                } else if (string.Compare(ext, ".sfx") == 0) {
                    t = ContentResourceType.SFX;
                } else if (string.Compare(ext, ".dwave") == 0) {
                    t = ContentResourceType.DYNAMIC_WAVE;
                }

                // All inputs are held in memory until the archive is written.
                FileStream fileIn = File.OpenRead(f);
                byte[] buffile = new byte[fileIn.Length];
                BinaryReader brIn = new BinaryReader(fileIn);
                brIn.Read(buffile, 0, buffile.Length);
                brIn.Close();

                file_compiled_list.Add(buffile);
                file_types_list.Add(t);
                file_paths_list.Add(f);
            }

            MemoryStream header = new MemoryStream();
            MemoryStream data = new MemoryStream();

            BinaryWriter bwHeader = new BinaryWriter(header);
            BinaryWriter bwData = new BinaryWriter(data);

            for (int i = 0; i < file_compiled_list.Count; i++) {
                // The index key is only the file name, so two inputs with the same name in
                // different folders give duplicate keys, and Read's Dictionary.Add throws on them.
                bwHeader.Write(System.IO.Path.GetFileName(file_paths_list[i]));
                bwHeader.Write(file_paths_list[i]);
                bwHeader.Write((int)file_types_list[i]);
                // The data stream's current length is this file's offset within the data block:
                // files of 100 and 40 bytes get offsets 0 and 100.
                bwHeader.Write(data.Length);
                bwHeader.Write(file_compiled_list[i].Length);
                bwData.Write(file_compiled_list[i], 0, file_compiled_list[i].Length);
            }

            // The 12 counts the 4-byte file count and the 8-byte header length that come before
            // the index.
            long headerLength = 12 + header.Length;

            FileStream fileOut = File.Create(output);
            BinaryWriter bwOut = new BinaryWriter(fileOut);
            bwOut.Write(file_compiled_list.Count);
            // Read takes this value in but reaches the data block by consuming the index entries
            // in sequence.
            bwOut.Write(headerLength);
            bwOut.Write(header.ToArray());
            bwOut.Write(data.ToArray());
            bwOut.Close();
            bwHeader.Close();
            bwData.Close();
            fileOut.Close();
            file_compiled_list = null;
            file_types_list = null;
            file_paths_list = null;
            GC.Collect();
        }

        public static bool Read(string file) {
            FileStream filestream = File.OpenRead(file);
            BinaryReader brIn = new BinaryReader(filestream);

            int    number_of_files = brIn.ReadInt32();
            long    header_length = brIn.ReadInt64();

            Dictionary<int, Resource> lookuptable = new Dictionary<int, Resource>();
            // A new table replaces any earlier one, so each Read discards the previous archive's
            // index.
            indexTable = new Dictionary<string, Resource>();
            for (int i = 0; i < number_of_files; i++) {
                // Fields are read in the order Build writes them; the offset is 8 bytes while the
                // length is a 4-byte int.
                string resourcename = brIn.ReadString();
                string fullpath = brIn.ReadString();
                ContentResourceType t = (ContentResourceType)brIn.ReadInt32();
                long offset = brIn.ReadInt64();
                int length = brIn.ReadInt32();

                Resource r = new Resource(t, offset, (long)length, fullpath);
                // lookuptable keeps entries in index order so the data block can be read back in
                // the order it was written.
                lookuptable.Add(i, r);
                indexTable.Add(resourcename, r);
            }

            long totalSize = 0;
            for (int i = 0; i < number_of_files; i++) {
                totalSize += lookuptable[i].Length;
            }

            // The array size is the sum of all lengths, matching the data block Build writes with
            // no gaps.
            data = new byte[totalSize];

            for (int i = 0; i < number_of_files; i++) {
                Resource r = lookuptable[i];
                // Resources are read one after another from the stream, each into its own offset,
                // which lines up because Build lays them out in index order.
                brIn.Read(data, (int)r.Offset, (int)r.Length);
            }
            isLoaded = true;
            filestream.Close();
            return true;
        }
    }
}

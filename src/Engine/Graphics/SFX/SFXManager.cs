/*
 * Keeps a static cache of deserialised effects and a list of playing ones. Loading reads an effect
 * once per key, from the resource archive or from a file on disk, and then hands out clones.
 * Playing registers an instance that Update steps each frame and drops once it reports IsDone.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Belvavio.Engine.Resource;

namespace Belvavio.Engine.Graphics.SFX
{
    public static class SFXManager
    {
        /// <summary>
        /// Keyed by resource name or by file path. Both loaders share this dictionary, so a
        /// resource name and a path that are equal strings resolve to the same entry.
        /// </summary>
        private static Dictionary<String, SFXBase> sfxLibrary = new Dictionary<string, SFXBase>();
        private static List<SFXBase> activeSfx = new List<SFXBase>();

        public static SFXBase LoadSFX(String sfxResource, String resourceGroup)
        {
            if (sfxLibrary.ContainsKey(sfxResource))
            {
                return sfxLibrary[sfxResource].Clone();
            }
            else
            {
                using (BinaryReader binReader = MasterModelFile.GetResource(sfxResource))
                {
                    SFXBase sfx = new SFXBase();
                    sfx.DeSerialise(binReader, resourceGroup);
                    sfxLibrary.Add(sfxResource, sfx);
                    // Callers receive the result of Clone, never the cached instance itself.
                    return sfx.Clone();
                }
            }
        }

        public static void PlaySFX(SFXBase sfx)
        {
            activeSfx.Add(sfx);
        }

        public static void Update(float dt)
        {
            for (int i = 0; i < activeSfx.Count; i++)
            {
                activeSfx[i].Update(dt);
                if (activeSfx[i].IsDone)
                {
                    // Stepping back after RemoveAt stops the element that slid into slot i from
                    // being skipped.
                    activeSfx.RemoveAt(i);
                    i--;
                }
            }
        }

        public static SFXBase LoadSFX_FromFile(String file, String resourceGroup)
        {

            if (sfxLibrary.ContainsKey(file))
            {
                return sfxLibrary[file].Clone();
            }
            else
            {
                BinaryReader binReader = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read));
                SFXBase sfx = new SFXBase();
                sfx.DeSerialise(binReader, resourceGroup);
                binReader.Close();

                sfxLibrary.Add(file, sfx);
                return sfx.Clone();
            }
        }

        public static void OnDispose(SFXBase sfx)
        {
            if (activeSfx.Contains(sfx))
            { activeSfx.Remove(sfx); }
        }

        /// <summary>
        /// Disposes each playing instance and then each cached template before emptying the cache,
        /// so later loads read from source again.
        /// </summary>
        internal static void CleanUp()
        {
            for (int i = 0; i < activeSfx.Count; i++)
            {
                activeSfx[i].Dispose();
            }

            foreach (KeyValuePair<string, SFXBase> kvp in sfxLibrary)
            {
                kvp.Value.Dispose();
            }

            sfxLibrary.Clear();
        }
    }
}

namespace Belvavio.Engine.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    using Belvavio.Engine.Core;

    /// <summary>
    /// Default ContentLoader for the XNA platform.
    /// </summary>
    public class DefaultContentLoader : ContentLoader
    {
        #region Static Fields

        /// <summary>
        /// FailTexture to be returned if the Texture could not be loaded.
        /// </summary>
        public static Texture2D FailTexture;

        #endregion

        #region Fields

        /// <summary>
        /// A dictionary mapping all resource groups to their corresponding content managers.
        /// </summary>
        private Dictionary<string, ContentManager> contentManagers = new Dictionary<string, ContentManager>();

        /// <summary>
        /// The game service provider used by the content loader.
        /// </summary>
        private IServiceProvider serviceProvider;

        /// <summary>
        /// The root directory string used by the loader.
        /// </summary>
        private string rootDirectory;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Constructor for the XNA default content loader.
        /// </summary>
        /// <param name="serviceProvider">
        /// The service provider, typically simply the game class.
        /// </param>
        /// <param name="contentRootDirectory">
        /// The root directory.
        /// </param>
        public DefaultContentLoader(IServiceProvider serviceProvider, string contentRootDirectory)
        {
            // Building a loader replaces the shared instance, so the most recently built loader is
            // the one returned by ContentLoader.Instance.
            ContentLoader.instance = this;
            this.serviceProvider = serviceProvider;
            this.rootDirectory = contentRootDirectory;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Retrieves a content manager for a specified resource group. If none exists, one is created and the resource group is registered allowing for content managers per content group.
        /// </summary>
        /// <param name="resourceGroup">
        /// The name of the resource group.
        /// </param>
        /// <returns>
        /// The content manager for the given resource group.
        /// </returns>
        private ContentManager GetContentManager(string resourceGroup)
        {
            // Every resource group gets its own ContentManager, so a group can be unloaded without
            // touching the others.
            ContentManager output = null;
            lock (this.contentManagers)
            {
                if (!this.contentManagers.TryGetValue(resourceGroup, out output))
                {
                    // All groups share one root directory and one service provider. Only their
                    // lifetime differs.
                    output = new ContentManager(this.serviceProvider, this.rootDirectory);
                    this.contentManagers.Add(resourceGroup, output);
                }
            }

            return output;
        }

        /// <summary>
        /// Unloads all content in a specified resource group, allowing only content in use elsewhere to remain on memory.
        /// </summary>
        /// <param name="resourceGroup">
        /// The name of the resource group to unload.
        /// </param>
        /// <returns>
        /// True if the call worked, returns false if the resource group doesn't exist.
        /// </returns>
        public override bool DisposeResourceGroup(string resourceGroup)
        {
            // An unknown group is reported with false instead of an exception.
            ContentManager output = null;
            if (this.contentManagers.TryGetValue(resourceGroup, out output))
            {
                // Unload releases every asset that this group's manager loaded. References the
                // caller still holds become unusable.
                output.Unload();
                output.Dispose();
                // The group is removed, so a later load under the same name starts with a fresh
                // manager.
                this.contentManagers.Remove(resourceGroup);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads an effect from the HammerBall/Shaders folder. Expects file name without extension (SimpleShader.fx is loaded as SimpleShader). Expects 
        /// all specified effect files to be in the HammerballContent/Shaders/ content folder.
        /// </summary>
        /// <param name="name">
        /// The name of the effect to load.
        /// </param>
        /// <param name="resourceGroup">
        /// The name of the resource group the effect should be in.
        /// </param>
        /// <returns>
        /// The corresponding effect.
        /// </returns>
        public override Effect LoadEffect(string name, string resourceGroup)
        {
            // attempt to retrieve a content manager for the given content group
            var contentManager = this.GetContentManager(resourceGroup);
            // GetContentManager always returns a manager, so this branch acts only as a guard.
            if (contentManager == null)
            {
                throw new ArgumentNullException("Content manager could not be created");
            }

            // split any extensions the asset could have. The 3d content processor forces assets to be XNB containers, regardless of name, so we need to trim off the extension.
            string[] nameSplit = name.Split('.');

            // In safe mode, a missing or broken effect returns null, so callers must check the
            // result.
            if (safeMode)
            {
                // attempt to load the effect, if it doesn't exist, return null.
                try
                {
                    // Loads are locked per group, so two threads never use one ContentManager at
                    // the same time.
                    lock (contentManager)
                    {
                        // Only the text before the first dot is used. For example, "Water.fx"
                        // loads "Water", and "a.b.fx" loads "a".
                        return contentManager.Load<Effect>(EffectPath + nameSplit[0]);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                // Outside safe mode, load errors reach the caller.
                lock (contentManager)
                {
                    return contentManager.Load<Effect>(EffectPath + nameSplit[0]);
                }
            }
        }

        /// <summary>
        /// Loads an image from the HammerBall/Textures folder (for UI image assets too).   Expects file name without extension (SimpleTexture.png is loaded as SimpleTexture). 
        /// Expects all specified image files to be in the HammerballContent/Textures/ content folder.
        /// </summary>
        /// <param name="name">
        /// The name of the effect to load.
        /// </param>
        /// <param name="resourceGroup">
        /// The name of the resource group the effect should be in.
        /// </param>
        /// <returns>
        /// The corresponding texture or the FailTexture constant.
        /// </returns>
        public override Texture2D LoadTexture(string name, string resourceGroup)
        {
            // attempt to retrieve a content manager for the given content group
            var contentManager = this.GetContentManager(resourceGroup);
            // GetContentManager never returns null, so this branch acts only as a guard.
            if (contentManager == null)
            {
                throw new ArgumentNullException("Content manager could not be created");
            }

            // split any extensions the asset could have. The 3d content processor forces assets to be XNB containers, regardless of name, so we need to trim off the extension.
            string[] names = name.Split('.');
            // Only the last extension is removed. For example, "a.b.png" becomes "a.b", and a name
            // with no dot is kept as it is.
            if (names.Length > 1)
            {
                name = name.Substring(0, name.LastIndexOf('.'));
            }

            // attempt to load the texture, if it doesn't exist, return a default null texture.
            lock (contentManager)
            {
                // The texture stays null if every attempt fails.
                Texture2D output = null;

                // 10 Attempts to load a texture. At this point, it works rarely.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        // The loop stops at the first successful load.
                        output = contentManager.Load<Texture2D>(TexturePath + name);
                        break;
                    }
                    catch (System.Exception)
                    {
                        // Each failed attempt waits about 1 ms before the next one, so 10 failures
                        // cost roughly 10 ms or more while the group lock is held.
                        Thread.Sleep(1);
                    }
                }

                if (output == null)
                {
                    // This texture is returned even outside safe mode, so texture loads never
                    // throw on a missing asset. It is null unless FailTexture has been assigned.
                    return FailTexture; // try to load a fail tex
                }

                return output;
            }
        }

        /// <summary>
        /// Loads a SpriteFont from the HammerBall/Fonts folder. Automatically strips extensions. Expects all specified fonts 
        /// to be in the HammerballContent/Fonts/ content folder.
        /// </summary>
        /// <param name="name">
        /// The name of the effect to load.
        /// </param>
        /// <param name="resourceGroup">
        /// The name of the resource group the effect should be in.
        /// </param>
        /// <returns>
        /// The corresponding SpriteFont.
        /// </returns>
        public override SpriteFont LoadFont(string name, string resourceGroup)
        {
            // attempt to retrieve a content manager for the given content group
            var contentManager = this.GetContentManager(resourceGroup);
            // GetContentManager never returns null, so this branch acts only as a guard.
            if (contentManager == null)
            {
                throw new ArgumentNullException("Content manager could not be created");
            }

            // split any extensions the asset could have. The 3d content processor forces assets to be XNB containers, regardless of name, so we need to trim off the extension.
            string n = Path.GetFileNameWithoutExtension(name);
            // In safe mode, a font that cannot be loaded gives null, and outside safe mode the
            // exception reaches the caller.
            if (safeMode)
            {
                // attempt to load the font, if it doesn't exist, return null.
                try
                {
                    lock (contentManager)
                    {
                        // Any folder part of the name is dropped as well. For example,
                        // "ui/Arial.spritefont" loads FontPath + "Arial".
                        return contentManager.Load<SpriteFont>(FontPath + n);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                lock (contentManager)
                {
                    return contentManager.Load<SpriteFont>(FontPath + n);
                }
            }
        }

        #endregion
    }
}

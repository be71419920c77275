namespace Belvavio.Engine.Graphics
{
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The abstract content loader class.
    /// </summary>
    public abstract class ContentLoader
    {
        #region Static Fields

        /// <summary>
        /// The path to the content folder.
        /// </summary>
        public static string ContentPath = string.Empty;

        /// <summary>
        /// The path to the location of the effect files.
        /// </summary>
        public static string EffectPath = @"HammerballContent/Shaders/";

        /// <summary>
        /// The path to the location of the fonts.
        /// </summary>
        public static string FontPath = @"HammerballContent/Fonts/";

        /// <summary>
        /// The path to the class to the location of the model files.
        /// </summary>
        public static string ModelPath = @"Content/Models/";

        /// <summary>
        /// The path to the textures.
        /// </summary>
        public static string TexturePath = @"HammerballContent/Textures/";

        #endregion

        #region Fields

        /// <summary>
        /// The static singleton instance
        /// </summary>
        protected static ContentLoader instance = null;

        /// <summary>
        /// if set to <c>true</c> the content loader will try to load the content without throwing exceptions.
        /// </summary>
        protected bool safeMode;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected ContentLoader()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the current content loader instance.
        /// </summary>
        public static ContentLoader Instance
        {
            // This stays null until a concrete loader sets it in its constructor. The most
            // recently built loader wins.
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the content loader is in safe mode and won't throw exceptions.
        /// </summary>
        public bool SafeMode
        {
            // When this is true, loaders return a fallback instead of throwing on a missing asset.
            get
            {
                return this.safeMode;
            }

            set
            {
                this.safeMode = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads an effect.
        /// </summary>
        /// <param name="name">
        /// The name of the effect.
        /// </param>
        /// <param name="resourceGroup">
        /// The name of the resource group, can be used during disposal.
        /// </param>
        public abstract Effect LoadEffect(string name, string resourceGroup);

        /// <summary>
        /// Loads a texture.
        /// </summary>
        /// <param name="name">
        /// The name of the texture.
        /// </param>
        /// <param name="resourceGroup">
        /// The name of the resource group.
        /// </param>
        public abstract Texture2D LoadTexture(string name, string resourceGroup);

        /// <summary>
        /// Loads a font.
        /// </summary>
        /// <param name="name">
        /// The name of the font.
        /// </param>
        /// <param name="resourceGroup">
        /// The name of the resource group.
        /// </param>
        public abstract SpriteFont LoadFont(string name, string resourceGroup);

        /// <summary>
        /// Disposes of all resources with the given resource group handle.
        /// </summary>
        /// <param name="resourceGroup">
        /// The name of the resource group to dispose of.
        /// </param>
        public abstract bool DisposeResourceGroup(string resourceGroup);

        /// <summary>
        /// Optional, disposes of a certain effect.
        /// </summary>
        /// <param name="asset">
        /// The name of the effect to dispose.
        /// </param>
        /// <param name="e">
        /// The effect to dispose.
        /// </param>
        public virtual void DisposeEffect(string asset, Effect e)
        {
        }
        #endregion
    }
}

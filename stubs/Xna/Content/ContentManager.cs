// Stands in for XNA 3.1's ContentManager. The game's art is missing, so Load<T> hands out blank placeholders
// instead of reading files: a blank 256x256 Texture2D, a SpriteFont with fixed-size glyphs, or an inert
// Effect. As in XNA, loading the same asset name again gives the same object until Unload.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager : IDisposable
    {
        // Big enough that GUI animations cut it into at least one frame of any size up to this.
        private const int TextureSize = 256;

        private readonly IServiceProvider serviceProvider;
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();
        private bool disposed;

        public ContentManager(IServiceProvider serviceProvider)
            : this(serviceProvider, string.Empty)
        {
        }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            this.serviceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider
        {
            get { return serviceProvider; }
        }

        public string RootDirectory { get; set; }

        public virtual T Load<T>(string assetName)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);
            string key = assetName.Replace('\\', '/');
            lock (loaded)
            {
                object asset;
                if (!loaded.TryGetValue(key, out asset))
                {
                    asset = CreatePlaceholder(typeof(T), assetName);
                    loaded.Add(key, asset);
                }
                return (T)asset;
            }
        }

        public virtual void Unload()
        {
            lock (loaded)
            {
                foreach (object asset in loaded.Values)
                {
                    IDisposable disposable = asset as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
                loaded.Clear();
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                Unload();
                disposed = true;
            }
        }

        private static object CreatePlaceholder(Type type, string assetName)
        {
            if (type == typeof(Texture2D))
                return new Texture2D(null, TextureSize, TextureSize);
            if (type == typeof(SpriteFont))
                return new SpriteFont();
            if (type == typeof(Effect))
                return new Effect(null);
            throw new NotSupportedException("The XNA stand-in has no placeholder for " + type.Name + " (" + assetName + ").");
        }
    }
}

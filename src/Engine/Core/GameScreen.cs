/*
 * Base for game screens: the constructor picks up the render window's graphics device, the content
 * loader instance and a SpriteBatch shared by all screens, and subclasses supply Update and Draw.
 * While a screen is active, the current network session's SessionEnded and GamerLeft events go to
 * OnHostLeft and OnGamerLeft, which do nothing unless overridden. Activate and Deactivate are
 * meant to be called in pairs so that the handlers are taken off again.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;

using Belvavio.Engine.Net;
using Belvavio.Engine.Graphics;

namespace Belvavio.Engine.Core
{
	public abstract class GameScreen
	{
		public readonly float ResolutionScale;

		private string name;
		public string Name { get { return name; } }

		private GraphicsDevice device;
		protected GraphicsDevice GraphicsDevice { get { return device; } }
		private static SpriteBatch spriteBatch;
		protected static SpriteBatch SpriteBatch { get { return spriteBatch; } }
		private ContentLoader contentLoader;
		protected ContentLoader ContentLoader { get { return contentLoader; } }
        private ScreenManager screenManager;
        public ScreenManager ScreenManager { get { return screenManager; } set { this.screenManager = value; } }

		public GameScreen(string name)
		{
			// Ratio of the window width to a 1024-pixel baseline; a 1280-wide window gives 1.25.
			this.ResolutionScale = RenderWindow.Width / 1024f;

			this.name = name;
			this.device = RenderWindow.GraphicsDevice;
			this.contentLoader = ContentLoader.Instance;
			// Created by the first screen constructed and then reused by every later screen.
			if (spriteBatch == null) { spriteBatch = new SpriteBatch(device); }
		}

		public abstract void Update(GameTime gameTime);
		public abstract void Draw(GameTime gameTime);

		public virtual void Activate()
		{
            if (NetworkEndPoint.Instance.NetworkSession != null)
            {
                NetworkEndPoint.Instance.NetworkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(this.OnHostLeft);
                NetworkEndPoint.Instance.NetworkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(this.OnGamerLeft);
            }
		}

		public virtual void Deactivate()
		{
            if (NetworkEndPoint.Instance.NetworkSession != null)
            {
                // Removing a newly built delegate works because delegates compare equal when their
                // target and method match.
                NetworkEndPoint.Instance.NetworkSession.SessionEnded -= new EventHandler<NetworkSessionEndedEventArgs>(this.OnHostLeft);
                NetworkEndPoint.Instance.NetworkSession.GamerLeft -= new EventHandler<GamerLeftEventArgs>(this.OnGamerLeft);
            }
		}

		public virtual void OnHostLeft(object sender, NetworkSessionEndedEventArgs args)
		{

		}

		public virtual void OnGamerLeft(object sender, GamerLeftEventArgs args)
		{

		}
	}
}

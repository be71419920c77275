// Stands in for XNA 3.1's GameComponent with the IGameComponent and IUpdateable interfaces that
// Game uses to initialise and update its components.
using System;

namespace Microsoft.Xna.Framework
{
    public interface IGameComponent
    {
        void Initialize();
    }

    public interface IUpdateable
    {
        void Update(GameTime gameTime);
    }

    public class GameComponent : IGameComponent, IUpdateable, IDisposable
    {
        private readonly Game game;

        public GameComponent(Game game)
        {
            this.game = game;
        }

        public Game Game
        {
            get { return this.game; }
        }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

/*
 * A base component with empty Initialize and Update hooks. Disposing it takes it out of its game's
 * component list.
 */
using System;

namespace fenvivik.Framework
{
    public class GameComponent : IDisposable
    {
        private readonly Game game;

        public GameComponent(Game game)
        {
            this.game = game;
        }

        public virtual void Initialize()
        {
        }

        public virtual void Update()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A null game is allowed, and Remove does nothing for a component that was never
            // added.
            if (game != null)
                game.Components.Remove(this);
        }
    }
}

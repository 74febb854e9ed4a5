/*
 * Runs a game's components in the order they were added. Each pass (initialize, update, draw)
 * walks a snapshot of the list, so components can add or remove themselves during it. Draw reaches
 * only the DrawableGameComponent ones. Run only initializes; a subclass supplies the loop.
 */
using System;
using System.Collections.Generic;

namespace fenvivik.Framework
{
    /// <summary>
    /// Holds the components that are updated and drawn each frame, in the order they were added.
    /// </summary>
    public class Game : IDisposable
    {
        internal readonly List<GameComponent> Components = new List<GameComponent>();

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components.ToArray())
                component.Initialize();
        }

        protected virtual void Update()
        {
            foreach (GameComponent component in Components.ToArray())
                component.Update();
        }

        protected virtual void Draw()
        {
            foreach (GameComponent component in Components.ToArray())
                (component as DrawableGameComponent)?.Draw();
        }

        public virtual void Run()
        {
            Initialize();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Each component's Dispose removes it from Components, which is why a snapshot is
            // walked here; Clear then drops anything still left.
            foreach (GameComponent component in Components.ToArray())
                component.Dispose();
            Components.Clear();
        }
    }
}

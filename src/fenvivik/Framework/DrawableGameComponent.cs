/*
 * A game component that is drawn as well as updated each frame.
 */
namespace fenvivik.Framework
{
    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game)
        {
        }

        public virtual void Draw()
        {
        }
    }
}

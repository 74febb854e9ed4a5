/*
 * A standard centred sprite that also records the column number passed in as Index.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics;

internal sealed class NumberedSprite : Sprite
{
    internal int Index;

    public NumberedSprite(pTexture texture, Vector2 position, float depth, bool alpha, Color fog, int column)
        : base(texture, SpriteType.Standard, Anchor.Centre, Origin2.Default, position, depth, alpha, fog, null)
    {
        Index = column;
    }
}

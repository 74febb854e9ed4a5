/*
 * Drives one tinted square drawn at a key's position from ScreenLayout, with an active flag that
 * Reset clears.
 */
using Microsoft.Xna.Framework.Graphics;
using fenvivik;

internal sealed partial class IconSprite
{
    private Sprite sprite;
    private int index;
    private bool isActive;

    internal IconSprite(SpriteManager2 spriteManager, float depth, short keyIndex)
    {
        index = keyIndex;

        // Runs before the sprite exists, so its null check skips the tint and only isActive is
        // cleared.
        Reset();
        // Starts fully transparent; the SetColour call after it is what turns the square white.
        sprite = new Sprite(GameBase.WhitePixel, ScreenLayout.KeyPositions[keyIndex],
                            depth, true, Color.TransparentWhite)
                 {
                     Size = ScreenLayout.KeySize,
                     Field = SpriteType.Native
                 };

        spriteManager.Add(sprite);
        SetColour(Color.White);
    }

    /// <summary>
    /// Back to the idle state: not active and white.
    /// </summary>
    internal void Reset()
    {
        isActive = false;
        if (sprite != null)
            SetColour(Color.White);
    }

    /// <summary>
    /// Expects the sprite to exist, which holds from the end of the constructor on.
    /// </summary>
    internal void SetColour(Color colour)
    {
        sprite.Tint = colour;
    }
}

/*
 * Sets up a hidden overlay at a position: a grey backdrop and ten empty text lines, all
 * transparent and added to the given sprite manager. It also keeps the text box it belongs with.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Input;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal sealed class TextInputOverlay
{
    private Sprite background;
    private TextSprite[] lines;
    private ImeTextBox textBox;
    internal Vector2 Origin;
    internal bool IsInteractive = true;

    internal TextInputOverlay(SpriteManager2 spriteManager, Vector2 position, ImeTextBox textBox)
    {
        background = new Sprite(GameBase.WhitePixel, SpriteType.TopLeft, Anchor.TopLeft, Origin2.Game, position, 0.999f, true, Color.Gray, null);
        background.Scale = 1.6f;
        background.Opacity = 0f;
        spriteManager.Add(background);

        this.textBox = textBox;
        Origin = position;

        lines = new TextSprite[10];
        for (int i = 0; i < 10; i++)
        {
            // Lines are 15 units apart: from (10, 100) the tenth sits at (10, 235).
            lines[i] = new TextSprite(string.Empty, 15f, position + new Vector2(0f, 15 * i), 1f, true, Color.White);
            lines[i].Opacity = 0f;
            spriteManager.Add(lines[i]);
        }
    }
}

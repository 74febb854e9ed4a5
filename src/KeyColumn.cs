/*
 * Lays out one labelled column of text entries on a grid of boxes. The index passed in picks the
 * column letter, the grid cell and the top of a dark background box. Add stacks entries 11 units
 * apart below the header. ToString returns the header line followed by one line per entry.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed partial class KeyColumn
{
    #region Fields

    private char columnName;

    private List<TextSprite> sprites = new List<TextSprite>();
    private float totalHeight;
    private SpriteManager2 spriteManager;

    private float offsetY;
    private float offsetX;
    private Sprite background;
    #endregion

    #region Constructors

    internal KeyColumn(SpriteManager2 spriteManager, int path)
    {
        this.spriteManager = spriteManager;

        // Index 0 gives 'A'; index 4 gives 'E'.
        columnName = (char)('A' + path);

        // With GetRowCount at 4, every three indices start a new column 76 units further right.
        // Index 4 gives 38.5 + 76 = 114.5.
        offsetX = 38.5f + (float)Math.Floor((float)path / (GetRowCount() - 1)) * 76;

        path = path % (GetRowCount() - 1);

        // Each row step adds 11 units of spacing plus a 140-high box, so row 1 starts at 157.
        offsetY = 6 + path * 11;
        offsetY += path * GetBoxHeight();

        Sprite newBackground;
        spriteManager.Add(newBackground = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Standard, Anchor.TopCentre, Origin2.Default, new Vector2(offsetX, offsetY), 1.005f, true, Color.Black, null) { Scale = 1.6f, Size = new Vector2(75, GetBoxHeight() + 10), Opacity = 0.5f });
        background = newBackground;

        spriteManager.Add(new TextSprite(string.Format(StringTable.Lookup(1402534319), columnName), 12, new Vector2(offsetX, offsetY), 1.01f, true, Color.White) { Origin = Anchor.TopCentre });

        // Entries begin 12 below the header, at 169 for index 4.
        offsetY += 12;
        totalHeight = offsetY;
    }

    #endregion

    #region Methods

    /// <summary>
    /// The grid fits the 480-unit field: three boxes a column (plus the spacing rows).
    /// </summary>
    private static int GetRowCount() => 4;

    private static float GetBoxHeight() => 140f;

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine(string.Format(StringTable.Lookup(1402534319), columnName));

        for (int i = 0; i < sprites.Count; i++)
            sb.AppendLine(sprites[i].GetText());

        return sb.ToString();
    }

    /// <summary>
    /// Adds a drawn entry under the last one.
    /// </summary>
    internal void Add(string name)
    {
        TextSprite text = new TextSprite(name, 10, new Vector2(offsetX, totalHeight), 1.01f, true, Color.White) { Origin = Anchor.TopCentre };
        sprites.Add(text);
        spriteManager.Add(text);
        totalHeight += 11;
    }

    #endregion
}

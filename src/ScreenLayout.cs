/*
 * Computes once, in the static constructor, where each client sits on screen for two teams. The
 * height comes from config, clamped to 720..1440, with a 16:9 width. The layout pattern for the
 * team size then gives the keys per row, a shared key size, and a position per key in the left
 * half plus one in the right half. The results are static fields read by other code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

internal sealed partial class ScreenLayout
{
    internal static Vector2[] KeyPositions;
    internal static Vector2 KeySize;
    internal static int ScreenHeight;
    internal static float ScreenWidth;
    internal static float ScaleFactor;
    internal static Vector2 BaseSize;
    internal static Vector2 BaseSizeWithPadding;
    private static string[] layouts;

    static ScreenLayout()
    {
        // At height 1080 the width is 1920, ScaleFactor 1 and the padding 300; at 720 they are
        // 1280, 1.5 and 200.
        ScreenHeight = FactorialTable.Clamp(StartupScreen.Config.GetValue<int>(StringTable.Lookup(1402493796), 720), 720, 1440);
        ScreenWidth = 1.7777778f * ScreenHeight;
        ScaleFactor = 1080f / ScreenHeight;
        BaseSize = new Vector2(ScreenWidth, ScreenHeight);
        BaseSizeWithPadding = BaseSize + new Vector2(0f, 300f / ScaleFactor);

        // Filled before KeyCount is first called, since KeyCount clamps team size to this array's
        // length of 8.
        layouts = new string[]
        {
            StringTable.Lookup(1402534718),
            StringTable.Lookup(1402534710),
            StringTable.Lookup(1402534700),
            StringTable.Lookup(1402534689),
            StringTable.Lookup(1402535125),
            StringTable.Lookup(1402535112),
            StringTable.Lookup(1402535162),
            StringTable.Lookup(1402535146)
        };

        // Left-team keys take indices below KeyCount; each right-team key is at the same index
        // plus KeyCount.
        KeyPositions = new Vector2[GetColumnCount()];

        // each 'o' is a key in the current row, each ';' starts a new row
        string pattern = layouts[KeyCount() - 1];
        // Starting with one empty row makes a pattern with no ';' a single row; other characters
        // are skipped.
        List<int> rows = new List<int> { 0 };
        foreach (char ch in pattern)
        {
            if (ch == 'o')
                rows[rows.Count - 1]++;
            if (ch == ';')
                rows.Add(0);
        }

        int widestRow = rows.Max();
        int divisions = Math.Max(rows.Count, widestRow);
        // At height 1080 the left area is 960×720; rows [2, 2] give divisions 2 and keys of
        // 480×360, always 4:3.
        KeySize = new Vector2(LeftArea().Height / 3f * 4f / divisions, LeftArea().Height / divisions);

        float widestOffset = LeftArea().Width - widestRow * KeySize.X;
        // For one row of three, keys are 320×240 and rowGap is 480, so the row sits at y 480.
        float rowGap = (LeftArea().Height - rows.Count * KeySize.Y) / rows.Count;

        int index = 0;
        for (int row = 0; row < rows.Count; row++)
        {
            for (int remaining = rows[row]; remaining > 0; remaining--)
            {
                float leftX;
                float rightX = 0f;
                float y = rowGap + KeySize.Y * row;

                // The widest row starts at widestOffset on the left and at 0 on the right;
                // narrower rows are centred in each half.
                if (rows[row] == widestRow)
                    leftX = widestOffset;
                else
                    leftX = rightX = LeftArea().Width / 2f - KeySize.X / 2f * rows[row];

                if (remaining == rows[row])
                {
                    leftX = (float)Math.Ceiling(leftX);
                    rightX = (float)Math.Ceiling(rightX);
                }
                else
                {
                    // Later keys step one key width each, rounding up on the left and down on the
                    // right.
                    leftX = (float)Math.Ceiling(leftX + KeySize.X * (rows[row] - remaining));
                    rightX = (float)Math.Floor(rightX + KeySize.X * (rows[row] - remaining));
                }

                y = row == 0 ? (float)Math.Ceiling(y) : (float)Math.Floor(y);

                KeyPositions[index] = new Vector2((float)Math.Ceiling(LeftArea().X + leftX), (float)Math.Ceiling(LeftArea().Y + y));
                KeyPositions[index + KeyCount()] = new Vector2((float)Math.Ceiling(RightArea().X + rightX), (float)Math.Ceiling(RightArea().Y + y));
                index++;
            }
        }
    }

    /// <summary>
    /// Clients per team, from the tournament config; one layout pattern per count.
    /// </summary>
    internal static int KeyCount() => FactorialTable.Clamp(StartupScreen.Config.GetValue<int>(@"TeamSize", 4), 1, layouts.Length);

    internal static int GetColumnCount() => KeyCount() * 2;

    // The clients fill the top two thirds of the screen, one half per team; a 4:3 client as high as
    // that fits the 16:9 half exactly.
    internal static Rectangle LeftArea() => new Rectangle(0, 0, (int)(ScreenWidth / 2f), ScreenHeight * 2 / 3);

    internal static Rectangle RightArea() => new Rectangle((int)(ScreenWidth / 2f), 0, (int)(ScreenWidth / 2f), ScreenHeight * 2 / 3);

    internal static Rectangle GetContentRectangle() => new Rectangle(0, 0, (int)ScreenWidth, ScreenHeight * 2 / 3);
}

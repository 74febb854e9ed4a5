/*
 * Star selector for one team. The constructor places status and count text and an icon on the
 * team's side, plus a header and two alternative description lines at startLocation. It also
 * builds a row of seven outline stars with a filled star over each. UpdateDisplay shows the first
 * starCount filled stars along with the count. HandleInput is registered as an exclusive overlay
 * handler during match setup and turns a click on a star into a new count, redrawing through
 * UpdateDisplay each time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics;
using fenvivik.Input;
using System.Collections.Generic;
using Team = fenvivik_common.SlotTeams;

internal sealed partial class TeamSelectOverlay
{
    private int selectedIndex;
    private int topIndex;
    private static int instanceCount;
    private Team team;
    private TextSprite statusText;
    private TextSprite headerText;
    private TextSprite descriptionText;
    private TextSprite alternateText;
    private TextSprite countText;
    private Sprite iconSprite;
    private int starCount = 1;
    private bool leftEnabled = true;
    private bool rightEnabled = true;
    private List<TextSprite> texts = new List<TextSprite>();
    private List<GlyphSprite> emptyStars = new List<GlyphSprite>();
    private List<GlyphSprite> filledStars = new List<GlyphSprite>();

    internal TeamSelectOverlay(SpriteManager2 spriteManager, Vector2 startLocation, Team team)
    {
        this.team = team;

        // Positions given in reference-layout units are divided by this product of layout scale
        // and pixel ratio.
        float scale = ScreenLayout.ScaleFactor * GameBase.Window.GetPixelRatio();
        // Blue uses the right field and every other team uses the left.
        SpriteType field = team == Team.Blue ? SpriteType.Right : SpriteType.Left;

        //status line
        statusText = new TextSprite(string.Empty, 20f, new Vector2(480f, 946f) / scale, 1.01f, true, Color.White) { Field = field, Origin = Anchor.Centre };
        statusText.SetTextStyle(TextStyle.Normal);
        statusText.SetShadow(true);
        statusText.SetWrap(false);
        spriteManager.Add(statusText);

        //count and icon
        countText = new TextSprite(string.Empty, 16f, new Vector2(110f, 78f) / scale, 1.01f, true, Color.White) { Field = field, Origin = team == Team.Blue ? Anchor.CentreRight : Anchor.CentreLeft };
        countText.SetTextStyle(TextStyle.Small);
        countText.SetBold(true);
        countText.SetWrap(false);
        spriteManager.Add(countText);

        iconSprite = new Sprite((pTexture)null, new Vector2(57f, 78f) / scale, 1.01f, true, Color.White) { Field = field, Origin = Anchor.Centre, Scale = 0.3f };
        spriteManager.Add(iconSprite);

        //header and descriptions
        headerText = new TextSprite(StringTable.Lookup(1402489514), 60f / ScreenLayout.ScaleFactor / 1.6f, startLocation - new Vector2(0f, 6f), 1.01f, true, Color.White) { Origin = Anchor.Centre };
        headerText.SetTextStyle(TextStyle.Large);
        headerText.SetWrap(false);
        texts.Add(headerText);

        descriptionText = new TextSprite(StringTable.Lookup(1402534573), 20f / ScreenLayout.ScaleFactor / 1.6f, startLocation, 1.01f, true, Color.White) { Origin = Anchor.TopLeft };
        descriptionText.SetTextStyle(TextStyle.Normal);
        // Both alternative lines start hidden, and UpdateDisplay shows exactly one of them
        // according to leftEnabled.
        descriptionText.Opacity = 0f;
        descriptionText.SetWrap(false);
        texts.Add(descriptionText);

        alternateText = new TextSprite(StringTable.Lookup(1402489514), 20f / ScreenLayout.ScaleFactor / 1.6f, startLocation, 1.01f, true, Color.White) { Origin = Anchor.TopLeft };
        alternateText.SetTextStyle(TextStyle.Normal);
        alternateText.Opacity = 0f;
        alternateText.SetBold(true);
        alternateText.SetWrap(false);
        texts.Add(alternateText);

        spriteManager.Add<TextSprite>(texts);

        //star row
        Anchor starOrigin = team == Team.Red ? Anchor.CentreRight : Anchor.CentreLeft;
        int direction = team == Team.Red ? -1 : 1;

        for (int i = 0; i < 7; i++)
        {
            GlyphSprite emptyStar = new GlyphSprite(IconType.star_o, 60f / ScreenLayout.ScaleFactor / 1.6f, startLocation) { Depth = 1.01f };
            emptyStar.Origin = starOrigin;
            // The outline stays visible and the filled star starts transparent at the same spot,
            // so filling a star only changes its opacity.
            emptyStar.Opacity = 1f;
            emptyStar.SetWrap(false);

            GlyphSprite filledStar = new GlyphSprite(IconType.star, 60f / ScreenLayout.ScaleFactor / 1.6f, startLocation) { Depth = 1.01f };
            filledStar.Origin = starOrigin;
            filledStar.Opacity = 0f;
            filledStar.SetWrap(false);

            emptyStars.Add(emptyStar);
            spriteManager.Add(emptyStar);
            filledStars.Add(filledStar);
            spriteManager.Add(filledStar);

            if (i != 0)
            {
                // Each star's horizontal velocity component is offset from the previous star's by
                // its scaled width plus 4. For example, width 40 at ScaleFactor 1 places the
                // second star 44 units from the first, to the left for red.
                emptyStars[i].Velocity.X = emptyStars[i - 1].Velocity.X + direction * (emptyStars[i].GetDisplaySize().X / ScreenLayout.ScaleFactor + 4f);
                filledStars[i].Velocity.X = filledStars[i - 1].Velocity.X + direction * (filledStars[i].GetDisplaySize().X / ScreenLayout.ScaleFactor + 4f);
            }
        }

        // The first draw uses starCount 1 and leftEnabled true, so it shows one filled star and
        // the description line.
        UpdateDisplay();

        InputState.RegisterHandler(GameState.MatchSetup, new InputHandlerDelegate(HandleInput), MatrixElement.Overlay, InputMode.Exclusive);
    }

    /// <summary>
    /// Fills as many stars as the team has points and shows the count.
    /// </summary>
    private void UpdateDisplay()
    {
        for (int i = 0; i < filledStars.Count; i++)
            filledStars[i].Opacity = i < starCount ? 1f : 0f;
        countText.SetText(starCount.ToString());
        // The status shows the header text only when the count reaches the full row of 7 stars,
        // and is cleared otherwise.
        statusText.SetText(starCount >= filledStars.Count ? headerText.Text : string.Empty);
        descriptionText.Opacity = leftEnabled ? 1f : 0f;
        alternateText.Opacity = leftEnabled ? 0f : 1f;
    }

    /// <summary>
    /// A click on one of the team's stars sets its points to that star (a click on the last
    /// filled star takes it back).
    /// </summary>
    private bool HandleInput(object sender, System.EventArgs e)
    {
        for (int i = 0; i < emptyStars.Count; i++)
        {
            // A star counts as hit if either its outline or its filled sprite is hovered, and the
            // first hit star in the row wins.
            if (!emptyStars[i].IsHovered() && !filledStars[i].IsHovered())
                continue;
            // Clicking star i+1 sets the count to it, and clicking the star that equals the
            // current count drops one. For example, with a count of 3, star 3 gives 2 and star 5
            // gives 5; with a count of 1, star 1 gives 0.
            starCount = starCount == i + 1 ? i : i + 1;
            UpdateDisplay();
            return true;
        }
        // With no star hovered, the input is reported as not handled.
        return false;
    }
}

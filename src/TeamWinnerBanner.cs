/*
 * A menu section that adds one banner sprite for a slot's team. Red uses the StandardRight sprite
 * type, while other teams use Standard and are flipped horizontally. The banner is tinted
 * yellow-green when new graphics are available, drawn at half scale, and slides left and right on
 * a loop.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics.Skinning;
using fenvivik_common;

internal sealed class TeamWinnerBanner : MenuSection
{
    private Sprite banner;

    internal TeamWinnerBanner(int index, MatchSlot slot, Vector2 position, bool visible, SlotTeams team)
        : base(index, slot, position, visible)
    {
        bool isRed = team == SlotTeams.Red;

        banner = new Sprite(TextureLoader.Load(new string[] { StringTable.Lookup(1402529468), StringTable.Lookup(1402529448) }, SkinSource.Fenvivik),
            isRed ? SpriteType.StandardRight : SpriteType.Standard, Anchor.Centre, Origin2.Default,
            new Vector2(position.X + 150f, -100f), 1f, true,
            GameBase.NewGraphicsAvailable ? Color.YellowGreen : Color.White, StringTable.Lookup(1402532360));

        // With position.X at 200, the banner slides from 370 to 350 over the first 300 ms, easing
        // out, and back to 370 over the next 300 ms, easing in; both movements are looped.
        Transformation moveIn = new Transformation(TransformType.MovementX, position.X + 170f, position.X + 150f, GameBase.Time, GameBase.Time + 300, EasingType.Out);
        moveIn.IsLooped = true;
        moveIn.Sequence = 300;

        Transformation moveOut = new Transformation(TransformType.MovementX, position.X + 150f, position.X + 170f, GameBase.Time + 300, GameBase.Time + 600, EasingType.In);
        moveOut.IsLooped = true;
        moveOut.Sequence = 300;

        banner.Transformations.Add(moveIn);
        banner.Transformations.Add(moveOut);

        if (!isRed)
            banner.FlipHorizontal = true;

        banner.Scale = 0.5f;
        Container.Add(banner);
    }

    private static Color lightColour = new Color(163, 222, 69, 160);
    private static Color darkColour = new Color(89, 122, 36, 160);
}

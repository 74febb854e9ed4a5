/*
 * Draws the replay cursor as a yellow square with a short fading trail, and orders replay frames
 * by time.
 */
using System.Collections.Generic;
using fenvivik.Graphics;
using fenvivik_common.Bancho.Objects;

internal class ReplayPreview : GameplayModeBase
{
    private Sprite cursorSprite;
    private pTexture cursorTexture;
    private List<Sprite> trailSprites = new List<Sprite>();

    private static IComparer<bReplayFrame> frameComparer = new ReplayFrameTimeComparer();

    public ReplayPreview(Player player) : base(player)
    {
    }

    /// <summary>
    /// In a replay, the cursor stands where the recorded one was, with a trail of its last places
    /// fading out behind it.
    /// </summary>
    internal override void Update()
    {
        // Outside a replay, nothing is drawn or added.
        if (!InputState.IsReplaying())
            return;
        Microsoft.Xna.Framework.Vector2 position = InputState.gamefieldPosition;
        // The 12x12 cursor sprite is made on the first replay update and is only moved after that.
        if (cursorSprite == null)
        {
            cursorTexture = fenvivik.GameBase.WhitePixel;
            UiLayer.Add(cursorSprite = new Sprite(cursorTexture, SpriteType.Gamefield, Anchor.Centre, Origin2.Game, position, 1f, true, Microsoft.Xna.Framework.Graphics.Color.Yellow) { Size = new Microsoft.Xna.Framework.Vector2(12f, 12f) });
        }
        cursorSprite.Velocity = position;
        // Each update adds a 6x6 trail dot that fades out over 300 ms.
        Sprite trail = new Sprite(cursorTexture, SpriteType.Gamefield, Anchor.Centre, Origin2.Game, position, 0.99f, false, Microsoft.Xna.Framework.Graphics.Color.Yellow) { Size = new Microsoft.Xna.Framework.Vector2(6f, 6f) };
        trail.FadeOut(300);
        trailSprites.Add(trail);
        UiLayer.Add(trail);
        // At most 40 dots are kept, so adding the 41st removes the oldest from both the layer and
        // the list.
        if (trailSprites.Count <= 40)
            return;
        UiLayer.Remove(trailSprites[0]);
        trailSprites.RemoveAt(0);
    }

    internal sealed class ReplayFrameTimeComparer : IComparer<bReplayFrame>
    {
        public int Compare(bReplayFrame x, bReplayFrame y)
        {
            // Earlier times sort first.
            return x.time.CompareTo(y.time);
        }
    }
}

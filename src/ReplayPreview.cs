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

    internal sealed class ReplayFrameTimeComparer : IComparer<bReplayFrame>
    {
        /// <summary>
        /// Frames are ordered by time only, so frames with equal times compare as equal.
        /// </summary>
        public int Compare(bReplayFrame x, bReplayFrame y)
        {
            return x.time.CompareTo(y.time);
        }
    }
}

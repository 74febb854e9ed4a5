using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.GameplayElements.Beatmaps;

/// <summary>
/// One line of a beatmap list: the beatmap's artist, title and difficulty; a click picks it.
/// </summary>
internal sealed class BeatmapPanel
{
    internal readonly Beatmap Beatmap;
    internal readonly TextSprite Text;

    internal BeatmapPanel(Beatmap beatmap, Vector2 position, EventHandler onClick)
    {
        Beatmap = beatmap;
        Text = new TextSprite(beatmap.GetDisplayArtist() + " - " + beatmap.GetDisplayTitle() + " [" + beatmap.difficultyName + "]", 12f, position, Vector2.Zero, 0.9f, true, Color.White, false);
        Text.IsClickable = true;
        Text.Tag = this;
        Text.AddClickHandler(onClick);
    }

    internal void SetSelected(bool selected) => Text.SetTextColour(selected ? new Color(254, 220, 97) : Color.White);
}

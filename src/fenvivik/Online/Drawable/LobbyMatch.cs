/*
 * Builds a lobby row's background panel and three text sprites on the first DrawAt, then on each
 * call refreshes their text from the match and moves every sprite to the given position plus its
 * own offset. Refresh does nothing until those sprites exist. CompareTo orders rows for the match
 * list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common.Bancho.Objects;

namespace fenvivik.Online.Drawable
{
    /// <summary>
    /// A row of the lobby's match list: the match's name, beatmap and player count on a panel.
    /// </summary>
    public class LobbyMatch : IComparable<LobbyMatch>
    {
        internal bMatch match;
        internal List<Sprite> drawables;
        internal bool isHighlighted;
        /// <summary>
        /// Kept in step with drawables by add, so offsets[i] is the offset of drawables[i] from the
        /// row's position.
        /// </summary>
        private readonly List<Vector2> offsets = new List<Vector2>();
        private TextSprite nameText;
        private TextSprite beatmapText;
        private TextSprite playersText;

        internal LobbyMatch(bMatch match)
        {
            this.match = match;
        }

        /// <summary>
        /// Puts the row at the position; true when its sprites were made by this call.
        /// </summary>
        internal bool DrawAt(Vector2 position)
        {
            bool created = drawables == null;
            if (created)
            {
                drawables = new List<Sprite>();
                // The background panel is index 0, and it alone is made clickable below.
                add(new Sprite(GameBase.WhitePixel, SpriteType.Solid, Anchor.TopLeft, Origin2.TopLeft, position, 0.8f, true, new Color(0, 0, 0, 120), null) { Size = new Vector2(400f, 46f), Scale = 1.6f }, Vector2.Zero);
                drawables[0].IsClickable = true;
                // With no password, a click joins at once with an empty password; otherwise a
                // panel for the match opens.
                drawables[0].AddClickHandler((s, e) => { if (string.IsNullOrEmpty(match.gamePassword)) LobbyScreen.JoinMatch(match.matchId, string.Empty); else new MultiplayerMatchPanel(match); });
                add(nameText = new TextSprite(string.Empty, 14f, position, 0.81f, true, Color.White), new Vector2(4f, 2f));
                add(beatmapText = new TextSprite(string.Empty, 11f, position, 0.81f, true, Color.LightGray), new Vector2(4f, 20f));
                add(playersText = new TextSprite(string.Empty, 11f, position, 0.81f, true, Color.White), new Vector2(330f, 2f));
            }
            // Runs on every call, so the text follows the match data even when the sprites already
            // exist.
            Refresh();
            for (int i = 0; i < drawables.Count; i++)
                drawables[i].Velocity = position + offsets[i];
            return created;
        }

        /// <summary>
        /// Shows the match's current settings.
        /// </summary>
        internal void Refresh()
        {
            // Before the first DrawAt there are no text sprites to update.
            if (nameText == null)
                return;
            nameText.Text = match.gameName ?? string.Empty;
            beatmapText.Text = match.beatmapName ?? string.Empty;
            playersText.Text = match.slotUsedCount + @"/" + match.slotOpenCount;
        }

        private void add(Sprite sprite, Vector2 offset)
        {
            drawables.Add(sprite);
            offsets.Add(offset);
        }

        /// <summary>
        /// Open matches before running ones, then the fuller first, then the newest.
        /// </summary>
        public int CompareTo(LobbyMatch other)
        {
            // false sorts before true, so matches not in progress come first.
            int result = match.inProgress.CompareTo(other.match.inProgress);
            // The operands are reversed for descending order: with 5 and 3 players, the 5-player
            // match sorts first.
            if (result == 0)
                result = other.match.slotUsedCount.CompareTo(match.slotUsedCount);
            // Ties put the higher match id first.
            return result != 0 ? result : other.match.matchId.CompareTo(match.matchId);
        }
    }
}

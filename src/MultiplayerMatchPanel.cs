/*
 * A password prompt for joining one match: the focused text box's commit calls
 * LobbyScreen.JoinMatch with the match id and the typed text, then closes the overlay. The grey
 * Cancel button gets no action of its own, and disposal releases the text box before the base
 * overlay.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;

internal sealed class MultiplayerMatchPanel : FadeOverlay 
{
    readonly fenvivik_common.Bancho.Objects.bMatch match;

    TextBox2 textBox;
    readonly List<Sprite> sprites = new List<Sprite>();

    internal MultiplayerMatchPanel(fenvivik_common.Bancho.Objects.bMatch match)
        : base(StringTable.Lookup(1402530751), true)
    {
        this.match = match;
        // The match's password; Enter joins with it.
        textBox = new TextBox2(string.Empty, 14f, new Vector2(100f, bottomOffset), 440f, 0.95f, true);
        textBox.Input.AddCommitHandler(OnCommit);
        overlayContainer.Add(textBox.Children);
        textBox.SetFocus(true);
        // Moves the layout offset past the box, so the button added next sits 40 units lower.
        bottomOffset += 40f;
        AddButton(fenvivik_common.Helpers.LocalisationManager.GetString(fenvivik_common.Helpers.FenvivikString.Cancel), Microsoft.Xna.Framework.Graphics.Color.Gray, null);
    }

    private void OnCommit()
    {
        LobbyScreen.JoinMatch(match.matchId, textBox.Text);
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        textBox.Dispose();
        base.Dispose(disposing);
    }
}

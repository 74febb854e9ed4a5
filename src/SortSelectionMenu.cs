/*
 * Fade overlay with a localised title that stores the match and chat channel it was opened for;
 * the constructor leaves the other fields unset.
 */
using fenvivik_common.Helpers;
using System.Collections.Generic;

internal sealed class SortSelectionMenu : FadeOverlay
{
    private LobbyMatchData match;
    private ChatChannel channel;
    private CollapsibleSection section;
    private TextBox2 searchBox;
    private List<TextSprite> entries;

    public SortSelectionMenu(LobbyMatchData match, ChatChannel channel)
        : base(LocalisationManager.GetString((FenvivikString)1207), false)
    {
        this.match = match;
        this.channel = channel;
    }
}

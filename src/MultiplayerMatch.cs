/*
 * Extends a base match with an array of player stats that runs parallel to the slot ids. All three
 * constructors end with SendPassword set. The copy constructor passes the source's settings to the
 * full constructor and then takes its slot ids. The reader constructor lets the base read the
 * match and then looks up stats for each occupied slot.
 */
using fenvivik_common.Bancho.Objects;

internal sealed class MultiplayerMatch : fenvivik_common.Bancho.Objects.bMatch
{
	public LobbyMatchData[] players = new LobbyMatchData[fenvivik_common.Bancho.Objects.bMatch.MAX_PLAYERS];

	public MultiplayerMatch(fenvivik_common.Bancho.Objects.bMatch match) : this(match.matchType, match.matchScoringType, match.matchTeamType, match.playMode, match.gameName, match.gamePassword, match.slotOpenCount, match.beatmapName, match.beatmapChecksum, match.beatmapId, match.activeMods, match.hostId, match.specialModes, match.Seed)
	{
		base.slotId = match.slotId;
	}

	internal MultiplayerMatch(fenvivik_common.MatchTypes matchType, fenvivik_common.MatchScoringTypes scoringType, fenvivik_common.MatchTeamTypes teamType, fenvivik_common.PlayModes playMode, string gameName, string gamePassword, int slotOpenCount, string beatmapName, string beatmapChecksum, int beatmapId, fenvivik_common.Mods activeMods, int hostId, fenvivik_common.Bancho.Objects.MultiSpecialModes specialModes, int seed) : base(matchType, scoringType, teamType, playMode, gameName, gamePassword, slotOpenCount, beatmapName, beatmapChecksum, beatmapId, activeMods, hostId, specialModes, seed)
	{
		base.SendPassword = true;
	}

	internal MultiplayerMatch(fenvivik_common.Helpers.SerializationReader reader) : base(reader)
	{
		base.SendPassword = true;
		for (int i = 0; i < bMatch.MAX_PLAYERS; i++)
		{
			// A slot id of -1 marks an empty slot and sets its entry to null. An occupied slot
			// whose lookup returns null keeps its current entry, which is null in a new array.
			if (base.slotId[i] != -1)
			{
				LobbyMatchData player = BanchoSession.GetUserStats(base.slotId[i], true);
				if (player != null)
				{
					this.players[i] = player;
				}
			}
			else
			{
				this.players[i] = null;
			}
		}
	}
}

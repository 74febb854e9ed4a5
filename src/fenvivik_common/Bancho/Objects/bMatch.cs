using System.Linq;
using fenvivik_common.Helpers;

namespace fenvivik_common.Bancho.Objects
{
    /// <summary>
    /// A multiplayer match as the server and the clients exchange it: settings and one entry per
    /// slot (user id, status, team, mods).
    /// </summary>
    public class bMatch : bSerializable
    {
        public const int MAX_PLAYERS = 8;

        public int matchId;
        public bool inProgress;
        public MatchTypes matchType;
        public MatchScoringTypes matchScoringType;
        public MatchTeamTypes matchTeamType;
        public PlayModes playMode;
        public string gameName;
        public string gamePassword;
        public string beatmapName;
        public string beatmapChecksum;
        public int beatmapId;
        public Mods activeMods;
        public int hostId;
        public MultiSpecialModes specialModes;
        public int Seed;
        public int[] slotId = new int[MAX_PLAYERS];
        public SlotStatus[] slotStatus = new SlotStatus[MAX_PLAYERS];
        public SlotTeams[] slotTeam = new SlotTeams[MAX_PLAYERS];
        public Mods[] slotMods = new Mods[MAX_PLAYERS];
        /// <summary>
        /// Whether the password itself is written; otherwise only whether there is one.
        /// </summary>
        public bool SendPassword;

        /// <summary>
        /// The first slotOpenCount slots start open, the others locked.
        /// </summary>
        public bMatch(MatchTypes matchType, MatchScoringTypes scoringType, MatchTeamTypes teamType, PlayModes playMode, string gameName, string gamePassword, int slotOpenCount, string beatmapName, string beatmapChecksum, int beatmapId, Mods activeMods, int hostId, MultiSpecialModes specialModes, int seed)
        {
            this.matchType = matchType;
            matchScoringType = scoringType;
            matchTeamType = teamType;
            this.playMode = playMode;
            this.gameName = gameName;
            this.gamePassword = gamePassword;
            this.beatmapName = beatmapName;
            this.beatmapChecksum = beatmapChecksum;
            this.beatmapId = beatmapId;
            this.activeMods = activeMods;
            this.hostId = hostId;
            this.specialModes = specialModes;
            Seed = seed;
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                slotId[i] = -1;
                slotStatus[i] = i < slotOpenCount ? SlotStatus.Open : SlotStatus.Locked;
            }
        }

        public bMatch(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            matchId = sr.ReadInt32();
            inProgress = sr.ReadBoolean();
            matchType = (MatchTypes)sr.ReadByte();
            activeMods = (Mods)sr.ReadInt32();
            gameName = sr.ReadString();
            gamePassword = sr.ReadString();
            beatmapName = sr.ReadString();
            beatmapId = sr.ReadInt32();
            beatmapChecksum = sr.ReadString();
            for (int i = 0; i < MAX_PLAYERS; i++)
                slotStatus[i] = (SlotStatus)sr.ReadByte();
            for (int i = 0; i < MAX_PLAYERS; i++)
                slotTeam[i] = (SlotTeams)sr.ReadByte();
            for (int i = 0; i < MAX_PLAYERS; i++)
                slotId[i] = sr.ReadInt32();
            hostId = sr.ReadInt32();
            playMode = (PlayModes)sr.ReadByte();
            matchScoringType = (MatchScoringTypes)sr.ReadByte();
            matchTeamType = (MatchTeamTypes)sr.ReadByte();
            specialModes = (MultiSpecialModes)sr.ReadByte();
            for (int i = 0; i < MAX_PLAYERS; i++)
                slotMods[i] = (Mods)sr.ReadInt32();
            Seed = sr.ReadInt32();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(matchId);
            sw.Write(inProgress);
            sw.Write((byte)matchType);
            sw.Write((int)activeMods);
            sw.Write(gameName);
            sw.Write(SendPassword || string.IsNullOrEmpty(gamePassword) ? gamePassword : string.Empty);
            sw.Write(beatmapName);
            sw.Write(beatmapId);
            sw.Write(beatmapChecksum);
            foreach (SlotStatus s in slotStatus)
                sw.Write((byte)s);
            foreach (SlotTeams t in slotTeam)
                sw.Write((byte)t);
            foreach (int id in slotId)
                sw.Write(id);
            sw.Write(hostId);
            sw.Write((byte)playMode);
            sw.Write((byte)matchScoringType);
            sw.Write((byte)matchTeamType);
            sw.Write((byte)specialModes);
            foreach (Mods m in slotMods)
                sw.Write((int)m);
            sw.Write(Seed);
        }

        public int slotUsedCount => slotStatus.Count(s => (s & SlotStatus.HasPlayer) > 0);

        public int slotReadyCount => slotStatus.Count(s => s == SlotStatus.Ready);

        public int slotOpenCount => slotStatus.Count(s => s != SlotStatus.Locked);

        public bool TeamMode => matchTeamType == MatchTeamTypes.TeamVs || matchTeamType == MatchTeamTypes.TagTeamVs;

        /// <summary>
        /// Outside team modes any line-up is valid; in them both teams need a player.
        /// </summary>
        public bool HasValidTeams
        {
            get
            {
                if (!TeamMode)
                    return true;
                bool blue = false, red = false;
                for (int i = 0; i < MAX_PLAYERS; i++)
                {
                    if ((slotStatus[i] & SlotStatus.HasPlayer) == 0)
                        continue;
                    blue |= slotTeam[i] == SlotTeams.Blue;
                    red |= slotTeam[i] == SlotTeams.Red;
                }
                return blue && red;
            }
        }

        /// <summary>
        /// The slot holding the user, or -1.
        /// </summary>
        public int findPlayerFromId(int userId) => System.Array.IndexOf(slotId, userId);
    }
}

using System.IO;
using fenvivik_common;
using fenvivik_common.Bancho.Objects;
using fenvivik_common.Bancho.Requests;
using fenvivik_common.Helpers;
using Xunit;

public class OnlineTests
{
    static bMatch NewMatch() => new bMatch(MatchTypes.Standard, MatchScoringTypes.Score, MatchTeamTypes.TeamVs, PlayModes.Fenvivik, "game", "secret", 4, "map", "hash", 7, Mods.None, 1, MultiSpecialModes.None, 42);

    [Fact]
    public void RequestIsTypeLengthPayload()
    {
        MemoryStream stream = new MemoryStream();
        SerializationWriter writer = new SerializationWriter(stream);
        new Request(RequestType.Client_MatchChangeSlot, 3).WriteTo(writer);
        writer.Flush();
        SerializationReader reader = new SerializationReader(new MemoryStream(stream.ToArray()));
        Assert.Equal((ushort)RequestType.Client_MatchChangeSlot, reader.ReadUInt16());
        Assert.Equal(4, reader.ReadInt32());
        Assert.Equal(3, reader.ReadInt32());
    }

    [Fact]
    public void MatchRoundTripsAndKeepsSlotRules()
    {
        bMatch match = NewMatch();
        match.SendPassword = true;
        match.slotId[0] = 1;
        match.slotStatus[0] = SlotStatus.Ready;
        match.slotTeam[0] = SlotTeams.Blue;
        match.slotId[2] = 5;
        match.slotStatus[2] = SlotStatus.NotReady;
        match.slotTeam[2] = SlotTeams.Blue;
        MemoryStream stream = new MemoryStream();
        SerializationWriter writer = new SerializationWriter(stream);
        match.WriteToStream(writer);
        writer.Flush();
        bMatch read = new bMatch(new SerializationReader(new MemoryStream(stream.ToArray())));
        Assert.Equal("secret", read.gamePassword);
        Assert.Equal(42, read.Seed);
        Assert.Equal(2, read.slotUsedCount);
        Assert.Equal(1, read.slotReadyCount);
        Assert.Equal(4, read.slotOpenCount);
        Assert.Equal(SlotStatus.Locked, read.slotStatus[5]);
        Assert.Equal(2, read.findPlayerFromId(5));
        Assert.False(read.HasValidTeams);
        read.slotTeam[2] = SlotTeams.Red;
        Assert.True(read.HasValidTeams);
    }
}

/*
 * Shows the team results of a multiplayer match: a banner naming the winning team (or the local
 * player's team when neither wins), and for each team a selectable list whose first entry is the
 * team total and whose other entries are its players. Team totals are built by summing the
 * players' scores. Choosing an entry loads that score through LoadScore. Disposing the screen
 * disposes the match scoreboard and resets the multiplayer state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common;
using fenvivik.Configuration;
using fenvivik.Graphics;
using fenvivik.Graphics.Primitives;
using fenvivik.Graphics.Skinning;
using fenvivik.Graphics.Sprites;
using fenvivik.GameModes.Ranking;
using System.Collections.Generic;
using fenvivik.GameModes.Edit;
using fenvivik.GameplayElements.HitObjects;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.Helpers;
using fenvivik_common.Helpers;
using fenvivik.GameModes.Play;
internal sealed partial class TeamSlotScreen : ResultsScreen4
{
	internal TeamSlotScreen(fenvivik.Framework.Game d) : base(d)
	{
	}

	public override void Initialize()
	{
		base.Initialize();
		Player.MatchScoreBoard.Sprites.IsHitTestable = true;
		Player.MatchScoreBoard.Sprites.Scale = 1f;
		// Replay input is switched off under the recorder's lock, so a replay frame cannot be read
		// halfway through the reset.
		lock (ReplayRecorder.SyncRoot)
		{
			InputState.SetReplaying(false);
			InputState.ReplaySeen = false;
			InputState.ReplayFrame = 0;
		}
		TextSprite teamText = null;
		int i;
		SlotTeams slotTeams = MultiplayerMode.LocalPlayerSlot.GetTeam();
		if (MultiplayerMode.TeamWins(SlotTeams.Blue))
		{
			// Player-side team lookups (MultiplayerMode.TeamWins) take priority; the slot team from
			// MultiplayerMode.LocalPlayerSlot is used only when neither Blue nor Red matches.
			teamText = new TextSprite(StringTable.Lookup(1402511017), 20f, new Vector2((float)(fenvivik.GameBase.Window.GetWidth() / 2), 85f), Vector2.Zero, 1f, true, Color.Blue, false);
		}
		else if (MultiplayerMode.TeamWins(SlotTeams.Red))
		{
			teamText = new TextSprite(StringTable.Lookup(1402510929), 20f, new Vector2((float)(fenvivik.GameBase.Window.GetWidth() / 2), 85f), Vector2.Zero, 1f, true, Color.Red, false);
		}
		else
		{
			switch (slotTeams)
			{
			case SlotTeams.Blue:
				teamText = new TextSprite(StringTable.Lookup(1402510970), 20f, new Vector2((float)(fenvivik.GameBase.Window.GetWidth() / 2), 85f), Vector2.Zero, 1f, true, Color.Blue, false);
				break;
			case SlotTeams.Red:
				teamText = new TextSprite(StringTable.Lookup(1402510948), 20f, new Vector2((float)(fenvivik.GameBase.Window.GetWidth() / 2), 85f), Vector2.Zero, 1f, true, Color.Red, false);
				break;
			}
		}
		teamText.SetBold(true);
		teamText.Origin = Anchor.Centre;
		HudSprites.Add(teamText);
		const int difH = 113;
		// Both lists sit at y 113, blue at x 56 and red 224 px from the right edge.
		this.blueNumbers = new SelectableGroup(HudSprites, 3, new Vector2(56f, difH), 0.8f, true, Color.BlueViolet, 40, false);
		this.redNumbers = new SelectableGroup(HudSprites, 3, new Vector2((float)(fenvivik.GameBase.Window.GetWidth() - 224), difH), 0.8f, true, Color.BlueViolet, 40, false);
		// Option 0 of each list is the team total; players are added with value slot index + 1,
		// which SelectEntry maps back.
		this.blueNumbers.AddOption(StringTable.Lookup(1402510863), 0, false);
		this.redNumbers.AddOption(StringTable.Lookup(1402510863), 0, false);
		this.blueNumbers.SelectSilently(0);
		this.redNumbers.SelectSilently(0);
		this.blueNumbers.OnSelectionChanged += new EventHandler(this.OnBlueSelected);
		this.redNumbers.OnSelectionChanged += new EventHandler(this.OnRedSelected);
		int count = MultiplayerMode.lastPlayerList.Count;
		// Null slots are skipped but still use up their index, and any team other than Blue is
		// listed on the red side.
		for (i = 0; i < count; i++)
		{
			MatchSlot slot = MultiplayerMode.lastPlayerList[i];
			if (slot != null)
			{
				((slot.GetTeam() == SlotTeams.Blue) ? this.blueNumbers : this.redNumbers).AddOption(slot.Name, i + 1, false);
			}
		}
		// The banner's Y offset depends on SkinResources.SkinVersionAtLeast2(): 107 when it returns true,
		// otherwise 97.
		Sprite leftBanner = new Sprite(TextureLoader.Load(StringTable.Lookup(1402503811), SkinSource.All, (TextureAtlas)null), SpriteType.TopLeft, Anchor.TopLeft, Origin2.Game, new Vector2(1f, (float)(SkinResources.SkinVersionAtLeast2() ? 107 : 97)), 0.79f, true, Color.White, (object)null)
		{
			Opacity = 1f,
			Size = new Vector2(0.715f, 0.77f)
		};
		Sprite rightBanner = new Sprite(TextureLoader.Load(StringTable.Lookup(1402503811), SkinSource.All, (TextureAtlas)null), SpriteType.TopLeft, Anchor.TopLeft, Origin2.Game, new Vector2((float)(fenvivik.GameBase.Window.GetWidth() - 279), (float)(SkinResources.SkinVersionAtLeast2() ? 107 : 97)), 0.79f, true, Color.White, (object)null)
		{
			Opacity = 1f,
			Size = new Vector2(0.715f, 0.77f)
		};
		HudSprites.Add(leftBanner);
		HudSprites.Add(rightBanner);
		this.ShowTeamLists();
		// The score counters are created only after the banners are added, then set to zero
		// through SelectEntry.
		this.textCountBlue = this.GetTeamTotal(SlotTeams.Blue);
		this.textCountRed = this.GetTeamTotal(SlotTeams.Red);
		// With instant set, only the selection changes and no score is loaded.
		this.SelectEntry(SlotTeams.Blue, 0, true);
		this.SelectEntry(SlotTeams.Red, 0, true);
		this.lastGameMode = Player.GetCurrentMode();
	}

	public override void Draw()
	{
		base.Draw();
		Player.MatchScoreBoard.Draw();
	}

	public override void Update()
	{
		base.Update();
	}

	protected override void Dispose(bool disposing)
	{
		// The match scoreboard is disposed and the multiplayer state reset before the base screen
		// is disposed.
		if (Player.MatchScoreBoard != null)
		{
			Player.MatchScoreBoard.Dispose();
		}
		MultiplayerMode.Reset();
		base.Dispose(disposing);
	}

	private readonly List<Sprite> bgs1 = new List<Sprite>();

	private readonly List<Sprite> bgs2 = new List<Sprite>();

	private readonly List<Sprite> bgsA = new List<Sprite>();

	private PlayModes lastGameMode;

	private CurveGraph barRed;

	private Score textCountRed;

	private SelectableGroup redNumbers;

	private CurveGraph barBlue;

	private Score textCountBlue;

	private SelectableGroup blueNumbers;

	protected Vector2 ContentOffset;

	/// <summary>
	/// Shows both teams' name lists, blue then red.
	/// </summary>
	private void ShowTeamLists()
	{
		bgs1.AddRange(blueNumbers.Sprites);
		bgs2.AddRange(redNumbers.Sprites);
		// Each row fades in over 200 ms, 50 ms after the one above; the fourth row starts at 150.
		for (int i = 0; i < bgs1.Count; i++)
			bgs1[i].FadeIn(200, EasingType.None, 50 * i);
		for (int i = 0; i < bgs2.Count; i++)
			bgs2[i].FadeIn(200, EasingType.None, 50 * i);
	}

	/// <summary>
	/// The team's combined score from its players' final scores.
	/// </summary>
	private Score GetTeamTotal(SlotTeams team)
	{
		// Hit counts and total score are summed, but max combo is the highest single player's;
		// combos of 300 and 450 give 450.
		Score total = new Score { PlayerName = team.ToString(), BeatmapHash = Session?.BeatmapHash ?? string.Empty };
		foreach (PlayerSlotDisplay slot in MultiplayerMode.lastPlayerList)
		{
			if (slot == null || slot.GetTeam() != team || slot.Player == null)
				continue;
			Score s = slot.Player;
			total.Count300 += s.Count300;
			total.Count100 += s.Count100;
			total.Count50 += s.Count50;
			total.CountGeki += s.CountGeki;
			total.CountKatu += s.CountKatu;
			total.CountMiss += s.CountMiss;
			total.TotalScore += s.TotalScore;
			total.MaxCombo = Math.Max(total.MaxCombo, s.MaxCombo);
		}
		return total;
	}

	/// <summary>
	/// Picks the team's entry: 0 is the team total, n the player of slot n-1; unless instant the
	/// score is shown.
	/// </summary>
	private void SelectEntry(SlotTeams team, int index, bool instant)
	{
		(team == SlotTeams.Blue ? blueNumbers : redNumbers).SelectSilently(index);
		// Index 0 is the team total, and n is the player of slot n − 1; an empty slot or a missing
		// score loads nothing.
		Score score = index == 0 ? (team == SlotTeams.Blue ? textCountBlue : textCountRed) : MultiplayerMode.lastPlayerList[index - 1]?.Player;
		if (!instant && score != null)
			LoadScore(score);
	}

	/// <summary>
	/// The sender's Target is the option value given in AddOption.
	/// </summary>
	private void OnBlueSelected(object sender, EventArgs e) => SelectEntry(SlotTeams.Blue, (int)((TruncatedLabel)sender).Target, false);

	private void OnRedSelected(object sender, EventArgs e) => SelectEntry(SlotTeams.Red, (int)((TruncatedLabel)sender).Target, false);
}

internal sealed class BeatmapItemComparer : IComparer<HitObjectDrawable>
{
	internal BeatmapItemComparer(Comparison<Beatmap> comp)
	{
		this.comp = comp;
	}

	public int Compare(HitObjectDrawable o1, HitObjectDrawable o2)
	{
		// The same item compares equal. An item with no source beatmap sorts before the other;
		// otherwise the given comparison decides.
		if (ReferenceEquals(o1, o2))
		{
			return 0;
		}
		Beatmap beatmap = o1.SourceBeatmap;
		Beatmap beatmap2 = o2.SourceBeatmap;
		if (beatmap == null)
		{
			return -1;
		}
		if (beatmap2 == null)
		{
			return 1;
		}
		return this.comp(beatmap, beatmap2);
	}

	private readonly Comparison<Beatmap> comp;
}

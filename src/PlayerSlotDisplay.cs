internal partial class PlayerSlotDisplay : MatchSlot
{
	internal DownloadSprite Avatar2;
	internal Sprite NameLabel;
	private Sprite statusIcon;
	public fenvivik_common.Bancho.Objects.bScoreFrame Score2;
	internal PlayerSlotDisplay(int team, LobbyMatchData parent, fenvivik_common.MatchScoringTypes scoring, fenvivik_common.PlayModes mode, fenvivik_common.SlotTeams teamType, fenvivik_common.Mods mod = fenvivik_common.Mods.None) : base(team, parent.GetDisplayName(), mode)
	{
		Position = new Microsoft.Xna.Framework.Vector2(32.4f, 0);
		SetTeam(teamType);
		ScoringType = scoring;
		Mods = mod;
		// The avatar starts at opacity 0, so it stays hidden until the loaded callback fades it
		// in.
		Avatar2 = new DownloadSprite(null, null, 0, new Microsoft.Xna.Framework.Vector2(-15.6f, 12.51f), 0.920001f) { Opacity = 0 };
		parent.SetAvatar(Avatar2, 51);
		// The name label is placed just in front of Background.Depth. It starts transparent and is
		// faded out.
		NameLabel = new Sprite(TextureLoader.Load(StringTable.Lookup(1402532536), fenvivik.Graphics.Skinning.SkinSource.All), SpriteType.Default, Anchor.BottomRight, Origin2.Default, new Microsoft.Xna.Framework.Vector2(86f, 30f), Background.Depth + 0.000001f, true, Microsoft.Xna.Framework.Graphics.Color.White) { Opacity = 0 };
		NameLabel.FadeOut(true);
		Sprites.Add(NameLabel);
		Sprites.Add((Sprite)Avatar2);
		// The callback is registered after the avatar is in Sprites, so the fade applies to the
		// sprite being drawn.
		FadeInAvatarOnLoad();
	}

	/// <summary>
	/// The avatar fades in once its image has loaded.
	/// </summary>
	private void FadeInAvatarOnLoad()
	{
		Avatar2.SetLoadedCallback(() => Avatar2.FadeIn(300));
	}
}

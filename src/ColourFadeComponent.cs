internal partial class ColourFadeComponent : fenvivik.Framework.GameComponent
{
	protected HitObjectManager Host;
	protected SpriteManager2 FadeSprite;
	protected int FadeStartTime;
	protected Microsoft.Xna.Framework.Graphics.Color ColourA = new Microsoft.Xna.Framework.Graphics.Color((byte)50, (byte)188, (byte)231);
	protected Microsoft.Xna.Framework.Graphics.Color ColourB = new Microsoft.Xna.Framework.Graphics.Color((byte)87, (byte)227, (byte)19);
	protected Microsoft.Xna.Framework.Graphics.Color ColourC = new Microsoft.Xna.Framework.Graphics.Color((byte)218, (byte)174, (byte)70);
	internal ColourFadeComponent(fenvivik.Framework.Game game, HitObjectManager beatmap) : base(game)
	{
		Host = beatmap;
		// The sprite manager starts at Scale 0, so the fade step in Update does nothing until
		// Scale is set above 0.
		FadeSprite = new SpriteManager2(true);
		FadeSprite.Scale = 0f;
		SetFadeStartTime();
	}

	public override void Update()
	{
		// && binds tighter than ||, so the two drive-mode tests form one term. The block runs when
		// play is paused, when the current time has passed FadeStartTime, or when the drive mode
		// is neither Normal nor Control.
		if (Player.PlayfieldPaused || TimingHelper.CurrentTime > FadeStartTime || Player.Current.DriveMode != PlayDriveMode.Normal && Player.Current.DriveMode != PlayDriveMode.Control)
		{
			if (FadeSprite.Scale > 0f)
			{
				// Alpha is computed from the Scale before it shrinks. For example, Scale 0.2 at
				// FrameRatio 1 gives alpha max(0, 1 - 0.8 - 0.04) = 0.16, and then Scale becomes
				// 0.16.
				FadeSprite.Alpha = (float)System.Math.Max(0, 1f - 4f * FadeSprite.Scale - 0.04f * fenvivik.GameBase.FrameRatio);
				FadeSprite.Scale = (float)System.Math.Max(0, FadeSprite.Scale - 0.04f * fenvivik.GameBase.FrameRatio);
			}
		}
	}

	// The fade starts once the first object is due.
	private void SetFadeStartTime()
	{
		// With no host, no object list or an empty list, the start time falls back to 0.
		FadeStartTime = Host != null && Host.HitObjects != null && Host.HitObjects.Count > 0 ? Host.HitObjects[0].StartTime : 0;
	}

	internal void Clear()
	{
		FadeSprite.Reset();
	}
}

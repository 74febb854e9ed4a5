/*
 * Draws falling particles over the spectrum visualizer while song preview is enabled. Update
 * spawns particles at a rate set by the audio channel level, or at a fixed rate during kiai, and
 * moves each one through UpdateParticle. A particle falls until it lands on a heap kept per pixel
 * column in columnHeights; landing raises the heap and starts the particle's fade. Update also
 * lets the heap sink slowly and pushes particles against changes in the scaled mouseDelta.
 * Initialize must run before Update, since it allocates the heap and the particle template.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.GameModes.Play;
using fenvivik.Graphics;
using fenvivik.Graphics.Drawables;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.Graphics.Skinning;
using fenvivik.Graphics.Sprites;
using fenvivik.Helpers;
using fenvivik_common;
using fenvivik_common.Helpers;
using System;
using System.Runtime.CompilerServices;
using Un4seen.Bass;

internal sealed partial class AudioVisualizerOverlay : SpectrumVisualizer
{
	private fenvivik.Graphics.pTexture particleTexture = null;

	private SpriteManager2 particleLayer = new SpriteManager2(true)
	{
		IsInteractive = false
	};

	private Sprite particleTemplate = null;

	/// <summary>
	/// One column per horizontal pixel plus one, so a particle whose X equals the window width
	/// still has a column.
	/// </summary>
	private int columnCount = GameBase.Window.GetWidth() + 1;

	/// <summary>
	/// Heap top per column in screen Y. A value of 0 means the column is empty and the floor is the
	/// window height; smaller values are higher on screen.
	/// </summary>
	private float[] columnHeights = null;

	/// <summary>
	/// Previous scaled mouseDelta. Zero means none has been seen yet, so the first movement is only
	/// recorded.
	/// </summary>
	private Vector2 lastOffset = Vector2.Zero;

	private float elapsed = 0f;

	public AudioVisualizerOverlay()
	{
	}

	public override void Initialize()
	{
		columnHeights = new float[columnCount];
		base.Initialize();
		DrawQueue drawQueue = new DrawQueue();
		particleTexture = TextureLoader.Load(StringTable.Lookup(1402530181));
		// A texture is picked by play mode only when the first lookup returns null.
		if (particleTexture == null)
		{
			switch (Player.GetCurrentMode())
			{
			case PlayModes.CatchTheBeat:
				particleTexture = TextureLoader.Load(StringTable.Lookup(1402530229));
				break;
			case PlayModes.Taiko:
				particleTexture = TextureLoader.Load(StringTable.Lookup(1402530141));
				break;
			case PlayModes.FenvivikMania:
				particleTexture = TextureLoader.Load(StringTable.Lookup(1402530118));
				break;
			default:
				particleTexture = TextureLoader.Load(StringTable.Lookup(1402530159));
				break;
			}
		}
		particleTemplate = new Sprite(particleTexture, Anchor.Centre, Vector2.Zero);
		particleTemplate.Origin = Anchor.Centre;
		particleTemplate.Additive = true;
		particleTemplate.IsStatic = true;
	}

	protected override void Dispose(bool c)
	{
		particleLayer.Dispose();
		base.Dispose(c);
	}

	public override void Draw()
	{
		particleLayer.Draw();
		base.Draw();
	}

	public override void Update()
	{
		if (GameBase.IsWindowShown)
		{
			if (particleLayer.Items.Count > 0)
			{
				Vector2 offset = InputState.mouseDelta / (float)GameBase.Window.GetRatio();
				if (lastOffset != Vector2.Zero && lastOffset != offset)
				{
					particleLayer.Items.ForEach(delegate(Drawable2 particle)
					{
						particle.Velocity -= (offset - lastOffset) * 3f;
					});
				}
				lastOffset = offset;
				for (int i = 0; i < columnCount; i++)
				{
					// Heap columns sink by 0.05 per update toward the window height. Empty columns
					// and columns already at the bottom are left alone, and this runs only while
					// particles exist.
					if (columnHeights[i] > 0f && columnHeights[i] < GameBase.Window.GetHeight())
					{
						columnHeights[i] += 0.05f;
					}
				}
			}
			if (ConfigBindings.EnableSongSelectPreview.Value)
			{
				int level = 0;
				// If reading the level fails, it stays 0, which gives the lowest spawn chance.
				try
				{
					if (TimingHelper.AudioTrack?.GetChannel() != null)
					{
						level = Bass.BASS_ChannelGetLevel(TimingHelper.AudioTrack.GetChannel());
					}
				}
				catch
				{
				}
				int left = Utils.LowWord32(level);
				int right = Utils.HighWord32(level);
				// Outside kiai the spawn chance is 0.4 times the level share, clamped to 0.1..0.5,
				// so it ranges from 0.04 to 0.2. For example, left + right = 50000 gives
				// 20000/35536 ≈ 0.56, which is clamped to 0.5 for a chance of 0.2.
				float chance = (TimingHelper.IsKiaiActive() ? 0.5f : (Math.Min(0.5f, Math.Max(0.1f, (left + right - 30000) / 35536f)) * 0.4f));
				if (RandomSource.NextFloat() > 1f - chance)
				{
					Sprite particle = particleTemplate.Clone();
					// Velocity is used as the particle's position throughout: X is a random spot
					// across the window and Y starts 50 above the top.
					particle.Velocity = new Vector2(RandomSource.NextFloat((float)GameBase.Window.GetWidth()), -50f);
					particle.Opacity = RandomSource.NextFloat(0.7f);
					particle.Scale = RandomSource.NextFloat(0.1f, 0.6f);
					// Variant in [-500, 500) becomes a sideways drift of up to one unit per frame
					// in UpdateParticle, and Parent in [-2, 2) sets the turn rate.
					particle.Variant = RandomSource.Next(-500, 500);
					particle.Parent = RandomSource.Next(-2, 2);
					particleLayer.Add(particle);
				}
			}
		}
		particleLayer.Items.ForEach(UpdateParticle);
		base.Update();
	}

	/// <summary>
	/// A particle falls, drifting by its Variant and turning by its Parent, until it settles on the heap in its columns and fades.
	/// </summary>
	private void UpdateParticle(Drawable2 particle)
	{
		// IsStatic marks a particle that is still falling. It is cleared on landing, so settled
		// particles return here while their fade runs.
		if (!particle.IsStatic)
			return;
		float frame = (float)GameBase.FrameRatio;
		// Per frame ratio, this adds Variant/500 sideways and 0.5 + 2·Scale downward. With Scale
		// from 0.1 to 0.6, the fall speed is 0.7 to 1.7.
		particle.Velocity += new Vector2(particle.Variant / 500f, 0.5f + particle.Scale * 2f) * frame;
		particle.Rotation += (particle.Parent is int turn ? turn : 0) * 0.01f * frame;
		// The clamped X coordinate picks the heap column under the particle.
		int column = Math.Max(0, Math.Min(columnCount - 1, (int)particle.Velocity.X));
		float floor = columnHeights[column] > 0f ? columnHeights[column] : GameBase.Window.GetHeight();
		if (particle.Velocity.Y < floor)
			return;
		// Landing widens the heap by Scale·8 columns on each side and raises it to Scale·4 above
		// the floor that was hit. For example, Scale 0.5 on an empty column of a 600-high window
		// sets columns c−4..c+4 to 598, unless a column is already higher.
		int spread = (int)(particle.Scale * 8f);
		for (int i = Math.Max(0, column - spread); i <= Math.Min(columnCount - 1, column + spread); i++)
			columnHeights[i] = Math.Min(columnHeights[i] > 0f ? columnHeights[i] : GameBase.Window.GetHeight(), floor - particle.Scale * 4f);
		particle.IsStatic = false;
		(particle as Sprite)?.FadeOut(1000);
	}
}

/*
 * Builds a mod selection dialog of three labelled rows, adding a selector for each mod or mod
 * group that the given flags and the current play mode allow, each starting on whichever of its
 * mods is active. Layout grows downward through bottomOffset, and GetModLabel places selectors on
 * a grid below contentTop. Any selector change marks the dialog changed; Apply then rewrites only
 * the mods the selectors cover and closes, while Cancel clears the change mark.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common;
using fenvivik_common.Helpers;

internal sealed partial class ModSelectionOverlay : FadeOverlay
{
	private float contentTop;
	private TextSprite titleText;
	private readonly ActiveModFlags modFlags;
	private bool hasChanges;
	private Dictionary<Mods, ModSelector> selectors = new Dictionary<Mods, ModSelector>();

	public ModSelectionOverlay(ActiveModFlags flags) : base(LocalisationManager.GetString((FenvivikString)236), true)
	{
		modFlags = flags;
		titleText = new TextSprite(string.Empty, 30f, new Vector2(0f, this.bottomOffset - 20f), Vector2.Zero, 0.94f, true, Color.White, true) { Field = SpriteType.Overlay };
		this.overlayContainer.Add(titleText);
		this.titleText.Alignment = DrawLayer.Centre;
		// bottomOffset moves past the title height plus 35, and contentTop records where the first
		// row begins.
		this.bottomOffset += this.titleText.MeasureText().Y + 35f;
		this.contentTop = this.bottomOffset;
		this.overlayContainer.Add(new TextSprite(LocalisationManager.GetString((FenvivikString)237), 24f, new Vector2(20f, this.bottomOffset - 13f), Vector2.Zero, 0.94f, true, Color.LimeGreen, true));
		// The flags are tested as bit masks: & 10 passes when either the 2 bit or the 8 bit is
		// set, while & 2 and & 4 test that bit alone.
		if (((int)modFlags & 10) > 0)
		{
			AddModSelector(new ModSelector(GetModLabel(0, 0), new Mods[] { Mods.Easy }));
		}
		if (((int)modFlags & 10) > 0)
		{
			AddModSelector(new ModSelector(GetModLabel(0, 1), new Mods[] { Mods.NoFail }));
		}
		if (((int)modFlags & 2) > 0)
		{
			AddModSelector(new ModSelector(GetModLabel(0, 2), new Mods[] { Mods.HalfTime }));
		}
		this.bottomOffset += 60f;
		this.overlayContainer.Add(new TextSprite(LocalisationManager.GetString((FenvivikString)238), 24f, new Vector2(20f, this.bottomOffset - 13f), Vector2.Zero, 0.94f, true, Color.OrangeRed, true));
		if (((int)modFlags & 10) > 0)
		{
			AddModSelector(new ModSelector(GetModLabel(1, 0), new Mods[] { Mods.HardRock }));
		}
		if (((int)modFlags & 4) > 0)
		{
			// With the 4 bit this selector also offers Perfect; otherwise it offers only
			// SuddenDeath, and only under the 10 mask.
			AddModSelector(new ModSelector(GetModLabel(1, 1), new Mods[] { Mods.SuddenDeath, Mods.Perfect }));
		}
		else if (((int)modFlags & 10) > 0)
		{
			AddModSelector(new ModSelector(GetModLabel(1, 1), new Mods[] { Mods.SuddenDeath }));
		}
		if (((int)modFlags & 2) > 0)
		{
			AddModSelector(new ModSelector(GetModLabel(1, 2), new Mods[] { Mods.DoubleTime, Mods.Nightcore }));
		}
		if (((int)modFlags & 10) > 0)
		{
			if (Player.GetCurrentMode() == PlayModes.FenvivikMania)
			{
				AddModSelector(new ModSelector(GetModLabel(1, 3), new Mods[] { Mods.FadeIn, Mods.Hidden }));
			}
			else
			{
				AddModSelector(new ModSelector(GetModLabel(1, 3), new Mods[] { Mods.Hidden }));
			}
			AddModSelector(new ModSelector(GetModLabel(1, 4), new Mods[] { Mods.Flashlight }));
		}
		this.bottomOffset += 60f;
		this.overlayContainer.Add(new TextSprite(LocalisationManager.GetString((FenvivikString)239), 24f, new Vector2(20f, this.bottomOffset - 13f), Vector2.Zero, 0.94f, true, Color.White, true));
		// num gives the next free column in the third row, so selectors close up whatever was
		// skipped: in the mania mode with the 4 bit, Autoplay lands in column 3.
		int num = 0;
		if (((int)modFlags & 10) > 0)
		{
			if (Player.GetCurrentMode() == PlayModes.FenvivikMania)
			{
				AddModSelector(new ModSelector(GetModLabel(2, num++), new Mods[] { Mods.Key4, Mods.Key5, Mods.Key6, Mods.Key7, Mods.Key8, Mods.Key9, Mods.Key1, Mods.Key2, Mods.Key3 }));
				AddModSelector(new ModSelector(GetModLabel(2, num++), new Mods[] { Mods.KeyCoop }));
				AddModSelector(new ModSelector(GetModLabel(2, num++), new Mods[] { Mods.Random }));
			}
			else
			{
				AddModSelector(new ModSelector(GetModLabel(2, num++), new Mods[] { Mods.Relax }));
			}
			// A separate check from the one above, so in PlayModes.Fenvivik these follow Relax in
			// the same row.
			if (Player.GetCurrentMode() == PlayModes.Fenvivik)
			{
				AddModSelector(new ModSelector(GetModLabel(2, num++), new Mods[] { Mods.Relax2 }));
				if (((int)modFlags & 4) > 0)
				{
					AddModSelector(new ModSelector(GetModLabel(2, num++), new Mods[] { Mods.Target }));
				}
				AddModSelector(new ModSelector(GetModLabel(2, num++), new Mods[] { Mods.SpunOut }));
			}
		}
		if (((int)modFlags & 4) > 0)
		{
			AddModSelector(new ModSelector(GetModLabel(2, num++), new Mods[] { Mods.Autoplay, Mods.Cinema }));
		}
		this.bottomOffset += 60f;
		this.AddButton(LocalisationManager.GetString((FenvivikString)240), Color.OrangeRed, new EventHandler(OnApply), false, false, true);
		this.AddButton(LocalisationManager.GetString((FenvivikString)224), Color.Gray, new EventHandler(this.OnCancel), true, false, true);
	}

	/// <summary>
	/// Where a selector sits: rows under the three headers, 90 units between columns.
	/// </summary>
	private Vector2 GetModLabel(int row, int column)
	{
		// Row 1, column 2 sits at (330, contentTop + 94).
		return new Vector2(150f + column * 90f, contentTop + row * 84f + 10f);
	}

	private void AddModSelector(ModSelector selector)
	{
		// Keyed by the first mod in its list; Apply reads every selector from this dictionary.
		selectors[selector.ModList[0]] = selector;
		// The first active mod in list order sets the starting state: with DoubleTime and
		// Nightcore both active, DoubleTime is shown.
		foreach (Mods mod in selector.ModList)
			if (ModState.IsActive(mod))
			{
				selector.ActiveMods = mod;
				break;
			}
		foreach (Sprite s in selector.ModSprites)
			s.Parent = selector;
		// Only a change sets hasChanges, so Apply without one leaves the mods untouched.
		selector.SelectionChanged += delegate { hasChanges = true; };
		selector.UpdateSprites();
		this.overlayContainer.Add<Sprite>(selector.ModSprites);
	}

	/// <summary>
	/// The chosen mods replace those the selectors offer; other mods are kept.
	/// </summary>
	private void OnApply(object sender, EventArgs e)
	{
		if (hasChanges)
		{
			Mods mods = (Mods)ModState.CurrentMods;
			foreach (ModSelector selector in selectors.Values)
			{
				// Each selector clears all its mods and then adds its chosen one: HardRock|Hidden
				// with a DoubleTime/Nightcore selector on Nightcore gives
				// HardRock|Hidden|Nightcore.
				foreach (Mods mod in selector.ModList)
					mods &= ~mod;
				mods |= selector.ActiveMods;
			}
			ModState.CurrentMods = mods;
		}
		Close();
	}

	private void OnCancel(object sender, EventArgs e)
	{
		hasChanges = false;
	}
}

/// <summary>
/// A group of clickable TruncatedLabel options in which one label at a time is marked selected.
/// AddOption places each label by how many are already added, adds its sprites to Sprites and to
/// Owner, and wires its click to SetSelected with notification. SetSelected finds the label by
/// value and gives it the hover gradient, while every other label gets the normal one. When asked,
/// it then raises OnSelectionChanged with the chosen label as sender. Both gradients are built once
/// in the constructor from the background colour.
/// </summary>
internal class SelectableGroup
{
	private readonly float width;
	protected readonly Transformation NormalGradient;
	private readonly Transformation hoverGradient;
	internal Microsoft.Xna.Framework.Vector2 Position;
	protected TruncatedLabel Label;
	internal bool Selected;
	internal TruncatedLabel SubLabel;
	internal System.Collections.Generic.List<Sprite> Sprites = new System.Collections.Generic.List<Sprite>();
	internal System.Collections.Generic.List<TruncatedLabel> Labels = new System.Collections.Generic.List<TruncatedLabel>();
	protected int TextSize = 13;
	internal int UserId;
	protected int Depth;
	internal bool Clickable;
	internal SpriteManager2 Owner;
	internal Microsoft.Xna.Framework.Graphics.Color BackgroundColour;
	internal Microsoft.Xna.Framework.Graphics.Color HighlightColour;
	internal bool OutlineOnly;
	internal float Alpha = 1f;
	private System.EventHandler onClick;
	internal SelectableGroup(SpriteManager2 avatarOwner, int clickUserId, Microsoft.Xna.Framework.Vector2 position, float width, bool clickable, Microsoft.Xna.Framework.Graphics.Color backgroundColor, int depth = 0, bool outlineOnly = false)
	{
		Depth = depth;
		Owner = avatarOwner;
		this.width = width;
		Clickable = clickable;
		UserId = clickUserId;
		Position = position;
		OutlineOnly = outlineOnly;
		BackgroundColour = backgroundColor;
		// Each channel is multiplied by 1.8, capped at 255 and truncated to a byte. R 100 gives
		// 180, R 101 gives 181, and R 200 gives 255.
		HighlightColour = new Microsoft.Xna.Framework.Graphics.Color((byte)System.Math.Min(255f, BackgroundColour.R * 1.8f), (byte)System.Math.Min(255f, BackgroundColour.G * 1.8f), (byte)System.Math.Min(255f, BackgroundColour.B * 1.8f));
		// The normal gradient runs from the background colour to the background plus (20, 50, 50),
		// with each channel capped. For example, (40, 60, 220) runs to (60, 110, 255).
		NormalGradient = new Transformation(BackgroundColour, new Microsoft.Xna.Framework.Graphics.Color((byte)System.Math.Min(255, BackgroundColour.R + 20), (byte)System.Math.Min(255, BackgroundColour.G + 50), (byte)System.Math.Min(255, BackgroundColour.B + 50)), 0, 80);
		hoverGradient = new Transformation(HighlightColour, new Microsoft.Xna.Framework.Graphics.Color((byte)System.Math.Min(255, HighlightColour.R + 20), (byte)System.Math.Min(255, HighlightColour.G + 50), (byte)System.Math.Min(255, HighlightColour.B + 50)), 0, 80);
	}

	/// <summary>
	/// Handlers are stored in onClick and raised only by SetSelected when notify is true.
	/// </summary>
	internal event System.EventHandler OnSelectionChanged
	{
		add { onClick += value; }
		remove { onClick -= value; }
	}

	/// <summary>
	/// Adds a button for value; UserId buttons fit on a row, and each further row sits 14 higher and 10 to the right.
	/// </summary>
	internal TruncatedLabel AddOption(string text, object value, bool selected)
	{
		// UserId sets the number of buttons per row. It is floored at 1 so the division and modulo
		// below never divide by zero.
		int perRow = System.Math.Max(1, UserId);
		// With 3 per row, the fourth label (Count 3) lands at (10, -14) and the sixth (Count 5) at
		// (158, -14), both relative to Position.
		Microsoft.Xna.Framework.Vector2 position = Position + new Microsoft.Xna.Framework.Vector2(Labels.Count % perRow * 74 + Labels.Count / perRow * 10, -14 * (Labels.Count / perRow));
		TruncatedLabel label = new TruncatedLabel(text, value, position, width, false, true, NormalGradient);
		// A click selects by the label's Target and notifies handlers.
		label.AddClickHandler((sender, e) => SetSelected(label.Target, true, true));
		Labels.Add(label);
		Sprites.AddRange(label.children);
		Owner?.Add(label.children);
		// Selecting during add is silent and deselects any label that was selected before.
		if (selected)
			SetSelected(value, false, false);
		return label;
	}

	/// <summary>
	/// Selects the button whose value equals value and deselects the others; notify tells the
	/// selection handlers. Null when no button has the value.
	/// </summary>
	internal TruncatedLabel SetSelected(object value, bool notify, bool animate)
	{
		// The static Equals is used, so a null value matches a label whose Target is null.
		TruncatedLabel found = Labels.Find(l => Equals(l.Target, value));
		if (found == null)
			return null;
		foreach (TruncatedLabel label in Labels)
		{
			// After this loop exactly one label is selected, and each label's tint resets to its
			// gradient's start colour.
			label.isSelected = label == found;
			Transformation effect = label.isSelected ? hoverGradient : NormalGradient;
			label.Sprite.HoverEffect = effect;
			label.Sprite.Tint = effect.StartColour;
		}
		// Selected is set here but not cleared by this class.
		Selected = true;
		if (notify)
			onClick?.Invoke(found, System.EventArgs.Empty);
		return found;
	}

	internal TruncatedLabel SelectSilently(object value) => SetSelected(value, false, false);
}

/*
 * A note in a column stage. The constructor maps the raw column through the playfield, places the
 * note at that column's horizontal centre at y -100, and, unless the stage is hidden, adds a label
 * sprite that moves from the stage top to the hit position over the pre-empt window. Combo number
 * is fixed at 0 and the end position follows Position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.GameplayElements.HitObjects;

internal partial class LaneMarker : HitObjectBase2
{
	internal ManiaColumn ComboTexture;
	internal int RawIndex;
	internal ObjectState LinkedSprite;
	internal int Ordinal;
	internal int StackIndex2;
	internal bool IsHidden2;
	internal float Opacity;
	internal AnimatedSprite2 NumberLabel;
	internal bool IsFaded;
	internal bool IsSelectedHint;
	private bool newCombo;
	internal int Multiplier = 1;

	public LaneMarker(HitObjectManager manager, int column, int startTime, HitObjectSoundType soundType) : base(manager)
	{
		RawIndex = column;
		// RawIndex keeps the column as given; the mapped value selects the column object and
		// ColumnIndex.
		column = ((PlayfieldState2)(object)manager).GetColumn(column);
		ComboTexture = manager.Scoring.Columns[column];
		ColumnIndex = column;
		// Column centre is left edge minus origin x plus half the width: left 100, origin x 0 and
		// width 40 give x 120.
		Position = new Vector2(ComboTexture.GetLeft() - ComboTexture.GetOrigin().GetX() + ComboTexture.GetWidth() / 2f, -100f);
		BasePosition = Position;
		StartTime = startTime;
		EndTime = startTime;
		SoundType = soundType;
		if (!manager.Scoring.IsHidden())
		{
			// The texture name is a looked-up prefix plus the mapped column number, with the
			// column's font as the fallback name.
			NumberLabel = new AnimatedSprite2(LoadLabelTexture(StringTable.Lookup(1402555031) + column.ToString(), ComboTexture.GetFont()), SpriteType.Playfield, manager.Scoring.FlipAnchor(Anchor.BottomCentre), Origin2.Audio, Position, 0.8f, false, Color.White);
			NumberLabel.Opacity = 1f;
			// Whether the label is drawn flipped is decided per column by the skin.
			NumberLabel.SetFlipVertical(manager.Scoring.skin.IsFlippedForColumn(column, string.Empty, true));
			AddSprite(NumberLabel);
			this.Decorations.Add(NumberLabel);
		}
	}

	public override int ComboNumber
	{
		get { return 0; }
		// Writes are ignored, so renumbering cannot change it.
		set {}
	}

	public override bool NewCombo
	{
		get { return newCombo; }
		set { newCombo = value; }
	}

	public override Vector2 EndPosition
	{
		get { return Position; }
		// EndPosition cannot be set; it always reads Position.
		set { throw new NotSupportedException(); }
	}

	/// <summary>
	/// A note texture from the mania skin by its override name, else its fallback name.
	/// </summary>
	protected fenvivik.Graphics.pTexture[] LoadLabelTexture(string name, string fallback)
	{
		return Game.Scoring.skin.GetTextures(name, fallback, Game.Scoring.GetSkinSource());
	}

	/// <summary>
	/// Keeps a note sprite and scrolls it from the stage top to the hit position by the note's time.
	/// </summary>
	protected void AddSprite(Sprite sprite)
	{
		(Sprites ?? (Sprites = new System.Collections.Generic.List<Sprite>())).Add(sprite);
		ManiaStage stage = Game.Scoring;
		// Linear move: at StartTime - PreEmpt the sprite sits at the stage top, and at StartTime
		// at the hit position.
		sprite.Transformations.Add(new Transformation(new Vector2(Position.X, stage.GetTop()), new Vector2(Position.X, stage.GetHitPosition()), StartTime - Game.PreEmpt, StartTime, EasingType.None));
	}
}

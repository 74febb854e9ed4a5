/// <summary>
/// Two small sprite types. GlyphSprite draws one IconType as a single HUD-font character, centred
/// on its position. HoverSprite stretches the shared white pixel to a given size and colour.
/// </summary>
internal sealed class GlyphSprite : TextSprite
{
	/// <summary>
	/// The enum value is cast to char, so its numeric value is the character code drawn.
	/// </summary>
	internal GlyphSprite(IconType character, float size, Microsoft.Xna.Framework.Vector2 position) : base(((char)character).ToString(), size, position, 1f, true, Microsoft.Xna.Framework.Graphics.Color.White)
	{
		SetFont(FontFace.HUD);
		Origin = Anchor.Centre;
	}
}

internal sealed class HoverSprite : Sprite
{
	internal HoverSprite(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 size, float rotation, Microsoft.Xna.Framework.Graphics.Color colour) : base(fenvivik.GameBase.WhitePixel, SpriteType.Default, Anchor.TopLeft, Origin2.Default, position, rotation, true, colour)
	{
		Scale = 1.6f;
		Size = size;
	}
}

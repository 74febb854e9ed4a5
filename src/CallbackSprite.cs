/// <summary>
/// A Sprite subclass that adds an onClick delegate field and a Tooltip field. Each of its five
/// constructors passes its arguments unchanged to the Sprite constructor with the same parameter
/// list and adds nothing of its own. The overloads differ only in how the sprite is placed: by
/// anchor, origin and normalised position; by position, rotation and colour; or by scale. The last
/// overload also forwards a userValue.
/// </summary>
internal class CallbackSprite : Sprite
{
	private fenvivik_common.Helpers.VoidDelegate onClick;
	internal LoadState Tooltip;
	internal CallbackSprite(fenvivik.Graphics.pTexture nump, SpriteType rect, Anchor origin, Origin2 pos, Microsoft.Xna.Framework.Vector2 norm_pos) : base(nump, rect, origin, pos, norm_pos)
	{
	}

	internal CallbackSprite(fenvivik.Graphics.pTexture nump, Anchor origin, Microsoft.Xna.Framework.Vector2 position, float rotation, bool flip, Microsoft.Xna.Framework.Graphics.Color color) : base(nump, origin, position, rotation, flip, color)
	{
	}

	internal CallbackSprite(fenvivik.Graphics.pTexture nump, Microsoft.Xna.Framework.Vector2 position, float scale, bool flip, Microsoft.Xna.Framework.Graphics.Color color) : base(nump, position, scale, flip, color)
	{
	}

	internal CallbackSprite(fenvivik.Graphics.pTexture nump, SpriteType rect, Anchor origin, Origin2 pos, Microsoft.Xna.Framework.Vector2 norm_pos, float rotation, bool flip, Microsoft.Xna.Framework.Graphics.Color color) : base(nump, rect, origin, pos, norm_pos, rotation, flip, color)
	{
	}

	internal CallbackSprite(fenvivik.Graphics.pTexture nump, SpriteType rect, Anchor origin, Origin2 pos, Microsoft.Xna.Framework.Vector2 norm_pos, float rotation, bool flip, Microsoft.Xna.Framework.Graphics.Color color, object userValue) : base(nump, rect, origin, pos, norm_pos, rotation, flip, color, userValue)
	{
	}
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A line of text among the options whose owner changes it, e.g. the update status.
/// </summary>
internal sealed class MenuEntry : DisposableNode
{
    private TextSprite text;

    internal MenuEntry(string value)
    {
        text = new TextSprite(string.Empty, 12f, Vector2.Zero, new Vector2(244f, 0f), 1f, true, Color.White, false);
        Sprite.Add(text);
        SetText(value);
    }

    internal void SetText(string value)
    {
        value = value ?? string.Empty;
        if (text.Text == value && Labels.Count > 0)
            return;
        text.Text = value;
        SetKeywords(value);
        SetSize(new Vector2(244f, text.MeasureText().Y));
    }
}

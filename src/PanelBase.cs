/*
 * A base panel on ColourFadeComponent holding a background, overlay, label and value list;
 * construction only forwards to its base.
 */
using System.Collections.Generic;

internal class PanelBase : ColourFadeComponent
{
    protected Sprite background;
    private float offset;
    private Sprite overlay;
    internal TextSprite label;
    private List<float> values = new List<float>();

    internal PanelBase(fenvivik.Framework.Game game, HitObjectManager hitObjectManager)
        : base(game, hitObjectManager)
    {
    }
}

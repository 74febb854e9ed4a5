/*
 * A section heading in the options list: the localised description shown upper-case at 40% opacity
 * in the skin's accent colour, with the kind's name, the description key and the localised text
 * added as keywords, and 10 units of height added to the node.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;

internal sealed class LocalisedLabel : DisposableNode {
    internal LabelKind Kind;
    internal string Text;

    bool isSet;

    private TextSprite textSprite;

    public LocalisedLabel(fenvivik_common.Helpers.FenvivikString description, LabelKind condition = LabelKind.circle) {
        Kind = condition;

        AddKeyword(condition.ToString());
        AddKeyword(description.ToString());

        Text = fenvivik_common.Helpers.LocalisationManager.GetString(description);

        AddKeyword(Text);

        textSprite = new TextSprite(Text.ToUpper(),20,Vector2.Zero, 0f,true,SkinResources.PrimaryAccentColor){
            Opacity = 0.4f,
            Origin = Anchor.TopLeft,
            Field = SpriteType.Native
        };

        textSprite.SetEdited(false);
        Sprite.Add(this.textSprite);

        AddSize(new Vector2(0, 10));

        AddKeyword(Text);
    }
}

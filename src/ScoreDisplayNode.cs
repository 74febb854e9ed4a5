/*
 * Overlay node for a mania stage. It places the base title label at the stage's horizontal centre
 * and the skin's combo height, and reads two colours from the stage skin. It also builds one child
 * node per sub-stage, and because children are built with includeSubStages false, nesting stops
 * after one level.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

internal sealed class ScoreDisplayNode : OverlayBase
{
    private Color primaryColour;
    private Color secondaryColour;
    private bool flashing;
    private ManiaStage stage;
    private bool firstUpdate = true;
    private List<ScoreDisplayNode> children = new List<ScoreDisplayNode>();

    public ScoreDisplayNode(SpriteManager2 spriteManager, ManiaStage stage, bool includeSubStages = true)
        : base(spriteManager)
    {
        this.stage = stage;

        titleLabel.Velocity = new Vector2(stage.GetLeft() + stage.stageWidth / 2f, stage.ScaleY((float)stage.skin.ComboPosition));
        titleLabel.OriginPosition = Vector2.Zero;
        titleLabel.Origin = Anchor.Centre;

        // The stage scale is applied when the default skin's version is at least 2.4 or the panel
        // width is below 1; otherwise the label keeps its existing scale.
        if (SkinResources.DefaultSkin.Version >= 2.4 || stage.GetPanelWidth() < 1f)
            titleLabel.Scale = stage.GetScale();

        titleLabel.IsStatic = true;

        primaryColour = stage.skin.GetColour(StringTable.Lookup(1402535025));
        secondaryColour = stage.skin.GetColour(StringTable.Lookup(1402526735));

        if (!includeSubStages)
            return;

        if (stage.GetSubStages() != null)
        {
            foreach (ManiaStage subStage in stage.GetSubStages())
                children.Add(new ScoreDisplayNode(spriteManager, subStage, false));
        }
    }
}

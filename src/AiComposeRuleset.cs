using fenvivik.GameModes.Edit.AiMod;
using fenvivik.GameplayElements;
using fenvivik.GameplayElements.HitObjects;

internal partial class AiComposeRuleset : AiModRuleset
{
    public bool Enabled;
    public BeatmapDifficulty Difficulty;
    protected HitObjectManagerBase HitObjectManager;
    protected HitObjectBase PreviousHitObject;
    protected HitObjectBase NextHitObject;
    protected float spacing;
    private float spacingScale = 1f;
    private float maxDistance = 40f;

    public AiComposeRuleset()
    {
    }

    public override AiModType Type => AiModType.Compose;

    protected override void RunAllRules(HitObjectManagerBase h)
    {
        HitObjectManager = h;
        Difficulty = BeatmapManager.GetCurrent().GetDifficultyLabel();
        // The difficulty label is read before the rules run, so position and common rules see the
        // current beatmap's difficulty.
        RunPosition();
        RunCommon();
    }
}

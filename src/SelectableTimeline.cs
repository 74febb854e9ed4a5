using System.ExtensionMethods;
using Microsoft.Xna.Framework;
using fenvivik_common;
using System.Runtime.CompilerServices;
/// <summary>
/// Hit object manager for the editor timeline, which also tracks whether a selection is active.
/// </summary>
internal sealed class SelectableTimeline : HitObjectManager
{
    internal SelectableTimeline(bool doHitTestChecks = true) : base(doHitTestChecks)
    {
    }
    private bool selectionActive;

    /// <summary>
    /// The editor builds its objects with the plain factory, whatever the play mode.
    /// </summary>
    internal override HitObjectFactory CreatePlayfield()
    {
        return new PlayfieldStage(this);
    }

    private sealed class HitObjectHolder
    {
        public HitObject2 Target;
    }

    private sealed class AlternateHolder
    {
        public HitObject2 Target;
    }
}

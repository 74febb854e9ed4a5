/*
 * A named drawable that groups child drawables. It keeps the name given at creation in
 * originalName and finishes its colour setup on the navy combo colour.
 */
using System.Collections.Generic;

internal sealed class ChildCollection : HitObjectDrawable
{
    private string name;
    private string originalName;
    internal List<HitObjectDrawable> Children = new List<HitObjectDrawable>();

    public ChildCollection(string name) : base(null, null, null)
    {
        this.name = name;
        originalName = name;
        Children = new List<HitObjectDrawable>();
        ApplyColour(ComboProvider.Custom);
        ApplyColour(ComboColorNavy);
        TintColor = ComboColorNavy;
    }
}

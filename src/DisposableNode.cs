internal partial class DisposableNode : System.IComparable<DisposableNode>, System.IDisposable
{
    /// <summary>
    /// The sprite manager clamps to bounds so that row content stays inside its area.
    /// </summary>
    internal SpriteManager2 Sprite = new SpriteManager2(true) { ClampToBounds = true };
    internal float Height;
    private Microsoft.Xna.Framework.Vector2 defaultSize = new Microsoft.Xna.Framework.Vector2(244f, 13.125f);
    private float indent;
    internal System.Collections.Generic.List<string> Labels = new System.Collections.Generic.List<string>();
    private System.EventHandler changedHandler;
    private bool isExpanded;
    public DisposableNode Parent;
    private System.Collections.Generic.IEnumerable<DisposableNode> children;
    internal bool IsVisible;
    [System.Serializable]
    private sealed class NodePredicateCache
    {
        public static System.Predicate<Drawable2> SpriteFilter;

        public static readonly DisposableNode.NodePredicateCache Instance = new DisposableNode.NodePredicateCache();
    }

    public DisposableNode()
    {
    }
    /// <summary>
    /// Disposing the node disposes its own sprites first and then every child in turn.
    /// </summary>
    public virtual void Dispose()
    {
        this.Sprite.Dispose();
        foreach (DisposableNode child in this.GetChildren())
        {
            child.Dispose();
        }
    }
}

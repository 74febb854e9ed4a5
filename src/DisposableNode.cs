internal partial class DisposableNode : System.IComparable<DisposableNode>, System.IDisposable
{
    internal SpriteManager2 Sprite = new SpriteManager2(true) { ClampToBounds = true };
    internal float Height;
    /// <summary>
    /// Starting size of a row, 244 px wide. GetSize reads it and SetSize replaces it.
    /// </summary>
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
    /// Disposes this row's sprites, then calls Dispose on each child, which recurses down the tree.
    /// </summary>
    public virtual void Dispose()
    {
        this.Sprite.Dispose();
        foreach (DisposableNode child in this.GetChildren())
        {
            child.Dispose();
        }
    }

    /// <summary>
    /// A node without children yields an empty sequence, so callers never get null.
    /// </summary>
    internal System.Collections.Generic.IEnumerable<DisposableNode> GetChildren() => children ?? new DisposableNode[0];

    internal Microsoft.Xna.Framework.Vector2 GetSize() => defaultSize;

    internal void SetSize(Microsoft.Xna.Framework.Vector2 size)
    {
        defaultSize = size;
        // SetSize keeps Height equal to the new Y.
        Height = size.Y;
    }

    /// <summary>
    /// Grows the current size: 244 × 13.125 plus (0, 20) gives 244 × 33.125.
    /// </summary>
    internal void AddSize(Microsoft.Xna.Framework.Vector2 size) => SetSize(defaultSize + size);

    /// <summary>
    /// After the content is placed, the row spans the full 244 px width.
    /// </summary>
    internal void FinishLayout() => SetSize(new Microsoft.Xna.Framework.Vector2(System.Math.Max(defaultSize.X, 244f), defaultSize.Y));

    /// <summary>
    /// The background tint shown while the row is hovered.
    /// </summary>
    internal Microsoft.Xna.Framework.Graphics.Color GetColour() => new Microsoft.Xna.Framework.Graphics.Color((byte)13, (byte)13, (byte)13);

    /// <summary>
    /// Search keywords; the options search shows the rows with a keyword containing the query.
    /// </summary>
    internal void AddKeyword(string keyword)
    {
        // Null, empty and already present keywords are skipped, so the list never holds
        // duplicates.
        if (!string.IsNullOrEmpty(keyword) && !Labels.Contains(keyword))
            Labels.Add(keyword);
    }

    /// <summary>
    /// Replaces all keywords with a single one; a null or empty argument leaves none.
    /// </summary>
    internal void SetKeywords(string keyword)
    {
        Labels.Clear();
        AddKeyword(keyword);
    }

    /// <summary>
    /// A null or empty query matches every row. Otherwise the test is a case-insensitive substring
    /// search, so "vol" matches "Volume".
    /// </summary>
    internal bool Matches(string query) => string.IsNullOrEmpty(query) || Labels.Exists(l => l.IndexOf(query, System.StringComparison.OrdinalIgnoreCase) >= 0);

    internal void SetTooltip(string text)
    {
        // Only Sprite items receive the text; other drawables are passed over.
        foreach (Drawable2 d in Sprite.Items)
            if (d is Sprite s)
                s.HoverText = text;
    }

    /// <summary>
    /// Rows order by their place in the panel.
    /// </summary>
    public int CompareTo(DisposableNode other) => Sprite.Acceleration.Y.CompareTo(other.Sprite.Acceleration.Y);
}

using System.Windows.Forms;

internal sealed partial class AutoLayoutListView : ListView
{
    private bool layoutPending;

    private bool columnsResized = false;

    public AutoLayoutListView() : base()
    {
        // Double buffering cuts flicker while columns are laid out again.
        this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        this.ResizeColumns();
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
        base.OnLayout(levent);
        // Columns are fitted again after every layout pass, not only when the list is built.
        this.ResizeColumns();
    }

    protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
    {
        base.OnColumnWidthChanged(e);
        // Records that a column width changed.
        this.columnsResized = true;
    }
}

/*
 * Stretches the last column of a double-buffered ListView to fill the client width the other
 * columns leave, and redoes this on every layout pass.
 */
using System.Windows.Forms;

internal sealed partial class AutoLayoutListView : ListView
{
    private bool layoutPending;

    private bool columnsResized = false;

    public AutoLayoutListView() : base()
    {
        this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        this.ResizeColumns();
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
        base.OnLayout(levent);
        this.ResizeColumns();
    }

    protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
    {
        base.OnColumnWidthChanged(e);
        this.columnsResized = true;
    }

    // The last column takes the width the others leave.
    private void ResizeColumns()
    {
        // Calls made while the width is being set return at once, and an empty column list has
        // nothing to stretch.
        if (layoutPending || Columns.Count == 0)
            return;
        layoutPending = true;
        int used = 0;
        for (int i = 0; i < Columns.Count - 1; i++)
            used += Columns[i].Width;
        // Example: a client width of 300 with columns of 100 and 80 gives the last column 120; a
        // client width of 150 gives the floor of 20.
        Columns[Columns.Count - 1].Width = System.Math.Max(20, ClientSize.Width - used);
        layoutPending = false;
    }
}

internal sealed partial class EditMenuControl : System.Windows.Forms.UserControl
{
	/// <summary>
	/// Editor that the menu commands act on. It is null until SetEditor is called and again after
	/// Dispose, and every click handler calls through it null-conditionally, so clicks made at
	/// those times do nothing.
	/// </summary>
	private EditorMode2 editor;

	/// <summary>
	/// Created in InitializeComponent and disposed in Dispose only when disposing is true.
	/// </summary>
	private System.ComponentModel.IContainer components = null;

	/// <summary>
	/// The only strip added to this control's Controls. The control is docked to the top and its
	/// Height is set to the strip's height, so it is exactly one menu bar tall.
	/// </summary>
	private System.Windows.Forms.MenuStrip menuStrip;

	/// <summary>
	/// InitializeComponent creates every ToolStripMenuItem field whose name starts with MenuItem by
	/// reflection and sorts them by the number after that prefix. The numeric suffix, not the
	/// declaration order, therefore fixes the layout, and MenuItem1 to MenuItem6 become the six
	/// top-level entries. A field with that prefix but no integer suffix makes int.Parse throw.
	/// </summary>
	private System.Windows.Forms.ToolStripMenuItem MenuItem1;

	private System.Windows.Forms.ToolStripMenuItem MenuItem2;

	private System.Windows.Forms.ToolStripMenuItem MenuItem3;

	private System.Windows.Forms.ToolStripMenuItem MenuItem4;

	private System.Windows.Forms.ToolStripMenuItem MenuItem5;

	private System.Windows.Forms.ToolStripMenuItem MenuItem6;

	/// <summary>
	/// Each later item at sorted index i goes under top entry (i - 6) * 6 / (count - 6), using
	/// integer division. With the 106 items here, MenuItem7 (i = 6) gives 0, so MenuItem7 to
	/// MenuItem23 fall under MenuItem1, with this item first.
	/// </summary>
	private System.Windows.Forms.ToolStripMenuItem MenuItem7;

	private System.Windows.Forms.ToolStripMenuItem MenuItem8;

	private System.Windows.Forms.ToolStripMenuItem MenuItem9;

	private System.Windows.Forms.ToolStripMenuItem MenuItem10;

	private System.Windows.Forms.ToolStripMenuItem MenuItem11;

	private System.Windows.Forms.ToolStripMenuItem MenuItem12;

	private System.Windows.Forms.ToolStripMenuItem MenuItem13;

	private System.Windows.Forms.ToolStripMenuItem MenuItem14;

	private System.Windows.Forms.ToolStripSeparator Separator1;

	private System.Windows.Forms.ToolStripMenuItem MenuItem15;

	private System.Windows.Forms.ToolStripSeparator Separator2;

	private System.Windows.Forms.ToolStripMenuItem MenuItem16;

	private System.Windows.Forms.ToolStripMenuItem MenuItem17;

	private System.Windows.Forms.ToolStripMenuItem MenuItem18;

	private System.Windows.Forms.ToolStripMenuItem MenuItem19;

	private System.Windows.Forms.ToolStripMenuItem MenuItem20;

	private System.Windows.Forms.ToolStripMenuItem MenuItem21;

	private System.Windows.Forms.ToolStripMenuItem MenuItem22;

	/// <summary>
	/// (23 - 6) * 6 / 100 = 102 / 100 = 1, so MenuItem24 to MenuItem40 fall under MenuItem2, with
	/// this item first.
	/// </summary>
	private System.Windows.Forms.ToolStripMenuItem MenuItem23;

	private System.Windows.Forms.ToolStripMenuItem MenuItem24;

	private System.Windows.Forms.ToolStripMenuItem MenuItem25;

	private System.Windows.Forms.ToolStripMenuItem MenuItem26;

	private System.Windows.Forms.ToolStripSeparator Separator3;

	private System.Windows.Forms.ToolStripMenuItem MenuItem27;

	private System.Windows.Forms.ToolStripMenuItem MenuItem28;

	private System.Windows.Forms.ToolStripMenuItem MenuItem29;

	private System.Windows.Forms.ToolStripMenuItem MenuItem30;

	private System.Windows.Forms.ToolStripMenuItem MenuItem31;

	private System.Windows.Forms.ToolStripMenuItem MenuItem32;

	private System.Windows.Forms.ToolStripMenuItem MenuItem33;

	private System.Windows.Forms.ToolStripSeparator Separator4;

	private System.Windows.Forms.ToolStripMenuItem MenuItem34;

	private System.Windows.Forms.ToolStripMenuItem MenuItem35;

	private System.Windows.Forms.ToolStripMenuItem MenuItem36;

	private System.Windows.Forms.ToolStripMenuItem MenuItem37;

	private System.Windows.Forms.ToolStripMenuItem MenuItem38;

	private System.Windows.Forms.ToolStripMenuItem MenuItem39;

	private System.Windows.Forms.ToolStripMenuItem MenuItem40;

	/// <summary>
	/// (40 - 6) * 6 / 100 = 204 / 100 = 2, so MenuItem41 to MenuItem56 fall under MenuItem3.
	/// </summary>
	private System.Windows.Forms.ToolStripMenuItem MenuItem41;

	private System.Windows.Forms.ToolStripMenuItem MenuItem42;

	private System.Windows.Forms.ToolStripSeparator Separator5;

	private System.Windows.Forms.ToolStripMenuItem MenuItem43;

	private System.Windows.Forms.ToolStripMenuItem MenuItem44;

	private System.Windows.Forms.ToolStripMenuItem MenuItem45;

	private System.Windows.Forms.ToolStripSeparator Separator6;

	private System.Windows.Forms.ToolStripMenuItem MenuItem46;

	private System.Windows.Forms.ToolStripMenuItem MenuItem47;

	private System.Windows.Forms.ToolStripSeparator Separator7;

	private System.Windows.Forms.ToolStripMenuItem MenuItem48;

	private System.Windows.Forms.ToolStripMenuItem MenuItem49;

	private System.Windows.Forms.ToolStripMenuItem MenuItem50;

	private System.Windows.Forms.ToolStripMenuItem MenuItem51;

	private System.Windows.Forms.ToolStripMenuItem MenuItem52;

	private System.Windows.Forms.ToolStripMenuItem MenuItem53;

	private System.Windows.Forms.ToolStripMenuItem MenuItem54;

	private System.Windows.Forms.ToolStripMenuItem MenuItem55;

	private System.Windows.Forms.ToolStripMenuItem MenuItem56;

	/// <summary>
	/// (56 - 6) * 6 / 100 = 300 / 100 = 3, so MenuItem57 to MenuItem73 fall under MenuItem4. This
	/// item and MenuItem58 are the only menu items declared internal, so other code in the assembly
	/// can reach them.
	/// </summary>
	internal System.Windows.Forms.ToolStripMenuItem MenuItem57;

	internal System.Windows.Forms.ToolStripMenuItem MenuItem58;

	private System.Windows.Forms.ToolStripSeparator Separator8;

	private System.Windows.Forms.ToolStripMenuItem MenuItem59;

	private System.Windows.Forms.ToolStripSeparator Separator9;

	private System.Windows.Forms.ToolStripMenuItem MenuItem60;

	private System.Windows.Forms.ToolStripMenuItem MenuItem61;

	private System.Windows.Forms.ToolStripMenuItem MenuItem62;

	private System.Windows.Forms.ToolStripMenuItem MenuItem63;

	private System.Windows.Forms.ToolStripMenuItem MenuItem64;

	private System.Windows.Forms.ToolStripMenuItem MenuItem65;

	private System.Windows.Forms.ToolStripMenuItem MenuItem66;

	private System.Windows.Forms.ToolStripMenuItem MenuItem67;

	private System.Windows.Forms.ToolStripMenuItem MenuItem68;

	private System.Windows.Forms.ToolStripSeparator Separator10;

	private System.Windows.Forms.ToolStripSeparator Separator11;

	private System.Windows.Forms.ToolStripMenuItem MenuItem69;

	private System.Windows.Forms.ToolStripMenuItem MenuItem70;

	private System.Windows.Forms.ToolStripMenuItem MenuItem71;

	private System.Windows.Forms.ToolStripMenuItem MenuItem72;

	/// <summary>
	/// (73 - 6) * 6 / 100 = 402 / 100 = 4, so MenuItem74 to MenuItem90 fall under MenuItem5.
	/// </summary>
	private System.Windows.Forms.ToolStripMenuItem MenuItem73;

	private System.Windows.Forms.ToolStripMenuItem MenuItem74;

	private System.Windows.Forms.ToolStripSeparator Separator12;

	private System.Windows.Forms.ToolStripMenuItem MenuItem75;

	private System.Windows.Forms.ToolStripMenuItem MenuItem76;

	private System.Windows.Forms.ToolStripMenuItem MenuItem77;

	private System.Windows.Forms.ToolStripMenuItem MenuItem78;

	private System.Windows.Forms.ToolStripMenuItem MenuItem79;

	private System.Windows.Forms.ToolStripSeparator Separator13;

	private System.Windows.Forms.ToolStripMenuItem MenuItem80;

	private System.Windows.Forms.ToolStripMenuItem MenuItem81;

	private System.Windows.Forms.ToolStripSeparator Separator14;

	private System.Windows.Forms.ToolStripMenuItem MenuItem82;

	private System.Windows.Forms.ToolStripMenuItem MenuItem83;

	private System.Windows.Forms.ToolStripMenuItem MenuItem84;

	private System.Windows.Forms.ToolStripSeparator Separator15;

	private System.Windows.Forms.ToolStripSeparator Separator16;

	private System.Windows.Forms.ToolStripMenuItem MenuItem85;

	private System.Windows.Forms.ToolStripSeparator Separator17;

	private System.Windows.Forms.ToolStripMenuItem MenuItem86;

	private System.Windows.Forms.ToolStripMenuItem MenuItem87;

	private System.Windows.Forms.ToolStripMenuItem MenuItem88;

	private System.Windows.Forms.ToolStripMenuItem MenuItem89;

	private System.Windows.Forms.ToolStripMenuItem MenuItem90;

	/// <summary>
	/// (90 - 6) * 6 / 100 = 504 / 100 = 5, so MenuItem91 to MenuItem106 fall under MenuItem6.
	/// Adding or removing any MenuItem field changes the divisor and can move items, including
	/// those bound in BindCommands, into a different menu.
	/// </summary>
	private System.Windows.Forms.ToolStripMenuItem MenuItem91;

	private System.Windows.Forms.ToolStripSeparator Separator18;

	private System.Windows.Forms.ToolStripMenuItem MenuItem92;

	private System.Windows.Forms.ToolStripMenuItem MenuItem93;

	private System.Windows.Forms.ToolStripMenuItem MenuItem94;

	private System.Windows.Forms.ToolStripMenuItem MenuItem95;

	private System.Windows.Forms.ToolStripMenuItem MenuItem96;

	private System.Windows.Forms.ToolStripMenuItem MenuItem97;

	private System.Windows.Forms.ToolStripMenuItem MenuItem98;

	private System.Windows.Forms.ToolStripMenuItem MenuItem99;

	private System.Windows.Forms.ToolStripMenuItem MenuItem100;

	private System.Windows.Forms.ToolStripMenuItem MenuItem101;

	private System.Windows.Forms.ToolStripMenuItem MenuItem102;

	private System.Windows.Forms.ToolStripMenuItem MenuItem103;

	private System.Windows.Forms.ToolStripMenuItem MenuItem104;

	private System.Windows.Forms.ToolStripMenuItem MenuItem105;

	private System.Windows.Forms.ToolStripMenuItem MenuItem106;

	internal EditMenuControl()
	{
		this.InitializeComponent();
		// This call must come after InitializeComponent. The item fields stay null until the
		// reflection pass assigns them, so subscribing first would throw a NullReferenceException.
		this.BindCommands();
	}

	/// <summary>
	/// Clears the static reference held in fenvivik.GameBase.EditMenu and the editor reference before
	/// releasing components, so the disposed control and its editor are not kept alive through that
	/// static field.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		fenvivik.GameBase.EditMenu = null;
		this.editor = null;
		// components is released only on an explicit Dispose, not during finalization, whereas the
		// two references above are cleared in both cases.
		if ((disposing) && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the menu strip: every item exists, the first six head the top-level menus and the
	/// others fall under them in order.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.menuStrip = new System.Windows.Forms.MenuStrip();
		System.Collections.Generic.List<System.Windows.Forms.ToolStripMenuItem> items = new System.Collections.Generic.List<System.Windows.Forms.ToolStripMenuItem>();
		foreach (System.Reflection.FieldInfo field in typeof(EditMenuControl).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
		{
			if (field.FieldType == typeof(System.Windows.Forms.ToolStripMenuItem) && field.Name.StartsWith(nameof(MenuItem1).Substring(0, 8)))
			{
				System.Windows.Forms.ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem { Name = field.Name };
				field.SetValue(this, item);
				items.Add(item);
			}
		}
		items.Sort((a, b) => int.Parse(a.Name.Substring(8)).CompareTo(int.Parse(b.Name.Substring(8))));
		for (int i = 0; i < items.Count; i++)
		{
			if (i < 6)
				this.menuStrip.Items.Add(items[i]);
			else
				items[(i - 6) * 6 / (items.Count - 6)].DropDownItems.Add(items[i]);
		}
		this.Controls.Add(this.menuStrip);
		this.Dock = System.Windows.Forms.DockStyle.Top;
		this.Height = this.menuStrip.Height;
	}

	/// <summary>
	/// Joins the edit commands: the first items of the first menu save and exit, those of the
	/// second undo and redo, and the third's pick the stage.
	/// </summary>
	private void BindCommands()
	{
		// Each handler reads the editor field at click time, so an editor passed to SetEditor
		// later, or cleared by Dispose, takes effect without rebinding.
		MenuItem7.Click += (s, e) => editor?.Save();
		MenuItem8.Click += (s, e) => editor?.ExitEditor(success: true);
		MenuItem24.Click += (s, e) => editor?.Undo();
		MenuItem25.Click += (s, e) => editor?.Redo();
		// When editor is null, the whole call chain, including the ModeLayer access, is skipped.
		MenuItem26.Click += (s, e) => editor?.ModeLayer.DeleteSelection();
		MenuItem41.Click += (s, e) => editor?.ChangeStage(EditStage.Compose);
		MenuItem42.Click += (s, e) => editor?.ChangeStage(EditStage.Design);
		MenuItem43.Click += (s, e) => editor?.ChangeStage(EditStage.Timing);
		// The bookmark time is read from TimingHelper.CurrentTime when the item is clicked, not
		// when the handler is bound.
		MenuItem44.Click += (s, e) => editor?.AddBookmark(TimingHelper.CurrentTime);
		MenuItem45.Click += (s, e) => editor?.ToolbarLayerInstance.AddTimingPoint(false);
		// MenuItem91 is the first entry under MenuItem6.
		MenuItem91.Click += (s, e) => editor?.RunAiMod(true);
		// Undo and redo start disabled and stay that way until SetUndoEnabled or SetRedoEnabled
		// passes true.
		MenuItem24.Enabled = false;
		MenuItem25.Enabled = false;
	}

	internal void SetEditor(EditorMode2 editor)
	{
		// This can be called again to switch editors, and no handler needs rebinding.
		this.editor = editor;
	}

	/// <summary>
	/// The playback rate shown in the menu, in percent.
	/// </summary>
	internal void SetPlaybackRate(double percent)
	{
		// The cast truncates toward zero, so 99.9 shows as 99. MenuItem6 is a top-level entry, so
		// this text appears in the bar itself.
		MenuItem6.Text = ((int)percent).ToString();
	}

	internal void SetStage(EditStage stage)
	{
		// Each of the three is set on its own, so a stage other than these three leaves all of
		// them unchecked, and at most one is ever checked.
		MenuItem41.Checked = stage == EditStage.Compose;
		MenuItem42.Checked = stage == EditStage.Design;
		MenuItem43.Checked = stage == EditStage.Timing;
	}

	/// <summary>
	/// Grid snapping, shown checked in the menu.
	/// </summary>
	internal void SetGridSnap(bool gridSnap)
	{
		MenuItem57.Checked = gridSnap;
	}

	internal void SetTimeSignature(TimeSignature meter)
	{
		// Shows the enum's underlying integer value, not its name; MenuItem58 is the second entry
		// under MenuItem4.
		MenuItem58.Text = ((int)meter).ToString();
	}

	internal void SetUndoEnabled(bool undoAllowed)
	{
		// Overrides the disabled state set in BindCommands; while this is false the item ignores
		// clicks, so the menu cannot reach Undo.
		MenuItem24.Enabled = undoAllowed;
	}

	internal void SetRedoEnabled(bool redoAllowed)
	{
		// Works the same way for Redo, which also starts disabled.
		MenuItem25.Enabled = redoAllowed;
	}
}

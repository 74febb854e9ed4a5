/*
 * Edits the beatmap open in the editor: metadata text, four difficulty values and up to eight
 * combo colours. The constructor builds the tabbed layout and sets Cancel as the result. OnShown
 * loads the fields from editorMode.Tracker and only then hooks the change handlers, which set
 * modified. The OK button calls apply, which writes back only when modified is set and then marks
 * the editor dirty. colourCount, modified and modifiedColours are shared between the swatch click
 * handler, OnShown and apply.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using fenvivik_common;
using fenvivik_common.Helpers;

internal sealed partial class SettingsForm : pForm
{
    private EditorMode2 editorMode;
    private readonly bool isNewMap;
    private bool isComposing;
    /// <summary>
    /// Any text edit, bar move or swatch pick sets this flag. apply does nothing while it is false.
    /// </summary>
    private bool modified;
    /// <summary>
    /// Set only by a swatch pick. Without it, apply leaves the combo colours alone.
    /// </summary>
    private bool modifiedColours;

    /// <summary>
    /// The eight colour swatches, in the same order as the tracker's combo colours.
    /// </summary>
    private RoundedButton[] _comboColourButtons;
    private PlayModes _tempPlayMode;

    private IContainer components;
    private Button button1;
    private Label label1;
    private TextBox textBox1;
    private TextBox textBox2;
    private Label label2;
    private TextBox textBox3;
    private Label label3;
    private TrackBar trackBar1;
    private GroupBox groupBox1;
    private GroupBox groupBox2;
    private Label label4;
    private Label label5;
    private Label label6;
    private Label label7;
    private TrackBar trackBar2;
    private Label label8;
    private Label label9;
    private Label label10;
    private Label label11;
    private TrackBar trackBar3;
    private Label label12;
    private Label label13;
    private Button button2;
    private GroupBox groupBox3;
    private Button button3;
    private Button button4;
    private Button button5;
    private GroupBox groupBox4;
    private LinkLabel linkLabel1;
    private LinkLabel linkLabel2;
    private CheckBox checkBox1;
    private GroupBox groupBox5;
    private RoundedButton roundedButton1;
    private CheckBox checkBox2;
    private ColorDialog colorDialog1;
    private RoundedButton roundedButton2;
    private RoundedButton roundedButton3;
    private RoundedButton roundedButton4;
    private RoundedButton roundedButton5;
    private TabControl tabControl1;
    private TabPage tabPage1;
    private TabPage tabPage2;
    private TabPage tabPage3;
    private TabPage tabPage4;
    private TrackBar trackBar4;
    private LinkLabel linkLabel3;
    private GroupBox groupBox6;
    private RoundedButton roundedButton6;
    private ComboBox comboBox1;
    private Label label14;
    private Label label15;
    private Button button6;
    private Button button7;
    private TabPage tabPage5;
    private TabPage tabPage6;
    private GroupBox groupBox7;
    private ComboBox comboBox2;
    private Label label16;
    private TextBox textBox4;
    private Label label17;
    private Label label18;
    private Label label19;
    private TextBox textBox5;
    private TextBox textBox6;
    private CheckBox checkBox3;
    private LinkLabel linkLabel4;
    private Panel panel1;
    private Panel panel2;
    private Button button8;
    private Button button9;
    private RadioButton radioButton1;
    private RadioButton radioButton2;
    private RadioButton radioButton3;
    private Panel panel3;
    private GroupBox groupBox8;
    private GroupBox groupBox9;
    private Label label20;
    private Label label21;
    private Label label22;
    private TrackBar trackBar5;
    private TextBox textBox7;
    private Label label23;
    private ToolTip toolTip1;
    private TextBox textBox8;
    private Label label24;
    private GroupBox groupBox10;
    private CheckBox checkBox4;
    private GroupBox groupBox11;
    private ComboBox comboBox3;
    private Button button10;
    private CheckBox checkBox5;
    private ComboBox comboBox4;
    private Label label25;
    private Label label26;
    private Label label27;
    private Label label28;
    private Label label29;
    private Label label30;
    private Label label31;
    private Label label32;
    private Label label33;
    private Label label34;
    private Label label35;
    private Label label36;
    private Label label37;
    private CheckBox checkBox6;
    private Label label38;
    private Label label39;
    private Label label40;
    private Label label41;
    private TrackBar trackBar6;
    private NumericUpDown numericUpDown1;
    private Label label42;
    private Label label43;
    private RoundedButton roundedButton7;
    private RoundedButton roundedButton8;
    private RoundedButton roundedButton9;
    private Panel panel4;
    private Label label44;
    private TextBox textBox9;
    private Panel panel5;
    private Label label45;
    private TextBox textBox10;
    private ListBox listBox1;
    private Panel panel6;
    private Panel panel7;
    private Panel panel8;
    private Panel panel9;
    private Panel panel10;
    private Panel panel11;
    private CheckBox checkBox7;
    private Panel panel12;
    private Label label46;
    private CheckBox checkBox8;
    private Label label47;
    private CheckBox checkBox9;
    private GroupBox groupBox12;
    private CheckBox checkBox10;

    private bool canUpdatePreview = true;
    /// <summary>
    /// Cleared at the end of OnShown.
    /// </summary>
    private bool isFirstLoad = true;

    internal SettingsForm(bool newMap, bool compose)
    {
        isNewMap = newMap;
        isComposing = compose;
        editorMode = EditorMode2.Instance;

        // Runs first, since the tab pages and controls must exist before they are tinted.
        InitializeComponent();

        // Pages get a light background only when visual styles are in use.
        if (Application.RenderWithVisualStyles)
        {
            foreach (TabPage tabPage in tabControl1.TabPages)
                tabPage.BackColor = SystemColors.ControlLightLight;

            foreach (Control c in Controls)
            {
                if (c is TrackBar)
                    c.BackColor = SystemColors.ControlLightLight;
            }
        }

        // Closing without OK reports Cancel; button1 sets OK.
        DialogResult = DialogResult.Cancel;
    }

    protected override void Dispose(bool disposing)
    {
        // components owns the tooltip, so disposing it disposes the tooltip too.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The tabs hold the group boxes and panels, each holding its share of the fields and swatches in order.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        toolTip1 = new ToolTip(components);
        colorDialog1 = new ColorDialog { FullOpen = true };
        button1 = new Button(); label1 = new Label(); textBox1 = new TextBox(); textBox2 = new TextBox(); label2 = new Label(); textBox3 = new TextBox();
        label3 = new Label(); trackBar1 = new TrackBar(); groupBox1 = new GroupBox(); groupBox2 = new GroupBox(); label4 = new Label(); label5 = new Label();
        label6 = new Label(); label7 = new Label(); trackBar2 = new TrackBar(); label8 = new Label(); label9 = new Label(); label10 = new Label();
        label11 = new Label(); trackBar3 = new TrackBar(); label12 = new Label(); label13 = new Label(); button2 = new Button(); groupBox3 = new GroupBox();
        button3 = new Button(); button4 = new Button(); button5 = new Button(); groupBox4 = new GroupBox(); linkLabel1 = new LinkLabel();
        linkLabel2 = new LinkLabel(); checkBox1 = new CheckBox(); groupBox5 = new GroupBox(); roundedButton1 = new RoundedButton();
        checkBox2 = new CheckBox(); roundedButton2 = new RoundedButton(); roundedButton3 = new RoundedButton(); roundedButton4 = new RoundedButton();
        roundedButton5 = new RoundedButton(); trackBar4 = new TrackBar(); linkLabel3 = new LinkLabel(); groupBox6 = new GroupBox();
        roundedButton6 = new RoundedButton(); comboBox1 = new ComboBox(); label14 = new Label(); label15 = new Label(); button6 = new Button();
        button7 = new Button(); groupBox7 = new GroupBox(); comboBox2 = new ComboBox(); label16 = new Label(); textBox4 = new TextBox();
        label17 = new Label(); label18 = new Label(); label19 = new Label(); textBox5 = new TextBox(); textBox6 = new TextBox(); checkBox3 = new CheckBox();
        linkLabel4 = new LinkLabel(); panel1 = new Panel(); panel2 = new Panel(); button8 = new Button(); button9 = new Button();
        radioButton1 = new RadioButton(); radioButton2 = new RadioButton(); radioButton3 = new RadioButton(); panel3 = new Panel();
        groupBox8 = new GroupBox(); groupBox9 = new GroupBox(); label20 = new Label(); label21 = new Label(); label22 = new Label();
        trackBar5 = new TrackBar(); textBox7 = new TextBox(); label23 = new Label(); textBox8 = new TextBox(); label24 = new Label();
        groupBox10 = new GroupBox(); checkBox4 = new CheckBox(); groupBox11 = new GroupBox(); comboBox3 = new ComboBox(); button10 = new Button();
        checkBox5 = new CheckBox(); comboBox4 = new ComboBox(); label25 = new Label(); label26 = new Label(); label27 = new Label(); label28 = new Label();
        label29 = new Label(); label30 = new Label(); label31 = new Label(); label32 = new Label(); label33 = new Label(); label34 = new Label();
        label35 = new Label(); label36 = new Label(); label37 = new Label(); checkBox6 = new CheckBox(); label38 = new Label(); label39 = new Label();
        label40 = new Label(); label41 = new Label(); trackBar6 = new TrackBar(); numericUpDown1 = new NumericUpDown(); label42 = new Label();
        label43 = new Label(); roundedButton7 = new RoundedButton(); roundedButton8 = new RoundedButton(); roundedButton9 = new RoundedButton();
        panel4 = new Panel(); label44 = new Label(); textBox9 = new TextBox(); panel5 = new Panel(); label45 = new Label(); textBox10 = new TextBox();
        listBox1 = new ListBox(); panel6 = new Panel(); panel7 = new Panel(); panel8 = new Panel(); panel9 = new Panel(); panel10 = new Panel();
        panel11 = new Panel(); checkBox7 = new CheckBox(); panel12 = new Panel(); label46 = new Label(); checkBox8 = new CheckBox(); label47 = new Label();
        checkBox9 = new CheckBox(); groupBox12 = new GroupBox(); checkBox10 = new CheckBox();
        tabControl1 = new TabControl { Dock = DockStyle.Fill };
        tabPage1 = new TabPage(); tabPage2 = new TabPage(); tabPage3 = new TabPage(); tabPage4 = new TabPage(); tabPage5 = new TabPage(); tabPage6 = new TabPage();
        tabControl1.TabPages.AddRange(new[] { tabPage1, tabPage2, tabPage3, tabPage4, tabPage5, tabPage6 });
        foreach (Control c in new Control[] { groupBox1, groupBox2, groupBox3, groupBox4, groupBox5, groupBox6, groupBox7, groupBox8, groupBox9, groupBox10, groupBox11, groupBox12, panel1, panel2, panel3, panel4, panel5, panel6, panel7, panel8, panel9, panel10, panel11, panel12 })
            c.Width = 440;
        ControlStyleHelper.Stack(groupBox1, label1, textBox1, textBox2, label2);
        ControlStyleHelper.Stack(groupBox2, textBox3, label3, trackBar1, label4, label5);
        ControlStyleHelper.Stack(groupBox3, label6, label7, trackBar2, label8, label9);
        ControlStyleHelper.Stack(groupBox4, label10, label11, trackBar3, label12, label13);
        ControlStyleHelper.Stack(groupBox5, button3, button4, button5, linkLabel1);
        ControlStyleHelper.Stack(groupBox6, linkLabel2, checkBox1, roundedButton1, checkBox2, roundedButton2);
        ControlStyleHelper.Stack(groupBox7, roundedButton3, roundedButton4, roundedButton5, trackBar4, linkLabel3);
        ControlStyleHelper.Stack(groupBox8, roundedButton6, comboBox1, label14, label15, button6);
        ControlStyleHelper.Stack(groupBox9, button7, comboBox2, label16, textBox4, label17);
        ControlStyleHelper.Stack(groupBox10, label18, label19, textBox5, textBox6, checkBox3);
        ControlStyleHelper.Stack(groupBox11, linkLabel4, button8, button9, radioButton1, radioButton2);
        ControlStyleHelper.Stack(groupBox12, radioButton3, label20, label21, label22, trackBar5);
        ControlStyleHelper.Stack(panel1, textBox7, label23, textBox8, label24, checkBox4);
        ControlStyleHelper.Stack(panel2, comboBox3, button10, checkBox5, comboBox4, label25);
        ControlStyleHelper.Stack(panel3, label26, label27, label28, label29, label30);
        ControlStyleHelper.Stack(panel4, label31, label32, label33, label34, label35);
        ControlStyleHelper.Stack(panel5, label36, label37, checkBox6, label38, label39);
        ControlStyleHelper.Stack(panel6, label40, label41, trackBar6, numericUpDown1, label42);
        ControlStyleHelper.Stack(panel7, label43, roundedButton7, roundedButton8, roundedButton9, label44);
        ControlStyleHelper.Stack(panel8, textBox9, label45, textBox10, listBox1, checkBox7);
        ControlStyleHelper.Stack(panel9, label46, checkBox8, label47, checkBox9, checkBox10);
        tabPage1.AutoScroll = true;
        ControlStyleHelper.Stack(tabPage1, groupBox1, groupBox2, groupBox3, groupBox4);
        tabPage2.AutoScroll = true;
        ControlStyleHelper.Stack(tabPage2, groupBox5, groupBox6, groupBox7, groupBox8);
        tabPage3.AutoScroll = true;
        ControlStyleHelper.Stack(tabPage3, groupBox9, groupBox10, groupBox11, groupBox12);
        tabPage4.AutoScroll = true;
        ControlStyleHelper.Stack(tabPage4, panel1, panel2, panel3, panel4);
        tabPage5.AutoScroll = true;
        ControlStyleHelper.Stack(tabPage5, panel5, panel6, panel7, panel8);
        tabPage6.AutoScroll = true;
        ControlStyleHelper.Stack(tabPage6, panel9, panel10, panel11, panel12);
        // The swatches are the combo colours: a click picks the colour with the colour dialog.
        _comboColourButtons = new[] { roundedButton1, roundedButton2, roundedButton3, roundedButton4, roundedButton5, roundedButton6, roundedButton7, roundedButton8 };
        foreach (RoundedButton swatch in _comboColourButtons)
        {
            RoundedButton b = swatch;
            b.Height = 24;
            b.Click += (s, e) =>
            {
                colorDialog1.Color = b.BackColor;
                if (colorDialog1.ShowDialog(this) != DialogResult.OK)
                    return;
                b.BackColor = colorDialog1.Color;
                colourCount = System.Math.Max(colourCount, System.Array.IndexOf(_comboColourButtons, b) + 1);
                modified = modifiedColours = true;
            };
        }
        ClientSize = new Size(480, 520);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        Controls.Add(tabControl1);
        // OK applies the changes; the cancel button and closing keep the beatmap as it was.
        button1.DialogResult = DialogResult.OK;
        button1.Click += (s, e) => apply();
        button2.DialogResult = DialogResult.Cancel;
        button2.Text = LocalisationManager.GetString(FenvivikString.Cancel);
        button1.Dock = button2.Dock = DockStyle.Right;
        Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
        buttons.Controls.AddRange(new Control[] { button1, button2 });
        Controls.Add(buttons);
        AcceptButton = button1;
        CancelButton = button2;
    }

    /// <summary>
    /// The number of swatches written back. OnShown sets it from the tracker, and a swatch pick
    /// raises it to that swatch's position: with 4 loaded colours, picking the sixth swatch makes
    /// it 6.
    /// </summary>
    private int colourCount;

    /// <summary>
    /// Caps at 10 and rounds to nearest, with halves going to even: 7.6 gives 8, 4.5 gives 4 and 12
    /// gives 10.
    /// </summary>
    private static int barValue(float value) => (int)System.Math.Round(System.Math.Min(10f, value));

    /// <summary>
    /// Fills the fields from the edited beatmap: artist, title (each with its Unicode form), creator, difficulty
    /// name, source and tags in the first text boxes; HP drain, circle size, overall difficulty and approach rate
    /// on the first track bars (0 to 10); its combo colours on the swatches. A change marks the form modified.
    /// </summary>
    protected override void OnShown(System.EventArgs e)
    {
        fenvivik.GameplayElements.Beatmaps.Beatmap b = editorMode.Tracker.Beatmap;
        // The two arrays pair by index: textBox1 gets Artist, textBox2 ArtistUnicode, and so on to
        // textBox8 with Tags. apply uses the same mapping.
        TextBox[] boxes = { textBox1, textBox2, textBox3, textBox4, textBox5, textBox6, textBox7, textBox8 };
        string[] texts = { b.Artist, b.ArtistUnicode, b.Title, b.TitleUnicode, b.creator, b.difficultyName, b.source, b.Tags };
        TrackBar[] bars = { trackBar1, trackBar2, trackBar3, trackBar4 };
        float[] values = { b.DifficultyHpDrainRate, b.DifficultyCircleSize, b.DifficultyOverall, b.DifficultyApproachRate };
        for (int i = 0; i < boxes.Length; i++)
        {
            boxes[i].Text = texts[i] ?? string.Empty;
            // The handler is attached after the text is set, so loading does not mark the form
            // modified.
            boxes[i].TextChanged += (s, a) => modified = true;
        }
        for (int i = 0; i < bars.Length; i++)
        {
            // Maximum is set before Value, because a TrackBar rejects a Value outside its range.
            bars[i].Maximum = 10;
            bars[i].Value = barValue(values[i]);
            bars[i].ValueChanged += (s, a) => modified = true;
        }
        // At most eight colours are shown. If a swatch then changes, apply rebuilds the list from
        // only these.
        colourCount = System.Math.Min(_comboColourButtons.Length, editorMode.Tracker.ComboColours.Count);
        for (int i = 0; i < colourCount; i++)
        {
            Microsoft.Xna.Framework.Graphics.Color c = editorMode.Tracker.ComboColours[i];
            // The alpha of each colour is dropped, and the swatch is opaque.
            _comboColourButtons[i].BackColor = Color.FromArgb(c.R, c.G, c.B);
        }
        isFirstLoad = false;
        base.OnShown(e);
    }

    /// <summary>
    /// Writes what was changed back to the beatmap (a difficulty value only when its bar moved) and the swatches
    /// to the combo colours; the editor then has unsaved changes.
    /// </summary>
    private void apply()
    {
        fenvivik.GameplayElements.Beatmaps.Beatmap b = editorMode.Tracker.Beatmap;
        // With nothing changed, the beatmap is left as it is, although the dialog still closes
        // with OK.
        if (!modified)
            return;
        b.Artist = textBox1.Text;
        b.ArtistUnicode = textBox2.Text;
        b.Title = textBox3.Text;
        b.TitleUnicode = textBox4.Text;
        b.creator = textBox5.Text;
        b.difficultyName = textBox6.Text;
        b.source = textBox7.Text;
        b.Tags = textBox8.Text;
        // A bar is compared with the rounded stored value, so an untouched bar keeps a fractional
        // 7.6. Moving it to 9 writes 9.
        if (trackBar1.Value != barValue(b.DifficultyHpDrainRate))
            b.DifficultyHpDrainRate = trackBar1.Value;
        if (trackBar2.Value != barValue(b.DifficultyCircleSize))
            b.DifficultyCircleSize = trackBar2.Value;
        if (trackBar3.Value != barValue(b.DifficultyOverall))
            b.DifficultyOverall = trackBar3.Value;
        if (trackBar4.Value != barValue(b.DifficultyApproachRate))
            b.DifficultyApproachRate = trackBar4.Value;
        if (modifiedColours)
        {
            // The list is rebuilt from the first colourCount swatches.
            editorMode.Tracker.ComboColours.Clear();
            for (int i = 0; i < colourCount; i++)
                editorMode.Tracker.ComboColours.Add(new Microsoft.Xna.Framework.Graphics.Color(_comboColourButtons[i].BackColor.R, _comboColourButtons[i].BackColor.G, _comboColourButtons[i].BackColor.B));
            // Combos are updated after the new colours are in place.
            editorMode.Tracker.UpdateCombos(false);
        }
        editorMode.Tracker.UpdateVariables();
        // Marks the editor as having unsaved changes.
        editorMode.IsDirty = true;
    }
}

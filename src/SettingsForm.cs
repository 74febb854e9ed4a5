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
    private bool modified;
    private bool modifiedColours;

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
    private bool isFirstLoad = true;

    /// <summary>
    /// newMap and compose are kept to decide later how the dialog behaves for an unsaved map and
    /// while composing.
    /// </summary>
    internal SettingsForm(bool newMap, bool compose)
    {
        isNewMap = newMap;
        isComposing = compose;
        editorMode = EditorMode2.Instance;

        InitializeComponent();

        // With visual styles on, tab pages and top-level track bars get a light back colour so
        // they blend with the themed tab background; without visual styles the defaults stay.
        if (Application.RenderWithVisualStyles)
        {
            foreach (TabPage tabPage in tabControl1.TabPages)
                tabPage.BackColor = SystemColors.ControlLightLight;

            // Only direct children of the form are checked here, so track bars nested inside tab
            // pages or group boxes are not recoloured by this loop.
            foreach (Control c in Controls)
            {
                if (c is TrackBar)
                    c.BackColor = SystemColors.ControlLightLight;
            }
        }

        // Cancel is the default result, so closing the dialog any way other than an explicit
        // accept counts as cancelling.
        DialogResult = DialogResult.Cancel;
    }

    protected override void Dispose(bool disposing)
    {
        // components holds designer-created parts such as the tool tip and colour dialog; it can
        // be null when none were created.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}

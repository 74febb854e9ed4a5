/*
 * Declares handler signatures for raw pointer and touch events and a numeric code for each
 * joystick control. Buttons 0 to 31 use 0x12C to 0x14B, axes use 0x154 to 0x169, and hats 0 to 3
 * use 0x16A to 0x179, leaving 0x14C to 0x153 unassigned.
 */
using System.Windows.Forms;
using fenvivik.Input.Handlers;

internal delegate void RawPointerInputHandler(RawPointerInput e);
internal delegate void RawTouchInputHandler(RawTouchInput e);

internal enum JoystickInputCode
{
    Button0 = 0x12C,
    Button1 = 0x12D,
    Button2 = 0x12E,
    Button3 = 0x12F,
    Button4 = 0x130,
    Button5 = 0x131,
    Button6 = 0x132,
    Button7 = 0x133,
    Button8 = 0x134,
    Button9 = 0x135,
    Button10 = 0x136,
    Button11 = 0x137,
    Button12 = 0x138,
    Button13 = 0x139,
    Button14 = 0x13A,
    Button15 = 0x13B,
    Button16 = 0x13C,
    Button17 = 0x13D,
    Button18 = 0x13E,
    Button19 = 0x13F,
    Button20 = 0x140,
    Button21 = 0x141,
    Button22 = 0x142,
    Button23 = 0x143,
    Button24 = 0x144,
    Button25 = 0x145,
    Button26 = 0x146,
    Button27 = 0x147,
    Button28 = 0x148,
    Button29 = 0x149,
    Button30 = 0x14A,
    Button31 = 0x14B,

    /// <summary>
    /// Axes run X, Y, Z, then Rz before Rx and Ry, then 6 to 10; each Max code is its Min code plus
    /// one.
    /// </summary>
    AxisXMin = 0x154,
    AxisXMax = 0x155,
    AxisYMin = 0x156,
    AxisYMax = 0x157,
    AxisZMin = 0x158,
    AxisZMax = 0x159,
    AxisRzMin = 0x15A,
    AxisRzMax = 0x15B,
    AxisRxMin = 0x15C,
    AxisRxMax = 0x15D,
    AxisRyMin = 0x15E,
    AxisRyMax = 0x15F,
    Axis6Min = 0x160,
    Axis6Max = 0x161,
    Axis7Min = 0x162,
    Axis7Max = 0x163,
    Axis8Min = 0x164,
    Axis8Max = 0x165,
    Axis9Min = 0x166,
    Axis9Max = 0x167,
    Axis10Min = 0x168,
    Axis10Max = 0x169,

    /// <summary>
    /// Each hat's codes go up, right, down, left, so the up code of hat n is 0x16A + 4n.
    /// </summary>
    Hat0U = 0x16A,
    Hat0R = 0x16B,
    Hat0D = 0x16C,
    Hat0L = 0x16D,
    Hat1U = 0x16E,
    Hat1R = 0x16F,
    Hat1D = 0x170,
    Hat1L = 0x171,
    Hat2U = 0x172,
    Hat2R = 0x173,
    Hat2D = 0x174,
    Hat2L = 0x175,
    Hat3U = 0x176,
    Hat3R = 0x177,
    Hat3D = 0x178,
    Hat3L = 0x179
}

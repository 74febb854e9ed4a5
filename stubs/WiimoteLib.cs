// Stand-in for WiimoteLib (no Bluetooth HID devices here): no Wiimote is ever found, so Connect and FindAllWiimotes throw WiimoteNotFoundException as the library does without a device.
using System;
using System.Collections.ObjectModel;

namespace WiimoteLib
{
    public class WiimoteException : Exception
    {
        public WiimoteException(string message) : base(message) { }
    }

    public class WiimoteNotFoundException : WiimoteException
    {
        public WiimoteNotFoundException(string message) : base(message) { }
    }

    public enum ExtensionType : long
    {
        None = 0, Nunchuk = 0xa4200000, ClassicController = 0xa4200101, Guitar = 0xa4200103, Drums = 0xa4200103,
        TaikoDrum = 0xa4200111, BalanceBoard = 0xa4200402, ParitallyInserted = 0xffffffff
    }

    public enum InputReport : byte
    {
        Status = 0x20, ReadData = 0x21, OutputReportAck = 0x22, Buttons = 0x30, ButtonsAccel = 0x31,
        IRAccel = 0x33, ButtonsExtension = 0x34, ExtensionAccel = 0x35, IRExtensionAccel = 0x37
    }

    public struct ButtonState
    {
        public bool A, B, Plus, Home, Minus, One, Two, Up, Down, Left, Right;
    }

    public struct TaikoDrumState
    {
        public bool InnerLeft, InnerRight, OuterLeft, OuterRight;
    }

    public struct LEDState
    {
        public bool LED1, LED2, LED3, LED4;
    }

    public class WiimoteState
    {
        public ButtonState ButtonState;
        public TaikoDrumState TaikoDrumState;
        public LEDState LEDState;
        public ExtensionType ExtensionType;
        public bool Extension;
        public float Battery;
    }

    public class WiimoteChangedEventArgs : EventArgs
    {
        public WiimoteState WiimoteState;
        public WiimoteChangedEventArgs(WiimoteState ws) { WiimoteState = ws; }
    }

    public class WiimoteExtensionChangedEventArgs : EventArgs
    {
        public ExtensionType ExtensionType;
        public bool Inserted;
        public WiimoteExtensionChangedEventArgs(ExtensionType type, bool inserted) { ExtensionType = type; Inserted = inserted; }
    }

    public class Wiimote : IDisposable
    {
        /// <summary>
        /// Neither event is ever raised in this stub. WiimoteLib raises them only from reports of a
        /// connected device, and no device connects here.
        /// </summary>
        public event EventHandler<WiimoteChangedEventArgs> WiimoteChanged;
        public event EventHandler<WiimoteExtensionChangedEventArgs> WiimoteExtensionChanged;

        public WiimoteState WiimoteState { get; } = new WiimoteState();
        public Guid ID { get; } = Guid.NewGuid();

        public void Connect() => throw new WiimoteNotFoundException("Wiimote not found in HID device list.");

        public void Disconnect() { }

        public void SetReportType(InputReport type, bool continuous) => throw new WiimoteException("Wiimote is not connected.");

        public void SetLEDs(bool led1, bool led2, bool led3, bool led4) => throw new WiimoteException("Wiimote is not connected.");

        public void SetRumble(bool on) => throw new WiimoteException("Wiimote is not connected.");

        public void Dispose() => Disconnect();
    }

    public class WiimoteCollection : Collection<Wiimote>
    {
        public void FindAllWiimotes() => throw new WiimoteNotFoundException("No Wiimotes found in HID device list.");
    }
}

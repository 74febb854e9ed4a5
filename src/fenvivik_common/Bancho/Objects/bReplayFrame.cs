/*
 * Holds one recorded input frame and turns it into bytes and back through the bSerializable read
 * and write pair. Both methods use the same field order, buttons first and time last, so a frame
 * written by one side reads back field for field on the other.
 */
using fenvivik_common.Helpers;

namespace fenvivik_common.Bancho.Objects
{
    /// <summary>
    /// One frame of recorded input: time, cursor position and buttons held.
    /// </summary>
    public class bReplayFrame : bSerializable
    {
        public int time;
        public float mouseX;
        public float mouseY;
        public pButtonState buttonState;

        public bReplayFrame()
        {
        }

        public bReplayFrame(int time, float mouseX, float mouseY, pButtonState buttonState)
        {
            this.time = time;
            this.mouseX = mouseX;
            this.mouseY = mouseY;
            this.buttonState = buttonState;
        }

        public void ReadFromStream(SerializationReader sr)
        {
            // Buttons take one byte, so only the low eight bits of pButtonState are kept. A frame
            // is 13 bytes in all: 1 + 4 + 4 + 4.
            buttonState = (pButtonState)sr.ReadByte();
            mouseX = sr.ReadSingle();
            mouseY = sr.ReadSingle();
            time = sr.ReadInt32();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write((byte)buttonState);
            sw.Write(mouseX);
            sw.Write(mouseY);
            sw.Write(time);
        }
    }
}

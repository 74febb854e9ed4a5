namespace fenvivik_common.Bancho
{
    /// <summary>
    /// A window on a byte array: the bytes from Offset up to Length.
    /// </summary>
    public class bBuffer
    {
        public byte[] Data;
        public int Offset;
        public int Length;

        public bBuffer(byte[] data, int offset, int length)
        {
            Data = data;
            Offset = offset;
            Length = length;
        }
    }
}

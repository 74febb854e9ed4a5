/*
 * BinaryReader that only forwards the stream and encoding constructors and adds no reading
 * methods.
 */
using System.IO;
using System.Text;

internal sealed class ExtendedBinaryReader : BinaryReader
{
    public ExtendedBinaryReader(Stream input) : base(input)
    {
    }

    public ExtendedBinaryReader(Stream input, Encoding encoding) : base(input, encoding)
    {
    }
}

/*
 * Presents another stream as read-only. Reads, seeks, length and position go straight to Inner,
 * while SetLength and Write throw NotSupportedException. Flush does nothing, because nothing is
 * ever written. Disposing the wrapper also disposes Inner, so the wrapper owns that stream and
 * callers should stop using it afterwards.
 */
using System;
using System.IO;

/// <summary>
/// Wraps a stream for the file callbacks of a user stream; bufferCount is a hint the stand-in
/// does not need.
/// </summary>
internal sealed class AudioStreamWrapper : Stream
{
    internal readonly Stream Inner;
    internal readonly int BufferCount;
    internal readonly string Name;

    internal AudioStreamWrapper(Stream inner, int bufferCount, string name)
    {
        Inner = inner;
        BufferCount = bufferCount;
        Name = name;
    }

    public override bool CanRead => Inner.CanRead;
    public override bool CanSeek => Inner.CanSeek;
    public override bool CanWrite => false;
    public override long Length => Inner.Length;
    public override long Position { get => Inner.Position; set => Inner.Position = value; }
    public override void Flush() { }
    public override int Read(byte[] buffer, int offset, int count) => Inner.Read(buffer, offset, count);
    public override long Seek(long offset, SeekOrigin origin) => Inner.Seek(offset, origin);
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        // Inner is disposed only when disposing is true.
        if (disposing) Inner.Dispose();
        base.Dispose(disposing);
    }
}

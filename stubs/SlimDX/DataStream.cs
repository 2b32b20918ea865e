// Stand-in for SlimDX.DataStream and DataRectangle: a stream over a block of unmanaged memory
// (a locked texture's pixels), with its address in DataPointer.
using System.Runtime.InteropServices;

namespace SlimDX;

public class DataStream : Stream
{
    private readonly long _length;
    private long _position;

    public IntPtr DataPointer { get; }

    public DataStream(IntPtr pointer, long length)
    {
        DataPointer = pointer;
        _length = length;
    }

    public override bool CanRead => true;
    public override bool CanSeek => true;
    public override bool CanWrite => true;
    public override long Length => _length;

    public override long Position
    {
        get => _position;
        set => _position = value;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        count = (int)Math.Max(0, Math.Min(count, _length - _position));
        Marshal.Copy(new IntPtr(DataPointer.ToInt64() + _position), buffer, offset, count);
        _position += count;
        return count;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (_position + count > _length) throw new EndOfStreamException();
        Marshal.Copy(buffer, offset, new IntPtr(DataPointer.ToInt64() + _position), count);
        _position += count;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        _position = origin switch
        {
            SeekOrigin.Begin => offset,
            SeekOrigin.Current => _position + offset,
            _ => _length + offset,
        };
        return _position;
    }

    public override void Flush() { }

    public override void SetLength(long value) => throw new NotSupportedException();
}

public class DataRectangle(int pitch, DataStream data)
{
    /// <summary>Bytes per row.</summary>
    public int Pitch { get; } = pitch;
    public DataStream Data { get; } = data;
}

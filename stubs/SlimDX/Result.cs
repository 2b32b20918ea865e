// Stand-in for SlimDX.Result and ResultCode: the outcome of a device call.
namespace SlimDX;

public struct Result(int code)
{
    public int Code { get; } = code;
    public bool IsSuccess => Code >= 0;
    public bool IsFailure => Code < 0;

    public static bool operator ==(Result a, Result b) => a.Code == b.Code;
    public static bool operator !=(Result a, Result b) => a.Code != b.Code;
    public override bool Equals(object obj) => obj is Result other && other.Code == Code;
    public override int GetHashCode() => Code;
}

public static class ResultCode
{
    public static Result Success => new(0);
    public static Result DeviceLost => new(unchecked((int)0x88760868));
    public static Result DeviceNotReset => new(unchecked((int)0x88760869));
}

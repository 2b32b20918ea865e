// Stand-in for SlimDX.Result and ResultCode: the outcome of a device call.
namespace SlimDX;

public struct Result(int code)
{
    public int Code { get; } = code;
    public bool IsFailure => Code < 0;
}

public static class ResultCode
{
    public static Result Success => new(0);
}

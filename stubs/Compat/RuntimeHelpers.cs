// Stand-in for RuntimeHelpers.GetSubArray (.NET Core 3.0), which net48 lacks and the compiler calls
// for a range on an array (split[..^1]).
namespace System.Runtime.CompilerServices;

public static class RuntimeHelpers
{
    public static T[] GetSubArray<T>(T[] array, Range range)
    {
        (int offset, int length) = range.GetOffsetAndLength(array.Length);
        T[] result = new T[length];
        Array.Copy(array, offset, result, 0, length);
        return result;
    }
}

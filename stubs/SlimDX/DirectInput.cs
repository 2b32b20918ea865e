// Stand-in for SlimDX.DirectInput: the client imports the namespace and reads its input through
// WinForms, so only the namespace is needed.
namespace SlimDX.DirectInput;

public static class DirectInput
{
}

namespace Shared.FlatDatabase;

public static class SystemDataEncryption
{
}

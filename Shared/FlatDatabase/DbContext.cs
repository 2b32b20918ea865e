namespace Shared.FlatDatabase;

public enum DbContextMode
{
    LoadOnly,
    LoadSave,
}

public class DbContext
{
}

namespace Shared.DbModels;

/// <summary>A row of the game database, known by its Index.</summary>
public abstract class DbObject
{
    public int Index { get; set; }
}

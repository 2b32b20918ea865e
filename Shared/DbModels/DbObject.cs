namespace Shared.DbModels;

/// <summary>
/// A row of the game database. Rows are known by their Index, unique within their type; links
/// between rows are plain references, saved as the linked row's Index.
/// </summary>
public abstract class DbObject
{
    public int Index { get; set; }

    public int Id => Index;
}

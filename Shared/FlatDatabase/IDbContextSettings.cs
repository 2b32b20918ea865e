namespace Shared.FlatDatabase.Interfaces;

public interface IDbContextSettings
{
    string DatabasePath { get; }
}

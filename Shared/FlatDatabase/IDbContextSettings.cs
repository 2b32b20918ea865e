namespace Shared.FlatDatabase.Interfaces;

/// <summary>Where the database files lie.</summary>
public interface IDbContextSettings
{
    string DatabasePath { get; }
}

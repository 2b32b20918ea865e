namespace Shared.Services;

/// <summary>
/// Traffic counts of a connection.
/// </summary>
public class DiagnosticService
{
}

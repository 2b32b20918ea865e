/*
 * Declares an empty DiagnosticService class with no fields, state or methods.
 */
namespace Shared.Services;

public class DiagnosticService
{
}

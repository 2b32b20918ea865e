namespace Shared.Models;

public class DropFilter
{
}

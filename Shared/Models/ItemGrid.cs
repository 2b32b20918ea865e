namespace Shared.Models;

public class ItemGrid
{
}

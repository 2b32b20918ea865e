namespace Shared.Models;

public class PlayerAutoSettings
{
}

namespace Shared.Models;

public class SelectCharacterInfo
{
}

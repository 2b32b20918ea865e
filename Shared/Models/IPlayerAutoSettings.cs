namespace Shared.Models;

public interface IPlayerAutoSettings
{
}

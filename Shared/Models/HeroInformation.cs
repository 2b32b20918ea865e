namespace Shared.Models;

public class HeroInformation
{
}

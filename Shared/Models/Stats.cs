namespace Shared.Models;

public class Stats
{
}

namespace Shared.Models;

public class Buff
{
}

namespace Shared.Formats;

public class MapFormat
{
}

public class MapCell
{
}

namespace Flamethrower;

// Imported with `using static` by the item files; holds nothing yet.
public static class FlamethrowerUnlocks
{
}

/// <summary>
/// Holds the changing state of one projectile: position, per-update velocity, sprite rotation,
/// remaining range, damage, look and removal flag.
/// </summary>
internal class Shot
{
    internal float x;
    internal float y;
    internal float dx;
    internal float dy;
    internal float angle;
    internal int range;
    internal int damage;
    internal bool isVisible;
    internal int type;
    internal bool willDelete;

}

/*
 * Plain field holder for one shell, with timers, a deletion flag, a sprite index and an ammo type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

class Shell
{
	internal float x, y;
	internal float dx, dy;
	internal float a, da;
	internal int timer;
	internal int ttl;
	internal bool willDelete;
	internal int spriteNum;
	internal AmmoType type;
}

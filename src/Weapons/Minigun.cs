/*
 * Sets up the minigun: Load fetches its sound, sprites and six hit entries, and SubInit sets its
 * rifle-ammo stats and random source. SubShoot fires three shots per call, ejects three shells and
 * returns 3.
 */
using System;

class Minigun : Weapon
{
	private Random rand;

	override internal void Load()
	{
		base.Load();

		sfxShot = Util.LoadSfx("gun_minigun");
		arms.Load("player/minigun_arms", false, 0);
		arms.SetPreRotation(Math.PI / 2);
		hands.Load("player/minigun_hands", true, 0);
		hands.SetPreRotation(Math.PI / 2);

		// hits are a bit spaced out
		hitList[0].angle = 0.4f;
		hitList[0].dist = 18;
		hitList[0].radius = 16;

		hitList[1].angle = 0.4f;
		hitList[1].dist = 32;
		hitList[1].radius = 12;

		hitList[2].angle = 0.32f;
		hitList[2].dist = 40;
		hitList[2].radius = 12;

		hitList[3].angle = 0.28f;
		hitList[3].dist = 51;
		hitList[3].radius = 8;

		hitList[4].angle = 0.26f;
		hitList[4].dist = 58;
		hitList[4].radius = 8;

		hitList[5].angle = 0.22f;
		hitList[5].dist = 63;
		hitList[5].radius = 6;
	}

	protected override void SubInit()
	{
		ammoType = AmmoType.AmmoRifle;
		range = 1000;
		// Its cooldown of 3 is the shortest of these weapons.
		cooldownTime = 3;
		damage = 13;
		recoilOffset = 2;
		rand = Util.GetRandomObj();
	}

	protected override int SubShoot(float x, float y, float angle, Shots shots, Shells shells)
	{
		sfxShot.Play();
		// The three muzzle points fan out at angle + 0.23, + 0.255 and + 0.28 rad, at 51–59, 52–60
		// and 56–64 units. Cos and sin use separate random draws for each point.
		float dx = (float)(Math.Cos(angle + 0.23f) * (51 + (float)rand.NextDouble() * 8)) * ratio;
		float dy = (float)(Math.Sin(angle + 0.23f) * (51 + (float)rand.NextDouble() * 8)) * ratio;
		// The first shot turns up to 0.03 rad below angle and the third up to 0.03 rad above,
		// while the middle shot goes straight along angle.
		shots.Add(x + dx, y + dy, angle - (float)rand.NextDouble() * 0.03f, range, damage, 2, true);

		dx = (float)(Math.Cos(angle + 0.255) * (52 + (float)rand.NextDouble() * 8)) * ratio;
		dy = (float)(Math.Sin(angle + 0.255) * (52 + (float)rand.NextDouble() * 8)) * ratio;
		shots.Add(x + dx, y + dy, angle, range, damage, 2, true);

		dx = (float)(Math.Cos(angle + 0.28f) * (56 + (float)rand.NextDouble() * 8)) * ratio;
		dy = (float)(Math.Sin(angle + 0.28f) * (56 + (float)rand.NextDouble() * 8)) * ratio;
		shots.Add(x + dx, y + dy, angle + (float)rand.NextDouble() * 0.03f, range, damage, 2, true);

		// 3 shells
		float shellX = (float)(Math.Cos(angle + 0.38f) * 30) * ratio;
		float shellY = (float)(Math.Sin(angle + 0.38f) * 30) * ratio;
		// One shell flies at angle + 0.3 rad and the other two at the opposite heading, angle + π
		// + 0.3.
		shells.Add(ammoType, x + shellX, y + shellY, angle + 0.3f);
		shells.Add(ammoType, x + shellX, y + shellY, angle + (float)Math.PI + 0.3f);
		shells.Add(ammoType, x + shellX, y + shellY, angle + (float)Math.PI + 0.3f);
		return 3;
	}
}

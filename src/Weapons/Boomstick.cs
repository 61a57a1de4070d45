/*
 * Sets up the shotgun: Load fetches its sound, sprites and four hit entries, and SubInit sets its
 * shotgun-ammo stats and random source. SubShoot fires a nine-pellet spread, ejects two shells and
 * returns 2.
 */
using System;

class Boomstick : Weapon
{
	private Random rand;

	override internal void Load()
	{
		base.Load();

		sfxShot = Util.LoadSfx("gun_boomstick");
		arms.Load("player/shotgun_arms", false, 0);
		arms.SetPreRotation(Math.PI / 2);
		hands.Load("player/boomstick_hands", true, 0);
		hands.SetPreRotation(Math.PI / 2);

		// hits are a bit spaced out
		hitList[0].angle = 0.4f;
		hitList[0].dist = 18;
		hitList[0].radius = 16;

		hitList[1].angle = 0.38f;
		hitList[1].dist = 32;
		hitList[1].radius = 12;

		hitList[2].angle = 0.32f;
		hitList[2].dist = 43;
		hitList[2].radius = 9;

		hitList[3].angle = 0.28f;
		hitList[3].dist = 50;
		hitList[3].radius = 6;
	}

	protected override void SubInit()
	{
		ammoType = AmmoType.AmmoShotgun;
		range = 350;
		cooldownTime = 40;
		damage = 13;
		recoilOffset = 7;
		rand = Util.GetRandomObj();
	}

	protected override int SubShoot(float x, float y, float angle, Shots shots, Shells shells)
	{
		sfxShot.Play();
		for (int i = 0; i < 9; i++)
		{
			// Each pellet starts 50–59 units out at angle + 0.1 to angle + 0.43 rad. Cos and sin
			// use separate random draws, so the start point does not lie on a single circle.
			float dx = (float)(Math.Cos(angle + 0.1f + (rand.NextDouble() / 3)) * (50 + rand.Next(0, 10))) * ratio;
			float dy = (float)(Math.Sin(angle + 0.1f + (rand.NextDouble() / 3)) * (50 + rand.Next(0, 10))) * ratio;
			// The heading varies within ±0.04 rad of angle.
			shots.Add(x + dx, y + dy, angle - 0.04f + (0.08f * rand.NextDouble()), range, damage, 1, true);
		}

		// 2 shells
		float shellX = (float)(Math.Cos(angle + 0.6f) * 16) * ratio;
		float shellY = (float)(Math.Sin(angle + 0.6f) * 16) * ratio;
		// Both shells get cooldownTime / 4 as an extra argument, which is 10 here.
		shells.Add(ammoType, x + shellX, y + shellY, angle, cooldownTime / 4);
		shells.Add(ammoType, x + shellX, y + shellY, angle, cooldownTime / 4);
		return 2;
	}
}

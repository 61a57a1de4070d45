/*
 * Sets up the pistol: Load fetches its sound, sprites and four hit entries, and SubInit sets its
 * pistol-ammo stats. SubShoot fires one shot, ejects one shell and returns 1.
 */
using System;

class Pistol : Weapon
{
	override internal void Load()
	{
		base.Load();

		sfxShot = Util.LoadSfx("gun_pistol");
		arms.Load("player/pistol_arms", false, 0);
		arms.SetPreRotation(Math.PI / 2);
		hands.Load("player/pistol_hands", true, 0);
		hands.SetPreRotation(Math.PI / 2);

		// hits are a bit spaced out
		hitList[0].angle = 0.4f;
		hitList[0].dist = 12;
		hitList[0].radius = 16;

		hitList[1].angle = 0.35f;
		hitList[1].dist = 28;
		hitList[1].radius = 10;

		hitList[2].angle = 0.35f;
		hitList[2].dist = 34;
		hitList[2].radius = 8;

		hitList[3].angle = 0.35f;
		hitList[3].dist = 40;
		hitList[3].radius = 6;
	}

	protected override void SubInit()
	{
		ammoType = AmmoType.AmmoPistol;
		range = 400;
		cooldownTime = 20;
		damage = 16;
		recoilOffset = 2;
	}

	protected override int SubShoot(float x, float y, float angle, Shots shots, Shells shells)
	{
		sfxShot.Play();
		// The shot starts 35 units out at angle + 0.36 rad, scaled by ratio, and heads along
		// angle.
		float dx = (float)(Math.Cos(angle + 0.36f) * 35) * ratio;
		float dy = (float)(Math.Sin(angle + 0.36f) * 35) * ratio;
		shots.Add(x + dx, y + dy, angle, range, damage, 0, true);

		// The shell leaves from just inside the muzzle, 34 units out at angle + 0.38 rad.
		dx = (float)(Math.Cos(angle + 0.38) * 34) * ratio;
		dy = (float)(Math.Sin(angle + 0.38) * 34) * ratio;
		shells.Add(ammoType, x + dx, y + dy, angle);
		return 1;
	}
}

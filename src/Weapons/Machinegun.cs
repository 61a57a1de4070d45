/*
 * Sets up the machine gun: Load fetches its sound, sprites, six hit entries and random source, and
 * SubInit sets its rifle-ammo stats. SubShoot fires one shot from a jittered muzzle point, ejects
 * one shell and returns 1.
 */
using System;

class Machinegun : Weapon
{
	private Random rand;

	override internal void Load()
	{
		base.Load();

		sfxShot = Util.LoadSfx("gun_assault");
		arms.Load("player/shotgun_arms", false, 0);
		arms.SetPreRotation(Math.PI / 2);
		hands.Load("player/machinegun_hands", true, 0);
		hands.SetPreRotation(Math.PI / 2);

		// hits are a bit spaced out
		hitList[0].angle = 0.4f;
		hitList[0].dist = 18;
		hitList[0].radius = 16;

		hitList[1].angle = 0.4f;
		hitList[1].dist = 32;
		hitList[1].radius = 10;

		hitList[2].angle = 0.32f;
		hitList[2].dist = 40;
		hitList[2].radius = 8;

		hitList[3].angle = 0.28f;
		hitList[3].dist = 48;
		hitList[3].radius = 6;

		hitList[4].angle = 0.26f;
		hitList[4].dist = 54;
		hitList[4].radius = 6;

		hitList[5].angle = 0.24f;
		hitList[5].dist = 58;
		hitList[5].radius = 6;

		// Created in Load, while Boomstick and Minigun take theirs from Util.GetRandomObj in
		// SubInit.
		rand = new Random();
	}

	protected override void SubInit()
	{
		ammoType = AmmoType.AmmoRifle;
		// Compared with the assault rifle, it has more range (1000 against 680) and a shorter
		// cooldown (4 against 6).
		range = 1000;
		cooldownTime = 4;
		damage = 15;
		recoilOffset = 3;
	}

	protected override int SubShoot(float x, float y, float angle, Shots shots, Shells shells)
	{
		sfxShot.Play();
		// The muzzle is 46–54 units out at angle + 0.28 rad; cos and sin use separate random
		// draws.
		float dx = (float)(Math.Cos(angle + 0.28f) * (46 + (float)rand.NextDouble() * 8)) * ratio;
		float dy = (float)(Math.Sin(angle + 0.28f) * (46 + (float)rand.NextDouble() * 8)) * ratio;
		shots.Add(x + dx, y + dy, angle, range, damage, 2, true);

		dx = (float)(Math.Cos(angle + 0.38f) * 24) * ratio;
		dy = (float)(Math.Sin(angle + 0.38f) * 24) * ratio;
		shells.Add(ammoType, x + dx, y + dy, angle);
		return 1;
	}
}

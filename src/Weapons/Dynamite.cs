/*
 * Sets up thrown dynamite, which has no sound or shot. SubShoot only adds a dynamite entry to
 * shells 26 units out and restarts animCounter, and SubUpdate picks the frame shown by both hands
 * and arms.
 */
using System;

class Dynamite : Weapon
{
	private int animCounter;

	override internal void Load()
	{
		base.Load();

		arms.Load("player/empty_arms", true, 0);
		arms.SetPreRotation(Math.PI / 2);
		hands.Load("player/dynamite_hands", true, 0);
		hands.SetPreRotation(Math.PI / 2);

		hitList[0].angle = 0.38f;
		hitList[0].dist = 12;
		hitList[0].radius = 18;
	}

	protected override void SubInit()
	{
		ammoType = AmmoType.AmmoDynamite;
		cooldownTime = 30;
		animCounter = 0;
	}

	protected override void SubUpdate(int ammo)
	{
		// With no ammo left, frame 1 stays. Otherwise a nonzero frame returns to 0 once 20 updates
		// have passed since the last throw.
		if (ammo == 0)
		{
			shootSprite = 1;
		}
		else if (shootSprite > 0 && animCounter >= 20)
		{
			shootSprite = 0;
		}
		animCounter++;

		hands.SetSprite(shootSprite);
		arms.SetSprite(shootSprite);
	}

	protected override int SubShoot(float x, float y, float angle, Shots shots, Shells shells)
	{
		animCounter = 0;

		float dx = (float)(Math.Cos(angle + 0.3f) * 26) * ratio;
		float dy = (float)(Math.Sin(angle + 0.3f) * 26) * ratio;
		shells.Add(ammoType, x + dx, y + dy, angle);
		return 1;
	}
}

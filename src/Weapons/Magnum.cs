/*
 * Sets up the magnum: Load fetches its sound, sprites and four hit entries, and SubInit sets its
 * pistol-ammo stats. SubShoot fires one heavy shot and holds shells back until six shots have been
 * fired.
 */
using System;

class Magnum : Weapon
{
	/// <summary>
	/// Shots fired since the last shell drop; it stays between 0 and 5 from one call to the next.
	/// </summary>
	int magCounter;

	override internal void Load()
	{
		base.Load();

		sfxShot = Util.LoadSfx("gun_magnum");
		arms.Load("player/pistol_arms", false, 0);
		arms.SetPreRotation(Math.PI / 2);
		hands.Load("player/magnum_hands", true, 0);
		hands.SetPreRotation(Math.PI / 2);

		// hits are a bit spaced out
		hitList[0].angle = 0.4f;
		hitList[0].dist = 16;
		hitList[0].radius = 16;

		hitList[1].angle = 0.35f;
		hitList[1].dist = 30;
		hitList[1].radius = 10;

		hitList[2].angle = 0.35f;
		hitList[2].dist = 37;
		hitList[2].radius = 8;

		hitList[3].angle = 0.30f;
		hitList[3].dist = 45;
		hitList[3].radius = 6;
	}

	protected override void SubInit()
	{
		ammoType = AmmoType.AmmoPistol;
		range = 500;
		cooldownTime = 28;
		damage = 36;
		recoilOffset = 4;
		magCounter = 0;
	}

	protected override int SubShoot(float x, float y, float angle, Shots shots, Shells shells)
	{
		sfxShot.Play();
		float dx = (float)(Math.Cos(angle + 0.36f) * 35) * ratio;
		float dy = (float)(Math.Sin(angle + 0.36f) * 35) * ratio;
		shots.Add(x + dx, y + dy, angle, range, damage, 0, true);

		magCounter++;
		// On every sixth shot, all six shells drop at once from the same point and the count
		// starts over; other shots eject none.
		if (magCounter >= 6)
		{
			for (int i = 0; i < 6; i++)
			{
				float shellX = (float)(Math.Cos(angle + 0.38) * 34) * ratio;
				float shellY = (float)(Math.Sin(angle + 0.38) * 34) * ratio;
				shells.Add(ammoType, x + shellX, y + shellY, angle);
			}
			magCounter = 0;
		}

		return 1;
	}
}

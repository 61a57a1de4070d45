/*
 * Sets up the knife as a melee weapon with tool ammo. SubShoot plays a swing sound, adds four
 * short-range shots and returns 0, and SubUpdate steps through the swing frames.
 */
using System;

class Knife : Weapon
{
	int animCounter, animDirection;

	override internal void Load()
	{
		base.Load();

		sfxShot = Util.LoadSfx("punch_miss");
		arms.Load("player/empty_arms", true, 0);
		arms.SetPreRotation(Math.PI / 2);
		hands.Load("player/knife_hands", true, 0);
		hands.SetPreRotation(Math.PI / 2);

		hitList[0].angle = 0.38f;
		hitList[0].dist = 12;
		hitList[0].radius = 18;

		hitList[1].angle = 0.30f;
		hitList[1].dist = 26;
		hitList[1].radius = 12;
	}

	protected override void SubInit()
	{
		ammoType = AmmoType.AmmoTool;
		range = 58;
		cooldownTime = 36;
		// Base damage of 40 is scaled by DB.GearMeleeDamage and truncated, so a factor of 1.5
		// gives 60.
		damage = (int)(40*DB.GearMeleeDamage);
		animCounter = 0;
		animDirection = 0;
	}

	/// <summary>
	/// While a frame is showing, frame 1 turns to 2 once animCounter reaches 1, and frame 2 holds
	/// until the counter reaches 16. The swing then reverses to frame 1 and returns to 0 when the
	/// counter reaches 6.
	/// </summary>
	protected override void SubUpdate(int ammo)
	{
		if (shootSprite > 0)
		{
			if (animDirection == 0)
			{
				if (shootSprite == 1)
				{
					if (animCounter == 1)
					{
						shootSprite = 2;
						animCounter = 0;
					}
				}
				else if (shootSprite == 2)
				{
					if (animCounter == 16)
					{
						animDirection = 1;
						shootSprite = 1;
						animCounter = 0;
					}
				}
			}
			else
			{
				if (shootSprite == 1)
				{
					if (animCounter == 6)
					{
						shootSprite = 0;
					}
				}
			}
			animCounter++;

			hands.SetSprite(shootSprite);
			arms.SetSprite(shootSprite);
		}
	}

	protected override int SubShoot(float x, float y, float angle, Shots shots, Shells shells)
	{
		// Restarting the counter and direction lets a new swing begin from the forward phase.
		animCounter = 0;
		animDirection = 0;
		sfxShot.Play();

		float dx = (float)(Math.Cos(angle + 0.3f) * 4) * ratio;
		float dy = (float)(Math.Sin(angle + 0.3f) * 4) * ratio;
		// Main hit: range 58 and full damage, heading 0.2 rad off angle.
		shots.Add(x + dx, y + dy, angle + 0.2f, range, damage, 0, false);

		dx = (float)(Math.Cos(angle + 2) * 8) * ratio;
		dy = (float)(Math.Sin(angle + 2) * 8) * ratio;
		// Three weaker hits, each with range 12 and damage 10, cover the sides and the back: at
		// angle + 2, angle - 1.8 and roughly behind.
		shots.Add(x + dx, y + dy, angle + 2, 12, 10, 0, false);

		dx = (float)(Math.Cos(angle - 1.8) * 13) * ratio;
		dy = (float)(Math.Sin(angle - 1.8) * 13) * ratio;
		shots.Add(x + dx, y + dy, angle - 1.8f, 12, 10, 0, false);

		dx = (float)Math.Cos(angle + 3) * ratio;
		dy = (float)Math.Sin(angle + 3) * ratio;
		shots.Add(x + dx, y + dy, angle + 3.14, 12, 10, 0, false);
		return 0;
	}
}

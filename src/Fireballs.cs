/*
 * Manages enemy projectiles. Add takes a pooled or new Fireball for a shooting enemy and sets its
 * size, speed, range, start position and shotType from the enemy's runtime type. Update advances
 * each live projectile once per frame, checks walls, range and player contact, and returns those
 * flagged willDelete to the pool. Draw renders each one by shotType. Load must run first because
 * it creates the lists, sounds and base size, and InitColor must run before a fly shot is drawn
 * because flyShot is not set anywhere else.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

using Violence2;

internal class Fireballs
{
	Texture2D fireballTexture;
	Sprite flyShot,
		   flyShotCyan,
		   flyShotGreen,
		   flyShotGray,
		   flyShotRed,
		   frogShot,
		   frogShotRed;

	//sfx
	SoundEffect sfxFire, sfxFlyShot, sfxFireballExplosion;

	/// <summary>
	/// fireballs holds the active projectiles; fireballPool holds retired instances that Add reuses
	/// instead of allocating new ones.
	/// </summary>
	List<Fireball> fireballs, fireballPool;

	/// <summary>
	/// Scratch destination rectangle, rewritten for every projectile in Draw.
	/// </summary>
	Rectangle dstRect;
	float ratio;
	/// <summary>
	/// Base size taken from half the demon shot texture width; Add multiplies it per enemy type.
	/// </summary>
	float fireballDiameter;

	#region Nested type: Fireball

	/// <summary>
	/// Per-projectile state. A pooled instance keeps its old values until Add or Update overwrites
	/// them.
	/// </summary>
	internal class Fireball {
		internal float x, y, dx, dy, speed;
		/// <summary>
		/// Frames of charge-up. Below 60, Update holds the shot at the enemy's muzzle and fades it
		/// in; at 60 it flies.
		/// </summary>
		internal int buildupCounter;
		internal Color col;
		internal Enemy enemy;
		internal float diameter;
		/// <summary>
		/// Add also assigns 5 for FrogRed and 6 for FlameDummy.
		/// </summary>
		internal int shotType; //1=demon/orange, 2=fly, 3=dragon, 4=frog

		/// <summary>
		/// Remaining travel distance. Update subtracts speed*ratio each frame and deletes the shot
		/// once this falls below zero.
		/// </summary>
		internal float range;

		/// <summary>
		/// Spin used when drawing frog shots; it grows by 0.2 each frame for types 1, 4 and 5.
		/// </summary>
		internal float angle;

		internal bool willDelete;
	}

	#endregion

	internal void Load(float ratio)
	{
		fireballTexture = Util.LoadTexture("enemies/demon_shot");

		flyShotCyan = Sprite.CreateNew("enemies/fly_shot", false);
		flyShotGreen = Sprite.CreateNew("enemies/fly_shot_green", false);
		flyShotGray = Sprite.CreateNew("enemies/fly_shot_gray", false);
		flyShotRed = Sprite.CreateNew("enemies/fly_shot_red", false);

		frogShot = Sprite.CreateNew("enemies/frog_shot", false);
		frogShotRed = Sprite.CreateNew("enemies/frog_shot_red", false);

		//sfx
		sfxFire = Util.LoadSfx("fire_swosh");
		sfxFlyShot = Util.LoadSfx("sfx_fly_shot");
		sfxFireballExplosion = Util.LoadSfx("fireball_explosion");

		fireballs = new List<Fireball>();
		fireballPool = new List<Fireball>();

		this.ratio = ratio;
		// For example, a texture 64 wide gives a base diameter of 32.
		fireballDiameter = fireballTexture.Width/2f;
		dstRect.Width = (int)fireballDiameter;
		dstRect.Height = (int)fireballDiameter;
	}

	/// <summary>
	/// Episodes 2, 3 and 4 pick gray, green and red; any other value, including 1, picks cyan.
	/// </summary>
	internal void InitColor(int currentEpisode)
	{
		switch (currentEpisode)
		{
			case 2:
				flyShot = flyShotGray;
				break;
			case 3:
				flyShot = flyShotGreen;
				break;
			case 4:
				flyShot = flyShotRed;
				break;
			default:
				flyShot = flyShotCyan;
				break;
		}
	}

	internal void Add(Enemy _enemy)
	{
        bool fromPool;

        Fireball fireball;
        if (fireballPool.Count > 0) {
            fireball = fireballPool.First();
            // A reused instance must have its flags cleared, or Update would delete it at once or
            // skip its charge-up.
            fireball.willDelete = false;
            fireball.buildupCounter = 0;
            fromPool = true;
        }
        else {
		    fireball = new Fireball();
            fromPool = false;
        }

		fireball.enemy = _enemy;
		// Default range; the frog, red frog and flame branches replace it with shorter ones.
		fireball.range = 1000 * ratio;

		// Demon branches leave buildupCounter at 0, so Update charges these shots at the muzzle.
		// Every other branch sets 60 and the shot launches at once.
		if (fireball.enemy is DemonBlack)
		{
			fireball.diameter = fireballDiameter * 4;
			fireball.speed = 7;
			fireball.shotType = 1;
			sfxFire.Play();
		}
		else if (fireball.enemy is DemonRed)
		{
			fireball.diameter = fireballDiameter * 3;
			fireball.speed = 6;
			fireball.shotType = 1;
			sfxFire.Play();
		}
		else if (fireball.enemy is DemonOrange)
		{
			fireball.diameter = fireballDiameter * 1.5f;
			fireball.speed = 7f;
			fireball.shotType = 1;
			sfxFire.Play();
		}
		else if (fireball.enemy is Demon)
		{
			fireball.diameter = fireballDiameter;
			fireball.speed = 9;
			fireball.shotType = 1;
			sfxFire.Play();
		}
		else if (fireball.enemy is Fly)
		{
            Fly fly = fireball.enemy as Fly;

			fireball.diameter = flyShot.OrigWidth;
			fireball.speed = 12;
			fireball.buildupCounter = 60;
			fireball.x = fly.x;
			fireball.y = fly.y;
			// With ShootAngle 0 and ratio 1 this gives dx 12 and dy 0.
			fireball.dx = (float)Math.Cos(fly.ShootAngle)*fireball.speed * ratio;
			fireball.dy = (float)Math.Sin(fly.ShootAngle)*fireball.speed * ratio;
			fireball.shotType = 2;

			sfxFlyShot.Play();
		}
		else if (fireball.enemy is Dragon)
		{
            Dragon dragon = fireball.enemy as Dragon;

			fireball.diameter = fireballDiameter;
			fireball.speed = 9;
			fireball.buildupCounter = 60;
			// Spawns 200 scaled units ahead along the dragon's facing angle, but the shot travels
			// along ShootAngle.
			fireball.x = dragon.x + (float)Math.Cos(dragon.angle)*200*ratio;
			fireball.y = dragon.y + (float)Math.Sin(dragon.angle)*200*ratio;
			fireball.dx = (float)Math.Cos(dragon.ShootAngle)*fireball.speed * ratio;
			fireball.dy = (float)Math.Sin(dragon.ShootAngle)*fireball.speed * ratio;
			fireball.col = Color.FromNonPremultiplied(255, 255, 128, 255);
			fireball.shotType = 3;
		}
		else if (fireball.enemy is DragonRed)
		{
            DragonRed dragonRed = fireball.enemy as DragonRed;

			fireball.diameter = fireballDiameter * 0.3f;
			fireball.speed = 7;
			fireball.buildupCounter = 60;
			fireball.x = dragonRed.x + (float)Math.Cos(dragonRed.angle)*100*ratio;
			fireball.y = dragonRed.y + (float)Math.Sin(dragonRed.angle)*100*ratio;
			fireball.dx = (float)Math.Cos(dragonRed.ShootAngle)*fireball.speed * ratio;
			fireball.dy = (float)Math.Sin(dragonRed.ShootAngle)*fireball.speed * ratio;
			fireball.col = Color.FromNonPremultiplied(255, 255, 128, 255);
			fireball.shotType = 3;
		}
		else if (fireball.enemy is Frog)
		{
            Frog frog = fireball.enemy as Frog;

			// At speed 3 and ratio 1, a range of 400 lasts about 133 frames.
			fireball.range = 400 * ratio;
			fireball.diameter = frogShot.OrigWidth;
			fireball.speed = 3;
			fireball.buildupCounter = 60;
			fireball.x = frog.x + (float)Math.Cos(frog.angle)*24 * ratio;
			fireball.y = frog.y + (float)Math.Sin(frog.angle)*24 * ratio;
			fireball.dx = (float)Math.Cos(frog.angle)*fireball.speed * ratio;
			fireball.dy = (float)Math.Sin(frog.angle)*fireball.speed * ratio;
			fireball.shotType = 4;
		}
		else if (fireball.enemy is FrogRed)
		{
            FrogRed frogRed = fireball.enemy as FrogRed;

			fireball.range = 500 * ratio;
			fireball.diameter = frogShot.OrigWidth;
			fireball.speed = 4;
			fireball.buildupCounter = 60;
			fireball.x = frogRed.x + (float)Math.Cos(frogRed.angle)*24 * ratio;
			fireball.y = frogRed.y + (float)Math.Sin(frogRed.angle)*24 * ratio;
			fireball.dx = (float)Math.Cos(frogRed.angle)*fireball.speed * ratio;
			fireball.dy = (float)Math.Sin(frogRed.angle)*fireball.speed * ratio;
			// Type 5 moves like type 4, but Draw's final branch renders it with frogShotRed.
			fireball.shotType = 5;
		}
		else if (fireball.enemy is FlameDummy)
		{
            FlameDummy flameDummy = fireball.enemy as FlameDummy;

			fireball.diameter = fireballDiameter;
			fireball.range = 280 * ratio;
			fireball.speed = 9;
			fireball.buildupCounter = 60;
			// dx and dy here are a unit direction set by Flamer, so the flame starts 36 scaled
			// units in front of the nozzle.
			fireball.x = flameDummy.x + flameDummy.dx*36 * ratio;
			fireball.y = flameDummy.y + flameDummy.dy*36 * ratio;
			fireball.dx = flameDummy.dx*fireball.speed * ratio;
			fireball.dy = flameDummy.dy*fireball.speed * ratio;
			fireball.col = Color.FromNonPremultiplied(255, 255, 128, 255);
			fireball.shotType = 6;
		}

		fireballs.Add(fireball);

        if (fromPool) {
            // Remove deletes the first matching entry, which is the same object First() returned.
            fireballPool.Remove(fireball);
        }
	}

	internal void Update(LevelMgr level, Player player)
	{
		foreach (Fireball fireball in fireballs)
		{
			if (fireball.buildupCounter < 60)
			{
				// If the shooter dies during charge-up, the shot is discarded.
				if (fireball.enemy.IsAlive) {
					fireball.buildupCounter++;
					// Alpha ramps over 60 frames; for example, counter 30 gives 30*255/60 = 127.
					fireball.col = Color.FromNonPremultiplied(255, 80, 0, fireball.buildupCounter*255/60);
					// While charging, the shot follows the enemy, 28 scaled units ahead of its
					// facing angle.
					fireball.x = fireball.enemy.x + (float)Math.Cos(fireball.enemy.angle)*28 * ratio;
					fireball.y = fireball.enemy.y + (float)Math.Sin(fireball.enemy.angle)*28 * ratio;

					if (fireball.buildupCounter >= 60)
					{
						// The velocity is fixed from the enemy's angle on the launch frame; the
						// shot does not move until the next frame.
						fireball.dx = (float)Math.Cos(fireball.enemy.angle)*fireball.speed * ratio;
						fireball.dy = (float)Math.Sin(fireball.enemy.angle)*fireball.speed * ratio;
					}
				}
                else {
                    fireball.willDelete = true;
                }
			}
			else
			{
				// Types 1, 4 and 5 stop at walls, and large demon shots also explode where they
				// hit.
				if (fireball.shotType == 1 || fireball.shotType == 4 || fireball.shotType == 5)
				{
					if (level.IsAllowedFireball(fireball.x, fireball.y, fireball.dx, fireball.dy))
					{
						fireball.x += fireball.dx;
						fireball.y += fireball.dy;
					}
					else
					{
						fireball.willDelete = true;

						if (fireball.enemy is DemonBlack || fireball.enemy is DemonRed) {
							level.pixelExplosions.Add(fireball.x, fireball.y, PixelExplosions.Type.EXPLOSION_FIREBALL, 0);
							sfxFireballExplosion.Play();
						}
					}
					fireball.angle += 0.2f;
				}
				else if (fireball.shotType == 3)
				{
					// Dragon fire grows by 1 each frame, ignores walls and shifts from yellow
					// toward red. At diameter 20, green is 175 and blue is 48; blue reaches 0 at
					// diameter 32 and green at about 64.
					fireball.diameter += 1;

					fireball.x += fireball.dx;
					fireball.y += fireball.dy;

					int blue = (int)(128-fireball.diameter*4);
					if (blue < 0) {
						blue = 0;
					}
					int green = (int)(255-fireball.diameter*4);
					if (green < 0) {
						green = 0;
					}
					fireball.col = Color.FromNonPremultiplied(255, green, blue, 255);
				}
				else if (fireball.shotType == 6)
				{
					// Flame shots grow like dragon fire but are stopped by walls.
					fireball.diameter += 1;

					if (level.IsAllowedFireball(fireball.x, fireball.y, fireball.dx, fireball.dy))
					{
						fireball.x += fireball.dx;
						fireball.y += fireball.dy;
					}
					else
					{
						fireball.willDelete = true;
					}

					int blue = (int)(128-fireball.diameter*4);
					if (blue < 0) {
						blue = 0;
					}
					int green = (int)(255-fireball.diameter*4);
					if (green < 0) {
						green = 0;
					}
					fireball.col = Color.FromNonPremultiplied(255, green, blue, 255);
				}
				else
				{
					// Fly shots move without any wall check.
					fireball.x += fireball.dx;
					fireball.y += fireball.dy;
				}
				// Each step moves speed*ratio along a unit direction, so range counts down
				// distance travelled.
				fireball.range -= fireball.speed * ratio;
				if (fireball.range < 0) {
					fireball.willDelete = true;

					if (fireball.enemy is DemonBlack || fireball.enemy is DemonRed) {
						level.pixelExplosions.Add(fireball.x, fireball.y, PixelExplosions.Type.EXPLOSION_FIREBALL, 0);
						sfxFireballExplosion.Play();
					}
				}

				if (fireball.shotType == 6)
				{
					// Flames test a wider radius of 1.5× diameter and are not deleted on contact,
					// so they can hurt the player on every frame they overlap.
					if (Math.Sqrt(Math.Pow(fireball.x-player.x, 2) + Math.Pow(fireball.y-player.y, 2)) < player.hitRadius * ratio + fireball.diameter*1.5f * ratio)
					{
						// Damage drops as the flame grows: diameter 40 gives 50, and it stays at
						// 20 once diameter reaches 70.
						float damage = 90 - fireball.diameter;
						if (damage < 20) {
							damage = 20;
						}
						player.Hit((int)damage, true, (float)Math.Atan2(fireball.dy, fireball.dx));
					}
				}
				else
				{
					if (Math.Sqrt(Math.Pow(fireball.x-player.x, 2) + Math.Pow(fireball.y-player.y, 2)) < player.hitRadius * ratio + fireball.diameter*ratio/2)
					{
						// Damage equals the truncated diameter, and the knockback angle follows
						// the shot's direction of travel.
						player.Hit((int)fireball.diameter, true, (float)Math.Atan2(fireball.dy, fireball.dx));

						fireball.willDelete = true;
					}
				}
			}
		}

		// Removal happens after the foreach, because changing the list inside it would throw.
		// Going backwards keeps RemoveAt from shifting entries not yet visited.
		for (int i=fireballs.Count-1; i>=0; i--)
		{
			if (fireballs[i].willDelete) {
				Fireball tmp = fireballs[i];
				fireballs.RemoveAt(i);
				fireballPool.Add(tmp);
			}
		}
	}

	internal void Draw(SpriteBatch sb, int visibleLeft, int visbleTop, Texture2D glowTex, Rectangle glowRect)
	{
		foreach (Fireball fireball in fireballs)
		{
			// Converts world position to screen position and centres a square of diameter*ratio on
			// it.
			dstRect.X = (int)(fireball.x - visibleLeft - fireball.diameter*ratio/2);
			dstRect.Y = (int)(fireball.y - visbleTop - fireball.diameter*ratio/2);
			dstRect.Width = (int)(fireball.diameter * ratio);
			dstRect.Height = (int)(fireball.diameter * ratio);

			if (fireball.shotType == 1 || fireball.shotType == 3)
			{
				// The glow appears only after launch. It is three times the shot's size and offset
				// by one width to centre it; Y uses Width because the rectangle is square.
				if (fireball.buildupCounter >= 60)
				{
					glowRect.Width = dstRect.Width*3;
					glowRect.Height = dstRect.Height*3;
					glowRect.X = dstRect.X - dstRect.Width;
					glowRect.Y = dstRect.Y - dstRect.Width;
					sb.Draw(glowTex, glowRect, fireball.col);
				}
				sb.Draw(fireballTexture, dstRect, fireball.col);
			}
			else if (fireball.shotType == 2)
			{
				// Fly shots are drawn at the sprite's own size, so diameter has no effect on how
				// they look.
				flyShot.Draw(sb, fireball.x - visibleLeft, fireball.y - visbleTop, 0);
			}
			else if (fireball.shotType == 4)
			{
				frogShot.Draw(sb, fireball.x-visibleLeft, fireball.y-visbleTop, fireball.angle);
			}
			else if (fireball.shotType == 6)
			{
				glowRect.Width = dstRect.Width*3;
				glowRect.Height = dstRect.Height*3;
				glowRect.X = dstRect.X - dstRect.Width;
				glowRect.Y = dstRect.Y - dstRect.Width;
				sb.Draw(glowTex, glowRect, fireball.col);

				sb.Draw(fireballTexture, dstRect, fireball.col);
			}
			else
			{
				frogShotRed.Draw(sb, fireball.x-visibleLeft, fireball.y-visbleTop, fireball.angle);
			}
		}
	}

	/// <summary>
	/// Drops the active shots without returning them to the pool.
	/// </summary>
	internal void Clear()
	{
		fireballs.Clear();
	}
}

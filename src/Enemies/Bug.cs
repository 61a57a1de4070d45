using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Wandering enemy that turns toward the player inside an aggro radius and charges for a limited
/// time. Load must run once before any Init because the assets are static.
/// </summary>
class Bug : Enemy
{
	static Sprite sprite;               // Shared by all instances
	static SoundEffect sfxAttack;       // Sound effect

	static SoundEffect sfxHit;          // Sound effect
	static SoundEffect sfxDeath;        // Sound effect

	static float tileWidth;             // Sizes are irrelevant after Load()
	static int sfxLimit1;               // Limit of sound effect commands
	static int sfxLimit2;               // Limit of sound effect commands   

	protected int extraMovementCounter;
	bool isAttack;                      // Can the player be seen?
	int attackCounter;                  

	// Must be called before any objects can be used and before Init()
	internal static void Load(float _tileWidth)
	{
		// Pre-rotated by 90 degrees
		sprite = Sprite.CreateNew("enemies/bug", true, 16);

		sprite.SetPreRotation(Math.PI / 2);
		tileWidth = _tileWidth;

		sfxAttack = Util.LoadSfx("bug_attack");

		sfxHit = Util.LoadSfx("bug_hit");
		sfxDeath = Util.LoadSfx("bug_death");
	}

	internal override void Init(int _x, int _y)
	{
		base.Init(_x, _y);

		// Tile center
		x = _x * tileWidth * Character.ratio + tileWidth / 2 * Character.ratio;
		y = _y * tileWidth * Character.ratio + tileWidth / 2 * Character.ratio;

		// Set variables to their initial state
		spriteCounter = 0;
		spriteNum = 0;
		movementCounter = 0;
		rotationCounter = 0;

		health = 20;
		hitRadius = 12;
		attack = 6;
		hitList[0].radius = hitRadius;

		// Random object for every instance since Random class is static
		rand = Util.GetRandomObj();                        
	}

	// Plays sound effects - called from Enemy class

	protected override void SfxAttack()
	{
		sfxAttack.Play();
	}

	protected override void SfxHit()
	{
		// The limit is static and every Bug's Update lowers it, dead ones included, so with five
		// bugs it expires five times faster. Across all bugs at most one hit sound plays per
		// window.
		if (sfxLimit1 <= 0)
		{
			sfxLimit1 = 20;
			sfxHit.Play();
		}
	}

	protected override void SfxDeath()
	{
		if (sfxLimit2 <= 0)
		{
			sfxLimit2 = 20;
			sfxDeath.Play();
		}
	}

	internal override void Update(LevelMgr level, float playerX, float playerY)
	{
		sfxLimit1--;
		sfxLimit2--;

		if (!isAlive)
		{
			return;
		}

		float aggroDist = 200 * Character.ratio;
		double playerDist = Math.Sqrt(Math.Pow(x - playerX, 2) + 
		                              Math.Pow(y - playerY, 2));
		bool isAiming = false;

		if (playerDist < aggroDist)	// Set attack mode
		{
			// Aiming repeats every update while the 120-update charge lasts. After the charge runs
			// out, the bug must finish one random leg, which clears isAttack, before a new charge
			// can start.
			if (!isAttack || isAttack && attackCounter > 0)
			{
				// During a random leg the bug only turns to the player when the leg ends or a wall
				// zeroes the counter.
				if (movementCounter <= 0)
				{
					angle = (float)Math.Atan2(playerY - y, playerX - x);

					if (!isAttack)
					{
						attackCounter = 120;
					}

					isAttack = true;
					isAiming = true;
				}
			}
		}

		if (!isAiming)
		{
			if (movementCounter <= 0)
			{
				angle = (float)(rand.NextDouble() * 2 * Math.PI);

				movementCounter = rand.Next(100, 300);

				isAttack = false;
			}
		}

		// Add movement wobble
		if (!isAttack)
		{
			// Drift is at most 0.1 radians per update. The sine repeats every 2π·5, about 31
			// counter steps.
			angle += (float)Math.Sin(movementCounter / 5.0) / 10;
		}

		dx = (float)Math.Cos(angle) * 8 * Character.ratio;
		dy = (float)Math.Sin(angle) * 8 * Character.ratio;

		// Move. If hit a wall, then bounce
		if (level.IsAllowedX(this, dx))
		{
			x += dx;
		}
		else
		{
			// The decrement below takes the counter to -1, so the next update picks a new
			// direction or re-aims.
			movementCounter = 0;	// Next direction
		}

		if (level.IsAllowedY(this, dy))
		{
			y += dy;
		}
		else
		{
			movementCounter = 0;	// Next direction
		}

		movementCounter--;
		extraMovementCounter--;

		attackCounter--;

		base.Update(level, playerX, playerY);
	}

	internal override void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
	{
		dstRect.X = (int)x - visibleLeft;
		dstRect.Y = (int)y - visibleTop;

		if (isAlive)	// Animated
		{
			// Switch between sprites every once in a while
			if (spriteCounter > 10)
			{
				// spriteCounter runs from 1 to 11 between swaps, so frames 0 and 1 alternate every
				// 11 draws.
				spriteNum = spriteNum == 0 ? 1 : 0;
				spriteCounter = 0;
			}

			spriteCounter++;
		}
		else	// Destroyed
		{
			// In the blast sprites
			if (spriteNum < 2)
			{
				// The death animation advances per Draw call, not per update, and stops on frame
				// 3.
				spriteNum = 2;
			}

			// Out the blast sprites
			if (spriteNum < 3)
			{
				if (spriteCounter > 15)
				{
					spriteNum++;
					spriteCounter = 0;
				}

				spriteCounter++;
			}
		}

		// Destroyed sprites disappear through base class

		sprite.SetSprite(spriteNum);
		sprite.Draw(sb, x - visibleLeft, y - visibleTop, angle);
	}
}

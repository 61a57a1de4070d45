using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

class AmoebaRed : Enemy
{
	static Texture2D texture;           // Shared by all instances
	static SoundEffect sfxAttack;       // Sound effect

	static SoundEffect sfxHit;          // Sound effect
	static SoundEffect sfxDeath;        // Sound effect

	static float tileWidth;             // Sizes are irrelevant after Load()
	static int sfxLimit1;               // Limit of sound effect commands
	static int sfxLimit2;               // Limit of sound effect commands

	int angryCounter;
	double sine;                        // Sine angle for changing size
	float origWidth;                    // Texture width
	float origHeight;                   // Texture height

	// Must be called before any objects can be used and before Init()
	internal static void Load(ContentManager content, float _tileWidth)
	{
		// Sounds are the same files as the plain amoeba; only the texture differs.
		texture = Util.LoadTexture("enemies/amoeba_red");
		tileWidth = _tileWidth;

		sfxAttack = Util.LoadSfx("amoeba_attack");

		sfxHit = Util.LoadSfx("amoeba_hit");
		sfxDeath = Util.LoadSfx("amoeba_death");
	}

	internal override void Init(int x, int y)
	{
		base.Init(x, y);

		// Initial source rectangle
		srcRect.X = 0;
		srcRect.Y = 0;
		srcRect.Width = (int)tileWidth;
		srcRect.Height = (int)tileWidth;

		// Rotation origin is the middle of the sprite
		origin = new Vector2(tileWidth / 2, tileWidth / 2);

		// Tile center
		this.x = x * tileWidth * Character.ratio + tileWidth / 2 * Character.ratio;
		this.y = y * tileWidth * Character.ratio + tileWidth / 2 * Character.ratio;

		// Initial destination rectangle
		dstRect.Width = (int)(tileWidth * Character.ratio);
		dstRect.Height = (int)(tileWidth * Character.ratio);

		// Set variables to their initial state
		origWidth = dstRect.Width;
		origHeight = dstRect.Height;
		numSprites = texture.Width / texture.Height;
		spriteCounter = 0;
		spriteNum = 0;
		movementCounter = 0;
		rotationCounter = 0;

		health = 90;
		hitRadius = 22;
		attack = 9;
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
		// When hit the amoeba gets angry for a time

		angryCounter = 300;

		// sfxLimit1 is static, so all red amoebas together play at most one hit sound per 20
		// updates.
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
		// The limiters keep counting down while dead, so sounds of other amoebas stay throttled.
		sfxLimit1--;
		sfxLimit2--;

		if (!isAlive)
		{
			return;
		}

		if (movementCounter <= 0)
		{
			// Try to move towards player

			// Distance to the player
			float dist  = (float)Math.Sqrt(Math.Pow(x - playerX, 2) +
			                     Math.Pow(y - playerY, 2));

			// Moving only if player is sufficiently close to the amoeba
			float aggro = angryCounter > 0 ? 800 * Character.ratio : 300 * Character.ratio;

			if (dist < aggro)
			{
				// This local hides the angle field, so chasing never changes the sprite's
				// rotation. Adding -0.5 to +0.5 radians makes the path wander.
				float angle = (float)Math.Atan2(playerY - y, playerX - x) -
				              0.5f + (float)rand.NextDouble();

				// Add some randomness

				dx = (float)Math.Cos(angle) * 2 * Character.ratio;
				// Chase speed is a fixed 2 scaled units per update, for 5 to 29 updates.
				dy = (float)Math.Sin(angle) * 2 * Character.ratio;

				movementCounter = rand.Next(5, 30);
			}
			else if (angryCounter > 0)	// Move some in random direction
			{
				// Angry wandering uses 0.75 to 1.2 scaled units per axis. That is faster than calm
				// wandering at 0.25 to 0.95.
				dx = (rand.Next(15, 25) * (rand.Next(0, 2) == 0 ? 1 : -1) / 20f) * Character.ratio;
				dy = (rand.Next(15, 25) * (rand.Next(0, 2) == 0 ? 1 : -1) / 20f) * Character.ratio;

				movementCounter = rand.Next(7, 40);
			}
			else	// Move slightly in random direction
			{
				dx = (rand.Next(5, 20) * (rand.Next(0, 2) == 0 ? 1 : -1) / 20f) * Character.ratio;
				dy = (rand.Next(5, 20) * (rand.Next(0, 2) == 0 ? 1 : -1) / 20f) * Character.ratio;

				movementCounter = rand.Next(10, 150);
			}	
		}

		// Move unless a wall is in the way
		if (level.IsAllowedX(this, dx))
		{
			x += dx;
		}
		if (level.IsAllowedY(this, dy))
		{
			y += dy;
		}

		movementCounter--;

		// Change direction quite often

		if (rotationCounter <= 0)
		{
			// A spin rate of up to 19/400 radians per update.
			ax = (rand.Next(0, 20) * (rand.Next(0, 2) == 0 ? 1 : -1)) / 400f;

			rotationCounter = rand.Next(100, 600);
		}

		angle += ax;

		rotationCounter--;

		// Counts down every update, so anger lasts 300 updates after the last hit.
		angryCounter--;

		base.Update(level, playerX, playerY);
	}

	internal override void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
	{
		dstRect.X = (int)x - visibleLeft;
		dstRect.Y = (int)y - visibleTop;

		if (isAlive)	// Animated
		{
			spriteNum = 0;

			// Size pulses by up to 5% in step with movement.
			sine += (dx + dy) / Character.ratio;

			// Change size relative to movement
			double multiply = 1.00 + (Math.Sin(sine / 5) / 20);

			dstRect.Width = (int)(origWidth * multiply);
			dstRect.Height = (int)(origHeight * multiply);
		}
		else	// Explode
		{
			dstRect.Width = (int)origWidth;
			dstRect.Height = (int)origHeight;

			// The explosion advances about every six draws and stops on the last frame.
			if (spriteNum < numSprites - 1)
			{
				if (spriteCounter > 5)
				{
					spriteNum++;
					spriteCounter = 0;
				}

				spriteCounter++;
			}
		}

		// Destroyed sprites disappear through base class

		// Set which sprite to use (horizontally)
		srcRect.X = spriteNum * (int)tileWidth;
		
		sb.Draw(texture, dstRect, srcRect, Color.White, angle, origin, SpriteEffects.None, 0f);
	}
}

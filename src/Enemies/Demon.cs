using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Tracks the player while in line of sight, heads for the last seen position after losing sight,
/// and wanders otherwise. Load must run before Init because Init and TraceToTarget read the statics
/// it sets.
/// </summary>
class Demon : Enemy
{
	static Texture2D texture;           // Shared by all instances
	static SoundEffect sfxAttack;       // Sound effect

	static SoundEffect sfxHit;          // Sound effect
	static SoundEffect sfxDeath;        // Sound effect

	static float tileWidth;             // Sizes are irrelevant after Load()
	static int sfxLimit1;               // Limit of sound effect commands
	static int sfxLimit2;               // Limit of sound effect commands
	// Calculating float time and again can become slow and make collision tests slow
	// Also ratio is not constant during the game
	static float tileWidthMulRatio;

	internal struct TargetPoint
	{
		internal float x;
		internal float y;
		internal float dist;
	}

	/// <summary>
	/// This value is unscaled and is multiplied by Character.ratio wherever it is used.
	/// </summary>
	static float MAX_DIST = 640;

	protected int extraMovementCounter;
	protected float targetAngle;          // Random movement direction

	protected bool wasLOS;
	protected float speed;

	int lastPlayerX, lastPlayerY;   // Where the player was before hiding
	int targetX, targetY;           // Movement target

	bool isFirst;

	int hitCounter;                     // Can be hit multiple times 
	int fleeCounter;                    // If hit, then flee sometimes

	int shotCounter;                    // Can shoot fireballs

	// Must be called before any objects can be used and before Init()
	internal static void Load(ContentManager content, float _tileWidth)
	{
		texture = Util.LoadTexture("enemies/demon");
		tileWidth = _tileWidth;

		sfxAttack = Util.LoadSfx("demon_attack");

		sfxHit = Util.LoadSfx("demon_hit");
		sfxDeath = Util.LoadSfx("demon_death");

		// Careful if this is changed dynamically
		tileWidthMulRatio = tileWidth * Character.ratio;
	}

	internal override void Init(int x, int y)
	{
		base.Init(x, y);

		// Initial source rectangle
		srcRect.X = 0;
		srcRect.Y = 0;
		// Frames are square and laid side by side, each texture.Height wide; numSprites below
		// makes the same assumption.
		srcRect.Width = texture.Height;
		srcRect.Height = texture.Height;

		// Rotation origin is the middle of the sprite
		origin = new Vector2(texture.Height / 2f, texture.Height / 2f);

		// Initial destination rectangle
		dstRect.Width = (int)(texture.Height * Character.ratio);
		dstRect.Height = (int)(texture.Height * Character.ratio);

		// Tile center
		this.x = (x * tileWidthMulRatio) + (texture.Height / 2f * Character.ratio);
		// The offset is half the frame size, not half a tile, so it lands on the tile center only
		// when the frame and the tile are the same size.
		this.y = (y * tileWidthMulRatio) + (texture.Height / 2f * Character.ratio);

		// Set variables to their initial state
		numSprites = texture.Width / texture.Height;
		spriteCounter = 0;
		spriteNum = 0;
		movementCounter = 0;
		rotationCounter = 0;

		extraMovementCounter = 0;
		health = 600;
		hitRadius = 34;
		attack = 28;
		speed = 1.7f * Character.ratio;
		hitList[0].radius = hitRadius;

		hitCounter = 0;
		shotCounter = 0;

		// Random object for every instance since Random class is static
		rand = Util.GetRandomObj();                        
	}

	// Plays sound effects - called from Enemy class

	protected override void SfxAttack()
	{
		sfxAttack.Play();
	}

	/// <summary>
	/// Besides the sound, this drives hitCounter and fleeing. Enemy.Hit calls it only for hits that
	/// don't kill, so an override must keep this logic.
	/// </summary>
	protected override void SfxHit()
	{
		if (sfxLimit1 <= 0)
		{
			sfxLimit1 = 20;
			sfxHit.Play();
		}

		if (hitCounter < 0)
		{
			hitCounter = 0;
		}

		hitCounter += 4;

		// Flee
		if (fleeCounter < -1)
		{
			fleeCounter = 30;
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

	// Ignores obstacles from certain angle (search for a way around a wall)
	void TraceToTarget(LevelMgr level)
	{
		// Angles (relative)
		float[] searchAngles = new float[] { 0, -0.26f, 0.26f, -0.43f, 0.43f, -0.62f, 0.62f, -1.22f, 1.22f };
		TargetPoint[] targetPoints = new TargetPoint[searchAngles.Length];

		// Set default values
		for (int i = 0; i < targetPoints.Length; i++)
		{
			targetPoints[i].x = 0;
			targetPoints[i].y = 0;
			targetPoints[i].dist = 1000;
		}

		// Target angle
		float baseAngle = (float)Math.Atan2(targetY - y, targetX - x);

		// Distance to target
		float dist = (float)Math.Sqrt(Math.Pow(x - targetX, 2) +
		                              Math.Pow(y - targetY, 2));

		float newAngle = angle;

		// The probe step is a third of a tile. For a 32 px tile at ratio 1, rad ≈ 10.7, so a
		// target 100 away is checked in 10 steps (j runs while it is below 9.4).
		float rad = tileWidthMulRatio / 3;

		// Search for a move direction where the target can be reached
		bool isInPointRange = true;

		// Offsets are tried in array order, alternating sides and widening to about ±70 degrees.
		// The first clear one wins, so straighter paths are preferred.
		for (int i = 0; i < searchAngles.Length; i++)
		{
			newAngle = baseAngle + searchAngles[i];

			// Remove offset values to get precise direction
			float aX = (float)Math.Cos(newAngle) * rad;
			float aY = (float)Math.Sin(newAngle) * rad;

			float tempX = x;
			float tempY = y;

			// Calculate range before hitting the target
			float range = dist / rad;

			isInPointRange = true;

			// Test if target can be reached
			for (int j = 0; j < range; j++)
			{
				if (level.IsAllowedXY(this, tempX, tempY, newAngle, true))
				{
					tempX += aX;
					tempY += aY;
				}
				else
				{
					// Search for another angle completely
					isInPointRange = false;
					break;
				}
			}

			if (isInPointRange)
			{
				angle = newAngle;
				break;
			}
			else	// Try another angle
			{
				targetPoints[i].x = tempX;
				targetPoints[i].y = tempY;

				// Distance to target (rewarding points near target, punishing far points)
				targetPoints[i].dist = (float)Math.Sqrt(Math.Pow(x - tempX, 2) +
				                                        Math.Pow(y - tempY, 2)) -
				                      (float)Math.Sqrt(Math.Pow(lastPlayerX - tempX, 2) +
				                                         Math.Pow(lastPlayerY - tempY, 2));
				                      
			}
		}

		if (!isInPointRange)
		{
			// The start value is below any probe score, so one probe is always chosen.
			float largestDist = -10000;

			for (int i = 0; i < searchAngles.Length; i++)
			{
				if (targetPoints[i].dist > largestDist)
				{
					// Choose most likely spot because walls might make this difficult
					largestDist = targetPoints[i].dist;

					newAngle = baseAngle + searchAngles[i];

					// The target becomes the blocked probe point. Update later compares it with
					// lastPlayerX/Y to decide whether to trace again.
					targetX = (int)targetPoints[i].x;
					targetY = (int)targetPoints[i].y;
				}
			}

			angle = newAngle;
		}

		// Move direction
		dx = (float)Math.Cos(angle) * speed;
		dy = (float)Math.Sin(angle) * speed;
	}

	internal override void Update(LevelMgr level, float playerX, float playerY)
	{
		sfxLimit1--;
		sfxLimit2--;

		if (!isAlive)
		{
			return;
		}

		hitCounter--;
		shotCounter--;

		// Order of importance

		// 1. If see player, then shoot at him

		float distX = x - playerX;
		float distY = y - playerY;

		float dist = (float)Math.Sqrt(Math.Pow(distX, 2) +
		                              Math.Pow(distY, 2));

		bool isHit = true;

		// Line of sight test

		// Body distance is not possible because demon is a tall sprite

		// Also standng next to a wall is so tight that the collision wobbles
		// i.e. it's possible to be regarded as out of sight even if the player is next to the demon

		// So use wall collision

		// Longest dist test first to save on calculation if player is far from the demon
		bool isMaxDist = dist < MAX_DIST * Character.ratio;

		if (isMaxDist)
		{
			// Step count for the sight line: 640 / (32 / 2.5) = 50 for a 32 px tile at ratio 1.
			// Each step is the player offset divided by this count, so the walk always covers the
			// whole distance in the same number of steps.
			float normal = MAX_DIST * Character.ratio / (tileWidthMulRatio / 2.5f);

			// Check for collision along the line to the player
			float testDx = (playerX - x) / normal;
			float testDy = (playerY - y) / normal;

			float px = x;
			float py = y;

			for (int i = 0; i < normal; i++)
			{
				// 1. No collision, continue
				if (level.IsAllowedFireball(px, py, testDx, testDy))
				{
					px += testDx;
					py += testDy;
					continue;
				}
				// 2. Collision found
				else
				{
					isHit = false;
				}
			}
		}

		if (isMaxDist && isHit)
		{
			lastPlayerX = (int)playerX;
			lastPlayerY = (int)playerY;

			// isFirst makes the first update without sight trace once and arm the failsafe.
			isFirst = true;
			wasLOS = true;

			bool isCollision = false;

			// Stop if the player is pretty much on top of the demon
			if ((float)Math.Sqrt(Math.Pow(x - lastPlayerX, 2) +
			                     Math.Pow(y - lastPlayerY, 2)) < tileWidthMulRatio / 3)
			{
				isCollision = true;
			}

			if (shotCounter <= 0 && !isCollision)
			{
				// Random 1 in 100 chance to shoot
				if (rand.Next(0, 100) == 0)
				{
					level.fireballs.Add(this);
					// Shots are at least 120 updates apart.
					shotCounter = 120;
				}
			}

			targetX = lastPlayerX;
			targetY = lastPlayerY;
			// This sets dx and dy along the traced path. The angle it sets is replaced below, so
			// the demon walks the path while facing the player.
			TraceToTarget(level);

			if (!isCollision)
			{
				// Movement direction
				if (level.IsAllowedX(this, dx))
				{
					x += dx;
				}
				if (level.IsAllowedY(this, dy))
				{
					y += dy;
				}

				// Look at the player
				angle = (float)Math.Atan2(playerY - y, playerX - x);
			}
		}               
		// 2. If not see player, then go to last seen position
		else
		{
			// Always try to get to the last position
			// until the position is close
			if (wasLOS)
			{
				if (isFirst)
				{
					targetX = lastPlayerX;
					targetY = lastPlayerY;
					TraceToTarget(level);

					// Failsafe
					movementCounter = 420;
				}

				// Distance to target
				dist = (float)Math.Sqrt(Math.Pow(x - targetX, 2) +
				                        Math.Pow(y - targetY, 2));

				// If target reached then either search for the player or flee
				if (dist < tileWidthMulRatio)
				{
					// Target reached and now there is go further
					dist = (float)Math.Sqrt(Math.Pow(x - lastPlayerX, 2) +
					                        Math.Pow(y - lastPlayerY, 2));
					// If the last seen position itself is reached, pursuit ends. Otherwise the
					// target was an intermediate point from TraceToTarget, so trace again toward
					// the player's last position.
					if (dist < tileWidthMulRatio)
					{
						wasLOS = false;
					}
					else	// Go past the target (which is dead reckoning)
					{
						targetX = lastPlayerX;
						targetY = lastPlayerY;
						TraceToTarget(level);
					}
				}

				if (movementCounter <= 0)
				{
					wasLOS = false;
				}

				if (level.IsAllowedX(this, dx))
				{
					x += dx;
				}
				if (level.IsAllowedY(this, dy))
				{
					y += dy;
				}

				isFirst = false;

				movementCounter--;
			}
			else
			{
				// Change direction sometimes or when fleeing starts
				if (movementCounter <= 0
				    || fleeCounter == 30)
				{
					targetAngle = (float)(rand.NextDouble() * 2 * Math.PI);

					float avg;
					// Wandering steps reach at most 9/20 = 0.45 per axis and fleeing steps 9/5 =
					// 1.8, both times ratio.
					if (fleeCounter < 0)
					{
						avg = 20;
					}
					else
					{
						avg = 5;
					}

					// Next(0, 10) gives 0 to 9 with a random sign, so either axis can be zero.
					dx = (rand.Next(0, 10) * (rand.Next(0, 2) == 0 ? 1 : -1) / avg) * Character.ratio;
					dy = (rand.Next(0, 10) * (rand.Next(0, 2) == 0 ? 1 : -1) / avg) * Character.ratio;

					double angleDelta = targetAngle - angle;

					// Wrap the difference around +-180 degrees
					angleDelta = (angleDelta + Math.PI) % (2 * Math.PI) - Math.PI;

					ax = (float)(-angleDelta / 10);

					extraMovementCounter = 10;
					movementCounter = rand.Next(100, 700);
				}

				// Step once before checking (so it doesn't stay in place forever)
				if (extraMovementCounter <= 0)
				{
					// Stop rotating, fix angle and move forward
					if (level.IsAllowedX(this, dx))
					{
						x += dx;
					}
					if (level.IsAllowedY(this, dy))
					{
						y += dy;
					}
				}
				else
				{
					extraMovementCounter--;

					if (extraMovementCounter <= 0)
					{
						angle = (float)Math.Atan2(dy, dx);
					}
					else
					{
						angle += ax;
					}
				}

				movementCounter--;
			}

			// In both no-sight branches the facing always ends on dx and dy, overriding any angle
			// set above.
			angle = (float)Math.Atan2(dy, dx);
		}

		fleeCounter--;

		base.Update(level, playerX, playerY);
	}

	internal override void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
	{
		dstRect.X = (int)x - visibleLeft;
		dstRect.Y = (int)y - visibleTop;

		if (isAlive)
		{
			// Alive demons show only frame 0. On death the frame steps up every 6 draws and stops
			// at 3.
			spriteNum = 0;
		}
		else	// Hit sprite
		{
			// Destroying sprites can be shared from enemy class
			if (spriteNum < 3)
			{
				if (spriteCounter > 5)
				{
					spriteNum++;
					spriteCounter = 0;
				}

				spriteCounter++;
			}
		}

		// Set which sprite to use (horizontally)
		srcRect.X = spriteNum * texture.Height;

		// Atan2 gives angle 0 along +x; the quarter turn is added to align the texture with that.
		// Every demon Draw applies the same offset.
		sb.Draw(texture, dstRect, srcRect, Color.White, angle + MathHelper.PiOver2, origin, SpriteEffects.None, 0f);
	}
}

/// <summary>
/// Init does not call Demon.Init; it repeats that setup with this texture, so changes to Demon.Init
/// or Enemy.Init must be copied here. Inherited movement and sounds read Demon's statics, so
/// Demon.Load must also have run.
/// </summary>
class DemonOrange : Demon
{
	static Texture2D orangeTexture;           // Shared by all instances
	static SoundEffect sfxAttack;       // Sound effect

	static SoundEffect sfxHit;          // Sound effect
	static SoundEffect sfxDeath;        // Sound effect

	static float tileWidth;             // Sizes are irrelevant after Load()

	// Must be called before any objects can be used and before Init()
	internal static void Load(ContentManager content, float _tileWidth)
	{
		orangeTexture = Util.LoadTexture("enemies/demon_orange");
		tileWidth = _tileWidth;

		sfxAttack = Util.LoadSfx("demon_attack");

		sfxHit = Util.LoadSfx("demon_hit");
		sfxDeath = Util.LoadSfx("demon_death");
	}

	internal override void Init(int x, int y)
	{
		isPlayer = false;

		hitList = new HitCircle[1];

		for (int i = 0; i < hitList.Length; i++)
		{
			hitList[i].angle = 0;
			hitList[i].dist = 0;
			hitList[i].radius = 0;
		}

		// Initial source rectangle
		srcRect.X = 0;
		srcRect.Y = 0;
		srcRect.Width = orangeTexture.Height;
		srcRect.Height = orangeTexture.Height;

		// Rotation origin is the middle of the sprite
		origin = new Vector2(orangeTexture.Height / 2f, orangeTexture.Height / 2f);

		// Initial destination rectangle
		dstRect.Width = (int)(orangeTexture.Height * Character.ratio);
		dstRect.Height = (int)(orangeTexture.Height * Character.ratio);

		// Tile center
		this.x = (x * tileWidth + orangeTexture.Height / 2f) * Character.ratio;
		// Position uses this class's tileWidth from its own Load. Inherited Update and
		// TraceToTarget use Demon's tileWidthMulRatio instead.
		this.y = (y * tileWidth + orangeTexture.Height / 2f) * Character.ratio;

		// Set variables to their initial state
		numSprites = orangeTexture.Width / orangeTexture.Height;
		spriteCounter = 0;
		spriteNum = 0;
		movementCounter = 0;
		rotationCounter = 0;

		extraMovementCounter = 0;
		health = 900;
		hitRadius = 40;
		attack = 36;
		speed = 2.1f * Character.ratio;
		hitList[0].radius = hitRadius;

		// Random object for every instance since Random class is static
		rand = Util.GetRandomObj();
	}

	internal override void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
	{
		dstRect.X = (int)x - visibleLeft;
		dstRect.Y = (int)y - visibleTop;

		if (isAlive)
		{
			spriteNum = 0;
		}
		else	// Hit sprite
		{
			if (spriteNum < 3)
			{
				if (spriteCounter > 5)
				{
					spriteNum++;
					spriteCounter = 0;
				}

				spriteCounter++;
			}
		}

		// Set which sprite to use (horizontally)
		srcRect.X = spriteNum * orangeTexture.Height;

		sb.Draw(orangeTexture, dstRect, srcRect, Color.White, angle + MathHelper.PiOver2, origin, SpriteEffects.None, 0f);
	}
}

/// <summary>
/// Same setup pattern as DemonOrange: Init doesn't chain to Demon.Init, and Demon.Load must have
/// run for inherited behaviour.
/// </summary>
class DemonBlack : Demon
{
	static Texture2D blackTexture;           // Shared by all instances
	static SoundEffect sfxAttack;       // Sound effect

	static SoundEffect sfxHit;          // Sound effect
	static SoundEffect sfxDeath;        // Sound effect

	static float tileWidth;             // Sizes are irrelevant after Load()

	// Must be called before any objects can be used and before Init()
	internal static void Load(ContentManager content, float _tileWidth)
	{
		blackTexture = Util.LoadTexture("enemies/demon_black");
		tileWidth = _tileWidth;

		sfxAttack = Util.LoadSfx("demon_attack");

		sfxHit = Util.LoadSfx("demon_hit");
		sfxDeath = Util.LoadSfx("demon_death");
	}

	internal override void Init(int x, int y)
	{
		isPlayer = false;

		hitList = new HitCircle[1];

		for (int i = 0; i < hitList.Length; i++)
		{
			hitList[i].angle = 0;
			hitList[i].dist = 0;
			hitList[i].radius = 0;
		}

		// Initial source rectangle
		srcRect.X = 0;
		srcRect.Y = 0;
		srcRect.Width = blackTexture.Height;
		srcRect.Height = blackTexture.Height;

		// Rotation origin is the middle of the sprite
		origin = new Vector2(blackTexture.Height / 2f, blackTexture.Height / 2f);

		// Initial destination rectangle
		dstRect.Width = (int)(blackTexture.Height * Character.ratio);
		dstRect.Height = (int)(blackTexture.Height * Character.ratio);

		// Tile center
		this.x = (x * tileWidth + blackTexture.Height / 2f) * Character.ratio;
		this.y = (y * tileWidth + blackTexture.Height / 2f) * Character.ratio;

		// Set variables to their initial state
		numSprites = blackTexture.Width / blackTexture.Height;
		spriteCounter = 0;
		spriteNum = 0;
		movementCounter = 0;
		rotationCounter = 0;

		extraMovementCounter = 0;
		health = 5400;
		hitRadius = 64;
		attack = 76;
		speed = 1.9f * Character.ratio;
		hitList[0].radius = hitRadius;

		// Random object for every instance since Random class is static
		rand = Util.GetRandomObj();
	}

	internal override void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
	{
		dstRect.X = (int)x - visibleLeft;
		dstRect.Y = (int)y - visibleTop;

		if (isAlive)
		{
			spriteNum = 0;
		}
		else	// Hit sprite
		{
			if (spriteNum < 3)
			{
				if (spriteCounter > 5)
				{
					spriteNum++;
					spriteCounter = 0;
				}

				spriteCounter++;
			}
		}

		// Set which sprite to use (horizontally)
		srcRect.X = spriteNum * blackTexture.Height;

		sb.Draw(blackTexture, dstRect, srcRect, Color.White, angle + MathHelper.PiOver2, origin, SpriteEffects.None, 0f);
	}
}

/// <summary>
/// Same setup pattern as DemonOrange: Init doesn't chain to Demon.Init, and Demon.Load must have
/// run for inherited behaviour.
/// </summary>
class DemonRed : Demon
{
	static Texture2D redTexture;           // Shared by all instances
	static SoundEffect sfxAttack;       // Sound effect

	static SoundEffect sfxHit;          // Sound effect
	static SoundEffect sfxDeath;        // Sound effect

	static float tileWidth;             // Sizes are irrelevant after Load()

	// Must be called before any objects can be used and before Init()
	internal static void Load(ContentManager content, float _tileWidth)
	{
		redTexture = Util.LoadTexture("enemies/demon_red");
		tileWidth = _tileWidth;

		sfxAttack = Util.LoadSfx("demon_attack");

		sfxHit = Util.LoadSfx("demon_hit");
		sfxDeath = Util.LoadSfx("demon_death");
	}

	internal override void Init(int x, int y)
	{
		isPlayer = false;

		hitList = new HitCircle[1];

		for (int i = 0; i < hitList.Length; i++)
		{
			hitList[i].angle = 0;
			hitList[i].dist = 0;
			hitList[i].radius = 0;
		}

		// Initial source rectangle
		srcRect.X = 0;
		srcRect.Y = 0;
		srcRect.Width = redTexture.Height;
		srcRect.Height = redTexture.Height;

		// Rotation origin is the middle of the sprite
		origin = new Vector2(redTexture.Height / 2f, redTexture.Height / 2f);

		// Initial destination rectangle
		dstRect.Width = (int)(redTexture.Height * Character.ratio);
		dstRect.Height = (int)(redTexture.Height * Character.ratio);

		// Tile center
		this.x = (x * tileWidth + redTexture.Height / 2f) * Character.ratio;
		this.y = (y * tileWidth + redTexture.Height / 2f) * Character.ratio;

		// Set variables to their initial state
		numSprites = redTexture.Width / redTexture.Height;
		spriteCounter = 0;
		spriteNum = 0;
		movementCounter = 0;
		rotationCounter = 0;

		extraMovementCounter = 0;
		health = 2800;
		hitRadius = 47;
		attack = 56;
		speed = 1.7f * Character.ratio;
		hitList[0].radius = hitRadius;

		// Random object for every instance since Random class is static
		rand = Util.GetRandomObj();
	}

	internal override void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
	{
		dstRect.X = (int)x - visibleLeft;
		dstRect.Y = (int)y - visibleTop;

		if (isAlive)
		{
			spriteNum = 0;
		}
		else	// Hit sprite
		{
			if (spriteNum < 3)
			{
				if (spriteCounter > 5)
				{
					spriteNum++;
					spriteCounter = 0;
				}

				spriteCounter++;
			}
		}

		// Set which sprite to use (horizontally)
		srcRect.X = spriteNum * redTexture.Height;

		sb.Draw(redTexture, dstRect, srcRect, Color.White, angle + MathHelper.PiOver2, origin, SpriteEffects.None, 0f);
	}
}

/*
 * Drives an enemy that chases the player. Load sets the texture, sounds and tile width shared by
 * all instances, and must run before Init, which reads them. Init places one enemy at a tile's
 * centre and resets its counters; Update steers and moves it each frame; Draw steps its animation
 * and renders it. Each axis of movement is tested against the level on its own, and when one axis
 * is blocked the enemy may commit to a 70-frame side-step on the other. The sprite's rotation
 * drifts on a separate random schedule.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


class Follower : Enemy
{
    static Texture2D texture;
    static SoundEffect sfxAttack, sfxHit, sfxDeath;
    static float tileWidth;
    /// <summary>
    /// These are shared by every Follower. Each Update call of any instance, dead ones included,
    /// counts both down, and a sound replays only once its counter is at zero or below.
    /// </summary>
    static int sfxLimit1 = 0, sfxLimit2 = 0;

    int extraMovementCounter = 0;

    static public void Load(ContentManager content, float _tileWidth)
    {
        texture = Util.LoadTexture("enemies/follower");
        tileWidth = _tileWidth;
        sfxAttack = Util.LoadSfx("follower_attack");
        sfxHit = Util.LoadSfx("follower_hit");
        sfxDeath = Util.LoadSfx("follower_death");
    }

    internal override void Init(int x, int y)
    {
        base.Init(x, y);

        srcRect.X = 0;
        srcRect.Y = 0;
        srcRect.Width = (int)tileWidth;
        srcRect.Height = (int)tileWidth;

        origin = new Vector2(tileWidth / 2, tileWidth / 2);

        // This gives the tile centre in scaled pixels: with tileWidth 64 and ratio 1, tile x 3
        // gives 3*64 + 32 = 224.
        this.x = x * tileWidth * Character.ratio + (tileWidth / 2) * Character.ratio;
        this.y = y * tileWidth * Character.ratio + (tileWidth / 2) * Character.ratio;
        dstRect.Width = (int)(tileWidth * Character.ratio);
        dstRect.Height = (int)(tileWidth * Character.ratio);
        numSprites = texture.Width / texture.Height; // Note: for single row source sheet only
        spriteCounter = 0;
        spriteNum = 0;
        movementCounter = 0;
        rotationCounter = 0;
        extraMovementCounter = 0;
        health = 120;
        hitRadius = 26;
        attack = 14;
        hitList[0].radius = hitRadius;

        rand = Util.GetRandomObj();
    }

    protected override void SfxAttack()
    {
        sfxAttack.Play();
    }

    protected override void SfxHit()
    {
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

        /**
	     * distP: the distance from the monster to the player 
	     */
        float distP = (float) Math.Sqrt(Math.Pow(x - (playerX), 2) + Math.Pow(y - playerY, 2));

        int maxRadius = 900;
        if (distP < maxRadius * Character.ratio)
        {
	        // A new heading is drawn only when both the re-aim window and any side-step have run
	        // out. Otherwise the last dx and dy stay in use, even after the player leaves the
	        // range.
	        if(movementCounter <= 0 && extraMovementCounter <= 0) {
		          /**
		           * NOTE/WARNING
		           * many calculations and variables have been consolidated into one line
		           * some of these similar looking lines are not using the same angle variable
		           * so it was not possible to consolidate specific parts like sinx/cosx with angle
		           */
		          float angle = (float) Math.Atan2(playerY - y, playerX - x) - 0.5f + (float)rand.NextDouble();
                  // The heading is the player direction shifted by a random amount in [-0.5, 0.5)
                  // radians. Speed along it is 2.5 scaled units, plus an extra random 0 to 1 unit
                  // on each axis.
                  dx = (float) Math.Cos(angle) * 2.5f * Character.ratio + (float)rand.NextDouble() * Character.ratio;
                  dy = (float) Math.Sin(angle) * 2.5f * Character.ratio + (float)rand.NextDouble() * Character.ratio;

		          movementCounter = rand.Next(2, 8);
	        }
        }
        bool moved_x = false, moved_y = false;

        if (level.IsAllowedX(this, dx)) {
			x += dx;
            moved_x = true;
        }
        if(level.IsAllowedY(this, dy)) {
			y += dy;
            moved_y = true;
        }

        movementCounter--;
        extraMovementCounter--;

        // On about one frame in five, with no side-step running and the player more than a tile
        // away, a move that got through on one axis only sets that axis to a 2-unit step toward
        // the player and holds off re-aiming for 70 frames; the other axis keeps its value.
        if (rand.Next(0,5) == 0 && extraMovementCounter <= 0 && distP > tileWidth * Character.ratio)
        {
            if (moved_x && !moved_y)
            {
                if (playerX > x)
                {
                    dx = 2 * Character.ratio;
                }
                else
                {
                    dx = -2 * Character.ratio;
                }
                extraMovementCounter = 70;
            }
            else if (!moved_x && moved_y)
            {
                if (playerY > y)
                {
                    dy = 2 * Character.ratio;
                }
                else
                {
                    dy = -2 * Character.ratio;
                }
                extraMovementCounter = 70;
            }
        }

        // random rotation
        if (rotationCounter <= 0)
        {
            // The turn rate is k/400 rad per frame, with k from 0 to 19 and a random sign, so at
            // most 0.0475 rad; it is kept for 100 to 599 frames.
            ax = rand.Next(0, 20) * (rand.Next(0, 2) == 0 ? 1 : -1) / 400.0f;
            rotationCounter = rand.Next(100, 600);
        }

        angle += ax;

        rotationCounter--;


        
        // set hitradius, set isAlive if health == 0
        base.Update(level, playerX, playerY);
    }

    internal override void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
    {
        dstRect.X = (int)x - visibleLeft;
        dstRect.Y = (int)y - visibleTop; 
        
        if (isAlive)
        {
            // Alive frames 0 to 3 advance every six Draw calls, and frame 3 is drawn for one call
            // before wrapping to 0.
            if (spriteNum < 3)
            {
                if (spriteCounter > 5)
                {
                    spriteNum = spriteNum + 1;
                    spriteCounter = 0;
                }
                spriteCounter++;
            }
            else
            {
                spriteNum = 0;
            }
        } else
        {
            // Dying jumps to frame 4, then steps to 6 at the same pace and holds there.
            if(spriteNum < 4)
            {
                spriteNum = 4;
            } else if (spriteNum < 6)
            {
                if (spriteCounter > 5)
                {
                    spriteNum = spriteNum + 1;
                    spriteCounter = 0;
                }
                spriteCounter++;
            }
        }

        srcRect.X = spriteNum * (int)tileWidth;
        sb.Draw(texture, dstRect, srcRect, Color.White, angle, origin, SpriteEffects.None, 0);
    }
}

/*
 * Drives a furball enemy with two modes. Within 128 scaled units of the player, or 500 while angry
 * after a hit, it chases on a jittered heading like a Follower but faces where it moves; farther
 * away it follows walls. Wall following samples 16 points on a ring around it, finds the edge
 * between passable and blocked points and steers 60 degrees off that edge. If both axes are
 * refused, it rotates through further headings. Load must run before Init, which builds the ring,
 * and Draw plays the spin and death frames.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

class Furball : Enemy
{
    static Texture2D texture;
    static SoundEffect sfxAttack, sfxHit, sfxDeath;
    static float tileWidth;
    static int sfxLimit1 = 0, sfxLimit2 = 0;
    static Sprite dot;

    int extraMovementCounter = 0, angryCounter = 0;

    /// <summary>
    /// One probe on the ring: its offset from the furball's centre, and whether the tile under it
    /// counted as passable on the last wall-following frame.
    /// </summary>
    public struct CheckPoint 
    {
        public float X, Y;
        public bool isFree;
    }
    const int NUM_POINTS = 16;
    const double RADIUS = 34;
    CheckPoint[] tangent;
    int lastIndex = 0;

    static public void Load(ContentManager content, float _tileWidth)
    {
        texture = Util.LoadTexture("enemies/furball");
        tileWidth = _tileWidth;
        dot = Sprite.CreateNew("player/shot", false, 0);
        sfxAttack = Util.LoadSfx("follower_attack");
        sfxHit = Util.LoadSfx("furball_hit");
        sfxDeath = Util.LoadSfx("follower_death");
    }

    internal override void Init(int x, int y)
    {
        base.Init(x, y);

        srcRect.X = 0;
        srcRect.Y = 0;
        srcRect.Width = 50;
        srcRect.Height = 50;

        origin = new Vector2(25, 25);

        this.x = x * tileWidth * Character.ratio + (tileWidth / 2) * Character.ratio;
        this.y = y * tileWidth * Character.ratio + (tileWidth / 2) * Character.ratio;
        dstRect.Width = (int)(50 * Character.ratio) ;
        dstRect.Height = (int)(50 * Character.ratio);
        numSprites = texture.Width / texture.Height; // Note: for single row source sheet only
        spriteCounter = 0;
        spriteNum = 0;
        movementCounter = 0;
        rotationCounter = 0;
        extraMovementCounter = 0;
        health = 120;
        hitRadius = 22;
        attack = 18;
        hitList[0].radius = hitRadius;

        rand = Util.GetRandomObj();
        tangent = new CheckPoint[NUM_POINTS];
        // check points on a circle around the furball
        for (int i = 0; i < NUM_POINTS; i++)
        {
            // Probes sit every 22.5 degrees at 34 scaled units from the centre, with probe 0 along
            // +x and indices rising with angle.
            tangent[i].X = (float)(Math.Cos(Math.PI * 2 / NUM_POINTS * i) * RADIUS * Character.ratio);
            tangent[i].Y = (float)(Math.Sin(Math.PI * 2 / NUM_POINTS * i) * RADIUS * Character.ratio);
            tangent[i].isFree = false;
        }
    }

    protected override void SfxAttack()
    {
        sfxAttack.Play();
    }

    protected override void SfxHit()
    {
        // A hit widens the chase range from 128 to 500 units for 500 frames. Its sound replays at
        // most once per 60 counts of the shared counter.
        angryCounter = 500;
        if (sfxLimit1 <= 0)
        {
            sfxLimit1 = 60;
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

        float maxRadius = angryCounter > 0 ? (500) * Character.ratio : (128) * Character.ratio;
        if (distP < maxRadius)
        {
	        if(movementCounter <= 0 && extraMovementCounter <= 0) {
		          /**
		           * NOTE/WARNING
		           * many calculations and variables have been consolidated into one line
		           */
		          angle = (float) Math.Atan2(playerY - y, playerX - x) - 0.5f + (float)rand.NextDouble();
                  // The jittered heading goes into the angle field, so the sprite faces its
                  // motion. Speed is 2.8 units plus up to 1 unit per axis, re-aimed every 2 to 7
                  // frames.
                  dx = (float) Math.Cos(angle) * 2.8f * Character.ratio + (float)rand.NextDouble() * Character.ratio;
                  dy = (float) Math.Sin(angle) * 2.8f * Character.ratio + (float)rand.NextDouble() * Character.ratio;

		          movementCounter = rand.Next(2, 8);
	        }

	        if(level.IsAllowedX(this, dx)) {
				x += dx;
			}
	        if(level.IsAllowedY(this, dy)) {
				y += dy;
			}
	
        }
        else
        {
            // player is out of range, follow the walls
            float angleToGoTo = 0;
            int blockedIndex = -1;
            // run checks
            for (int i = 0; i < NUM_POINTS; i++)
            {
                // A probe is passable when its tile lies strictly between FLOOR_FIRST and
                // FLOOR_LAST, or is any tile of type OBJECT, since && binds before ||. A null tile
                // counts as blocked.
                LevelMgr.MapTile tile = level.GetTileFromPos(x + tangent[i].X, y + tangent[i].Y);
                if (tile == null)
                {
                    tangent[i].isFree = false;
                }
                else
                {
                    tangent[i].isFree = tile.tile > LevelMgr.MapTileTile.FLOOR_FIRST && tile.tile < LevelMgr.MapTileTile.FLOOR_LAST || tile.type == LevelMgr.MapTileType.OBJECT;
                }
            }

            // With probe 0 free, the first blocked probe in index order is the edge to follow.
            if (tangent[0].isFree)
            {
                // search until a false is found
                for (int i = 0; i < NUM_POINTS; i++)
                {
                    if (!tangent[i].isFree)
                    {
                        blockedIndex = i;
                        break;
                    }
                }
            }
            else
            {
                // look for a run of more than five TRUES,
                // then search forwards from there until a false is found
                int firstTrueIndex = -1;
                int numTrues = 0;
                // firstTrueIndex jumps to each free probe, and the loop breaks on the sixth free
                // probe after a run begins, leaving firstTrueIndex one before it. With probes 0 to
                // 2 blocked and 3 to 15 free, the break is at 9 with firstTrueIndex 8; no blocked
                // probe lies from 8 on, so the last edge is reused. Finishing without a break on a
                // blocked probe leaves -1, which becomes 0, itself blocked here.
                for (int i = 0; i < NUM_POINTS; i++)
                {
                    // find a bunch of Trues, and then the first False, then break;
                    if(firstTrueIndex > -1)
                    {
                        if (tangent[i].isFree)
                        {
                            numTrues++;
                            if (numTrues > 5)
                            {
                                break;
                            }
                        } else
                        {
                            firstTrueIndex = -1;
                            numTrues = 0;
                        }
                    }

                    if (tangent[i].isFree)
                    {
                        firstTrueIndex = i;
                    }
                }
                if(firstTrueIndex == -1)
                {
                    firstTrueIndex = 0;
                }

                for (int i = firstTrueIndex; i < NUM_POINTS; i++)
                {
                    if (!tangent[i].isFree)
                    {
                        blockedIndex = i;
                        break;
                    }
                }
            }

            // If no edge was found, the heading reuses the last probe that gave one, probe 0 at
            // first.
            if (blockedIndex == -1)
            {
                angleToGoTo = (float)Math.Atan2(tangent[lastIndex].Y, tangent[lastIndex].X) - (float)Math.PI / 3;
            }
            else
            {
                // The heading is the blocked probe's direction minus 60 degrees, at 2 units per
                // frame; blocked probe 4, at 90 degrees, gives 30.
                angleToGoTo = (float)Math.Atan2(tangent[blockedIndex].Y, tangent[blockedIndex].X) - (float)Math.PI / 3;
                lastIndex = blockedIndex;
            }
            dx = (float)(Math.Cos(angleToGoTo) * 2 * Character.ratio);
            dy = (float)(Math.Sin(angleToGoTo) * 2 * Character.ratio);

            bool moved_x = false, moved_y = false;

            if (level.IsAllowedX(this, dx)) 
            {
                x += dx;
                moved_x = true;
            }
            if (level.IsAllowedY(this, dy))
            {
                y += dy;
                moved_y = true;
            }

            // This runs only when both axes were refused. It makes up to five retries, each
            // turning the heading by a further 72 degrees (five cover a full circle) at a 5-unit
            // step, and any axis that moves ends the retries.
            for (int i = 0; !moved_x && !moved_y && i < 5; i++)
            {
                angleToGoTo -= (float)Math.PI * 72 / 180;
                dx = (float)(Math.Cos(angleToGoTo) * 5 * Character.ratio);
                dy = (float)(Math.Sin(angleToGoTo) * 5 * Character.ratio);

                if (level.IsAllowedX(this, dx))
                {
                    x += dx;
                    moved_x = true;
                }
                if (level.IsAllowedY(this, dy))
                {
                    y += dy;
                    moved_y = true;
                }
            }

            // This spins the sprite about 2.9 degrees per frame while wall-following.
            angle += 0.05f;
        }

        movementCounter--;
        extraMovementCounter--;
        // The counters tick down in both modes, so anger fades after 500 frames whether or not the
        // furball is chasing.
        angryCounter--;
        
        // set hitradius, set isAlive if health == 0
        base.Update(level, playerX, playerY);
    }

    internal override void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
    {
        dstRect.X = (int)x - visibleLeft;
        dstRect.Y = (int)y - visibleTop;

        if (isAlive)
        {
            // Alive frames 0 to 6 advance every six Draw calls and wrap to 0 one call after frame
            // 6 appears. Dying jumps to frame 7 and steps to 9, where it holds.
            if (spriteNum < 6)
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
        }
        else 
        {
            if (spriteNum < 7)
            {
                spriteNum = 7;
            }
            else if(spriteNum < 9)
            {
                if (spriteCounter > 5)
                {
                    spriteNum = spriteNum + 1;
                    spriteCounter = 0;
                }
                spriteCounter++;
            }
        }

        // Frames are 50 pixels wide in one row, so frame 7 starts at x 350.
        srcRect.X = spriteNum * 50;
        sb.Draw(texture, dstRect, srcRect, Color.White, angle, origin, SpriteEffects.None, 0);

    }
}

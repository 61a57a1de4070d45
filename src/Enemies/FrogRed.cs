/*
 * Runs the red frog, which behaves like Frog with 350 health, attack 16 and a 1.9-unit chase
 * speed, and which also refuses to start a shot while the player is within a third of a tile.
 * Update traces a stepped sight ray to the player, picks chase, wall-mode or wander movement, runs
 * a timed shot cycle that freezes movement, then rolls blinks. A hit makes it angry for 300
 * frames, which widens sight and skips the shooting warm-up. Draw stretches the height with
 * movement while alive and plays the death strip after.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;


class FrogRed : Enemy
{
    static Texture2D texture;
    static SoundEffect sfxAttack, sfxHit, sfxDeath;
    static float tileWidth;
    static int sfxLimit1 = 0, sfxLimit2 = 0;

    int eyeCounter = 0, angryCounter = 0, nearCounter = 0, shotCounter = 0, shotDelay = 0;

    float targetAngle = 0, changedAngle = 0, targetDir = 0;

    double sine;
    float origHeight;

    static public void Load(float _tileWidth)
    {
        texture = Util.LoadTexture("enemies/frog_red");
        tileWidth = _tileWidth;
        sfxAttack = Util.LoadSfx("frog_attack");
        sfxHit = Util.LoadSfx("frog_hit");
        sfxDeath = Util.LoadSfx("frog_death");
    }

    internal override void Init(int x, int y)
    {
        base.Init(x, y);

        srcRect.X = 0;
        srcRect.Y = 0;
        srcRect.Width = 47;
        srcRect.Height = 66;

        origin = new Vector2(47 / 2f, 33);

        // This puts the centre of the 47 by 66 frame half a frame in from the tile's corner; at
        // ratio 1, tileWidth 64 and tile (0, 0) that is (23.5, 33).
        this.x = x * tileWidth * Character.ratio + (srcRect.Width / 2f) * Character.ratio;
        this.y = y * tileWidth * Character.ratio + (srcRect.Height / 2) * Character.ratio;
        dstRect.Width = (int)(srcRect.Width * Character.ratio);
        dstRect.Height = (int)(srcRect.Height * Character.ratio);
        // Base height for Draw's stretch, so the scale never accumulates.
        origHeight = dstRect.Height;
        numSprites = texture.Width / srcRect.Width; // Note: for single row source sheet only
        spriteCounter = 0;
        spriteNum = 0;
        movementCounter = 0;
        rotationCounter = 0;
        nearCounter = 0;
        shotCounter = 0;
        eyeCounter = 0;
        health = 350;
        hitRadius = 24;
        attack = 16;
        hitList[0].radius = hitRadius;

        rand = Util.GetRandomObj();
        angle = (float)rand.NextDouble() * (float)Math.PI * 2;
    }

    protected override void SfxAttack()
    {
        sfxAttack.Play();
    }

    protected override void SfxHit()
    {
        // This sets anger, which Update reads to widen sight to 800 units, shoot without waiting
        // on nearCounter, and hold frame 0 instead of blinking.
        angryCounter = 300;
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
        // The death strip starts at frame 4.
        spriteNum = 4;
    }


    internal override void Update(LevelMgr level, float playerX, float playerY)
    {
        sfxLimit1--;
        sfxLimit2--;

        if (!isAlive)
        {
            return;
        }

        bool hasLineOfSight = true; // false if a wall/locked door/etc. blocks the fireball
        float distP = (float)Math.Sqrt(Math.Pow(x - (playerX), 2) + Math.Pow(y - playerY, 2));

        /**
		 *   Line of sight:
		 *   draw a line between the monster and the player and if there's any
		 *   break in the line then the monster cannot see the player
		 */
        double detectionRadius = angryCounter > 0 ? 800 * Character.ratio : (300) * Character.ratio;
        // The step count depends on the radius only. Angry, with ratio 1 and tileWidth 64, 800 /
        // 25.6 = 31.25, so 32 steps of 1/31.25 of the gap each, and the probe ends slightly past
        // the player whatever the distance.
        float detectionRadiusDivisions = (float) (detectionRadius / (tileWidth / 2.5f));
        float deltaX = (playerX - x) / detectionRadiusDivisions;
        float deltaY = (playerY - y) / detectionRadiusDivisions;
        float posX = x;
        float posY = y;
        for (int i = 0; i < detectionRadiusDivisions; i++)
        {
            // A refused step leaves the probe in place for the remaining steps, and the flag is
            // never set back to true.
            if (level.IsAllowedFireball(posX, posY, deltaX, deltaY))
            {
                posX += deltaX;
                posY += deltaY;
            }
            else
            {
                hasLineOfSight = false;
            }
        }

        bool keep_distance = false;
        
        if (distP < detectionRadius && hasLineOfSight)
        {
            float angleToPlayer = (float)Math.Atan2(playerY - y, playerX - x);
            // The approach speed is 1.9 scaled units per frame, and the frog turns to face the
            // player directly.
            dx = ((float)Math.Cos(angleToPlayer) * 1.9f * Character.ratio);
            dy = ((float)Math.Sin(angleToPlayer) * 1.9f * Character.ratio);
            // This gives the wander modes a 5 to 29 frame pause before they may re-target once the
            // player is out of sight.
            movementCounter = rand.Next(5, 30);
            angle = angleToPlayer;
            nearCounter++;

            // this condition **needs** to stay inside the above condition
            if (distP < tileWidth * Character.ratio / 3)
            {
                keep_distance = true;
            }
        }
        else if (level.isWall)
        {
            nearCounter = 0;
            if (movementCounter <= 0)
            {
                // Use a target angle between PI/4 and 3PI/4 at some random variation (doesn't need to be accurate):
                targetAngle = (float)rand.NextDouble() * (float)Math.PI / 2 + (float)Math.PI / 4;

                // get the difference between the angle we need to reach and the angle we're currently at
                // to figure out what direction to rotate towards
                if (targetAngle > angle)
                {
                    targetDir = +0.003f; // rotate right
                }
                else
                {
                    targetDir = -0.003f; // rotate left
                }

                changedAngle = angle;
                movementCounter = rand.Next(70, 300);
            }

            // Turning goes 0.003 rad per frame toward a target in [PI/4, 3PI/4) and stops within
            // 0.1 of it. The 0.7 versus 0.1 scaling keeps motion mostly along x.
            if (Math.Abs(changedAngle - targetAngle) > 0.1)
            {
                changedAngle += targetDir;
                angle += targetDir;
            }

            dx = (float)Math.Cos(angle) * 0.7f * Character.ratio; // Note: looks best if dx is greater than dy for lava
            dy = (float)Math.Sin(angle) * 0.1f * Character.ratio;
        }
        else
        {
            nearCounter = 0;
            if (movementCounter <= 0)
            {
                if (rand.Next(0, 2) == 0)
                {
                    targetDir = 0.003f;
                }
                else
                {
                    targetDir = -0.003f;
                }

                targetAngle = (float)rand.NextDouble() * (float)Math.PI * 2; // between 0 and 2pi radians
                changedAngle = angle;
                movementCounter = rand.Next(70, 300);
            }

            // The direction here was chosen by coin flip, so the turn stops only near the target
            // or when a new target is drawn after 70 to 299 frames.
            if (Math.Abs(changedAngle - targetAngle) > 0.1)
            {
                changedAngle += targetDir;
                angle += targetDir;
            }

            dx = (float)Math.Cos(angle) * 0.7f * Character.ratio;
            dy = (float)Math.Sin(angle) * 0.7f * Character.ratio;
        }

        /**
		 * shooting
		 */
        if (hasLineOfSight)
        {
            if (nearCounter > 30 || angryCounter > 0) // nearCounter counts frames (60 frames -> 1 sec)
            {
                // keep_distance also blocks the shot here. At point-blank range the else branch
                // resets the cycle and counts down shotDelay, so the frog neither moves nor fires.
                if (shotDelay <= 0 && !keep_distance)
                {
                    eyeCounter = 100;
                    shotCounter++;
                    spriteNum = 3; // shooting sprite
                    // Frame 20 of the cycle plays the attack sound and adds this frog to
                    // level.fireballs, and frame 31 ends the cycle with a 60-frame pause. Frames 1
                    // to 30 hold sprite 3.
                    if (shotCounter == 20)
                    {
                        sfxAttack.Play();
                        level.fireballs.Add(this);
                    }

                    if (shotCounter > 30)
                    {
                        shotCounter = 0;
                        spriteNum = 0;
                        shotDelay = 60; // about 1 sec
                    }
                }
                else
                {
                    shotCounter = 0;
                    shotDelay--;
                }
            }
            else
            {
                shotCounter = 0;
                shotDelay--;
            }
        }
        else
        {
            shotCounter = 0;
            shotDelay--;
        }

        /**
		 * update the monster's position
		 *   based on its speed x and y directions
		 */
        if (shotCounter == 0 && !keep_distance)
        {
            if (level.IsAllowedX(this, dx))
            {
                x += dx;
            }
            if (level.IsAllowedY(this, dy))
            {
                y += dy;
            }
        }

        movementCounter--;

        if (angryCounter > 0 && shotCounter == 0)
        {
            spriteNum = 0;
        }
        /**
         * eyeCounter = if this variable is > 0 then don't blink
         */
        else if (eyeCounter <= 0)
        {
            // Blink roll: frame 1 or 2 with one chance in four each, held 20 to 39 frames, else
            // frame 0 for 30 to 119.
            int rando = rand.Next(0, 4);
            if (rando == 0)
            {
                spriteNum = 1;
                eyeCounter = rand.Next(20, 40);
            }
            else if (rando == 1)
            {
                spriteNum = 2;
                eyeCounter = rand.Next(20, 40);
            }
            else
            {
                spriteNum = 0;
                eyeCounter = rand.Next(30, 120);
            }
        }
        eyeCounter--;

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
            // The stretch phase grows by this frame's dx + dy in unscaled units. Height is
            // origHeight times 1 plus sin(phase/10)/12, so about 92% to 108%.
            sine += (dx + dy) / Character.ratio;

            double ratioHeight = 1 + Math.Sin(sine / 10) / 12;

            dstRect.Height = (int)(origHeight * ratioHeight);
        }
        // we're dying, update the sprite during the death callback, can exclude sine wiggle
        else
        {
            // Dead: the frame steps toward the last frame every 15 Draw calls and stays there.
            if (spriteNum < numSprites - 1)
            {
                if (spriteCounter > 14)
                {
                    spriteNum = spriteNum + 1;
                    spriteCounter = 0;
                }
                spriteCounter++;
            }
        }

        srcRect.X = spriteNum * srcRect.Width;
        sb.Draw(texture, dstRect, srcRect, Color.White, angle + (float)Math.PI / 2, origin, SpriteEffects.None, 0);

    }
}

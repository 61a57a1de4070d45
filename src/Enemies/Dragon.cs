/*
 * Drives a large flying enemy that sweeps across the map between two off-screen launch points and
 * breathes fire at the player when near. Load fills the shared sprite and sounds and must run
 * before Init, which reads tileWidth and the sprite height. Each Update steps a Resting/Raiding
 * state machine, steering toward the player and adding the dragon to the level's fireball list,
 * then calls Enemy.Update for cooldowns. Draw shows frame 0 while alive and plays the death frames
 * until it sets WillDelete.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

internal class Dragon : Enemy
{
    private const float speed = 4f;
    private static SoundEffect sfxAttack;
    private static SoundEffect sfxHit;
    private static SoundEffect sfxDeath;
    private static Sprite sprite;
    private static float tileWidth;

    /// <summary>
    /// Launch points ten tiles beyond each map edge, in scaled pixels; with tileWidth 32, ratio 1
    /// and mapWidth 100 they are -320 and 3520.
    /// </summary>
    private float leftStartX;
    private float rightStartX;
    private float startY;

    protected int extraMovementCounter = 0;

    public double ShootAngle { get; internal set; }

    /// <summary>
    /// 0 after Init, so the first Update starts a raid at once.
    /// </summary>
    protected int raidCountdown = 0;
    protected FlyState flyState = FlyState.Resting;

    /// <summary>
    /// Set to 2 on each shot and counted down every raiding frame, which paces the fireballs.
    /// </summary>
    private int shootCounter;
    /// <summary>
    /// Lets the breath sound play on the first shot of each pass only.
    /// </summary>
    private bool isFirstAttack;

    private int sfxLimit1 = 0;

    internal static void Load(float _tileWidth)
    {
        tileWidth = _tileWidth;
        sprite = Sprite.CreateNew("enemies/dragon", true, 512);
        sprite.SetPreRotation(Math.PI / 2);
        sfxAttack = Util.LoadSfx("dragon_breath");
        sfxHit = Util.LoadSfx("demon_hit_big");
        sfxDeath = Util.LoadSfx("demon_death_big");
    }

    internal void Init(int _x, int _y, int mapWidth)
    {
        base.Init(_x, _y);

        IsFlying = true;
        leftStartX = -10 * tileWidth * ratio;
        rightStartX = (mapWidth + 10) * tileWidth * ratio;
        if (_x < 5)
        {
            x = leftStartX;
        }
        else
        {
            x = rightStartX;
        }
        // Tile row in scaled pixels, lifted by half the sprite height; every raid restarts at this
        // height.
        y = _y * tileWidth * ratio - sprite.Height / 2f;
        startY = y;

        numSprites = sprite.NumSprites;

        spriteCounter = 0;
        spriteNum = 0;
        movementCounter = 0;
        rotationCounter = 0;
        shootCounter = 0;
        isFirstAttack = true;
        sfxLimit1 = 0;

        health = 40 * 250;
        attack = 6;
        hitList = new HitCircle[5];
        hitList[0].radius = 50f;
        hitList[0].angle = 0.08f;
        hitList[0].dist = 46f;
        hitList[1].radius = 18f;
        hitList[1].angle = 0.06f;
        hitList[1].dist = 170f;
        hitList[2].radius = 16f;
        hitList[2].angle = 0.064f;
        hitList[2].dist = 135f;
        hitList[3].radius = 22f;
        hitList[3].angle = 0.08f;
        hitList[3].dist = 105f;
        hitList[4].radius = 16f;
        hitList[4].angle = -3.5f;
        hitList[4].dist = 24f;

        flyState = FlyState.Resting;
        rand = Util.GetRandomObj();
        raidCountdown = 0;
    }

    protected void RestartRaidCount()
    {
        raidCountdown = rand.Next(2 * 60, 3 * 60);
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
        sfxDeath.Play();
    }

    internal override void Update(LevelMgr level, float playerX, float playerY)
    {
        sfxLimit1--;

        // A dead dragon coasts, losing 2% of its speed a frame, and skips the state machine and
        // Enemy.Update.
        if (!isAlive)
        {
            dx *= 0.98f;
            dy *= 0.98f;
            x += dx;
            y += dy;
            return;
        }

        switch (flyState)
        {
            case FlyState.Resting:
                raidCountdown--;
                // Within 100 pixels of the left start the dragon flies right; otherwise it
                // restarts from the right and flies left. Height and vertical speed are reset, so
                // each pass starts level.
                if (raidCountdown <= 0)
                {
                    flyState = FlyState.Raiding;
                    if (Math.Abs(x - leftStartX) < 100f)
                    {
                        x = leftStartX;
                        dx = speed;
                    }
                    else
                    {
                        x = rightStartX;
                        dx = -speed;
                    }
                    dy = 0f;
                    y = startY;

                    isFirstAttack = true;
                }
                break;
            case FlyState.Raiding:
                angle = (float)Math.Atan2(dy, dx);
                x += dx;
                y += dy;

                // Aim point 200 scaled pixels ahead along the heading; the range tests and the
                // shot angle use it, not the body centre.
                float fireballX = x + (float)Math.Cos(angle) * 200 * ratio;
                float fireballY = y + (float)Math.Sin(angle) * 200 * ratio;

                float distance = (float)Math.Sqrt(Math.Pow(fireballX - playerX, 2) + Math.Pow(fireballY - playerY, 2));
                // Inside six tiles, dy gains 0.03 a frame toward the player's height, and the
                // change accumulates over the pass.
                if (distance < 6 * tileWidth * ratio)
                {
                    if (y > playerY)
                    {
                        dy -= 0.03f;
                    }
                    else
                    {
                        dy += 0.03f;
                    }
                }

                // Inside five tiles it fires: shootCounter is set to 2, dropped to 1 in the same
                // frame and to 0 the next, so it fires every second frame.
                if (distance < 5 * tileWidth * ratio && shootCounter <= 0)
                {
                    if (isFirstAttack)
                    {
                        sfxAttack.Play();
                        isFirstAttack = false;
                    }
                    ShootAngle = (float)Math.Atan2((playerY - fireballY), (playerX - fireballX));
                    level.fireballs.Add(this);
                    shootCounter = 2;
                }
                shootCounter--;
            

                // A rightward pass sets no new countdown, and the old one is still at or below 0,
                // so the next Update launches the leftward pass straight away; only after a
                // leftward pass does the dragon rest 120 to 179 frames.
                if (dx > 0f)
                {
                    if (x > rightStartX)
                    {
                        flyState = FlyState.Resting;
                    }
                }
                else
                {
                    if (x < leftStartX)
                    {
                        flyState = FlyState.Resting;
                        RestartRaidCount();
                    }
                }
                break;
        }

        movementCounter -= 1;
        extraMovementCounter -= 1;

       
        base.Update(level, playerX, playerY);
    }

    internal override void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
    {
        dstRect.X = (int)x - visibleLeft;
        dstRect.Y = (int)y - visibleTop;

        // While alive, frame 0 shows and the counter stays at 0, so the death animation starts
        // from frame 0 with a fresh count.
        if (isAlive)
        {
            spriteNum = 0;
            spriteCounter = 0;
        }
        else
        {
            // Each death frame lasts about 31 draws; the last one is held about 40 more before
            // WillDelete is set.
            if (spriteNum < numSprites - 1)
            {
                if (spriteCounter > 30)
                {
                    spriteNum += 1;
                    spriteCounter = 0;
                }
                spriteCounter += 1;
            }
            else
            {
                if (spriteCounter > 40)
                {
                    WillDelete = true;
                }
                spriteCounter += 1;
            }
        }
        sprite.SetSprite(spriteNum);
        sprite.Draw(sb, x - visibleLeft, y - visibleTop, angle);
    }
}

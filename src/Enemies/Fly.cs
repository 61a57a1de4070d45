/*
 * Runs formations of small flying enemies that wait at their start tiles, swoop at the player,
 * circle while shooting and leave the map before returning. Flies that share a type and a row or
 * column form a group whose state sits in the static stateDict under lookupName. The group's
 * leader is never drawn or alive; it counts down and flips the shared entry between Resting and
 * Raiding, while each fly runs its own RaidingTo, RaidingCircle and RaidingFrom steps. Load must
 * run before Init, and a group's leader must be initialized before any member's Update reads the
 * entry.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

internal class Fly : Enemy
{
    private const float speed = 6f;

    private const int MAX_FLIES = 30;
    private static SoundEffect sfxAttack;
    private static SoundEffect sfxHit;
    private static SoundEffect sfxDeath;
    private static Sprite sprite;
    private static Sprite spriteCyan;
    private static Sprite spriteYellow;
    private static Sprite spriteGreen;
    private static Sprite spriteRed;
    /// <summary>
    /// Tile width already multiplied by ratio, so tile positions and offsets convert straight to
    /// scaled pixels.
    /// </summary>
    private static float tileWidthMulRatio;
    /// <summary>
    /// Static, so every fly's Update counts these down: with ten flies each updating once a frame,
    /// a 20-count lapses in two frames.
    /// </summary>
    private static int sfxLimit1 = 0;
    private static int sfxLimit2 = 0;

    private float startX;
    private float startY;
    /// <summary>
    /// State per group, keyed by lookupName; only leaders write it, and every fly reads it each
    /// Update.
    /// </summary>
    private static Dictionary<string, FlyState> stateDict = new Dictionary<string, FlyState>();

    /// <summary>
    /// The leader's real position, kept here while its x and y sit at 0 between Updates.
    /// </summary>
    private float fakeX;
    private float fakeY;

    protected int raidCountdown = 0;
    protected FlyState flyState = FlyState.Resting;
    protected FlyType flyType;
    protected RaidState raidState = RaidState.RaidingTo;

    protected bool isLeader = false;

    protected string lookupName;

    private float startangle;
    private int shootCounter;

    public double ShootAngle { get; internal set; }

    protected bool isResting = false;
    public bool IsLeader
    {
        get { return isLeader; }
        private set { }
    }

    public bool IsResting
    {
        get { return isResting; }
        private set { }
    }

    internal static void Load(ContentManager content, float _tileWidth, float ratio)
    {
        tileWidthMulRatio = _tileWidth * ratio;
        spriteCyan = Sprite.CreateNew("enemies/fly", true, 40);
        spriteCyan.SetPreRotation(Math.PI / 2);
        spriteYellow = Sprite.CreateNew("enemies/fly_yellow", true, 40);
        spriteYellow.SetPreRotation(Math.PI / 2);
        spriteGreen = Sprite.CreateNew("enemies/fly_green", true, 40);
        spriteGreen.SetPreRotation(Math.PI / 2);
        spriteRed = Sprite.CreateNew("enemies/fly_red", true, 40);
        spriteRed.SetPreRotation(Math.PI / 2);
        sfxAttack = Util.LoadSfx("amoeba_attack");
        sfxHit = Util.LoadSfx("fly_hit");
        sfxDeath = Util.LoadSfx("fly_death");
    }

    internal void Init(int _x, int _y, FlyType _type, bool _isLeader, int currentEpisode)
    {
        base.Init(_x, _y);

        IsFlying = true;
        // sprite is static, so the colour picked by the latest Init is used by every fly; episodes
        // 2 to 4 have their own colours, and any other value gets cyan.
        switch (currentEpisode)
        {
            case 2:
                sprite = spriteYellow;
                break;
            case 3:
                sprite = spriteGreen;
                break;
            case 4:
                sprite = spriteRed;
                break;
            default:
                sprite = spriteCyan;
                break;
        }
        x = _x * tileWidthMulRatio + sprite.Width / 2f;
        y = _y * tileWidthMulRatio + sprite.Height / 2f;
        startX = x;
        startY = y;
        flyType = _type;

        isLeader = _isLeader;

        numSprites = sprite.NumSprites;

        spriteCounter = 0;
        spriteNum = 0;
        movementCounter = 0;
        rotationCounter = 0;
        health = 3 * 6;
        hitRadius = 14;
        attack = 6;
        // Enemy.Init created one hit circle; this sets its radius.
        hitList[0].radius = hitRadius;
        rand = Util.GetRandomObj();

        // Top and Bottom flies group by column, Left and Right flies by row; for example, a Top
        // fly at column 7 uses the key Top7.
        if (flyType == FlyType.Top || flyType == FlyType.Bottom)
        {
            lookupName = flyType.ToString() + _x;
        }
        else
        {
            lookupName = flyType.ToString() + _y;
        }
        // A leader replaces any old entry for its group with Resting. Marking it not alive keeps
        // Hit from affecting it, and Update still lets it through by checking IsLeader.
        if (isLeader)
        {
            if (stateDict.ContainsKey(lookupName))
            {
                stateDict.Remove(lookupName);
            }
            stateDict.Add(lookupName, FlyState.Resting);

            isAlive = false;
            isResting = true;
        }

        RestartRaidCount();
    }

    protected void RestartRaidCount()
    {
        raidCountdown = rand.Next(2 * 60, 3 * 60);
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

        // Dead members drift with velocity shrinking 5% a frame and skip the state machine;
        // leaders go on even though they are never alive.
        if (!isAlive && !IsLeader)
        {
            dx *= 0.95f;
            dy *= 0.95f;
            x += dx;
            y += dy;
            return;
        }

        if (isLeader)
        {
            x = fakeX;
            y = fakeY;
        }

        // Throws KeyNotFoundException if no leader with this lookupName has been initialized.
        flyState = stateDict[lookupName];

        switch (flyState)
        {
            case FlyState.Resting:
                if (isLeader)
                {
                    // Only the leader counts down. When the countdown is spent, the group raids
                    // only if the player is within 640 units, with ratio divided out, along the
                    // group's axis: horizontally for Top/Bottom, vertically for Left/Right. If
                    // not, the countdown stays spent and the test repeats every frame.
                    raidCountdown--;
                    if (raidCountdown <= 0)
                    {
                        switch (flyType)
                        {
                            case FlyType.Top:
                            case FlyType.Bottom:
                                if (Math.Abs(playerX - startX) / ratio < 20 * 32)
                                {
                                    stateDict[lookupName] = FlyState.Raiding;
                                }
                                break;

                            case FlyType.Left:
                            case FlyType.Right:
                                if (Math.Abs(playerY - startY) / ratio < 20 * 32)
                                {
                                    stateDict[lookupName] = FlyState.Raiding;
                                }
                                break;
                        }
                        isResting = false;
                    }
                    else
                    {
                        isResting = true;
                    }
                }
                // Every resting fly is held at its start and begins its next raid with the
                // approach step.
                raidState = RaidState.RaidingTo;
                x = startX;
                y = startY;
                break;

            case FlyState.Raiding:
                float targetX;
                float targetY;

                switch (raidState)
                {
                    case RaidState.RaidingTo:
                        targetX = playerX;
                        targetY = playerY;

                        // The approach aims four tiles off the player: to the left for Top, below
                        // for Left, above for Right and to the right for Bottom.
                        switch (flyType)
                        {
                            case FlyType.Top:
                                targetX -= 4*tileWidthMulRatio;
                                break;

                            case FlyType.Left:
                                targetY += 4*tileWidthMulRatio;
                                break;

                            case FlyType.Right:
                                targetY -= 4*tileWidthMulRatio;
                                break;

                            case FlyType.Bottom:
                                targetX += 4*tileWidthMulRatio;
                                break;
                        }
                    
                        angle = (float)Math.Atan2(targetY - y, targetX - x);
                        dx = (float)(Math.Cos(angle) * speed * ratio);
                        dy = (float)(Math.Sin(angle) * speed * ratio);

                        x += dx;
                        y += dy;

                        // Within 12.6 pixels on both axes (2.1 times the unscaled speed), the fly
                        // switches to circling and remembers the heading it arrived with.
                        if (Math.Abs(targetX - x) < 2.1 * speed
                            && Math.Abs(targetY - y) < 2.1 * speed)
                        {
                            raidState = RaidState.RaidingCircle;
                            startangle = angle;
                        }
                        break;

                    case RaidState.RaidingCircle:
                        // Turning 0.02 rad a frame with a step of 6·ratio traces a circle of
                        // radius 6·ratio/0.02 = 300·ratio.
                        angle -= 0.02f;

                        dx = (float)(Math.Cos(angle) * speed * ratio);
                        dy = (float)(Math.Sin(angle) * speed * ratio);
                        x += dx;
                        y += dy;

                        if (!isLeader)
                        {
                            // shootCounter starts at 0, so a member fires on its first circling
                            // frame and then every 60 frames; leaders never shoot.
                            if (shootCounter <= 0)
                            {
                                ShootAngle = (float)Math.Atan2(playerY - y,playerX - x);
                                level.fireballs.Add(this);
                                shootCounter = 60;
                            }
                            shootCounter--;
                        }

                        // The fly leaves after more than 1.6 rad of turn, about 80 frames.
                        if (startangle - angle > 1.6)
                        {
                            raidState = RaidState.RaidingFrom;
                        }
                        break;

                    case RaidState.RaidingFrom:
                        targetX = playerX;
                        targetY = playerY;
                        // The exit target lies 30 tiles past the map edge on the group's axis,
                        // while the other coordinate still follows the player: Top exits right,
                        // Left up, Right down and Bottom left.
                        switch (flyType)
                        {
                            case FlyType.Top:
                                targetX = level.Width + tileWidthMulRatio*30;
                                break;

                            case FlyType.Left:
                                targetY = -tileWidthMulRatio * 30;
                                break;

                            case FlyType.Right:
                                targetY = level.Height + tileWidthMulRatio * 30;
                                break;

                            case FlyType.Bottom:
                                targetX = -tileWidthMulRatio * 30;
                                break;
                        }

                        angle = (float)Math.Atan2(targetY - y, targetX - x);
                        dx = (float)(Math.Cos(angle) * speed * ratio);
                        dy = (float)(Math.Sin(angle) * speed * ratio);
                        x += dx;
                        y += dy;

                        bool outOfScreen = false;
                        switch (flyType)
                        {
                            case FlyType.Top:
                                if (x > targetX)
                                {
                                    outOfScreen = true;
                                }
                                break;

                            case FlyType.Left:
                                if (y < targetY)
                                {
                                    outOfScreen = true;
                                }
                                break;

                            case FlyType.Right:
                                if (y > targetY)
                                {
                                    outOfScreen = true;
                                }
                                break;

                            case FlyType.Bottom:
                                if (x < targetX)
                                {
                                    outOfScreen = true;
                                }
                                break;

                            // Any other fly type counts as off screen at once.
                            default:
                                outOfScreen = true;
                                break;
                        }

                        // Each fly snaps back to its start, but only the leader returns the group
                        // to Resting with a new 120 to 179 frame countdown. A member that gets out
                        // before that snaps back but stays in RaidingFrom, so it flies out again
                        // until the group rests.
                        if (outOfScreen)
                        {
                            x = startX;
                            y = startY;

                            if (isLeader)
                            {
                                stateDict[lookupName] = FlyState.Resting;
                                RestartRaidCount();
                            }
                        }
                        break;
                }
                break;
        }

        // The leader's position is parked in fakeX and fakeY, with x and y zeroed until the start
        // of its next Update restores them.
        if (isLeader)
        {
            // avoid collisions as far as possible.
            fakeX = x;
            fakeY = y;
            x = 0;
            y = 0;
        }

        base.Update(level, playerX, playerY);
    }

    internal override void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
    {
        if (isLeader)
        {
            return;
        }

        dstRect.X = (int)x - visibleLeft;
        dstRect.Y = (int)y - visibleTop;

        if (isAlive)
        {
            // Alive flies flip between frames 0 and 1 every third draw.
            if (spriteCounter > 2)
            {
                spriteNum = spriteNum == 1 ? 0 : 1;
                spriteCounter = 0;
            }
            spriteCounter += 1;
        }
        else
        {
            // On death the animation carries on from frame 0 or 1 with the running counter and
            // steps a frame about every six draws; the last frame is held about ten draws before
            // WillDelete.
            if (spriteNum < numSprites - 1)
            {
                if (spriteCounter > 5)
                {
                    spriteNum += 1;
                    spriteCounter = 0;
                }
                spriteCounter += 1;
            }
            else
            {
                if (spriteCounter > 10)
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

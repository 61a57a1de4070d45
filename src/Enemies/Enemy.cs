/*
 * Base behaviour for enemies on top of Character: attack and hit cooldowns, damage and death from
 * hits, and optional wall movement. The subclasses here call Init before their own setup and call
 * Update last, so cooldowns keep ticking; the empty Sfx methods are hooks for their sounds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

internal class Enemy : Character
{
    private int attackCooldown = 0;
    private int hitCooldown = 0;
    private int extraHits = 0;

    protected float ax;//acceletated x value
    protected int movementCounter = 0;
    protected int rotationCounter = 0;
    protected Random rand;

    protected int fxHitLimit = 0;

    protected bool isWall = false;
    private float wallSpeed;
    private float lastY;

    internal virtual void Init(int x, int y)
    {
        isPlayer = false;
        isAlive = true;
        hitList = new HitCircle[1];
        for (int i = 0; i < hitList.Length; i++)
        {
            hitList[i].angle = 0f;
            hitList[i].dist = 0f;
            hitList[i].radius = 0f;
        }
        fxHitLimit = 0;
    }

    /// <summary>
    /// Seeds lastY; each Update restores y from it before stepping, which discards any other
    /// vertical change made between Updates.
    /// </summary>
    internal void SetWall(float speed)
    {
        isWall = true;
        wallSpeed = speed;
        lastY = y;
    }

    internal virtual void UpdateHits()
    {
        extraHits = 0;
    }

    /// <summary>
    /// Updated every frame.
    /// </summary>
    internal virtual void Update(LevelMgr level, float playerX, float playerY)
    {
        attackCooldown--;
        hitCooldown--;
        if (fxHitLimit > 0)
        {
            fxHitLimit--;
        }

        if (isWall)
        {
            y = lastY;
            dy = wallSpeed;
            // Within 1.3 hit radii of the top the wall moves without asking the level; elsewhere a
            // blocked step is retried as a 0.1 creep.
            if (y < hitRadius * ratio * 1.3f)
            {
                y += dy;
            }
            else if (level.IsAllowedY(this, dy))
            {
                y += dy;
            }
            else
            {
                dy = 0.1f;// a fairly small value
                if (level.IsAllowedY(this, dy))
                {
                    y += dy;
                }
            }
            lastY = y;
        }
    }

    internal virtual void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
    {
    }

    internal override void Attack()
    {
        if (attackCooldown <= 0)
        {
            SfxAttack();
            attackCooldown = 30;
        }
    }

    internal override void Hit(int attack, bool considerCooldown = true, float hitAngle = 0f)
    {
        if (!isAlive)
            return;

        if (fxHitLimit == 0)
        {
            fxHitLimit = 20;
        }

        extraHits += attack;
        // With considerCooldown false, hits skip the cooldown until extraHits reaches 120: at
        // attack 6, hits 1 to 19 after UpdateHits land, and the 20th waits for hitCooldown.
        if (hitCooldown <= 0 || (!considerCooldown &&  extraHits < 15 * 8))
        {
            // A landed hit blocks normal hits for the next 6 Updates.
            hitCooldown = 6;
            health -= attack;
            if (health <= 0)
            {
                SfxDeath();
                isAlive = false;
            }
            else
            {
                SfxHit();
            }
        }
        
    }

    /// <summary>
    /// True only when no 20-Update effect window is running; Hit opens one only when fxHitLimit is
    /// 0.
    /// </summary>
    internal override bool IsFXHitLimit()
    {
        return fxHitLimit == 0;
    }

    protected virtual void SfxAttack()
    {
    }

    protected virtual void SfxHit()
    {
    }

    protected virtual void SfxDeath()
    {
    }

}

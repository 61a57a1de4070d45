/*
 * Base class for game actors that hold a position, a facing angle and a list of hit circles placed
 * relative to that position. TestCollide checks this actor at a candidate position against another
 * actor. On contact it may push this actor back and apply damage between the player and the other
 * actor. TestHit checks a shot point against this actor. Hit and Attack are empty hooks here, left
 * for subclasses to define. All distances are scaled by the shared static ratio.
 */
using System;
using Microsoft.Xna.Framework;

public class Character
{
    public const int SLIME_HIT = 200;
    public const int LAVA_HIT = 300; 
    /// <summary>
    /// Shared scale factor for all instances; every hit-circle distance, radius and range threshold
    /// is multiplied by it.
    /// </summary>
    internal static float ratio;
    internal float x;
    internal float y;
    internal float dx;
    internal float dy;
    internal float angle;
    internal bool isPlayer;
    public bool IsFlying { get; set; }
    public bool IsAlive { get { return this.isAlive; } protected set { } }
    internal bool isAlive = true;
    internal int health = 100;
    internal int damage = 10;
    internal int hitRadius = 10;
    internal int attack = 10;
    /// <summary>
    /// Each circle is given as an angle and distance from (x, y), rotated by the actor's angle,
    /// plus a radius.
    /// </summary>
    internal HitCircle [] hitList;
    internal int spriteNum;
    internal int numSprites;
    internal int spriteCounter;
    internal Rectangle srcRect;
    internal Rectangle dstRect;
    internal Vector2 origin;
    internal bool WillDelete;

    internal static void SetRatio(float _ratio)
    {
        ratio = _ratio;
    }

    /// <summary>
    /// Tests this actor as if it stood at (xpos, ypos) against the other actor at its real
    /// position. It returns whether any circle pair overlaps. With isOnlyTest it has no side
    /// effects.
    /// </summary>
    internal bool TestCollide(Character other, float xpos, float ypos, LevelMgr levelMgr, bool isOnlyTest = false)
    {
        if(!isAlive)
        {
            return false;
        }
        // Cheap range cut: with ratio 2, centres more than 400 apart are never tested circle by
        // circle.
        if(Math.Sqrt(Math.Pow(other.x - xpos, 2) + Math.Pow(other.y - ypos, 2)) > 200 * ratio)
        {
            return false;
        }
        float r2;
        float r1;
        HitCircle hc2;
        HitCircle hc1;
        int numCircles2;
        int numCircles1;
        float x2;
        float x1;
        float y2;
        float y1;
        bool isColl = false;
        numCircles2 = other.hitList.Length;
        numCircles1 = this.hitList.Length;
        // Only the first two circles of each actor take part, so at most four pairs are checked.
        if(numCircles2 > 2)
        {
            numCircles2 = 2;
        }
        if(numCircles1 > 2)
        {
            numCircles1 = 2;
        }
        for (int c1 = 0; c1 < numCircles1; c1++)
        {
            hc1 = this.hitList[c1];
            // Example: angle 0, hc1.angle π/2, dist 10, ratio 2 puts the circle centre 20 units
            // along +y from (xpos, ypos).
            x1 = (float)(xpos + Math.Cos(angle + hc1.angle) * hc1.dist * ratio);
            y1 = (float)(ypos + Math.Sin(angle + hc1.angle) * hc1.dist * ratio);
            r1 = hc1.radius * ratio;
            for (int c2 = 0; c2 < numCircles2; c2++)
            {
                hc2 = other.hitList[c2];
                x2 = (float)(other.x + Math.Cos(other.angle + hc2.angle) * hc2.dist * ratio);
                y2 = (float)(other.y + Math.Sin(other.angle + hc2.angle) * hc2.dist * ratio);
                r2 = hc2.radius * ratio;
                // When this actor is the player, the other's circles shrink by 2·ratio, so grazing
                // contact is forgiven.
                if(isPlayer)
                {
                    r2 -= ratio * 2;
                }
                isColl = (Math.Sqrt(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2)) < r1 + r2);
                if (isColl)
                {
                    // The player and pure tests stop at the first overlap without being pushed.
                    if (isPlayer || isOnlyTest)
                    {
                        break;
                    }
                    else
                    {
                        // Pushes this actor one ratio unit directly away from the other's circle.
                        // This changes dx and dy, and x and y if the move is allowed.
                        var pushAngle = Math.Atan2(y1 - y2, x1 - x2);
                        dx = (float)(Math.Cos(pushAngle) * ratio);
                        dy = (float)(Math.Sin(pushAngle) * ratio);
                        var dxx = x + dx;
                        var dyy = y + dy;
                        // The walkability probe lies r1 beyond the pushed position in the push
                        // direction on each axis. The move is made only if that point may be
                        // walked to.
                        if (dx > 0)
                        {
                            dxx += r1;
                        }
                        else
                        {
                            dxx -= r1;
                        }
                        if (dy > 0)
                        {
                            dyy += r1;
                        }
                        else
                        {
                            dyy -= r1;
                        }
                        if (!levelMgr.IsAllowedWalkToTileF(dxx, dyy, this, true))
                        {
                            break;
                        }
                        x += dx;
                        y += dy;
                        break;
                    }
                }
            }
            if (isColl)
            {
                break;
            }
        }
        // The player takes the other's attack. When the other actor is the player, it takes this
        // actor's attack and this actor's Attack hook runs.
        if (isColl && !isOnlyTest)
        {
            if (this.isPlayer && this.isAlive)
            {
                Hit(other.attack);
            }
            else if (other.isPlayer)
            {
                other.Hit(attack);
                Attack();
            }
        }
        return isColl;
    }

    /// <summary>
    /// The parameters x, y and damage hide the fields, so the actor's own position is read through
    /// this.x and this.y. Unlike TestCollide, every hit circle is checked.
    /// </summary>
    internal bool TestHit(float x, float y, int damage, float shotRadius = 0)
    {
        if (!isAlive)
        {
            return false;
        }
        float r1;
        HitCircle hc1;
        int numCircles1;
        float x1;
        float y1;
        bool isColl = false;
        {
            numCircles1 = this.hitList.Length;
            for (int c1 = 0; c1 < numCircles1; c1++)
            {
                hc1 = this.hitList[c1];
                x1 = (float)(this.x + Math.Cos(angle + hc1.angle) * hc1.dist * ratio);
                y1 = (float)(this.y + Math.Sin(angle + hc1.angle) * hc1.dist * ratio);
                r1 = hc1.radius * ratio;
                // Example: radius 5 at ratio 2 gives r1 = 10. With shotRadius 3, a shot closer
                // than 13 to the circle centre hits.
                isColl = (Math.Sqrt(Math.Pow(x1 - x, 2) + Math.Pow(y1 - y, 2)) < r1 + shotRadius);
                if (isColl)
                {
                    break;
                }
            }
        }
        if (isColl)
        {
            // Passes considerCooldown false for shot hits.
            Hit(damage, false);
        }
        return isColl;
    }

    /// <summary>
    /// Empty here; subclasses supply the reaction to damage.
    /// </summary>
    internal virtual void Hit(int attack, bool considerCooldown = true, float hitAngle = 0)
    {
    }

    internal virtual bool IsFXHitLimit()
    {
        return true;
    }

    internal virtual void Attack()
    {
    }

}

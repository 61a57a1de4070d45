/*
 * Melee fists that throw alternating left and right punches. SubShoot only acts while stance is
 * Ready: it picks a side with odds weighted against repeating recent punches, plays the hit sound
 * and spawns one main punch shot plus three weak shots around the body. SubUpdate then steps the
 * punch sprite until stance returns to Ready, and the stance history it records feeds the next
 * pick.
 */
using Microsoft.Xna.Framework.Audio;
using System;

class Fist : Weapon
{
    internal enum Stance
    {
        Ready = 0,
        Left,
        Right,
    }

    /// <summary>
    /// Frames since the punch began; reset by SubShoot and advanced only while shootSprite is above
    /// 0.
    /// </summary>
    private int animCounter;
    private Stance stance;
    private Stance lastStance;
    private Stance lastLastStance;
    private Random rand;

    internal override void Load()
    {
        // common loading.
        base.Load();

        // weapon specific loaders.
        sfxShot = Util.LoadSfx("punch_hit");
        arms.Load("player/fist_arms",true);
        arms.SetPreRotation(Math.PI / 2.0d);
        hands.Load("player/fist_hands", true);
        hands.SetPreRotation(Math.PI / 2.0d);

        // Only the first of the six base hit circles gets a size; the rest stay zero from
        // base.Load.
        hitList[0].angle = 0.38f;
        hitList[0].dist = 12.0f;
        hitList[0].radius = 18.0f;

        rand = new Random();
    }

    protected override void SubInit()
    {
        ammoType = AmmoType.AmmoTool;
        range = 38;
        cooldownTime = 30;
        // Truncated after scaling, e.g. a factor of 1.5 gives 30.
        damage = (int)(20f * DB.GearMeleeDamage);
        animCounter = 0;
        stance = Stance.Ready;
        lastStance = Stance.Ready;
        lastLastStance = Stance.Ready;
    }

    protected override void SubUpdate(int ammo)
    {
        // Replaces the base recoil cycle. For a right punch: sprite 2 while animCounter is 0 to
        // 10, sprite 1 from 11 to 20, and at 21 the history shifts and shootSprite 0 halts further
        // updates.
        if (shootSprite > 0)
        {
            // change sprites.
            if (stance == Stance.Right)
            {
                if (animCounter > 20)
                {
                    shootSprite = 0;        // reset
                    lastLastStance = lastStance;
                    lastStance = stance;
                    stance = Stance.Ready;
                }
                else if (animCounter > 10)
                {
                    shootSprite = 1;
                }
            }
            else if (stance == Stance.Left)
            {
                if (animCounter > 20)
                {
                    shootSprite = 0;        // reset
                    lastLastStance = lastStance;
                    lastStance = stance;
                    stance = Stance.Ready;
                }
                else if (animCounter > 10)
                {
                    shootSprite = 3;
                }
            }

            animCounter++;
            hands.SetSprite(shootSprite);
            arms.SetSprite(shootSprite);
        }
    }

    protected override int SubShoot(float x, float y, float angle, Shots shots, Shells shells)
    {
        // check current stance.
        if (stance == Stance.Ready)
        {
            // chance to change punch from a side to other.
            int rightChance = 5;            // default
            // rand.Next(0, 10) gives 0 to 9, so rightChance is a chance in tenths: 30% right after
            // a right, 20% after two rights, 70% after a left or before any punch, 80% after two
            // lefts.
            if (lastStance == Stance.Right)
            {
                rightChance = 3;
                if (lastLastStance == Stance.Right) // double right
                {
                    rightChance = 2;
                }
            }
            else
            {
                rightChance = 7;
                if (lastLastStance == Stance.Left)  // double left.
                {
                    rightChance = 8;
                }
            }

            if (rand.Next(0, 10) < rightChance)
            {
                stance = Stance.Right;
                // Overwrites the 1 that Shoot set; SubUpdate later swaps 2 or 4 for frame 1 or 3.
                shootSprite = 2;
            }
            else
            {
                stance = Stance.Left;
                shootSprite = 4;
            }

            // initialize parameters
            animCounter = 0;
            sfxShot.Play();

            // shots
            float dx;
            float dy;
            // Both sides spawn 4 scaled units out at angle + 0.3; the left jab heads at angle -
            // 0.1 with 2 less range.
            if (stance == Stance.Right)
            {
                // bullets (shots).
                dx = (float)(Math.Cos(angle + 0.3d) * 4.0 * ratio);
                dy = (float)(Math.Sin(angle + 0.3d) * 4.0 * ratio);
                shots.Add(x + dx, y + dy, angle + 0.3d, range, damage, (int)HitType.NONE, false);
            }
            else
            {
                // bullets (shots).
                dx = (float)(Math.Cos(angle + 0.3d) * 4.0 * ratio);
                dy = (float)(Math.Sin(angle + 0.3d) * 4.0 * ratio);
                shots.Add(x + dx, y + dy, angle - 0.1d, range-2, damage, (int)HitType.NONE, false);
            }

            // These three use fixed range 12 and damage 10, not the scaled punch damage; the last
            // one heads roughly backwards.
            dx = (float)(Math.Cos(angle + 2.0d) * 8.0 * ratio);
            dy = (float)(Math.Sin(angle + 2.0d) * 8.0 * ratio);
            shots.Add(x + dx, y + dy, angle + 2.0d, 12, 10, (int)HitType.NONE, false);
            dx = (float)(Math.Cos(angle - 1.8d) * 13.0 * ratio);
            dy = (float)(Math.Sin(angle - 1.8d) * 13.0 * ratio);
            shots.Add(x + dx, y + dy, angle - 1.8d, 12, 10, (int)HitType.NONE, false);
            dx = (float)(Math.Cos(angle + 3.0d) * ratio);
            dy = (float)(Math.Sin(angle + 3.0d) * ratio);
            shots.Add(x + dx, y + dy, angle + 3.14d, 12, 10, (int)HitType.NONE, false);
        }
        return (int)HitType.NONE;
    }
}

/*
 * Short-range tool that fires three weak shots per use from points fanned around the aim, and
 * ejects no shell.
 */
using Microsoft.Xna.Framework.Audio;
using System;

class Tool : Weapon
{
    internal override void Load()
    {
        // common loading.
        base.Load();

        // weapon specific loaders.
        sfxShot = Util.LoadSfx("vaporizer");
        arms.Load("player/tool_arms");
        arms.SetPreRotation(Math.PI / 2.0d);
        hands.Load("player/tool_hands", true);
        hands.SetPreRotation(Math.PI / 2.0d);

        hitList[0].angle = 0.0f;
        hitList[0].dist = 12.0f;
        hitList[0].radius = 20.0f;
    }

    protected override void SubInit()
    {
        ammoType = AmmoType.AmmoTool;
        range = 20;
        // With cooldown 4 and damage 1, it fires three 1-damage shots every fourth frame.
        cooldownTime = 4;
        damage = 1;
    }
    protected override int SubShoot(float x, float y, float angle, Shots shots, Shells shells)
    {
        sfxShot.Play();
        float dx;
        float dy;
        // bullets (shots).
        dx = (float)(Math.Cos(angle) * 26.0 * ratio);
        dy = (float)(Math.Sin(angle) * 26.0 * ratio);
        shots.Add(x + dx, y + dy, angle, range, damage, (int)HitType.NONE, false);

        dx = (float)(Math.Cos(angle + 0.4d) * 26.0 * ratio);
        dy = (float)(Math.Sin(angle + 0.4d) * 26.0 * ratio);
        shots.Add(x + dx, y + dy, angle, range, damage, (int)HitType.NONE, false);

        dx = (float)(Math.Cos(angle - 0.4d) * 26.0 * ratio);
        dy = (float)(Math.Sin(angle - 0.4d) * 26.0 * ratio);
        shots.Add(x + dx, y + dy, angle, range, damage, (int)HitType.NONE, false);
        return (int)HitType.NONE;
    }
}

/*
 * Fast automatic gun that fires one slightly scattered bullet from the muzzle and ejects one
 * pistol-type shell per shot, with light recoil.
 */
using Microsoft.Xna.Framework.Audio;
using System;

/**
 ** SMG.
 **/
class SMG: Weapon
{
    private Random rand;

    // weapon loading.
    internal override void Load()
    {
        // common loading.
        base.Load();

        // weapon specific loaders.
        sfxShot = Util.LoadSfx("gun_smg");
        arms.Load("player/smg_arms");
        arms.SetPreRotation(Math.PI / 2.0d);
        hands.Load("player/smg_hands", true);
        hands.SetPreRotation(Math.PI / 2.0d);

        // Four hit circles shrink going out along the barrel, from radius 16 at distance 16 to
        // radius 6 at 46.
        hitList[0].angle = 0.4f;
        hitList[0].dist = 16.0f;
        hitList[0].radius = 16.0f;
        hitList[1].angle = 0.35f;
        hitList[1].dist = 30.0f;
        hitList[1].radius = 10.0f;
        hitList[2].angle = 0.32f;
        hitList[2].dist = 39.0f;
        hitList[2].radius = 8.0f;
        hitList[3].angle = 0.3f;
        hitList[3].dist = 46.0f;
        hitList[3].radius = 6.0f;
    }

    protected override void SubInit()
    {
        ammoType = AmmoType.AmmoPistol;
        range = 500;
        // Shoot sets cooldown to 5 and Update counts it down, so a shot is possible every fifth
        // frame.
        cooldownTime = 5;
        damage = 7;
        recoilOffset = 3.0f;
        rand = Util.GetRandomObj();
    }
    protected override int SubShoot(float x, float y, float angle, Shots shots, Shells shells)
    {
        sfxShot.Play();
        // bullet
        // Small random offset
        float dx = (float)(Math.Cos(angle + 0.355d) * 39.0 * ratio);
        float dy = (float)(Math.Sin(angle + 0.355d) * 39.0 * ratio);
        // The bullet starts 39 scaled units out, and its heading varies uniformly within 0.03
        // radians either side of angle.
        shots.Add(x + dx, y + dy, angle - 0.03d + 0.06d * rand.NextDouble(), range, damage, (int)HitType.NONE, true);

        // shells
        dx = (float)(Math.Cos(angle + 0.38d) * 34.0 * ratio);
        dy = (float)(Math.Sin(angle + 0.38d) * 34.0 * ratio);
        // The pistol shell type gives the pistol texture and ejection speed; delay 0 makes it
        // visible after the next Shells update.
        shells.Add(ammoType, x + dx, y + dy, angle, 0);

        return 1;
    }
}

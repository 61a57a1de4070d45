/*
 * Shotgun that fires six pellets from scattered points ahead of the barrel, then drops a delayed
 * shotgun shell.
 */
using Microsoft.Xna.Framework.Audio;
using System;

/**
 ** Shotgun.
 **/
internal class Shotgun : Weapon
{
    private Random rand;

    // weapon loading.
    internal override void Load()
    {
        // common loading.
        base.Load();

        // weapon specific loaders.
        sfxShot = Util.LoadSfx("gun_shotgun");
        arms.Load("player/shotgun_arms");
        arms.SetPreRotation(Math.PI / 2.0d);
        hands.Load("player/shotgun_hands", true);
        hands.SetPreRotation(Math.PI / 2.0d);

        hitList[0].angle = 0.4f;
        hitList[0].dist = 18.0f;
        hitList[0].radius = 16.0f;
        hitList[1].angle = 0.38f;
        hitList[1].dist = 32.0f;
        hitList[1].radius = 12.0f;
        hitList[2].angle = 0.32f;
        hitList[2].dist = 43.0f;
        hitList[2].radius = 9.0f;
        hitList[3].angle = 0.28f;
        hitList[3].dist = 52.0f;
        hitList[3].radius = 6.0f;
    }

    protected override void SubInit()
    {
        ammoType = AmmoType.AmmoShotgun;
        range = 300;
        cooldownTime = 30;
        damage = 12;
        // Base SubUpdate pulls the hands back by this 5 on the fire frame and by 2.5 on the frames
        // after.
        recoilOffset = 5.0f;
        rand = Util.GetRandomObj();
    }

    // shot function.
    protected override int SubShoot(float x, float y, float angle, Shots shots, Shells shells)
    {
        sfxShot.Play();

        float dx;
        float dy;
        // six shots with a certain angle.
        for (int i = 0; i < 6; i++)
        {
            // Spread comes only from spawn points: each pellet travels along angle, starting at an
            // offset of angle + 0.1 to about 0.43 radians and 52 to 61 scaled units, with x and y
            // taking separate random draws.
            dx = (float)(Math.Cos(angle + 0.1d + rand.NextDouble() / 3.0d) * (52.0 + rand.Next(0, 10)) * ratio);
            dy = (float)(Math.Sin(angle + 0.1d + rand.NextDouble() / 3.0d) * (52.0 + rand.Next(0, 10)) * ratio);
            shots.Add(x + dx, y + dy, angle, range, damage, 1, true);
        }

        // shells
        dx = (float)(Math.Cos(angle + 0.6d) * 26.0 * ratio);
        dy = (float)(Math.Sin(angle + 0.6d) * 26.0 * ratio);
        // cooldownTime / 4 is 7 by integer division; Shells starts the timer at -7, so the shell
        // first shows on the eighth update.
        shells.Add(ammoType, x + dx, y + dy, angle, cooldownTime / 4);

        return 1;
    }
}

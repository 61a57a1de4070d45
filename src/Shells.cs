using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using System.Collections.Generic;

/**
 ** The collection for shells on the ground.
 **/
internal class Shells
{
    private class ShellDrawCollection
    {
        internal Texture2D texture;
        internal Rectangle destRect;
        internal Rectangle srcRect;
        internal Vector2 origin;
    }

    // properties
    private ShellDrawCollection[] shellDrawCollection;  // textures and positions and it's annotated by AmmoType index
                                                        // the index for it isn't CachedAmmoType
    private List<Shell> shells;                         // the item list
    private List<Shell> shellsPool;                     // This is the pool to avoid allocation until change a scene
    private float ratio;                                // The ratio
    private Random rand;                                // The random object

    // sfx
    private SoundEffect sfxFuse;
    private SoundEffect sfxExplosion;
    private SoundEffect sfxMineArmed;

    internal void Load(float ratio)
    {
        // Draw collection loading.
        shellDrawCollection = new ShellDrawCollection[(int)AmmoType.AmmoAmount];
        shellDrawCollection[(int)AmmoType.AmmoPistol] = new ShellDrawCollection();
        shellDrawCollection[(int)AmmoType.AmmoPistol].texture = Util.LoadTexture("player/shell_pistol");
        shellDrawCollection[(int)AmmoType.AmmoShotgun] = new ShellDrawCollection();
        shellDrawCollection[(int)AmmoType.AmmoShotgun].texture = Util.LoadTexture("player/shell_shotgun");
        shellDrawCollection[(int)AmmoType.AmmoRifle] = new ShellDrawCollection();
        shellDrawCollection[(int)AmmoType.AmmoRifle].texture = Util.LoadTexture("player/shell_rifle");

        shellDrawCollection[(int)AmmoType.AmmoDynamite] = new ShellDrawCollection();
        shellDrawCollection[(int)AmmoType.AmmoDynamite].texture = Util.LoadTexture("player/dynamite");
        shellDrawCollection[(int)AmmoType.AmmoFrag] = new ShellDrawCollection();
        shellDrawCollection[(int)AmmoType.AmmoFrag].texture = Util.LoadTexture("player/frag");
        shellDrawCollection[(int)AmmoType.AmmoMine] = new ShellDrawCollection();
        shellDrawCollection[(int)AmmoType.AmmoMine].texture = Util.LoadTexture("player/trapmine");
      
        // Dynamite and mine have several animation frames.
        // The rest of the ammo has only one state.
        for (int i = 0; i < (int)AmmoType.AmmoAmount; i++)
        {
            // Ammo types without a loaded texture stay null and are skipped.
            if (shellDrawCollection[i] != null)
            {
                if (i == (int)AmmoType.AmmoDynamite)
                {
                    // Dynamite has several animation frames.
                    shellDrawCollection[i].destRect.Width = (int)(12 * ratio);
                    // Dynamite frames are 12 source pixels wide and mine frames 24, laid side by
                    // side in their sheets.
                    shellDrawCollection[i].destRect.Height = (int)(shellDrawCollection[i].texture.Height * ratio);

                    shellDrawCollection[i].srcRect.Width = 12;
                    shellDrawCollection[i].srcRect.Height = shellDrawCollection[i].texture.Height;
                }
                else if (i == (int)AmmoType.AmmoMine)
                {
                    // Mine has two animation frames.
                    shellDrawCollection[i].destRect.Width = (int)(24 * ratio);
                    shellDrawCollection[i].destRect.Height = (int)(shellDrawCollection[i].texture.Height * ratio);

                    shellDrawCollection[i].srcRect.Width = 24;
                    shellDrawCollection[i].srcRect.Height = shellDrawCollection[i].texture.Height;
                }
                else
                {
                    shellDrawCollection[i].destRect.Width = (int)(shellDrawCollection[i].texture.Width * ratio);
                    shellDrawCollection[i].destRect.Height = (int)(shellDrawCollection[i].texture.Height * ratio);

                    shellDrawCollection[i].srcRect.Width = shellDrawCollection[i].texture.Width;
                    shellDrawCollection[i].srcRect.Height = shellDrawCollection[i].texture.Height;
                }
                shellDrawCollection[i].srcRect.X = 0;
                shellDrawCollection[i].srcRect.Y = 0;
                // The origin is half the texture height on both axes, in source pixels, so it
                // centers a frame only when the frame is square.
                shellDrawCollection[i].origin = new Vector2(shellDrawCollection[i].texture.Height / 2.0f, shellDrawCollection[i].texture.Height / 2.0f);
            }
        }

        sfxFuse = Util.LoadSfx("fuse");
        sfxExplosion = Util.LoadSfx("explosion");
        sfxMineArmed = Util.LoadSfx("mine_armed");

        shells = new List<Shell>();
        shellsPool = new List<Shell>();
        this.ratio = ratio;
        rand = Util.GetRandomObj();
    }

    // This function is called when a shot is fired.
    internal void Add(AmmoType ammoType, float px, float py, float angle, int delayTime = 0)
    {
        bool fromPool;
        Shell s;
        
        // forget previous status and use it. (from pool)
        // Because you don't want to change the allocation size of the list frequently.
        if (shellsPool.Count > 0)
        {
            // A pooled shell only has willDelete, spriteNum and a reset here. Every other field is
            // overwritten below, and non-explosive shells keep a = 0.
            s = shellsPool.First();
            s.willDelete = false;
            s.spriteNum = 0;
            s.a = 0;
            fromPool = true;
        }
        else
        {
            s = new Shell();
            fromPool = false;
        }
        // Status settings.
        s.x = px;
        s.y = py;
        s.type = ammoType;
        // A negative timer holds the shell hidden and still for delayTime updates.
        s.timer = -delayTime;
        // Ordinary shells live 400 to 599 updates. Dynamite (120), frag (140) and mine (2400)
        // override this below.
        s.ttl = 400 + rand.Next(0, 200);
        
        // Behavior setting of Shells by type of weapon
        // There is nothing to check because a shooting function using a non-existent weapon should not be implemented.
        switch (s.type)
        {
            case AmmoType.AmmoPistol:
                // Pistol casings fly out at the aim angle plus π/3 plus up to 1 rad, at 3 to 4 ×
                // ratio per update.
                s.dx = (float)(Math.Cos(angle + rand.NextDouble() + Math.PI / 3d) * (3d + rand.NextDouble()) * ratio);
                s.dy = (float)(Math.Sin(angle + rand.NextDouble() + Math.PI / 3d) * (3d + rand.NextDouble()) * ratio);
                s.da = (float)(rand.NextDouble() * 2d);
                break;
            case AmmoType.AmmoShotgun:
                s.dx = (float)(Math.Cos(angle + rand.NextDouble() + Math.PI / 10d * 7d) * (2d + rand.NextDouble()) * ratio);
                s.dy = (float)(Math.Sin(angle + rand.NextDouble() + Math.PI / 10d * 7d) * (2d + rand.NextDouble()) * ratio);
                s.da = (float)(rand.NextDouble() * 0.8d);
                break;
            case AmmoType.AmmoRifle:
                s.dx = (float)(Math.Cos(angle - rand.NextDouble() + Math.PI / 2d) * (5d + rand.NextDouble()) * ratio);
                s.dy = (float)(Math.Sin(angle - rand.NextDouble() + Math.PI / 2d) * (5d + rand.NextDouble()) * ratio);
                s.da = (float)(rand.NextDouble() * 3d);
                break;
            case AmmoType.AmmoDynamite:
                s.dx = (float)(Math.Cos(angle) * (2d + rand.NextDouble()) * ratio);
                s.dy = (float)(Math.Sin(angle) * (2d + rand.NextDouble()) * ratio);
                s.a = (float)(rand.NextDouble() * Math.PI * 2d);
                s.da = (float)(rand.NextDouble() * 0.2d);
                s.ttl = 120;
                sfxFuse.Play();
                break;
            case AmmoType.AmmoFrag:
                s.dx = (float)(Math.Cos(angle) * (10d + rand.NextDouble()) * ratio);
                s.dy = (float)(Math.Sin(angle) * (10d + rand.NextDouble()) * ratio);
                s.a = (float)(rand.NextDouble() * Math.PI * 2d);
                s.da = (float)(rand.NextDouble() * 0.2d);
                s.ttl = 140;
                break;
            case AmmoType.AmmoMine:
                s.dx = (float)((Math.Cos(angle) + rand.NextDouble()) * ratio);
                s.dy = (float)((Math.Sin(angle) + rand.NextDouble()) * ratio);
                s.a = (float)(rand.NextDouble() * Math.PI * 2d);
                s.da = (float)(rand.NextDouble() * 0.1d);
                s.ttl = 400*6;
                break;
        }
        // The instance is taken off the pool only after it joins the live list, so it is never in
        // both.
        shells.Add(s);
        // Delete the pool if it comes from there.
        if (fromPool)
        {
            shellsPool.Remove(s);
        }
    }
    
    /**
     ** The Update function
     **
     ** check shell TTL and delete the list.
     ** update shell status.
     **/
    internal void Update(LevelMgr level)
    {
        foreach (Shell s in shells)
        {
            // A shell waits for its delay (negative timer) before it appears.
            s.timer++;
            if (s.timer > 0)
            {
                // behavior.
                // On the ground.
                if (level.IsAllowedShellXY(s))
                {
                    s.x += s.dx;
                    s.y += s.dy;
                    s.a += s.da;

                    // Gradually slow down.
                    s.dx *= 0.97f;
                    s.dy *= 0.97f;
                    s.da *= 0.98f;
                }

                // for trap mine.
                if (s.type == AmmoType.AmmoMine)
                {
                    // Play sfx when mine armed.
                    if (s.timer == 100)
                    {
                        sfxMineArmed.Play();
                    }

                    // check enemy near mine.
                    if (s.timer > 120 && level.CheckEnemyNear(s))
                    {
                        s.timer = s.ttl + 1;
                    }
                }

                // Dynamite, frag and mine explode at expiry. Other shells just vanish.
                if (s.timer > s.ttl)
                {
                    s.willDelete = true;
                    if (s.type == AmmoType.AmmoDynamite)
                    {
                        level.pixelExplosions.Add(s.x, s.y, PixelExplosions.Type.EXPLOSION_DYNAMITE, 0f);
                        sfxExplosion.Play();
                    }
                    else if (s.type == AmmoType.AmmoFrag)
                    {
                        level.pixelExplosions.Add(s.x, s.y, PixelExplosions.Type.EXPLOSION_FRAG, 0f);
                        sfxExplosion.Play();
                    }

                    if (s.type == AmmoType.AmmoMine)
                    {
                        level.pixelExplosions.Add(s.x, s.y, PixelExplosions.Type.EXPLOSION_MINE, 0f);
                        sfxExplosion.Play();
                    }
                }
            }   // check timer to TTL

        }   // foreach

        // Removal runs after the foreach because changing a List while enumerating it throws.
        // Walking backwards keeps RemoveAt from skipping entries.
        for (int i = shells.Count - 1; i >= 0; i--)
        {
            if (shells[i].willDelete)
            {
                // Delete to move to the pool.
                // These used objects are set to 'will delete' = false and reused when shooting again.
                Shell target = shells[i];
                shells.RemoveAt(i);
                shellsPool.Add(target);
            }
        }    // for
    }   // Update.

    /**
     ** The Draw function
     **
     ** It's redrawing all shells that current has.
     ** Shells still waiting for their delay ('timer' parameter) are not drawn.
     **/
    internal void Draw(SpriteBatch sb, int visibleLeft, int visbleTop)
    {
        foreach (Shell s in shells)
        {
            if (s.timer > 0)
            {
                // index
                int i = (int)s.type;
                
                // destRect and srcRect are shared per ammo type and rewritten for each shell
                // before it is drawn.
                shellDrawCollection[i].destRect.X = (int)s.x - visibleLeft;
                shellDrawCollection[i].destRect.Y = (int)s.y - visbleTop;

                // for special shell
                if (s.type == AmmoType.AmmoDynamite)
                {
                    // dynamite has blinking animation
                    if (s.timer % 30 == 0 && s.spriteNum < 3)
                    {
                        s.spriteNum++;
                    }

                    shellDrawCollection[i].srcRect.X = s.spriteNum * shellDrawCollection[i].srcRect.Width;
                }
                else if (s.type == AmmoType.AmmoMine)
                {
                    // mine has blinking animation
                    if (s.timer % 30 == 0)
                    {
                        if (s.spriteNum == 0)
                            s.spriteNum = 1;
                        else if (s.spriteNum == 1)
                            s.spriteNum = 0;
                    }

                    shellDrawCollection[i].srcRect.X = s.spriteNum * shellDrawCollection[i].srcRect.Width;
                }


                sb.Draw(
                    shellDrawCollection[i].texture,
                    shellDrawCollection[i].destRect,
                    shellDrawCollection[i].srcRect,
                    Color.White,
                    s.a + (float)(Math.PI / 2),
                    shellDrawCollection[i].origin,
                    SpriteEffects.None, 0
                );
            }

        }
    }   // Draw.

    // Delete all shells (initialize).
    internal void Clear()
    {
        // Only live shells are dropped. The pool is kept, and cleared shells are not returned to
        // it.
        shells.Clear();
    }
}   // Shells.

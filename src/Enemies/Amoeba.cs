/*
 * Defines an enemy that wanders in random straight-line spurts while slowly spinning, pulses in
 * size as it moves, and plays a frame strip once dead. Load stores the texture and sounds, shared
 * by every amoeba, and must run before Init. Update picks a new random velocity and spin rate when
 * their counters run out, moves each axis only if the level allows it, and then hands off to the
 * base Enemy update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

internal class Amoeba : Enemy
{
    private static Texture2D texture;
    private static SoundEffect sfxAttack, sfxHit, sfxDeath;

    private static float tileWidth;
    /// <summary>
    /// Static, so one countdown is shared by all amoebas: each instance's Update subtracts 1, and
    /// with five amoebas alive a hit sound can replay after about 4 frames rather than 20.
    /// </summary>
    private static int sfxLimit1, sfxLimit2;

    private double sine;
    private float origWidth, origHeight;

    internal static void Load(ContentManager content, float _tileWidth)
    {
        texture = Util.LoadTexture("enemies/amoeba");
        tileWidth = _tileWidth;
        sfxAttack = Util.LoadSfx("amoeba_attack");
        sfxHit = Util.LoadSfx("amoeba_hit");
        sfxDeath = Util.LoadSfx("amoeba_death");
        
    }

    /// <summary>
    /// Centres the enemy in its tile; with tile 3, tileWidth 32 and ratio 2, x = 3*32*2 + 16*2 =
    /// 224. numSprites treats the texture as one row of square frames, so a 256x32 sheet gives 8
    /// frames.
    /// </summary>
    internal override void Init(int x, int y)
    {
        base.Init(x, y);
        srcRect.X = 0; srcRect.Y = 0;
        srcRect.Width = (int)tileWidth;
        srcRect.Height = (int)tileWidth;

        origin = new Vector2(tileWidth / 2, tileWidth / 2);
        this.x = (x * tileWidth * ratio) + (tileWidth / 2 * ratio);
        this.y = (y * tileWidth * ratio) + (tileWidth / 2 * ratio);
        dstRect.Width = (int)(tileWidth * ratio);
        dstRect.Height = (int)(tileWidth * ratio);

        origWidth = dstRect.Width; origHeight = dstRect.Height;
        numSprites = texture.Width / texture.Height; 

        spriteCounter = 0; spriteNum = 0;
        movementCounter = 0; rotationCounter = 0;
        health = 80; hitRadius = 22; attack = 8;
        hitList[0].radius = hitRadius;

        rand = Util.GetRandomObj();
    }

    protected override void SfxAttack() { sfxAttack.Play(); }
    protected override void SfxHit()
    {
        if (sfxLimit1 <= 0) { sfxLimit1 = 20; sfxHit.Play(); }
    }
    protected override void SfxDeath()
    {
        if (sfxLimit2 <= 0) { sfxLimit2 = 20; sfxDeath.Play(); }
    }

    internal override void Update(LevelMgr level,
                                  float playerX, float playerY)
    {
        // The countdowns run before the alive check, so dead amoebas also keep the shared limits
        // moving.
        sfxLimit1--; sfxLimit2--;
        if (!isAlive) return;

        if (movementCounter <= 0)
        {
            // Each axis gets 0..9 steps of 1/20 in a random direction, so up to 0.45 * ratio per
            // update, and zero is possible. The velocity holds for 30..299 updates.
            dx = rand.Next(0, 10) * (rand.Next(0, 2) == 0 ? 1 : -1) / 20f * ratio;
            dy = rand.Next(0, 10) * (rand.Next(0, 2) == 0 ? 1 : -1) / 20f * ratio;
            movementCounter = rand.Next(30, 300);
        }
        // The axes are checked separately, so blocked motion on one axis still lets the amoeba
        // slide along the other.
        if (level.IsAllowedX(this, dx)) x += dx;
        if (level.IsAllowedY(this, dy)) y += dy;
        movementCounter--;

        if (rotationCounter <= 0)
        {
            // Spin changes by up to 19/400 = 0.0475 radians per update in either direction, held
            // for 100..599 updates.
            ax = rand.Next(0, 20) * (rand.Next(0, 2) == 0 ? 1 : -1) / 400f;
            rotationCounter = rand.Next(100, 600);
        }
        angle += ax;
        rotationCounter--;

        base.Update(level, playerX, playerY);
    }

    /// <summary>
    /// dstRect holds screen coordinates; with the origin at the tile centre, the rotation and the
    /// pulse happen about the middle.
    /// </summary>
    internal override void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
    {
        dstRect.X = (int)x - visibleLeft;
        dstRect.Y = (int)y - visibleTop;

        if (isAlive)
        {
            spriteNum = 0;
            // The phase advances by the distance moved, so a still amoeba does not pulse, and the
            // size swings by at most 5% either way.
            sine += (dx + dy) / ratio;
            double scale = 1 + Math.Sin(sine / 5) / 20;
            dstRect.Width = (int)(origWidth * scale);
            dstRect.Height = (int)(origHeight * scale);
        }
        else
        {
            dstRect.Width = (int)origWidth;
            dstRect.Height = (int)origHeight;
            // The death strip advances roughly every six draws and stops on its last frame.
            if (spriteNum < numSprites - 1)
            {
                if (spriteCounter > 5) { spriteNum++; spriteCounter = 0; }
                spriteCounter++;
            }
        }
        srcRect.X = spriteNum * (int)tileWidth;

        sb.Draw(texture, dstRect, srcRect, Color.White, angle,
                origin, SpriteEffects.None, 0);
    }
}

/*
 * Simulates short-lived bursts of square particles for hits, blood and explosions, and draws them
 * in separate passes. The outer class keeps a live list of bursts and a pool of finished ones. Add
 * reuses a pooled burst when it can, and Update advances every burst, then moves those marked
 * willDelete back to the pool. Each burst in turn keeps its own live particles and particle pool,
 * reused across Init calls. Load must run before Add. A static gore level, reset by Clear, scales
 * the blood kinds for all instances.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Pixel Explosion Sprite. Used everywhere such as bullets, explosions, gibs, etc.
/// </summary>
class PixelExplosions
{
    /// <summary>
    /// The explosion kinds sit at 6 and above, after every other kind. Update tests type &gt;=
    /// EXPLOSION_DYNAMITE, so new kinds must keep this order.
    /// </summary>
    public enum Type
    {
        WALL_HIT = 0,
        ENEMY_HIT = 1,
        PLAYER_HIT = 2,
        PLAYER_HEAD_HIT = 3,
        SLIME_HIT = 4,
        MINE_TOOL_HIT = 5,
        EXPLOSION_DYNAMITE = 6,
        EXPLOSION_FRAG = 7,
        EXPLOSION_MINE = 8,
        EXPLOSION_FIREBALL = 9
    }

    Texture2D shotTexture;
    List<PixelExplosion> pixelExplosions;
    List<PixelExplosion> pixelExplosionsPool;
    float ratio;
    LevelMgr levelMgr;
    /// <summary>
    /// Static, so it is shared by every instance. It sets particle counts and lifetimes for
    /// ENEMY_HIT, PLAYER_HIT and PLAYER_HEAD_HIT, and the speeds of the two player kinds.
    /// </summary>
    static int mainGoreLevel;

    internal void Load(float ratio, LevelMgr levelMgr)
    {
        this.shotTexture = Util.LoadTexture("player/pixel");
        pixelExplosions = new List<PixelExplosion>();
        pixelExplosionsPool = new List<PixelExplosion>();
        this.ratio = ratio;
        this.levelMgr = levelMgr;
    }

    internal void Add(float centerX, float centerY, Type type, float angle = 0)
    {
        PixelExplosion pixelExplosion;
        bool fromPool = false;

        if (pixelExplosionsPool.Count > 0)
        {
            // A pooled burst has an empty particle list, because Update marks a burst for deletion
            // only once its last particle is gone. Init therefore starts from an empty list.
            pixelExplosion = pixelExplosionsPool.First();
            pixelExplosion.willDelete = false;
            fromPool = true;
        }
        else
        {
            pixelExplosion = new PixelExplosion();
        }

        pixelExplosion.Init(centerX, centerY, type, angle, shotTexture.Width, ratio);

        pixelExplosions.Add(pixelExplosion);

        if (fromPool)
        {
            // The pooled entry is removed only after it is in the live list. Remove takes out the
            // first match, which is the one First returned.
            pixelExplosionsPool.Remove(pixelExplosion);
        }
    }

    internal void Update()
    {
        // Updates run over a copy of the list, so a change to the list during the pass does not
        // disturb the enumeration.
        foreach (var p in pixelExplosions.ToArray())
        {
            p.Update(levelMgr);
        }

        // Walking backwards keeps RemoveAt from shifting entries that have not been checked yet.
        for (int i = pixelExplosions.Count - 1; i >= 0; i--)
        {
            if (pixelExplosions[i].willDelete)
            {
                var p = pixelExplosions[i];
                pixelExplosions.RemoveAt(i);
                pixelExplosionsPool.Add(p);
            }
        }
    }

    /// <summary>
    /// Draws bursts that still have a moving particle, except player blood, which
    /// DrawPlayerSplatter draws in its own pass.
    /// </summary>
    internal void DrawActive(SpriteBatch sb, int visibleLeft, int visibleTop)
    {
        foreach (var p in pixelExplosions)
        {
            if (p.IsActive && p.type != PixelExplosions.Type.PLAYER_HIT && p.type != PixelExplosions.Type.PLAYER_HEAD_HIT)
            {
                p.Draw(sb, shotTexture, visibleLeft, visibleTop);
            }
        }
    }

    /// <summary>
    /// Player blood never becomes inactive, because Update never clears its particles' active flag.
    /// This pass therefore draws only settled hit and explosion bursts.
    /// </summary>
    internal void DrawInactive(SpriteBatch sb, int visibleLeft, int visibleTop)
    {
        foreach (var p in pixelExplosions)
        {
            if (!p.IsActive)
            {
                p.Draw(sb, shotTexture, visibleLeft, visibleTop);
            }
        }
    }

    internal void DrawPlayerSplatter(SpriteBatch sb, int visibleLeft, int visibleTop)
    {
        foreach (var p in pixelExplosions)
        {
            if (p.type == PixelExplosions.Type.PLAYER_HIT || p.type == PixelExplosions.Type.PLAYER_HEAD_HIT)
            {
                p.Draw(sb, shotTexture, visibleLeft, visibleTop);
            }
        }
    }

    internal void Clear()
    {
        // Live bursts are dropped without going to the pool. The gore level returns to the DB
        // setting, undoing any SetGoreLevel override.
        pixelExplosions.Clear();
        mainGoreLevel = DB.TweakGoreLevel;
    }

    /// <summary>
    /// Overrides the gore level until the next Clear, for bursts created after the call in every
    /// instance. Init is the only place the level is read.
    /// </summary>
    internal void SetGoreLevel(int tempLevel)
    {
        mainGoreLevel = tempLevel;
    }

    /// <summary>
    /// One burst: particles that share a kind and a texture rectangle. willDelete tells the owner
    /// to pool it, and IsActive turns false once no particle is still moving.
    /// </summary>
    internal class PixelExplosion
    {
        Rectangle srcRect;
        Rectangle dstRect;
        internal bool willDelete;
        internal Type type = Type.WALL_HIT;
        float ratio;
        List<Pixel> pixels = new List<Pixel>();
        List<Pixel> pixelsPool = new List<Pixel>();

        internal bool IsActive { get; private set; }

        internal void Init(float centerX, float centerY, Type _type, float angle, int textureWidth, float _ratio)
        {
            Random rand = Util.GetRandomObj();

            int loopCount = 0;
            type = _type;
            IsActive = true;
            ratio = _ratio;

            // rand.Next excludes its upper bound, so WALL_HIT gets 3 to 6 particles.
            switch (type)
            {
                case Type.WALL_HIT:
                    loopCount = rand.Next(3, 7);
                    break;
                case Type.SLIME_HIT:
                    loopCount = rand.Next(3, 10);
                    break;
                case Type.ENEMY_HIT:
                case Type.PLAYER_HIT:
                    {
                        // Blood counts grow with the square of the gore level. At level 2, min =
                        // 20 and max = 20 + 40 = 60, giving 20 to 59 particles. At level 0 both
                        // bounds are 0, so no particles are made and the burst is pooled on its
                        // first Update.
                        var level = PixelExplosions.mainGoreLevel;
                        var min = 10 * level;
                        var max = min + 10 * level * level;
                        loopCount = rand.Next(min, max);
                        break;
                    }
                case Type.PLAYER_HEAD_HIT:
                    {
                        var level = PixelExplosions.mainGoreLevel;
                        var min = 5 * level;
                        var max = min + 5 * level * level;
                        loopCount = rand.Next(min, max);

                        break;
                    }
                case Type.MINE_TOOL_HIT:
                    loopCount = rand.Next(80, 100);
                    break;
                case Type.EXPLOSION_DYNAMITE:
                    loopCount = rand.Next(500, 600);
                    break;
                case Type.EXPLOSION_FRAG:
                    loopCount = rand.Next(400, 600);
                    break;
                case Type.EXPLOSION_MINE:
                    loopCount = rand.Next(800, 1000);
                    break;
                case Type.EXPLOSION_FIREBALL:
                    loopCount = rand.Next(400, 600);
                    break;
            }

            for (int i = 0; i < loopCount; i++)
            {
                bool fromPool = false;
                Pixel pixel;

                // Particles reuse pooled objects the same way bursts do. Position, velocity,
                // colour and counter are set again below.
                if (pixelsPool.Count > 0)
                {
                    pixel = pixelsPool.First();
                    fromPool = true;
                }
                else
                {
                    pixel = new Pixel();
                }

                pixel.x = centerX;
                pixel.y = centerY;

                if (type == Type.WALL_HIT)
                {
                    // Picks a random direction over the full circle with speed 1 to 4, scaled by
                    // ratio. The colour is a random grey with partial alpha, and endCol is the
                    // same grey fully transparent.
                    float pixelAngle = (float)(rand.NextDouble() * Math.PI * 2.0);
                    float speed = 1 + (float)rand.NextDouble() * 3.0f;

                    pixel.dx = (float)Math.Cos(pixelAngle) * speed * ratio;
                    pixel.dy = (float)Math.Sin(pixelAngle) * speed * ratio;
                    int col = rand.Next(120, 230);
                    pixel.col = Color.FromNonPremultiplied(col, col, col, rand.Next(120, 230));
                    pixel.startCol = pixel.col;
                    pixel.endCol = Color.FromNonPremultiplied(col, col, col, 0);

                    pixel.counter = rand.Next(20, 40);
                }
                else if (type == Type.SLIME_HIT)
                {
                    float pixelAngle = (float)(rand.NextDouble() * Math.PI * 2.0);
                    float speed = 1 + (float)rand.NextDouble() * 1.5f;

                    pixel.dx = (float)Math.Cos(pixelAngle) * speed * ratio;
                    pixel.dy = (float)Math.Sin(pixelAngle) * speed * ratio;
                    int col = rand.Next(120, 230);
                    pixel.col = Color.FromNonPremultiplied(20, col, 20, rand.Next(120, 230));
                    pixel.startCol = pixel.col;
                    pixel.endCol = Color.FromNonPremultiplied(20, col, 20, 0);

                    pixel.counter = rand.Next(20, 40);

                }
                else if (type == Type.PLAYER_HIT)
                {
                    float pixelAngle;
                    // One particle in seven flies in a random direction. The rest spread within
                    // half a radian either side of the hit angle.
                    if (rand.Next(0, 7) == 0)
                    {
                        pixelAngle = (float)(rand.NextDouble() * Math.PI * 2.0);
                    }
                    else
                    {
                        pixelAngle = angle - 0.5f + (float)rand.NextDouble();
                    }

                    int level = PixelExplosions.mainGoreLevel;
                    // Speed runs from 0 up to the gore level, and the lifetime range widens with
                    // it: at level 2 the counter is 20 to 59.
                    float speed = level * (float)rand.NextDouble();

                    pixel.dx = (float)Math.Cos(pixelAngle) * speed * ratio;
                    pixel.dy = (float)Math.Sin(pixelAngle) * speed * ratio;
                    int red = rand.Next(120, 255);
                    pixel.col = Color.FromNonPremultiplied(red, 20, 20, rand.Next(120, 230));
                    pixel.startCol = pixel.col;
                    pixel.endCol = Color.FromNonPremultiplied(red, 20, 20, 0);

                    int counterMin = 10 * level;
                    int counterMax = counterMin + 10 * level * 2;
                    pixel.counter = rand.Next(counterMin, counterMax);
                }
                else if (type == Type.PLAYER_HEAD_HIT)
                {
                    float pixelAngle;
                    if (rand.Next(0, 7) == 0)
                    {
                        pixelAngle = (float)(rand.NextDouble() * Math.PI * 2.0);
                    }
                    else
                    {
                        pixelAngle = angle - 0.5f + (float)rand.NextDouble();
                    }

                    int level = PixelExplosions.mainGoreLevel;
                    float speed = level * (float)rand.NextDouble();

                    // Head hits follow the body-hit rules at half the speed. Init already gave
                    // them half the particle count.
                    pixel.dx = (float)Math.Cos(pixelAngle) * speed * ratio / 2;
                    pixel.dy = (float)Math.Sin(pixelAngle) * speed * ratio / 2;
                    int red = rand.Next(120, 255);
                    pixel.col = Color.FromNonPremultiplied(red, 20, 20, rand.Next(120, 230));
                    pixel.startCol = pixel.col;
                    pixel.endCol = Color.FromNonPremultiplied(red, 20, 20, 0);

                    int counterMin = 10 * level;
                    int counterMax = counterMin + 10 * level * 2;
                    pixel.counter = rand.Next(counterMin, counterMax);
                }
                else if (type == Type.ENEMY_HIT)
                {
                    float pixelAngle;
                    if (rand.Next(0, 7) == 0)
                    {
                        pixelAngle = (float)(rand.NextDouble() * Math.PI * 2.0);
                    }
                    else
                    {
                        pixelAngle = angle - 0.5f + (float)rand.NextDouble();
                    }

                    // Enemy blood speed is fixed at 1 to 3 and does not follow the gore level.
                    // Only its count and lifetime do.
                    float speed = 1 + 2 * (float)rand.NextDouble();
                
                    pixel.dx = (float)Math.Cos(pixelAngle) * speed * ratio;
                    pixel.dy = (float)Math.Sin(pixelAngle) * speed * ratio;
                    int red = rand.Next(120, 255);
                    pixel.col = Color.FromNonPremultiplied(red, 20, 20, rand.Next(120, 230));
                    pixel.startCol = pixel.col;
                    pixel.endCol = Color.FromNonPremultiplied(red, 20, 20, 0);

                    int level = PixelExplosions.mainGoreLevel;
                    int counterMin = 10 * level;
                    int counterMax = counterMin + 10 * level * 2;
                    pixel.counter = rand.Next(counterMin, counterMax);
                }
                else if (type == Type.MINE_TOOL_HIT)
                {
                    float pixelAngle = (float)(rand.NextDouble() * Math.PI * 2.0);
                    float speed = 1 + 1.2f * (float)rand.NextDouble();

                    pixel.dx = (float)Math.Cos(pixelAngle) * speed * ratio;
                    pixel.dy = (float)Math.Sin(pixelAngle) * speed * ratio;
                    int red = rand.Next(200, 250);
                    int green = rand.Next(170, 230);
                    int blue = rand.Next(70, 130);
                    pixel.col = Color.FromNonPremultiplied(red, green, blue, rand.Next(120, 230));
                    pixel.startCol = pixel.col;
                    pixel.endCol = Color.FromNonPremultiplied(red, green, blue, 0);

                    pixel.counter = rand.Next(40, 60);
                }
                else if (type == Type.EXPLOSION_DYNAMITE)
                {
                    float pixelAngle = (float)(rand.NextDouble() * Math.PI * 2.0);
                    // Explosion particles start fully opaque, yellow to white, with speed up to
                    // 20. Their short counter is the time they keep moving and hitting before they
                    // fade.
                    float speed = 20 * (float)rand.NextDouble();

                    pixel.dx = (float)Math.Cos(pixelAngle) * speed * ratio;
                    pixel.dy = (float)Math.Sin(pixelAngle) * speed * ratio;
                    int blue = rand.Next(60, 250);
                    pixel.col = Color.FromNonPremultiplied(255, 255, blue, 255);
                    pixel.counter = rand.Next(14, 26);
                }
                else if (type == Type.EXPLOSION_FRAG)
                {
                    float pixelAngle = (float)(rand.NextDouble() * Math.PI * 2.0);
                    float speed = 20 * (float)rand.NextDouble();

                    pixel.dx = (float)Math.Cos(pixelAngle) * speed * ratio;
                    pixel.dy = (float)Math.Sin(pixelAngle) * speed * ratio;
                    int blue = rand.Next(60, 250);
                    pixel.col = Color.FromNonPremultiplied(255, 255, blue, 255);
                    pixel.counter = rand.Next(10, 18);
                }
                else if (type == Type.EXPLOSION_MINE)
                {
                    float pixelAngle = (float)(rand.NextDouble() * Math.PI * 2.0);
                    float speed = 20 * (float)rand.NextDouble();

                    pixel.dx = (float)Math.Cos(pixelAngle) * speed * ratio;
                    pixel.dy = (float)Math.Sin(pixelAngle) * speed * ratio;
                    int blue = rand.Next(60, 250);
                    pixel.col = Color.FromNonPremultiplied(255, 255, blue, 255);
                    pixel.counter = rand.Next(30, 50);
                }
                else if (type == Type.EXPLOSION_FIREBALL)
                {
                    float pixelAngle = (float)(rand.NextDouble() * Math.PI * 2.0);
                    float speed = 20 * (float)rand.NextDouble();

                    pixel.dx = (float)Math.Cos(pixelAngle) * speed * ratio;
                    pixel.dy = (float)Math.Sin(pixelAngle) * speed * ratio;
                    int green = rand.Next(0, 40);
                    // Fireball particles start red, with green and blue equal and low.
                    pixel.col = Color.FromNonPremultiplied(255, green, green, 255);
                    pixel.counter = rand.Next(7, 16);
                }

                pixel.willDelete = false;
                pixel.active = true;
                pixels.Add(pixel);

                if (fromPool)
                {
                    pixelsPool.Remove(pixel);
                }
            }

            // The source is the whole pixel texture taken as a square of its width. Draw resets
            // the destination size for each particle.
            srcRect.X = 0;
            srcRect.Y = 0;
            srcRect.Width = textureWidth;
            srcRect.Height = textureWidth;
            dstRect.Width = (int)(textureWidth * ratio);
            dstRect.Height = (int)(textureWidth * ratio);
            this.willDelete = false;
        }

        internal void Update(LevelMgr levelMgr)
        {
            // Records whether any particle is still in its moving phase this update.
            bool active = false;
            foreach (var p in pixels)
            {
                if (p.counter > 0)
                {
                    // Explosion particles move only where the level manager allows and are marked
                    // for deletion otherwise. With no manager they move freely.
                    if (this.type >= Type.EXPLOSION_DYNAMITE)
                    {
                        if (levelMgr == null || levelMgr.IsAllowedPixelXY(p))
                        {
                            p.x += p.dx;
                            p.y += p.dy;
                        }
                        else
                        {
                            p.willDelete = true;
                        }
                    }
                    else if (this.type == Type.PLAYER_HIT || this.type == Type.PLAYER_HEAD_HIT)
                    {
                        // Player blood stops in place where movement is not allowed instead of
                        // being deleted, so it stays as splatter.
                        if (levelMgr == null || levelMgr.IsAllowedSplatterXY(p))
                        {
                            p.x += p.dx;
                            p.y += p.dy;
                        }
                    }
                    else
                    {
                        p.x += p.dx;
                        p.y += p.dy;
                    }

                    // Velocity decays by 3% per update, so after 23 updates a particle moves at
                    // about half its starting speed.
                    p.dx *= 0.97f;
                    p.dy *= 0.97f;
                    if (this.type == Type.WALL_HIT)
                    {
                        // Size shrinks as the counter falls, using integer division. Counter 35
                        // gives (3 + 1) * ratio, and counter 9 gives 1 * ratio.
                        p.width = ((p.counter / 10) + 1) * ratio;
                    }
                    else if (this.type == Type.MINE_TOOL_HIT)
                    {
                        p.width = ((p.counter / 4) + 5) * ratio;
                    }
                    else if (this.type >= Type.EXPLOSION_DYNAMITE && this.type <= Type.EXPLOSION_MINE)
                    {
                        // Explosion size drops by 2 each update, so counter 10 gives 23 * ratio.
                        // The hit is applied through the level manager on every moving update.
                        p.width = (p.counter * 2 + 3) * ratio;
                        if (levelMgr != null)
                        {
                            levelMgr.DoExplosionHit(p);
                        }
                    }
                    else if (this.type == Type.EXPLOSION_FIREBALL)
                    {
                        p.width = (p.counter * 2 + 3) * ratio;
                        if (levelMgr != null)
                        {
                            levelMgr.DoFireballExplosionHit(p);
                        }
                    }
                    else if (!(this.type == Type.PLAYER_HIT || this.type == Type.PLAYER_HEAD_HIT))
                    {
                        // The remaining kinds, enemy and slime hits, size by counter / 14 + 4.
                        p.width = ((p.counter / 14) + 4) * ratio;
                    }
                    else
                    {
                        p.width = ((p.counter / 10) + 2) * ratio;
                    }
                }
                else
                {
                    // Player blood keeps active set, which keeps its burst active and out of
                    // DrawInactive.
                    if (this.type != Type.PLAYER_HIT && this.type != Type.PLAYER_HEAD_HIT)
                    {
                        p.active = false;
                    }

                    if (this.type >= Type.EXPLOSION_DYNAMITE)
                    {
                        // Once movement stops, explosion colour blends from startCol towards
                        // endCol as the counter runs negative, reaching the halfway point at -50.
                        p.col = Color.Lerp(p.startCol, p.endCol, -p.counter / 100f);
                    }
                }

                // On each update, explosion colour loses blue first, then green, then red in steps
                // of 2, fading from yellow-white through red towards dark. This runs after any
                // blend above.
                if (this.type >= Type.EXPLOSION_DYNAMITE)
                {
                    if (p.col.B > 10)
                    {
                        p.col.B -= 10;
                    }
                    else if (p.col.G > 10)
                    {
                        p.col.G -= 10;
                    }
                    else if (p.col.R > 2)
                    {
                        p.col.R -= 2;
                    }
                }

                // Non-player particles are deleted once the counter has gone below -100. Because
                // the check comes before the decrement, a particle starting at 20 lasts 122
                // updates. Player blood is never deleted here and stays until Clear.
                if (p.counter < -100 && this.type != Type.PLAYER_HIT && this.type != Type.PLAYER_HEAD_HIT)
                {
                    p.willDelete = true;
                }

                p.counter--;

                if (p.active)
                {
                    active = true;
                }
            }

            // IsActive turns false only here, and only Init sets it true again.
            if (!active)
            {
                this.IsActive = false;
            }

            // Walks backwards so RemoveAt does not skip entries. Deleted particles return to this
            // burst's own pool.
            for (int i = pixels.Count - 1; i >= 0; i--)
            {
                if (pixels[i].willDelete)
                {
                    var p = pixels[i];
                    pixels.RemoveAt(i);
                    pixelsPool.Add(p);
                }
            }

            // An empty burst tells the owner to pool it, which also guarantees an empty particle
            // list for its next Init.
            if (pixels.Count == 0)
            {
                this.willDelete = true;
            }
        }

        /// <summary>
        /// Particle positions are in level coordinates, and subtracting the visible left and top
        /// places them within the visible area. Each particle is drawn as a square of its width,
        /// truncated to whole pixels and tinted by its colour.
        /// </summary>
        internal void Draw(SpriteBatch sb, Texture2D tex, int visibleLeft, int visibleTop)
        {
            foreach (var p in pixels)
            {
                dstRect.X = (int)p.x - visibleLeft;
                dstRect.Y = (int)p.y - visibleTop;
                dstRect.Width = (int)p.width;
                dstRect.Height = (int)p.width;
                sb.Draw(tex, dstRect, srcRect, p.col);
            }
        }

        // Pixel
        internal class Pixel
        {
            internal float x;
            internal float y;
            internal float dx;  // x speed
            internal float dy;  // y speed
            internal Color col;
            internal Color startCol;
            internal Color endCol;
            /// <summary>
            /// Counts down once per update: it is positive while the particle moves and applies
            /// hits, and zero or below while it fades.
            /// </summary>
            internal int counter;
            internal bool willDelete;
            internal float width;
            /// <summary>
            /// Cleared once a non-player particle stops moving. A single particle still active
            /// keeps its whole burst active.
            /// </summary>
            internal bool active;
        }
    }
}

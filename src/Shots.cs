/*
 * Keeps the active projectiles, plus a pool of spent ones so that Shot objects get reused. Add
 * takes a pooled shot or creates a new one, giving it a velocity of SHOT_SPEED_STEP times ratio
 * along its angle. Update moves each shot while the level allows it, uses up its range, flags
 * finished shots, then moves them back to the pool. Draw renders the visible shots by type, offset
 * by the visible area. Load must run first, since it creates both lists and the textures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal class Shots
{


    /// <summary>
    /// Unscaled pixels moved per update, which is also the range used up per update.
    /// </summary>
    internal const int SHOT_SPEED_STEP = 12;

    Texture2D shotTexture;
    Texture2D shotTextureShotgun;
    Texture2D shotTextureRifle;

    /// <summary>
    /// shots holds the active projectiles; shotsPool holds removed ones waiting to be reused.
    /// </summary>
    List<Shot> shots;
    List<Shot> shotsPool;

    Rectangle dstRect, dstRectRifle, srcRectRifle;
    float ratio;
    Vector2 origin;

    internal void Load(float ratio)
    {
        shotTexture = Util.LoadTexture("player/shot");
        shotTextureShotgun = Util.LoadTexture("player/shot_shotgun");
        shotTextureRifle = Util.LoadTexture("player/shot_rifle");

        shots = new List<Shot>();
        shotsPool = new List<Shot>();

        this.ratio = ratio;

        // Shotgun and default shots share dstRect, which is sized from the default texture.
        dstRect.Width = (int)((shotTexture.Width) * ratio);
        dstRect.Height = (int)((shotTexture.Height) * ratio);

        dstRectRifle.Width = (int)((shotTextureRifle.Width) * ratio);
        dstRectRifle.Height = (int)((shotTextureRifle.Height) * ratio);

        srcRectRifle.X = 0;
        srcRectRifle.Y = 0;
        srcRectRifle.Width = shotTextureRifle.Width;
        srcRectRifle.Height = shotTextureRifle.Height;
        // Rifle shots rotate around the centre of the rifle texture.
        origin = new Vector2(srcRectRifle.Width / 2f, srcRectRifle.Height / 2f);
    }

    /// <summary>
    /// range is measured in unscaled pixels. type 2 draws a rifle shot, 1 a shotgun shot, and
    /// anything else the default. Invisible shots still move and expire.
    /// </summary>
    internal void Add(float x, float y, double angle, int range, int damage, int type, bool isVisible = true)
    {

        bool isNotNew;

        Shot s;

        if (shotsPool.Count > 0)
        {
            // A reused shot still carries willDelete true from its last use, so the flag is
            // cleared.
            s = shotsPool.First();
            s.willDelete = false;
            isNotNew = true;
        }
        else
        {
            s = new Shot();
            isNotNew = false;
        }

        s.x = x;
        s.y = y;
        s.dx = (float)Math.Cos(angle) * SHOT_SPEED_STEP * ratio;
        s.dy = (float)Math.Sin(angle) * SHOT_SPEED_STEP * ratio;
        // The sprite is turned a quarter turn past the direction of travel.
        s.angle = (float)(angle + (Math.PI / 2d));
        s.range = range;
        s.damage = damage;
        s.type = type;
        s.isVisible = isVisible;

        shots.Add(s);

        if (isNotNew)
        {
            // The shot leaves the pool only after it has joined the active list.
            shotsPool.Remove(s);
        }
    }



    /// <summary>
    /// Example: with range 120, the range is 0 after 10 moves, and the 11th move makes it -12 and
    /// flags the shot. A shot the level refuses is flagged without moving.
    /// </summary>
    internal void Update(LevelMgr level)
    {
        foreach (Shot s in shots)
        {
            if (level.IsAllowedShotXY(s))
            {
                s.x += s.dx;
                s.y += s.dy;

                s.range -= SHOT_SPEED_STEP;
                if (s.range < 0)
                {
                    s.willDelete = true;
                }
            }
            else
            {
                s.willDelete = true;
            }
        }

        // Removal waits for this backward pass because a List can't change inside foreach. Walking
        // backwards keeps the unvisited indices in place.
        for (int i = shots.Count - 1; i >= 0; i--)
        {
            if (shots[i].willDelete)
            {
                Shot removeMe = shots[i];
                shots.RemoveAt(i);
                shotsPool.Add(removeMe);
            }
        }
    }

    internal void Draw(SpriteBatch sb, int visibleLeft, int visbleTop)
    {

        foreach (Shot s in shots)
        {
            if (s.isVisible)
            {
                // Only rifle shots are rotated. The others are drawn unrotated with their top-left
                // corner at the shot position.
                if (s.type == 2)
                {
                    dstRectRifle.X = (int)(s.x) - visibleLeft;
                    dstRectRifle.Y = (int)(s.y) - visbleTop;

                    sb.Draw(shotTextureRifle, dstRectRifle, srcRectRifle,
                Color.White, s.angle, origin, SpriteEffects.None, 0f);
                }
                else if (s.type == 1)
                {
                    dstRect.X = (int)(s.x) - visibleLeft;
                    dstRect.Y = (int)(s.y) - visbleTop;

                    sb.Draw(shotTextureShotgun, dstRect, Color.White);
                }
                else
                {
                    dstRect.X = (int)(s.x) - visibleLeft;
                    dstRect.Y = (int)(s.y) - visbleTop;

                    sb.Draw(shotTexture, dstRect, Color.White);
                }
            }
        }

    }

    /// <summary>
    /// Empties the active list only; the pool keeps its entries.
    /// </summary>
    internal void Clear()
    {
        shots.Clear();
    }





}

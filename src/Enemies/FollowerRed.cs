/*
 * Red variant of Follower: after the base Init it swaps in its own texture, stats and tile-centred
 * placement, and it draws itself from a horizontal strip of square frames.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

internal class FollowerRed : Follower
{
    /// <summary>
    /// The recoloured texture.
    /// </summary>
    private static Texture2D textureRed;
    private static SoundEffect sfxAttack;
    private static SoundEffect sfxHit;
    private static SoundEffect sfxDeath;

    private static float tileWidth;

    internal static void Load(ContentManager content, float _tileWidth)
    {
        textureRed = Util.LoadTexture("enemies/follower_red");
        tileWidth = _tileWidth;
        sfxAttack = Util.LoadSfx("follower_attack");
        sfxHit = Util.LoadSfx("follower_hit");
        sfxDeath = Util.LoadSfx("follower_death");
    }

    internal override void Init(int x, int y)
    {
        base.Init(x, y);

        // Frames are squares as tall as the texture, laid side by side, so a 448 by 64 strip gives
        // numSprites 7; the origin is the frame centre.
        srcRect.X = 0;
        srcRect.Y = 0;
        srcRect.Width = textureRed.Height;
        srcRect.Height = textureRed.Height;
        origin = new Vector2(
            srcRect.Width / 2f,
            srcRect.Width / 2f);
        // Centre of the tile in scaled pixels; with the centred origin, the sprite is drawn
        // centred here.
        this.x = x * tileWidth * ratio + (tileWidth / 2f) * ratio;
        this.y = y * tileWidth * ratio + (tileWidth / 2f) * ratio;

        dstRect.Width = (int)(srcRect.Width * ratio);
        dstRect.Height = (int)(srcRect.Width * ratio);

        numSprites = textureRed.Width / textureRed.Height;

        spriteCounter = 0;
        spriteNum = 0;
        movementCounter = 0;
        rotationCounter = 0;
        // Replaces the base stats; hitRadius is then copied into the single hit circle.
        health = 300;
        hitRadius = 32;
        attack = 24;
        hitList[0].radius = hitRadius;
        rand = Util.GetRandomObj();
    }

    internal override void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
    {

        dstRect.X = (int)x - visibleLeft;
        dstRect.Y = (int)y - visibleTop;

        if (isAlive)
        {
            // Alive frames run 0 to 3, each for about six draws; frame 3 shows for one draw before
            // wrapping to 0, because the counter is not reset on the wrap.
            if (spriteNum < 3)
            {
                if (spriteCounter > 5)
                {
                    spriteNum += 1;
                    spriteCounter = 0;
                }
                spriteCounter += 1;
            }
            else
            {
                spriteNum = 0;
            }
        }
        else
        {
            // On death it jumps to frame 4, steps to 5 and 6 about every six draws, then holds
            // frame 6.
            if (spriteNum < 4)
            {
                spriteNum = 4;
            }
            else if (spriteNum < 6)
            {
                if (spriteCounter > 5)
                {
                    spriteNum += 1;
                    spriteCounter = 0;
                }
                spriteCounter += 1;
            }
        }

        // Selects the current frame in the strip.
        srcRect.X = spriteNum * srcRect.Width;

        sb.Draw(
            textureRed,
            destinationRectangle: dstRect,
            sourceRectangle: srcRect,
            rotation: angle,
            origin: origin,
            color: Color.White,
            effects: SpriteEffects.None,
            layerDepth: 0f
        );
    }
}

/*
 * Base for placed environment objects. Init centres one in a tile using Sprite's tile width and
 * ratio, and stores its timing values and a new Random. Update counts fxHitLimit down to zero, and
 * Draw draws nothing.
 */
using Microsoft.Xna.Framework.Graphics;


class Environ
{
    protected System.Random rand;
    protected int fxHitLimit;
    public float x, y;
    protected int intervalTime, timeOffset, curEpisode;

    internal virtual void Init(int xTile, int yTile, int episode, int interval, int timer, int type)
    {
        x = (xTile * Sprite.TileWidth + Sprite.TileWidth / 2f) * Sprite.Ratio;
        y = (yTile * Sprite.TileWidth + Sprite.TileWidth / 2f) * Sprite.Ratio;
        intervalTime = interval;
        timeOffset = timer;
        curEpisode = episode;
        fxHitLimit = 0;
        rand = new System.Random();
    }

    internal virtual void Update(LevelMgr level, Player player)
    {
        if (fxHitLimit > 0)
        {
            fxHitLimit--;
        }
    }

    internal virtual void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
    {
    }
}

/*
 * Times each frame's update and draw phases with one shared stopwatch and draws the worst times of
 * the last 60 frames as bars. Load comes first. Each frame then needs PerfUpdateStart,
 * PerfUpdateEnd, PerfDrawStart and PerfDrawEnd in that order, since every End reads and then
 * resets the one stopwatch.
 */
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Performance Sprite. Mainly for debugging.
/// </summary>
public class Perf
{
    const int MAX_COUNT = 60;

    Sprite frameSprite;
    Sprite redSprite;
    Sprite blueSprite;
    Stopwatch stopWatch;

    List<long> updateMillis;
    List<long> drawMillis;

    public void Load()
    {
        frameSprite = Sprite.CreateNew("ui/perf_frame");
        redSprite = Sprite.CreateNew("ui/perf_red");
        blueSprite = Sprite.CreateNew("ui/perf_blue");
        frameSprite.SetPosRatio(100, 0);

        stopWatch = new Stopwatch();
        updateMillis = new List<long>();
        drawMillis = new List<long>();
    }

    public void PerfUpdateStart()
    {
        stopWatch.Start();
    }

    public void PerfUpdateEnd()
    {
        updateMillis.Add(stopWatch.ElapsedMilliseconds);
        // Reset stops the stopwatch and zeroes it, so the draw phase is timed from zero.
        stopWatch.Reset();
    }

    public void PerfDrawStart()
    {
        stopWatch.Start();
    }

    public void PerfDrawEnd(SpriteBatch sb)
    {
        drawMillis.Add(stopWatch.ElapsedMilliseconds);
        stopWatch.Reset();

        // Both histories are trimmed here once per frame, keeping the newest MAX_COUNT samples.
        while (updateMillis.Count > Perf.MAX_COUNT)
        {
            updateMillis.RemoveAt(0);
        }

        while (drawMillis.Count > Perf.MAX_COUNT)
        {
            drawMillis.RemoveAt(0);
        }

        long maxUpdateMillis = 0;
        foreach (var u in updateMillis)
        {
            if (u > maxUpdateMillis)
            {
                maxUpdateMillis = u;
            }
        }
        long maxDrawMillis = 0;
        foreach (var d in drawMillis)
        {
            if (d > maxDrawMillis)
            {
                maxDrawMillis = d;
            }
        }

        frameSprite.BasicDraw(sb);
        // Draws one blue block per millisecond of the slowest update, stepping 5 units right from
        // 101: a 3 ms maximum draws blocks at 101, 106 and 111. Draw times use red blocks on a
        // lower row.
        for (int i = 0; i < maxUpdateMillis; i++)
        {
            blueSprite.BasicDrawPosRatio(sb, 101 + 5 * i, 1);
        }
        for (int i = 0; i < maxDrawMillis; i++)
        {
            redSprite.BasicDrawPosRatio(sb, 101 + 5 * i, 6);
        }
    }
}

/*
 * Draws non-negative integers as rows of digit glyphs cut from a strip texture of ten glyphs, in a
 * normal and a high-resolution variant. Load must run first. It loads both textures, stores the
 * scale ratio and sizes the normal glyph rectangles. Both draw methods then reuse static
 * rectangles, so every caller shares one set of glyph state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A class to display numbers by simply providing x & y location.
/// Bunch of shits are static because there can only be one set of numbers.
/// </summary>
public class Numbers
{
    /// <summary>
    /// Width and Height report the scaled size of one normal glyph as set by Load. Draw only moves
    /// X and Y, so these stay fixed after Load.
    /// </summary>
    public static int Width { get { return numberDstRect.Width; } private set { } }
    public static int Height { get { return numberDstRect.Height; } private set { } }

    static Texture2D numberTexture;
    static Texture2D numberHiresTexture;
    static Rectangle numberDstRect;
    static Rectangle numberSrcRect;
    static Rectangle numberHiresDstRect;
    static Rectangle numberHiresSrcRect;
    static float ratio;

    public static void Load(float ratio)
    {
        Numbers.ratio = ratio;
        numberTexture = Util.LoadTexture("ui/numbers");
        numberHiresTexture = Util.LoadTexture("ui/numbers_hires");

        // The strip holds the digits side by side, so one glyph is a tenth of the texture width.
        // The integer division happens before scaling by ratio.
        numberDstRect.Width = (int)(numberTexture.Width / 10 * ratio);
        numberDstRect.Height = (int)(numberTexture.Height * ratio);
        numberSrcRect.Width = numberTexture.Width / 10;
        numberSrcRect.Height = numberTexture.Height;
    }

    /// <summary>
    /// Draws numbers
    /// </summary>
    /// <param name="sb">The SpriteBatch</param>
    /// <param name="x">Where to draw on x axis in terms of pixels (for 1776x1080 screen size)</param>
    /// <param name="y">Where to draw on y axis in terms of pixels (for 1776x1080 screen size)</param>
    /// <param name="number">Number to be drawn</param>
    /// <param name="col">Colour of the numbers drawn</param>
    public static void Draw(SpriteBatch sb, float x, float y, int number, Color col)
    {
        int n;
        bool startRenderingFlag = false;
        int prevm = 10, pow;
        int j = 0;

        // Digits are read from the 10^6 place down to the units place, so at most seven digits are
        // drawn. Because prevm starts at 10^7, any higher digits are dropped: 12345678 shows as
        // 2345678.
        prevm = (int)System.Math.Pow(10, 6 + 1);
        pow = 6;
        for (int i = pow; i >= 0; i--)
        {

            int val = (int)System.Math.Pow(10, i);
            // cond1 skips leading zeros until the first nonzero digit, and from then on every
            // lower place is drawn. cond2 also forces the units place, so 0 still draws one glyph.
            bool cond1 = number / (val) > 0, cond2 = (startRenderingFlag || i == 0);

            if (cond1 || cond2)
            {
                startRenderingFlag = true;

                // For 305, the hundreds place gives n = (305 % 1000) / 100 = 3, the tens place
                // gives (305 % 100) / 10 = 0, and the units place gives 305 % 10 = 5.
                n = (number % prevm) / val;

                // j counts the glyphs already drawn, so each digit sits one glyph width to the
                // right of the previous one, starting at x.
                numberDstRect.X = (int)(x + numberDstRect.Width * j);
                numberDstRect.Y = (int)y;

                // Glyph n starts n glyph widths into the strip.
                numberSrcRect.X = n * numberSrcRect.Width;
                numberSrcRect.Y = 0;

                sb.Draw(numberTexture, numberDstRect, numberSrcRect, col);
                j++;
            }
            prevm = val;
        }
    }

    /// <summary>
    /// Walks the digits the same way as Draw, but uses the high-resolution strip scaled by both
    /// ratio and scale.
    /// </summary>
    public static void DrawHires(SpriteBatch sb, float x, float y, int number, Color col, float scale = 1.0f, bool center = false)
    {
        int n;
        bool startRenderingFlag = false;
        int prevm = 10, pow;
        int j = 0;

        prevm = (int)System.Math.Pow(10, 6 + 1);
        pow = 6;
        for (int i = pow; i >= 0; i--)
        {

            int val = (int)System.Math.Pow(10, i);
            bool cond1 = number / (val) > 0, cond2 = (startRenderingFlag || i == 0);

            if (cond1 || cond2)
            {
                startRenderingFlag = true;

                n = (number % prevm) / val;

                // The size is recomputed for each digit from the current scale, so no size carries
                // over from an earlier call.
                numberHiresDstRect.Width = (int)(numberHiresTexture.Width / 10 * ratio * scale);
                numberHiresDstRect.Height = (int)(numberHiresTexture.Height * ratio * scale);
                if (center)
                {
                    // Centering shifts left by half a glyph for one digit and by a full glyph
                    // otherwise. With 20-pixel glyphs and x = 100, the number 42 is drawn at 80
                    // and 100, spanning 80 to 120. Y is raised by half a glyph height.
                    if (number < 10)
                    {
                        numberHiresDstRect.X = (int)(x + numberHiresDstRect.Width * j - numberHiresDstRect.Width / 2);
                    }
                    else
                    {
                        numberHiresDstRect.X = (int)(x + numberHiresDstRect.Width * j - numberHiresDstRect.Width);
                    }
                    numberHiresDstRect.Y = (int)y - numberHiresDstRect.Height / 2;
                }
                else
                {
                    numberHiresDstRect.X = (int)(x + numberHiresDstRect.Width * j);
                    numberHiresDstRect.Y = (int)y;
                }

                numberHiresSrcRect.Width = numberHiresTexture.Width / 10;
                numberHiresSrcRect.Height = numberHiresTexture.Height;
                numberHiresSrcRect.X = n * numberHiresSrcRect.Width;
                numberHiresSrcRect.Y = 0;

                sb.Draw(numberHiresTexture, numberHiresDstRect, numberHiresSrcRect, col);
                j++;
            }
            prevm = val;
        }
    }
}

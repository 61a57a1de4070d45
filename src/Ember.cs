/*
 * Animates a field of ember particles that drift across the screen with a sideways sine sway. Load
 * stores the screen size and sprites, Init creates the particles, and Update then moves them each
 * frame. A particle that leaves the screen is recycled in place with fresh random values instead
 * of being replaced. Draw runs in two passes: sparks and rising blurs belong to the background
 * pass, and falling blurs belong to the foreground pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

internal class Ember
{
    const int NUM_EMBER = 300;

    Sprite emberSpark, emberBlur;
    /// <summary>
    /// Type picks which edge triggers recycling in Update, and sine is the running phase of the
    /// sideways sway.
    /// </summary>
    class Particle
    {
        internal int type;
        internal float x, y, dx, dy, sine;
        internal float amplitude, frequency, angle;
        internal float scale;
        internal byte alpha;
        internal Sprite sprite;
        internal bool isBackground;
    }

    List<Particle> particles;
    Random rand;
    int screenWidth, screenHeight;
    /// <summary>
    /// Scale factor applied to speeds and sway so motion matches the screen size.
    /// </summary>
    float ratio;

    public void Load(int _screenWidth, int _screenHeight, float _ratio)
    {
        screenWidth = _screenWidth;
        screenHeight = _screenHeight;
        ratio = _ratio;
        emberSpark = Sprite.CreateNew("ui/ember1", false, 0);
        emberBlur = Sprite.CreateNew("ui/ember2", false, 0);
        particles = new List<Particle>();
        rand = new Random();
    }

    /// <summary>
    /// Clears the list first, so calling Init again restarts the effect. rand.Next(0, 10) yields
    /// 0..9: 0-6 makes a spark (70%), 7-8 a rising blur (20%) and 9 a falling blur (10%).
    /// </summary>
    public void Init()
    {
        particles.Clear();
        for (int i = 0; i < NUM_EMBER; i++)
        {
            var emb = new Particle();
            int n = rand.Next(0, 10);
            if (n < 7)
                InitTypeSpark(emb, true);
            else if (n < 9)
                InitTypeRisingBlur(emb, true);
            else
                InitTypeFallingBlur(emb, true);
            particles.Add(emb);
        }
    }

    /// <summary>
    /// With isInit the particle starts anywhere on screen; when recycled it starts just below the
    /// bottom edge. A negative dy of 4..9 pixels per update, times ratio, moves it upward.
    /// </summary>
    private void InitTypeSpark(Particle particle, bool isInit)
    {
        particle.type = 0;
        particle.sprite = emberSpark;

        particle.x = rand.Next(0, screenWidth);
        if (isInit)
            particle.y = rand.Next(0, screenHeight);
        else
            particle.y = screenHeight + particle.sprite.Height;
        particle.dy = -rand.Next(4, 10) * ratio;

        particle.amplitude = rand.Next(1, 6) * ratio;
        particle.frequency = (float)(rand.NextDouble() + 1) / 20 * ratio;
        particle.scale = (float)(rand.NextDouble() / 2);
        // Alpha ranges from 216 to 255, so sparks stay nearly opaque.
        particle.alpha = (byte)(255 - rand.Next(0, 40));
        particle.isBackground = true;
    }
    private void InitTypeRisingBlur(Particle particle, bool isInit)
    {
        particle.type = 1;
        particle.sprite = emberBlur;

        particle.x = rand.Next(0, screenWidth);
        if (isInit)
            particle.y = rand.Next(0, screenHeight);
        else
            particle.y = screenHeight + particle.sprite.Height;
        particle.dy = -rand.Next(3, 5) * ratio;

        // rand.Next(1, 2) can only return 1, so the sway amplitude is exactly ratio.
        particle.amplitude = rand.Next(1, 2) * ratio;
        particle.frequency = (float)(rand.NextDouble() + 1) / 150 * ratio;
        particle.scale = (float)(rand.NextDouble() / 2);
        particle.alpha = (byte)rand.Next(128, 255);
        particle.isBackground = true;
    }
    /// <summary>
    /// Enters from above the top edge and falls at 2..4 pixels per update. With scale up to 2 and
    /// alpha 20..99, it draws as a large faint blur in front.
    /// </summary>
    private void InitTypeFallingBlur(Particle particle, bool isInit)
    {
        particle.type = 2;
        particle.sprite = emberBlur;

        particle.x = rand.Next(0, screenWidth);
        if (isInit)
            particle.y = rand.Next(0, screenHeight);
        else
            particle.y = -particle.sprite.Height;
        particle.dy = rand.Next(2, 5) * ratio;

        particle.amplitude = rand.Next(1, 4) * ratio;
        particle.frequency = (float)(rand.NextDouble() + 1) / 300 * ratio;
        particle.scale = (float)(rand.NextDouble() * 2);
        particle.alpha = (byte)rand.Next(20, 100);
        particle.isBackground = false;
    }

    /// <summary>
    /// The phase advance sets the sideways speed, and the heading from the velocity plus a quarter
    /// turn sets the draw angle. The recycle checks compare against the sprite height so a particle
    /// is fully off screen before it respawns.
    /// </summary>
    public void Update()
    {
        foreach (var particle in particles)
        {
            particle.sine += particle.frequency;
            particle.dx = (float)Math.Sin(particle.sine) * particle.amplitude;
        
            particle.x += particle.dx;
            particle.y += particle.dy;
            particle.angle = (float)(Math.Atan2(particle.dy, particle.dx) +
                                     Math.PI / 2);
            switch (particle.type)
            {
                case 0: if (particle.y < -particle.sprite.Height)
                    InitTypeSpark(particle, false);
                    break;
                case 1: if (particle.y < -particle.sprite.Height)
                    InitTypeRisingBlur(particle, false);
                    break;
                case 2: if (particle.y > screenHeight + particle.sprite.Height)
                    InitTypeFallingBlur(particle, false);
                    break;
            }
        }
    }

    /// <summary>
    /// Many particles share the same two sprite objects, so colour and size are set on the sprite
    /// just before each particle is drawn.
    /// </summary>
    public void Draw(SpriteBatch sb, bool drawBackground)
    {
        foreach (var particle in particles)
        {
            if (particle.isBackground == drawBackground)
            {
                particle.sprite.SetColor(Color.FromNonPremultiplied(
                    255, 255, 255, particle.alpha));
                particle.sprite.SetDisplaySize(
                    (int)(particle.sprite.OrigWidth * particle.scale),
                    (int)(particle.sprite.OrigHeight * particle.scale));
                particle.sprite.Draw(sb, particle.x, particle.y, particle.angle);
            }
        }
    }
}

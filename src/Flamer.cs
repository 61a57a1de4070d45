/*
 * Two timed hazards built on Environ. Flamer alternates waiting and firing; while firing and near
 * the player, every other frame it hands its FlameDummy to level.fireballs, which spawns a flame
 * projectile. Geyser waits, then grows a damaging ring and fades it out. Both take their wait from
 * intervalTime, and the first wait is extended by timeOffset*30 frames. Static Load must run
 * before drawing because the sprites and sounds are shared statics.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

internal class Flamer : Environ
{
	static Sprite flamer;
	static SoundEffect swosh;
	/// <summary>
	/// Shared by every instance of the class, so the sound throttle applies across all flamers
	/// together.
	/// </summary>
	static int sfxLimiter;

	int state,
		counter;

	FlameDummy flameDummy;
	int flameTime;

	bool isFirst;

	override
		internal void Init(int xTile, int yTile, int episode, int interval, int timer, int type)
	{
        // interval packs two nibbles. For example, 0x35 passes 5 to base Init and gives flameTime
        // 3, so firing lasts just over 180 frames.
        base.Init(xTile, yTile, episode, interval & 0xf, timer, type);

		flameTime = (interval & 0xf0) >> 4;

		//make a fake fireball
		flameDummy = new FlameDummy();
		flameDummy.x = x;
		flameDummy.y = y;
		// Types 0 to 3 aim right, up, left and down, with y growing downward.
		switch (type) {
			case 0:
				flameDummy.dx = 1;
				flameDummy.dy = 0;
				break;
			case 1:
				flameDummy.dx = 0;
				flameDummy.dy = -1;
				break;
			case 2:
				flameDummy.dx = -1;
				flameDummy.dy = 0;
				break;
			case 3:
				flameDummy.dx = 0;
				flameDummy.dy = 1;
				break;
		}

		counter = 0;
		state = 0;
		isFirst = true;
		sfxLimiter = 0;
	}

	override
		internal void Update(LevelMgr level, Player player)
	{
		base.Update(level, player);

		switch (state)
		{
			case 0:
				int rest;
				if (isFirst) {
					// Waits are counted in 60-frame units and the offset in 30-frame units. For
					// example, intervalTime 2 and timeOffset 3 give a first wait of 210 frames,
					// then 120 frames later.
					rest = intervalTime * 60 + timeOffset * 30;
				}
				else {
					rest = intervalTime * 60;
				}
				if (counter > rest)
				{
					state = 1;
					counter = 0;
					isFirst = false;
				}
				break;
			case 1:
				// Spawning only on even frames halves the number of flame projectiles.
				if (counter%2 == 0)
				{
					if (level.IsWithinCloseDist(x, y, player))
					{
						level.fireballs.Add(flameDummy);

						// Distance is divided by Sprite.Ratio to get unscaled units, and zero is
						// replaced with 1. Volume falls off linearly, for example 0.5 at 350
						// units; the sound plays only when volume is above 0.1, i.e. closer than
						// 630 units, and volume is capped at 0.8.
						double dist = Math.Sqrt(Math.Pow(player.x-x, 2) + Math.Pow(player.y-y, 2))/Sprite.Ratio;
						if (dist == 0) {
							dist = 1;
						}
						float sfxMult = 1 - (float)dist / 700;
                        if (sfxMult > 0.1f && sfxLimiter <= 0) {
                            sfxLimiter = 20;
                            if (sfxMult > 0.8f) {
								sfxMult = 0.8f;
                            }
							// Pan is positive when the flamer is right of the player and reaches
							// the ±1 clamp at 700 units.
							float sfxPan = (x - player.x)/Sprite.Ratio/700;
							if (sfxPan < -1f) {
								sfxPan = -1f;
							}
							else if (sfxPan > 1f) {
								sfxPan = 1f;
							}
                            swosh.Play(sfxMult, 0, sfxPan);
						}
					}
				}
				if (counter > flameTime * 60)
				{
					state = 0;
					counter = 0;
				}
				break;
		}

		// Every instance decrements the shared limiter each frame, so with several flamers it
		// counts down faster than 20 frames.
		sfxLimiter--;
		counter++;
	}

	override
		internal void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
	{
		flamer.SetPos(x, y);
		flamer.BasicDrawAddPos(sb, -visibleLeft - flamer.Width/2, -visibleTop - flamer.Height/2);
	}

	public static void Load()
	{
		flamer = Sprite.CreateNew("tiles/flame", false);
		swosh = Util.LoadSfx("flamer_swosh");
	}
}

internal class Geyser : Environ
{
	static Sprite ball, ring;

	int state,
		counter,
		alphaCounter;

	Color color;

	float radius,
		  dr;

	static SoundEffect sfxGeyser;

	bool isFirst;
	static int sfxLimiter;

	override
		internal void Init(int xTile, int yTile, int episode, int interval, int timer, int type)
	{
		base.Init(xTile, yTile, episode, interval, timer, type);
		ball.SetPos(x, y);
		counter = 0;
		state = 0;
		dr = 0;

		isFirst = true;
		sfxLimiter = 0;
		// SetColor writes into the static sprites, which is why Draw sets the colour again before
		// every draw.
		SetColor(255);
	}

	void SetColor(int alpha)
	{
		switch (curEpisode)
		{
			case 1:
				color = Color.FromNonPremultiplied(0, 255, 128, alpha);
				break;
			case 2:
				color = Color.FromNonPremultiplied(0, 44, 61, alpha);
				break;
			case 3:
				color = Color.FromNonPremultiplied(128, 85, 0, alpha);
				break;
			default:
				color = Color.FromNonPremultiplied(255, 0, 0, alpha);
				break;
		}
		ball.SetColor(color);
		ring.SetColor(color);
	}

	void TestHitPlayer(Player player)
	{
		// Contact occurs when the centres are closer than the scaled radius plus hitRadius. It
		// costs 4 each frame, with knockback pointing away from the geyser.
		if ((float)Math.Sqrt(Math.Pow(x-player.x, 2) + Math.Pow(y-player.y, 2)) < radius*Sprite.Ratio + player.hitRadius*Sprite.Ratio) {
			player.Hit(4, false, (float)Math.Atan2(player.y-y, player.x-x));
		}
	}

	override
		internal void Update(LevelMgr level, Player player)
	{
		base.Update(level, player);

		switch (state)
		{
			case 0:
				int rest;
				if (isFirst) {
					rest = intervalTime * 60 + timeOffset * 30;
				}
				else {
					rest = intervalTime * 60;
				}
				if (counter > rest)
				{
					state = 1;
					counter = 0;
					radius = 0;
					alphaCounter = 128;
					dr = 0;

					isFirst = false;
					
					// Volume and pan are computed once, at eruption start. Volume drops to 0
					// beyond about 760 units, and pan reaches its ±1 clamp at 800.
					double dist = Math.Sqrt(Math.Pow(player.x-x, 2) + Math.Pow(player.y-y, 2))/Sprite.Ratio;
					if (dist == 0) {
						dist = 1;
					}

					float sfxMult = 1 - (float)dist / 800;
					if (sfxMult < 0.05f) {
						sfxMult = 0;
					}
					else if (sfxMult > 1f) {
						sfxMult = 1f;
					}

					float sfxPan = (x - player.x)/Sprite.Ratio/800;
					if (sfxPan < -1f) {
						sfxPan = -1f;
					}
					else if (sfxPan > 1f) {
						sfxPan = 1f;
					}

					if (level.IsWithinCloseDist(x, y, player) && sfxLimiter <= 0) {
						sfxLimiter = 20;

						sfxGeyser.Play(sfxMult, 0, sfxPan);
					}
				}
				// counter advances only while waiting; in state 1 it serves as a flag marking the
				// burst.
				counter++;
				break;
			case 1:
				if (alphaCounter < 253) {
					alphaCounter += 2;
				}

				// Growth accelerates by 0.01 each frame and reaches 64 after about 113 frames.
				// Resetting counter during growth makes the first frame past 64 trigger a single
				// burst at dr 6, which then decays by 0.1 down to a 0.2 floor.
				if (radius < 64) {
					dr += 0.01f;
					radius += dr;
					counter = 0;
				} else {
					if (counter == 0) {
						dr = 6;
						counter = 1;
					}

					if (dr > 0.2f) {
						dr -= 0.1f;
					}
					radius += dr;
				}

				if (radius > 200) {
					state = 2;
				}

				TestHitPlayer(player);

				break;
			case 2:
				// Alpha peaks at 254 and falls by 4 each frame. The ring hurts only while alpha is
				// above 128; at 40 or below the geyser returns to waiting.
				if (alphaCounter > 40) {
					alphaCounter -= 4;
				}
				else {
					state = 0;
					counter = 0;
					alphaCounter = 128;
				}
				if (alphaCounter > 128) {
					TestHitPlayer(player);
				}
				break;
		}

		sfxLimiter--;
	}

	override
		internal void Draw(SpriteBatch sb, int visibleLeft, int visibleTop)
	{
		if (state >= 1)
		{
			SetColor(alphaCounter);
			if (radius < 64) {
				ball.SetDisplaySize(radius * 2 *Sprite.Ratio, radius * 2*Sprite.Ratio);
				ball.SetPos(x-ball.Width/2, y-ball.Height/2);
				ball.BasicDrawAddPos(sb, -visibleLeft, -visibleTop);
			}
			else {
				// Past radius 64, the centre ball shrinks inversely with radius while the ring
				// keeps the full diameter. For example, radius 100 with Ratio 1 gives a ball 40
				// wide.
				ball.SetDisplaySize(4000*Sprite.Ratio/radius*Sprite.Ratio, 4000*Sprite.Ratio/radius*Sprite.Ratio);
				ball.SetPos(x-ball.Width/2, y-ball.Height/2);
				ball.BasicDrawAddPos(sb, -visibleLeft, -visibleTop);

				ring.SetDisplaySize(radius * 2 *Sprite.Ratio, radius * 2*Sprite.Ratio);
				ring.SetPos(x-ring.Width/2, y-ring.Height/2);
				ring.BasicDrawAddPos(sb, -visibleLeft, -visibleTop);
			}
		}
	}

	public static void Load()
	{
		ball = Sprite.CreateNew("tiles/geyser1", false);
		ring = Sprite.CreateNew("tiles/geyser2", false);
		sfxGeyser = Util.LoadSfx("geyser");
	}
}

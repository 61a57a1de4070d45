/*
 * Runs a wave-survival round as a state machine that Update advances once per call, with waveTimer
 * counting calls since the last state change. A round goes through a pause, the wave caption, the
 * wave number, spawning enemies at the spawners, a highlight fade, play until every enemy is dead,
 * and an end bonus, then pauses again. If the player dies, the state moves to PLAYER_DIED, where a
 * beaten high score is saved. Draw reads the same state and timer to animate the captions and
 * spawn markers, and it always draws the scores. Load must run first for the static sprites and
 * sounds, and GetMapTheme and AddSpawner set up the map before spawning reads the spawners list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

public class WaveMgr
{
	internal class Spawner
	{
		internal int xPos, yPos;
	}

	internal enum WaveState
	{
		WAVE_WAIT,
		WAVE_NEW,
		WAVE_TEXT,
		WAVE_NUMBER,
		WAVE_SPAWN,
		WAVE_SPAWN_FADE,
		PLAY,
		WAVE_END,
		PLAYER_DIED,
	};

	/// <summary>
	/// Counts Update calls since the last state change; each transition sets it to zero, and the
	/// last step of Update adds one.
	/// </summary>
	private int waveTimer;
	private int waveNum;
	private List<Spawner> spawners;
	/// <summary>
	/// Seeded with the current second of the clock, a value from 0 to 59.
	/// </summary>
	private Random rand;
	private WaveState waveState;

	private int currentMap;
	private int currentScore;
	private int hiScore;
	/// <summary>
	/// True when either endless tweak is on; it turns the score red and keeps the high score from
	/// being saved.
	/// </summary>
	private bool isCheat;
	private Color scoreColor;
	/// <summary>
	/// Counts crystals spawned this wave; it is capped at 20 and reset at each spawn.
	/// </summary>
	private int numCrystals;
	/// <summary>
	/// Alive count from the last check, so the drop since then can be scored as kills.
	/// </summary>
	private int numEnemies;

	private static Sprite hiSprite, waveSprite, highlightSprite;
	private static SoundEffect sfxLightning, sfxExit;
	public static int WAVES_EPISODE = 10;

	public WaveMgr()
	{
		waveNum = 0;
		waveTimer = 0;
		spawners = new List<Spawner>();
		rand = new Random(DateTime.Now.Second);
		waveState = WaveState.WAVE_WAIT;
	}

	public static void Load()
	{
		hiSprite = Sprite.CreateNew("ui/hi", false, 0);
		waveSprite = Sprite.CreateNew("ui/wave", false, 0);
		highlightSprite = Sprite.CreateNew("tiles/highlight192", false, 0);
		sfxLightning = Util.LoadSfx("lightning");
		sfxExit = Util.LoadSfx("gong");
	}

	/// <summary>
	/// Besides mapping a map number to a theme, this records the map, loads its high score and sets
	/// the cheat flag and score color. Maps 0–2 give 0, 3–4 give 10, 7 gives 11, 8 gives 3 and 9
	/// gives 1. Any other number, such as 5, gives WAVES_EPISODE - 1, which is 9.
	/// </summary>
	internal int GetMapTheme(int mapNum)
	{
		currentMap = mapNum;
		hiScore = DB.GetHighscore(0, currentMap);
		if (DB.TweakEndlessAmmo || DB.TweakEndlessHealth)
		{
			isCheat = true;
			scoreColor = Color.Red;
		}
		else
		{
			isCheat = false;
			scoreColor = Color.White;
		}

		if (mapNum <= 2)
			return 0;
		if (mapNum == 3 || mapNum == 4)
			return 10;
		if (mapNum == 7)
			return 11;
		if (mapNum == 8)
			return 3;
		if (mapNum == 9)
			return 1;
		return WAVES_EPISODE - 1;
	}

	/// <summary>
	/// Places a spawner two tiles from (i, j) toward the first floor neighbor found, checking i+1,
	/// then i-1, then j+1. If none of these is floor, it uses j-2 without checking. With floor at
	/// (i+1, j), the spawner sits at (i+2, j).
	/// </summary>
	internal void AddSpawner(int i, int j, LevelMgr levelMgr)
	{
		Spawner s = new Spawner();
		if (levelMgr.GetTile(i + 1, j).tile == LevelMgr.MapTileTile.FLOOR)
		{
			s.xPos = i + 2;
			s.yPos = j;
		}
		else if (levelMgr.GetTile(i - 1, j).tile == LevelMgr.MapTileTile.FLOOR)
		{
			s.xPos = i - 2;
			s.yPos = j;
		}
		else if (levelMgr.GetTile(i, j + 1).tile == LevelMgr.MapTileTile.FLOOR)
		{
			s.xPos = i;
			s.yPos = j + 2;
		}
		else
		{
			s.xPos = i;
			s.yPos = j - 2;
		}
		spawners.Add(s);
	}

	/// <summary>
	/// Counts only living Enemy instances, ignoring other characters in the list, and scores any
	/// drop since the last call. With numEnemies at 5 and 3 still alive, KillEnemy(2) adds 200
	/// points.
	/// </summary>
	private bool IsAllEnemiesDead(LevelMgr levelMgr)
	{
		int numAlive = 0;
		bool allDead = true;
		foreach (Character c in levelMgr.enemies)
		{
			if ((c is Enemy) && c.IsAlive)
			{
				numAlive++;
				allDead = false;
			}
		}

		if (numEnemies != numAlive)
		{
			KillEnemy(numEnemies - numAlive);
			numEnemies = numAlive;
		}

		return allDead;
	}

	private void ClearAllEnemies(LevelMgr levelMgr)
	{
		// Walks backward so that RemoveAt does not shift unvisited items past the index.
		for (int i = levelMgr.enemies.Count - 1; i >= 0; i--)
		{
			if (levelMgr.enemies[i] is Enemy)
				levelMgr.enemies.RemoveAt(i);
		}
	}

	internal void TakeCrystal()
	{
		// The bonus grows with the wave: on wave 4 a crystal is worth 50 + 8 = 58 points.
		currentScore += 50 + waveNum * 2;
	}

	internal void KillEnemy(int num)
	{
		currentScore += num * 100;
	}

	internal void Update(LevelMgr levelMgr, Player player)
	{
		switch (waveState)
		{
			case WaveState.WAVE_WAIT:
				if (waveTimer > 90)
				{
					waveState = WaveState.WAVE_NEW;
					waveTimer = 0;
				}
				break;
			// This state lasts one call, so the first wave shown is 1.
			case WaveState.WAVE_NEW:
				waveNum++;
				waveState = WaveState.WAVE_TEXT;
				waveTimer = 0;
				break;
			case WaveState.WAVE_TEXT:
				if (waveTimer > 60)
				{
					waveState = WaveState.WAVE_NUMBER;
					waveTimer = 0;
				}
				break;
			case WaveState.WAVE_NUMBER:
				if (waveTimer > 60)
				{
					waveState = WaveState.WAVE_SPAWN;
					waveTimer = 0;
				}
				break;
			case WaveState.WAVE_SPAWN:
				// One enemy per spawner plus one for every two waves: 4 spawners on wave 5 give 4
				// + 2 = 6.
				int enemiesToSpawn = spawners.Count + waveNum / 2;
				int spawnerIndex = 0;
				numCrystals = 0;
				// Leftover enemies are removed and numEnemies is set to the new count, so
				// IsAllEnemiesDead scores only kills from this wave.
				ClearAllEnemies(levelMgr);
				sfxLightning.Play();
				numEnemies = enemiesToSpawn;

				// Strongest type index for this wave, rising one step every three waves.
				int pickBase = waveNum / 3;
				if (pickBase > 7)
					pickBase = 7;

				for (int i = 0; i < enemiesToSpawn; i++)
				{
					// Enemies share each type step, at least one per step, so later enemies get
					// weaker types. Wave 9 with 4 spawners spawns 8 enemies; enemiesPerPick is 1
					// and pickBase is 3, so the picks run 3, 2, 1, 0, then 0 for the rest.
					float enemiesPerPick = enemiesToSpawn / 8f;
					if (enemiesPerPick < 1)
						enemiesPerPick = 1;
					int pick = (int)(pickBase - i / enemiesPerPick);
					if (pick < 0)
						pick = 0;
					else if (pick > 7)
						pick = 7;

					Enemy e;
					switch (pick)
					{
						case 0: e = new AmoebaRed(); break;
						case 1: e = new Follower(); break;
						case 2: e = new Furball(); break;
						case 3: e = new Frog(); break;
						case 4: e = new FollowerRed(); break;
						case 5: e = new Demon(); break;
						case 6: e = new FrogRed(); break;
						default: e = new DemonOrange(); break;
					}
					e.Init(spawners[spawnerIndex].xPos, spawners[spawnerIndex].yPos);
					levelMgr.enemies.Add(e);
					// Spawners are used in turn, wrapping back to the first after the last.
					spawnerIndex++;
					if (spawnerIndex > spawners.Count - 1)
						spawnerIndex = 0;
				}
				waveState = WaveState.WAVE_SPAWN_FADE;
				waveTimer = 0;
				break;
			case WaveState.WAVE_SPAWN_FADE:
				if (waveTimer > 60)
				{
					waveState = WaveState.PLAY;
					waveTimer = 0;
				}
				break;
			case WaveState.PLAY:
				// Setting the timer to zero here also keeps the pickup roll below from running in
				// this call.
				if (IsAllEnemiesDead(levelMgr))
				{
					waveState = WaveState.WAVE_END;
					waveTimer = 0;
				}

				// Every 40 calls, one roll from 0 to 19 drives all pickups. Health spawns when the
				// player is below 80 health and the roll is under (100 - health) / 10, so at 30
				// health 7 of 20 rolls succeed. A crystal is counted only when SpawnCrystal
				// reports success.
				if (waveTimer >= 40)
				{
					int rnd = rand.Next(0, 20);
					if (player.health < 80 && rnd < (100 - player.health) / 10)
						levelMgr.SpawnHealth();
					if (rnd < 3 && numCrystals < 20 && levelMgr.SpawnCrystal(80))
						numCrystals++;

					// Rolls 0–2 offer pistol ammo, 3–5 shotgun, 6–8 rifle, and 9 a frag if any
					// thrown type can be taken; 10–19 give nothing. No ammo spawns if the player
					// can't take it.
					if (rnd < 3)
					{
						if (player.CanTakeAmmo(AmmoType.AmmoPistol))
							levelMgr.SpawnAmmo(AmmoType.AmmoPistol);
					}
					else if (rnd < 6)
					{
						if (player.CanTakeAmmo(AmmoType.AmmoShotgun))
							levelMgr.SpawnAmmo(AmmoType.AmmoShotgun);
					}
					else if (rnd < 9)
					{
						if (player.CanTakeAmmo(AmmoType.AmmoRifle))
							levelMgr.SpawnAmmo(AmmoType.AmmoRifle);
					}
					else if (rnd < 10)
					{
						if (player.CanTakeAmmo(AmmoType.AmmoFrag) || player.CanTakeAmmo(AmmoType.AmmoDynamite) || player.CanTakeAmmo(AmmoType.AmmoMine))
							levelMgr.SpawnAmmo(AmmoType.AmmoFrag);
					}

					waveTimer = 0;

					// Death is checked only on these 40-call ticks.
					if (!player.IsAlive)
						waveState = WaveState.PLAYER_DIED;
				}
				break;
			case WaveState.WAVE_END:
				if (!player.IsAlive)
					waveState = WaveState.PLAYER_DIED;

				if (waveTimer > 90)
				{
					// Wave bonus; for example, 1500 points after wave 3.
					currentScore += waveNum * 500;
					waveState = WaveState.WAVE_WAIT;
					waveTimer = 0;
					sfxExit.Play();
				}
				break;
			case WaveState.PLAYER_DIED:
				// The state never leaves PLAYER_DIED; after 40 calls the score is written if it
				// beats the loaded high score and no cheat is on.
				if (waveTimer > 40 && currentScore > hiScore && !isCheat)
					DB.SetHighscore(0, currentMap, currentScore);
				break;
		}

		// Runs after the switch, so a timer set to zero in a transition reads 1 on the next call.
		waveTimer++;
	}

	internal void Draw(SpriteBatch sb, int width, int height, float tileWidthMulRatio, int viewLeft, int viewTop)
	{
		switch (waveState)
		{
			case WaveState.WAVE_TEXT:
				// The caption scales with the timer, reaching its original size at 20 and three
				// times that at 60, and stays centered on screen.
				waveSprite.SetDisplaySize((int)(waveSprite.OrigWidth * (float)waveTimer / 20), (int)(waveSprite.OrigHeight * (float)waveTimer / 20));
				waveSprite.BasicDrawPos(sb, width / 2 - waveSprite.Width / 2, height / 2 - waveSprite.Height / 2);
				break;
			case WaveState.WAVE_NUMBER:
				Numbers.DrawHires(sb, width / 2, height / 2, waveNum, Color.White, waveTimer / 20f, true);
				break;
			case WaveState.WAVE_SPAWN:
			case WaveState.WAVE_SPAWN_FADE:
				// Alpha falls by 4 per call, from 255 to 11 at a timer of 61, while the marker
				// shrinks by one pixel per call from ten tiles wide.
				Color highlightColor = Color.FromNonPremultiplied(255, 255, 255, 255 - (4 * waveTimer));
				highlightSprite.SetDisplaySize((int)(tileWidthMulRatio * 10 - waveTimer), (int)(tileWidthMulRatio * 10 - waveTimer));
				highlightSprite.SetColor(highlightColor);
				// Each marker is centered on its spawner's tile and moved into screen space by
				// subtracting the view offset.
				foreach (Spawner s in spawners)
					highlightSprite.BasicDrawPos(sb, s.xPos * tileWidthMulRatio + tileWidthMulRatio / 2 - highlightSprite.Width / 2 - viewLeft, s.yPos * tileWidthMulRatio + tileWidthMulRatio / 2 - highlightSprite.Height / 2 - viewTop);
				break;
		}

		// Scores are drawn in every state: the hi label and high score to the left of center, and
		// the current score from center in scoreColor.
		hiSprite.Draw(sb, width/2 - Numbers.Width * 10 - hiSprite.Width, tileWidthMulRatio / 4 + hiSprite.Height / 2, 0);
		Numbers.Draw(sb, width/2 - Numbers.Width * 10, tileWidthMulRatio/4, hiScore, Color.White);
		Numbers.Draw(sb, width/2, tileWidthMulRatio/4, currentScore, scoreColor);
	}
}

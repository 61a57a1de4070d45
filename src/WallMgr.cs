/*
 * Runs the endless wall mode as a three-state machine advanced by each Update call. It waits, then
 * spawns random enemies, fly swarms and pickups at registered spawners, with a spawn interval that
 * shrinks slowly with time, and saves a highscore after the player dies. Score comes from kills,
 * crystals and survival time, and is drawn beside the stored highscore for the current map.
 * GetMapTheme must run first, because it loads the highscore and the cheat flag. AddSpawner must
 * have added at least one spawner before PLAY spawns, since spawn points are indexed at random
 * from that list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public class WallMgr
{
	/// <summary>
	/// WALL_EPISODE minus one, which is 12, is the theme GetMapTheme returns for maps below 4.
	/// </summary>
	public static int WALL_EPISODE = 13;
    /// <summary>
    /// Spawning stops at this list size, and dead enemies start being cleared at 20 below it (above
    /// 80).
    /// </summary>
    public static int WALL_MAX_NUM_ENEMIES = 100;

	enum WallState
	{
		WALL_WAIT,
		PLAY,
		PLAYER_DIED
	};

	internal class Spawner
	{
		internal int xPos;
		internal int yPos;
	}

	/// <summary>
	/// Counts Update calls since the last reset. It is reset only when leaving WALL_WAIT, so it
	/// keeps counting into PLAYER_DIED.
	/// </summary>
	int wallTimer;

	Random rand;
	
	WallState wallState;

	int numEnemies;

	List<Spawner> spawners;

	int wallEnemySpawnInterval;

	int lastSpawn;

	/// <summary>
	/// Decremented on every PLAY update. A new swarm is considered only when a spawn step occurs
	/// and the counter has reached zero or less.
	/// </summary>
	int flyCounter;

	int currentMap;
	int currentScore;
	int hiScore;

	bool isCheat;
	Color scoreColor;

	static Sprite hiSprite;

	/// <summary>
	/// The leader of the latest swarm; another swarm waits until this fly is resting.
	/// </summary>
	Fly leaderFly;

	public WallMgr()
	{
		wallTimer = 0;
		spawners = new List<Spawner>();
		rand = new Random(System.DateTime.Now.Second);
		wallState = WallState.WALL_WAIT;
	}

	public static void Load()
    {
		hiSprite = Sprite.CreateNew("ui/hi");
    }

	internal int GetMapTheme(int mapNum)
	{
		currentMap = mapNum;
		hiScore = DB.GetHighscore(1, currentMap);

		// Either endless-ammo or endless-health tweak turns the score red and blocks highscore
		// saving.
		if(DB.TweakEndlessAmmo || DB.TweakEndlessHealth)
        {
			isCheat = true;
			scoreColor = Color.Red;
        }
        else
        {
			isCheat = false;
			scoreColor = Color.White;
		}

		// Themes are from 1, but tilemaps are 0 based
		if (mapNum >= 4 && mapNum <= 6)
		{
			return 13;
		}
		else if (mapNum >= 7)
		{
			return 9;
		}
		return WALL_EPISODE - 1;
	}

	internal void AddSpawner(int i, int j, LevelMgr levelMgr)
	{
		Spawner spawner = new Spawner();
		spawner.xPos = i;
		// The spawner's y is stored as j minus 2.
		spawner.yPos = j - 2;
		spawners.Add(spawner);
	}

	/// <summary>
	/// Scores the net drop in live Enemy entries since the last check. For example, 10 live before
	/// and 8 now adds 2 times 50, so 100 points.
	/// </summary>
	void ScoreKilledEnemies(LevelMgr levelMgr)
	{
		int numEnemiesInList = 0;

		foreach (var e in levelMgr.enemies)
		{
			if (e is Enemy && e.IsAlive)
			{
				numEnemiesInList++;
			}
		}
		if (numEnemies > numEnemiesInList)
		{
			KillEnemy(numEnemies - numEnemiesInList);
		}

		numEnemies = numEnemiesInList;
	}

	void ClearSomeDeadEnemies(LevelMgr levelMgr)
	{
		int cleared = 0;
		// Runs once the list exceeds 80 entries. It walks from the end and removes dead Enemy
		// entries, stopping after the sixth removal.
		if (levelMgr.enemies.Count > WALL_MAX_NUM_ENEMIES - 20)
		{
			// Clear some dead enemies
			for (int i = levelMgr.enemies.Count - 1; i >= 0; i--)
			{
				if (!(levelMgr.enemies[i] is Enemy))
				{
					continue;
				}
				if (!levelMgr.enemies[i].IsAlive)
				{
					levelMgr.enemies.RemoveAt(i);
					cleared++;
					if (cleared > 5)
					{
						break;
					}
				}
			}
		}
	}

	void ClearAnyFlies(LevelMgr levelMgr)
	{
		// Removes every Fly from the list, so each new swarm replaces the old one.
		for (int i = levelMgr.enemies.Count - 1; i >= 0; i--)
		{
			if (!(levelMgr.enemies[i] is Enemy) ||
				!(levelMgr.enemies[i] is Fly))
			{
				continue;
			}
			levelMgr.enemies.RemoveAt(i);
        }
	}

	internal void TakeCrystal()
    {
		currentScore += 100;
    }

	internal void KillEnemy(int num)
    {
		currentScore += num * 50;
	}

	internal void Update(LevelMgr levelMgr, Player player)
	{
		switch (wallState)
		{
			case WallState.WALL_WAIT:
				// Play starts after 91 waiting updates, with the spawn and fly timers reset.
				if (wallTimer > 90)
				{
					wallState = WallState.PLAY;
					wallTimer = 0;
					lastSpawn = 0;
					flyCounter = 400;
					leaderFly = null;
				}
				break;

			case WallState.PLAY:

				// Kill scoring and cleanup run every 13 updates, not on every call.
				if (wallTimer % 13 == 0)
				{
					ScoreKilledEnemies(levelMgr);
					ClearSomeDeadEnemies(levelMgr);
				}

				// Spawn enemies relative to the time played
				float f = (1500f) / (float)Math.Log(80 + wallTimer / 100);
				// The integer division makes the interval step every 100 updates. At wallTimer 0,
				// 1500/ln(80) ≈ 342; at 2000, 1500/ln(100) ≈ 325.
				wallEnemySpawnInterval = (int)f;
				if (wallTimer - lastSpawn > wallEnemySpawnInterval)
				{
					lastSpawn = wallTimer;
					if (levelMgr.enemies.Count < WALL_MAX_NUM_ENEMIES)
					{
						// From 60 values: 25 AmoebaRed, 12 Follower, 10 Frog, 6 FollowerRed, 4
						// FrogRed and 3 Demon.
						int type = rand.Next(0, 60);

						Enemy newEnemy;
						if (type < 25)
						{
							// normal
							newEnemy = new AmoebaRed();
						}
						else if (type < 37)
						{
							newEnemy = new Follower();
						}
						else if (type < 47)
						{
							newEnemy = new Frog();
						}
						else if (type < 53)
						{
							newEnemy = new FollowerRed();
						}
						else if(type < 57)
                        {
							newEnemy = new FrogRed();
                        }
						else
                        {
							newEnemy = new Demon();
                        }

						int spawnIndex = rand.Next(0, spawners.Count);
						newEnemy.Init(spawners[spawnIndex].xPos, spawners[spawnIndex].yPos);
						newEnemy.angle = MathHelper.Pi / 2f;

						// Walk speed grows with the same log term: ln(80)/10 ≈ 0.44 at the start.
						float wallSpeed = (float)Math.Log(80 + wallTimer / 100) / 10f;
						if (wallSpeed < 0.2f)
						{
							wallSpeed = 0.2f;
						}
						newEnemy.SetWall(wallSpeed);

						levelMgr.enemies.Add(newEnemy);
					}

					if (flyCounter <= 0)
					{
						// A new swarm spawns only if no leader exists or the current leader is
						// resting; any old flies are cleared first.
						if (leaderFly == null || leaderFly.IsResting)
						{
							ClearAnyFlies(levelMgr);
							// The next swarm waits 2000 updates plus twice the current spawn
							// interval.
							flyCounter = 2000 + (wallEnemySpawnInterval * 2);

							// Next's upper bound is exclusive, so a swarm holds 3 to 6 flies.
							int numFlees = rand.Next(3, 7);
							int spawnIndex = rand.Next(0, spawners.Count);
							for (int i = 0; i < numFlees; i++)
							{
								var newFly = new Fly();
								// All flies share one spawner, stacked one unit apart in y; the
								// first fly is the leader.
								newFly.Init(spawners[spawnIndex].xPos, spawners[spawnIndex].yPos - i, FlyType.Top, i == 0, rand.Next(0, 5));
								if (newFly.IsLeader)
								{
									leaderFly = newFly;
								}

								levelMgr.enemies.Add(newFly);
							}
						}
					}
				}

				flyCounter--;

				// Pickups, survival score and the death check run every 30 updates.
				if (wallTimer % 30 == 0)
				{
					int itemNum = rand.Next(0, 20);

					// Health can spawn only below 80 health. At 50 health, healthK is 5, so 5 of
					// the 20 itemNum values spawn it.
					int healthK = (100 - player.health) / 10;
					if (player.health < 80 && itemNum < healthK)
					{
						levelMgr.SpawnHealth();
					}
					// The crystal check is independent of the ammo chain, so itemNum 0 or 1 yields
					// a crystal and pistol ammo together.
					if (itemNum < 2)
					{
						levelMgr.SpawnCrystal(40);
					}
					// itemNum 0–3 gives pistol ammo, 4–7 shotgun, 8–11 rifle and 12–15 frag, while
					// 16–19 gives none; each spawns only if the player can take that ammo.
					if (itemNum < 4)
					{
						if (player.CanTakeAmmo(AmmoType.AmmoPistol))
						{
							levelMgr.SpawnAmmo(AmmoType.AmmoPistol);
						}
					}
					else if (itemNum < 8)
					{
						if (player.CanTakeAmmo(AmmoType.AmmoShotgun))
						{
							levelMgr.SpawnAmmo(AmmoType.AmmoShotgun);
						}
					}
					else if (itemNum < 12)
					{
						if (player.CanTakeAmmo(AmmoType.AmmoRifle))
						{
							levelMgr.SpawnAmmo(AmmoType.AmmoRifle);
						}
					}
					else if (itemNum < 16)
					{
						// Frag ammo spawns if any of the frag, dynamite or mine ammo can still be
						// taken.
						if (player.CanTakeAmmo(AmmoType.AmmoFrag) || player.CanTakeAmmo(AmmoType.AmmoDynamite) || player.CanTakeAmmo(AmmoType.AmmoMine))
						{
							levelMgr.SpawnAmmo(AmmoType.AmmoFrag);
						}
					}

					if (player.IsAlive)
					{
						currentScore += 1;
					}
					else
					{
						wallState = WallState.PLAYER_DIED;
                    }
				}

				break;

			case WallState.PLAYER_DIED: 
				// Saving needs wallTimer above 40, a score above the loaded highscore and no cheat
				// tweak active.
				if(wallTimer > 40 && currentScore > hiScore && !isCheat)
                {
					DB.SetHighscore(1, currentMap, currentScore);
				}
				break;
		}

		wallTimer++;
	}

	internal void Draw(SpriteBatch sb, int width, int height, float tileWidthMulRatio, int viewLeft, int viewTop)
	{
		// The "hi" sprite is drawn just left of the highscore digits, which start ten digit widths
		// left of centre; the current score starts at the centre.
		hiSprite.Draw(sb, (width / 2) - (Numbers.Width * 10) - hiSprite.Width, (tileWidthMulRatio / 4) + hiSprite.Height/2, 0);
		Numbers.Draw(sb, (width / 2) - (Numbers.Width * 10), tileWidthMulRatio / 4, hiScore, Color.White);

		Numbers.Draw(sb, width / 2, tileWidthMulRatio / 4, currentScore, scoreColor);
	}

	internal void GameOver()
	{
		// Ends play from outside Update; the highscore check then runs on later Update calls.
		wallState = WallState.PLAYER_DIED;
	}
}

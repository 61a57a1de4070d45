/*
 * Runs the shared game as a state machine over menu, level start and level play. LoadContent is
 * called once, and Update and Draw are then called each frame with tap, move and shoot input.
 * Update reads and advances gameState and sends taps, in order, to the pause button, the pause
 * menu, the tutorial, the menu or weapon selector, and then player movement. Draw renders what the
 * current state shows. The constructor creates Menu, LevelMgr, Player, Shots and Tutorial once,
 * and every level reuses them. LoadContent must come before the first Update because it creates
 * the sprites and loads each of these objects.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Game_Shared
{
	public class Game1
	{
		/// <summary>
		/// Songs theme0 to theme8 are loaded, and the level index modulo this count picks the
		/// track, so level 11 plays theme2.
		/// </summary>
		const int NUM_THEMES = 9;

		/// <summary>
		/// Order matters: LEVEL_START is advanced to LEVEL with gameState++.
		/// </summary>
		internal enum GameState
		{
			MENU_START,
			MENU,
			LEVEL_START,
			LEVEL,
		}

		Sprite menuStack;
		Sprite gameOver;

		int screenWidth;
		int screenHeight;
		float ratio;

		GameState gameState;
		/// <summary>
		/// Counts frames spent in LEVEL_START; the level is built when it reaches 40.
		/// </summary>
		int gameSubState;
		int gameCurrentLevel;
		int gameCurrentEpisode;

		Song[] themes;

		public Player player;
		Menu menu;
		LevelMgr levelMgr;

		Shots shots;

		Tutorial tutorial;

		/// <summary>
		/// Shared by the menu and level states; while it is set, the pause overlay is drawn and
		/// most updates are skipped.
		/// </summary>
		bool isLevelPaused;

		GraphicsDevice gd;

		internal bool shouldPlayMusic;

		public float GetRatio()
		{
			return ratio;
		}

		public bool IsInGame()
		{
			return gameState == GameState.LEVEL && !isLevelPaused;
		}

		public bool IsInMainMenu()
		{
			return gameState == GameState.MENU && menu.menuState == Menu.MenuState.MAIN_MENU;
		}

		public bool CanVibrate { get; internal set; }
		public bool ShouldCheckLicenses { get; internal set; }

		/// <summary>
		/// Starting in MENU_START makes the first Update set up the menu instead of handling input.
		/// </summary>
		public Game1()
		{
			gameState = GameState.MENU_START;
			gameCurrentEpisode = 0;
			gameCurrentLevel = 0;

			menu = new Menu();
			levelMgr = new LevelMgr();
			shots = new Shots();
			player = new Player();
			tutorial = new Tutorial();
		}

		public void LoadContent(GraphicsDevice gd, ContentManager content)
		{
			themes = new Song[NUM_THEMES];

			for (int i = 0; i < NUM_THEMES; i++)
			{
				themes[i] = Util.LoadSong("theme" + i);
			}

			screenWidth = Util.GetScreenWidth();
			screenHeight = Util.GetScreenHeight();
			// The ratio from a 720-pixel reference height is adjusted so that 64 * ratio is a
			// whole even number. For a height of 800: 1.111 * 64 = 71.1, which rounds to 71, is
			// bumped to 72, and gives a final ratio of 1.125.
			ratio = screenHeight / 720.0f;

			float baseSize = 64.0f;
			float unscaledSize = (float)Math.Round(baseSize * ratio);
			// round to even
			if ((int)unscaledSize % 2 != 0)
			{
				unscaledSize++;
			}

			// Set the actual ratio
			ratio = unscaledSize / baseSize;
			// Sprite.Setup must get the final ratio before any Sprite.CreateNew call below.
			Sprite.Setup(content,ratio, baseSize);

			menuStack = Sprite.CreateNew("ui/menu_stack");
			menuStack.SetPos(menuStack.Width / 2, menuStack.Height / 2);
			// The tap area starts at the origin and is twice the sprite's width and height, so
			// touches near the corner also hit the pause button.
			menuStack.SetCheckRect(new Rectangle(0, 0, menuStack.Width * 2, menuStack.Height * 2));

			gameOver = Sprite.CreateNew("ui/gameover");
			gameOver.SetPos((screenWidth / 2) - (gameOver.Width / 2), (screenHeight / 2) - (gameOver.Height / 2));

			Licenses.Init();
			DB.Init();

			// The tuple holds the music, sound-effect and vibration settings; sound effects are
			// switched only through the master volume, 1 or 0.
			ValueTuple<bool, bool, bool> sfx = DB.GetSfx();
			shouldPlayMusic = sfx.Item1;
			if (sfx.Item2)
			{
				SoundEffect.MasterVolume = 1.0f;
			}
			else
			{
				SoundEffect.MasterVolume = 0.0f;
			}
			CanVibrate = sfx.Item3;

			Numbers.Load(ratio);

			player.Load(screenWidth, screenHeight, ratio);

			levelMgr.Load(content, screenWidth, screenHeight, ratio,gd);
			menu.Load(screenWidth, screenHeight, ratio);
			shots.Load(ratio);

			tutorial.Load(content, screenWidth, screenHeight, ratio);

			// Kept for LevelMgr.InitLevel when a level is built.
			this.gd = gd;
		}

		public void Update(GameTime gameTime, TapInfo tapInfoLeft, TapInfo tapInfoRight, MoveInfo moveInfo, ShootInfo shootInfo)
		{
			bool isPauseTap = false;
			bool isWeaponTap = false;

			// MENU_START lasts a single frame: it sets up the menu and tutorial, moves to MENU and
			// ignores that frame's input.
			if (gameState == GameState.MENU_START)
			{
				menu.Start(levelMgr);
				tutorial.InitMenu(menu);
				gameState = GameState.MENU;

				return;
			}

			TapInfo useTapInfo = new TapInfo();

			// For menu navigation a left tap takes priority over a right one; when neither taps, a
			// zeroed non-tap is passed on.
			if (gameState == GameState.MENU)
			{
				if (tapInfoLeft.isTap)
				{
					useTapInfo.isTap = true;
					useTapInfo.position = tapInfoLeft.position;
				}
				else if (tapInfoRight.isTap)
				{
					useTapInfo.isTap = true;
					useTapInfo.position = tapInfoRight.position;
				}
				else
				{
					useTapInfo.isTap = false;
					useTapInfo.position.X = 0;
					useTapInfo.position.Y = 0;
				}

				// The pause button and pause menu here read only the left tap, and CheckPauseMenu
				// gets false for the menu context.
				if (tapInfoLeft.isTap)
				{
					if (menuStack.IsTap(tapInfoLeft.position))
					{
						if (!isLevelPaused)
						{
							isLevelPaused = true;
							menu.ShowPauseMenu();
						}
						else
						{
							isLevelPaused = false;
						}
					}
					else if (isLevelPaused)
					{
						int res = menu.CheckPauseMenu(tapInfoLeft.position.X, tapInfoLeft.position.Y, false);
						if (res == Menu.PAUSE_RESUME)
						{
							isLevelPaused = false;
						}
						else if (res == Menu.PAUSE_MUSIC_ON)
						{
							shouldPlayMusic = true;
							menu.PlayMusic();
						}
						else if (res == Menu.PAUSE_MUSIC_OFF)
						{
							shouldPlayMusic = false;
							menu.StopMusic();
						}
						else if (res == Menu.PAUSE_VIBRATE_ON)
						{
							CanVibrate = true;
						}
						else if (res == Menu.PAUSE_VIBRATE_OFF)
						{
							CanVibrate = false;
						}
					}
				}

				if (!isLevelPaused)
				{
					// Disables the ui taps if there's a tutorial showing
					if (tutorial.Update(levelMgr, tapInfoLeft, tapInfoRight))
					{
						useTapInfo.isTap = false;
						useTapInfo.position.X = 0;
						useTapInfo.position.Y = 0;
					}

					ValueTuple<int, int> res = menu.Update(useTapInfo, levelMgr);
					// A non-negative first item chooses an episode and level. Values below -1
					// carry a main-menu action code in the second item, and -1 means nothing
					// happened.
					if (res.Item1 >= 0)
					{
						gameCurrentEpisode = res.Item1;
						gameCurrentLevel = res.Item2;

						//set up a new game
						gameState = GameState.LEVEL_START;

						MediaPlayer.Stop();
						gameSubState = 0;
					}
					else if (res.Item1 < -1)
					{
						if (res.Item2 == Menu.MAIN_MENU_FACEBOOK)
						{
							//user clicked on licences
							ShouldCheckLicenses = true;
						}
						else if (res.Item2 == Menu.MAIN_MENU_RESET)
						{
							tutorial.InitMenu(menu);
						}
					}
				}
			}
			else if (gameState == GameState.LEVEL_START)
			{
				if (gameSubState == 0)
				{
					shootInfo.isShoot = shootInfo.isAim = false;
				}

				// For 40 frames only the level-start screen is drawn; on the 40th the level is
				// built. A failure to play music is ignored so the level still starts.
				if (gameSubState == 40)
				{
					shootInfo.isShoot = shootInfo.isAim = false;

					try
					{
						if (shouldPlayMusic)
						{
							MediaPlayer.Play(themes[gameCurrentLevel % NUM_THEMES]);
							MediaPlayer.Volume = 0.5f;
							MediaPlayer.IsRepeating = true;
						}
					}
					catch (Exception)
					{

					}

					shots.Clear();
					// InitLevel returns the spawn point, and the player is reset before being
					// placed there.
					ValueTuple<float, float> playerPos = levelMgr.InitLevel(gameCurrentEpisode, gameCurrentLevel, player, gd);
					player.Init();
					player.SetPos(playerPos.Item1, playerPos.Item2, false);
					tutorial.InitLevel(gameCurrentEpisode, gameCurrentLevel);
					isLevelPaused = false;
					// Relies on the enum order to move from LEVEL_START to LEVEL.
					gameState++;
				}
				gameSubState++;
			}
			else if (gameState == GameState.LEVEL)
			{
				if (tapInfoLeft.isTap)
				{
					if (menuStack.IsTap(tapInfoLeft.position))
					{
						if (!isLevelPaused)
						{
							isLevelPaused = true;
							menu.ShowPauseMenu();
						}
						else
						{
							isLevelPaused = false;
						}
						// Marks the tap as used by pause, so it does not also aim or shoot this
						// frame.
						isPauseTap = true;
					}
					else if (isLevelPaused)
					{
						int res = menu.CheckPauseMenu(tapInfoLeft.position.X, tapInfoLeft.position.Y, true);
						if (res == Menu.PAUSE_RESUME)
						{
							isLevelPaused = false;
							isPauseTap = true;
						}
						else if (res == Menu.PAUSE_MUSIC_ON)
						{
							shouldPlayMusic = true;

							MediaPlayer.Play(themes[gameCurrentLevel % NUM_THEMES]);
							MediaPlayer.Volume = 0.5f;
							MediaPlayer.IsRepeating = true;
						}
						else if (res == Menu.PAUSE_MUSIC_OFF)
						{
							shouldPlayMusic = false;
							// need to mute actual instance as well
							MediaPlayer.Stop();
						}
						else if (res == Menu.PAUSE_VIBRATE_ON)
						{
							CanVibrate = true;
						}
						else if (res == Menu.PAUSE_VIBRATE_OFF)
						{
							CanVibrate = false;
						}
						else if (res == Menu.PAUSE_QUIT)
						{
							// Quitting frees the level and returns at once, skipping the rest of
							// this frame's update.
							levelMgr.Cleanup();
							gameState = GameState.MENU_START;
							isLevelPaused = false;

							return;
						}
					}
				}

				// The tutorial is updated even while paused; its result only blocks gameplay
				// input.
				bool tutorialTap = tutorial.Update(levelMgr, tapInfoLeft, tapInfoRight);

				if (!isLevelPaused && !tutorialTap)
				{
					// The right touch position is checked even without a new tap, because IsTap
					// also tracks whether the last touch was on the selector.
					isWeaponTap = player.weaponManager.IsTap(tapInfoRight.position);
					if (isWeaponTap && tapInfoRight.isTap)
					{
						player.IsWeaponManagerUpdated(tapInfoRight.position);
					}

					if (player.IsAlive)
					{
						if (moveInfo.isMove)
						{
							// The direction comes from atan2, and the speed from the larger of the
							// two stick axes. For dx 0.6 and dy 0.8, moveRatio is 0.8, so
							// player.dx becomes 0.48 * walk speed * ratio.
							double dir = Math.Atan2(moveInfo.dy, moveInfo.dx);
							float moveRatio;
							if( Math.Abs(moveInfo.dy) > Math.Abs(moveInfo.dx))
							{
								moveRatio = Math.Abs(moveInfo.dy);
							}
							else
							{
								moveRatio = Math.Abs(moveInfo.dx);
							}

							player.dx = (float)(Math.Cos(dir) * moveRatio * DB.GearWalkSpeed * ratio);
							player.dy = (float)(Math.Sin(dir) * moveRatio * DB.GearWalkSpeed * ratio);
							
							if (shootInfo.isAim)
							{
								player.dx *= DB.GearAimWalkSpeed;
								player.dy *= DB.GearAimWalkSpeed;
							}

							// Each axis is checked and applied on its own, so a blocked X step
							// does not cancel the Y step.
							if (levelMgr.IsAllowedX(player, player.dx))
							{
								player.AddX(player.dx);
							}
							if (levelMgr.IsAllowedY(player, player.dy))
							{
								player.AddY(player.dy);
							}

							levelMgr.PlayerUpdate(player);

							// Reaching the exit switches to MENU_START and stops the music, but
							// the rest of this frame still runs.
							if(levelMgr.IsExit())
							{
								gameState = GameState.MENU_START;
								gameSubState = 0;

								MediaPlayer.Stop();
							}

							// Facing follows movement only when not aiming; while aiming, the aim
							// direction sets the angle below.
							if (!shootInfo.isAim)
							{
								levelMgr.TrySetPlayerAngle(player, player.dx, player.dy);
							}
						}
						else
						{
							// Without movement input the velocity is zeroed before
							// LevelMgr.AdjustFixed is called.
							player.dx = player.dy = 0.0f;
							levelMgr.AdjustFixed(player);
						}

						player.Update(levelMgr);

						// A tap used to open the weapon selector or to pause must not also aim or
						// fire.
						if (!isWeaponTap && !isPauseTap)
						{
							if (shootInfo.isAim)
							{
								levelMgr.TrySetPlayerAngle(player, shootInfo.dx, shootInfo.dy);
							}
							if (shootInfo.isShoot && player.CanShoot())
							{
								player.Shoot(shots);
							}
						}
					}
					else
					{
						player.Update(levelMgr);

						// After death, once the game-over condition holds, any tap frees the level
						// and returns to the menu.
						if (player.IsOneTapExit || levelMgr.IsWallGameOver())
						{
							if (tapInfoLeft.isTap || tapInfoRight.isTap)
							{
								levelMgr.Cleanup();
								gameState = GameState.MENU_START;
								isLevelPaused = false;
							}
						}
					}

					// Weapons, shots and the level keep updating on every unpaused frame, whether
					// the player is alive or not.
					player.weaponManager.Update(levelMgr);
					shots.Update(levelMgr);
					levelMgr.Update(player);
				}
			}
		}

		/// <summary>
		/// MENU_START draws nothing and LEVEL_START draws only the level-start screen. The final
		/// branch is LEVEL, where the pause overlay is drawn last so it lies on top.
		/// </summary>
		public void Draw(GameTime gameTime, SpriteBatch sb)
		{
			if (gameState == GameState.MENU_START)
			{
				return;
			}
			else if (gameState == GameState.MENU)
			{
				menu.DrawMenu(sb, levelMgr);
				tutorial.DrawMenu(sb, menu);
				menuStack.BasicDraw(sb);
				if (isLevelPaused)
				{
					menu.DrawPause(sb, false);
				}
			}
			else if (gameState == GameState.LEVEL_START)
			{
				menu.DrawLevelStart(sb, gameCurrentLevel); 
				return;
			}
			else 
			{
				levelMgr.Draw(sb, player,shots);
				player.DrawHUD(sb);
				tutorial.Draw(sb);
				menuStack.BasicDraw(sb);
				if (player.IsOneTapExit || levelMgr.IsWallGameOver())
				{
					gameOver.BasicDraw(sb);
				}

				if (isLevelPaused)
				{
					menu.DrawPause(sb, true);
				}
			}
		}

		/// <summary>
		/// Clears the request flag; LicenseCheckOk below does the same, so either result ends the
		/// check.
		/// </summary>
		internal void LicenseCheckFailed()
		{
			ShouldCheckLicenses = false;
		}

		internal void LicenseCheckOk()
		{
			ShouldCheckLicenses = false;
		}
    }
}

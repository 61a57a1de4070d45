/*
 * Runs the first-level walkthrough and the menu hints. Load reads the tutorial switch from DB and
 * builds the overlay sprites. InitMenu and InitLevel reset per-screen state, Update handles the
 * welcome choice and advances a step machine for episode 0 level 0, and Draw and DrawMenu render
 * what the current step or saved progress calls for. Update and Draw share step, counter and
 * seconds, while DrawMenu reads flags that InitMenu refreshes. Update, Draw and DrawMenu return at
 * once when the tutorial is off.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

class Tutorial
{
	/// <summary>
	/// Order matters: Update compares steps with &lt;= and advances close taps with step++. For
	/// example, a tap during CRYSTALS lands on BETWEEN_MOVE_SHOOT, and one during EXIT2 lands on
	/// DONE1, after which Update changes step no further.
	/// </summary>
	private enum TutorialStep
	{
		FIRST,
		HOLD_HORIZONTALLY,
		MOVE,
		CRYSTALS,
		BETWEEN_MOVE_SHOOT,
		PUNCH,
		BEAT_UP,
		AFTER_BEAT_UP,
		EXIT1,
		EXIT2,
		DONE1,
		SHOOT,
		SHOOT_TAP,
		BETWEEN_SHOOT,
		SHOOT_HOLD,
		SHOOT_WALK,
		BETWEEN_SHOOT_KEY,
		KEY,
		BETWEEN_KEY_PICKUP,
		PICKUP,
		BETWEEN_PICKUP_EXIT,
		EXIT,
		LAST
	}

	/// <summary>
	/// A timed step moves on once seconds exceeds 14, so its on-screen countdown of CLOSE_TIME + 1
	/// - seconds runs from 15 down to 1. DrawMenu also uses it times 30, giving 420 calls for the
	/// good-job banner.
	/// </summary>
	private const int CLOSE_TIME = 14;

	private Sprite tapHereToStart;
	private Sprite tapHereToGun;
	private Sprite tapHereToPistol;
	private Sprite goodJob;
	private Sprite greatShoot;

	private Sprite tutNoTouch;
    private Sprite tutLeftTouch;
	private Sprite tutRightTouch;
	private Sprite tutBothTouch;
	private Sprite tutClose;
	private Sprite tutWelcome;

	private float ratio;
    private float screenWidth;
    private float screenHeight;
	/// <summary>
	/// Update calls since the last step change. seconds is this divided by 60.
	/// </summary>
	private int counter;
	private TutorialStep step;
	private int episodeNum;
	private int levelNum;
	private int seconds;
	private SpriteFont font;
	private int blinkCounter;
	/// <summary>
	/// Size factor for the menu hints, pulsed by the blink cycle at the end of DrawMenu.
	/// </summary>
	private float scale;
	private bool isWelcome;

	private bool hasCompletedLevel;
	private bool hasBoughtPistol;
	private bool hasUsedPistol;

	private int goodJobCounter;
	private int shootCounter;

	/// <summary>
	/// Both start true in Load. InitMenu can only lower them, to the saved flag. DrawMenu lowers
	/// them while showing a hint and raises them again after the matching banner's time runs out,
	/// so a banner follows only a hint shown earlier.
	/// </summary>
	private bool lastHasCompletedLevel;
	private bool lastHasPistol;

	private bool useTutorial;

	/// <summary>
	/// Main menu origin, cached by InitMenu because the welcome panel is drawn offset by it and
	/// Update's hit test must add the same offset.
	/// </summary>
	private int menuLeft;
	private int menuTop;


	/// <summary>
	/// An early return leaves every sprite null. Update, Draw and DrawMenu are guarded by
	/// useTutorial, so they never touch them.
	/// </summary>
	internal void Load(ContentManager content, int width, int height, float ratio)
	{
		useTutorial = DB.GetTutorialUse();
		if (!useTutorial)
		{
			return;
		}

		screenWidth = width;
		screenHeight = height;
		this.ratio = ratio;

		//WORLD tutorial level
		levelNum = -1;
		// The levelNum of -1 above keeps Update and Draw out of their level-0 branches until
		// InitLevel supplies a level.
		counter = 0;
		step = TutorialStep.FIRST;
		
		//menu tutorial
		tapHereToStart = Sprite.CreateNew("tutorial/tap_here_to_start");
		tapHereToGun = Sprite.CreateNew("tutorial/tap_here_to_gun");
		tapHereToPistol = Sprite.CreateNew("tutorial/tap_here_to_pistol");
		goodJob = Sprite.CreateNew("tutorial/good_job");
		goodJob.SetPos(screenWidth / 2, screenHeight - goodJob.Height * 1.6f);
		greatShoot = Sprite.CreateNew("tutorial/great_shoot");

		// Alpha 150 out of 255 draws the hint panels at about 59 percent opacity.
		byte tutOpa = 150;
		tutNoTouch = Sprite.CreateNew("tutorial/tutorial_no_touch");
		tutNoTouch.SetPos(screenWidth / 2 - tutNoTouch.Width / 2, screenHeight - tutNoTouch.Height);
		tutNoTouch.SetColor(Color.FromNonPremultiplied(255, 255, 255, tutOpa));

		tutLeftTouch = Sprite.CreateNew("tutorial/tutorial_left_touch");
		tutLeftTouch.SetPos(screenWidth / 2 - tutLeftTouch.Width / 2, screenHeight - tutLeftTouch.Height);
		tutLeftTouch.SetColor(Color.FromNonPremultiplied(255, 255, 255, tutOpa));

		tutRightTouch = Sprite.CreateNew("tutorial/tutorial_right_touch");
		tutRightTouch.SetPos(screenWidth / 2 - tutRightTouch.Width / 2, screenHeight - tutRightTouch.Height);
		tutRightTouch.SetColor(Color.FromNonPremultiplied(255, 255, 255, tutOpa));

		tutBothTouch = Sprite.CreateNew("tutorial/tutorial_both_touch");
		tutBothTouch.SetPos(screenWidth / 2 - tutBothTouch.Width / 2, screenHeight - tutBothTouch.Height);
		tutBothTouch.SetColor(Color.FromNonPremultiplied(255, 255, 255, tutOpa));

		tutClose = Sprite.CreateNew("tutorial/close");
		// Must follow tutNoTouch, because the close button sits 389 scaled units below that
		// panel's top.
		tutClose.SetPos(screenWidth / 2 - tutClose.Width / 2, tutNoTouch.Top + 389 * ratio);

		tutWelcome = Sprite.CreateNew("tutorial/tutorial_welcome");
        tutWelcome.SetPosRatio(12, 12);

		font = Util.LoadFont("ui/consolas");

		lastHasCompletedLevel = true;
		lastHasPistol = true;

		// The welcome choice appears only while DB reports no completed level.
		isWelcome = !DB.GetTutorialHasCompletedLevel();
	}

	internal void InitMenu(Menu menu)
	{
		// The saved flags are read here, not in InitLevel, so Draw's level checks use whatever
		// InitMenu last read.
		hasCompletedLevel = DB.GetTutorialHasCompletedLevel();
		hasBoughtPistol = DB.GetTutorialHasBoughtPistol();
		hasUsedPistol = DB.GetTutorialHasUsedPistol();

		if (lastHasCompletedLevel)
		{
			lastHasCompletedLevel = hasCompletedLevel;
		}

		if (lastHasPistol)
		{
			lastHasPistol = hasBoughtPistol;
		}

		blinkCounter = 0;
		scale = 1.0f;

		goodJobCounter = 0;

		shootCounter = 0;

		menuLeft = menu.mainMenuRect.Left;
		menuTop = menu.mainMenuRect.Top;
	}

	/// <summary>
	/// Resets the step machine, so every entry into episode 0 level 0 restarts the walkthrough at
	/// FIRST.
	/// </summary>
	internal void InitLevel(int episodeNum, int levelNum)
	{
		this.episodeNum = episodeNum;
		this.levelNum = levelNum;

		counter = 0;
		step = TutorialStep.FIRST;
	}

    /// <summary>
    /// Returns true on every call while the welcome choice is up, and on a call where a close tap
    /// advanced the step. Otherwise it returns false.
    /// </summary>
    internal bool Update(LevelMgr level, TapInfo tapInfoLeft, TapInfo tapInfoRight)
    {
		if (!useTutorial)
		{
			return false;
		}

		bool advance = false;

		// Merges both touches for the welcome screen. A left tap wins when both are present.
		TapInfo tapInfo = new TapInfo();
		if (isWelcome)
		{
			if (tapInfoLeft.isTap)
			{
				tapInfo.isTap = true;
				tapInfo.position.X = tapInfoLeft.position.X;
				tapInfo.position.Y = tapInfoLeft.position.Y;
			}
			else if (tapInfoRight.isTap)
			{
                tapInfo.isTap = true;
                tapInfo.position.X = tapInfoRight.position.X;
                tapInfo.position.Y = tapInfoRight.position.Y;
			}
			else
			{
                tapInfo.isTap = false;
                tapInfo.position.X = 0;
                tapInfo.position.Y = 0;
			}

			if (tapInfo.isTap)
			{
				// Both regions start 167 scaled units below the panel top. The left choice spans
				// the first 382 scaled units of width and the right choice runs from 383 units to
				// the panel's right edge. Example at ratio 1 with the panel at (12, 12) and menu
				// origin (0, 0): a tap at (100, 200) falls in the left region.
				if (tapInfo.position.X > menuLeft + tutWelcome.Left && 
				    tapInfo.position.X < (menuLeft + tutWelcome.Left) + 382 * ratio && 
				    tapInfo.position.Y > menuTop + tutWelcome.Top + 167 * ratio &&
				    tapInfo.position.Y < menuTop + tutWelcome.Top + tutWelcome.Height)
				{
					DB.SetTutorialUse(true);
					isWelcome = false;
					useTutorial = true;
				}
				if (tapInfo.position.X > menuLeft + tutWelcome.Left + 383 * ratio && 
					tapInfo.position.X < (menuLeft + tutWelcome.Left) + tutWelcome.Width && 
				    tapInfo.position.Y > menuTop + tutWelcome.Top + 167 * ratio &&
				    tapInfo.position.Y < menuTop + tutWelcome.Top + tutWelcome.Height)
				{
					// Turning the tutorial off here is saved, and every later Update, Draw and
					// DrawMenu call returns at once.
					DB.SetTutorialUse(false);
					isWelcome = false;
					useTutorial = false;
				}
			}

			// Returns true even when the tap missed both regions, which ends this call before any
			// level logic runs.
			return true;
		}

		if (episodeNum == 0)
        {
			counter++;
			seconds = counter / 60;

			if (levelNum == 0)
			{
				// Close taps count only in the steps that show a close button. A left touch needs
				// only X to the right of the button's left edge, and a right touch only X to the
				// left of its right edge. Both need Y inside the button's height, and only one
				// touch is examined per call.
				if (step == TutorialStep.HOLD_HORIZONTALLY || 
				    step == TutorialStep.MOVE || 
				    step == TutorialStep.CRYSTALS ||
				    step == TutorialStep.PUNCH ||
				    step == TutorialStep.BEAT_UP ||
				    step == TutorialStep.EXIT1 || 
				    step == TutorialStep.EXIT2)
				{
					if (tapInfoLeft.isTap)
					{
						if (tapInfoLeft.position.X > tutClose.Left && 
						    tapInfoLeft.position.Y > tutClose.Top && 
						    tapInfoLeft.position.Y < tutClose.Top + tutClose.Height)
						{
							step++;
							counter = 0;
							seconds = 0;
							advance = true;
						}
					}
					else if (tapInfoRight.isTap)
					{
						if (tapInfoRight.position.X < tutClose.Left + tutClose.Width && 
						    tapInfoRight.position.Y > tutClose.Top && 
						    tapInfoRight.position.Y < tutClose.Top + tutClose.Height)
						{
							step++;
							counter = 0;
							seconds = 0;
							advance = true;
						}
					}
				}

				// counter is not reset here, so HOLD_HORIZONTALLY starts at seconds 1 and its
				// countdown first shows 14.
				if (step == TutorialStep.FIRST)
				{
					if (seconds > 0)
					{
						step = TutorialStep.HOLD_HORIZONTALLY;
					}
				}

				// Each timed advance resets seconds to 0, so the later checks in the same call see
				// 0 and at most one timed advance happens per call.
				if (step <= TutorialStep.HOLD_HORIZONTALLY)
				{
					if (seconds > CLOSE_TIME)
					{
						step = TutorialStep.MOVE;
						counter = 0;
						seconds = 0;
					}
				}

				if (step <= TutorialStep.MOVE)
				{
					if (seconds > CLOSE_TIME)
					{
						step = TutorialStep.CRYSTALS;
						counter = 0;
						seconds = 0;
					}
				}

				if (step <= TutorialStep.CRYSTALS)
				{
					if (seconds > CLOSE_TIME)
					{
						step = TutorialStep.BETWEEN_MOVE_SHOOT;
						counter = 0;
						seconds = 0;
					}
				}

				// Holds the clock at 0, so the PUNCH countdown starts fresh whenever the player
				// arrives.
				if (step == TutorialStep.BETWEEN_MOVE_SHOOT)
				{
					counter = 0;
					seconds = 0;
				}

				// Uses <=, so reaching tile X 12 to 14 with tile Y of at least 7 during any
				// earlier step skips the remaining hints straight to PUNCH, even in the same call
				// that entered BETWEEN_MOVE_SHOOT.
				if (step <= TutorialStep.BETWEEN_MOVE_SHOOT)
				{
					if (level.CurrentPlayerTileX >= 12 && level.CurrentPlayerTileX <= 14 && level.CurrentPlayerTileY >= 7)
					{
						step = TutorialStep.PUNCH;
						counter = 0;
						seconds = 0;
					}
				}

				if (step <= TutorialStep.PUNCH)
				{
					if (seconds > CLOSE_TIME)
					{
						step = TutorialStep.BEAT_UP;
						counter = 0;
						seconds = 0;
					}
				}

				if (step <= TutorialStep.BEAT_UP)
				{
					if (seconds > CLOSE_TIME)
					{
						step = TutorialStep.AFTER_BEAT_UP;
                        counter = 0;
                        seconds = 0;
					}
				}

				// Counts living non-player characters. While any remain, the clock is held at 0,
				// so EXIT1 comes only after seconds exceeds 1, or 120 calls, with none alive. An
				// empty enemies list counts as zero.
				if (step == TutorialStep.AFTER_BEAT_UP)
				{
					int numEnemiesAlive = 0;
					foreach (Character c in level.enemies)
					{
						if (!c.isPlayer)
						{
							if (c.isAlive)
							{
								numEnemiesAlive++;
							}
						}
					}

					if (numEnemiesAlive == 0)
					{
						if (seconds > 1)
						{
							step = TutorialStep.EXIT1;
							counter = 0;
							seconds = 0;
						}
					}
					else
					{
						counter = 0;
						seconds = 0;
					}
				}

				// EXIT1 and EXIT2 use == rather than <=, so each advances only from itself.
				if (step == TutorialStep.EXIT1)
				{
					if (seconds > CLOSE_TIME)
					{
						step = TutorialStep.EXIT2;
                        counter = 0;
                        seconds = 0;
					}
				}

				if (step == TutorialStep.EXIT2)
				{
					if (seconds > CLOSE_TIME)
					{
						step = TutorialStep.DONE1;
                        counter = 0;
                        seconds = 0;
					}
				}
			}
        }

        return advance;
    }

	internal void DrawString(SpriteBatch sb, string str, int line = 0)
    {
		float finalScale = (ratio / 1.2f);
        var textSize = font.MeasureString(str) * finalScale;

		sb.DrawString(font, str, new Vector2(tutLeftTouch.Left + 270*ratio, tutLeftTouch.Top + 26*ratio + 18 * line * ratio), Color.White, 0.0f, new Vector2(), finalScale, SpriteEffects.None, 0.0f);
	}

	/// <summary>
	/// Draws only for episode 0, level 0 with no saved completion. FIRST, BETWEEN_MOVE_SHOOT,
	/// AFTER_BEAT_UP and DONE1 have no case, so nothing appears during them.
	/// </summary>
	internal void Draw(SpriteBatch sb)
	{
		if (!useTutorial)
		{
			return;
		}

        if (episodeNum == 0)
		{
			if (!hasCompletedLevel)
			{
				if (levelNum == 0)
				{
					if (step == TutorialStep.HOLD_HORIZONTALLY)
					{
						tutNoTouch.BasicDraw(sb);
						DrawString(sb, "              Hold your device horizontally.", 1);

						tutClose.BasicDraw(sb);
						// Example: at seconds 3 the countdown shows 15 + 1 - 3 - 1 = 12, that is
						// CLOSE_TIME + 1 - 3.
						Numbers.Draw(sb, tutClose.Left + 100 * ratio, tutClose.Top + 16 * ratio, CLOSE_TIME + 1 - seconds, Color.White);
					}
					else if (step == TutorialStep.MOVE)
					{
						tutLeftTouch.BasicDraw(sb);
						// Util.UseTouch picks between the touch wording and the keyboard or mouse
						// wording.
						if (Util.UseTouch)
                        {
							DrawString(sb, "Move by touching the left side of the screen.");
							DrawString(sb, "A virtual \"analog stick\" appears wherever you touch.", 2);
                        }
                        else
                        {
							DrawString(sb, "Move by using W, A, S, D.", 1);
                        }

						tutClose.BasicDraw(sb);
                        Numbers.Draw(sb, tutClose.Left + 100 * ratio, tutClose.Top + 16 * ratio, CLOSE_TIME + 1 - seconds, Color.White);
					}
					else if (step == TutorialStep.CRYSTALS)
					{
						tutLeftTouch.BasicDraw(sb);
						DrawString(sb, "Try to collect some crystals. A counter at the bottom");
						DrawString(sb, "of the screen shows how many that are left.", 2);

						tutClose.BasicDraw(sb);
                        Numbers.Draw(sb, tutClose.Left + 100 * ratio, tutClose.Top + 16 * ratio, CLOSE_TIME + 1 - seconds, Color.White);
					}
					else if (step == TutorialStep.PUNCH)
					{
						tutRightTouch.BasicDraw(sb);
                        if (Util.UseTouch)
                        {
							DrawString(sb, "Shoot and punch by touching the right side of the screen.");
							DrawString(sb, "Drag slightly to throw a punch in that direction.", 2);
                        }
                        else
                        {
							DrawString(sb, "Shoot and punch with left mouse button.");
							DrawString(sb, "Right click/hold to aim in any direction.", 2);
                        }

						tutClose.BasicDraw(sb);
                        Numbers.Draw(sb, tutClose.Left + 100 * ratio, tutClose.Top + 16 * ratio, CLOSE_TIME + 1 - seconds, Color.White);
					}
					else if (step == TutorialStep.BEAT_UP)
					{
						tutBothTouch.BasicDraw(sb);
						DrawString(sb, "Walk down and beat up that Amoeba.");
						DrawString(sb, "Don't let an enemy touch you, or you will lose health.", 2);

						tutClose.BasicDraw(sb);
                        Numbers.Draw(sb, tutClose.Left + 100 * ratio, tutClose.Top + 16 * ratio, CLOSE_TIME + 1 - seconds, Color.White);
					}
					else if (step == TutorialStep.EXIT1)
					{
						tutBothTouch.BasicDraw(sb);
						DrawString(sb, "              Great, that's how it's done!", 1);

						tutClose.BasicDraw(sb);
                        Numbers.Draw(sb, tutClose.Left + 100 * ratio, tutClose.Top + 16 * ratio, CLOSE_TIME + 1 - seconds, Color.White);
					}
					else if (step == TutorialStep.EXIT2)
					{
						tutBothTouch.BasicDraw(sb);
						DrawString(sb, "Now collect any crystals left and make it to the exit.", 1);

						tutClose.BasicDraw(sb);
						Numbers.Draw(sb, tutClose.Left + 100 * ratio, tutClose.Top + 16 * ratio, CLOSE_TIME + 1 - seconds, Color.White);
					}
				}
			}
		}
	}

    /// <summary>
    /// Shows one thing in priority order: the welcome panel, the start hint, the one-time good-job
    /// banner, the gun hint, then the one-time shoot banner.
    /// </summary>
    internal void DrawMenu(SpriteBatch sb, Menu menu)
    {
		if (!useTutorial)
		{
			return;
		}

		if (isWelcome)
		{
			tutWelcome.BasicDrawAddPos(sb, menu.mainMenuRect.Left, menu.mainMenuRect.Top);
		}
		else
		{
			if (!hasCompletedLevel)
			{
				// Scaled by the blink pulse. Each state's position subtracts half the width growth
				// and the full height growth, so the hint grows around its bottom center. Example:
				// OrigWidth 100 at scale 1.25 gives Width 125 and a left shift of (125 - 100) / 2
				// = 12.
				tapHereToStart.SetDisplaySize(tapHereToStart.OrigWidth * scale, tapHereToStart.OrigHeight * scale);
				if (menu.menuState == Menu.MenuState.MAIN_MENU)
				{
					tapHereToStart.SetPos((41 * ratio) - (tapHereToStart.Width - tapHereToStart.OrigWidth) / 2, (66 * ratio) - (tapHereToStart.Height - tapHereToStart.OrigHeight));
					tapHereToStart.BasicDrawAddPos(sb, menu.mainMenuRect.Left, menu.mainMenuRect.Top);
				}
				else if (menu.menuState == Menu.MenuState.CAMPAIGN)
				{
					tapHereToStart.SetPos((207 * ratio) - (tapHereToStart.Width - tapHereToStart.OrigWidth) / 2, (50 * ratio) - (tapHereToStart.Height - tapHereToStart.OrigHeight));
					tapHereToStart.BasicDrawAddPos(sb, menu.epMenuRect.Left, menu.epMenuRect.Top);
				}
				else if (menu.menuState == Menu.MenuState.CAMP_EP1)
				{
					// Centers the unscaled hint horizontally on the level grid origin passed
					// below.
					tapHereToStart.SetPos(((-tapHereToStart.OrigWidth / 2)) - ((tapHereToStart.Width - tapHereToStart.OrigWidth) / 2), (-tapHereToStart.OrigHeight / 2) - (tapHereToStart.Height - tapHereToStart.OrigHeight));
					tapHereToStart.BasicDrawAddPos(sb, (int)menu.levelsLeft, (int)menu.levelsTop);
				}

				// Records that the start hint was seen, which later enables the good-job banner.
				lastHasCompletedLevel = false;
			}
			else if (hasCompletedLevel && !lastHasCompletedLevel)
			{
				// The counter advances in every menu state, but the banner is drawn only in the
				// three listed ones. After 420 calls the latch closes it for good.
				goodJobCounter++;
				if (goodJobCounter > CLOSE_TIME * 30)
				{
					lastHasCompletedLevel = true;
				}
				if (menu.menuState == Menu.MenuState.MAIN_MENU ||
					menu.menuState == Menu.MenuState.CAMPAIGN ||
					menu.menuState == Menu.MenuState.CAMP_EP1)
				{
					goodJob.BasicDraw(sb);
				}
			}
			else if (!hasBoughtPistol && !menu.upgradeTreeWeapons.hasPistol)
			{
				tapHereToGun.SetDisplaySize(tapHereToGun.OrigWidth * scale, tapHereToGun.OrigHeight * scale);
				if (menu.menuState == Menu.MenuState.MAIN_MENU)
				{
					tapHereToGun.SetPosRatio(856 - (tapHereToGun.Width - tapHereToGun.OrigWidth) / 2, 8 - (tapHereToGun.Height - tapHereToGun.OrigHeight));
					tapHereToGun.BasicDrawAddPos(sb, menu.mainMenuRect.Left, menu.mainMenuRect.Top);
				}
				else if (menu.menuState == Menu.MenuState.CAMPAIGN)
				{
					tapHereToGun.SetPosRatio(0 - (tapHereToGun.Width - tapHereToGun.OrigWidth) / 2, 40 - (tapHereToGun.Height - tapHereToGun.OrigHeight));
					tapHereToGun.BasicDrawAddPos(sb, menu.epMenuRect.Left, menu.epMenuRect.Top);
				}
				else if (menu.menuState == Menu.MenuState.CAMP_EP1)
				{
					tapHereToGun.SetPosRatio(0 - (tapHereToGun.Width - tapHereToGun.OrigWidth) / 2, 40 - (tapHereToGun.Height - tapHereToGun.OrigHeight));
					tapHereToGun.BasicDrawAddPos(sb, menu.epMenuRect.Left, menu.epMenuRect.Top);
					tapHereToGun.BasicDrawAddPos(sb, menu.epMenuRect.Left, menu.epMenuRect.Top);
				}
				else if (menu.menuState == Menu.MenuState.ARMORY)
				{
					tapHereToGun.SetPosRatio(173 - (tapHereToGun.Width - tapHereToGun.OrigWidth) / 2, 63 - (tapHereToGun.Height - tapHereToGun.OrigHeight));
					tapHereToGun.BasicDrawAddPos(sb, menu.armoryMenu.Left, menu.armoryMenu.Top);
				}
                else if (menu.menuState == Menu.MenuState.ARM_WEAPONS)
				{
					// The pistol hint is hidden while the upgrade tree's dialog is open.
					if (!menu.upgradeTreeWeapons.showDialog)
					{
						tapHereToPistol.SetDisplaySize(tapHereToPistol.OrigWidth * scale, tapHereToPistol.OrigHeight * scale);
						tapHereToPistol.SetPosRatio(230 - (tapHereToPistol.Width - tapHereToPistol.OrigWidth) / 2, 24 - (tapHereToPistol.Height - tapHereToPistol.OrigHeight));
						tapHereToPistol.BasicDrawAddPos(sb, menu.armoryWeaponMenu.Left, menu.armoryWeaponMenu.Top);
					}
				}

				// Records that the gun hint was seen, which later enables the shoot banner.
				lastHasPistol = false;
			}
			else if (!hasUsedPistol && !lastHasPistol)
			{
				// Shows the shoot banner for 360 calls, then the latch ends it. In CAMP_EP1 the
				// counter runs but the banner is not drawn.
				shootCounter++;
				if (shootCounter > 360)
				{
					lastHasPistol = true;
				}
				if (menu.menuState == Menu.MenuState.MAIN_MENU ||
					menu.menuState == Menu.MenuState.ARM_WEAPONS ||
					menu.menuState == Menu.MenuState.ARMORY)
				{
					greatShoot.SetPosRatio(0, 0);
					greatShoot.BasicDrawAddPos(sb, menu.epMenuRect.Left, menu.epMenuRect.Top);
				}
				else if (menu.menuState == Menu.MenuState.CAMPAIGN)
				{
					greatShoot.SetPosRatio(180, 0);
					greatShoot.BasicDrawAddPos(sb, menu.epMenuRect.Left, menu.epMenuRect.Top);
				}
			}

            // Repeats about every 211 calls. Calls 181 to 194 add 0.05 each, raising scale by 0.7
            // to about 1.7, and calls 196 to 209 take it back down. Calls 195 and 210 change
            // nothing.
            blinkCounter++;
            if (blinkCounter > 180 && blinkCounter < 195)
            {
                scale += 0.05f;
            }
            else if (blinkCounter > 195 && blinkCounter < 210)
            {
                scale -= 0.05f;
            }
            else if (blinkCounter > 210)
            {
                blinkCounter = 0;
            }
		}
    }
}

/*
 * Runs the game's menu system outside levels: the main menu, episode and level pickers, armory
 * upgrades, tweaks, shop, pause overlay and level-start banner. Load builds all textures, sprites
 * and screen rectangles once from the screen size and scale ratio, and Start restarts music and
 * refreshes tweak values whenever the menu is entered. After that, Update and DrawMenu animate a
 * fixed step per call. Update turns taps into MenuState changes, DB writes and a result tuple for
 * the caller, while DrawMenu renders the screen for the current menuState and advances the glow
 * and fade animations. Hit tests and drawing share one rule: offsets are in unscaled layout units
 * from a panel's top-left, multiplied by ratio.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


// note menuState will default to 0, which is the first menu constant.

class Menu
{
    // number of rows of levels in a campaign episode
    const int LEVEL_ROWS = 2;

    // number of columns of levels in a campaign episode
    const int LEVEL_COLUMNS = 5;

    // results of CheckPauseMenu and of Update's (-2, x)
    internal const int PAUSE_RESUME = 1, PAUSE_MUSIC_ON = 2, PAUSE_MUSIC_OFF = 3, PAUSE_VIBRATE_ON = 4, PAUSE_VIBRATE_OFF = 5, PAUSE_QUIT = 6;
    /// <summary>
    /// Second values of Update's (-2, x) results; after a confirmed progress reset Update returns
    /// (-2, MAIN_MENU_RESET).
    /// </summary>
    internal const int MAIN_MENU_FACEBOOK = -2, MAIN_MENU_RESET = -3;

    /// <summary>
    /// Splash textures drawn on every menu screen; their rectangles, computed in Load, also fix the
    /// vertical band in which the menu panels are centred.
    /// </summary>
    Texture2D v2Texture, yearTexture, evmevikTexture, levelTextTexture;

    /// <summary>
    /// epSubMenuTexture is drawn into epMenuRect as the backdrop of the level picker, and
    /// starTexture's size sets the size of all three progress icons.
    /// </summary>
    Texture2D mainMenuTexture, epMenuTexture, epSubMenuTexture, starTexture;

    /// <summary>
    /// Each empty/full pair backs one flag from levelMgr.GetLevelProgress. The Full texture is
    /// drawn when the flag is true: check for beating the level, enemies for killing all enemies,
    /// crystals for collecting all crystals.
    /// </summary>
    Texture2D progressCheckEmptyTex, progressCheckFullTex;
    Texture2D progressCrystalsEmptyTex, progressCrystalsFullTex;
    Texture2D progressEnemiesEmptyTex, progressEnemiesFullTex;

    // list of textures for each episode's level list
    Texture2D[] levelMenuTexture;

    /// <summary>
    /// Played by TouchRect on every successful hit unless the caller passes playSound = false.
    /// </summary>
    SoundEffect menuTap;
    /// <summary>
    /// Looped at half volume by PlayMusic.
    /// </summary>
    Song menuSong;

    // positions
    Rectangle v2Rect = new Rectangle(), yearRect = new Rectangle(), evmevikRect = new Rectangle(), levelMenuRect = new Rectangle(), levelMenuSrcRect = new Rectangle();
    /// <summary>
    /// mainMenuRect and epMenuRect are the origins for the hit tests of their screens, while
    /// starRect is rewritten before each progress icon is drawn.
    /// </summary>
    internal Rectangle mainMenuRect = new Rectangle(), epMenuRect = new Rectangle(), starRect = new Rectangle();

    /// <summary>
    /// Its DstRect is the hit-test origin for every armory screen, including weapons, gear, tweaks
    /// and shop, even though those screens draw other sprites.
    /// </summary>
    internal Sprite armoryMenu;
    /// <summary>
    /// Draws the shop screen and anchors its cards, price strings and the tweaks license warning.
    /// </summary>
    Sprite armorySubMenu;

    /// <summary>
    /// Its top-left is passed to UpgradeTreeWeapons.Load, so the tree's own drawing and tap areas
    /// line up with this panel.
    /// </summary>
    internal Sprite armoryWeaponMenu;
    Sprite armoryGearMenu;
    Sprite armoryTweakMenu;
    /// <summary>
    /// Drawn over the reset-progress button while the reset switch is not armed.
    /// </summary>
    Sprite menuDisableFrame;

    /// <summary>
    /// The two switch sprites are reused for all four tweak switches by moving them before each
    /// draw. menuChevron is likewise reused as the marker for both the voice-pitch and the gore
    /// slider.
    /// </summary>
    Sprite menuSwitchEnabled, menuSwitchDisabled, menuNoScore, menuChevron;

    /// <summary>
    /// Label of the credits counter; the counter digits are drawn just to its right.
    /// </summary>
    Sprite credits;

    /// <summary>
    /// Both pause panels sit at the same spot. Hit tests always use menuPause.CheckRect, and the
    /// checked frame is drawn once per enabled setting.
    /// </summary>
    Sprite menuPause, menuPauseNoExit, menuPauseCheckedFrame;
    /// <summary>
    /// One static sprite shared by every glow on every screen, so each use sets its size, color and
    /// position again before drawing.
    /// </summary>
    static Sprite highlightSprite;

    /// <summary>
    /// Cached music, sound-effect and vibration settings, read from DB in Load and ShowPauseMenu
    /// and written back by CheckPauseMenu.
    /// </summary>
    bool menuPauseMusic, menuPauseSfx, menuPauseVib;
    /// <summary>
    /// Local switch states for the tweaks screen, saved to DB only with the tweaks license.
    /// tweakResetProgress is never saved: it only arms the reset button.
    /// </summary>
    bool tweakEndlessHealth, tweakEndlessAmmo, tweakUnlockMaps, tweakResetProgress;

    internal UpgradeTreeWeapons upgradeTreeWeapons;
    UpgradeTreeGear upgradeTreeGear;

    /// <summary>
    /// Position of the tap being handled in Update.
    /// </summary>
    float touchX, touchY;

    /// <summary>
    /// Side of one level tile in pixels, a tenth of the episode panel's width; tiles are placed 1.2
    /// tile widths apart.
    /// </summary>
    float levelTileWidth;

    /// <summary>
    /// numberColorFade climbs and falls between 0 and 510 by numberColorDir (+1 or -1) each draw.
    /// colorList holds the last 240 halved values so each tile can read an older sample.
    /// </summary>
    int numberColorFade, numberColorDir;
    int[] colorList;

    // for level index-based menu item placement
    int screenWidth, screenHeight;
    /// <summary>
    /// Scale from layout units to screen pixels, used by every hit test and placement.
    /// </summary>
    float ratio;
    /// <summary>
    /// Top-left of level tile (0, 0); the other tiles are offset from it in steps of 1.2 tile
    /// widths.
    /// </summary>
    internal float levelsLeft, levelsTop;

    /// <summary>
    /// The order of these values matters: range checks use CAMP_EP1 to WALL, subtracting CAMP_EP1
    /// gives the episode index, and the integer value indexes levelMenuTexture.
    /// </summary>
    internal enum MenuState
    {
        MAIN_MENU,
        CAMPAIGN,
        /// <summary>
        /// These take integer values 2 to 10, so CAMP_EP1 maps to episode index 0.
        /// </summary>
        CAMP_EP1, CAMP_EP2, CAMP_EP3, CAMP_EP4, CAMP_EP5, CAMP_EP6, CAMP_EP7, CAMP_EP8, CAMP_EP9,
        /// <summary>
        /// WAVES is 11, so its episode index is 9; WAVES11 and WAVES12 follow as 12 and 13.
        /// </summary>
        WAVES, WAVES11, WAVES12,
        /// <summary>
        /// WALL is 14, so its episode index is 12 and its texture slot is 14.
        /// </summary>
        WALL,
        ARMORY, ARM_WEAPONS, ARM_GEAR, ARM_TWEAKS, ARM_SHOP,
        TRANSITION
    }
    /// <summary>
    /// Screen shown and handled now; Update changes it and DrawMenu branches on it.
    /// </summary>
    internal MenuState menuState;

    /// <summary>
    /// starScaleFactor is set to 10 when a level tile is tapped and drops by one per level-picker
    /// draw. currentEpisode and currentLevel mark the tile whose icons are drawn enlarged while it
    /// is above zero.
    /// </summary>
    int starScaleFactor, currentEpisode, currentLevel;

    /// <summary>
    /// creditsNum is the value on screen, moved toward targetCreditsNum by creditsDelta each
    /// Update. When creditsMatch is true, the step is recomputed the next time the two differ.
    /// </summary>
    float creditsNum, targetCreditsNum, creditsDelta;
    /// <summary>
    /// creditsFirstInit lets only the first Start seed the counter directly instead of animating
    /// it.
    /// </summary>
    bool creditsMatch, creditsFirstInit;

    SpriteFont font;

    /// <summary>
    /// Live preview of the player and hit particles on the tweaks screen.
    /// </summary>
    Player player;
    PixelExplosions pixels;

    /// <summary>
    /// Grows by 0.01 radians per tweaks draw to spin the preview.
    /// </summary>
    float tweakBodyAngle;
    Color tweakBodyColor, tweakHelmetColor;

    /// <summary>
    /// Swatch order must match the color strips on the tweaks panel: each entry owns a 25-unit
    /// cell, so the 18 entries span 450 units of the 452-unit tap strip.
    /// </summary>
    static Color[] tweakColors = {
        Color.Black,
        Color.Gray,
        Color.LightGray,
        Color.White,
        Color.Khaki,
        Color.DarkRed,
        Color.Red,
        Color.DarkOrange,
        Color.Yellow,
        Color.Lime,
        Color.Green,
        Color.Olive,
        Color.Cyan,
        Color.SkyBlue,
        Color.Blue,
        Color.Purple,
        Color.Magenta,
        Color.IndianRed
    };

    /// <summary>
    /// Voice pitch is kept between -1 and 1 in steps of 0.5; gore level is 0 to 4.
    /// </summary>
    float tweakVoicePitch;
    int tweakGoreLevel;

    /// <summary>
    /// Shop cards sit at layout x 231, 411 and 591, each 140 units wide, matching the tap regions
    /// in Update.
    /// </summary>
    Sprite shopCreditsStarter, shopCreditsUltimate, shopTweaksPack;
    Sprite shopBuyOverlay, shopOwnedOverlay;

    /// <summary>
    /// Last seen DB license flags. They start false, so an owned credits pack is detected on the
    /// first Update after launch and the credits target is refreshed.
    /// </summary>
    bool hasLicenseCreditsStarter, hasLicenseCreditsUltimate;

    // main menu will pulsate various elements with red
    internal struct GlowColor
    {
        /// <summary>
        /// Alpha used now; moves by one per DrawMenu call toward TargetColorAlpha.
        /// </summary>
        internal int ColorAlpha;
        /// <summary>
        /// Alpha being approached; a new one is drawn when ColorAlpha comes within one of it.
        /// </summary>
        internal int TargetColorAlpha;
    }
    /// <summary>
    /// Six entries are kept; DrawMenu reads indexes 0 to 3 to stagger the pulsing of separate menu
    /// items.
    /// </summary>
    GlowColor[] glowColor;

    Random rand;

    /// <summary>
    /// Drawn twice per frame, once behind the menu and once in front.
    /// </summary>
    Ember ember;

    /// <summary>
    /// Must run before any other method, since it creates the player, particles and ember that
    /// Start, Update and ReloadTweakValues use. All screen placement is done here from the screen
    /// size and ratio passed in.
    /// </summary>
    internal void Load(int screenWidth, int screenHeight, float ratio)
    {
        v2Texture = Util.LoadTexture("ui/v2");
        yearTexture = Util.LoadTexture("ui/years");
        evmevikTexture = Util.LoadTexture("ui/evmevik");

        // Indexed by the MenuState integer, so only slots 2 to 6 (CAMP_EP1 to CAMP_EP5), 11
        // (WAVES) and 14 (WALL) hold textures.
        levelMenuTexture = new Texture2D[15];
        levelMenuTexture[2] = Util.LoadTexture("ui/level_menu1");
        levelMenuTexture[3] = Util.LoadTexture("ui/level_menu2");
        levelMenuTexture[4] = Util.LoadTexture("ui/level_menu3");
        levelMenuTexture[5] = Util.LoadTexture("ui/level_menu4");
        levelMenuTexture[6] = Util.LoadTexture("ui/level_menu5");
        // WAVES and WALL share the same level grid texture.
        levelMenuTexture[11] = Util.LoadTexture("ui/level_menu10");
        levelMenuTexture[14] = Util.LoadTexture("ui/level_menu10");

        levelTextTexture = Util.LoadTexture("ui/level_text");

        mainMenuTexture = Util.LoadTexture("ui/main_menu");
        epMenuTexture = Util.LoadTexture("ui/episode_menu");
        epSubMenuTexture = Util.LoadTexture("ui/episode_sub_menu");

        starTexture = Util.LoadTexture("ui/star");

        progressCheckEmptyTex = Util.LoadTexture("ui/progress_check_empty");
        progressCheckFullTex = Util.LoadTexture("ui/progress_check_full");
        progressCrystalsEmptyTex = Util.LoadTexture("ui/progress_crystals_empty");
        progressCrystalsFullTex = Util.LoadTexture("ui/progress_crystals_full");
        progressEnemiesEmptyTex = Util.LoadTexture("ui/progress_enemies_empty");
        progressEnemiesFullTex = Util.LoadTexture("ui/progress_enemies_full");

        // Used for the upgrade trees and the shop and license text; StripBadChars filters strings
        // against its character set.
        font = Util.LoadFont("ui/consolas");
        highlightSprite = Sprite.CreateNew("tiles/highlight192");

        menuTap = Util.LoadSfx("menu_tap");
        menuSong = Util.LoadSong("menu");

        // Centred horizontally, a tenth of the screen height down.
        v2Rect.Width = (int)(v2Texture.Width * ratio);
        v2Rect.Height = (int)(v2Texture.Height * ratio);
        v2Rect.X = (screenWidth / 2) - (v2Rect.Width / 2);
        v2Rect.Y = screenHeight / 10;

        yearRect.Width = (int)(yearTexture.Width * ratio);
        yearRect.Height = (int)(yearTexture.Height * ratio);
        // Bottom-right corner, inset by a twentieth of the screen size scaled by ratio.
        yearRect.X = (int)(screenWidth - yearRect.Width - (screenWidth / 20f * ratio));
        yearRect.Y = (int)(screenHeight - yearRect.Height - (screenHeight / 20f * ratio));

        evmevikRect.Width = (int)(evmevikTexture.Width * ratio);
        evmevikRect.Height = (int)(evmevikTexture.Height * ratio);
        // Bottom-left corner with the same inset as yearRect.
        evmevikRect.X = (int)((screenWidth / 20f) * ratio);
        evmevikRect.Y = (int)(screenHeight - evmevikRect.Height - (screenHeight / 20f * ratio));

        // place in center between bottom of v2Rect and top of evmevikRect
        mainMenuRect.Width = (int)(mainMenuTexture.Width * ratio);
        mainMenuRect.Height = (int)(mainMenuTexture.Height * ratio);
        mainMenuRect.X = (screenWidth / 2) - (mainMenuRect.Width / 2);
        // Centre of the gap, minus half the panel height. For example, a v2 bottom at 200, evmevik
        // top at 600 and a panel 300 high give Y = 200 + 200 - 150 = 250.
        mainMenuRect.Y = (v2Rect.Y + v2Rect.Height) + ((evmevikRect.Y - (v2Rect.Y + v2Rect.Height)) / 2) - (mainMenuRect.Height / 2);

        // place in center between bottom of v2Rect and top of evmevikRect
        epMenuRect.Width = (int)(epMenuTexture.Width * ratio);
        epMenuRect.Height = (int)(epMenuTexture.Height * ratio);
        epMenuRect.X = (screenWidth / 2) - (epMenuRect.Width / 2);
        epMenuRect.Y = (v2Rect.Y + v2Rect.Height) + ((evmevikRect.Y - (v2Rect.Y + v2Rect.Height)) / 2) - (epMenuRect.Height / 2);

        armoryMenu = Sprite.CreateNew("ui/armory_menu");
        // Every armory panel below is centred in the same gap using armoryMenu's width and height,
        // so all sub-screens share one origin with armoryMenu.DstRect, which Update uses for hit
        // tests.
        armoryMenu.SetPos((screenWidth / 2) - (armoryMenu.Width / 2), (v2Rect.Y + v2Rect.Height) + ((evmevikRect.Y - (v2Rect.Y + v2Rect.Height)) / 2) - (armoryMenu.Height / 2));

        armorySubMenu = Sprite.CreateNew("ui/armory_sub_menu");
        armorySubMenu.SetPos((screenWidth / 2) - (armoryMenu.Width / 2), (v2Rect.Y + v2Rect.Height) + ((evmevikRect.Y - (v2Rect.Y + v2Rect.Height)) / 2) - (armoryMenu.Height / 2));

        armoryWeaponMenu = Sprite.CreateNew("ui/armory_weapon_menu");
        armoryWeaponMenu.SetPos((screenWidth / 2) - (armoryMenu.Width / 2), (v2Rect.Y + v2Rect.Height) + ((evmevikRect.Y - (v2Rect.Y + v2Rect.Height)) / 2) - (armoryMenu.Height / 2));

        armoryGearMenu = Sprite.CreateNew("ui/menu_armory_gear");
        armoryGearMenu.SetPos((screenWidth / 2) - (armoryMenu.Width / 2), (v2Rect.Y + v2Rect.Height) + ((evmevikRect.Y - (v2Rect.Y + v2Rect.Height)) / 2) - (armoryMenu.Height / 2));

        armoryTweakMenu = Sprite.CreateNew("ui/menu_armory_tweaks");
        armoryTweakMenu.SetPos((screenWidth / 2) - (armoryMenu.Width / 2), (v2Rect.Y + v2Rect.Height) + ((evmevikRect.Y - (v2Rect.Y + v2Rect.Height)) / 2) - (armoryMenu.Height / 2));

        menuDisableFrame = Sprite.CreateNew("ui/menu_reset_disable");
        // Layout offset inside the tweaks panel; it matches the reset confirm region (225, 179)
        // tested in Update.
        menuDisableFrame.SetPosRatio(225, 179);

        menuSwitchEnabled = Sprite.CreateNew("ui/menu_switch_enabled");
        menuSwitchDisabled = Sprite.CreateNew("ui/menu_switch_disabled");
        menuNoScore = Sprite.CreateNew("ui/menu_tweak_no_score");
        // Shown on the tweaks screen when endless health or endless ammo is on.
        menuNoScore.SetPosRatio(19, 34);
        menuChevron = Sprite.CreateNew("ui/menu_tweak_chevron");


        credits = Sprite.CreateNew("ui/credits");
        // Starts 100 scaled units left of screen centre, on the same line as the bottom-left logo.
        credits.SetPos(screenWidth / 2 - 100 * ratio, evmevikRect.Y);

        upgradeTreeWeapons = new UpgradeTreeWeapons();
        // The trees get their panel's top-left as origin, so their hit tests work in the same
        // space as the panel.
        upgradeTreeWeapons.Load(armoryWeaponMenu.Left, armoryWeaponMenu.Top);

        upgradeTreeGear = new UpgradeTreeGear();
        upgradeTreeGear.Load(armoryGearMenu.Left, armoryGearMenu.Top);

        //of episode menu, +1.2 for border and padding
        levelsLeft = epMenuRect.X + epMenuRect.Width * 1.2f / 5;

        levelsTop = epMenuRect.Y;

        // tile + padding
        levelTileWidth = epMenuRect.Width / 10f;

        // Base size of each progress icon; DrawMenu scales it further during the star animation.
        starRect.Width = (int)(starTexture.Width * ratio);
        starRect.Height = (int)(starTexture.Height * ratio);

        menuPause = Sprite.CreateNew("ui/menu_pause");
        // Both pause panels share this spot, so menuPause's CheckRect is valid for either.
        menuPause.SetPosRatio(64, 16);

        menuPauseNoExit = Sprite.CreateNew("ui/menu_pause_no_exit");
        menuPauseNoExit.SetPosRatio(64, 16);

        menuPauseCheckedFrame = Sprite.CreateNew("ui/menu_pause_checked_frame");

        shopCreditsStarter = Sprite.CreateNew("ui/shop_credits_starter");
        // Cards are 180 units apart; Update's shop tap regions use the same x values.
        shopCreditsStarter.SetPosRatio(231, 58);
        shopCreditsUltimate = Sprite.CreateNew("ui/shop_credits_ultimate");
        shopCreditsUltimate.SetPosRatio(411, 58);
        shopTweaksPack = Sprite.CreateNew("ui/shop_tweaks_pack");
        shopTweaksPack.SetPosRatio(591, 58);
        shopBuyOverlay = Sprite.CreateNew("ui/shop_buy");
        shopOwnedOverlay = Sprite.CreateNew("ui/shop_owned");

        player = new Player();
        // Preview player for the tweaks screen, driven by Update and drawn at layout point (937,
        // 190).
        player.Load(screenWidth, screenHeight, ratio);

        pixels = new PixelExplosions();
        // Particle effects shown when the preview player is tapped.
        pixels.Load(ratio, null);

        ember = new Ember();
        ember.Load(screenWidth, screenHeight, ratio);

        // used for color fade text on campaign levels
        numberColorFade = 1;
        numberColorDir = 1;
        // Holds 240 frames of the fade, more than the 72-frame lag the tenth tile reads.
        colorList = new int[240];

        this.screenWidth = screenWidth;
        this.screenHeight = screenHeight;
        this.ratio = ratio;

        menuState = MenuState.MAIN_MENU;

        // Makes the first Start copy the real credits into both display and target, so the counter
        // does not roll up from zero.
        creditsFirstInit = true;

        (menuPauseMusic, menuPauseSfx, menuPauseVib) = DB.GetSfx();

        // Both alphas start at 255, so each entry matches its target on the first draw and picks a
        // random target right away.
        glowColor = new GlowColor[6];

        for (int i = 0; i < glowColor.Length; i++)
        {
            glowColor[i].ColorAlpha = 255;
            glowColor[i].TargetColorAlpha = 255;
        }

        rand = new Random();

        // Must follow the creation of player and pixels, which this call uses.
        ReloadTweakValues();
    }

    /// <summary>
    /// Copies the saved tweak values from DB into the local fields and restarts the preview player
    /// with the saved colors. Any changes made without a license are discarded here.
    /// </summary>
    internal void ReloadTweakValues()
    {
        tweakEndlessHealth = DB.TweakEndlessHealth;
        tweakEndlessAmmo = DB.TweakEndlessAmmo;
        tweakUnlockMaps = DB.TweakUnlockMaps;

        tweakBodyColor = DB.TweakBodyColor;
        tweakHelmetColor = DB.TweakHelmetColor;

        tweakVoicePitch = DB.TweakVoicePitch;
        tweakGoreLevel = DB.TweakGoreLevel;

        // Colors are applied after Init so the preview shows the saved body and helmet colors.
        player.Init();

        player.SetBodyColor(tweakBodyColor);
        player.SetHelmetColor(tweakHelmetColor);

        // Drops particles left over from an earlier visit to the tweaks screen.
        pixels.Clear();
    }

    internal void PlayMusic()
    {
        // Plays the menu song on loop at half volume.
        MediaPlayer.Play(menuSong);
        MediaPlayer.Volume = 0.5f;
        MediaPlayer.IsRepeating = true;
    }

    internal void StopMusic()
    {
        MediaPlayer.Stop();
    }

    /// <summary>
    /// Prepares the menu each time it is entered: music follows the saved music setting, and tweak
    /// values and embers are reset.
    /// </summary>
    internal void Start(LevelMgr levelMgr)
    {
        // Any exception from starting playback is ignored, so the menu still opens without music.
        try {
            if (menuPauseMusic)
                PlayMusic();
        } catch(Exception) { }

        if (creditsFirstInit)
        {
            creditsFirstInit = false;
            // Seeds the display and the target together so the first display is exact; later
            // Starts keep the shown value and let Update animate the change.
            creditsNum = targetCreditsNum = levelMgr.Credits;
        }

        ReloadTweakValues();

        ember.Init();
    }

    /// <summary>
    /// Hit test in layout units: the box runs from (left, top) to (left + width, top + height),
    /// scaled by ratio and offset by checkRect's corner. Example: ratio 0.5, checkRect.X 100, left
    /// 28, width 204 gives x strictly between 114 and 216. Edge pixels never count, and a hit plays
    /// the tap sound.
    /// </summary>
    bool TouchRect(float touchX, float touchY, Rectangle checkRect, int left, int top, int width, int height, bool playSound = true)
    {
        // Strict comparisons keep taps on a shared border from hitting two adjacent boxes.
        bool result = touchX > checkRect.X + (left * ratio) && touchX < checkRect.X + (left + width) * ratio &&
                      touchY > checkRect.Y + (top * ratio) && touchY < checkRect.Y + (top + height) * ratio;
        if (result && playSound)
            menuTap.Play();

        return result;
    }

    /// <summary>
    /// Re-reads the sound settings so the pause overlay shows the saved state before drawing.
    /// </summary>
    internal void ShowPauseMenu()
    {
        (menuPauseMusic, menuPauseSfx, menuPauseVib) = DB.GetSfx();
    }

    // return pair of ints, used only if touched a campaign level
    internal ValueTuple<int, int> Update(TapInfo tapInfo, LevelMgr levelMgr)
    {
        // Returns (-1, -1) when the caller has nothing to do, (episode, level) when an unlocked
        // level tile is tapped, and (-2, -2) on entering the shop or on the very first launch. It
        // returns (-2, MAIN_MENU_RESET) after a progress reset. Embers, credits, preview and
        // license checks advance on every call, tapped or not.
        ember.Update();

        // Only taps change state; the animation code below runs on every call.
        if (tapInfo.isTap)
        {
            touchX = tapInfo.position.X;
            touchY = tapInfo.position.Y;

            if (menuState == MenuState.MAIN_MENU)
            {
                // Each main menu button is a box in main-panel layout units; the first hit wins
                // because of the else-if chain.
                if (TouchRect(touchX, touchY, mainMenuRect, 28, 113, 204, 122))
                {
                    menuState = MenuState.CAMPAIGN;
                }
                else if (TouchRect(touchX, touchY, mainMenuRect, 258, 18, 178, 106))
                {
                    menuState = MenuState.WAVES;
                }
                else if (TouchRect(touchX, touchY, mainMenuRect, 461, 128, 178, 106))
                {
                    menuState = MenuState.WALL;
                }
                else if (TouchRect(touchX, touchY, mainMenuRect, 902, 23, 213, 212))
                {
                    menuState = MenuState.ARMORY;
                }
            }
            else if(menuState == MenuState.CAMPAIGN)
            {
                // back button
                if (TouchRect(touchX, touchY, epMenuRect, 20, 56, 162, 104))
                {
                    menuState = MenuState.MAIN_MENU;
                }
                else if (TouchRect(touchX, touchY, epMenuRect, 223, 107, 144, 109))
                {
                    menuState = MenuState.CAMP_EP1;
                }
                else if (TouchRect(touchX, touchY, epMenuRect, 391, 38, 144, 109))
                {
                    menuState = MenuState.CAMP_EP2;
                }
                else if (TouchRect(touchX, touchY, epMenuRect, 559, 107, 144, 109))
                {
                    menuState = MenuState.CAMP_EP3;
                }
                else if (TouchRect(touchX, touchY, epMenuRect, 727, 38, 144, 109))
                {
                    menuState = MenuState.CAMP_EP4;
                }
                else if (TouchRect(touchX, touchY, epMenuRect, 895, 107, 144, 109))
                {
                    menuState = MenuState.CAMP_EP5;
                }
            }
            else if(menuState >= MenuState.CAMP_EP1 && menuState <= MenuState.WALL)
            {
                if (TouchRect(touchX, touchY, epMenuRect, 20, 56, 162, 104))
                {
                    // WAVES and WALL are reached from the main menu, so they return there; any
                    // other state in the range, including WAVES11 and WAVES12, returns to
                    // CAMPAIGN.
                    if (menuState == MenuState.WAVES || menuState == MenuState.WALL)
                    {
                        menuState = MenuState.MAIN_MENU;
                    }
                    else
                    {
                        menuState = MenuState.CAMPAIGN;
                    }
                }
                else
                {
                    for (int y = 0; y < LEVEL_ROWS; y++)
                        for (int x = 0; x < LEVEL_COLUMNS; x++)
                        {
                            // Same tile geometry as in DrawMenu, so the tap boxes match the drawn
                            // tiles.
                            levelMenuRect.X = (int)(levelsLeft + x * levelTileWidth * 1.2f);
                            levelMenuRect.Y = (int)(levelsTop + y * levelTileWidth * 1.2f);
                            levelMenuRect.Width = (int)levelTileWidth;
                            levelMenuRect.Height = (int)levelTileWidth;

                            int levelIndex = y * LEVEL_COLUMNS + x;
                            // For example, CAMP_EP3 (4) gives episode 2, WAVES (11) gives 9, and
                            // tile x = 3, y = 1 gives level 8.
                            int episodeIndex = menuState - MenuState.CAMP_EP1;

                            // && binds tighter than ||: a tile is tappable if it is unlocked, or
                            // if the unlock-maps tweak is on and the level exists.
                            if (levelMgr.IsLevelUnlocked(episodeIndex, levelIndex) ||
                                DB.TweakUnlockMaps && levelMgr.IsLevelFound(episodeIndex, levelIndex))
                            {
                                // Dividing by ratio turns the pixel size back into layout units,
                                // since TouchRect multiplies by ratio again.
                                if (TouchRect(touchX, touchY, levelMenuRect, 0, 0, (int)(levelMenuRect.Width / ratio), (int)(levelMenuRect.Height / ratio)))
                                {
                                    // Records the tapped tile for the star animation, then returns
                                    // at once, skipping the credits animation and license checks
                                    // for this call.
                                    starScaleFactor = 10;
                                    currentEpisode = episodeIndex;
                                    currentLevel = levelIndex;

                                    return (episodeIndex, levelIndex);
                                }
                            }
                        }
                }
            }
            else if(menuState == MenuState.ARMORY)
            {
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 20, 56, 162, 104))
                {
                    menuState = MenuState.MAIN_MENU;
                }
                else if (TouchRect(touchX, touchY, armoryMenu.DstRect, 206, 113, 202, 122))
                {
                    menuState = MenuState.ARM_WEAPONS;
                    // Refreshes the tree's credits before it is shown.
                    upgradeTreeWeapons.ReloadCredits();
                }
                else if (TouchRect(touchX, touchY, armoryMenu.DstRect, 416, 19, 202, 122))
                {
                    menuState = MenuState.ARM_GEAR;
                    upgradeTreeGear.ReloadCredits();
                }
                else if (TouchRect(touchX, touchY, armoryMenu.DstRect, 626, 113, 202, 122))
                {
                    menuState = MenuState.ARM_TWEAKS;
                    // Disarms the reset switch and reloads tweaks from DB, so unsaved changes from
                    // an earlier visit are dropped.
                    tweakResetProgress = false;
                    ReloadTweakValues();
                }
                else if (TouchRect(touchX, touchY, armoryMenu.DstRect, 854, 19, 202, 122))
                {
                    menuState = MenuState.ARM_SHOP;
                    // Returns at once so the caller can prepare the shop's licensing on entry.
                    return (-2, -2); // load the licensing on phone
                }
            }
            else if(menuState == MenuState.ARM_WEAPONS)
            {
                // The back check is not exclusive: the same tap is still passed to the tree below.
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 20, 56, 162, 104))
                {
                    menuState = MenuState.ARMORY;
                }

                // A true result means credits changed. They are re-read from levelMgr, and
                // creditsMatch forces a fresh animation step toward the new total.
                if (upgradeTreeWeapons.Tap(tapInfo.position, menuTap))
                {
                    levelMgr.UpdateCredits();
                    creditsMatch = true;
                    targetCreditsNum = levelMgr.Credits;
                }
            }
            else if (menuState == MenuState.ARM_GEAR)
            {
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 20, 56, 162, 104))
                {
                    menuState = MenuState.ARMORY;
                }

                if (upgradeTreeGear.Tap(tapInfo.position, menuTap))
                {
                    levelMgr.UpdateCredits();
                    creditsMatch = true;
                    targetCreditsNum = levelMgr.Credits;
                }
            }
            else if(menuState == MenuState.ARM_TWEAKS)
            {
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 20, 56, 162, 104))
                {
                    menuState = MenuState.ARMORY;
                }

                // The three switch rows are 51 units tall, at tops 10, 61 and 112; strict bounds
                // keep the shared edges from toggling two rows.
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 232, 10, 254, 51))
                {
                    tweakEndlessHealth = !tweakEndlessHealth;
                    // The toggle always takes effect on screen but is saved only with the tweaks
                    // license; SetTweaks writes all three flags and UpdateTweaks stores them.
                    if(DB.LicenseTweaks)
                    {
                        DB.SetTweaks(tweakEndlessHealth, tweakEndlessAmmo, tweakUnlockMaps);
                        DB.UpdateTweaks();
                    }
                }
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 232, 61, 254, 51))
                {
                    tweakEndlessAmmo = !tweakEndlessAmmo;
                    if (DB.LicenseTweaks)
                    {
                        DB.SetTweaks(tweakEndlessHealth, tweakEndlessAmmo, tweakUnlockMaps);
                        DB.UpdateTweaks();
                    }
                }
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 232, 112, 254, 51))
                {
                    tweakUnlockMaps = !tweakUnlockMaps;
                    if (DB.LicenseTweaks)
                    {
                        DB.SetTweaks(tweakEndlessHealth, tweakEndlessAmmo, tweakUnlockMaps);
                        DB.UpdateTweaks();
                    }
                }
                // First step of the reset: this switch only arms or disarms the confirm button.
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 421, 183, 71, 57))
                {
                    tweakResetProgress = !tweakResetProgress;
                }
                // Second step: the confirm region (x 225 to 388) does not overlap the arm switch
                // (x 421 to 492), so one tap cannot arm and confirm together.
                if (tweakResetProgress && TouchRect(touchX, touchY, armoryMenu.DstRect, 225, 179, 163, 66))
                {
                    // After wiping progress, the owned upgrades, credits and level progress are
                    // re-read so every view matches the cleared data.
                    DB.ResetProgress();
                    tweakResetProgress = false;
                    upgradeTreeWeapons.UpdateOwned();
                    upgradeTreeGear.UpdateOwned();
                    levelMgr.UpdateCredits();
                    creditsMatch = true;
                    targetCreditsNum = levelMgr.Credits;

                    levelMgr.UpdateProgress();
                    // Returns at once so the caller can react to the reset.
                    return (-2, MAIN_MENU_RESET); // to only update the tweak file
                }

                // Body-color strip: a 452-unit row of 25-unit swatches starting at layout x 542.
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 542, 21, 452, 42))
                {
                    // Example at ratio 1: a tap 600 units right of the panel's left gives (600 -
                    // 542) / 25 = 2, so index 2 (LightGray). The clamps keep taps in the strip's
                    // last units inside the palette.
                    int index = (int)((touchX - armoryMenu.Left - (542 * ratio)) / (25 * ratio));
                    if (index < 0)
                        index = 0;
                    if (index > tweakColors.Length - 1)
                        index = tweakColors.Length - 1;

                    tweakBodyColor = tweakColors[index];
                    if(DB.LicenseTweaks)
                    {
                        DB.SetPlayerTweaks(tweakBodyColor, tweakHelmetColor, tweakVoicePitch, tweakGoreLevel);
                        DB.UpdateTweaks();
                    }
                    // The preview updates whether or not the choice is saved.
                    player.SetBodyColor(tweakBodyColor);
                }
                // Helmet strip: same swatch math as the body strip, in the row at layout y 94.
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 542, 94, 452, 42))
                {
                    int index = (int)((touchX - armoryMenu.Left - (542 * ratio)) / (25 * ratio));
                    if (index < 0)
                        index = 0;
                    if (index > tweakColors.Length - 1)
                        index = tweakColors.Length - 1;

                    tweakHelmetColor = tweakColors[index];
                    if (DB.LicenseTweaks)
                    {
                        DB.SetPlayerTweaks(tweakBodyColor, tweakHelmetColor, tweakVoicePitch, tweakGoreLevel);
                        DB.UpdateTweaks();
                    }
                    player.SetHelmetColor(tweakHelmetColor);
                }
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 553, 162, 298, 48))
                {
                    // Slider marks are 58 units apart starting at 583; adding 29 before dividing
                    // snaps a tap to the nearest mark. Example: a tap at layout x 699 gives (116 +
                    // 29) / 58 = 2.5, truncated to 2.
                    int index = (int)((touchX - armoryMenu.Left - (583 * ratio) + (29 * ratio)) / (58 * ratio));
                    // Mark 2 gives pitch 0 and each mark is 0.5 apart. The strip's right end gives
                    // (851 - 583 + 29) / 58 = 5, or 1.5, clamped to 1.
                    tweakVoicePitch = (index - 2) / 2f;
                    if (tweakVoicePitch < -1)
                        tweakVoicePitch = -1;
                    else if (tweakVoicePitch > 1)
                        tweakVoicePitch = 1;

                    if (DB.LicenseTweaks)
                    {
                        DB.SetPlayerTweaks(tweakBodyColor, tweakHelmetColor, tweakVoicePitch, tweakGoreLevel);
                        DB.UpdateTweaks();
                    }
                    player.SetVoicePitch(tweakVoicePitch);
                }
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 553, 219, 298, 48))
                {
                    // Same nearest-mark math as the pitch slider, but the mark number is used
                    // directly as a gore level from 0 to 4.
                    int index = (int)((touchX - armoryMenu.Left - (583 * ratio) + (29 * ratio)) / (58 * ratio));
                    if (index < 0)
                        index = 0;
                    else if (index > 4)
                        index = 4;

                    tweakGoreLevel = index;
                    if (DB.LicenseTweaks)
                    {
                        DB.SetPlayerTweaks(tweakBodyColor, tweakHelmetColor, tweakVoicePitch, tweakGoreLevel);
                        DB.UpdateTweaks();
                    }
                    // The new gore level goes straight to the particle preview.
                    pixels.SetGoreLevel(tweakGoreLevel);
                }
                // Tapping the preview player plays no menu sound (playSound false); it triggers a
                // hit reaction and particles instead.
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 880, 145, 114, 90, false))
                {
                    player.Hit(0, true);

                    int x = (int)((937 * ratio) + armoryTweakMenu.Left);
                    int y = (int)((190 * ratio) + armoryTweakMenu.Top);
                    // Angle from the tap point toward the preview's centre at layout (937, 190),
                    // used as the direction of the particle burst.
                    float angle = (float)Math.Atan2(y - touchY, x - touchX);
                    pixels.Add(x, y, PixelExplosions.Type.ENEMY_HIT, angle);
                }
            }
            else if(menuState == MenuState.ARM_SHOP)
            {
                if (TouchRect(touchX, touchY, armoryMenu.DstRect, 20, 56, 162, 104))
                {
                    menuState = MenuState.ARMORY;
                }

                // Each card responds only while its item is not owned. Licenses.WantToBuyItem
                // records which item was asked for: 0 starter credits, 1 ultimate credits, 2
                // tweaks pack.
                if (!DB.LicenseCreditsStarter && TouchRect(touchX, touchY, armoryMenu.DstRect, 231, 58, 140, 120))
                {
                    Licenses.WantToBuyItem = 0;
                }
                if (!DB.LicenseCreditsUltimate && TouchRect(touchX, touchY, armoryMenu.DstRect, 411, 58, 140, 120))
                {
                    Licenses.WantToBuyItem = 1;
                }
                if (!DB.LicenseTweaks && TouchRect(touchX, touchY, armoryMenu.DstRect, 591, 58, 140, 120))
                {
                    Licenses.WantToBuyItem = 2;
                }
            }
        }

        // animate displayed value of credits to the target value, sort of a drain effect but additive
        if ((int)creditsNum != (int)targetCreditsNum)
        {
            if (creditsMatch)
            {
                // The gap is split into 90 steps. Example: from 100 to 1000 the step is 10; at 980
                // the remaining 20 is under 3 steps (30), so the value snaps to 1000.
                creditsDelta = (targetCreditsNum - creditsNum) / 90f;

                // The step is then fixed until the target is reached, so a target change mid-run
                // keeps the old step.
                creditsMatch = false;
            }
            creditsNum += creditsDelta;

            // snap if we come close to our target
            if (Math.Abs(creditsNum - targetCreditsNum) < Math.Abs(creditsDelta * 3))
                creditsNum = targetCreditsNum;
        }
        else
        {
            // Once display and target agree, the next change gets a fresh step.
            creditsMatch = true;
        }

        // Both run on every call so the tweaks preview keeps moving between taps.
        player.Update(null);
        pixels.Update();

        // On the first launch the launch counter is bumped and (-2, -2) is returned once; the
        // count is no longer 0 on later calls.
        if(DB.LicenseNumLaunches == 0)
        {
            DB.IncLicenseNumLaunches();
            return (-2, -2);
        }

        // A license flag that changed since the last call, such as after a purchase, moves the
        // credits target to the value in DB.
        if(hasLicenseCreditsStarter != DB.LicenseCreditsStarter)
        {
            hasLicenseCreditsStarter = DB.LicenseCreditsStarter;
            targetCreditsNum = DB.GetCredits();
        }
        if (hasLicenseCreditsUltimate != DB.LicenseCreditsUltimate)
        {
            hasLicenseCreditsUltimate = DB.LicenseCreditsUltimate;
            targetCreditsNum = DB.GetCredits();
        }


        // Nothing for the caller to do this call.
        return (-1, -1);
    }

    /// <summary>
    /// Hit-tests the pause panel's five rows at layout tops 54, 134, 214, 294 and 374, each 64
    /// units high. It toggles and saves the tapped setting and returns a PAUSE_ constant, or 0 when
    /// nothing actionable was hit.
    /// </summary>
    internal int CheckPauseMenu(int touchX, int touchY, bool checkExitButton = true)
    {
        if (TouchRect(touchX, touchY, menuPause.CheckRect, 35, 54, 261, 64))
        {
            return PAUSE_RESUME;
        }
        else if (TouchRect(touchX, touchY, menuPause.CheckRect, 35, 134, 261, 64))
        {
            // Music is only flagged and saved here; the returned code lets the caller start or
            // stop playback.
            menuPauseMusic = !menuPauseMusic;
            DB.SetSfx(menuPauseMusic, menuPauseSfx, menuPauseVib);

            if (menuPauseMusic)
                return PAUSE_MUSIC_ON;
            else
                return PAUSE_MUSIC_OFF;
        }
        else if (TouchRect(touchX, touchY, menuPause.CheckRect, 35, 214, 261, 64))
        {
            // Sound effects are muted or unmuted here through the master volume, so this branch
            // falls through and returns 0.
            menuPauseSfx = !menuPauseSfx;
            DB.SetSfx(menuPauseMusic, menuPauseSfx, menuPauseVib);

            if(menuPauseSfx)
                SoundEffect.MasterVolume = 1;
            else
                SoundEffect.MasterVolume = 0;
        }
        else if (TouchRect(touchX, touchY, menuPause.CheckRect, 35, 294, 261, 64))
        {
            menuPauseVib = !menuPauseVib;
            DB.SetSfx(menuPauseMusic, menuPauseSfx, menuPauseVib);

            if (menuPauseVib)
                return PAUSE_VIBRATE_ON;
            else
                return PAUSE_VIBRATE_OFF;
        }
        else if (checkExitButton && TouchRect(touchX, touchY, menuPause.CheckRect, 35, 374, 261, 64))
        {
            return PAUSE_QUIT;
        }

        return 0;
    }

    /// <summary>
    /// Draws the layers in order: background embers, logos and credits, the screen chosen by
    /// menuState, then foreground embers. It also advances the glow alphas and the level-number
    /// fade, so those run at draw rate.
    /// </summary>
    internal void DrawMenu(SpriteBatch spriteBatch, LevelMgr levelMgr)
    {
        ember.Draw(spriteBatch, true);

        spriteBatch.Draw(v2Texture, v2Rect, Color.White);
        spriteBatch.Draw(yearTexture, yearRect, Color.White);
        spriteBatch.Draw(evmevikTexture, evmevikRect, Color.White);
        credits.BasicDraw(spriteBatch);
        // Digits start half a digit width right of the label and are centred vertically on it;
        // creditsNum is truncated to an int.
        Numbers.Draw(spriteBatch, credits.Right + Numbers.Width / 2, credits.Top + (credits.Height - Numbers.Height) / 2, (int)creditsNum, Color.White);

        if(menuState == MenuState.MAIN_MENU)
        {
            // Glows behind the four main buttons. SetPosRatio gives a layout point on the panel,
            // and BasicDrawAddPos offsets by the panel corner minus half the glow size, so the
            // point becomes the glow's centre.
            highlightSprite.SetDisplaySize((int)(ratio * 340), (int)(ratio * 220));
            highlightSprite.SetColor(Color.FromNonPremultiplied(255, 20, 0, glowColor[0].ColorAlpha - 10));
            highlightSprite.SetPosRatio(130, 174);
            highlightSprite.BasicDrawAddPos(spriteBatch, mainMenuRect.X - highlightSprite.Width / 2, mainMenuRect.Y - highlightSprite.Height / 2);

            highlightSprite.SetDisplaySize((int)(ratio * 290), (int)(ratio * 190));
            highlightSprite.SetColor(Color.FromNonPremultiplied(255, 20, 0, glowColor[1].ColorAlpha - 10));
            highlightSprite.SetPosRatio(347, 71);
            highlightSprite.BasicDrawAddPos(spriteBatch, mainMenuRect.X - highlightSprite.Width / 2, mainMenuRect.Y - highlightSprite.Height / 2);

            highlightSprite.SetDisplaySize((int)(ratio * 290), (int)(ratio * 190));
            highlightSprite.SetColor(Color.FromNonPremultiplied(255, 20, 0, glowColor[2].ColorAlpha - 10));
            highlightSprite.SetPosRatio(550, 181);
            highlightSprite.BasicDrawAddPos(spriteBatch, mainMenuRect.X - highlightSprite.Width / 2, mainMenuRect.Y - highlightSprite.Height / 2);

            highlightSprite.SetDisplaySize((int)(ratio * 380), (int)(ratio * 380));
            highlightSprite.SetColor(Color.FromNonPremultiplied(255, 69, 0, glowColor[3].ColorAlpha));
            highlightSprite.SetPosRatio(1006, 126);
            highlightSprite.BasicDrawAddPos(spriteBatch, mainMenuRect.X - highlightSprite.Width / 2, mainMenuRect.Y - highlightSprite.Height / 2);

            spriteBatch.Draw(mainMenuTexture, mainMenuRect, Color.White);
            
        }
        else if (menuState == MenuState.CAMPAIGN)
        {
            // One glow per episode button, each in its own color; all pulse with glowColor[0].
            float boxWidth = 250, boxHeight = 190;
            Color c = Color.FromNonPremultiplied(255, 0, 0, glowColor[0].ColorAlpha - 20);

            highlightSprite.SetColor(c);
            highlightSprite.SetDisplaySize((int)(ratio * boxWidth), (int)(ratio * boxHeight));
            highlightSprite.SetPosRatio(295, 162);
            highlightSprite.BasicDrawAddPos(spriteBatch, epMenuRect.X - highlightSprite.Width / 2, epMenuRect.Y - highlightSprite.Height / 2);

            c = Color.FromNonPremultiplied(0, 255, 128, glowColor[0].ColorAlpha - 50);
            highlightSprite.SetColor(c);
            highlightSprite.SetDisplaySize((int)(ratio * boxWidth), (int)(ratio * boxHeight));
            highlightSprite.SetPosRatio(463, 92);
            highlightSprite.BasicDrawAddPos(spriteBatch, epMenuRect.X - highlightSprite.Width / 2, epMenuRect.Y - highlightSprite.Height / 2);

            c = Color.FromNonPremultiplied(0, 64, 100, glowColor[0].ColorAlpha);
            highlightSprite.SetColor(c);
            highlightSprite.SetDisplaySize((int)(ratio * boxWidth), (int)(ratio * boxHeight));
            highlightSprite.SetPosRatio(631, 162);
            highlightSprite.BasicDrawAddPos(spriteBatch, epMenuRect.X - highlightSprite.Width / 2, epMenuRect.Y - highlightSprite.Height / 2);

            c = Color.FromNonPremultiplied(128, 85, 0, glowColor[0].ColorAlpha);
            highlightSprite.SetColor(c);
            highlightSprite.SetDisplaySize((int)(ratio * boxWidth), (int)(ratio * boxHeight));
            highlightSprite.SetPosRatio(799, 92);
            highlightSprite.BasicDrawAddPos(spriteBatch, epMenuRect.X - highlightSprite.Width / 2, epMenuRect.Y - highlightSprite.Height / 2);

            c = Color.FromNonPremultiplied(255, 0, 0, glowColor[0].ColorAlpha);
            highlightSprite.SetColor(c);
            highlightSprite.SetDisplaySize((int)(ratio * boxWidth), (int)(ratio * boxHeight));
            highlightSprite.SetPosRatio(967, 162);
            highlightSprite.BasicDrawAddPos(spriteBatch, epMenuRect.X - highlightSprite.Width / 2, epMenuRect.Y - highlightSprite.Height / 2);

            spriteBatch.Draw(epMenuTexture, epMenuRect, Color.White);
        }
        else if (menuState >= MenuState.CAMP_EP1 && menuState <= MenuState.WALL)
        {
            // Shrinks the enlarged progress icons of the last tapped tile by one step per draw.
            if (starScaleFactor > 0)
                starScaleFactor--;

            spriteBatch.Draw(epSubMenuTexture, epMenuRect, Color.White);

            // note the fade does not appear because there are darkslategray textures pasted atop
            numberColorFade += numberColorDir;
            // Reverses at 510 and 0, so halving gives a 0 to 255 value that rises and falls.
            if (numberColorFade >= 255 + 255)
                numberColorDir = -1;
            else if (numberColorFade <= 0)
                numberColorDir = 1;

            // The newest sample goes in the last slot and the array then shifts down one.
            // colorList[k] therefore holds the value from about 239 - k frames ago.
            colorList[colorList.Length - 1] = numberColorFade / 2;

            for (int j = 0; j < colorList.Length - 1; j++)
            {
                colorList[j] = colorList[j + 1];
            }

            Color c;
            int episodeIndex = menuState - MenuState.CAMP_EP1;
            // Episodes 1 to 3 reuse the glow colors from the episode picker; episode 0, episode 4,
            // WAVES and WALL fall to the red default.
            switch (episodeIndex)
            {
            case 1:
                c = Color.FromNonPremultiplied(0, 255, 128, glowColor[0].ColorAlpha - 50);
                break;
            case 2:
                c = Color.FromNonPremultiplied(0, 64, 100, glowColor[0].ColorAlpha);
                break;
            case 3:
                c = Color.FromNonPremultiplied(128, 85, 0, glowColor[0].ColorAlpha);
                break;
            default:
                c = Color.FromNonPremultiplied(255, 0, 0, glowColor[0].ColorAlpha - 10);
                break;
            }

            // Every unlocked tile in this screen shares the one color set here.
            highlightSprite.SetColor(c);

            // First pass: glow and tile art for unlocked tiles only. Numbers and icons are drawn
            // in a second pass so no glow covers a neighbour's text.
            for (int y = 0; y < LEVEL_ROWS; y++)
                for (int x = 0; x < LEVEL_COLUMNS; x++)
                {
                    levelMenuRect.X = (int)(levelsLeft + x * levelTileWidth * 1.2f);
                    levelMenuRect.Y = (int)(levelsTop + y * levelTileWidth * 1.2f);
                    levelMenuRect.Width = (int)levelTileWidth;
                    levelMenuRect.Height = (int)levelTileWidth;

                    // The level texture is a grid of 64-pixel cells, 5 across and 2 down, picked
                    // by the tile's column and row.
                    levelMenuSrcRect.X = (x * 64);
                    levelMenuSrcRect.Y = (y * 64);
                    levelMenuSrcRect.Width = 64;
                    levelMenuSrcRect.Height = 64;

                    int levelIndex = y * LEVEL_COLUMNS + x;
                    if (levelMgr.IsLevelUnlocked(episodeIndex, levelIndex) || 
                        DB.TweakUnlockMaps && levelMgr.IsLevelFound(episodeIndex, levelIndex))
                    {
                        // Glow is twice the tile size and centred on the tile.
                        highlightSprite.SetDisplaySize((int)(levelMenuRect.Width * 2.0), (int)(levelMenuRect.Height * 2.0));
                        highlightSprite.BasicDrawPos(spriteBatch, levelMenuRect.X + levelMenuRect.Width / 2 - highlightSprite.Width / 2, levelMenuRect.Y + levelMenuRect.Height / 2 - highlightSprite.Height / 2);

                        // The texture slot is the MenuState integer, the same mapping filled in
                        // Load.
                        spriteBatch.Draw(levelMenuTexture[(int)menuState], levelMenuRect, levelMenuSrcRect, Color.White);
                    }
                }

            for (int y = 0; y < LEVEL_ROWS; y++)
                for (int x = 0; x < LEVEL_COLUMNS; x++)
                {
                    levelMenuRect.X = (int)(levelsLeft + x * levelTileWidth * 1.2f);
                    levelMenuRect.Y = (int)(levelsTop + y * levelTileWidth * 1.2f);
                    levelMenuRect.Width = (int)levelTileWidth;
                    levelMenuRect.Height = (int)levelTileWidth;

                    levelMenuSrcRect.X = (x * 64);
                    levelMenuSrcRect.Y = (y * 64);
                    levelMenuSrcRect.Width = 64;
                    levelMenuSrcRect.Height = 64;

                    int levelIndex = y * LEVEL_COLUMNS + x;
                    if (levelMgr.IsLevelUnlocked(episodeIndex, levelIndex) || 
                       DB.TweakUnlockMaps && levelMgr.IsLevelFound(episodeIndex, levelIndex))
                    {
                        // Each tile reads the fade 8 frames later than the one before, so the
                        // red-to-white pulse ripples across the grid. Tile 9 reads colorList[72].
                        Color c2 = Color.FromNonPremultiplied(255, colorList[levelIndex * 8], colorList[levelIndex * 8], 255);

                        // Level numbers are shown 1-based and centred on the tile.
                        Numbers.Draw(spriteBatch, (int)(levelMenuRect.X + levelMenuRect.Width / 2f - Numbers.Width / 2f), 
                            (int)(levelMenuRect.Y + levelMenuRect.Height / 2f - Numbers.Height / 2f), levelIndex + 1, 
                            c2);

                        // WAVES tiles show only their number; every other grid, including WALL,
                        // also shows the three progress icons.
                        if (menuState != MenuState.WAVES)
                        {
                            (bool beatLevel, bool killedAllEnemies, bool gotAllCrystals) = levelMgr.GetLevelProgress(episodeIndex, levelIndex);

                            bool localMatch = false;
                            // Only the tile tapped last, and only if it was beaten, is enlarged.
                            // Each draw of it also restarts the credits animation toward
                            // levelMgr's total.
                            if (starScaleFactor > 0 && currentEpisode == episodeIndex && currentLevel == levelIndex && beatLevel)
                            {
                                localMatch = true;
                                creditsMatch = true;
                                targetCreditsNum = levelMgr.Credits;
                            }

                            if (localMatch)
                            {
                                // Size is multiplied by starScaleFactor (10 down to 1), and the
                                // icon is shifted to grow around its normal corner.
                                starRect.Width = (int)(starTexture.Width * ratio * starScaleFactor);
                                starRect.Height = (int)(starTexture.Height * ratio * starScaleFactor);
                                starRect.X = levelMenuRect.X - (starRect.Width - starTexture.Width) / 2;
                                starRect.Y = levelMenuRect.Y - (starRect.Height - starTexture.Height) / 2;
                            }
                            else
                            {
                                starRect.Width = (int)(starTexture.Width * ratio);
                                starRect.Height = (int)(starTexture.Height * ratio);
                                starRect.X = levelMenuRect.X;
                                starRect.Y = levelMenuRect.Y;
                            }

                            // Icons sit left to right at the tile's corner: level beaten, all
                            // enemies killed, all crystals collected.
                            if (beatLevel)
                                spriteBatch.Draw(progressCheckFullTex, starRect, Color.White);
                            else
                                spriteBatch.Draw(progressCheckEmptyTex, starRect, Color.White);

                            if (localMatch)
                            {
                                starRect.Width = (int)(starTexture.Width * ratio * starScaleFactor);
                                starRect.Height = (int)(starTexture.Height * ratio * starScaleFactor);
                                starRect.X = (levelMenuRect.X + starRect.Width) - (starRect.Width - starTexture.Width) / 2;
                                starRect.Y = levelMenuRect.Y - (starRect.Height - starTexture.Height) / 2;
                            }
                            else
                            {
                                starRect.Width = (int)(starTexture.Width * ratio);
                                starRect.Height = (int)(starTexture.Height * ratio);
                                starRect.X = levelMenuRect.X + starRect.Width;
                                starRect.Y = levelMenuRect.Y;
                            }

                            if (killedAllEnemies)
                                spriteBatch.Draw(progressEnemiesFullTex, starRect, Color.White);
                            else
                                spriteBatch.Draw(progressEnemiesEmptyTex, starRect, Color.White);

                            if (localMatch)
                            {
                                starRect.Width = (int)(starTexture.Width * ratio * starScaleFactor);
                                starRect.Height = (int)(starTexture.Height * ratio * starScaleFactor);
                                starRect.X = (levelMenuRect.X + 2 * starRect.Width) - (starRect.Width - starTexture.Width) / 2;
                                starRect.Y = levelMenuRect.Y - (starRect.Height - starTexture.Height) / 2;
                            }
                            else
                            {
                                starRect.Width = (int)(starTexture.Width * ratio);
                                starRect.Height = (int)(starTexture.Height * ratio);
                                // The third icon sits 2.2 icon widths in, a little more than the 2
                                // used while enlarged.
                                starRect.X = (int)(levelMenuRect.X + 2.2 * starRect.Width);
                                starRect.Y = levelMenuRect.Y;
                            }

                            if (gotAllCrystals)
                                spriteBatch.Draw(progressCrystalsFullTex, starRect, Color.White);
                            else
                                spriteBatch.Draw(progressCrystalsEmptyTex, starRect, Color.White);
                        }
                    }
                    else
                    {
                        // Locked tiles still show their art, tinted DarkSlateGray, with no number
                        // or icons.
                        spriteBatch.Draw(levelMenuTexture[(int)menuState], levelMenuRect, levelMenuSrcRect, Color.DarkSlateGray);
                    }
                }
        }
        else if(menuState == MenuState.ARMORY)
        {
            // Four glows behind the armory buttons, each pulsing on its own glowColor entry.
            float boxWidth = 320, boxHeight = 220;
            int alpha = 20;
            int green = 20, blue = 0;

            highlightSprite.SetDisplaySize((int)(ratio * boxWidth), (int)(ratio * boxHeight));
            highlightSprite.SetColor(Color.FromNonPremultiplied(255, green, blue, glowColor[0].ColorAlpha - alpha));
            highlightSprite.SetPosRatio(307, 175);
            highlightSprite.BasicDrawAddPos(spriteBatch, armoryMenu.Left - highlightSprite.Width / 2, armoryMenu.Top - highlightSprite.Height / 2);

            highlightSprite.SetDisplaySize((int)(ratio * boxWidth), (int)(ratio * boxHeight));
            highlightSprite.SetColor(Color.FromNonPremultiplied(255, green, blue, glowColor[1].ColorAlpha - alpha));
            highlightSprite.SetPosRatio(517, 80);
            highlightSprite.BasicDrawAddPos(spriteBatch, armoryMenu.Left - highlightSprite.Width / 2, armoryMenu.Top - highlightSprite.Height / 2);

            highlightSprite.SetDisplaySize((int)(ratio * boxWidth), (int)(ratio * boxHeight));
            highlightSprite.SetColor(Color.FromNonPremultiplied(255, green, blue, glowColor[2].ColorAlpha - alpha));
            highlightSprite.SetPosRatio(727, 175);
            highlightSprite.BasicDrawAddPos(spriteBatch, armoryMenu.Left - highlightSprite.Width / 2, armoryMenu.Top - highlightSprite.Height / 2);

            highlightSprite.SetDisplaySize((int)(ratio * boxWidth), (int)(ratio * boxHeight));
            highlightSprite.SetColor(Color.FromNonPremultiplied(255, green, blue, glowColor[3].ColorAlpha - alpha));
            highlightSprite.SetPosRatio(955, 80);
            highlightSprite.BasicDrawAddPos(spriteBatch, armoryMenu.Left - highlightSprite.Width / 2, armoryMenu.Top - highlightSprite.Height / 2);

            armoryMenu.BasicDraw(spriteBatch);
        }
        else if(menuState == MenuState.ARM_WEAPONS)
        {
            armoryWeaponMenu.BasicDraw(spriteBatch);
            upgradeTreeWeapons.Draw(spriteBatch, font);
        }
        else if (menuState == MenuState.ARM_GEAR)
        {
            armoryGearMenu.BasicDraw(spriteBatch);
            upgradeTreeGear.Draw(spriteBatch, font);
        }
        else if(menuState == MenuState.ARM_TWEAKS)
        {
            // Switches, sliders and the spinning preview are all placed relative to the tweaks
            // panel's top-left.
            armoryTweakMenu.BasicDraw(spriteBatch);

            if(tweakEndlessHealth)
            {
                menuSwitchEnabled.SetPosRatio(430, 22);
                menuSwitchEnabled.BasicDrawAddPos(spriteBatch, armoryTweakMenu.Left, armoryTweakMenu.Top);
            }
            else
            {
                menuSwitchDisabled.SetPosRatio(430, 22);
                menuSwitchDisabled.BasicDrawAddPos(spriteBatch, armoryTweakMenu.Left, armoryTweakMenu.Top);
            }

            if (tweakEndlessAmmo)
            {
                menuSwitchEnabled.SetPosRatio(430, 72);
                menuSwitchEnabled.BasicDrawAddPos(spriteBatch, armoryTweakMenu.Left, armoryTweakMenu.Top);
            }
            else
            {
                menuSwitchDisabled.SetPosRatio(430, 72);
                menuSwitchDisabled.BasicDrawAddPos(spriteBatch, armoryTweakMenu.Left, armoryTweakMenu.Top);
            }

            if (tweakUnlockMaps)
            {
                menuSwitchEnabled.SetPosRatio(430, 122);
                menuSwitchEnabled.BasicDrawAddPos(spriteBatch, armoryTweakMenu.Left, armoryTweakMenu.Top);
            }
            else
            {
                menuSwitchDisabled.SetPosRatio(430, 122);
                menuSwitchDisabled.BasicDrawAddPos(spriteBatch, armoryTweakMenu.Left, armoryTweakMenu.Top);
            }

            if (tweakResetProgress)
            {
                menuSwitchEnabled.SetPosRatio(430, 198);
                menuSwitchEnabled.BasicDrawAddPos(spriteBatch, armoryTweakMenu.Left, armoryTweakMenu.Top);
            }
            else
            {
                menuSwitchDisabled.SetPosRatio(430, 198);
                menuSwitchDisabled.BasicDrawAddPos(spriteBatch, armoryTweakMenu.Left, armoryTweakMenu.Top);

                // The disable frame covers the reset button until the reset switch is armed.
                menuDisableFrame.BasicDrawAddPos(spriteBatch, armoryTweakMenu.Left, armoryTweakMenu.Top);
            }

            // Marks that endless health or ammo is on.
            if (tweakEndlessHealth || tweakEndlessAmmo)
                menuNoScore.BasicDrawAddPos(spriteBatch, armoryTweakMenu.Left, armoryTweakMenu.Top);

            // Pitch -1 to 1 moves the chevron 116 units either side of 699, so it lands on marks
            // 583 to 815, the same spacing Update uses.
            menuChevron.SetPos((int)((699 * ratio) + (tweakVoicePitch * 116 * ratio)), 176 * ratio);
            menuChevron.BasicDrawAddPos(spriteBatch, armoryTweakMenu.Left, armoryTweakMenu.Top);

            // Gore levels 0 to 4 place the chevron on the marks from 583 in 58-unit steps.
            menuChevron.SetPos((int)((583 * ratio) + (tweakGoreLevel * 58 * ratio)), 234 * ratio);
            menuChevron.BasicDrawAddPos(spriteBatch, armoryTweakMenu.Left, armoryTweakMenu.Top);

            if(!DB.LicenseTweaks)
            {
                // The warning is drawn below the panel, centred, at 1/1.8 of the ratio.
                string str = StripBadChars("No tweaks pack license. Changes will not be saved.");
                float fontRatio = ratio / 1.8f;
                Vector2 strSize = font.MeasureString(str) * fontRatio;

                spriteBatch.DrawString(font, str, new Vector2(armorySubMenu.Left + armorySubMenu.Width / 2 - strSize.X / 2, armorySubMenu.Top + armorySubMenu.Height + 20 * ratio),
                    Color.Red, 0, new Vector2(), fontRatio, SpriteEffects.None, 0);
            }

            float x = (937 * ratio) + armoryTweakMenu.Left;
            float y = (190 * ratio) + armoryTweakMenu.Top;

            // Turns the preview 0.01 radians per draw.
            tweakBodyAngle += 0.01f;
            player.SetAngle(tweakBodyAngle);
            player.Draw(spriteBatch, (int)(x), (int)(y), 0, 0);
            // Particles are drawn after the player so the hit burst shows over it.
            pixels.DrawActive(spriteBatch, 0, 0);
            pixels.DrawInactive(spriteBatch, 0, 0);
        }
        else if(menuState == MenuState.ARM_SHOP)
        {
            // Each card shows an owned overlay if licensed, or a buy overlay plus its price string
            // if not.
            armorySubMenu.BasicDraw(spriteBatch);
            shopCreditsStarter.BasicDrawAddPos(spriteBatch, armorySubMenu.Left, armorySubMenu.Top);
            shopCreditsUltimate.BasicDrawAddPos(spriteBatch, armorySubMenu.Left, armorySubMenu.Top);
            shopTweaksPack.BasicDrawAddPos(spriteBatch, armorySubMenu.Left, armorySubMenu.Top);

            if (DB.LicenseCreditsStarter)
            {
                shopOwnedOverlay.SetPosRatio(231, 58);
                shopOwnedOverlay.BasicDrawAddPos(spriteBatch, armorySubMenu.Left, armorySubMenu.Top);
            }
            else
            {
                shopBuyOverlay.SetPosRatio(231, 58);
                shopBuyOverlay.BasicDrawAddPos(spriteBatch, armorySubMenu.Left, armorySubMenu.Top);

                string str = StripBadChars(Licenses.StringCreditsStarterPack);
                float fontRatio = ratio / 1.3f;
                Vector2 strSize = font.MeasureString(str) * fontRatio;

                // Centred at layout x 301, which is 231 + 70, the middle of the 140-wide card, and
                // 188 units below the panel top.
                spriteBatch.DrawString(font, str, new Vector2(armorySubMenu.Left + 301 * ratio - strSize.X / 2, armorySubMenu.Top + 188 * ratio),
                    Color.White, 0, new Vector2(), fontRatio, SpriteEffects.None, 0);
            }

            if (DB.LicenseCreditsUltimate)
            {
                shopOwnedOverlay.SetPosRatio(411, 58);
                shopOwnedOverlay.BasicDrawAddPos(spriteBatch, armorySubMenu.Left, armorySubMenu.Top);
            }
            else
            {
                shopBuyOverlay.SetPosRatio(411, 58);
                shopBuyOverlay.BasicDrawAddPos(spriteBatch, armorySubMenu.Left, armorySubMenu.Top);

                string str = StripBadChars(Licenses.StringCreditsUltimatePack);
                float fontRatio = ratio / 1.3f;
                Vector2 strSize = font.MeasureString(str) * fontRatio;

                // Centred at 481, the middle of the second card (411 + 70).
                spriteBatch.DrawString(font, str, new Vector2(armorySubMenu.Left + 481 * ratio - strSize.X / 2, armorySubMenu.Top + 188 * ratio),
                    Color.White, 0, new Vector2(), fontRatio, SpriteEffects.None, 0);
            }

            if (DB.LicenseTweaks)
            {
                shopOwnedOverlay.SetPosRatio(591, 58);
                shopOwnedOverlay.BasicDrawAddPos(spriteBatch, armorySubMenu.Left, armorySubMenu.Top);
            }
            else
            {
                shopBuyOverlay.SetPosRatio(591, 58);
                shopBuyOverlay.BasicDrawAddPos(spriteBatch, armorySubMenu.Left, armorySubMenu.Top);

                string str = StripBadChars(Licenses.StringTweakPack);
                float fontRatio = ratio / 1.3f;
                Vector2 strSize = font.MeasureString(str) * fontRatio;

                // Centred at 661, the middle of the third card (591 + 70).
                spriteBatch.DrawString(font, str, new Vector2(armorySubMenu.Left + 661 * ratio - strSize.X / 2, armorySubMenu.Top + 188 * ratio),
                    Color.White, 0, new Vector2(), fontRatio, SpriteEffects.None, 0);
            }
        }

        // Each alpha moves one step per draw toward its target. Within one of the target, the
        // else-if chain picks a new one instead of stepping.
        for (int i = 0; i < glowColor.Length; i++)
        {
            if (glowColor[i].ColorAlpha > glowColor[i].TargetColorAlpha - 2 && glowColor[i].ColorAlpha < glowColor[i].TargetColorAlpha + 2)
            {
                // set new target
                glowColor[i].TargetColorAlpha = rand.Next(128, 255);
            }
            else if (glowColor[i].ColorAlpha > glowColor[i].TargetColorAlpha)
            {
                glowColor[i].ColorAlpha--;
            }
            else
            {
                glowColor[i].ColorAlpha++;
            }
        }

        // Front ember layer, drawn over the menu.
        ember.Draw(spriteBatch, false);
    }

    /// <summary>
    /// Keeps only characters in the font's character set, so DrawString is never given a glyph the
    /// font lacks, such as in store-supplied price strings.
    /// </summary>
    string StripBadChars(string inputString)
    {
        StringBuilder sb = new StringBuilder();

        foreach (char c in inputString.ToCharArray())
        {
            if (font.Characters.Contains(c))
            {
                sb.Append(c);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Draws the level banner centred on screen in red, with the level number to its right. It
    /// reuses levelMenuRect and levelMenuSrcRect as scratch space.
    /// </summary>
    internal void DrawLevelStart(SpriteBatch spriteBatch, int gameCurrentLevel)
    {
        levelMenuRect.X = (int)(screenWidth / 2f - (levelTextTexture.Width / 2f * ratio));
        levelMenuRect.Y = (int)(screenHeight / 2f - (levelTextTexture.Height / 2f * ratio));

        levelMenuRect.Width = (int)(levelTextTexture.Width * ratio);
        levelMenuRect.Height = (int)(levelTextTexture.Height * ratio);

        levelMenuSrcRect.X = 0;
        levelMenuSrcRect.Y = 0;
        levelMenuSrcRect.Width = levelTextTexture.Width;
        levelMenuSrcRect.Height = levelTextTexture.Height;

        spriteBatch.Draw(levelTextTexture, levelMenuRect, levelMenuSrcRect, Color.Red);

        // gameCurrentLevel is 0-based, so the number shown is one higher.
        int currentLevel = gameCurrentLevel + 1;
        Numbers.Draw(spriteBatch, levelMenuRect.X + levelMenuRect.Width + Numbers.Width, levelMenuRect.Y, currentLevel, Color.Red);
    }

    /// <summary>
    /// Draws the pause panel, with or without the exit row, then a checked frame on each enabled
    /// setting.
    /// </summary>
    internal void DrawPause(SpriteBatch sb, bool showExitButton = true)
    {
        if(showExitButton)
            menuPause.BasicDraw(sb);
        else
            menuPauseNoExit.BasicDraw(sb);

        if (menuPauseMusic)
        {
            // The frames sit 6 units inside the toggle rows that CheckPauseMenu tests at tops 134,
            // 214 and 294.
            menuPauseCheckedFrame.SetPosRatio(41, 140);
            menuPauseCheckedFrame.BasicDrawAddPos(sb, menuPause.Left, menuPause.Top);
        }
        if (menuPauseSfx)
        {
            menuPauseCheckedFrame.SetPosRatio(41, 220);
            menuPauseCheckedFrame.BasicDrawAddPos(sb, menuPause.Left, menuPause.Top);
        }
        if (menuPauseVib)
        {
            menuPauseCheckedFrame.SetPosRatio(41, 300);
            menuPauseCheckedFrame.BasicDrawAddPos(sb, menuPause.Left, menuPause.Top);
        }
    }
}

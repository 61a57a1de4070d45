/*
 * Starts the game on a Phone and walks its menus by taps. The welcome tutorial question blocks the
 * main menu until it is answered, and the answer is stored. Each menu screen opens from its
 * parent, and the back area returns to that parent. The pause menu's music and sound switches are
 * written to DB and applied again when a second Phone is created on the first one's home.
 */
using Microsoft.Xna.Framework.Media;

// Issue 3: the game starts from its own classes on the main menu, its screens open, the pause settings are saved.
public class StartTests
{
    [Fact]
    public void StartsOnMainMenuAndTheWelcomeAnswerFreesTheMenu()
    {
        using var phone = new Phone();
        phone.Frames(2);
        Assert.True(phone.Shared.IsInMainMenu());

        var menuRect = phone.Menu.mainMenuRect;
        // Campaign lies under the open welcome question, so this tap leaves the state at
        // MAIN_MENU.
        phone.TapOn(menuRect, 28, 113, 204, 122); // Campaign, under the welcome question: blocked
        Assert.Equal(Menu.MenuState.MAIN_MENU, phone.Menu.menuState);

        // The No answer sits 383 to the right of Yes, which the next test taps at 12 on the same
        // row.
        phone.TapOn(menuRect, 12 + 383, 12 + 168, 300, 60); // "No"
        Assert.False(DB.GetTutorialUse());

        // Once the question is answered, the same Campaign tap goes through.
        phone.TapOn(menuRect, 28, 113, 204, 122);
        Assert.Equal(Menu.MenuState.CAMPAIGN, phone.Menu.menuState);
    }

    [Fact]
    public void EveryMenuScreenOpensAndGoesBack()
    {
        using var phone = new Phone();
        phone.Frames(2);
        var menu = phone.Menu;
        phone.TapOn(menu.mainMenuRect, 12, 12 + 168, 300, 60); // "Yes"
        Assert.True(DB.GetTutorialUse());

        // Step taps an area, runs two frames, then checks the state, so each call relies on the
        // state the previous one left.
        void Step(Microsoft.Xna.Framework.Rectangle area, int left, int top, int width, int height, Menu.MenuState expected)
        {
            phone.TapOn(area, left, top, width, height);
            phone.Frames(2);
            Assert.Equal(expected, menu.menuState);
        }
        var main = menu.mainMenuRect;
        var episodes = menu.epMenuRect;
        var armory = menu.armoryMenu.DstRect;

        Step(main, 28, 113, 204, 122, Menu.MenuState.CAMPAIGN);
        Step(episodes, 223, 107, 144, 109, Menu.MenuState.CAMP_EP1);
        // The back area is the same on every screen: from an episode it returns to CAMPAIGN, and
        // from CAMPAIGN to MAIN_MENU.
        Step(episodes, 20, 56, 162, 104, Menu.MenuState.CAMPAIGN);
        Step(episodes, 20, 56, 162, 104, Menu.MenuState.MAIN_MENU);
        Step(main, 258, 18, 178, 106, Menu.MenuState.WAVES);
        // The episode menu rectangle also places the back taps from WAVES and WALL.
        Step(episodes, 20, 56, 162, 104, Menu.MenuState.MAIN_MENU);
        Step(main, 461, 128, 178, 106, Menu.MenuState.WALL);
        Step(episodes, 20, 56, 162, 104, Menu.MenuState.MAIN_MENU);
        Step(main, 902, 23, 213, 212, Menu.MenuState.ARMORY);
        Step(armory, 206, 113, 202, 122, Menu.MenuState.ARM_WEAPONS);
        Step(armory, 20, 56, 162, 104, Menu.MenuState.ARMORY);
        Step(armory, 416, 19, 202, 122, Menu.MenuState.ARM_GEAR);
        Step(armory, 20, 56, 162, 104, Menu.MenuState.ARMORY);
        Step(armory, 626, 113, 202, 122, Menu.MenuState.ARM_TWEAKS);
        Step(armory, 20, 56, 162, 104, Menu.MenuState.ARMORY);
        Step(armory, 854, 19, 202, 122, Menu.MenuState.ARM_SHOP);
        Step(armory, 20, 56, 162, 104, Menu.MenuState.ARMORY);
        // A second back tap from ARMORY ends on MAIN_MENU, where the walk began.
        Step(armory, 20, 56, 162, 104, Menu.MenuState.MAIN_MENU);
    }

    [Fact]
    public void PauseMenuMusicSwitchIsSavedAndReadBackAfterRestart()
    {
        // home is kept outside the first using block so the second Phone can open on it after the
        // first is disposed.
        string home;
        using (var phone = new Phone())
        {
            home = phone.Home;
            phone.Frames(2);
            phone.TapOn(phone.Menu.mainMenuRect, 12 + 383, 12 + 168, 300, 60); // "No" to the tutorial

            var pause = Phone.Get<Sprite>(phone.Menu, "menuPause");
            phone.Tap(10, 10); // the stack icon
            // The taps on CheckRect below only work while this pause state holds.
            Assert.True(Phone.Get<bool>(phone.Shared, "isLevelPaused"));

            phone.TapOn(pause.CheckRect, 35, 134, 261, 64); // music off
            // GetSfx returns three flags, and music off clears only the first.
            Assert.Equal((false, true, true), DB.GetSfx());
            Assert.False(phone.Shared.shouldPlayMusic);
            Assert.NotEqual(MediaState.Playing, MediaPlayer.State);

            phone.TapOn(pause.CheckRect, 35, 214, 261, 64); // sound off
            // Sound off then clears the second, leaving the third set.
            Assert.Equal((false, false, true), DB.GetSfx());

            phone.TapOn(pause.CheckRect, 35, 54, 261, 64); // resume
            Assert.False(Phone.Get<bool>(phone.Shared, "isLevelPaused"));
        }
        // A new Phone on the saved home starts the game again, which has to read the stored
        // switches back.
        using (var phone = new Phone(home))
        {
            Assert.False(phone.Shared.shouldPlayMusic);
            // Because sound off was saved, master volume is 0 after the restart.
            Assert.Equal(0f, Microsoft.Xna.Framework.Audio.SoundEffect.MasterVolume);
        }
    }
}

/*
 * Plays the waves, wall and campaign modes through a started phone. Tests check enemy spawns,
 * scores and saved high scores, the tool's wall repair, the pause menu's vibration switch and the
 * tutorial's steps. Enemies are filtered to live ones and killed by a huge hit on the game thread.
 * Private manager fields such as the current score are read by reflection. Every wait is bounded
 * by a frame count, so a stuck mode fails instead of hanging.
 */
using Microsoft.Xna.Framework;
using static LevelMgr;

// Issue 4: the waves mode (ep10/level1), the wall mode (ep13/level1), vibration, the pause menu and the tutorial in a level.
public class ModeTests
{
    /// <summary>
    /// Returns a snapshot list of live enemies, so callers can hit each one in a loop.
    /// </summary>
    static List<Enemy> Enemies(Phone phone) => phone.Level.enemies.OfType<Enemy>().Where(e => e.IsAlive).ToList();

    [Fact]
    public void WavesComeFromTheSpawnersAndTheHighScoreIsSavedOnDeath()
    {
        using var phone = Phone.Started();
        phone.EnterLevel(Menu.MenuState.WAVES, 0);
        var waves = Phone.Get<WaveMgr>(phone.Level, "waveMgr");
        // Waits up to 1000 frames for the first spawn, then kills every enemy and waits for the
        // score to rise above 0.
        phone.FramesUntil(() => Enemies(phone).Count > 0, 1000);
        Assert.NotEmpty(Enemies(phone));
        Phone.OnUiThread(() => Enemies(phone).ForEach(e => e.Hit(100000, false)));
        phone.FramesUntil(() => Phone.Get<int>(waves, "currentScore") > 0, 300);
        int score = Phone.Get<int>(waves, "currentScore");
        Assert.True(score > 0);

        // Without fighting back the player dies to later waves, and the high score under (0, 0)
        // must then equal the final current score.
        phone.FramesUntil(() => !phone.Player.IsAlive, 20000); // the enemies of the next waves
        Assert.False(phone.Player.IsAlive);
        phone.FramesUntil(() => DB.GetHighscore(0, 0) > 0, 2000);
        score = Phone.Get<int>(waves, "currentScore");
        Assert.Equal(score, DB.GetHighscore(0, 0));

        phone.FramesUntil(() => phone.Player.IsOneTapExit, 1000);
        phone.Tap(400, 240);
        phone.Frames(2);
        Assert.Equal("MENU", phone.State);
        phone.EnterLevel(Menu.MenuState.WAVES, 0);
        // Entry makes a new WaveMgr, which reads the saved best into hiScore.
        Assert.Equal(score, Phone.Get<int>(Phone.Get<WaveMgr>(phone.Level, "waveMgr"), "hiScore"));
    }

    [Fact]
    public void WallEnemiesStartAtTheirSpawnerWearTheWallAndEndTheGameOnTheBase()
    {
        using var phone = Phone.Started();
        phone.EnterLevel(Menu.MenuState.WALL, 0);
        phone.FramesUntil(() => Enemies(phone).Count > 0, 2000);
        var enemy = Enemies(phone)[0];
        phone.Frames(1);
        // One frame after appearing, the first enemy is between 2 and 3 tile sizes down the map.
        Assert.InRange(enemy.y, 2 * phone.TileSize, 3 * phone.TileSize); // two tiles above a spawner (row 4)

        var wall = Phone.Get<WallMgr>(phone.Level, "wallMgr");
        phone.FramesUntil(() => Phone.Get<int>(wall, "numEnemies") >= 3, 5000); // counted at a scoring check
        int before = Phone.Get<int>(wall, "currentScore");
        Phone.OnUiThread(() => Enemies(phone).ForEach(e => e.Hit(100000, false)));
        phone.Frames(14); // one scoring check: 50 a kill
        // At 50 a kill, a rise of at least 100 needs at least two counted kills.
        Assert.True(Phone.Get<int>(wall, "currentScore") - before >= 100);

        // The barrier is row 5, columns 1 to 11, and every tile of it starts as WALL_WALL4.
        var barrier = Enumerable.Range(1, 11).Select(x => phone.Level.GetTile(x, 5)).ToList();
        Assert.All(barrier, t => Assert.Equal(MapTileTile.WALL_WALL4, t.tile));
        barrier.ForEach(t => t.tileHealth = 30); // worn down to the last bites
        phone.FramesUntil(() => phone.Level.IsWallGameOver(), 20000);
        Assert.Contains(barrier, t => t.tile == MapTileTile.FLOOR);
        // The game ends once a barrier tile has worn to floor; 60 more frames later, the score is
        // saved under (1, 0).
        Assert.True(phone.Level.IsWallGameOver());
        phone.Frames(60);
        int score = Phone.Get<int>(Phone.Get<WallMgr>(phone.Level, "wallMgr"), "currentScore");
        Assert.True(score > 0);
        Assert.Equal(score, DB.GetHighscore(1, 0));
    }

    [Fact]
    public void TheToolRepairsTheWall()
    {
        using var phone = Phone.Started();
        DB.ArmoryBuy("Knife");
        DB.ArmoryBuy("Tool");
        phone.EnterLevel(Menu.MenuState.WALL, 0);
        phone.PickWeapon("tool");
        Assert.IsType<Tool>(Phone.Get<WeaponCollection>(phone.Player.weaponManager, "currentWeapon").weapon);

        var wall = phone.Level.GetTile(4, 5); // below a wall: no enemy stands on it
        // Health set to 2500 leaves room above it, so any repair shows as an increase.
        wall.tileHealth = 2500;
        phone.PlaceAt(4, 6);
        phone.Aim(0, -1, 30);
        Assert.True(wall.tileHealth > 2500);
    }

    [Fact]
    public void HitsVibrateOnlyWhileVibrationIsOnAndThePauseMenuQuits()
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is captured so vibration log lines can be checked; the old writer is
        // restored in finally.
        Console.SetOut(output);
        try
        {
            using var phone = Phone.Started();
            phone.EnterLevel(Menu.MenuState.CAMP_EP1, 0);
            var pause = Phone.Get<Sprite>(phone.Menu, "menuPause").CheckRect;
            phone.Tap(10, 10); // pause
            Assert.False(phone.Shared.IsInGame());
            phone.TapOn(pause, 35, 294, 261, 64); // vibration off
            // The third flag of GetSfx follows the vibration switch, and turning it off leaves the
            // first two on.
            Assert.Equal((true, true, false), DB.GetSfx());
            phone.TapOn(pause, 35, 54, 261, 64); // resume
            Assert.True(phone.Shared.IsInGame());

            phone.PlaceAt(22, 10);
            phone.Walk(1, 0, 60); // into the lava
            Assert.False(phone.Player.IsAlive);
            // With vibration off, death in the lava writes no Vibrate line.
            Assert.DoesNotContain("Vibrate", output.ToString());

            phone.Tap(10, 10);
            phone.TapOn(pause, 35, 294, 261, 64); // vibration on
            phone.TapOn(pause, 35, 374, 261, 64); // quit
            Assert.Equal("MENU", phone.State);

            phone.EnterLevel(Menu.MenuState.CAMP_EP1, 0);
            phone.PlaceAt(22, 10);
            phone.Walk(1, 0, 60);
            // With vibration back on, the same death logs a 500 ms vibration.
            Assert.Contains("Vibrate 500 ms", output.ToString());
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void TutorialGuidesTheFirstLevel()
    {
        using var phone = Phone.Started(tutorial: true);
        phone.EnterLevel(Menu.MenuState.CAMP_EP1, 0);
        var tutorial = Phone.Get<Tutorial>(phone.Shared, "tutorial");
        // Reads the private step field and compares it by its enum name.
        string Step() => Phone.Get<object>(tutorial, "step").ToString();
        // After 61 frames the first hint is showing.
        phone.Frames(61);
        Assert.Equal("HOLD_HORIZONTALLY", Step());
        var close = Phone.Get<Sprite>(tutorial, "tutClose");
        phone.Tap(close.Left + 5, close.Top + close.Height / 2); // close
        Assert.Equal("MOVE", Step());
        phone.Tap(close.Left + 5, close.Top + close.Height / 2);
        // Two more closes move past MOVE to the step between moving and shooting.
        phone.Tap(close.Left + 5, close.Top + close.Height / 2);
        Assert.Equal("BETWEEN_MOVE_SHOOT", Step());
        phone.PlaceAt(13, 8);
        phone.Walk(0, 1, 3);
        // Three frames of walking down from (13, 8) reach the PUNCH step.
        Assert.Equal("PUNCH", Step());

        phone.PlaceAt(26, 17);
        phone.Walk(1, 0, 60); // the exit: back on the menu, "good job"
        phone.Frames(2);
        Assert.Equal("MENU", phone.State);
        // After the finish, hasCompletedLevel is set while lastHasCompletedLevel is still false.
        Assert.True(Phone.Get<bool>(tutorial, "hasCompletedLevel"));
        Assert.False(Phone.Get<bool>(tutorial, "lastHasCompletedLevel"));
    }
}

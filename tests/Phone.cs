using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The phone a test plays on: the real Game_Android.Game1, run frame by frame on one thread
// (MonoGame's UI thread), with a fresh home folder (and so a fresh database) unless one is given.
sealed class Phone : IDisposable
{
    /// <summary>
    /// Every call into the game goes through this one queue, so MonoGame sees a single thread for
    /// the whole test run, across all Phone instances.
    /// </summary>
    static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

    static Phone()
    {
        // The loop never ends, so the thread is a background thread to let the test host exit.
        new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
    }

    // Runs an action on the one MonoGame thread and waits for it.
    internal static void OnUiThread(Action action)
    {
        // An exception is captured here and rethrown on the test thread with its original stack.
        ExceptionDispatchInfo error = null;
        using var done = new ManualResetEventSlim();
        work.Add(() =>
        {
            try { action(); }
            catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            // Set after the catch, so Wait returns even when the action throws. An action that
            // itself calls OnUiThread would wait on its own thread forever.
            done.Set();
        });
        done.Wait();
        error?.Throw();
    }

    internal static string NewHome()
    {
        // A new temporary folder each time, so no database from an earlier test is reused.
        string home = Directory.CreateTempSubdirectory("v2home").FullName;
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        return home;
    }

    internal readonly string Home;
    internal Game_Android.Game1 Game;

    internal Phone(string home = null)
    {
        Home = home ?? NewHome();
        // HOME is process-wide, which is why test parallelization is turned off for the assembly.
        Environment.SetEnvironmentVariable("HOME", Home);
        OnUiThread(() =>
        {
            // The current activity is set before Game1 is constructed.
            AndroidGameActivity.Current = new Game_Android.Activity1();
            Game = new Game_Android.Game1();
            Game.IsFixedTimeStep = false; // one update a frame, however long the test waits between frames
            Game.RunOneFrame();
        });
    }

    internal Game_Shared.Game1 Shared => Get<Game_Shared.Game1>(Game, "gameShared");
    internal Menu Menu => Get<Menu>(Shared, "menu");
    internal LevelMgr Level => Get<LevelMgr>(Shared, "levelMgr");

    internal static T Get<T>(object owner, string field)
    {
        // Walks up the base types, because GetField does not return private fields declared on a
        // base class. A name found nowhere fails with a NullReferenceException once the walk goes
        // past object.
        for (var type = owner.GetType(); ; type = type.BaseType)
        {
            var info = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            if (info != null)
                return (T)info.GetValue(owner);
        }
    }

    internal void Frames(int count = 1)
    {
        OnUiThread(() => { for (int i = 0; i < count; i++) Game.RunOneFrame(); });
    }

    // A tap at screen coordinates, through the same TouchPanel path the touch-screen stand-in feeds.
    internal void Tap(float x, float y)
    {
        OnUiThread(() =>
        {
            TouchScreen.Touch(TouchLocationState.Pressed, new Vector2(x, y));
            Game.RunOneFrame();
            TouchScreen.Touch(TouchLocationState.Released, new Vector2(x, y));
            Game.RunOneFrame();
            Game.RunOneFrame(); // a finger is not back on the glass within a frame
        });
    }

    // A tap in the middle of a touch rectangle given as the menu code gives it: unscaled, from a screen rectangle's corner.
    internal void TapOn(Rectangle area, int left, int top, int width, int height)
    {
        float ratio = Shared.GetRatio();
        // Example: area.X 100, ratio 2, left 395, width 300 gives x = 100 + (395 + 150) * 2 =
        // 1190.
        Tap(area.X + (left + width / 2f) * ratio, area.Y + (top + height / 2f) * ratio);
    }

    // Started and past the tutorial's welcome question ("No", or "Yes" to keep the tutorial on).
    internal static Phone Started(bool tutorial = false)
    {
        var phone = new Phone();
        phone.Frames(2);
        // "Yes" and "No" share a row, 383 apart and 300 wide.
        phone.TapOn(phone.Menu.mainMenuRect, tutorial ? 12 : 12 + 383, 12 + 168, 300, 60);
        return phone;
    }

    internal string State => Get<object>(Shared, "gameState").ToString();
    internal Player Player => Shared.player;

    // From the main menu into a level of a screen's grid (CAMP_EP1, WAVES or WALL), through the level start.
    internal void EnterLevel(Menu.MenuState screen, int level)
    {
        var main = Menu.mainMenuRect;
        if (screen == Menu.MenuState.WAVES)
            TapOn(main, 258, 18, 178, 106);
        else if (screen == Menu.MenuState.WALL)
            TapOn(main, 461, 128, 178, 106);
        else
        {
            TapOn(main, 28, 113, 204, 122);
            TapOn(Menu.epMenuRect, 223, 107, 144, 109);
        }
        float tile = Menu.epMenuRect.Width / 10f;
        // Five levels a row, one tile wide, 1.2 tiles apart. For example, with width 1000 the tile
        // is 100, and level 7 (column 2, row 1) gives x = levelsLeft + 290, y = levelsTop + 170.
        Tap(Menu.levelsLeft + (level % 5) * tile * 1.2f + tile / 2, Menu.levelsTop + (level / 5) * tile * 1.2f + tile / 2);
        Frames(45);
    }

    // Opens the in-level weapon grid (top-right icon) and taps a weapon in it.
    internal void PickWeapon(string name)
    {
        var weapons = Player.weaponManager;
        var icon = Get<Rectangle>(weapons, "iconRect");
        Tap(icon.Center.X, icon.Center.Y);
        // The weapon is read from a field on the weapon manager named after it.
        var rect = Get<WeaponCollection>(weapons, name).icon.CheckRect;
        Tap(rect.Center.X, rect.Center.Y);
    }

    internal float TileSize => Get<float>(Level, "tileWidthMulRatio");

    internal void PlaceAt(int tileX, int tileY)
    {
        // The player is placed at the tile's centre.
        OnUiThread(() => Player.SetPos((tileX + 0.5f) * TileSize, (tileY + 0.5f) * TileSize));
    }

    internal (int, int) PlayerTile => ((int)(Player.x / TileSize), (int)(Player.y / TileSize));

    // A thumb held on the left half (moving), pushed fully in a direction for some frames, or until the player is on a tile.
    internal void Walk(int dx, int dy, int frames, (int, int)? untilTile = null) => Thumb(new Vector2(200, 300), dx, dy, frames, untilTile);

    // A thumb held on the right half: aiming and shooting.
    internal void Aim(int dx, int dy, int frames) => Thumb(new Vector2(600, 300), dx, dy, frames, null);

    void Thumb(Vector2 from, int dx, int dy, int frames, (int, int)? untilTile)
    {
        OnUiThread(() =>
        {
            // A unit of dx or dy moves the thumb 60 pixels from where it pressed.
            var to = from + new Vector2(dx, dy) * 60;
            TouchScreen.Touch(TouchLocationState.Pressed, from);
            Game.RunOneFrame();
            // With no target tile, PlayerTile never equals null, so all frames run.
            for (int i = 0; i < frames && PlayerTile != untilTile; i++)
            {
                TouchScreen.Touch(TouchLocationState.Moved, to);
                Game.RunOneFrame();
            }
            TouchScreen.Touch(TouchLocationState.Released, to);
            Game.RunOneFrame();
            Game.RunOneFrame();
        });
    }

    // Runs frames until a condition holds, at most a number of them.
    internal void FramesUntil(Func<bool> condition, int most)
    {
        // The condition is checked before each frame, so no frame runs if it already holds.
        // Reaching the limit is not reported.
        OnUiThread(() => { for (int i = 0; i < most && !condition(); i++) Game.RunOneFrame(); });
    }

    public void Dispose()
    {
        OnUiThread(() => Game.Dispose());
    }
}

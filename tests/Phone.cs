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
    static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

    static Phone()
    {
        new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
    }

    // Runs an action on the one MonoGame thread and waits for it.
    internal static void OnUiThread(Action action)
    {
        ExceptionDispatchInfo error = null;
        using var done = new ManualResetEventSlim();
        work.Add(() =>
        {
            try { action(); }
            catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
            done.Set();
        });
        done.Wait();
        error?.Throw();
    }

    internal static string NewHome()
    {
        string home = Directory.CreateTempSubdirectory("v2home").FullName;
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        return home;
    }

    internal readonly string Home;
    internal Game_Android.Game1 Game;

    internal Phone(string home = null)
    {
        Home = home ?? NewHome();
        Environment.SetEnvironmentVariable("HOME", Home);
        OnUiThread(() =>
        {
            AndroidGameActivity.Current = new Game_Android.Activity1();
            Game = new Game_Android.Game1();
            Game.RunOneFrame();
        });
    }

    internal Game_Shared.Game1 Shared => Get<Game_Shared.Game1>(Game, "gameShared");
    internal Menu Menu => Get<Menu>(Shared, "menu");
    internal LevelMgr Level => Get<LevelMgr>(Shared, "levelMgr");

    internal static T Get<T>(object owner, string field)
    {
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
        });
    }

    // A tap in the middle of a touch rectangle given as the menu code gives it: unscaled, from a screen rectangle's corner.
    internal void TapOn(Rectangle area, int left, int top, int width, int height)
    {
        float ratio = Shared.GetRatio();
        Tap(area.X + (left + width / 2f) * ratio, area.Y + (top + height / 2f) * ratio);
    }

    // Started and past the tutorial's welcome question ("No", or "Yes" to keep the tutorial on).
    internal static Phone Started(bool tutorial = false)
    {
        var phone = new Phone();
        phone.Frames(2);
        phone.TapOn(phone.Menu.mainMenuRect, tutorial ? 12 : 12 + 383, 12 + 168, 300, 60);
        return phone;
    }

    public void Dispose()
    {
        OnUiThread(() => Game.Dispose());
    }
}

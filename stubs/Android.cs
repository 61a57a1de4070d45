// Stand-in for the Android OS (Mono.Android): only the types and members that Violence 2 calls.
// Android is not on these machines; the game runs on MonoGame DesktopGL instead.
using System;

namespace Android.App
{
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public bool Immersive { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Android.Content.Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }

        protected virtual void OnResume() { }

        /// <summary>
        /// The view is dropped here; in Android, SetContentView puts it on the activity's screen.
        /// </summary>
        public virtual void SetContentView(Android.Views.View view) { }

        // What the launcher does when it starts the activity.
        public void Launch()
        {
            // Android runs OnStart between these two calls; this stub has no OnStart.
            OnCreate(null);
            OnResume();
        }
    }

    public class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string VibratorService = "vibrator";

        public object GetSystemService(string name)
        {
            // Only "vibrator" gives an object; Android also returns services for its other names.
            return name == VibratorService ? new Android.OS.Vibrator() : null;
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.OS
{
    public class Bundle { }

    public class VibrationEffect
    {
        public long Milliseconds { get; private set; }

        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude)
        {
            // Amplitude is ignored and nothing is checked; Android rejects a duration under 1 ms
            // or an amplitude outside 1 to 255 other than the default.
            return new VibrationEffect { Milliseconds = milliseconds };
        }
    }

    // The phone's vibrator: prints each vibration so that a try can see it.
    public class Vibrator
    {
        public void Vibrate(VibrationEffect effect)
        {
            Console.WriteLine("Vibrate " + effect.Milliseconds + " ms");
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Views
{
    public enum StatusBarVisibility { Visible = 0, Hidden = 1 }

    [Flags]
    public enum SystemUiFlags { HideNavigation = 2, Fullscreen = 4, ImmersiveSticky = 4096 }

    public class View
    {
        public StatusBarVisibility SystemUiVisibility { get; set; }
    }

    public class Window
    {
        public View DecorView { get; } = new View();
    }
}

namespace Android.Views.InputMethods { }

namespace Android.Widget { }

namespace Java.Lang
{
    public class Object { }
}

namespace Java.Net { }

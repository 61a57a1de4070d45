// Stand-in for MonoGame for Android's AndroidGameActivity and Game.Activity, and for the phone's
// launcher (Main) and touch screen (the mouse, fed into MonoGame's TouchPanel through an SDL event watch).
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input.Touch;

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Android.App.Activity
    {
        internal static AndroidGameActivity Current;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            Current = this;
            base.OnCreate(savedInstanceState);
        }

        // The game's view goes on the screen: from here on the screen's touches reach it.
        public override void SetContentView(Android.Views.View view)
        {
            TouchScreen.Attach();
        }

        // The phone's launcher starting the MainLauncher activity.
        static void Main()
        {
            new Game_Android.Activity1().Launch();
        }
    }

    public static class GameActivityExtension
    {
        extension(Game)
        {
            public static Android.App.Activity Activity => AndroidGameActivity.Current;
        }
    }

    // The touch screen: each mouse press, drag and release becomes a touch in TouchPanel.
    public static unsafe class TouchScreen
    {
        static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) });
        static bool isDown;

        public static void Touch(TouchLocationState state, Vector2 position)
        {
            addEvent.Invoke(null, new object[] { 1, state, position, false });
        }

        [DllImport("libSDL2-2.0.so.0")]
        static extern void SDL_AddEventWatch(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, int> filter, IntPtr userdata);

        internal static void Attach()
        {
            SDL_AddEventWatch(&Watch, IntPtr.Zero);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        static int Watch(IntPtr userdata, IntPtr sdlEvent)
        {
            int type = Marshal.ReadInt32(sdlEvent);
            var position = new Vector2(Marshal.ReadInt32(sdlEvent, 20), Marshal.ReadInt32(sdlEvent, 24));
            if (type == 0x401)
            {
                isDown = true;
                Touch(TouchLocationState.Pressed, position);
            }
            else if (type == 0x402 && isDown)
            {
                isDown = false;
                Touch(TouchLocationState.Released, position);
            }
            else if (type == 0x400 && isDown)
            {
                Touch(TouchLocationState.Moved, position);
            }
            return 1;
        }
    }
}

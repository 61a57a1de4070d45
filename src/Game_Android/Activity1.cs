/*
 * Android launcher activity: it builds the game, sets the view that the game registers as a
 * service as the screen content, starts the game, and hides the status and navigation bars in
 * sticky immersive mode.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework;
using Java.Net;
using Android.Views.InputMethods;

namespace Game_Android
{
	[Activity(Label = "Violence 2"
		, MainLauncher = true
		, Icon = "@drawable/icon"
		, AlwaysRetainTaskState = true
		, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance
		, ScreenOrientation = ScreenOrientation.Landscape
		, Immersive = true
		, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize)]
    public class Activity1 : AndroidGameActivity
    {
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate (bundle);

			var game = new Game1 ();
			SetContentView ((View)game.Services.GetService (typeof(View)));
			game.Run ();

			Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky);
		}

		/// <summary>
		/// Applies the same immersive flags as OnCreate each time the activity returns to the
		/// foreground, not only when it is first created.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
			Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky);
		}
    }
}

/*
 * Holds process-wide graphics, content, random and platform state, and loads assets and the
 * database path for the platform chosen at start. Init must run before any other member, since
 * every loader reads the device, content manager or platform value it stores. On WINDOWS, textures
 * and sounds are read as raw .png and .wav files from the Content folder. On ANDROID and UWP they
 * go through the content manager.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Violence2
{
	class Util
	{
		static GraphicsDevice gd;
		static Random rand;
		static ContentManager content;

		/// <summary>
		/// This folder and file name are joined to each platform's base folder in GetDatabasePath.
		/// </summary>
		static string DATABASE_FOLDER = "Violence2";
		static string DATABASE_NAME = "v2.db";

		internal static bool UseTouch { get; set; }

		internal enum OSVersion
		{
			ANDROID,
			WINDOWS,
			UWP
		}

		static OSVersion osVersion;

		internal static void Init(GraphicsDevice _gd, ContentManager _content, OSVersion version)
		{
			gd = _gd;
			rand = new Random();
			content = _content;
			osVersion = version;

			// The screen size is captured once at Init, so later viewport changes do not show up
			// in GetScreenWidth or GetScreenHeight.
			screenWidth = _gd.Viewport.Width;
			screenHeight = _gd.Viewport.Height;

			UseTouch = true;
		}

		static int screenWidth;
		static int screenHeight;
		internal static int GetScreenWidth()
		{
			return screenWidth;
		}
		internal static int GetScreenHeight()
		{
			return screenHeight;
		}

		internal static Random GetRandomObj()
		{
			return rand;
		}

		internal static Texture2D LoadTexture(string name)
		{
			Texture2D ret = null;
			if (osVersion == OSVersion.WINDOWS)
			{
			    using(var stream = TitleContainer.OpenStream("Content/" + name + ".png"))
			    {
			        ret = Texture2D.FromStream(gd, stream);
                }

				if (ret != null)
				{
					// Each pixel's colour channels are multiplied by its alpha. For example, (200,
					// 100, 50, 128) becomes about (100, 50, 25, 128).
					Color[] data = new Color[ret.Width * ret.Height];
					ret.GetData(data);
					for (int i = 0; i < data.Length; i++)
					{
						data[i] = Color.FromNonPremultiplied(data[i].R, data[i].G, data[i].B, data[i].A);
					}
					ret.SetData(data);
				}
			}
			else if (osVersion == OSVersion.ANDROID)
			{
				// On ANDROID and UWP the texture comes from the content manager as built, with no
				// per-pixel conversion.
				ret = content.Load<Texture2D>(name);
			}
			else if(osVersion == OSVersion.UWP)
            {
				ret = content.Load<Texture2D>(name);
			}
			else
			{
				try { Console.WriteLine("OS version not defined!"); }
				catch (System.Exception) { Console.WriteLine("Failed to load: " + name); }
			}

			return ret;
		}

		internal static SoundEffect LoadSfx(string name)
		{
			SoundEffect sfx = null;
			if (osVersion == OSVersion.WINDOWS)
			{
				// On WINDOWS a missing file throws out of this method instead of returning null.
				using (var stream = TitleContainer.OpenStream("Content/sfx/" + name + ".wav"))
				{
					sfx = SoundEffect.FromStream(stream);
				}
			}
			else if (osVersion == OSVersion.ANDROID)
			{
				// Here load failures are logged and null is returned, so callers can receive a
				// null sound.
				try { sfx = content.Load<SoundEffect>("sfx/" + name); }
				catch (System.Exception) { Console.WriteLine("Failed to load: " + name); }
			}
			else if (osVersion == OSVersion.UWP)
			{
				try { sfx = content.Load<SoundEffect>("sfx/" + name); }
				catch (System.Exception) { Console.WriteLine("Failed to load: " + name); }
			}
			else
			{
				Console.WriteLine("OS version not defined!");
			}

			return sfx;
		}

		internal static Song LoadSong(string songName)
		{
			// Songs and fonts always go through the content manager, with no platform branch.
			return content.Load<Song>("music/" + songName);
		}

		internal static SpriteFont LoadFont(string fontName)
		{
			return content.Load<SpriteFont>(fontName);
		}

		internal static string GetDatabasePath()
		{
			if(osVersion == OSVersion.ANDROID)
			{
				// On ANDROID the base is the Personal special folder; WINDOWS and UWP use
				// LocalApplicationData.
				string folder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), DATABASE_FOLDER);
				string path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), DATABASE_FOLDER, DATABASE_NAME);
				// If the file is missing, the folder is created (nothing happens when it exists)
				// and an empty file is made, so the returned path names an existing file.
				if (!File.Exists(path))
				{
					Directory.CreateDirectory(folder);
					File.Create(path).Dispose();
				}
				return path;
			}
			else if (osVersion == OSVersion.WINDOWS)
            {
				string folder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DATABASE_FOLDER);
				string path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DATABASE_FOLDER, DATABASE_NAME);
				if (!File.Exists(path))
				{
					Directory.CreateDirectory(folder);
					File.Create(path).Dispose();
				}
				return path;
            }
			else if (osVersion == OSVersion.UWP)
			{
				string folder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DATABASE_FOLDER);
				string path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DATABASE_FOLDER, DATABASE_NAME);
				if (!File.Exists(path))
				{
					Directory.CreateDirectory(folder);
					File.Create(path).Dispose();
				}
				return path;
			}
			// Any other platform gets the bare file name, which resolves against the working
			// directory.
			return DATABASE_NAME;
        }
    }
}

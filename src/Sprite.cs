/*
 * Wraps one texture for 2D drawing with XNA's SpriteBatch, scaling its size by a static ratio
 * shared by every sprite and set once through Setup. Load, or CreateNew, derives three rectangles
 * from the texture: a scaled destination, a source frame and a hit area. SetPos and its variants
 * move the destination and hit rectangles together, and the drawing methods read them. Setup must
 * run before any Load, because every size is multiplied by the static ratio, which is 0 until
 * then.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

public class Sprite
{
	/// <summary>
	/// Count of equal-width frames laid side by side in the texture, from integer division in Load.
	/// </summary>
	public int NumSprites { get; private set; }

	private Texture2D tex;
	private Rectangle srcRect;
	private Rectangle dstRect;
	public Rectangle DstRect
	{
		get { return dstRect; }
		private set { }
	}

	/// <summary>
	/// Hit area used by IsTap. SetPos moves it with the sprite, but SetDisplaySize, BasicDrawPos
	/// and Draw leave it where it was.
	/// </summary>
	private Rectangle checkRect;
	public Rectangle CheckRect
	{
		get { return checkRect; }
		private set { }
	}

	/// <summary>
	/// Center of one frame in unscaled source pixels, so Draw places that center at the given point
	/// and rotates around it.
	/// </summary>
	private Vector2 origin;
	private Color color;
	private float preRotation;

	private static ContentManager content;
	private static float ratio;
	private static float tileWidth;

	public Texture2D Texture
	{
		get { return tex; }
		private set { }
	}

	public int Width
	{
		get { return dstRect.Width; }
		private set { }
	}

	public int Height
	{
		get { return dstRect.Height; }
		private set { }
	}

	/// <summary>
	/// Scaled frame size from Load. It stays fixed after SetDisplaySize changes Width and Height,
	/// so callers can compare the two to offset a resized sprite.
	/// </summary>
	public int OrigWidth
	{
		get { return (int)((srcRect.Width) * ratio); }
		private set { }
	}

	public int OrigHeight
	{
		get { return (int)((srcRect.Height) * ratio); }
		private set { }
	}

	public int Top
	{
		get { return dstRect.Y; }
		private set { }
	}

	public int Left
	{
		get { return dstRect.X; }
		private set { }
	}

	public int Right
	{
		get { return dstRect.X + dstRect.Width; }
		private set { }
	}

	public static float Ratio
	{
		get { return ratio; }
		private set { }
	}

	public static float TileWidth
	{
		get { return tileWidth; }
		private set { }
	}

	public static void Setup(ContentManager _content, float _ratio, float _tileWidth)
	{
		content = _content;
		ratio = _ratio;
		tileWidth = _tileWidth;
	}

	public static Sprite CreateNew(string textureName, bool useHeightAsWidth = false, int overrideWidth = 0)
	{
		Sprite sprite = new Sprite();
		sprite.Load(textureName, useHeightAsWidth, overrideWidth);
		return sprite;
	}

	/// <summary>
	/// Example with ratio 0.5, a 256x64 texture, useHeightAsWidth true and overrideWidth 0: dstRect
	/// becomes 32x32, srcRect 64x64, origin (32, 32), and NumSprites 256 / 64 = 4.
	/// </summary>
	public void Load(string textureName, bool useHeightAsWidth = false, int overrideWidth = 0)
	{
		tex = Util.LoadTexture(textureName);

		if (useHeightAsWidth)
		{
			if (overrideWidth == 0)
			{
				dstRect.Width = (int)(tex.Height * ratio);
				origin = new Vector2(tex.Height / 2f, tex.Height / 2f);
			}
			else
			{
				dstRect.Width = (int)(overrideWidth * ratio);
				origin = new Vector2(overrideWidth / 2f, tex.Height / 2f);
			}
		}
		else
		{
			dstRect.Width = (int)(tex.Width * ratio);
			origin = new Vector2(tex.Width / 2f, tex.Height / 2f); 
		}
		dstRect.Height = (int)(tex.Height * ratio);

		if (useHeightAsWidth)
		{
			if (overrideWidth == 0)
			{
				srcRect.Width = tex.Height;
			}
			else
			{
				srcRect.Width = overrideWidth;
			}
		}
		else
		{
			srcRect.Width = tex.Width;
		}
		srcRect.Height = tex.Height;

		srcRect.X = 0;
		srcRect.Y = 0;

		// The hit rectangle starts as a copy of the destination, keeping whatever position dstRect
		// already had.
		checkRect.X = dstRect.X;
		checkRect.Width = dstRect.Width;
		checkRect.Y = dstRect.Y;
		checkRect.Height = dstRect.Height;

		NumSprites = tex.Width / srcRect.Width;

		color = Color.White;
	}

	public bool IsTap(Point point)
	{
		// Strict comparisons, so a point exactly on any edge of checkRect does not count.
		return (point.X > checkRect.X && point.X < checkRect.X + checkRect.Width && point.Y > checkRect.Y && point.Y < checkRect.Y + checkRect.Height);
	}

	public void SetPos(float x, float y)
	{
		dstRect.X = (int)x;
		dstRect.Y = (int)y;

		checkRect.X = dstRect.X;
		checkRect.Y = dstRect.Y;
	}

	public void SetPosRatio(float x, float y)
	{
		SetPos(x * ratio, y * ratio);
	}

	internal void SetPosAdd(float left, float top)
	{
		SetPos(dstRect.X + left, dstRect.Y + top);
	}

	public void SetCheckRect(Rectangle rect)
	{
		checkRect = rect;
	}

	public void SetPreRotation(double ang)
	{
		preRotation = (float)ang;
	}

	public void SetColor(Color newColor)
	{
		color = newColor;
	}

	/// <summary>
	/// Frame num starts at srcRect.Width * num pixels. Only Draw passes srcRect, so the BasicDraw
	/// methods still show the whole texture.
	/// </summary>
	public void SetSprite(int num)
	{
		srcRect.X = srcRect.Width * num;
	}

	public void SetDisplaySize(float forceWidth, float forceHeight)
	{
		dstRect.Width = (int)forceWidth;
		dstRect.Height = (int)forceHeight;
	}

	/// <summary>
	/// Stretches the whole texture into dstRect with no frame, origin or rotation, so the position
	/// acts as the top-left corner.
	/// </summary>
	public void BasicDraw(SpriteBatch sb)
	{
		sb.Draw(tex, dstRect, color);
	}

	public void BasicDrawColor(SpriteBatch sb, Color tempCol)
	{
		sb.Draw(tex, dstRect, tempCol);
	}

	/// <summary>
	/// Offsets a temporary copy of dstRect, leaving the stored position unchanged.
	/// </summary>
	public void BasicDrawAddPos(SpriteBatch sb, int x, int y)
	{
		Rectangle r = new Rectangle();
		r.Width = dstRect.Width;
		r.Height = dstRect.Height;
		r.X = dstRect.X + x;
		r.Y = dstRect.Y + y;
		sb.Draw(tex, r, color);
	}

	internal void BasicDrawTempPos(SpriteBatch sb, float x, float y)
	{
		Rectangle r = new Rectangle();
		r.Width = dstRect.Width;
		r.Height = dstRect.Height;
		r.X = (int)(x);
		r.Y = (int)(y);
		sb.Draw(tex, r, color);
	}

	/// <summary>
	/// Unlike BasicDrawAddPos, this keeps the new position in dstRect, but checkRect is not moved.
	/// </summary>
	public void BasicDrawPos(SpriteBatch sb, float x, float y)
	{
		dstRect.X = (int)x;
		dstRect.Y = (int)y;
		sb.Draw(tex, dstRect, color);
	}

	public void BasicDrawPosRatio(SpriteBatch sb, float x, float y)
	{
		BasicDrawPos(sb, x * ratio, y * ratio);
	}

	/// <summary>
	/// Rotation is angle plus the fixed preRotation. Because origin is the frame center, x and y
	/// mark where that center lands.
	/// </summary>
	public void Draw(SpriteBatch sb, float x, float y, float angle)
	{
		dstRect.X = (int)x;
		dstRect.Y = (int)y;
		sb.Draw(tex, dstRect, srcRect, color, angle + preRotation, origin, SpriteEffects.None, 0);
	}
}

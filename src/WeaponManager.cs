/*
 * Keeps one WeaponCollection, an icon with its weapon, for each weapon type, along with the shared
 * ammo pools and spent shells. Load creates every icon, places it on a grid at the screen's top
 * right and loads every weapon. Init then builds the owned list from DB, fills ammo to the maximum
 * and equips the fist. Load must run before Init, and Init before any other call, because the
 * weapons list and ammo arrays are created only in Init. Each frame, IsTap and TouchIcon run the
 * selector, CanShoot and Shoot spend ammo by AmmoType, and Update and the Draw methods pass on to
 * the current weapon and the shells.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal class WeaponManager
{
	/// <summary>
	/// Owned weapons only, with the fist always first; null until Init.
	/// </summary>
	List<WeaponCollection> weapons;

	WeaponCollection currentWeapon;

	WeaponCollection pistol;
	WeaponCollection magnum;
	WeaponCollection shotgun;
	WeaponCollection boomstick;
	WeaponCollection smg;
	WeaponCollection rifle;
	WeaponCollection machinegun;
	WeaponCollection minigun;
	WeaponCollection dynamite;
	WeaponCollection frag;
	WeaponCollection trapMine;
	WeaponCollection fist;
	WeaponCollection knife;
	WeaponCollection tool;

	float ratio;

	/// <summary>
	/// The pistol icon's width serves as the grid unit for every icon position.
	/// </summary>
	float iconWidth;

	/// <summary>
	/// The button at the top right that shows the current weapon and opens the selector.
	/// </summary>
	Rectangle iconRect;

	bool isSelectOpen;

	/// <summary>
	/// Touches below six icon widths close the selector.
	/// </summary>
	int weaponLimitY;

	/// <summary>
	/// Indexed by AmmoType, so all weapons that use the same ammo type draw from one pool.
	/// </summary>
	int[] ammoMax;
	int[] ammo;

	AmmoType currentAmmoType;

	Shells shells;

	Sprite ammoPistol;
	Sprite ammoShotgun;
	Sprite ammoRifle;
	Sprite ammoFrag;
	Sprite ammoDynamite;
	Sprite ammoMine;

	internal int tempCounter;

	internal HitCircle [] GetHitList()
	{
		return currentWeapon.weapon.hitList;
	}

	internal void Load(int screenWidth, float ratio)
	{
		pistol = new WeaponCollection();
		smg = new WeaponCollection();
		magnum = new WeaponCollection();
		shotgun = new WeaponCollection();
		boomstick = new WeaponCollection();
		rifle = new WeaponCollection();
		machinegun = new WeaponCollection();
		minigun = new WeaponCollection();
		dynamite = new WeaponCollection();
		frag = new WeaponCollection();
		trapMine = new WeaponCollection();
		fist = new WeaponCollection();
		knife = new WeaponCollection();
		tool = new WeaponCollection();

		pistol.icon = Sprite.CreateNew("ui/icon_pistol", false);
		smg.icon = Sprite.CreateNew("ui/icon_smg", false);
		magnum.icon = Sprite.CreateNew("ui/icon_magnum", false);
		shotgun.icon = Sprite.CreateNew("ui/icon_shotgun", false);
		boomstick.icon = Sprite.CreateNew("ui/icon_boomstick", false);
		rifle.icon = Sprite.CreateNew("ui/icon_rifle", false);
		machinegun.icon = Sprite.CreateNew("ui/icon_machinegun", false);
		minigun.icon = Sprite.CreateNew("ui/icon_minigun", false);
		dynamite.icon = Sprite.CreateNew("ui/icon_dynamite", false);
		frag.icon = Sprite.CreateNew("ui/icon_frag", false);
		trapMine.icon = Sprite.CreateNew("ui/icon_trapmine", false);
		fist.icon = Sprite.CreateNew("ui/icon_fist", false);
		knife.icon = Sprite.CreateNew("ui/icon_knife", false);
		tool.icon = Sprite.CreateNew("ui/icon_tool", false);

		ammoPistol = Sprite.CreateNew("ui/ammo_icon_pistol", false);
		ammoShotgun = Sprite.CreateNew("ui/ammo_icon_shotgun", false);
		ammoRifle = Sprite.CreateNew("ui/ammo_icon_rifle", false);
		ammoFrag = Sprite.CreateNew("ui/ammo_icon_frag", false);
		ammoDynamite = Sprite.CreateNew("ui/ammo_icon_dynamite", false);
		ammoMine = Sprite.CreateNew("ui/ammo_icon_mine", false);

		this.ratio = ratio;

		iconWidth = pistol.icon.Width;
		iconRect.Width = (int)iconWidth;
		iconRect.Height = (int)iconWidth;
		// Columns sit 1.4, 2.6, 3.8, 5 and 6.2 icon widths in from the right edge, 1.2 apart, and
		// rows sit at 0.3, 1.5, 2.7 and 3.9. With width 1280 and a 64-pixel icon, the button is at
		// X 1190.
		iconRect.X = (int)(screenWidth - (iconWidth * 1.4f));
		iconRect.Y = (int)((iconWidth * 0.3f));

		pistol.icon.SetPos(screenWidth - (iconWidth * 2.6f), (iconWidth * 0.3f));
		smg.icon.SetPos(screenWidth - (iconWidth * 2.6f), (iconWidth * 1.5f));
		magnum.icon.SetPos(screenWidth - (iconWidth * 2.6f), (iconWidth * 2.7f));

		shotgun.icon.SetPos(screenWidth - (iconWidth * 3.8f), (iconWidth * 0.3f));
		boomstick.icon.SetPos(screenWidth - (iconWidth * 3.8f), (iconWidth * 1.5f));

		rifle.icon.SetPos(screenWidth - (iconWidth * 5f), (iconWidth * 0.3f));
		machinegun.icon.SetPos(screenWidth - (iconWidth * 5f), (iconWidth * 1.5f));
		minigun.icon.SetPos(screenWidth - (iconWidth * 5f), (iconWidth * 2.7f));

		frag.icon.SetPos(screenWidth - (iconWidth * 6.2f), (iconWidth * 0.3f));
		dynamite.icon.SetPos(screenWidth - (iconWidth * 6.2f), (iconWidth * 1.5f));
		trapMine.icon.SetPos(screenWidth - (iconWidth * 6.2f), (iconWidth * 2.7f));

		// The fist, knife and tool are stacked in the button's column, below it.
		fist.icon.SetPos(screenWidth - (iconWidth * 1.4f), (iconWidth * 1.5f));
		knife.icon.SetPos(screenWidth - (iconWidth * 1.4f), (iconWidth * 2.7f));
		tool.icon.SetPos(screenWidth - (iconWidth * 1.4f), (iconWidth * 3.9f));

		weaponLimitY = (int)(iconWidth * 6f);

		pistol.weapon = new Pistol();
		pistol.weapon.Load();

		smg.weapon = new SMG();
		smg.weapon.Load();

		magnum.weapon = new Magnum();
		magnum.weapon.Load();

		shotgun.weapon = new Shotgun();
		shotgun.weapon.Load();

		boomstick.weapon = new Boomstick();
		boomstick.weapon.Load();

		rifle.weapon = new AssaultRifle();
		rifle.weapon.Load();

		machinegun.weapon = new Machinegun();
		machinegun.weapon.Load();

		minigun.weapon = new Minigun();
		minigun.weapon.Load();

		dynamite.weapon = new Dynamite();
		dynamite.weapon.Load();

		frag.weapon = new Frag();
		frag.weapon.Load();

		trapMine.weapon = new Trapmine();
		trapMine.weapon.Load();

		fist.weapon = new Fist();
		fist.weapon.Load();

		knife.weapon = new Knife();
		knife.weapon.Load();

		tool.weapon = new Tool();
		tool.weapon.Load();

		shells = new Shells();
		shells.Load(ratio);
	}

	/// <summary>
	/// Only reaches owned weapons, so Init must have run first.
	/// </summary>
	internal void SetArmColor(Color newColor)
	{
		foreach (WeaponCollection weapon in weapons)
		{
			weapon.weapon.SetArmColor(newColor);
		}
	}

	internal void Init()
	{
		weapons = new List<WeaponCollection>();

		List<string> armoryOwned = DB.ArmoryGetOwned();

		// The fist is left out of this list, so it is added exactly once, by the line after the
		// list.
		List<WeaponCollection> localWeaps = new List<WeaponCollection>();

		localWeaps.Add(pistol);
		localWeaps.Add(smg);
		localWeaps.Add(magnum);
		localWeaps.Add(shotgun);
		localWeaps.Add(boomstick);
		localWeaps.Add(rifle);
		localWeaps.Add(machinegun);
		localWeaps.Add(minigun);
		localWeaps.Add(dynamite);
		localWeaps.Add(frag);
		localWeaps.Add(trapMine);
		localWeaps.Add(knife);
		localWeaps.Add(tool);

		weapons.Add(fist);
		// An armory entry matches when it equals the weapon's runtime type name. The owned order
		// follows the DB list, and a name listed twice adds that weapon twice.
		foreach (string armoryItem in armoryOwned)
		{
			foreach (WeaponCollection localWeap in localWeaps)
			{
				if (localWeap.weapon.GetType().ToString().Equals(armoryItem))
				{
					weapons.Add(localWeap);
				}
			}
		}
		foreach (WeaponCollection wep in weapons)
		{
			wep.weapon.Init(ratio);
		}

		ammoMax = new int[(int)AmmoType.AmmoAmount];
		ammo = new int[(int)AmmoType.AmmoAmount];

		// Base caps are scaled by GearMaxAmmo and rounded to even at halves. With a scale of 1.5,
		// the 3 becomes 4.5 and rounds to 4, and the 125 becomes 187.5 and rounds to 188.
		ammoMax[0] = (int)Math.Round(50.0f * DB.GearMaxAmmo);
		ammoMax[1] = (int)Math.Round(30.0f * DB.GearMaxAmmo);
		ammoMax[2] = (int)Math.Round(125.0f * DB.GearMaxAmmo);
		ammoMax[3] = (int)Math.Round(3.0f * DB.GearMaxAmmo);
		ammoMax[4] = (int)Math.Round(2.0f * DB.GearMaxAmmo);
		ammoMax[5] = (int)Math.Round(2.0f * DB.GearMaxAmmo);

		ammo[0] = ammoMax[0];
		ammo[1] = ammoMax[1];
		ammo[2] = ammoMax[2];
		ammo[3] = ammoMax[3];
		ammo[4] = ammoMax[4];
		ammo[5] = ammoMax[5];

		// Finds the fist, which was added first, so the player always starts with it.
		currentWeapon = weapons.Find(item => item.Equals(fist));
		currentAmmoType = currentWeapon.weapon.ammoType;

		isSelectOpen = false;
	}

	internal void Clear()
	{
		shells.Clear();
	}

	internal bool CanShoot()
	{
		// Ammo types at or after AmmoRC in the enum skip the ammo count, and the short-circuit
		// means their pool is never read here.
		return (currentAmmoType >= AmmoType.AmmoRC || ammo[(int)currentAmmoType] > 0) && currentWeapon.weapon.CanShoot();
	}

	internal void Shoot(float x, float y, float angle, Shots shots)
	{
		// The weapon reports how many units it used; the pool is reduced unless endless ammo is
		// on, then clamped at zero, so a shot using 2 with 1 left leaves 0.
		int ammoUsed = currentWeapon.weapon.Shoot(x, y, angle, shots, shells);

		if (!DB.TweakEndlessAmmo)
		{
			ammo[(int)currentAmmoType]-= ammoUsed;
		}

		if (ammo[(int)currentAmmoType] < 0)
		{
			ammo[(int)currentAmmoType] = 0;
		}
	}

	void SetCurrentAmmo()
	{
		currentAmmoType = currentWeapon.weapon.ammoType;
	}

	/// <summary>
	/// True only when an owned weapon uses this ammo type and its pool is below the maximum, so
	/// ammo for weapons not owned is refused.
	/// </summary>
	internal bool CanTakeAmmo(AmmoType ammoType)
	{
		SetCurrentAmmo();
		foreach (WeaponCollection weapon in weapons)
		{
			if (weapon.weapon != null && weapon.weapon.ammoType== ammoType && ammo[(int)weapon.weapon.ammoType] < ammoMax[(int)weapon.weapon.ammoType])
			{
				return true;
			}
 		}
		return false;
	}

	internal void GiveAmmo(AmmoType ammoType, int amount)
	{
		SetCurrentAmmo();
		ammo[(int)ammoType] += amount;
		if (ammo[(int)ammoType] > ammoMax[(int)ammoType])
		{
			ammo[(int)ammoType] = ammoMax[(int)ammoType];
		}
	}

	/// <summary>
	/// Adds 70% of the maximum, truncated, then clamps; a maximum of 3 adds 2.
	/// </summary>
	internal void GiveMaxAmmo(AmmoType ammoType)
	{
		ammo[(int)ammoType] += (int)(ammoMax[(int)ammoType] * 0.7f);
		if(ammo[(int)ammoType] > ammoMax[(int)ammoType])
		{
			ammo[(int)ammoType] = ammoMax[(int)ammoType];
		}
	}

	internal int GetAmmo()
	{
		return ammo[(int)currentAmmoType];
	}

	internal void Update(LevelMgr level)
	{
		// The current weapon gets its remaining ammo count each frame.
		currentWeapon.weapon.Update(ammo[(int)currentAmmoType]);
		shells.Update(level);
	}

	/// <summary>
	/// Remembers whether the last call hit, so a touch that was on the selector keeps counting on
	/// the icons even after the selector has closed.
	/// </summary>
	bool wasTap = false;

	internal bool IsTap(Point point)
	{
		// Strict comparisons leave the button's edge pixels out.
		bool isIn = point.X > iconRect.X && point.X < iconRect.X + iconRect.Width &&
			point.Y > iconRect.Y && point.Y < iconRect.Y + iconRect.Height;

		if( !isIn )
		{
			if (isSelectOpen || wasTap)
			{
				foreach (WeaponCollection weapCol in weapons)
				{
					if (weapCol.weapon != null && weapCol.icon.IsTap(point))
					{
						isIn = true;
						break;
					}
				}
			}
		}
		wasTap = isIn;

		return isIn;
	}

	/// <summary>
	/// Returns false, and closes the selector, only for touches below weaponLimitY. Picking an icon
	/// re-inits that weapon and updates the ammo type. The button check comes after the pick check,
	/// so tapping the button while the selector is open closes it.
	/// </summary>
	internal bool TouchIcon(Point point)
	{
		float posX = point.X;
		float posY = point.Y;

		if( posY > weaponLimitY)
		{
			isSelectOpen = false;
			return false;
		}

		if (isSelectOpen)
		{
			foreach (WeaponCollection weapCol in weapons)
			{
				if (weapCol.weapon != null && weapCol.icon.IsTap(point))
				{
					currentWeapon = weapCol;
					isSelectOpen = false;
					currentWeapon.weapon.Init(ratio);
					SetCurrentAmmo();
				}
			}
		}

		if (posX > iconRect.X && posX < iconRect.X + iconRect.Width && posY > iconRect.Y && posY < iconRect.Y + iconRect.Height)
		{
			if (isSelectOpen)
			{
				isSelectOpen = false;
			}
			else
			{
				isSelectOpen = true;
			}
		}

		return true;
	}

	internal void DrawShells(SpriteBatch spriteBatch, int visibleLeft, int visbleTop)
	{
		shells.Draw(spriteBatch, visibleLeft, visbleTop);
	}

	internal void DrawArms(SpriteBatch sb, float x, float y, float angle)
	{
		currentWeapon.weapon.DrawArms(sb, x, y, angle);
	}

	internal void DrawHands(SpriteBatch sb, float x, float y, float angle)
	{
		currentWeapon.weapon.DrawHands(sb, x, y, angle);
	}

	internal bool DrawIcons(SpriteBatch spriteBatch, float x, float y)
	{
		// The current weapon's icon is stretched to fill the button.
		spriteBatch.Draw(currentWeapon.icon.Texture, iconRect, Color.White);

		if (isSelectOpen)
		{
			foreach (WeaponCollection weapCol in weapons)
			{
				if (weapCol.weapon != null)
				{
					weapCol.icon.BasicDraw(spriteBatch);
				}
			}
		}

		// Draws the ammo icon for the current type at the given position; returns false when the
		// type has none, so the caller knows nothing was drawn.
		switch( currentAmmoType)
		{
			case AmmoType.AmmoPistol:
				ammoPistol.Draw(spriteBatch, x, y, 0);
				break;

			case AmmoType.AmmoShotgun:
				ammoShotgun.Draw(spriteBatch, x, y, 0);
				break;

			case AmmoType.AmmoRifle:
				ammoRifle.Draw(spriteBatch, x, y, 0);
				break;

			case AmmoType.AmmoFrag:
				ammoFrag.Draw(spriteBatch, x, y, 0);
				break;

			case AmmoType.AmmoDynamite:
				ammoDynamite.Draw(spriteBatch, x, y, 0);
				break;

			case AmmoType.AmmoMine:
				ammoMine.Draw(spriteBatch, x, y, 0);
				break;

			default:
				return false;
		}

		return true;
	}
}

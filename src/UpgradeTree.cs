/*
 * Shows a tree of buyable items that hangs from one root node, and draws each icon with a buy
 * overlay and a confirmation dialog. It turns taps into purchases that are recorded through DB. A
 * subclass's Load builds the nodes and calls SetRoot, then SetLeftTop, AddPos and UpdateOwned in
 * that order, so sprite offsets are applied and stored ownership is read before the first draw. A
 * node can be bought only when it is unowned and its parent is owned or absent. Draw and Tap share
 * showDialog, buyNode and credits: a tap on a buyable icon opens the dialog, and a later tap on
 * the dialog's buttons either closes it or completes the purchase.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Violence2;

public class UpgradeTree
{
	TreeNode rootNode;

	int left;
	int top;

	/// <summary>
	/// Both dialog sprites get the same position in Load, so Draw and Tap measure every button and
	/// text offset from buyDialog even while buyDialogNo is the one shown.
	/// </summary>
	Sprite buyDialog;
	Sprite buyDialogNo;
	/// <summary>
	/// Set by TapOne and read by Draw and Tap only while showDialog is true.
	/// </summary>
	TreeNode buyNode;
	internal bool showDialog;

	internal bool hasPistol;

	Sprite creditsSprite;
	/// <summary>
	/// Stays 0 until ReloadCredits reads it from DB; Load does not read it.
	/// </summary>
	int credits;

	public virtual void Load(int xo, int yo)
	{
		buyDialog = Sprite.CreateNew("ui/buy_confirm");
		buyDialog.SetPosRatio(xo, yo);
		buyDialogNo = Sprite.CreateNew("ui/buy_no");
		buyDialogNo.SetPosRatio(xo, yo);

		creditsSprite = Sprite.CreateNew("ui/credits");
		creditsSprite.SetPosRatio(320, 145);

		hasPistol = false;
	}

	public void SetLeftTop(int left, int top)
	{
		this.left = left;
		this.top = top;
	}

	public void SetRoot(TreeNode node)
	{
		rootNode = node;
	}

	/// <summary>
	/// Shifts each node's icon and overlay by left and top, recursing depth first; a second call
	/// would shift them again. A node missing either sprite is not moved.
	/// </summary>
	public void AddPosOne(TreeNode node)
	{
		if (node != null)
		{
			if (node.icon != null && node.buyOverlay != null)
			{
				node.icon.SetPosAdd(left, top);
				node.buyOverlay.SetPosAdd(left, top);
			}
		}

		if (node.children != null)
		{
			foreach(var child in node.children)
			{
				AddPosOne(child);
			}
		}
	}

	public void AddPos()
	{
		AddPosOne(rootNode);
	}

	void DrawOne(SpriteBatch sb, TreeNode node)
	{
		// Owned or buyable nodes draw at full colour, and locked nodes whose parent is unowned are
		// greyed.
		if (node.isOwned || node.parent == null || node.parent.isOwned)
        {
			node.icon.SetColor(Color.White);
        }
        else
        {
			node.icon.SetColor(Color.DarkSlateGray);
		}
		node.icon.BasicDraw(sb);

		// The overlay appears only on buyable nodes: white when credits cover the price, red
		// otherwise. For example, with 100 credits a 110 node shows red.
		if (!node.isOwned)
		{
			if (node.parent == null || node.parent.isOwned)
			{
				if (credits >= node.price)
				{
					node.buyOverlay.SetColor(Color.White);
					node.buyOverlay.BasicDraw(sb);
				}
				else
				{
					node.buyOverlay.SetColor(Color.Red);
					node.buyOverlay.BasicDraw(sb);
				}
			}
		}

		if (node.children != null)
		{
			foreach (var child in node.children)
			{
				DrawOne(sb, child);
			}
		}
	}

	public void Draw(SpriteBatch sb, SpriteFont font)
	{
		DrawOne(sb, rootNode);

		if(showDialog)
		{
			// The dialog variant follows affordability, and the Tap handler repeats the same
			// credits check before buying.
			if(credits >= buyNode.price)
			{
				buyDialog.BasicDrawAddPos(sb, left, top);
			}
			else
            {
				buyDialogNo.BasicDrawAddPos(sb, left, top);
			}

			float s = Sprite.Ratio;

			// Offsets are in unscaled units multiplied by Sprite.Ratio; at Ratio 1.5 the icon sits
			// 297 by 195 from the dialog corner.
			buyNode.icon.BasicDrawTempPos(sb, left + buyDialog.Left + 198 * s, top + buyDialog.Top + 130 * s);

			creditsSprite.BasicDrawAddPos(sb, left + buyDialog.Left, top + buyDialog.Top);
			Numbers.Draw(sb, left + buyDialog.Left + 345 * s, top + buyDialog.Top + 147 * s, buyNode.price, Color.White);

			if (buyNode.dispName != null && !buyNode.dispName.Equals(""))
			{
				string text = buyNode.dispName;
				float size = s;
				float sizeBase = Sprite.Ratio;
				// The name is centred on the dialog width using its measured width at scale s.
				Vector2 strSize = font.MeasureString(text) * size;
				sb.DrawString(font, text,
					new Vector2((left + buyDialog.Left) + (buyDialog.Width / 2) - strSize.X / 2.0f, (top + buyDialog.Top + 16 * sizeBase)),
					Color.White, 0, new Vector2(), (size), SpriteEffects.None, 0);
			}
			if (buyNode.description1 != null && !buyNode.description1.Equals(""))
			{
				string text = buyNode.description1;
				// Description lines draw at 1/1.6 of the name's scale, left aligned, on two fixed
				// rows.
				float size = s / 1.6f;
				float sizeBase = Sprite.Ratio;
				Vector2 strSize = font.MeasureString(text) * size;
				sb.DrawString(font, text,
					new Vector2((left + buyDialog.Left) + (16 * sizeBase), (top + buyDialog.Top + 58 * sizeBase)),
					Color.White, 0, new Vector2(), (size), SpriteEffects.None, 0);
			}
			if (buyNode.description2 != null && !buyNode.description2.Equals(""))
			{
				string text = buyNode.description2;
				float size = s / 1.6f;
				float sizeBase = Sprite.Ratio;
				Vector2 strSize = font.MeasureString(text) * size;
				sb.DrawString(font, text,
					new Vector2((left + buyDialog.Left) + (16 * sizeBase), (top + buyDialog.Top + 86 * sizeBase)),
					Color.White, 0, new Vector2(), (size), SpriteEffects.None, 0);
			}
		}
	}

	void TapOne(Point p, TreeNode node, SoundEffect tapSound)
	{
		if (!node.isOwned)
		{
			if (node.parent == null || node.parent.isOwned)
			{
				// Every buyable node under the tap is checked, so if icons overlap, the last one
				// reached depth first becomes buyNode.
				if (node.icon.IsTap(p))
				{
					tapSound.Play();

					showDialog = true;

					buyNode = node;
				}
			}
		}

		if (node.children != null)
		{
			foreach (var child in node.children)
			{
				TapOne(p, child, tapSound);
			}
		}
	}

	public bool Tap(Point p, SoundEffect tapSound)
	{
		// While the dialog is open, taps never reach the tree, and a tap outside both buttons
		// leaves the dialog open.
		if (showDialog)
		{
			float s = Sprite.Ratio;

			var dialogX1 = left + buyDialog.Left;
			var dialogY1 = top + buyDialog.Top;
			// This region is the dialog's cancel button; it closes the dialog without any
			// purchase.
			if (p.X > dialogX1 + (171 * s) && p.X < dialogX1 + (271 * s) &&
				p.Y > dialogY1 + (220 * s) && p.Y < dialogY1 + (280 * s))
			{
				tapSound.Play();
				showDialog = false;
			}

			// This region is the buy button. It only acts when affordable, and it is the only path
			// that returns true.
			if (p.X > dialogX1 + (340 * s) && p.X < dialogX1 + (440 * s) &&
				p.Y > dialogY1 + (220 * s) && p.Y < dialogY1 + (280 * s) &&
				credits >= buyNode.price)
			{
				tapSound.Play();

				DB.ArmoryBuy(buyNode.name);
				buyNode.isOwned = true;
				showDialog = false;

				// The credits are written back to DB and then re-read, so the field matches
				// storage; ReloadCredits also clears showDialog.
				DB.SetCredits(credits - buyNode.price);
				ReloadCredits();

				// Buying the node named "Pistol" also records the tutorial step in DB.
				if (buyNode.name != null && buyNode.name.Equals("Pistol"))
				{
					hasPistol = true;
					DB.SetTutorialHasBoughtPistol();
				}

				return true;
			}
		}
		else
		{
			TapOne(p, rootNode, tapSound);
		}
		return false;
	}

	void SetOwned(TreeNode node, List<string> ownedWeapons)
	{
		// Nodes with a null name keep their current isOwned value; every other node mirrors
		// whether its name is in the list.
		if (node != null && node.name != null)
		{
            if (ownedWeapons.Contains(node.name))
            {
				node.isOwned = true;
				if (node.name != null && node.name.Equals("Pistol"))
				{
					hasPistol = true;
				}
            }
            else
            {
				node.isOwned = false;
            }
        }

		if (node.children != null)
		{
			foreach (var child in node.children)
			{
				SetOwned(child, ownedWeapons);
			}
		}
	}

	public void SetOwnedFromList(List<string> ownedWeapons)
	{
		SetOwned(rootNode, ownedWeapons);
	}

	public void UpdateOwned()
    {
		// hasPistol is cleared first so that only the stored list can set it again.
		hasPistol = false;
		List<string> owned = DB.ArmoryGetOwned();
		SetOwnedFromList(owned);
		// The root is forced owned after the list is applied, because SetOwned clears it when its
		// name is absent from the list, which would lock every first-level node.
		rootNode.isOwned = true;
	}

	internal void ReloadCredits()
    {
		credits = DB.GetCredits();
		// Reloading credits also dismisses any open dialog.
		showDialog = false;
	}
}

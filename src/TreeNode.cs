/*
 * Node in a tree of purchasable entries, each with a price, owned flag, text, and an icon plus a
 * buy overlay sprite. AddList and AddOne attach children and point each child's parent back to
 * this node.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


public class TreeNode
{
	public string name;
	public string dispName;
	public string description1;
	public string description2;
	public int price;
	public bool isOwned;

	public Sprite icon;
	public Sprite buyOverlay;

	public TreeNode parent;
	public List<TreeNode> children;

	/// <summary>
	/// Both positions are in unscaled units. The overlay sits 2 units up and left of the icon.
	/// </summary>
	internal void Load(string name, int price, string iconName, int x, int y)
	{
		this.name = name;
		this.price = price;
		icon = Sprite.CreateNew(iconName);
		icon.SetPosRatio(x, y);
		buyOverlay = Sprite.CreateNew("ui/buy_overlay");
		buyOverlay.SetPosRatio(x - 2, y - 2);
	}

	/// <summary>
	/// With no children yet, the passed list itself is kept, so later changes to it also change
	/// children. The loop re-parents every child, not only the new ones.
	/// </summary>
	internal void AddList(List<TreeNode> list)
	{
		if (children == null)
		{
			children = list;
		}
		else
		{
			children.AddRange(list);
		}
		foreach (TreeNode t in children)
		{
			t.parent = this;
		}
	}

	internal void AddOne(TreeNode node)
	{
		if (children == null)
		{
			children = new List<TreeNode>();
			children.Add(node);
		}
		else
		{
			children.Add(node);
		}
		foreach (TreeNode t in children)
		{
			t.parent = this;
		}
	}

	internal void SetDesc(string name, string desc1, string desc2)
	{
		dispName = name;
		description1 = desc1;
		description2 = desc2;
	}
}

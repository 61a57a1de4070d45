/*
 * Builds the weapon tree: an owned root with three first-level nodes (Knife, Pistol and Frag),
 * plus branches of later weapons that each require their parent. Nodes below the first level are
 * created first and linked afterwards. Then the offset, the one-time sprite shift and the stored
 * ownership are applied. Each node carries its own price rather than one set by its depth.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Violence2;

public class UpgradeTreeWeapons : UpgradeTree
{
	public override void Load(int xo, int yo)
	{
		int[] rows = { 0, 96, 192 };
		int[] cols = { 230, 340, 450, 560, 670, 780, 890, 1000 };

		base.Load(237, -26);

		TreeNode fist = new TreeNode();
		// Unlike the gear root, this root sits on the grid at column 0, middle row, left of the
		// first-level nodes in column 1.
		fist.Load("Fist", 0, "ui/icon_fist", cols[0], rows[1]);
		fist.isOwned = true;
		SetRoot(fist);

		// The first-level nodes are collected here and attached to the root together through
		// AddList.
		List<TreeNode> level1 = new List<TreeNode>();

		TreeNode nodeKnife = new TreeNode();
		nodeKnife.Load("Knife", 360, "ui/icon_knife", cols[1], rows[0]);
        nodeKnife.SetDesc("Knife", "Ubiquitous and versatile, the knife can be", "used to solve just about any problem.");
        level1.Add(nodeKnife);

		TreeNode nodePistol = new TreeNode();
		// The key "Pistol" must match exactly: UpgradeTree tests this string to set hasPistol and
		// record the tutorial purchase.
		nodePistol.Load("Pistol", 100, "ui/icon_pistol", cols[1], rows[1]);
        nodePistol.SetDesc("Pistol", "A cheap and easy to use ranged weapon.", "");
        level1.Add(nodePistol);

		TreeNode nodeFrag = new TreeNode();
		nodeFrag.Load("Frag", 2200, "ui/icon_frag", cols[1], rows[2]);
        nodeFrag.SetDesc("Frag", "The fragmentation grenade is a throwable", "explosive with a moderate blast radius.");
        level1.Add(nodeFrag);

		TreeNode nodeTool = new TreeNode();
		nodeTool.Load("Tool", 730, "ui/icon_tool", cols[2], rows[0]);
        // The stored key is "Tool", while the dialog shows "Miner"; only the key reaches DB.
        nodeTool.SetDesc("Miner", "This tool will excavate dirt or displace", "stones and crates in the blink of an eye.");

        TreeNode nodeShotgun = new TreeNode();
		nodeShotgun.Load("Shotgun", 480, "ui/icon_shotgun", cols[5], rows[0]);
        nodeShotgun.SetDesc("Shotgun", "Pump action tactical shotgun, great for", "close quarters combat. Lacks in range.");

        TreeNode nodeSMG = new TreeNode();
		nodeSMG.Load("SMG", 600, "ui/icon_smg", cols[5], rows[1]);
        nodeSMG.SetDesc("SMG", "This iconic submachine gun is a fast shooter", "but lacks in accuracy and stopping power.");

        TreeNode nodeAssaultRifle = new TreeNode();
		// Keys have no spaces ("AssaultRifle"), while the display names may have them.
		nodeAssaultRifle.Load("AssaultRifle", 1200, "ui/icon_rifle", cols[5], rows[2]);
        nodeAssaultRifle.SetDesc("Assault Rifle", "Standard issue assault rifle, this workhorse", "never goes out of fashion.");

        TreeNode nodeBoomstick = new TreeNode();
		nodeBoomstick.Load("Boomstick", 4100, "ui/icon_boomstick", cols[6], rows[0]);
        nodeBoomstick.SetDesc("Boomstick", "This beast packs a serious punch.", "Also, cobalt blue steel and a hair trigger...");

        TreeNode nodeMagnum = new TreeNode();
		nodeMagnum.Load("Magnum", 2400, "ui/icon_magnum", cols[6], rows[1]);
        nodeMagnum.SetDesc("Magnum", "This hand cannon will make most enemies", "run out of luck real fast.");

        TreeNode nodeMachineGun = new TreeNode();
		// The key is "Machinegun" with a lower-case g; it must match stored entries exactly,
		// because SetOwned uses List.Contains.
		nodeMachineGun.Load("Machinegun", 4500, "ui/icon_machinegun", cols[6], rows[2]);
        nodeMachineGun.SetDesc("Machine gun", "Suppress and mow down enemies with higher", "rate of fire and longer effective range.");

        TreeNode nodeMinigun = new TreeNode();
		// The Minigun needs Pistol, AssaultRifle and Machinegun owned first, because it is three
		// links below Pistol.
		nodeMinigun.Load("Minigun", 19000, "ui/icon_minigun", cols[7], rows[2]);
        nodeMinigun.SetDesc("Minigun", "This awesome piece of weaponry will shred", "through hordes of demons with ease.");

        TreeNode nodeDynamite = new TreeNode();
		nodeDynamite.Load("Dynamite", 6000, "ui/icon_dynamite", cols[2], rows[2]);
        nodeDynamite.SetDesc("Dynamite", "Solidified nitroglycerin to help bring justice", "to the minions of evil.");

        TreeNode nodeTrapmine = new TreeNode();
		nodeTrapmine.Load("Trapmine", 8000, "ui/icon_trapmine", cols[3], rows[2]);
        nodeTrapmine.SetDesc("Trapmine", "Anything that treads near this little surprise", "will simply be annihilited. Keep your distance.");

        fist.AddList(level1);

		// Links: Knife leads to Tool; Pistol leads to Shotgun, SMG and AssaultRifle, which lead to
		// Boomstick, Magnum and Machinegun; Machinegun leads to Minigun; Frag leads to Dynamite
		// and then Trapmine.
		nodeKnife.AddOne(nodeTool);
		nodePistol.AddOne(nodeShotgun);
		nodePistol.AddOne(nodeSMG);
		nodePistol.AddOne(nodeAssaultRifle);
		nodeShotgun.AddOne(nodeBoomstick);
		nodeSMG.AddOne(nodeMagnum);
		nodeAssaultRifle.AddOne(nodeMachineGun);
		nodeMachineGun.AddOne(nodeMinigun);
		nodeFrag.AddOne(nodeDynamite);
		nodeDynamite.AddOne(nodeTrapmine);

		// Linking must finish before AddPos, or unlinked nodes would keep their unshifted grid
		// positions.
		SetLeftTop(xo, yo);

		AddPos();

		UpdateOwned();
	}
}

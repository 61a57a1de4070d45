/*
 * Builds the gear upgrade tree: seven three-level chains hang off an owned root, and each level
 * requires the one before it. Each chain uses its own grid column, with level 1 on the row of
 * largest y and level 3 on row 0. In every chain the levels cost 110, 520 and 940 credits. After
 * the nodes are linked, Load applies the tree offset, shifts the sprites once and reads stored
 * ownership.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Violence2;

public class UpgradeTreeGear : UpgradeTree
{
	/// <summary>
	/// The dialog is always placed at 237, -26 whatever xo and yo are; xo and yo only become the
	/// tree offset. SetLeftTop must come before AddPos, because AddPos reads left and top.
	/// </summary>
	public override void Load(int xo, int yo)
	{
		// Grid coordinates are offset later by left and top. Row index 2 (192) holds level 1, and
		// row index 0 holds level 3.
		int[] rows = { 0, 96, 192 };
		int[] cols = { 230, 340, 450, 560, 670, 780, 890, 1000 };

		base.Load(237, -26);

		TreeNode fist = new TreeNode();
		// The root costs 0 and sits at -200, -200 before the offset, away from the grid columns.
		// It is marked owned here and again by UpdateOwned.
		fist.Load("Fist", 0, "ui/icon_fist", -200, -200);
		fist.isOwned = true;
		SetRoot(fist);

        TreeNode nodeArmor1 = new TreeNode();
		// The first argument is the key passed to DB.ArmoryBuy and matched against
		// DB.ArmoryGetOwned. Renaming it would hide purchases already stored under the old key;
		// SetDesc text is only shown in the dialog.
		nodeArmor1.Load("armor1", 110, "ui/gear_armor_1", cols[0], rows[2]);
		nodeArmor1.SetDesc("Armor level 1", "Decreases the effect of any attack, except", "slime or lava.");
		// Level 1 nodes are children of the root, so they are buyable from the start once
		// UpdateOwned marks the root owned.
		fist.AddOne(nodeArmor1);

		TreeNode nodeArmor2 = new TreeNode();
		nodeArmor2.Load("armor2", 520, "ui/gear_armor_2", cols[0], rows[1]);
		nodeArmor2.SetDesc("Armor level 2", "Decreases the effect of any attack, except", "slime or lava.");
		// Each higher level is a child of the previous one, so DrawOne greys it and TapOne ignores
		// it until that level is owned.
		nodeArmor1.AddOne(nodeArmor2);

		TreeNode nodeArmor3 = new TreeNode();
		nodeArmor3.Load("armor3", 940, "ui/gear_armor_3", cols[0], rows[0]);
		nodeArmor3.SetDesc("Armor level 3", "Decreases the effect of any attack, except", "slime or lava.");
		nodeArmor2.AddOne(nodeArmor3);

		TreeNode nodeWalkSpeed1 = new TreeNode();
		nodeWalkSpeed1.Load("walkspeed1", 110, "ui/gear_walk_speed_1", cols[1], rows[2]);
		// An empty description string is skipped by Draw, so only one text line shows for this
		// chain.
		nodeWalkSpeed1.SetDesc("Walking speed level 1", "Increases the maximum walking speed.", "");
		fist.AddOne(nodeWalkSpeed1);

		TreeNode nodeWalkSpeed2 = new TreeNode();
		nodeWalkSpeed2.Load("walkspeed2", 520, "ui/gear_walk_speed_2", cols[1], rows[1]);
		nodeWalkSpeed2.SetDesc("Walking speed level 2", "Increases the maximum walking speed.", "");
		nodeWalkSpeed1.AddOne(nodeWalkSpeed2);

		TreeNode nodeWalkSpeed3 = new TreeNode();
		nodeWalkSpeed3.Load("walkspeed3", 940, "ui/gear_walk_speed_3", cols[1], rows[0]);
		nodeWalkSpeed3.SetDesc("Walking speed level 3", "Increases the maximum walking speed.", "");
		nodeWalkSpeed2.AddOne(nodeWalkSpeed3);

		TreeNode nodeAimWalkSpeed1 = new TreeNode();
		// Aim walk speed uses column 2, and its key differs from walk speed only by the "aim"
		// prefix, so both keys must stay distinct.
		nodeAimWalkSpeed1.Load("aimwalkspeed1", 110, "ui/gear_aim_walk_speed_1", cols[2], rows[2]);
		nodeAimWalkSpeed1.SetDesc("Aiming walk speed level 1", "Increases the walking speed while aiming", "or shooting.");
		fist.AddOne(nodeAimWalkSpeed1);

		TreeNode nodeAimWalkSpeed2 = new TreeNode();
		nodeAimWalkSpeed2.Load("aimwalkspeed2", 520, "ui/gear_aim_walk_speed_2", cols[2], rows[1]);
		nodeAimWalkSpeed2.SetDesc("Aiming walk speed level 2", "Increases the walking speed while aiming", "or shooting.");
		nodeAimWalkSpeed1.AddOne(nodeAimWalkSpeed2);

		TreeNode nodeAimWalkSpeed3 = new TreeNode();
		nodeAimWalkSpeed3.Load("aimwalkspeed3", 940, "ui/gear_aim_walk_speed_3", cols[2], rows[0]);
		nodeAimWalkSpeed3.SetDesc("Aiming walk speed level 3", "Increases the walking speed while aiming", "or shooting.");
		nodeAimWalkSpeed2.AddOne(nodeAimWalkSpeed3);

		TreeNode nodeAmmo1 = new TreeNode();
		nodeAmmo1.Load("ammo1", 110, "ui/gear_ammo_1", cols[3], rows[2]);
		// Long descriptions are split by hand into two lines, since Draw does not wrap text.
		nodeAmmo1.SetDesc("Ammo carry capacity level 1", "Increases the maximum amount you can carry", "for all types of ammunition.");
		fist.AddOne(nodeAmmo1);

		TreeNode nodeAmmo2 = new TreeNode();
		nodeAmmo2.Load("ammo2", 520, "ui/gear_ammo_2", cols[3], rows[1]);
		nodeAmmo2.SetDesc("Ammo carry capacity level 2", "Increases the maximum amount you can carry", "for all types of ammunition.");
		nodeAmmo1.AddOne(nodeAmmo2);

		TreeNode nodeAmmo3 = new TreeNode();
		nodeAmmo3.Load("ammo3", 940, "ui/gear_ammo_3", cols[3], rows[0]);
		nodeAmmo3.SetDesc("Ammo carry capacity level 3", "Increases the maximum amount you can carry", "for all types of ammunition.");
		nodeAmmo2.AddOne(nodeAmmo3);

		TreeNode nodeHealth1 = new TreeNode();
		nodeHealth1.Load("health1", 110, "ui/gear_health_1", cols[4], rows[2]);
		nodeHealth1.SetDesc("Health level 1", "Increases maxium hitpoints.", "");
		fist.AddOne(nodeHealth1);

		TreeNode nodeHealth2 = new TreeNode();
		nodeHealth2.Load("health2", 520, "ui/gear_health_2", cols[4], rows[1]);
		nodeHealth2.SetDesc("Health level 2", "Increases maxium hitpoints.", "");
		nodeHealth1.AddOne(nodeHealth2);

		TreeNode nodeHealth3 = new TreeNode();
		nodeHealth3.Load("health3", 940, "ui/gear_health_3", cols[4], rows[0]);
		nodeHealth3.SetDesc("Health level 3", "Increases maxium hitpoints.", "");
		nodeHealth2.AddOne(nodeHealth3);

		TreeNode nodeHealthRegen1 = new TreeNode();
		nodeHealthRegen1.Load("healthregen1", 110, "ui/gear_health_regen_1", cols[5], rows[2]);
		nodeHealthRegen1.SetDesc("Health regen level 1", "Makes health regenerate up to a point.", "");
		fist.AddOne(nodeHealthRegen1);

		TreeNode nodeHealthRegen2 = new TreeNode();
		nodeHealthRegen2.Load("healthregen2", 520, "ui/gear_health_regen_2", cols[5], rows[1]);
		// Level 1 of health regen has its own text, while levels 2 and 3 share one description.
		nodeHealthRegen2.SetDesc("Health regen level 2", "Makes health regenerate faster and more.", "");
		nodeHealthRegen1.AddOne(nodeHealthRegen2);

		TreeNode nodeHealthRegen3 = new TreeNode();
		nodeHealthRegen3.Load("healthregen3", 940, "ui/gear_health_regen_3", cols[5], rows[0]);
		nodeHealthRegen3.SetDesc("Health regen level 3", "Makes health regenerate faster and more.", "");
		nodeHealthRegen2.AddOne(nodeHealthRegen3);

		TreeNode nodeMelee1 = new TreeNode();
		// Melee uses column 6, the last column used by gear.
		nodeMelee1.Load("melee1", 110, "ui/gear_melee_1", cols[6], rows[2]);
		nodeMelee1.SetDesc("Melee damage level 1", "Increases damage dealt in hand to hand combat.", "");
		fist.AddOne(nodeMelee1);

		TreeNode nodeMelee2 = new TreeNode();
		nodeMelee2.Load("melee2", 520, "ui/gear_melee_2", cols[6], rows[1]);
		nodeMelee2.SetDesc("Melee damage level 2", "Increases damage dealt in hand to hand combat.", "");
		nodeMelee1.AddOne(nodeMelee2);

		TreeNode nodeMelee3 = new TreeNode();
		nodeMelee3.Load("melee3", 940, "ui/gear_melee_3", cols[6], rows[0]);
		nodeMelee3.SetDesc("Melee damage level 3", "Increases damage dealt in hand to hand combat.", "");
		nodeMelee2.AddOne(nodeMelee3);

		// Every node must be linked before this point, since AddPos and UpdateOwned walk only
		// nodes reachable from the root.
		SetLeftTop(xo, yo);

		AddPos();

		// The stored ownership is applied last, so nodes built as unowned take their saved state.
		UpdateOwned();
	}
}

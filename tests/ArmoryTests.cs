/*
 * Drives the armory menu by taps on a started phone. Each test opens the weapon or gear upgrade
 * tree, taps node icons and the buy dialog's buttons, then checks both the tree's nodes and the
 * values saved in DB. Nodes are found by a depth-first search from the tree's private root. Tap
 * points come from each icon's CheckRect, or from unscaled offsets multiplied by the game's ratio.
 * A recorded store purchase is consumed again in a finally block, because RecordPurchase is called
 * on the billing client type, not on this phone.
 */
using Android.BillingClient.Api;
using Microsoft.Xna.Framework;

// Issue 5: the weapon and gear trees behind the armory menu, the tweaks and the progress reset.
public class ArmoryTests
{
    /// <summary>
    /// Depth-first, parent before children; returns the first node whose name matches exactly, or
    /// null when none does.
    /// </summary>
    static TreeNode Find(TreeNode node, string name)
    {
        if (node.name == name)
            return node;
        // A node with null children counts as a leaf, so the loop does not fail on it.
        foreach (var child in node.children ?? new List<TreeNode>())
        {
            var found = Find(child, name);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// rootNode is private, so Phone.Get reads it by reflection; every call walks the whole tree
    /// again and so sees its current state.
    /// </summary>
    static TreeNode Node(UpgradeTree tree, string name) => Find(Phone.Get<TreeNode>(tree, "rootNode"), name);

    static void TapIcon(Phone phone, UpgradeTree tree, string name)
    {
        // Taps the icon's centre, which stays inside the hit rectangle whatever its scaled size.
        var rect = Node(tree, name).icon.CheckRect;
        phone.Tap(rect.Center.X, rect.Center.Y);
    }

    // The buy dialog's "Yes" or "No", as UpgradeTree.Tap places them.
    static void TapDialog(Phone phone, UpgradeTree tree, bool yes)
    {
        var dialog = Phone.Get<Sprite>(tree, "buyDialog");
        float s = Sprite.Ratio;
        // The tap is the tree origin plus the dialog corner plus an unscaled offset times
        // Sprite.Ratio. With a ratio of 2, Yes lands 780 right of the dialog's left edge and No
        // lands 442 right of it, both 500 below its top.
        phone.Tap(Phone.Get<int>(tree, "left") + dialog.Left + (yes ? 390 : 221) * s, Phone.Get<int>(tree, "top") + dialog.Top + 250 * s);
    }

    static UpgradeTree OpenTree(Phone phone, int left, int top)
    {
        phone.TapOn(phone.Menu.mainMenuRect, 902, 23, 213, 212);
        phone.TapOn(phone.Menu.armoryMenu.DstRect, left, top, 202, 122);
        // Only a left of 206 returns the weapons tree; every other value returns the gear tree, so
        // callers must pass the spot of the tree they mean to tap.
        return Phone.Get<UpgradeTree>(phone.Menu, left == 206 ? "upgradeTreeWeapons" : "upgradeTreeGear");
    }

    [Fact]
    public void WeaponIsBoughtOnlyAfterItsParentAndWithEnoughCredits()
    {
        using var phone = Phone.Started();
        // 150 credits is enough for the pistol, whose purchase leaves 50, but not for the shotgun.
        DB.SetCredits(150);
        var tree = OpenTree(phone, 206, 113);

        TapIcon(phone, tree, "Shotgun"); // its parent, the pistol, is not owned
        // A node whose parent is not owned opens no dialog at all.
        Assert.False(tree.showDialog);

        TapIcon(phone, tree, "Pistol");
        Assert.True(tree.showDialog);
        TapDialog(phone, tree, yes: true);
        Assert.False(tree.showDialog);
        Assert.True(Node(tree, "Pistol").isOwned);
        Assert.Contains("Pistol", DB.ArmoryGetOwned());
        Assert.Equal(50, DB.GetCredits());
        // The menu's credit target follows the purchase as well as the database does.
        Assert.Equal(50f, Phone.Get<float>(phone.Menu, "targetCreditsNum"));
        Assert.True(DB.GetTutorialHasBoughtPistol());

        TapIcon(phone, tree, "Shotgun"); // 480 credits: too many
        Assert.True(tree.showDialog);
        TapDialog(phone, tree, yes: true);
        // A purchase short of credits leaves the dialog open, owns nothing and takes nothing; only
        // No closes the dialog.
        Assert.True(tree.showDialog);
        Assert.False(Node(tree, "Shotgun").isOwned);
        Assert.Equal(50, DB.GetCredits());
        TapDialog(phone, tree, yes: false);
        Assert.False(tree.showDialog);
    }

    [Fact]
    public void BoughtGearChangesThePlayersValues()
    {
        using var phone = Phone.Started();
        DB.SetCredits(1000);
        var tree = OpenTree(phone, 416, 19);
        foreach (var name in new[] { "walkspeed1", "walkspeed2", "armor1" })
        {
            TapIcon(phone, tree, name);
            TapDialog(phone, tree, yes: true);
        }
        // 1000 - 110 - 520 - 110 = 260, with the second walk-speed step costing 520.
        Assert.Equal(1000 - 110 - 520 - 110, DB.GetCredits());
        // Each walk-speed step adds 0.3 to the base of 3, so two steps give 3.6; values compare to
        // three decimal places.
        Assert.Equal(3.6f, DB.GearWalkSpeed, 3);
        Assert.Equal(1.0f, DB.GearArmor, 3);
        Assert.Equal(0.4f, DB.GearAimWalkSpeed, 3);
    }

    [Fact]
    public void TweaksAreSavedOnlyWithTheTweaksPack()
    {
        using var phone = Phone.Started();
        var armory = phone.Menu.armoryMenu.DstRect;
        phone.TapOn(phone.Menu.mainMenuRect, 902, 23, 213, 212);
        phone.TapOn(armory, 626, 113, 202, 122);
        phone.TapOn(armory, 232, 10, 254, 51); // endless health
        phone.TapOn(armory, 542, 21, 452, 42); // a body colour
        // Without the pack the switch flips only the menu's own field, and DB keeps endless health
        // off.
        Assert.True(Phone.Get<bool>(phone.Menu, "tweakEndlessHealth"));
        Assert.False(DB.TweakEndlessHealth);
        Assert.Equal(Color.Khaki, DB.TweakBodyColor);

        // The purchase is recorded before the shop opens, so the licence check finds it.
        BillingClient.RecordPurchase("tweak_pack");
        try
        {
            phone.TapOn(armory, 20, 56, 162, 104);
            ShopTests.OpenShop(phone); // the licence check makes the pack owned
            Assert.True(DB.LicenseTweaks);
            phone.TapOn(armory, 20, 56, 162, 104);
            phone.TapOn(armory, 626, 113, 202, 122);
            phone.TapOn(armory, 232, 61, 254, 51); // endless ammo
            phone.TapOn(armory, 542 + 150, 94, 25, 42); // helmet colour 6: red
            // Once licensed, both a switch and a colour pick reach DB; 542 + 150 lands six 25-wide
            // swatches right of the first.
            Assert.True(DB.TweakEndlessAmmo);
            Assert.Equal(Color.Red, DB.TweakHelmetColor);
        }
        finally
        {
            // Runs even when an assertion fails, so no later test starts with the pack recorded.
            Phone.Get<BillingSupport>(phone.Game, "billingSupport").ClearOrConsumeAllPurchases();
        }
    }

    [Fact]
    public void ResetDropsProgressAndGearAndRegrantsPackCredits()
    {
        using var phone = Phone.Started();
        // The credit pack is recorded first so that the reset has pack credits to grant again.
        BillingClient.RecordPurchase("credits_starter_pack");
        try
        {
            var tree = OpenTree(phone, 416, 19);
            TapIcon(phone, tree, "walkspeed1");
            TapDialog(phone, tree, yes: true);
            phone.TapOn(phone.Menu.armoryMenu.DstRect, 20, 56, 162, 104);
            ShopTests.OpenShop(phone); // 10000 credits from the pack
            Assert.Equal(10000, DB.GetCredits());
            // Sets all three flags of episode 0, level 0 and lowers credits to 123, giving the
            // reset progress to clear and a distinct credit value to replace.
            DB.UpdateProgress(0, 0, true, true, true);
            DB.SetCredits(123);

            var armory = phone.Menu.armoryMenu.DstRect;
            phone.TapOn(armory, 20, 56, 162, 104);
            phone.TapOn(armory, 626, 113, 202, 122); // tweaks
            phone.TapOn(armory, 225, 179, 163, 66); // confirm, not armed: nothing
            Assert.Equal(123, DB.GetCredits());
            phone.TapOn(armory, 421, 183, 71, 57); // arm
            phone.TapOn(armory, 225, 179, 163, 66); // confirm

            // Credits become the pack's 10000 rather than 123 + 10000, so the reset replaces the
            // balance instead of adding to it.
            Assert.Equal(10000, DB.GetCredits());
            Assert.Empty(DB.ArmoryGetOwned());
            Assert.Equal(3f, DB.GearWalkSpeed);
            // The tree object that was already open is updated as well, not only DB.
            Assert.False(Node(tree, "walkspeed1").isOwned);
            Assert.Equal((false, false, false), phone.Level.GetLevelProgress(0, 0));
            Assert.Equal(10000f, Phone.Get<float>(phone.Menu, "targetCreditsNum"));
        }
        finally
        {
            // Same cleanup as in the tweaks test.
            Phone.Get<BillingSupport>(phone.Game, "billingSupport").ClearOrConsumeAllPurchases();
        }
    }
}

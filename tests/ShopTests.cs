/*
 * Drives a started game to the armory shop and checks what billing reports. On first launch
 * purchases load, licences are marked checked, one launch is counted and prices are shown while
 * nothing is owned. Buy taps leave no item wanted and no credits. A purchase recorded after start
 * is owned at the next check and credited once. OpenShop is the shared route from the main menu
 * into the shop, and the recorded purchase is cleared in a finally block.
 */
using Android.BillingClient.Api;

// Issue 6: the licence check and the shop go through BillingSupport to the billing stand-in, which answers unpaid.
public class ShopTests
{
    internal static void OpenShop(Phone phone)
    {
        phone.TapOn(phone.Menu.mainMenuRect, 902, 23, 213, 212);
        phone.TapOn(phone.Menu.armoryMenu.DstRect, 854, 19, 202, 122);
        phone.Frames(2);
        Assert.Equal(Menu.MenuState.ARM_SHOP, phone.Menu.menuState);
    }

    [Fact]
    public void FirstLaunchChecksLicencesAndShowsPricesButOwnsNothing()
    {
        using var phone = Phone.Started();
        // Get reads the member named by the string from the given object, here the game's billing
        // support.
        var billing = Phone.Get<BillingSupport>(phone.Game, "billingSupport");
        Assert.True(billing.LoadPurchasesOK);
        Assert.False(phone.Shared.ShouldCheckLicenses);
        Assert.Equal(1, DB.LicenseNumLaunches);
        Assert.Equal("$0.99", Licenses.StringCreditsStarterPack);
        Assert.Equal("$1.99", Licenses.StringTweakPack);
        Assert.False(DB.LicenseCreditsStarter || DB.LicenseCreditsUltimate || DB.LicenseTweaks);
        Assert.Equal(0, DB.GetCredits());
    }

    [Fact]
    public void BuyingInTheShopIsAnsweredUnpaid()
    {
        using var phone = Phone.Started();
        OpenShop(phone);
        var billing = Phone.Get<BillingSupport>(phone.Game, "billingSupport");
        phone.TapOn(phone.Menu.armoryMenu.DstRect, 231, 58, 140, 120); // starter pack
        phone.TapOn(phone.Menu.armoryMenu.DstRect, 591, 58, 140, 120); // tweaks pack
        // Both taps leave WantToBuyItem at -1, the same value checked after tapping an owned pack
        // in the next test.
        Assert.Equal(-1, Licenses.WantToBuyItem);
        // The taps set off a purchase load that finished but did not succeed, unlike the launch
        // check in the first test, where LoadPurchasesOK was true.
        Assert.True(billing.LoadPurchasesDone);
        Assert.False(billing.LoadPurchasesOK);
        Assert.False(DB.LicenseCreditsStarter || DB.LicenseTweaks);
        Assert.Equal(0, DB.GetCredits());
        phone.Frames(3);
        Assert.Equal(Menu.MenuState.ARM_SHOP, phone.Menu.menuState);
    }

    [Fact]
    public void RecordedPurchaseIsOwnedAtTheNextCheckAndCreditedOnce()
    {
        using var phone = Phone.Started();
        // The purchase is recorded after the game has started, so it is only seen when opening the
        // shop checks again.
        BillingClient.RecordPurchase("credits_starter_pack");
        try
        {
            OpenShop(phone);
            Assert.True(DB.LicenseCreditsStarter);
            Assert.False(DB.LicenseCreditsUltimate);
            Assert.Equal(10000, DB.GetCredits());

            phone.TapOn(phone.Menu.armoryMenu.DstRect, 20, 56, 162, 104); // back to the armory
            // Reopening the shop checks again, yet credits stay at 10000, so the pack is credited
            // once and not at every check.
            OpenShop(phone);
            Assert.Equal(10000, DB.GetCredits());

            phone.TapOn(phone.Menu.armoryMenu.DstRect, 231, 58, 140, 120); // an owned pack is not for sale
            Assert.Equal(-1, Licenses.WantToBuyItem);
            // LoadPurchasesDone is false here, unlike after the unpaid buy taps in the previous
            // test.
            Assert.False(Phone.Get<BillingSupport>(phone.Game, "billingSupport").LoadPurchasesDone);
        }
        finally
        {
            // Runs even when an assertion above fails, so the recorded purchase is removed through
            // the game's billing support.
            Phone.Get<BillingSupport>(phone.Game, "billingSupport").ClearOrConsumeAllPurchases();
        }
    }
}

// The saved progress rules of DB.cs, on a fresh database.
public class DBTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own temporary home, and
    /// DB.Init opens a fresh database there.
    /// </summary>
    public DBTests()
    {
        Environment.SetEnvironmentVariable("HOME", Phone.NewHome());
        DB.Init();
    }

    [Fact]
    public void ArmoryPurchaseIsCountedOnceInTheGear()
    {
        Assert.Equal(3f, DB.GearWalkSpeed);
        DB.ArmoryBuy("walkspeed1");
        // A repeated purchase is ignored: speed rises once, from 3 to 3.3, and the owned list
        // keeps purchase order without a duplicate.
        DB.ArmoryBuy("walkspeed1");
        DB.ArmoryBuy("armor1");
        Assert.Equal(3.3f, DB.GearWalkSpeed, 3);
        Assert.Equal(1.0f, DB.GearArmor, 3);
        Assert.Equal(new[] { "walkspeed1", "armor1" }, DB.ArmoryGetOwned());
    }

    [Fact]
    public void TheFirstCompletedLevelKeepsTheTutorialOn()
    {
        DB.SetTutorialHasCompletedLevel();
        Assert.True(DB.GetTutorialUse());
        Assert.True(DB.GetTutorialHasCompletedLevel());
    }

    [Fact]
    public void SfxSettingsDefaultOnAndAreSaved()
    {
        Assert.Equal((true, true, true), DB.GetSfx());
        DB.SetSfx(false, true, false);
        Assert.Equal((false, true, false), DB.GetSfx());
    }
}

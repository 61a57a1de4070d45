/*
 * Plays the first campaign level through a started phone. Tests enter the level from the menu,
 * place the player on tile coordinates of that map and hold a thumb for a number of frames. They
 * then check tiles, the player, the level and the values saved in DB. Calls that start game
 * actions, such as hits or new shells, go through Phone.OnUiThread so they run on the thread that
 * runs the frames. Each test disposes its own phone through using, and private fields are read by
 * reflection with Phone.Get.
 */
using Microsoft.Xna.Framework;
using static LevelMgr;

// Issue 4: campaign episode 1 level 1 (src/Content/ep1/level1.png) played through the game's own classes.
public class LevelTests
{
    /// <summary>
    /// Fails at once when entry does not reach the LEVEL state, so later steps never run on the
    /// menu.
    /// </summary>
    static Phone InLevel(bool tutorial = false)
    {
        var phone = Phone.Started(tutorial);
        phone.EnterLevel(Menu.MenuState.CAMP_EP1, 0);
        Assert.Equal("LEVEL", phone.State);
        return phone;
    }

    // In the level with a bought pistol picked from the weapon grid.
    static Phone InLevelWithPistol()
    {
        // The pistol is bought in DB before entry so the level's weapon grid offers it; the pick
        // needs the level's weapon manager, so it comes after entry.
        var phone = Phone.Started();
        DB.ArmoryBuy("Pistol");
        phone.EnterLevel(Menu.MenuState.CAMP_EP1, 0);
        phone.PickWeapon("pistol");
        return phone;
    }

    static MapTile Tile(Phone phone, int x, int y) => phone.Level.GetTile(x, y);

    [Fact]
    public void LevelStartsAtTheStartAndTheLeftThumbMovesThePlayer()
    {
        using var phone = InLevel();
        Assert.True(phone.Shared.IsInGame());
        // Entry places the player on tile (3, 3); after 30 frames pushed right, x has grown by
        // more than half a tile.
        Assert.Equal((3, 3), phone.PlayerTile);
        float x = phone.Player.x;
        phone.Walk(1, 0, 30);
        Assert.True(phone.Player.x > x + phone.TileSize / 2);
    }

    [Fact]
    public void BoughtPistolIsInTheWeaponGridAndFires()
    {
        using var phone = InLevelWithPistol();
        var weapons = phone.Player.weaponManager;
        Assert.IsType<Pistol>(Phone.Get<WeaponCollection>(weapons, "currentWeapon").weapon);
        int ammo = weapons.GetAmmo();
        phone.Tap(600, 300); // a tap on the right half shoots
        // Two frames let the shot be taken, and exactly one round is spent.
        phone.Frames(2);
        Assert.Equal(ammo - 1, weapons.GetAmmo());
    }

    [Fact]
    public void ReachingTheExitSavesProgressAndCredits()
    {
        using var phone = InLevel();
        phone.PlaceAt(26, 17);
        phone.Walk(1, 0, 60);
        Assert.Equal("MENU", phone.State);
        // A plain finish sets only the first flag, and 100 credits are both saved and held by the
        // level.
        Assert.Equal((true, false, false), phone.Level.GetLevelProgress(0, 0));
        Assert.Equal(100, DB.GetCredits());
        Assert.Equal(100, phone.Level.Credits);
        Assert.True(DB.GetTutorialHasCompletedLevel());
    }

    [Fact]
    public void ExitWithAllCrystalsFlagsThemUnlessACheatIsOn()
    {
        foreach (bool cheat in new[] { false, true })
        {
            // Each pass has its own phone and a fresh database; using disposes the phone at the
            // end of the pass.
            using var phone = Phone.Started();
            if (cheat)
            {
                // The purchase is consumed right after the licence check has made the pack owned,
                // so nothing outlasts this pass.
                Android.BillingClient.Api.BillingClient.RecordPurchase("tweak_pack");
                ShopTests.OpenShop(phone);
                Phone.Get<BillingSupport>(phone.Game, "billingSupport").ClearOrConsumeAllPurchases();
                phone.TapOn(phone.Menu.armoryMenu.DstRect, 20, 56, 162, 104);
                phone.TapOn(phone.Menu.armoryMenu.DstRect, 626, 113, 202, 122);
                phone.TapOn(phone.Menu.armoryMenu.DstRect, 232, 10, 254, 51); // endless health
                Assert.True(DB.TweakEndlessHealth);
                phone.TapOn(phone.Menu.armoryMenu.DstRect, 20, 56, 162, 104);
                phone.TapOn(phone.Menu.armoryMenu.DstRect, 20, 56, 162, 104);
            }
            int credits = DB.GetCredits();
            phone.EnterLevel(Menu.MenuState.CAMP_EP1, 0);
            // Clearing every crystal lets the finish count all of them as taken; the is MapTile
            // pattern skips any null tile.
            for (int x = 0; x < phone.Level.Width; x++)
                for (int y = 0; y < phone.Level.Height; y++)
                    if (Tile(phone, x, y) is MapTile tile)
                        tile.hasCrystal = false;
            phone.PlaceAt(26, 17);
            phone.Walk(1, 0, 60);
            Assert.Equal("MENU", phone.State);
            // Without a cheat the third flag is set and crystals add 80 credits on top of 100;
            // with endless health on, the finish pays only 100.
            Assert.Equal((true, false, !cheat), phone.Level.GetLevelProgress(0, 0));
            Assert.Equal(credits + (cheat ? 100 : 180), DB.GetCredits());
        }
    }

    [Fact]
    public void KeysOpenOnlyTheDoorsOfTheirColour()
    {
        using var phone = InLevel();
        phone.PlaceAt(12, 10);
        // From (12, 10), the yellow door at (11, 10) blocks walking left while no key is held.
        phone.Walk(-1, 0, 40); // yellow door, no key
        Assert.Equal(12, phone.PlayerTile.Item1);

        phone.PlaceAt(13, 14);
        phone.Walk(0, 1, 25); // the yellow key
        // Taking the key at (13, 15) turns its tile to floor.
        Assert.Equal(MapTileTile.FLOOR, Tile(phone, 13, 15).tile);

        phone.PlaceAt(12, 17);
        phone.Walk(-1, 0, 40); // red door: still shut
        Assert.Equal(12, phone.PlayerTile.Item1);
        // The red door keeps its type, since the yellow key does not open it.
        Assert.Equal(MapTileType.DOOR_RED, Tile(phone, 11, 17).type);

        phone.PlaceAt(12, 10);
        phone.Walk(-1, 0, 60); // yellow door opens
        Assert.NotEqual(MapTileType.DOOR_YELLOW, Tile(phone, 11, 10).type);
        // With the key, the door's type changes and the player reaches column 11 or lower.
        Assert.True(phone.PlayerTile.Item1 <= 11);
    }

    [Fact]
    public void ACollisionTestFindsAnOverlapOfAnyHitCircle()
    {
        // Ratio 1 keeps radii unscaled. The mover at x 0 and the other at x 15 are 15 apart, less
        // than 10 + 10, so the first pair overlaps even though the second circle is set far off.
        Character.SetRatio(1);
        var mover = new Character { hitList = new HitCircle[1] };
        mover.hitList[0].radius = 10;
        var other = new Character { x = 15, hitList = new HitCircle[2] };
        other.hitList[0].radius = 10; // overlaps the mover
        other.hitList[1].radius = 10;
        other.hitList[1].dist = 100; // far off
        // This test builds bare characters and needs no phone.
        Assert.True(mover.TestCollide(other, 0, 0, null, true));
    }

    [Fact]
    public void AShellFromThePoolStartsOnItsFirstFrameUnturned()
    {
        using var phone = InLevel();
        var shells = Phone.Get<Shells>(phone.Player.weaponManager, "shells");
        var list = Phone.Get<List<Shell>>(shells, "shells");
        // Shells are added on the game thread because the frames run there.
        Phone.OnUiThread(() => shells.Add(AmmoType.AmmoDynamite, 0, 0, 0));
        var dynamite = list[0];
        // Waits up to 200 frames for the dynamite to leave the list; it ends on sprite 3.
        phone.FramesUntil(() => list.Count == 0, 200); // blinks, then blows up
        Assert.Equal(3, dynamite.spriteNum);
        Phone.OnUiThread(() => shells.Add(AmmoType.AmmoPistol, 0, 0, 0));
        // The next shell reuses the same pooled object, which must be reset to sprite 0 and an a
        // of 0 whatever the dynamite left behind.
        Assert.Same(dynamite, list[0]);
        Assert.Equal(0, dynamite.spriteNum);
        Assert.Equal(0f, dynamite.a);
    }

    [Fact]
    public void TeleportTakesThePlayerToItsPartner()
    {
        using var phone = InLevel();
        phone.PlaceAt(4, 5);
        // Walking right from (4, 5) steps on a teleport; the landing is checked to within one tile
        // either way of (13, 19).
        phone.Walk(1, 0, 30);
        var (x, y) = phone.PlayerTile;
        Assert.InRange(x, 12, 14);
        Assert.InRange(y, 18, 20);
    }

    [Fact]
    public void TriggersChangeTheirTargets()
    {
        using var phone = InLevel();
        Assert.Equal(MapTileTile.WALL, Tile(phone, 11, 5).tile);
        Assert.Equal(MapTileTile.WALL, Tile(phone, 13, 6).tile);
        phone.PlaceAt(9, 3);
        // untilTile stops the thumb on the given tile itself, so each step stands on one trigger
        // tile.
        phone.Walk(1, 0, 40, (10, 3)); // onto 1A: the once targets change
        Assert.Equal(MapTileTile.FLOOR, Tile(phone, 11, 5).tile);
        // (1, 6) stays a wall, and (13, 6) does not change until the toggles fire.
        Assert.Equal(MapTileTile.WALL, Tile(phone, 1, 6).tile);
        Assert.Equal(MapTileTile.WALL, Tile(phone, 13, 6).tile);
        phone.Walk(1, 0, 40, (11, 3)); // 1A to 1B: the toggles switch
        // A toggle flips its targets each time: moving to 1B opens (13, 6) and closes (7, 5), and
        // going back undoes both.
        Assert.Equal(MapTileTile.FLOOR, Tile(phone, 13, 6).tile);
        Assert.Equal(MapTileTile.WALL, Tile(phone, 7, 5).tile);
        phone.Walk(-1, 0, 40, (10, 3)); // back to 1A: and back
        Assert.Equal(MapTileTile.WALL, Tile(phone, 13, 6).tile);
        Assert.Equal(MapTileTile.FLOOR, Tile(phone, 7, 5).tile);
    }

    [Fact]
    public void LavaKillsAndATapAfterGameOverReturnsToTheMenu()
    {
        using var phone = InLevel();
        phone.PlaceAt(22, 10);
        // Lava lies to the right of (22, 10), and 60 frames of walking reach it.
        phone.Walk(1, 0, 60);
        Assert.False(phone.Player.IsAlive);
        // After 200 frames the game-over screen accepts one tap, and one frame after that tap the
        // menu is back.
        phone.Frames(200);
        Assert.True(phone.Player.IsOneTapExit);
        phone.Tap(400, 240);
        phone.Frames(1);
        Assert.Equal("MENU", phone.State);
    }

    [Fact]
    public void PickupsRestoreHealthAndAmmoAndCrystalsAreCounted()
    {
        using var phone = InLevelWithPistol();
        var weapons = phone.Player.weaponManager;
        for (int i = 0; i < 3; i++)
            phone.Tap(600, 300);
        int ammo = weapons.GetAmmo();
        phone.PlaceAt(6, 1);
        phone.Walk(1, 0, 40, (7, 1)); // pistol ammo
        phone.Frames(2);
        Assert.True(weapons.GetAmmo() > ammo);

        // Damage of 30 likewise leaves room for the health pickup.
        Phone.OnUiThread(() => phone.Player.Hit(30, false));
        int health = phone.Player.health;
        int crystals = Phone.Get<int>(phone.Level, "numCrystals");
        phone.PlaceAt(5, 1);
        // The walk from (5, 1) to (1, 1) crosses one crystal, so the level's count drops by
        // exactly one.
        phone.Walk(-1, 0, 120, (1, 1)); // over a crystal to the health
        phone.Frames(2);
        Assert.True(phone.Player.health > health);
        Assert.Equal(crystals - 1, Phone.Get<int>(phone.Level, "numCrystals"));
    }

    [Fact]
    public void SlimeSpreadingUnderThePlayerKills()
    {
        using var phone = InLevel();
        phone.PlaceAt(2, 2);
        for (int x = 1; x <= 3; x++)
            for (int y = 1; y <= 3; y++)
                if (x != 2 || y != 2)
                {
                    var tile = Tile(phone, x, y);
                    tile.underTile = tile.tile;
                    tile.tile = MapTileTile.SLIME4;
                    tile.tileHealth = 50;
                }
        // Spreading can take long, so up to 20000 frames are allowed; isSlimeDying confirms slime
        // as the cause of death.
        phone.FramesUntil(() => !phone.Player.IsAlive, 20000);
        Assert.False(phone.Player.IsAlive);
        Assert.True(Phone.Get<bool>(phone.Player, "isSlimeDying"));
    }

    [Fact]
    public void TheToolDigsDirtAndPushesStonesAndShotsBlowUpBarrels()
    {
        using var phone = Phone.Started();
        // Knife, Tool and Pistol are bought straight into DB before entry, so the weapon grid
        // holds them.
        DB.ArmoryBuy("Knife");
        DB.ArmoryBuy("Tool");
        DB.ArmoryBuy("Pistol");
        phone.EnterLevel(Menu.MenuState.CAMP_EP1, 0);
        Phone.OnUiThread(() => phone.Level.enemies.OfType<Enemy>().ToList().ForEach(e => e.Hit(100000, false))); // a quiet room
        phone.PickWeapon("tool");
        phone.PlaceAt(7, 10);
        phone.Aim(-1, 0, 100);
        // Aiming the tool left for 100 frames from (7, 10) turns (6, 10) into floor.
        Assert.Equal(MapTileTile.FLOOR, Tile(phone, 6, 10).tile);

        phone.PlaceAt(5, 10);
        phone.Walk(0, 1, 30, (5, 11));
        phone.Aim(-1, 0, 100);
        Assert.Equal(MapTileTile.FLOOR, Tile(phone, 4, 11).tile);
        // After the tool works at (4, 11), that tile is left as floor and (3, 11) holds the stone.
        Assert.Equal(MapTileTile.STONE, Tile(phone, 3, 11).tile);

        phone.PickWeapon("pistol");
        phone.PlaceAt(10, 12);
        phone.Walk(-1, 0, 30, (9, 12));
        // Fires up to 60 shots, stopping as soon as the barrel tile changes; the tile must then be
        // floor.
        for (int i = 0; i < 60 && Tile(phone, 7, 12).tile == MapTileTile.BARREL; i++)
            phone.Tap(600, 300);
        Assert.Equal(MapTileTile.FLOOR, Tile(phone, 7, 12).tile);
    }
}

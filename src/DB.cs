/*
 * Persists the game's saved state in a single LiteDB database, with one collection per topic:
 * level progress, credits, purchased gear, sound settings, tweaks, high scores, licenses and
 * tutorial flags. Most collections hold a single document, read with FindOne(x => true); their
 * getters fall back to defaults when it is absent, and their setters insert it on first write.
 * Progress and high scores instead keep one document per episode/map or type/map pair. Init opens
 * the shared connection and must run before any other method. Gear, tweak and license values are
 * cached in static properties that the Update methods recompute from the stored documents.
 */
using LiteDB;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

public class DB
{
    /// <summary>
    /// One document per episode/map pair; UpdateProgress only ever turns its flags from false to
    /// true.
    /// </summary>
    public class ProgressItem
    {
        public int Id { get; set; }
        public int Ep { get; set; }
        public int Map { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsAllEnemies { get; set; }
        public bool IsAllCrystals { get; set; }
    }
    public class CreditsItem
    {
        public int Id { get; set; }
        public int Credits { get; set; }
    }
    /// <summary>
    /// One document per purchased item; UpdateGear turns the set of stored names into the Gear
    /// multipliers.
    /// </summary>
    public class ArmoryItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
    public class SfxItem
    {
        public int Id { get; set; }
        public bool Music { get; set; }
        public bool Sfx { get; set; }
        public bool Vibration { get; set; }
    }
    /// <summary>
    /// Single document written from two sides: SetTweaks changes the three cheat flags and
    /// SetPlayerTweaks changes the appearance fields, each keeping the other half intact.
    /// </summary>
    public class TweakItem
    {
        public int Id { get; set; }
        public bool EndlessHealth { get; set; }
        public bool EndlessAmmo { get; set; }
        public bool UnlockMaps { get; set; }
        public Color BodyColor { get; set; }
        public Color HelmetColor { get; set; }
        public float VoicePitch { get; set; }
        public int GoreLevel { get; set; }
    }
    /// <summary>
    /// Keyed by the Type and Map pair; GetHighscore and SetHighscore both look it up by that pair.
    /// </summary>
    public class HighScore
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public int Map { get; set; }
        public int Score { get; set; }
    }
    /// <summary>
    /// Single document; the credit flags decide whether ResetProgress grants bonus credits again.
    /// </summary>
    public class LicenseItem
    {
        public int Id { get; set; }
        public bool CreditsStarter { get; set; }
        public bool CreditsUltimate { get; set; }
        public bool Tweaks { get; set; }
        public int NumLaunches { get; set; }
    }
    public class TutorialItem
    {
        public int Id { get; set; }
        public bool Use { get; set; }
        public bool HasCompletedLevel { get; set; }
        public bool HasBoughtPistol { get; set; }
        public bool HasUsedPistol { get; set; }
    }

    /// <summary>
    /// Shared connection opened by Init; every other method reads it, so calling one before Init
    /// fails on a null reference.
    /// </summary>
    static LiteDatabase db;

    // Player Gear for current level
    public static float GearArmor { get; private set; }
    public static float GearWalkSpeed { get; private set; }
    public static float GearAimWalkSpeed { get; private set; }
    public static float GearMaxAmmo { get; private set; }
    public static float GearMaxHealth { get; private set; }
    public static float GearHealthRegen { get; private set; }
    public static float GearMeleeDamage { get; private set; }

    // Tweaks
    public static bool TweakEndlessHealth { get; private set; }
    public static bool TweakEndlessAmmo { get; private set; }
    public static bool TweakUnlockMaps { get; private set; }
    public static Color TweakBodyColor { get; private set; }
    public static Color TweakHelmetColor { get; private set; }
    public static float TweakVoicePitch { get; private set; }
    public static int TweakGoreLevel { get; private set; }

    // Licenses
    public static bool LicenseCreditsStarter { get; private set; }
    public static bool LicenseCreditsUltimate { get; private set; }
    public static bool LicenseTweaks { get; private set; }
    public static int LicenseNumLaunches { get; private set; }

    /// <summary>
    /// Bonus credits added when a license is first granted, and added again after each
    /// ResetProgress.
    /// </summary>
    const int CREDITS_STARTER_AMOUNT = 10000;
    const int CREDITS_ULTIMATE_AMOUNT = 40000;

    /// <summary>
    /// The connection must open first because each Update call reads its collection to fill the
    /// cached static properties.
    /// </summary>
    public static void Init()
    {
        db = new LiteDatabase("Filename=" + Util.GetDatabasePath() +
                              ";Password=DB_PASSWORD_PLACEHOLDER");
        UpdateGear();
        UpdateTweaks();
        UpdateLicenses();
    }

    /// <summary>
    /// Passes each stored record to the level; maps with no record are left untouched by this call.
    /// </summary>
    internal static void LoadProgress(LevelMgr level)
    {
        var col = db.GetCollection<ProgressItem>("progress");
        var items = col.FindAll();
        foreach (ProgressItem item in items)
            level.SetInitialProgress(item.Ep, item.Map, item.IsCompleted,
                item.IsAllEnemies, item.IsAllCrystals);
    }
    /// <summary>
    /// Merges a finished run into the stored record, so a worse later run never clears an earlier
    /// achievement. Example: stored (completed, no enemies, no crystals) plus a call with (false,
    /// true, false) leaves completed set and adds all-enemies.
    /// </summary>
    internal static void UpdateProgress(int episodeNum, int mapNum,
        bool isCompleted, bool isAllEnemies, bool isAllCrystals)
    {
        var col = db.GetCollection<ProgressItem>("progress");
        var item = col.FindOne(x => x.Ep == episodeNum && x.Map == mapNum);
        if (item != null)
        {
            if (!item.IsCompleted && isCompleted)
                item.IsCompleted = true;
            if (!item.IsAllEnemies && isAllEnemies)
                item.IsAllEnemies = true;
            if (!item.IsAllCrystals && isAllCrystals)
                item.IsAllCrystals = true;
            col.Update(item);
        }
        else
        {
            item = new ProgressItem() { Ep = episodeNum, Map = mapNum,
                IsCompleted = isCompleted, IsAllEnemies = isAllEnemies,
                IsAllCrystals = isAllCrystals };
            col.Insert(item);
        }
    }
    /// <summary>
    /// Wipes progress, credits, gear and tutorial state but keeps sound settings, tweaks, high
    /// scores and licenses. UpdateGear must follow the armory drop so the cached gear returns to
    /// its base values.
    /// </summary>
    internal static void ResetProgress()
    {
        db.DropCollection("progress");
        db.DropCollection("credits");
        db.DropCollection("armory");
        db.DropCollection("tutorial");
        UpdateGear();

        // Credits read as 0 after the drop, so with both licenses the player restarts with 10000 +
        // 40000 = 50000.
        if (LicenseCreditsStarter)
            SetCredits(GetCredits() + CREDITS_STARTER_AMOUNT);
        if (LicenseCreditsUltimate)
            SetCredits(GetCredits() + CREDITS_ULTIMATE_AMOUNT);
    }

    /// <summary>
    /// Returns 0 when no credits document exists yet, such as on first launch or right after
    /// ResetProgress.
    /// </summary>
    internal static int GetCredits()
    {
        var col = db.GetCollection<CreditsItem>("credits");
        var item = col.FindOne(x => true);
        return item != null ? item.Credits : 0;
    }
    /// <summary>
    /// Overwrites the balance rather than adding to it; callers that grant credits read GetCredits
    /// first and pass the sum.
    /// </summary>
    internal static void SetCredits(int credits)
    {
        var col = db.GetCollection<CreditsItem>("credits");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            item.Credits = credits;
            col.Update(item);
        }
        else
        {
            item = new CreditsItem() { Credits = credits };
            col.Insert(item);
        }
    }

    /// <summary>
    /// Resets every gear value to its base and then applies each owned item once; because each
    /// effect is a plain add or subtract, the order of the documents does not matter. Example:
    /// owning armor1, armor2 and armor3 gives 1.1 - 0.1 - 0.15 - 0.2 = 0.65, and all three regen
    /// items give 6 - 1 - 1 - 1.5 = 2.5. Names not listed in the switch change nothing.
    /// </summary>
    internal static void UpdateGear()
    {
        var col = db.GetCollection<ArmoryItem>("armory");
        var items = col.FindAll();
        GearArmor = 1.1f;
        GearWalkSpeed = 3f;
        GearAimWalkSpeed = 0.4f;
        GearMaxAmmo = 1f;
        GearMaxHealth = 1f;
        GearHealthRegen = 6f;
        GearMeleeDamage = 1f;
        foreach (var item in items)
        {
            switch (item.Name)
            {
                case "armor1": GearArmor -= 0.1f; break;
                case "armor2": GearArmor -= 0.15f; break;
                case "armor3": GearArmor -= 0.2f; break;
                case "walkspeed1": GearWalkSpeed += 0.3f; break;
                case "walkspeed2": GearWalkSpeed += 0.3f; break;
                case "walkspeed3": GearWalkSpeed += 0.3f; break;
                case "aimwalkspeed1": GearAimWalkSpeed += 0.1f; break;
                case "aimwalkspeed2": GearAimWalkSpeed += 0.1f; break;
                case "aimwalkspeed3": GearAimWalkSpeed += 0.15f; break;
                case "ammo1": GearMaxAmmo += 0.2f; break;
                case "ammo2": GearMaxAmmo += 0.3f; break;
                case "ammo3": GearMaxAmmo += 1; break;
                case "health1": GearMaxHealth += 0.1f; break;
                case "health2": GearMaxHealth += 0.15f; break;
                case "health3": GearMaxHealth += 0.25f; break;
                case "healthregen1": GearHealthRegen -= 1; break;
                case "healthregen2": GearHealthRegen -= 1; break;
                case "healthregen3": GearHealthRegen -= 1.5f; break;
                case "melee1": GearMeleeDamage += 0.2f; break;
                case "melee2": GearMeleeDamage += 0.3f; break;
                case "melee3": GearMeleeDamage += 0.5f; break;
            }
        }
    }
    /// <summary>
    /// Stores the name only if it is not already owned, so buying twice does not stack its effect;
    /// the cached gear is refreshed either way. Credits are not touched here.
    /// </summary>
    internal static void ArmoryBuy(string name)
    {
        var col = db.GetCollection<ArmoryItem>("armory");
        if (col.FindOne(x => x.Name == name) == null)
        {
            var item = new ArmoryItem() { Name = name };
            col.Insert(item);
        }
        UpdateGear();
    }

    /// <summary>
    /// Returns the names of all stored armory documents, in the order the collection yields them.
    /// </summary>
    internal static List<string> ArmoryGetOwned()
    {
        var col = db.GetCollection<ArmoryItem>("armory");
        var items = col.FindAll();
        var list = new List<string>();
        foreach (var item in items)
            list.Add(item.Name);
        return list;
    }

    /// <summary>
    /// Returns music, sfx and vibration in that order, all enabled when nothing has been saved yet.
    /// </summary>
    internal static (bool, bool, bool) GetSfx()
    {
        var col = db.GetCollection<SfxItem>("sfx");
        var item = col.FindOne(x => true);
        return item != null ? (item.Music, item.Sfx, item.Vibration) :
                              (true, true, true);
    }
    internal static void SetSfx(bool music, bool sfx, bool vib)
    {
        var col = db.GetCollection<SfxItem>("sfx");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            item.Music = music;
            item.Sfx = sfx;
            item.Vibration = vib;
            col.Update(item);
        }
        else
        {
            item = new SfxItem() { Music = music, Sfx = sfx, Vibration = vib };
            col.Insert(item);
        }
    }

    /// <summary>
    /// Copies the stored tweaks into the cached properties, or sets the defaults (khaki body, gray
    /// helmet, pitch 0, gore level 2) when no document exists.
    /// </summary>
    internal static void UpdateTweaks()
    {
        var col = db.GetCollection<TweakItem>("tweaks");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            TweakEndlessHealth = item.EndlessHealth;
            TweakEndlessAmmo = item.EndlessAmmo;
            TweakUnlockMaps = item.UnlockMaps;
            TweakBodyColor = item.BodyColor;
            TweakHelmetColor = item.HelmetColor;
            TweakVoicePitch = item.VoicePitch;
            TweakGoreLevel = item.GoreLevel;
        }
        else
        {
            TweakEndlessHealth = false;
            TweakEndlessAmmo = false;
            TweakUnlockMaps = false;
            TweakBodyColor = Color.Khaki;
            TweakHelmetColor = Color.Gray;
            TweakVoicePitch = 0;
            TweakGoreLevel = 2;
        }
    }
    /// <summary>
    /// Writes only the cheat flags; a first insert copies the appearance fields from the cached
    /// properties so they are not stored as zero values. The cached Tweak properties change only
    /// when UpdateTweaks runs again.
    /// </summary>
    internal static void SetTweaks(bool endlessHealth, bool endlessAmmo,
                                   bool unlockMaps)
    {
        var col = db.GetCollection<TweakItem>("tweaks");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            item.EndlessHealth = endlessHealth;
            item.EndlessAmmo = endlessAmmo;
            item.UnlockMaps = unlockMaps;
            col.Update(item);
        }
        else
        {
            item = new TweakItem() {
                BodyColor = TweakBodyColor,
                HelmetColor = TweakHelmetColor,
                VoicePitch = TweakVoicePitch,
                GoreLevel = TweakGoreLevel,
                EndlessHealth = endlessHealth,
                EndlessAmmo = endlessAmmo,
                UnlockMaps = unlockMaps
            };
            col.Insert(item);
        }
    }
    /// <summary>
    /// Mirror of SetTweaks: writes the appearance fields and, on first insert, fills the cheat
    /// flags from the cached values.
    /// </summary>
    internal static void SetPlayerTweaks(Color bodyColor, Color helmetColor,
                                   float voicePitch, int goreLevel)
    {
        var col = db.GetCollection<TweakItem>("tweaks");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            item.BodyColor = bodyColor;
            item.HelmetColor = helmetColor;
            item.VoicePitch = voicePitch;
            item.GoreLevel = goreLevel;
            col.Update(item);
        }
        else
        {
            item = new TweakItem() {
                BodyColor = bodyColor,
                HelmetColor = helmetColor,
                VoicePitch = voicePitch,
                GoreLevel = goreLevel,
                EndlessHealth = TweakEndlessHealth,
                EndlessAmmo = TweakEndlessAmmo,
                UnlockMaps = TweakUnlockMaps
            };
            col.Insert(item);
        }
    }

    /// <summary>
    /// Returns 0 for a type/map pair that has no stored score.
    /// </summary>
    internal static int GetHighscore(int type, int map)
    {
        var col = db.GetCollection<HighScore>("hiscore");
        var item = col.FindOne(x => x.Type == type && x.Map == map);
        return item != null ? item.Score : 0;
    }
    /// <summary>
    /// Stores the value without comparing it to the old score, so callers decide whether it is a
    /// new best.
    /// </summary>
    internal static void SetHighscore(int type, int map, int hiScore)
    {
        var col = db.GetCollection<HighScore>("hiscore");
        var item = col.FindOne(x => x.Type == type && x.Map == map);
        if (item != null)
        {
            item.Score = hiScore;
            col.Update(item);
        }
        else
        {
            item = new HighScore() { Type = type, Map = map, Score = hiScore};
            col.Insert(item);
        }
    }

    /// <summary>
    /// Loads the license flags and launch count into the cached properties, defaulting to no
    /// licenses and 0 launches.
    /// </summary>
    internal static void UpdateLicenses()
    {
        var col = db.GetCollection<LicenseItem>("licenses");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            LicenseCreditsStarter = item.CreditsStarter;
            LicenseCreditsUltimate = item.CreditsUltimate;
            LicenseTweaks = item.Tweaks;
            LicenseNumLaunches = item.NumLaunches;
        }
        else
        {
            LicenseCreditsStarter = false;
            LicenseCreditsUltimate = false;
            LicenseTweaks = false;
            LicenseNumLaunches = 0;
        }
    }
    internal static void SetLicenseCreditsStarter()
    {
        var col = db.GetCollection<LicenseItem>("licenses");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            // Read before the flag is set, so the credit bonus is added on the call that turns the
            // flag on for this record and not on repeats.
            var noAmount = !item.CreditsStarter;
            item.CreditsStarter = true;
            col.Update(item);
            if (noAmount)
                SetCredits(GetCredits() + CREDITS_STARTER_AMOUNT);
        }
        else
        {
            item = new LicenseItem() { CreditsStarter = true,
                CreditsUltimate = false, Tweaks = false, NumLaunches = 0 };
            col.Insert(item);
        }
        // The cache is set in both branches so a later ResetProgress sees the license and grants
        // its credits again.
        LicenseCreditsStarter = true;
    }
    internal static void SetLicenseCreditsUltimate()
    {
        var col = db.GetCollection<LicenseItem>("licenses");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            var noAmount = !item.CreditsUltimate;
            item.CreditsUltimate = true;
            col.Update(item);
            if (noAmount)
                SetCredits(GetCredits() + CREDITS_ULTIMATE_AMOUNT);
        }
        else
        {
            item = new LicenseItem() { CreditsStarter = false,
                CreditsUltimate = true, Tweaks = false, NumLaunches = 0 };
            col.Insert(item);
        }
        LicenseCreditsUltimate = true;
    }
    /// <summary>
    /// Unlike the credit licenses, this one grants no credits; it only sets the stored flag and the
    /// cached LicenseTweaks.
    /// </summary>
    internal static void SetLicenseCreditsTweaks()
    {
        var col = db.GetCollection<LicenseItem>("licenses");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            item.Tweaks = true;
            col.Update(item);
        }
        else
        {
            item = new LicenseItem() { CreditsStarter = false,
                CreditsUltimate = false, Tweaks = true, NumLaunches = 0 };
            col.Insert(item);
        }
        LicenseTweaks = true;
    }
    /// <summary>
    /// Counts launches, starting at 1 when no document exists; the cached count is updated to match
    /// the stored one.
    /// </summary>
    internal static void IncLicenseNumLaunches()
    {
        var col = db.GetCollection<LicenseItem>("licenses");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            item.NumLaunches++;
            LicenseNumLaunches = item.NumLaunches;
            col.Update(item);
        }
        else
        {
            item = new LicenseItem() { CreditsStarter = false,
                CreditsUltimate = false, Tweaks = false, NumLaunches = 1 };
            LicenseNumLaunches = item.NumLaunches;
            col.Insert(item);
        }
    }

    /// <summary>
    /// The tutorial counts as on until it is explicitly turned off, including after ResetProgress
    /// drops the collection.
    /// </summary>
    internal static bool GetTutorialUse()
    {
        var col = db.GetCollection<TutorialItem>("tutorial");
        var item = col.FindOne(x => true);
        return item == null || item.Use;
    }
    internal static void SetTutorialUse(bool willUse)
    {
        var col = db.GetCollection<TutorialItem>("tutorial");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            item.Use = willUse;
            col.Update(item);
        }
        else
        {
            item = new TutorialItem() { Use = willUse,
                HasCompletedLevel = false, HasBoughtPistol = false,
                HasUsedPistol = false };
            col.Insert(item);
        }
    }
    /// <summary>
    /// False when no tutorial document exists, as with the other tutorial getters below.
    /// </summary>
    internal static bool GetTutorialHasCompletedLevel()
    {
        var col = db.GetCollection<TutorialItem>("tutorial");
        var item = col.FindOne(x => true);
        return item != null && item.HasCompletedLevel;
    }
    /// <summary>
    /// A first insert also sets Use to true, matching the GetTutorialUse default.
    /// </summary>
    internal static void SetTutorialHasCompletedLevel()
    {
        var col = db.GetCollection<TutorialItem>("tutorial");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            item.HasCompletedLevel = true;
            col.Update(item);
        }
        else
        {
            item = new TutorialItem() { Use = true, HasCompletedLevel = true,
                HasBoughtPistol = false, HasUsedPistol = false };
            col.Insert(item);
        }
    }
    internal static bool GetTutorialHasBoughtPistol()
    {
        var col = db.GetCollection<TutorialItem>("tutorial");
        var item = col.FindOne(x => true);
        return item != null && item.HasBoughtPistol;
    }
    internal static void SetTutorialHasBoughtPistol()
    {
        var col = db.GetCollection<TutorialItem>("tutorial");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            item.HasBoughtPistol = true;
            col.Update(item);
        }
        else
        {
            item = new TutorialItem() { Use = true, HasCompletedLevel = false,
                HasBoughtPistol = true, HasUsedPistol = false };
            col.Insert(item);
        }
    }
    internal static bool GetTutorialHasUsedPistol()
    {
        var col = db.GetCollection<TutorialItem>("tutorial");
        var item = col.FindOne(x => true);
        return item != null && item.HasUsedPistol;
    }
    internal static void SetTutorialHasUsedPistol()
    {
        var col = db.GetCollection<TutorialItem>("tutorial");
        var item = col.FindOne(x => true);
        if (item != null)
        {
            item.HasUsedPistol = true;
            col.Update(item);
        }
        else
        {
            // A first insert here marks the pistol as both bought and used.
            item = new TutorialItem() { Use = true, HasCompletedLevel = false,
                HasBoughtPistol = true, HasUsedPistol = true };
            col.Insert(item);
        }
    }
}

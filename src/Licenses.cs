/*
 * Keeps three product ids and a display price string for each. Init must run before Add or
 * SetOwned, because both read LicenseNames by position 0 to 2. Add stores a reported price against
 * the matching id, and SetOwned records ownership through DB. An id that matches none of the three
 * is ignored.
 */
using System.Collections.Generic;

public class Licenses
{
        public static List<string> LicenseNames;

        public static void Init()
        {
            List<string> items = new List<string>();
            items.Add("credits_starter_pack");
            items.Add("credits_ultimate_pack");
            items.Add("tweak_pack");

            LicenseNames = items;

            // These placeholders stay until Add receives a price for that id.
            StringCreditsStarterPack = "loading...";
            StringCreditsUltimatePack = "loading...";
            StringTweakPack = "loading...";
            WantToBuyItem = -1;
        }


        public static string StringCreditsStarterPack
        {
            get;
            set;
        }
        public static string StringCreditsUltimatePack
        {
            get;
            set;
        }
        public static string StringTweakPack
        {
            get;
            set;
        }

        public static int WantToBuyItem
        {
            get;
            set;
        }

        internal static void Add(string sku, string title, string price)
        {
            // The id is matched by its list position, so the order in Init decides which property
            // each index fills.
            if (sku == LicenseNames[0])
                StringCreditsStarterPack = price;

            else if (sku == LicenseNames[1])
                StringCreditsUltimatePack = price;

            else if (sku == LicenseNames[2])
                StringTweakPack = price;
        }

        internal static void SetOwned(string sku)
        {
            if (sku == LicenseNames[0])
                DB.SetLicenseCreditsStarter();

            else if (sku == LicenseNames[1])
                DB.SetLicenseCreditsUltimate();

            else if (sku == LicenseNames[2])
                DB.SetLicenseCreditsTweaks();
        }
}

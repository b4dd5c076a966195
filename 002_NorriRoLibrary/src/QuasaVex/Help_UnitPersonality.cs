/*
 * Replaces the colour that UnitPersonality.GetColors returns when custom equipment is allowed,
 * picking an entry from the unit database palette. How wide the pick can range depends on the sum
 * of four UI sliders, which Main.LibraryStart assigns into the static Slider fields by name. From
 * a random index, the prefix walks down the palette until it finds a non-null entry that the
 * unit's tech level allows. A colour found this way becomes the result and the original method is
 * skipped; otherwise GetColors runs as usual.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Landfall;
using Landfall.TABS;

namespace QuasaVex
{
    [HarmonyLib.HarmonyPatch(typeof(UnitPersonality), "GetColors")]
    internal class Help_UnitPersonality
    {
        public static bool campaign = false;
        public static int currentdifficulty = 1;
        public static List<Text> texts = new List<Text>();
        public static List<float> sliderValues = new List<float>();
        public static Slider showMeTheMoney;
        public static Slider showMeTheTime;
        public static Slider showMeTheTech;
        public static Slider showMeTheScript;
        /// <summary>
        /// Harmony prefix: returning true lets the original GetColors run, while returning false
        /// skips it and keeps whatever __result holds.
        /// </summary>
        private static bool Prefix(UnitPersonality __instance, ref EquipmentColor __result)
        {
            // The custom path runs only inside a campaign whose settings allow clothing, or when
            // AllowEquipments is true.
            if (!(campaign && Campaign.current.settings.allowClothing) && HelpLibrary.Settings.AllowEquipments != true)
            {
                return true;
            }
            if (texts == null)
            {
                texts = new List<Text>();
            }
            if (sliderValues == null)
            {
                sliderValues = new List<float>();
            }
            float money = showMeTheMoney.value;
            float time = showMeTheTime.value;
            float tech = showMeTheTech.value;
            float script = showMeTheScript.value;

            sliderValues.Clear();
            sliderValues.Add(money);
            sliderValues.Add(time);
            sliderValues.Add(tech);
            sliderValues.Add(script);
            sliderValues.Sort();

            // Sorting does not change the sum, and only the sum is read below.
            float sliderSum = sliderValues.Sum();

            // Caps the pick range at the palette size. With 50 colours and a slider sum of 0.5, 50
            // × 0.5 × 1.2 = 30, so the cap is 30; a sum of 1 gives 60, which is capped to 50.
            int maxColorValue = Math.Min((int)((LandfallUnitDatabase.GetDatabase().colorPalette.Colors.Count * sliderSum * 1.2f)), LandfallUnitDatabase.GetDatabase().colorPalette.Colors.Count);
            // The float from Random.Range is truncated to an int, so the walk starts at index 1 or
            // above and reaches index 0 only by stepping down.
            int getColor = (int)UnityEngine.Random.Range(1f, maxColorValue);
            // Each pass either ends with a chosen colour or lowers the index by one, so the loop
            // stops by index 0 at the latest.
            while (getColor >= 0 && getColor < LandfallUnitDatabase.GetDatabase().colorPalette.Colors.Count)
            {
                if (LandfallUnitDatabase.GetDatabase().colorPalette.Colors[getColor] != null)
                {
                    bool canUseEquipmentColors = true;
                    if (HelpLibrary.EquipmentColors != null && getColor < HelpLibrary.EquipmentColors.Count)
                    {
                        // A colour whose UploadNumber is above the unit's enemyTechLevel is
                        // skipped by stepping down one slot. Palette indices beyond the end of
                        // HelpLibrary.EquipmentColors get no tech check at all.
                        if (__instance.enemyTechLevel.value < HelpLibrary.EquipmentColors[getColor].UploadNumber)
                        {
                            canUseEquipmentColors = false;
                            getColor--;
                        }
                    }
                    if (canUseEquipmentColors)
                    {
                        EquipmentColor equipmentcolor = LandfallUnitDatabase.GetDatabase().colorPalette.Colors[getColor];
                        __result = equipmentcolor;
                        break;
                    }
                }
                else
                {
                    getColor--;
                }
            }
            // With a colour assigned this returns false and the original is skipped; if __result
            // is still null, the original GetColors runs.
            return __result == null;
        }
    }
}

/*
 * BepInEx plugin entry point that applies this assembly's Harmony patches and then, once the
 * game's services are up, merges custom content into the unit database. LibraryStart first builds
 * QuasaVexAssetsRead to fill the HelpLibrary lists. It then writes each database list back as its
 * current contents followed by the HelpLibrary entries. Next it loads an embedded asset bundle,
 * gives the bundle's first GameObject to a hidden, persistent SSLoader, and binds that prefab's
 * sliders to the static Slider fields of Help_UnitPersonality. Finally it asks the workshop
 * content loader to refresh.
 */
using BepInEx;
using Sirenix;
using Sirenix.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Landfall.TABS.Weapon;
using UnityEngine;
using Landfall.TABS;

namespace QuasaVex
{
    [BepInPlugin("QuasaVex", "QuasaVex", "0.0.1")]
    internal class Main :BaseUnityPlugin
    {
        public Main() { }


        private void Awake()
        {
            // PatchAll applies every Harmony-attributed class in this assembly, including the
            // GetColors prefix.
            new HarmonyLib.Harmony("JalveviaSlimeLibrary").PatchAll();
            base.Logger.LogMessage("JalveviaSlimeLibrary PatchAll!");
            // The rest of setup depends on game services, so it runs in a coroutine instead of
            // inside Awake.
            base.StartCoroutine_Auto(LibraryStart());
        }

        private IEnumerator LibraryStart()
        {
            // WaitUntil polls every frame: first until a ServiceLocator exists in the scene, then
            // until that locator returns a save loader service.
            yield return new WaitUntil(() => UnityEngine.Object.FindObjectOfType<ServiceLocator>() != null);
            yield return new WaitUntil(() => ServiceLocator.GetService<ISaveLoaderService>() != null);
            // Constructed only for its side effect of filling the HelpLibrary lists, which the
            // merges below read.
            new QuasaVexAssetsRead();
            LandfallUnitDatabase database = LandfallUnitDatabase.GetDatabase();
            // Each line reads a database field by reflection, appends the HelpLibrary entries
            // after the existing ones and writes the result back. A field name that is not found
            // is logged and left unset.
            OtherLibrary.syncField(database, "Units", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "Units") as List<UnitBlueprint>, HelpLibrary.Units));
            OtherLibrary.syncField(database, "CampaignLevels", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "CampaignLevels") as List<Landfall.TABS.Workshop.TABSCampaignLevelAsset>, HelpLibrary.CampaignLevels));
            OtherLibrary.syncField(database, "Campaigns", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "Campaigns") as List<Landfall.TABS.Workshop.TABSCampaignAsset>, HelpLibrary.Campaigns));
            OtherLibrary.syncField(database, "CharacterProps", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "CharacterProps") as List<UnityEngine.GameObject>, HelpLibrary.CharacterProps));
            OtherLibrary.syncField(database, "CombatMoves", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "CombatMoves") as List<UnityEngine.GameObject>, HelpLibrary.CombatMoves));
            OtherLibrary.syncField(database, "FactionIcons", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "FactionIcons") as List<Landfall.TABS.FactionIcon>, HelpLibrary.FactionIcons));
            OtherLibrary.syncField(database, "Factions", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "Factions") as List<Landfall.TABS.Faction>, HelpLibrary.Factions));
            OtherLibrary.syncField(database, "Maps", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "Maps") as List<Landfall.TABS.MapAsset>, HelpLibrary.Maps));
            OtherLibrary.syncField(database, "Projectiles", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "Projectiles") as List<UnityEngine.GameObject>, HelpLibrary.Projectiles));
            OtherLibrary.syncField(database, "TurningDatas", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "TurningDatas") as List<Landfall.TABS.TurningData>, HelpLibrary.TurningDatas));
            OtherLibrary.syncField(database, "UnitBases", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "UnitBases") as List<UnityEngine.GameObject>, HelpLibrary.UnitBases));
            OtherLibrary.syncField(database, "VoiceBundles", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "VoiceBundles") as List<VoiceBundle>, HelpLibrary.VoiceBundles));
            OtherLibrary.syncField(database, "Weapons", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(database, "Weapons") as List<UnityEngine.GameObject>, HelpLibrary.Weapons));
            AssetBundle bundle = null;
            // Reads an asset bundle embedded in this assembly's resources; the stream is disposed
            // once LoadFromStream returns.
            using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("quasavexrary"))
            {
                bundle = AssetBundle.LoadFromStream(stream);
            }

            UnityEngine.GameObject gameObject = new UnityEngine.GameObject();
            gameObject.name = "Loader";
            // HideAndDontSave keeps the loader out of the hierarchy and out of saved scenes, and
            // DontDestroyOnLoad below keeps it alive across scene loads.
            gameObject.hideFlags = UnityEngine.HideFlags.HideAndDontSave;
            gameObject.AddComponent<SSLoader>().UI = bundle.LoadAllAssets<UnityEngine.GameObject>()[0];
            // Each slider's name must match a static field of Help_UnitPersonality, because
            // GetField returns null for any other name. The sliders bound here belong to the
            // bundle's prefab asset.
            foreach (var slider in bundle.LoadAllAssets<UnityEngine.GameObject>()[0].GetComponentsInChildren<UnityEngine.UI.Slider>())
                typeof(Help_UnitPersonality).GetField(slider.name).SetValue(null, slider);
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            UnityEngine.Debug.LogError(bundle.LoadAllAssets<UnityEngine.GameObject>()[0].transform.childCount);
            // Waits half a second of unscaled time before the refresh, so Time.timeScale does not
            // affect the delay.
            yield return new WaitForSecondsRealtime(0.5f);
            ServiceLocator.GetService<Landfall.TABS.Workshop.CustomContentLoaderModIO>().QuickRefresh((Landfall.TABS.Workshop.WorkshopContentType)5, null);
        }
    }
}

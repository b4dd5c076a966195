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
            new HarmonyLib.Harmony("JalveviaSlimeLibrary").PatchAll();
            base.Logger.LogMessage("JalveviaSlimeLibrary PatchAll!");
            base.StartCoroutine_Auto(LibraryStart());
        }

        private IEnumerator LibraryStart()
        {
            yield return new WaitUntil(() => UnityEngine.Object.FindObjectOfType<ServiceLocator>() != null);
            yield return new WaitUntil(() => ServiceLocator.GetService<ISaveLoaderService>() != null);
            new QuasaVexAssetsRead();
            LandfallUnitDatabase component = LandfallUnitDatabase.GetDatabase();
            OtherLibrary.syncField(component, "Units", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "Units") as List<UnitBlueprint>, HelpLibrary.Units));
            OtherLibrary.syncField(component, "CampaignLevels", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "CampaignLevels") as List<Landfall.TABS.Workshop.TABSCampaignLevelAsset>, HelpLibrary.CampaignLevels));
            OtherLibrary.syncField(component, "Campaigns", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "Campaigns") as List<Landfall.TABS.Workshop.TABSCampaignAsset>, HelpLibrary.Campaigns));
            OtherLibrary.syncField(component, "CharacterProps", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "CharacterProps") as List<UnityEngine.GameObject>, HelpLibrary.CharacterProps));
            OtherLibrary.syncField(component, "CombatMoves", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "CombatMoves") as List<UnityEngine.GameObject>, HelpLibrary.CombatMoves));
            OtherLibrary.syncField(component, "FactionIcons", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "FactionIcons") as List<Landfall.TABS.FactionIcon>, HelpLibrary.FactionIcons));
            OtherLibrary.syncField(component, "Factions", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "Factions") as List<Landfall.TABS.Faction>, HelpLibrary.Factions));
            OtherLibrary.syncField(component, "Maps", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "Maps") as List<Landfall.TABS.MapAsset>, HelpLibrary.Maps));
            OtherLibrary.syncField(component, "Projectiles", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "Projectiles") as List<UnityEngine.GameObject>, HelpLibrary.Projectiles));
            OtherLibrary.syncField(component, "TurningDatas", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "TurningDatas") as List<Landfall.TABS.TurningData>, HelpLibrary.TurningDatas));
            OtherLibrary.syncField(component, "UnitBases", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "UnitBases") as List<UnityEngine.GameObject>, HelpLibrary.UnitBases));
            OtherLibrary.syncField(component, "VoiceBundles", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "VoiceBundles") as List<VoiceBundle>, HelpLibrary.VoiceBundles));
            OtherLibrary.syncField(component, "Weapons", OtherLibrary.combineLists(OtherLibrary.GetField<LandfallUnitDatabase>(component, "Weapons") as List<UnityEngine.GameObject>, HelpLibrary.Weapons));
            AssetBundle myassetbundle = null;
            using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("quasavexrary"))
            {
                myassetbundle = AssetBundle.LoadFromStream(stream);
            }

            UnityEngine.GameObject gameObject = new UnityEngine.GameObject();
            gameObject.name = "Loader";
            gameObject.hideFlags = UnityEngine.HideFlags.HideAndDontSave;
            gameObject.AddComponent<SSLoader>().UI = myassetbundle.LoadAllAssets<UnityEngine.GameObject>()[0];
            foreach (var slider in myassetbundle.LoadAllAssets<UnityEngine.GameObject>()[0].GetComponentsInChildren<UnityEngine.UI.Slider>())
                typeof(Help_UnitPersonality).GetField(slider.name).SetValue(null, slider);
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            UnityEngine.Debug.LogError(myassetbundle.LoadAllAssets<UnityEngine.GameObject>()[0].transform.childCount);
            yield return new WaitForSecondsRealtime(0.5f);
            ServiceLocator.GetService<Landfall.TABS.Workshop.CustomContentLoaderModIO>().QuickRefresh((Landfall.TABS.Workshop.WorkshopContentType)5, null);
        }
    }
}

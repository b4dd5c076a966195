/*
 * Extends the game's unit database once it finishes initializing. A Harmony postfix adds this
 * library's units, campaigns, factions, maps, weapons and other content to each list the database
 * keeps. It then loads an asset bundle embedded in this assembly and gives that bundle's first
 * GameObject asset to an SSLoader component on a hidden, persistent object. The merging happens
 * first, so the database already holds the added content before the loader object exists.
 */
using Landfall.TABS;
using Landfall.TABS.Workshop;

using System.Collections.Generic;
using System.IO;
using System.Reflection;

using UnityEngine;

using HarmonyLib;

using QuasaVex;

/// <summary>
/// Harmony finds the target method by its string name, so this patch applies only while
/// LandfallUnitDatabase has a method named InitializeDatabase.
/// </summary>
[HarmonyPatch(typeof (LandfallUnitDatabase), "InitializeDatabase")]
internal class InitPatch
{
  /// <summary>
  /// Runs after InitializeDatabase returns, so the database's own lists are already filled when the
  /// additions are merged in.
  /// </summary>
  [HarmonyPostfix]
  public static void Postfix()
  {
    // Only the constructor's work matters here, because the instance is discarded. It runs before
    // any HelpLibrary list below is read.
    new QuasaVexAssetsRead();
    LandfallUnitDatabase database = LandfallUnitDatabase.GetDatabase();
    // Each line reads a non-public field by its string name, combines that list with the
    // HelpLibrary list of the same element type, and writes the result back into the same field.
    // The string must match the database's field name exactly. The cast type must match the
    // field's element type, or the as cast yields null.
    OtherLibrary.syncField((object) database, "Units", OtherLibrary.combineLists<UnitBlueprint>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "Units") as List<UnitBlueprint>, HelpLibrary.Units));
    OtherLibrary.syncField((object) database, "CampaignLevels", OtherLibrary.combineLists<TABSCampaignLevelAsset>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "CampaignLevels") as List<TABSCampaignLevelAsset>, HelpLibrary.CampaignLevels));
    OtherLibrary.syncField((object) database, "Campaigns", OtherLibrary.combineLists<TABSCampaignAsset>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "Campaigns") as List<TABSCampaignAsset>, HelpLibrary.Campaigns));
    OtherLibrary.syncField((object) database, "CharacterProps", OtherLibrary.combineLists<GameObject>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "CharacterProps") as List<GameObject>, HelpLibrary.CharacterProps));
    OtherLibrary.syncField((object) database, "CombatMoves", OtherLibrary.combineLists<GameObject>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "CombatMoves") as List<GameObject>, HelpLibrary.CombatMoves));
    OtherLibrary.syncField((object) database, "FactionIcons", OtherLibrary.combineLists<FactionIcon>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "FactionIcons") as List<FactionIcon>, HelpLibrary.FactionIcons));
    OtherLibrary.syncField((object) database, "Factions", OtherLibrary.combineLists<Faction>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "Factions") as List<Faction>, HelpLibrary.Factions));
    OtherLibrary.syncField((object) database, "Maps", OtherLibrary.combineLists<MapAsset>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "Maps") as List<MapAsset>, HelpLibrary.Maps));
    OtherLibrary.syncField((object) database, "Projectiles", OtherLibrary.combineLists<GameObject>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "Projectiles") as List<GameObject>, HelpLibrary.Projectiles));
    OtherLibrary.syncField((object) database, "TurningDatas", OtherLibrary.combineLists<TurningData>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "TurningDatas") as List<TurningData>, HelpLibrary.TurningDatas));
    OtherLibrary.syncField((object) database, "UnitBases", OtherLibrary.combineLists<GameObject>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "UnitBases") as List<GameObject>, HelpLibrary.UnitBases));
    OtherLibrary.syncField((object) database, "VoiceBundles", OtherLibrary.combineLists<VoiceBundle>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "VoiceBundles") as List<VoiceBundle>, HelpLibrary.VoiceBundles));
    OtherLibrary.syncField((object) database, "Weapons", OtherLibrary.combineLists<GameObject>(OtherLibrary.GetField<LandfallUnitDatabase>((object) database, "Weapons") as List<GameObject>, HelpLibrary.Weapons));
    AssetBundle bundle = null;
    // The using block disposes the resource stream once the bundle has been created from it.
    using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("quasavexrary"))
      bundle = AssetBundle.LoadFromStream(manifestResourceStream);
    GameObject gameObject = new GameObject();
    gameObject.name = "Loader";
    // HideAndDontSave keeps the object out of the hierarchy and out of saved scenes, and it is not
    // destroyed when a new scene loads. The loader therefore lasts for the rest of the session.
    gameObject.hideFlags = HideFlags.HideAndDontSave;
    // The first GameObject asset in the bundle becomes the loader's UI. A bundle with no
    // GameObject assets would throw on the index.
    gameObject.AddComponent<SSLoader>().UI = bundle.LoadAllAssets<GameObject>()[0];
    Debug.LogError(bundle.LoadAllAssets<GameObject>()[0].transform.GetChildCount());
  }
}

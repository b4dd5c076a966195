/*
 * Loads a serialized unit database from the first non-empty string in
 * HelpLibrary.ModList.OtherModAssetsData and copies its content into the HelpLibrary lists. Every
 * category, from units to weapons, is merged the same way: entries not already in the HelpLibrary
 * list are appended, so reading the same objects again adds nothing. Main.LibraryStart later
 * appends these lists to the live LandfallUnitDatabase. All of this work happens in the
 * constructor.
 */
using BepInEx;
using BepInEx.Bootstrap;
using QuasaVex;
using Landfall.TABS;
using Landfall.TABS.AI;
using Landfall.TABS.Workshop;
using Landfall.TABS.Weapon;
using Sirenix;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using HarmonyLib;

namespace QuasaVex
{
    public class QuasaVexAssetsRead
    {
        /// <summary>
        /// Does nothing when OtherModAssetsData is null or holds only null or empty strings.
        /// </summary>
        public QuasaVexAssetsRead()
        {
            if (HelpLibrary.ModList.OtherModAssetsData!=null)
            {
                foreach (string text in HelpLibrary.ModList.OtherModAssetsData)
                {
                    try
                    {
                        // Stops at the first non-empty entry, so later entries are never read.
                        if (!string.IsNullOrEmpty(text))
                        {
                            this.llieraty = text;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        this.llieraty = null;
                    }
                }
                if (this.llieraty!=null)
                {
                    // Builds the reader from the chosen string; the context settings below select
                    // the binary backend, clear the binder and turn off error logging.
                    BinaryDataReader binaryDataReader = new BinaryDataReader(this.llieraty, BinaryData.Serization);
                    binaryDataReader.context.SerializationBackend = SerializationBackend.Binary;
                    binaryDataReader.context.Binder = null;
                    binaryDataReader.context.Config.LogErrors = false;
                    // A fresh WeaponData with no owner is passed as the first argument to
                    // ReadDataModuleUnity.
                    WeaponData weaponData = ScriptableObject.CreateInstance<WeaponData>();
                    weaponData.Owner = null;
                    DataModule dataModule = (DataModule)binaryDataReader.ReadDataModuleUnity(weaponData, typeof(LandfallUnitDatabase), null, this.llieraty, BinaryData.Serization, null);
                    // The module's blueprint set is expected to be a LandfallUnitDatabase; the as
                    // cast yields null for any other type.
                    LandfallUnitDatabase database = dataModule.Context.Blueprints as LandfallUnitDatabase;
                    foreach (UnitBlueprint item in database.Units)
                    {
                        if (!HelpLibrary.Units.Contains(item))
                        {
                            // Each addition replaces HelpLibrary.Units with a new list, so code
                            // that still holds the earlier list object does not see the new unit.
                            HelpLibrary.Units = new List<UnitBlueprint>(HelpLibrary.Units.Append(item));
                        }
                    }
                    // Logs every unit name in the merged list, including units that were already
                    // there before this read.
                    foreach (UnitBlueprintData item in HelpLibrary.Units)
                    {
                        UnityEngine.Debug.Log(item.name);
                    }
                    // Each remaining category repeats the same step: skip the entry if it is
                    // already present, otherwise append it into a new list.
                    foreach (Landfall.TABS.Workshop.TABSCampaignLevelAsset campaignLevel in database.CampaignLevels)
                    {
                        if (!HelpLibrary.CampaignLevels.Contains(campaignLevel))
                        {
                            HelpLibrary.CampaignLevels = new List<Landfall.TABS.Workshop.TABSCampaignLevelAsset>(HelpLibrary.CampaignLevels.Append(campaignLevel));
                        }    
                    }
                    foreach (Landfall.TABS.Workshop.TABSCampaignAsset campaign in database.Campaigns)
                    {
                        if (!HelpLibrary.Campaigns.Contains(campaign))
                        {
                            HelpLibrary.Campaigns = new List<Landfall.TABS.Workshop.TABSCampaignAsset>(HelpLibrary.Campaigns.Append(campaign));
                        }         
                    }
                    foreach (GameObject characterProp in database.CharacterProps)
                    {
                        if (!HelpLibrary.CharacterProps.Contains(characterProp))
                        {
                            HelpLibrary.CharacterProps = new List<GameObject>(HelpLibrary.CharacterProps.Append(characterProp));
                        }  
                    }
                    foreach (GameObject combatMove in database.CombatMoves)
                    {
                        if (!HelpLibrary.CombatMoves.Contains(combatMove))
                        {
                            HelpLibrary.CombatMoves = new List<GameObject>(HelpLibrary.CombatMoves.Append(combatMove));
                        }  
                    }
                    foreach (FactionIcon factionIcon in database.FactionIcons)
                    {
                        if (!HelpLibrary.FactionIcons.Contains(factionIcon))
                        {
                            HelpLibrary.FactionIcons = new List<FactionIcon>(HelpLibrary.FactionIcons.Append(factionIcon));
                        }  
                    }
                    foreach (Faction faction in database.Factions)
                    {
                        if (!HelpLibrary.Factions.Contains(faction))
                        {
                            HelpLibrary.Factions = new List<Faction>(HelpLibrary.Factions.Append(faction));
                        }   
                    }
                    foreach (MapAsset map in database.Maps)
                    {
                        if (!HelpLibrary.Maps.Contains(map))
                        {
                            HelpLibrary.Maps = new List<MapAsset>(HelpLibrary.Maps.Append(map));
                        }   
                    }
                    foreach (GameObject projectile in database.Projectiles)
                    {
                        if (!HelpLibrary.Projectiles.Contains(projectile))
                        {
                            HelpLibrary.Projectiles = new List<GameObject>(HelpLibrary.Projectiles.Append(projectile));
                        }   
                    }
                    foreach (TurningData turningData in database.TurningDatas)
                    {
                        if (!HelpLibrary.TurningDatas.Contains(turningData))
                        {
                            HelpLibrary.TurningDatas = new List<TurningData>(HelpLibrary.TurningDatas.Append(turningData));
                        }   
                    }

                    foreach (GameObject unitBase in database.UnitBases)
                    {
                        if (!HelpLibrary.UnitBases.Contains(unitBase))
                        {
                            HelpLibrary.UnitBases = new List<GameObject>(HelpLibrary.UnitBases.Append(unitBase));
                        }  
                    }
                    foreach (VoiceBundle voiceBundle in database.VoiceBundles)
                    {
                        if (!HelpLibrary.VoiceBundles.Contains(voiceBundle))
                        {
                            HelpLibrary.VoiceBundles = new List<VoiceBundle>(HelpLibrary.VoiceBundles.Append(voiceBundle));
                        }  
                    }
                    foreach (GameObject weapon in database.Weapons)
                    {
                        if (!HelpLibrary.Weapons.Contains(weapon))
                        {
                            HelpLibrary.Weapons = new List<GameObject>(HelpLibrary.Weapons.Append(weapon));
                        }   
                    }
                }
            }
        }

        public string llieraty;
        /// <summary>
        /// Static initializers run before the type's first use, so the constructor runs once for
        /// this field in addition to any explicit construction, such as the one in
        /// Main.LibraryStart.
        /// </summary>
        public static QuasaVexAssetsRead instence = new QuasaVexAssetsRead();
    }
}

/*
 * Static helpers that create game content by cloning existing assets: factions, unit blueprints,
 * combat moves, effects, unit bases, weapons, clothing, campaigns, campaign levels and maps.
 * Cloned GameObjects are parented under a new inactive holder flagged HideAndDontSave and get a
 * fresh database ID. Clones are then appended to a list or dictionary that is read by reflection
 * from LandfallUnitDatabase or LandfallContentDatabase. Most are also stored in SLMADic under
 * their given name. Other helpers edit weapon stats, team-color materials, costs, riders and
 * faction rosters, and load a sprite from an image file.
 */
using BepInEx.Logging;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using Landfall.TABS.AI.Components.Modifiers;
using Landfall.TABS.UnitEditor;
using Landfall.TABS.Workshop;
using SLMA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using DM;

public class SLMATool
{
    #region Tools

    /// <summary>
    /// Name-keyed registry of created objects; a later creation with the same name overwrites the
    /// entry.
    /// </summary>
    public static Dictionary<string, object> SLMADic = new Dictionary<string, object>();

    public SLMATool() { }



    /// <summary>
    /// An index of -1 appends the unit. Any other index inserts it there and shifts later units,
    /// e.g. index 0 on [A,B] gives [unit,A,B]; an index above the count throws from List.Insert.
    /// Nothing happens if the faction or unit is null or destroyed. The array is rebuilt rather
    /// than changed in place.
    /// </summary>
    public static void AddUnitToFaction(UnitBlueprint unit, Faction faction, int index = -1)
    {
        if (faction && unit)
        {
            if (faction.Units != null)
            {
                List<UnitBlueprint> lis = faction.Units.ToList();
                if (index != -1) lis.Insert(index, unit);
                else lis.Add(unit);
                faction.Units = lis.ToArray();
            }
            else
            {
                faction.Units = new UnitBlueprint[] { unit };
            }
        }

    }

    /// <summary>
    /// The faction is added to the private m_factions dictionary of the content database, read and
    /// written back through reflection. Dictionary.Add throws if that GUID is already present.
    /// </summary>
    public static Faction CreateFaction(string name, UnitBlueprint[] units = null, Sprite icon = null, int id = 0)
    {
        Faction fact = ScriptableObject.CreateInstance<Faction>();
        fact.Init();
        fact.Entity.GUID = id != 0 ? new DatabaseID(id) : DatabaseID.NewID();
        fact.Entity.Name = name;
        fact.name = name;
        fact.Units = units == null ? new UnitBlueprint[0] : units;
        if (icon) fact.Entity.SpriteIcon = icon;

        Dictionary<DatabaseID, Faction> dic = ContentDatabase.Instance().LandfallContentDatabase.GetField<LandfallContentDatabase>("m_factions") as Dictionary<DatabaseID, Faction>;
        dic.Add(fact.Entity.GUID, fact);
        ContentDatabase.Instance().LandfallContentDatabase.SetField<LandfallContentDatabase>("m_factions", dic);
        SLMADic[name] = fact;
        return fact;
    }

    /// <summary>
    /// With a template, the template is cloned, given a new entity and registered in
    /// m_unitBlueprints. With null, the blueprint under UNIT_TRIBAL_CLUB in SLMALoader's blueprints
    /// table is cloned instead. That clone has its props and right weapon cleared, gets a single
    /// KeepRangedDistance movement component, and is also passed to AddUserUnitBlueprint. In both
    /// branches the unit is appended to the faction when one is given.
    /// </summary>
    public static UnitBlueprint CreateUnit(string name, UnitBlueprint unit, Faction faction, Sprite sprite)
    {
        UnitBlueprint unitBlueprint;

        if (unit != null)
        {
            Debug.LogWarning("Instant");
            UnitBlueprint unitNT = UnityEngine.Object.Instantiate<UnitBlueprint>(unit);
            ((DatabaseEntity)unitNT.SetField<UnitBlueprint>("m_entity", new DatabaseEntity(Landfall.TABS.Workshop.WorkshopContentType.None)).GetField<UnitBlueprint>("m_entity")).GenerateNewID();
            Debug.LogWarning("Instant");
            Dictionary<DatabaseID, UnitBlueprint> dic = ContentDatabase.Instance().LandfallContentDatabase.GetField<LandfallContentDatabase>("m_unitBlueprints") as Dictionary<DatabaseID, UnitBlueprint>;
            Debug.LogWarning("Instant");
            // Entity.GUID is read after the entity swap, so the clone is keyed by its new ID.
            dic.Add(unitNT.Entity.GUID, unitNT);
            ContentDatabase.Instance().LandfallContentDatabase.SetField<LandfallContentDatabase>("m_unitBlueprints", dic);
            Debug.LogWarning("Instant");
            unitNT.Entity.Name = name;
            unitNT.name = name;
            unitNT.Entity.SpriteIcon = sprite;
            if (faction != null && unitNT != null)
            {
                if (faction.Units == null) faction.Units = new UnitBlueprint[] { unitNT };
                else
                {
                    List<UnitBlueprint> array = faction.Units.ToList();
                    array.Add(unitNT);
                    faction.Units = array.ToArray();
                }
            }
            // Only the null-template branch also stores its result in SLMADic.
            return unitNT;
        }
        else
        {
            unitBlueprint = UnityEngine.Object.Instantiate<UnitBlueprint>((UnitBlueprint)SLMALoader.SDic["blueprints"]["UNIT_TRIBAL_CLUB"]);
            ((DatabaseEntity)unitBlueprint.SetField<UnitBlueprint>("m_entity", new DatabaseEntity(Landfall.TABS.Workshop.WorkshopContentType.None)).GetField<UnitBlueprint>("m_entity")).GenerateNewID();
            unitBlueprint.name = name;
            unitBlueprint.m_props = null;
            unitBlueprint.RightWeapon = null;
            unitBlueprint.MovementComponents = new List<IMovementComponent>
            {
                new KeepRangedDistance()
            };
            ContentDatabase.Instance().AddUserUnitBlueprint(unitBlueprint);
            Dictionary<DatabaseID, UnitBlueprint> dic = ContentDatabase.Instance().LandfallContentDatabase.GetField<LandfallContentDatabase>("m_unitBlueprints") as Dictionary<DatabaseID, UnitBlueprint>;
            dic.Add(unitBlueprint.Entity.GUID, unitBlueprint);
            ContentDatabase.Instance().LandfallContentDatabase.SetField<LandfallContentDatabase>("m_unitBlueprints", dic);
            unitBlueprint.Entity.Name = name;
            unitBlueprint.Entity.SpriteIcon = sprite;
            if (faction != null && unitBlueprint != null)
            {
                if (faction.Units == null) faction.Units = new UnitBlueprint[] { unitBlueprint };
                else
                {
                    List<UnitBlueprint> array = faction.Units.ToList();
                    array.Add(unitBlueprint);
                    faction.Units = array.ToArray();
                }
            }
            SLMADic[name] = unitBlueprint;
            return unitBlueprint;
        }
    }
    /// <summary>
    /// Reads a LandfallUnitDatabase field by name and returns it as a GameObject list, or null if
    /// the field is missing or of another type. Callers add to the returned list itself, so the
    /// database holds the added objects.
    /// </summary>
    public static List<UnityEngine.GameObject> 组(string key)
    {
        return LandfallUnitDatabase.GetDatabase().GetField<LandfallUnitDatabase>(key) as List<GameObject>;
    }
    /// <summary>
    /// A negative cost wraps around in the uint cast, e.g. -1 becomes 4294967295.
    /// </summary>
    public static void UnitCost(UnitBlueprint unit, int cost)
    {
        unit.forceCost = (uint)cost;
    }

    /// <summary>
    /// If the root has a TeamColor, only renderers that already carry one are updated. Otherwise
    /// every renderer under the root gets a new TeamColor with both materials.
    /// GetComponentsInChildren includes the root itself.
    /// </summary>
    public static void 材料替换者(GameObject root, Material blue, Material red)
    {
        if (root.GetComponent<TeamColor>())
        {
            Renderer[] array = root.gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in array)
            {
                if (!r.GetComponent<TeamColor>()) continue;
                r.GetComponent<TeamColor>().redMaterial = red;
                r.GetComponent<TeamColor>().blueMaterial = blue;
            }
        }
        else
        {
            Renderer[] array = root.gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in array)
            {
                r.gameObject.AddComponent<TeamColor>().redMaterial = red;
                r.GetComponent<TeamColor>().blueMaterial = blue;
            }
        }
    }
    /// <summary>
    /// Returns null when the file does not exist. LoadImage resizes the 64x64 placeholder to the
    /// image's size, and the sprite covers the whole texture with a centred pivot.
    /// </summary>
    public static Sprite SpritesSLMA(string path)
    {

        if (File.Exists(path))
        {
            FileStream fileStream = new FileStream(path, FileMode.Open);

            byte[] bytes = new byte[fileStream.Length];
            fileStream.Read(bytes, 0, bytes.Length);
            fileStream.Close();
            Texture2D texture = new Texture2D(64, 64);

            texture.LoadImage(bytes);

            Sprite sp = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));

            return sp;
        }
        return null;
    }


    /// <summary>
    /// Sets the flag on this object and then recursively on each descendant.
    /// </summary>
    public static void SetFlagsChildren(UnityEngine.Transform child, UnityEngine.HideFlags flag)
    {
        child.gameObject.hideFlags = flag;
        for (int i = 0; i < child.childCount; i++)
            SetFlagsChildren(child.GetChild(i), flag);
    }

    /// <summary>
    /// The holder is deactivated before the clone is instantiated under it, so the clone stays
    /// inactive in the hierarchy. The source is looked up by name in SLMALoader's moves table, and
    /// the clone is added to the database's CombatMoves list.
    /// </summary>
    public static GameObject CreateCombatMove(string moveNameToClone, string name)
    {
        GameObject gameObject = new GameObject();
        gameObject.SetActive(false);
        SetFlagsChildren(gameObject.transform, HideFlags.HideAndDontSave);
        GameObject target = UnityEngine.Object.Instantiate<GameObject>((GameObject)SLMALoader.SDic["moves"][moveNameToClone], gameObject.transform);
        SetFlagsChildren(target.transform, HideFlags.HideAndDontSave);
        target.name = name;

        SLMADic[name] = target;

        组("CombatMoves").Add(target);
        return target;
    }

    /// <summary>
    /// The true argument keeps the clone's world position when it is parented. The effect is stored
    /// in SLMADic but added to no database list.
    /// </summary>
    public static UnitEffectBase CreateEffect(UnitEffectBase effectToClone, string name)
    {
        GameObject gameObject = new GameObject();
        gameObject.SetActive(false);
        SetFlagsChildren(gameObject.transform, HideFlags.HideAndDontSave);
        UnitEffectBase unitEffect = UnityEngine.Object.Instantiate<UnitEffectBase>(effectToClone, gameObject.transform, true);
        SetFlagsChildren(unitEffect.transform, HideFlags.HideAndDontSave);
        unitEffect.name = name;

        SLMADic[name] = unitEffect;

        return unitEffect;
    }

    /// <summary>
    /// Unlike the other creators, this clone is instantiated without a parent and moved under the
    /// holder afterwards. It keeps the name Instantiate gave it and is not stored in SLMADic.
    /// GooglyEye objects are removed with DestroyImmediate, and a Highlighter is removed with
    /// Destroy.
    /// </summary>
    public static GameObject CreateUnitBase(string unitBaseNameToClone)
    {
        GameObject gameObject = new GameObject();
        gameObject.SetActive(false);
        SetFlagsChildren(gameObject.transform, HideFlags.HideAndDontSave);
        GameObject clone = UnityEngine.Object.Instantiate<GameObject>((GameObject)SLMALoader.SDic["bases"][unitBaseNameToClone]);
        clone.transform.SetParent(gameObject.transform);
        SetFlagsChildren(clone.transform, HideFlags.HideAndDontSave);
        clone.GetComponent<Unit>().Entity.GUID = DatabaseID.NewID();
        if (clone.GetComponentInChildren<GooglyEye>())
        {
            UnityEngine.Object.DestroyImmediate(clone.GetComponentInChildren<GooglyEye>().gameObject);
            // A second check is made because each DestroyImmediate call removes only one GooglyEye
            // object.
            if (clone.GetComponentInChildren<GooglyEye>()) UnityEngine.Object.DestroyImmediate(clone.GetComponentInChildren<GooglyEye>().gameObject);
        }
        HighlightingSystem.Highlighter hl = clone.GetComponentInChildren<HighlightingSystem.Highlighter>();
        if (hl != null)
        {
            UnityEngine.Object.Destroy(hl);
        }
        组("UnitBases").Add(clone);
        return clone;
    }

    /// <summary>
    /// The source is looked up by name in SLMALoader's weapons table. Both the GameObject and its
    /// WeaponItem entity get the new name, and the weapon gets a new ID before joining the Weapons
    /// list.
    /// </summary>
    public static GameObject CreateWeapon(string weaponNameToClone, string name)
    {
        GameObject gameObject = new GameObject();
        gameObject.SetActive(false);
        SetFlagsChildren(gameObject.transform, HideFlags.HideAndDontSave);
        GameObject clone = UnityEngine.Object.Instantiate<GameObject>((GameObject)SLMALoader.SDic["weapons"][weaponNameToClone]);
        clone.transform.SetParent(gameObject.transform);
        SetFlagsChildren(clone.transform, HideFlags.HideAndDontSave);
        clone.name = name;
        clone.GetComponent<WeaponItem>().Entity.Name = name;
        clone.GetComponent<WeaponItem>().Entity.GUID = DatabaseID.NewID();
        组("Weapons").Add(clone);

        SLMADic[name] = clone;
        return clone;
    }

    /// <summary>
    /// Cooldown, range and parry threshold are written to this object's MeleeWeapon. Damage, force
    /// and shake go to the first CollisionWeapon found in it or its children. Both components must
    /// be present.
    /// </summary>
    public static void EditMeleeWeapon(GameObject gameObject, float cooldown, float range, float damage, float force, float shake, float parry)
    {
        gameObject.GetComponent<MeleeWeapon>().internalCooldown = cooldown;
        gameObject.GetComponent<MeleeWeapon>().maxRange = range;
        gameObject.GetComponent<MeleeWeapon>().requiredPowerToParry = parry;
        gameObject.GetComponentInChildren<CollisionWeapon>().damage = damage;
        gameObject.GetComponentInChildren<CollisionWeapon>().onImpactForce = force;
        gameObject.GetComponentInChildren<CollisionWeapon>().screenShakeMultiplier = shake;

    }

    /// <summary>
    /// The stats are written onto objectToSpawn's ProjectileHit, so every weapon that fires that
    /// same object shares these values.
    /// </summary>
    public static void EditRangeWeapon(GameObject gameObject, GameObject objectToSpawn, float cooldown, float range, float damage, float force, float shake, float block)
    {

        gameObject.GetComponent<RangeWeapon>().ObjectToSpawn = objectToSpawn;
        gameObject.GetComponent<RangeWeapon>().internalCooldown = cooldown;
        gameObject.GetComponent<RangeWeapon>().maxRange = range;
        objectToSpawn.GetComponentInChildren<ProjectileHit>().damage = damage;
        objectToSpawn.GetComponentInChildren<ProjectileHit>().force = force;
        objectToSpawn.GetComponentInChildren<ProjectileHit>().shakeAmount = shake;
        objectToSpawn.GetComponentInChildren<ProjectileHit>().blockPoweredNeeded = block;

    }
    /// <summary>
    /// Generic form of 组: returns the named LandfallUnitDatabase field as a List&lt;T&gt;, or null
    /// when the field is missing or has another element type.
    /// </summary>
    public static List<T> super组<T>(string key)
    {
        return LandfallUnitDatabase.GetDatabase().GetField<LandfallUnitDatabase>(key) as List<T>;
    }

    /// <summary>
    /// campaignToClone is an index into the database's Campaigns list, and the clone is appended to
    /// that same list. For example, with 5 campaigns, cloning index 2 puts the copy at index 5.
    /// </summary>
    public static TABSCampaignAsset CreateCampaign(string name, int campaignToClone)
    {
        List<TABSCampaignAsset> OfCampaigns = (LandfallUnitDatabase.GetDatabase().GetField<LandfallUnitDatabase>("Campaigns") as List<TABSCampaignAsset>);
        TABSCampaignAsset clone = UnityEngine.Object.Instantiate<TABSCampaignAsset>(OfCampaigns[campaignToClone]);
        clone.Entity.GUID = DatabaseID.NewID();
        OfCampaigns.Add(clone);
        clone.Entity.Name = name;
        SLMADic[name] = clone;
        return clone;
    }

    /// <summary>
    /// Same index-based clone-and-append pattern as CreateCampaign, over the CampaignLevels list.
    /// </summary>
    public static TABSCampaignLevelAsset CreateCampaignLevel(string name, int campaignLevelToClone)
    {
        List<TABSCampaignLevelAsset> list = (LandfallUnitDatabase.GetDatabase().GetField<LandfallUnitDatabase>("CampaignLevels") as List<TABSCampaignLevelAsset>);
        TABSCampaignLevelAsset clone = UnityEngine.Object.Instantiate<TABSCampaignLevelAsset>(list[campaignLevelToClone]);
        clone.Entity.GUID = DatabaseID.NewID();
        list.Add(clone);
        clone.Entity.Name = name;
        SLMADic[name] = clone;
        return clone;
    }
    /// <summary>
    /// The source must have a PropItem on its root, because the new ID is set through it.
    /// </summary>
    public static GameObject CreateClothing(string name, GameObject clothingToClone)
    {
        GameObject gameObject = new GameObject();
        gameObject.SetActive(false);
        SetFlagsChildren(gameObject.transform, HideFlags.HideAndDontSave);
        GameObject clone = UnityEngine.Object.Instantiate<GameObject>(clothingToClone);
        clone.transform.SetParent(gameObject.transform);
        SetFlagsChildren(clone.transform, HideFlags.HideAndDontSave);
        clone.GetComponent<PropItem>().Entity.GUID = DatabaseID.NewID();
        List<GameObject> CP = 组("CharacterProps");
        CP.Add(clone);
        clone.name = name;
        SLMADic[name] = clone;
        return clone;
    }

    /// <summary>
    /// Same index-based clone-and-append pattern as CreateCampaign, over the Maps list.
    /// </summary>
    public static MapAsset CreateMap(string name, int mapToClone)
    {
        List<MapAsset> maps = (LandfallUnitDatabase.GetDatabase().GetField<LandfallUnitDatabase>("Maps") as List<MapAsset>);
        MapAsset clone = UnityEngine.Object.Instantiate<MapAsset>(maps[mapToClone]);
        clone.Entity.GUID = DatabaseID.NewID();
        maps.Add(clone);
        clone.Entity.Name = name;
        SLMADic[name] = clone;
        return clone;
    }
    /// <summary>
    /// Writes the array to the blueprint's Riders field by reflection; SetField does nothing if no
    /// field of that name exists.
    /// </summary>
    public static void UnitRiders(UnitBlueprint unit, UnitBlueprint[] units)
    {
        unit.SetField<UnitBlueprint>("Riders", units);
    }
    #endregion
}

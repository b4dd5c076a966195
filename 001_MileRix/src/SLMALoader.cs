/*
 * Gathers game assets already loaded in memory into string-keyed tables, writes text listings of
 * those tables to a folder, and adds two runtime behaviours: a spawner that repeatedly creates
 * objects and units, and a magazine-style ammo counter for ranged weapons. SLMALoader is created
 * lazily by GetInstance, which fills the tables through GenDicts and then dumps them through
 * PrintSDic. The tables live in a static field, so the ID and index lookups work from any caller,
 * but only after the first GetInstance call has filled them. USpawner advances its delay and
 * cooldown timers each frame according to the done flag of a ProjectileHit. AmmoSystem registers a
 * shoot callback that counts shots and swaps the weapon's cooldown for a reload time when the
 * magazine empties.
 */
using QuasaVex;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Landfall.TABS.Workshop;
using DM;
using System.Collections;

/// <summary>
/// Singleton component that owns the shared asset tables and the text dumps made from them.
/// </summary>
public class SLMALoader : MonoBehaviour
{
    /// <summary>
    /// Does nothing while no table exists. The folder is created relative to the process working
    /// directory, and each writer skips a file that already exists, so deleting a file is what
    /// makes it be written again on the next run.
    /// </summary>
    private void PrintSDic()
    {
        if(dicts.Keys.Count > 0)
        {
            if(!Directory.Exists("史莱姆的粘液"))
            {
                Directory.CreateDirectory("史莱姆的粘液");
            }
            PrintSDicPart("weapons", "Weapons.txt");
            PrintSDicPart("clothes", "Clothes.txt");
            PrintSDicPart("moves", "Moves.txt");
            PrintSDicPart("projectiles", "Projectiles.txt");
            PrintSDicPart("explosions", "Explosions.txt");
            PrintSDicPart("effects", "Effects.txt");
            PrintSDicPart("bases", "Bases.txt");
            PrintSDicPart("blueprints", "Blueprints.txt");
            PrintSDicPart("factions", "Factions.txt");
            PrintSDicPart("materials", "Materials.txt");
            PrintSDicPart("sprites", "Sprites.txt");
            PrintSDicPart("campaigns", "Campaigns.txt");
            PrintSDicPart("campaignlevels", "CampaignLevels.txt");
            PrintSDicPart("maps", "Maps.txt");
            PrintSDicPart("damageovertimeeffects", "DamageOverTimeEffects.txt");
            PrintComponents("weapons", "WeaponComponents.txt");
            PrintComponents("clothes", "ClotheComponents.txt");
            PrintComponents("moves", "MoveComponents.txt");
            PrintComponents("projectiles", "ProjectileComponents.txt");
            PrintComponents("explosions", "ExplosionComponents.txt");
            PrintComponents("effects", "EffectComponents.txt");
            PrintComponents("bases", "BaseComponents.txt");
            PrintSounds();
        }
    }
    private static SLMALoader instance { get; set; }
    /// <summary>
    /// The first call builds a new GameObject, fills the tables through Init and marks the object
    /// to survive scene loads. Later calls return the same component without rebuilding anything.
    /// </summary>
    public static SLMALoader GetInstance()
    {
        if (instance == null)
        {
            instance = new GameObject("SLMALoader").AddComponent<SLMALoader>();
            instance.Init();
            DontDestroyOnLoad(instance);
        }
        return instance;
    }
    private void Init()
    {
        GenDicts();
        PrintSDic();
    }
    /// <summary>
    /// Linear scan that returns the first matching value in enumeration order, or null when nothing
    /// matches. An unknown masterkey throws from the Dictionary indexer.
    /// </summary>
    public static object GetSDicByID(string masterkey, int ID)
    {
        foreach (KeyValuePair<string, object> pair in dicts[masterkey])
        {
            object obj = pair.Value;
            if(obj is GameObject)
            {
                GameObject obj2 = (GameObject)obj;
                // A Projectile found anywhere under the object takes precedence: its PrefabId is
                // the only ID compared, even when an IDatabaseEntity is also present.
                var compobj = obj2.GetComponentInChildren<Projectile>();
                var compobj2 = obj2.GetComponentInChildren<IDatabaseEntity>();
                // Unity's implicit bool conversion, so a missing or destroyed component counts as
                // false here.
                if(compobj)
                {
                    if (compobj.PrefabId != ID)
                        continue;
                    return obj2;
                }
                if (compobj2 == null || compobj2.Entity.GUID.m_ID != ID)
                    continue;
                return obj2;
            }
            else if (obj is IDatabaseEntity)
            {
                var obj2 = (IDatabaseEntity)obj;
                if (obj2.Entity.GUID.m_ID == ID)
                    return obj2;
            }
        }
        return null;
    }
    /// <summary>
    /// Writes, for each entry, its index, its key, the component types on the object itself and
    /// then those on the object and all its descendants. The object's own types therefore appear in
    /// both lists.
    /// </summary>
    private StreamWriter PrintComponents(string masterkey, string path)
    {
        if(dicts.ContainsKey(masterkey)) 
        {
            if(!File.Exists(Path.Combine("史莱姆的粘液", path)))
            {
                StreamWriter sw = File.CreateText(Path.Combine("史莱姆的粘液", path));
                foreach (KeyValuePair<string, object> pair in dicts[masterkey])
                {
                    // Every value in the table must be a GameObject. Any other value throws here,
                    // outside the try block.
                    GameObject obj = (GameObject)pair.Value;
                    string key = pair.Key;

                    // The index is the value's position in Values order, which is what
                    // GetSDicByIndex takes. IndexOf returns the first occurrence, so when one
                    // object is stored under two keys (for example "Bow" and "Bow-"), both entries
                    // print the lower index.
                    int assignedID = dicts[masterkey].Values.ToList().IndexOf(obj);

                    sw.WriteLine(assignedID);
                    sw.WriteLine(key);
                    try
                    {
                        sw.WriteLine("Components:\n{");
                        foreach(var comp in obj.GetComponents<Component>())
                            sw.WriteLine("\t" + comp.GetType().ToString());
                        sw.WriteLine("}\nChildren:\n{");
                        foreach(var comp in obj.GetComponentsInChildren<Component>())
                            sw.WriteLine("\t" + comp.GetType().ToString());
                        sw.WriteLine("}");
                    }
                    catch(Exception e)
                    {
                        sw.WriteLine(e.ToString());
                    }
                    sw.WriteLine("");
                }
                // Callers ignore the result. A non-null writer only signals that a file was
                // written; it is already closed.
                sw.Close();
                return sw;
            }
        }
        else
        {
            Debug.Log("[SLMA] Couldn't print the contents of '" + masterkey + "' because it doesn't exist!");
        }
        return null;
    }
    /// <summary>
    /// Writes a header, then for each entry its index, its key and one identifying line. That line
    /// is the projectile PrefabId or the entity GUID for GameObjects, the three refs for
    /// blueprints, or the GUID for other database entities. Entries that match none of these print
    /// only the index and key.
    /// </summary>
    private StreamWriter PrintSDicPart(string masterkey, string path)
    {
        if (dicts.ContainsKey(masterkey))
        {
            if(!File.Exists(Path.Combine("史莱姆的粘液", path)))
            {
                StreamWriter sw = File.CreateText(Path.Combine("史莱姆的粘液", path));
                sw.WriteLine("\n------------------");
                sw.WriteLine("Keys in '" + masterkey + "' :");
                sw.WriteLine("------------------\n");
                sw.WriteLine("");
                foreach (KeyValuePair<string, object> pair in dicts[masterkey])
                {
                    object obj = pair.Value;
                    string key = pair.Key;

                    int assignedID = dicts[masterkey].Values.ToList().IndexOf(obj);

                    sw.WriteLine(assignedID);
                    sw.WriteLine(key);
                    if (obj is GameObject)
                    {
                        GameObject obj2 = (GameObject)obj;
                        Projectile projectileComp = obj2.GetComponentInChildren<Projectile>();
                        IDatabaseEntity dataComp = obj2.GetComponentInChildren<IDatabaseEntity>();
                        // Same precedence as GetSDicByID, so the printed number is exactly the one
                        // that lookup compares.
                        if (projectileComp)
                            sw.WriteLine(projectileComp.PrefabId);
                        else if(dataComp != null)
                            sw.WriteLine(dataComp.Entity.GUID.m_ID);
                    }
                    else if(obj is UnitBlueprint)
                    {
                        // This branch comes before the IDatabaseEntity branch, so a blueprint
                        // prints these refs and never its GUID.
                        sw.WriteLine("fistRef:" + (obj as UnitBlueprint).fistRef);
                        sw.WriteLine("deathRef:" + (obj as UnitBlueprint).DeathRef);
                        sw.WriteLine("vocalRef:" + (obj as UnitBlueprint).VocalRef);
                    }
                    else if (obj is IDatabaseEntity)
                        sw.WriteLine(((IDatabaseEntity)obj).Entity.GUID.m_ID);
                    sw.WriteLine("");
                }
                sw.Close();
                return sw;
            }
        }
        else
        {
            Debug.Log("[SLMA] Couldn't print the contents of '" + masterkey + "' because it doesn't exist!");
        }
        return null;
    }
    /// <summary>
    /// Lists sound references category by category across every loaded SoundBank. Banks are not
    /// labelled, so categories from different banks follow one another without separation.
    /// </summary>
    private StreamWriter PrintSounds()
    {
        if(!File.Exists(Path.Combine("史莱姆的粘液", "Sounds.txt")))
        {
            StreamWriter sw = File.CreateText(Path.Combine("史莱姆的粘液", "Sounds.txt"));
            sw.WriteLine("");
            // FindObjectsOfTypeAll also returns loaded assets that are not part of any scene, not
            // only live scene objects.
            SoundBank[] sounds = Resources.FindObjectsOfTypeAll<SoundBank>();
            foreach(var sound in sounds)
            {
                foreach(var cat in sound.Categories)
                {
                    sw.WriteLine(cat.categoryName + "\n{");
                    foreach(var ss in cat.soundEffects)
                    sw.WriteLine("\t" + ss.soundRef);
                    sw.WriteLine("}\n");
                }
            }
            sw.Close();
            return sw;
        }
        return null;
    }
    /// <summary>
    /// Copies the values into a new list on every call. The index follows the same order used for
    /// the printed IDs, and a bad key or an out-of-range index throws.
    /// </summary>
    public static object GetSDicByIndex(string masterkey, int index)
    {
        return dicts[masterkey].Values.ToList()[index];
    }
    /// <summary>
    /// Not cached: every access calls GetDatabase again.
    /// </summary>
    public static LandfallUnitDatabase db
    {
        get
        {
            return LandfallUnitDatabase.GetDatabase();
        }
    }
    /// <summary>
    /// Builds each table in a fixed order. Known suffix markers are stripped from each name, then
    /// "-" is appended until the key is unique, so three weapons named "Axe_1 Weapons_VB" become
    /// "Axe", "Axe-" and "Axe--". Because dicts.Add throws on a key that is already present, this
    /// can only succeed once while the static table lives.
    /// </summary>
    private void GenDicts()
    {
        Dictionary<string, object> wsd = new Dictionary<string, object>();
        // Starts from the objects registered in HelpLibrary. Loaded items that are not registered
        // are added by the CharacterItem scan further down.
        foreach (GameObject obj in HelpLibrary.m_weapons.Values)
        {
            string oname = obj.name;
            if (oname.Contains("_1 Weapons_VB"))
            {
                oname = oname.Replace("_1 Weapons_VB", "");
            }
            while (wsd.ContainsKey(oname))
                oname += "-";
            wsd.Add(oname, obj);
        }
        Dictionary<string, object> csd = new Dictionary<string, object>();
        foreach (GameObject obj in HelpLibrary.m_characterProps.Values)
        {
            string oname = obj.name;
            // Only one of the first two markers is stripped. "CP_Hat_1 Weapons_VB" becomes "Hat_1
            // Weapons_VB", because the "CP_" test wins. Replace removes every occurrence of the
            // marker, not just a leading one.
            oname = oname.Contains("CP_") ? oname.Replace("CP_", "") : oname.Contains("_1 Weapons_VB") ? oname.Replace("_1 Weapons_VB", "") : oname;
            if (oname.Contains("_0 UnitBases_VB"))
            {
                oname = oname.Replace("_0 UnitBases_VB", "");
            }
            while (csd.ContainsKey(oname))
                oname += "-";
            csd.Add(oname, obj);
        }
        Dictionary<string, object> msd = new Dictionary<string, object>();
        foreach (GameObject obj in HelpLibrary.m_combatMoves.Values)
        {
            string oname = obj.name;
            // Each of these two lines strips at most one marker from its pair. For "Dash_4
            // Moves_VB", this line changes nothing and the next line yields "Dash".
            oname = oname.Contains("_1 Prefabs_VB") ? oname.Replace("_1 Prefabs_VB", "") : oname.Contains("_1 Weapons_VB") ? oname.Replace("_1 Weapons_VB", "") : oname;
            oname = oname.Contains("_4 Moves_VB") ? oname.Replace("_4 Moves_VB", "") : oname.Contains("_0 UnitBases_VB") ? oname.Replace("_0 UnitBases_VB", "") : oname;
            while (msd.ContainsKey(oname))
                oname += "-";
            msd.Add(oname, obj);
        }
        // Picks up items held anywhere in loaded memory. The root GameObject is stored, so table
        // values are whole prefab roots rather than the child carrying the item.
        CharacterItem[] charitems = Resources.FindObjectsOfTypeAll<CharacterItem>();
        foreach (var it in charitems)
        {
            GameObject it_obj = it.transform.root.gameObject;
            // Changes game data: an item whose localized name is empty gets its Unity object name
            // as its entity name.
            if (string.IsNullOrEmpty(Localizer.GetSinglePhrase(it.Entity.Name)))
                it.Entity.Name = it.name;
            // Only weapons, props and special abilities are sorted into tables; other
            // CharacterItem types are skipped.
            if (it is WeaponItem)
            {
                // Roots already registered are skipped so they are not listed twice. Two
                // unregistered items under one root are both added, under "Name" and "Name-".
                if (!HelpLibrary.m_weapons.ContainsValue(it_obj))
                {
                    string oname = it_obj.name;
                    if (oname.Contains("_1 Weapons_VB"))
                    {
                        oname = oname.Replace("_1 Weapons_VB", "");
                    }
                    while (wsd.ContainsKey(oname))
                        oname += "-";
                    wsd.Add(oname, it_obj);
                }
            }
            else if (it is PropItem)
            {
                if (!HelpLibrary.m_characterProps.ContainsValue(it_obj))
                {
                    string oname = it_obj.name;
                    oname = oname.Contains("CP_") ? oname.Replace("CP_", "") : oname.Contains("_1 Weapons_VB") ? oname.Replace("_1 Weapons_VB", "") : oname;
                    if (oname.Contains("_0 UnitBases_VB"))
                    {
                        oname = oname.Replace("_0 UnitBases_VB", "");
                    }
                    while (csd.ContainsKey(oname))
                        oname += "-";
                    csd.Add(oname, it_obj);
                }
            }
            else if (it is SpecialAbility)
            {
                if (!HelpLibrary.m_combatMoves.ContainsValue(it_obj))
                {
                    string oname = it_obj.name;
                    oname = oname.Contains("_1 Prefabs_VB") ? oname.Replace("_1 Prefabs_VB", "") : oname.Contains("_1 Weapons_VB") ? oname.Replace("_1 Weapons_VB", "") : oname;
                    oname = oname.Contains("_4 Moves_VB") ? oname.Replace("_4 Moves_VB", "") : oname.Contains("_0 UnitBases_VB") ? oname.Replace("_0 UnitBases_VB", "") : oname;
                    while (msd.ContainsKey(oname))
                        oname += "-";
                    msd.Add(oname, it_obj);
                }
            }
        }
        // The three tables are added only now because the CharacterItem loop above feeds all of
        // them.
        dicts.Add("weapons", wsd);
        dicts.Add("clothes", csd);
        dicts.Add("moves", msd);

        Dictionary<string, object> psd = new Dictionary<string, object>();
        foreach (GameObject obj in HelpLibrary.m_projectiles.Values)
        {
            string oname = obj.name;
            oname = oname.Contains("_1 Prefabs_VB") ? oname.Replace("_1 Prefabs_VB", "") : oname.Contains("_2 Projectiles_VB") ? oname.Replace("_2 Projectiles_VB", "") : oname;
            if (oname.Contains("_3 Effects_VB"))
            {
                oname = oname.Replace("_3 Effects_VB", "");
            }
            while (psd.ContainsKey(oname))
                oname += "-";
            psd.Add(oname, obj);
        }
        // Unregistered projectiles come from two scans. The Projectile scan checks only
        // HelpLibrary and not psd, so a root carrying both components is added once per scan,
        // under dashed keys.
        ProjectileEntity[] projitems = Resources.FindObjectsOfTypeAll<ProjectileEntity>();
        foreach (var it in projitems)
        {
            GameObject it_obj = it.transform.root.gameObject;
            if (!HelpLibrary.m_projectiles.ContainsValue(it_obj))
            {
                string oname = it_obj.name;
                oname = oname.Contains("_1 Prefabs_VB") ? oname.Replace("_1 Prefabs_VB", "") : oname.Contains("_2 Projectiles_VB") ? oname.Replace("_2 Projectiles_VB", "") : oname;
                if (oname.Contains("_3 Effects_VB"))
                {
                    oname = oname.Replace("_3 Effects_VB", "");
                }
                while (psd.ContainsKey(oname))
                    oname += "-";
                psd.Add(oname, it_obj);
            }
        }
        Projectile[] fprojitems = Resources.FindObjectsOfTypeAll<Projectile>();
        foreach (var it in fprojitems)
        {
            GameObject it_obj = it.transform.root.gameObject;
            if (!HelpLibrary.m_projectiles.ContainsValue(it_obj))
            {
                string oname = it_obj.name;
                oname = oname.Contains("_1 Prefabs_VB") ? oname.Replace("_1 Prefabs_VB", "") : oname.Contains("_2 Projectiles_VB") ? oname.Replace("_2 Projectiles_VB", "") : oname;
                if (oname.Contains("_3 Effects_VB"))
                {
                    oname = oname.Replace("_3 Effects_VB", "");
                }
                while (psd.ContainsKey(oname))
                    oname += "-";
                psd.Add(oname, it_obj);
            }
        }
        dicts.Add("projectiles", psd);

        Dictionary<string, object> esd = new Dictionary<string, object>();
        Explosion[] explitems = Resources.FindObjectsOfTypeAll<Explosion>();
        foreach (var it in explitems)
        {
            GameObject it_obj = it.transform.root.gameObject;
            // Unlike the other scans, this one checks the table itself, so a root with several
            // Explosion components is listed only once.
            if (!esd.ContainsValue(it_obj))
            {
                string oname = it_obj.name;
                // Three chained stages, each stripping at most one marker of its pair, in the
                // order shown.
                oname = oname.Contains("_1 Prefabs_VB") ? oname.Replace("_1 Prefabs_VB", "") : oname.Contains("_1 Weapons_VB") ? oname.Replace("_1 Weapons_VB", "") : oname;
                oname = oname.Contains("_4 Moves_VB") ? oname.Replace("_4 Moves_VB", "") : oname.Contains("_2 Projectiles_VB") ? oname.Replace("_2 Projectiles_VB", "") : oname;
                oname = oname.Contains("_3 Effects_VB") ? oname.Replace("_3 Effects_VB", "") : oname.Contains("_0 UnitBases_VB") ? oname.Replace("_0 UnitBases_VB", "") : oname;
                while (esd.ContainsKey(oname))
                    oname += "-";
                esd.Add(oname, it_obj);
            }
        }
        dicts.Add("explosions", esd);

        Dictionary<string, object> eesd = new Dictionary<string, object>();
        UnitEffectBase[] uitems = Resources.FindObjectsOfTypeAll<UnitEffectBase>();
        foreach (var it in uitems)
        {
            // Effects keep their raw object names. A root with several UnitEffectBase components
            // is added once per component.
            GameObject it_obj = it.transform.root.gameObject;
            {
                string oname = it_obj.name;
                while (eesd.ContainsKey(oname))
                    oname += "-";
                eesd.Add(oname, it_obj);
            }
        }
        dicts.Add("effects", eesd);

        Dictionary<string, object> bsd = new Dictionary<string, object>();
        foreach (var obj in HelpLibrary.m_unitBases.Values)
        {
            string oname = obj.name;
            oname = oname.Contains("_1 Prefabs_VB") ? oname.Replace("_1 Prefabs_VB", "") : oname.Contains("_0 UnitBases_VB") ? oname.Replace("_0 UnitBases_VB", "") : oname;
            while (bsd.ContainsKey(oname))
                oname += "-";
            bsd.Add(oname, obj);
        }
        // Adds unit roots found in memory that are not among the registered unit bases.
        Unit[] units = Resources.FindObjectsOfTypeAll<Unit>();
        foreach (var un in units)
        {
            GameObject it_obj = un.transform.root.gameObject;
            if (!HelpLibrary.m_unitBases.ContainsValue(it_obj))
            {
                string oname = it_obj.name;
                oname = oname.Contains("_1 Prefabs_VB") ? oname.Replace("_1 Prefabs_VB", "") : oname.Contains("_0 UnitBases_VB") ? oname.Replace("_0 UnitBases_VB", "") : oname;
                while (bsd.ContainsKey(oname))
                    oname += "-";
                bsd.Add(oname, it_obj);
            }
        }
        dicts.Add("bases", bsd);

        Dictionary<string, object> usd = new Dictionary<string, object>();
        // Reads the current language from a private static field through reflection; it is
        // reapplied after the blueprint loop below. If the field is absent, GetField returns null
        // and this line throws.
        Localizer.Language lang = (Localizer.Language)typeof(Localizer).GetField("m_locale", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
        UnitBlueprint[] prints = Resources.FindObjectsOfTypeAll<UnitBlueprint>();
        foreach (var obj in prints)
        {
            // Blueprints are keyed by their Name property, not by the Unity object name.
            string oname = obj.Name;
            while (usd.ContainsKey(oname))
                oname += "-";
            usd.Add(oname, obj);
            // Blueprints not yet registered get their entity name set, are added to HelpLibrary
            // under their GUID, and are registered with the content database as user blueprints.
            if (!HelpLibrary.m_unitBlueprints.ContainsValue(obj))
            {
                obj.Entity.Name = obj.Name;
                var bps = HelpLibrary.m_unitBlueprints;
                bps.Add(obj.Entity.GUID, obj);
                // The updated collection is written back to HelpLibrary explicitly.
                HelpLibrary.m_unitBlueprints = bps;
                ContentDatabase.Instance().AddUserUnitBlueprint(obj);
            }
        }
        Localizer.SetLanguage(lang);
        dicts.Add("blueprints", usd);

        Dictionary<string, object> fsd = new Dictionary<string, object>();
        Faction[] facs = Resources.FindObjectsOfTypeAll<Faction>();
        foreach (var fac in facs)
        {
            string oname = fac.name;
            while (fsd.ContainsKey(oname))
                oname += "-";
            fsd.Add(oname, fac);
        }
        dicts.Add("factions", fsd);

        Dictionary<string, object> matsd = new Dictionary<string, object>();
        // Every loaded material and sprite is listed, keyed by object name alone.
        Material[] mats = Resources.FindObjectsOfTypeAll<Material>();
        foreach (var mat in mats)
        {
            string oname = mat.name;
            while (matsd.ContainsKey(oname))
                oname += "-";
            matsd.Add(oname, mat);
        }
        dicts.Add("materials", matsd);

        Dictionary<string, object> ssd = new Dictionary<string, object>();
        Sprite[] sprems = Resources.FindObjectsOfTypeAll<Sprite>();
        foreach (var s in sprems)
        {
            string oname = s.name;
            while (ssd.ContainsKey(oname))
                oname += "-";
            ssd.Add(oname, s);
        }
        dicts.Add("sprites", ssd);

        Dictionary<string, object> campsd = new Dictionary<string, object>();
        TABSCampaignAsset[] camps = Resources.FindObjectsOfTypeAll<TABSCampaignAsset>();
        foreach (var s in camps)
        {
            // Campaigns, campaign levels and maps are keyed by their entity names.
            string oname = s.Entity.Name;
            while (campsd.ContainsKey(oname))
                oname += "-";
            campsd.Add(oname, s);
        }
        dicts.Add("campaigns", campsd);

        Dictionary<string, object> c2sd = new Dictionary<string, object>();
        TABSCampaignLevelAsset[] camps2 = Resources.FindObjectsOfTypeAll<TABSCampaignLevelAsset>();
        foreach (var s in camps2)
        {
            string oname = s.Entity.Name;
            while (c2sd.ContainsKey(oname))
                oname += "-";
            c2sd.Add(oname, s);
        }
        dicts.Add("campaignlevels", c2sd);

        Dictionary<string, object> masd = new Dictionary<string, object>();
        MapAsset[] maps = Resources.FindObjectsOfTypeAll<MapAsset>();
        foreach (var s in maps)
        {
            string oname = s.Entity.Name;
            while (masd.ContainsKey(oname))
                oname += "-";
            masd.Add(oname, s);
        }
        dicts.Add("maps", masd);

        Dictionary<string, object> ddsd = new Dictionary<string, object>();
        DamageOverTimeEffect[] dams = Resources.FindObjectsOfTypeAll<DamageOverTimeEffect>();
        foreach (var s in dams)
        {
            string oname = s.name;
            while (ddsd.ContainsKey(oname))
                oname += "-";
            ddsd.Add(oname, s);
        }
        dicts.Add("damageovertimeeffects", ddsd);
    }
    /// <summary>
    /// Exposes the live static table, so callers see and can change the same data these methods
    /// use.
    /// </summary>
    public static Dictionary<string, Dictionary<string, object>> SDic
    {
        get { return dicts; }
    }
    /// <summary>
    /// Shared by every caller through the static accessors. It stays empty until GetInstance has
    /// run GenDicts.
    /// </summary>
    private static Dictionary<string, Dictionary<string, object>> dicts = new Dictionary<string, Dictionary<string, object>>();
}

/// <summary>
/// Runs two independent channels from one position and rotation: one instantiates every prefab in
/// objectsToSpawn, the other spawns every blueprint in unitsToSpawn. Each channel has its own
/// trigger, start delay, cooldown and burst limit.
/// </summary>
public class USpawner : MonoBehaviour
{
    public GameObject[] objectsToSpawn;
    public UnitBlueprint[] unitsToSpawn;
    private ProjectileHit projectileHit;
    private TeamHolder teamHolder;
    /// <summary>
    /// Seconds between bursts. The counter must strictly exceed this value before a burst fires.
    /// </summary>
    public float UnitCooldown = 1f;
    public float ObjectCooldown = 1f;
    private float u_counter;
    private float o_counter;
    /// <summary>
    /// Chooses which done state of the ProjectileHit lets the object channel's timers run.
    /// </summary>
    public TriggerType u_triggerType = TriggerType.All;
    public TriggerType o_triggerType = TriggerType.All;
    /// <summary>
    /// Limits the number of bursts, not objects. Each burst spawns every array entry, so 1000
    /// bursts of 3 prefabs make 3000 objects.
    /// </summary>
    public int u_numOfObjects = 1000;
    public int o_numOfObjects = 1000;
    private int u_iterations;
    private int o_iterations;
    /// <summary>
    /// Seconds of matching trigger state to accumulate before the cooldown counter starts running.
    /// </summary>
    public float u_startDelay;
    public float o_startDelay;
    private float u_startDelayCounter;
    private float o_startDelayCounter;
    /// <summary>
    /// Counters are advanced first, then each channel fires at most one burst per frame.
    /// </summary>
    void Update()
    {
        UpdateCounters();
        if (o_counter > ObjectCooldown)
        {
            if (objectsToSpawn != null && objectsToSpawn.Length > 0)
            {
                if (o_iterations < o_numOfObjects)
                {
                    // Resetting to zero drops any overshoot. At 60 frames per second with a
                    // 1-second cooldown, bursts land about 61 frames apart.
                    o_counter = 0;
                    o_iterations++;
                    for (int i = 0; i < objectsToSpawn.Length; i++)
                        Instantiate(objectsToSpawn[i], transform.position, transform.rotation);
                }
            }
        }
        if (u_counter > UnitCooldown)
        {
            if (unitsToSpawn != null && unitsToSpawn.Length > 0)
            {
                if (u_iterations < u_numOfObjects)
                {
                    u_counter = 0;
                    u_iterations++;
                    // Units spawn on the team read from TeamHolder at spawn time.
                    for (int j = 0; j < unitsToSpawn.Length; j++)
                        unitsToSpawn[j].Spawn(transform.position, transform.rotation, teamHolder.team, 1f);
                }
            }
        }
    }
    /// <summary>
    /// Needs a ProjectileHit on this object or a child, and a TeamHolder on this object. Without
    /// both, only this component is removed and the GameObject stays.
    /// </summary>
    private void Start()
    {
        var proj = this.GetComponentInChildren<ProjectileHit>();
        var team = this.GetComponent<TeamHolder>();
        if (proj && team)
        {
            projectileHit = proj;
            teamHolder = team;
        }
        else
        {
            Debug.Log("[UModLoader] USpawner couldn't find required components, destroying...");
            Destroy(this);
        }
    }
    /// <summary>
    /// A delay counter grows only while its trigger condition holds. A cooldown counter grows only
    /// while the condition holds and the delay has been passed. Neither delay counter is ever
    /// reset, so once passed it stays passed, and when the condition stops holding the counters
    /// pause rather than reset.
    /// </summary>
    private void UpdateCounters()
    {
        if ((o_triggerType == TriggerType.Moving && !projectileHit.done)
            || (o_triggerType == TriggerType.Still && projectileHit.done)
            || (o_triggerType == TriggerType.All))
        {
            o_startDelayCounter += Time.deltaTime;
        }
        if ((u_triggerType == TriggerType.Moving && !projectileHit.done)
            || (u_triggerType == TriggerType.Still && projectileHit.done)
            || (u_triggerType == TriggerType.All))
        {
            u_startDelayCounter += Time.deltaTime;
        }
        if ((o_triggerType == TriggerType.Moving && !projectileHit.done && o_startDelayCounter > o_startDelay)
            || (o_triggerType == TriggerType.Still && projectileHit.done && o_startDelayCounter > o_startDelay)
            || (o_triggerType == TriggerType.All && o_startDelayCounter > o_startDelay))
        {
            o_counter += Time.deltaTime;
        }
        if ((u_triggerType == TriggerType.Moving && !projectileHit.done && u_startDelayCounter > u_startDelay)
            || (u_triggerType == TriggerType.Still && projectileHit.done && u_startDelayCounter > u_startDelay)
            || (u_triggerType == TriggerType.All && u_startDelayCounter > u_startDelay))
        {
            u_counter += Time.deltaTime;
        }
    }
    /// <summary>
    /// Still runs while the ProjectileHit is done, Moving while it is not, and All regardless of
    /// it.
    /// </summary>
    public enum TriggerType
    {
        Still,
        Moving,
        All
    }
}


/// <summary>
/// Gives a RangeWeapon on the same object a magazine. While ammoMax is above zero, each shot costs
/// one round, and the shot that empties the magazine makes the next gap the reload time.
/// </summary>
public class AmmoSystem : MonoBehaviour
{
    private RangeWeapon range;

    /// <summary>
    /// Zero or less disables the whole system, leaving the weapon's own cooldown untouched.
    /// </summary>
    public int ammoMax; // Ammo count
    /// <summary>
    /// With ammoMax 3 and ammoCount 3, shots one and two leave ammoCooldown as the next gap, and
    /// shot three reaches zero, sets the reload time and refills to 3. A starting count of 0
    /// reloads on the first shot.
    /// </summary>
    public int ammoCount;
    public float ammoCooldown; // Shoot cooldown
    public float ammoReloadtime;

    public UnityEngine.Events.UnityEvent reloadEvent;

    /// <summary>
    /// Left empty, no reload sound is played.
    /// </summary>
    public string soundRefReload = "";
    void Start()
    {
        range = GetComponent<RangeWeapon>();
        // Sets the per-shot cooldown before any shot, so the first gaps already use ammoCooldown.
        if (ammoMax > 0)
            range.internalCooldown = ammoCooldown;
        range.AddShootAction(() =>
        {
            if (ammoMax > 0)
            {
                ammoCount--;
                if (ammoCount <= 0)
                {
                    range.internalCooldown = ammoReloadtime;
                    // The magazine refills the moment it empties. The wait comes only from the
                    // cooldown set just above.
                    ammoCount = ammoMax;

                    // The sound coroutine starts before reloadEvent is invoked, and both happen in
                    // the same frame as the emptying shot.
                    StartCoroutine(PlayReload());
                    reloadEvent.Invoke();
                }
                else
                    range.internalCooldown = ammoCooldown;
            }
        });
    }
    /// <summary>
    /// Waits until the weapon's soundDelay is reached, advancing each frame by deltaTime times
    /// attackSpeedM. With soundDelay 0.5 and attackSpeedM 2 this takes about 0.25 seconds. It then
    /// plays the reload sound at the object's current position if a SoundPlayer service is found.
    /// </summary>
    IEnumerator PlayReload()
    {
        // Logs a fixed message on every reload.
        Debug.Log("Cringed");
        float soundProgress = 0f;
        while (soundProgress < range.soundDelay)
        {
            soundProgress += Time.deltaTime * range.attackSpeedM;
            yield return null;
        }
        if (soundRefReload != "")
        {
            SoundPlayer soundPlayer = ServiceLocator.GetService<SoundPlayer>();
            if (soundPlayer)
            {
                soundPlayer.PlaySoundEffect(soundRefReload, 1f, transform.position, SoundEffectVariations.MaterialType.Metal, null, 1f);
            }
        }
    }
}

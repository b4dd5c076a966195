// Stand-in for the game's (Totally Accurate Battle Simulator) content database and services: DM.ContentDatabase,
// LandfallContentDatabase, AssetLoader, LandfallUnitDatabase, database entities and ids, factions, campaigns,
// maps, the colour palette, unit personality, Localizer, sound bank, ServiceLocator and its services.
// Private fields are declared on exactly the class whose name the project reads them by.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using Landfall.TABS.Workshop;
using UnityEngine;

namespace DM
{
    public class ContentDatabase
    {
        internal static ContentDatabase instance;
        private LandfallContentDatabase m_landfallContentDatabase;
        private AssetLoader m_assetLoader;
        private List<UnitBlueprint> m_userUnitBlueprints = new List<UnitBlueprint>();

        internal ContentDatabase(LandfallContentDatabase content, AssetLoader loader) { m_landfallContentDatabase = content; m_assetLoader = loader; }

        public static ContentDatabase Instance() => instance;
        public LandfallContentDatabase LandfallContentDatabase => m_landfallContentDatabase;
        public AssetLoader AssetLoader => m_assetLoader;

        public void AddUserUnitBlueprint(UnitBlueprint unit)
        {
            m_userUnitBlueprints.Add(unit);
        }
    }

    public class LandfallContentDatabase
    {
        // The game builds its lookups from the unit database's content.
        internal LandfallContentDatabase(LandfallUnitDatabase db)
        {
            foreach (var w in db.Weapons) m_weapons[w.GetComponent<WeaponItem>().Entity.GUID] = w;
            foreach (var p in db.Projectiles) m_projectiles[p.GetComponent<ProjectileEntity>().Entity.GUID] = p;
            foreach (var m in db.CombatMoves) m_combatMoves[m.GetComponent<SpecialAbility>().Entity.GUID] = m;
            foreach (var c in db.CharacterProps) m_characterProps[c.GetComponent<PropItem>().Entity.GUID] = c;
            foreach (var b in db.UnitBases) m_unitBases[b.GetComponent<Unit>().Entity.GUID] = b;
            foreach (var u in db.Units) m_unitBlueprints[u.Entity.GUID] = u;
            foreach (var f in db.Factions) { m_factions[f.Entity.GUID] = f; m_defaultHotbarFactionIds.Add(f.Entity.GUID); }
            foreach (var c in db.Campaigns) m_campaigns[c.Entity.GUID] = c;
            foreach (var l in db.CampaignLevels) m_campaignLevels[l.Entity.GUID] = l;
            m_orderedMapAssets = db.Maps.ToArray();
            for (int i = 0; i < m_orderedMapAssets.Length; i++) m_mapAssetIndexLookup[m_orderedMapAssets[i].Entity.GUID] = i;
            m_mainMenuScenes.Add(0);
        }

        private Dictionary<DatabaseID, GameObject> m_weapons = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, GameObject> m_projectiles = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, GameObject> m_combatMoves = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, GameObject> m_characterProps = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, GameObject> m_unitBases = new Dictionary<DatabaseID, GameObject>();
        private MapAsset[] m_orderedMapAssets = new MapAsset[0];
        private Dictionary<DatabaseID, int> m_mapAssetIndexLookup = new Dictionary<DatabaseID, int>();
        private Dictionary<DatabaseID, TABSCampaignLevelAsset> m_campaignLevels = new Dictionary<DatabaseID, TABSCampaignLevelAsset>();
        private Dictionary<DatabaseID, TABSCampaignAsset> m_campaigns = new Dictionary<DatabaseID, TABSCampaignAsset>();
        private Dictionary<DatabaseID, Faction> m_factions = new Dictionary<DatabaseID, Faction>();
        private Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints = new Dictionary<DatabaseID, UnitBlueprint>();
        private Dictionary<DatabaseID, TurningData> m_turningDatas = new Dictionary<DatabaseID, TurningData>();
        private List<DatabaseID> m_defaultHotbarFactionIds = new List<DatabaseID>();
        private List<DatabaseID> m_factionIconIds = new List<DatabaseID>();
        private List<int> m_mainMenuScenes = new List<int>();
        private Dictionary<DatabaseID, VoiceBundle> m_voiceBundles = new Dictionary<DatabaseID, VoiceBundle>();
    }

    public class AssetLoader
    {
        private Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = new Dictionary<DatabaseID, UnityEngine.Object>();
    }
}

namespace Landfall.TABS.Workshop
{
    public enum WorkshopContentType { None, Unit, Faction, Campaign, CampaignLevel, Layout, Map }

    public class TABSCampaignAsset : ScriptableObject, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.Campaign);
        public DatabaseEntity Entity => m_entity;
    }

    public class TABSCampaignLevelAsset : ScriptableObject, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.CampaignLevel);
        public DatabaseEntity Entity => m_entity;
    }

    public class CustomContentLoaderModIO
    {
        public void QuickRefresh(WorkshopContentType contentType, Action onDone)
        {
            Debug.Log("[TABS] CustomContentLoaderModIO.QuickRefresh(" + contentType + "): content refreshed");
            onDone?.Invoke();
        }
    }
}

namespace Landfall.TABS.Weapon
{
    public class WeaponData : ScriptableObject { public object Owner; }
}

namespace Landfall.TABS
{
    [Serializable]
    public struct DatabaseID : IEquatable<DatabaseID>
    {
        private static int next = 100000;
        public int m_ID;
        public DatabaseID(int id) { m_ID = id; }
        public static DatabaseID NewID() => new DatabaseID(Interlocked.Increment(ref next));
        public bool Equals(DatabaseID other) => m_ID == other.m_ID;
        public override bool Equals(object obj) => obj is DatabaseID other && Equals(other);
        public override int GetHashCode() => m_ID;
        public override string ToString() => m_ID.ToString();
    }

    [Serializable]
    public class DatabaseEntity
    {
        [SerializeField] private DatabaseID m_guid;
        [SerializeField] private string m_name = "";
        [SerializeField] private Sprite m_spriteIcon;

        private DatabaseEntity() { }
        public DatabaseEntity(WorkshopContentType contentType) { }

        public DatabaseID GUID { get => m_guid; set => m_guid = value; }
        public string Name { get => m_name; set => m_name = value; }
        public Sprite SpriteIcon { get => m_spriteIcon; set => m_spriteIcon = value; }
        public void GenerateNewID() => m_guid = DatabaseID.NewID();
    }

    public interface IDatabaseEntity { DatabaseEntity Entity { get; } }

    public class LandfallUnitDatabase : ScriptableObject
    {
        internal static LandfallUnitDatabase current;
        public List<UnitBlueprint> Units;
        public List<Faction> Factions;
        public List<FactionIcon> FactionIcons;
        public List<GameObject> CharacterProps;
        public List<GameObject> CombatMoves;
        public List<GameObject> Projectiles;
        public List<GameObject> UnitBases;
        public List<GameObject> Weapons;
        public List<MapAsset> Maps;
        public List<TABSCampaignAsset> Campaigns;
        public List<TABSCampaignLevelAsset> CampaignLevels;
        public List<TurningData> TurningDatas;
        public List<VoiceBundle> VoiceBundles;
        public ColorPalette colorPalette;

        public static LandfallUnitDatabase GetDatabase() => current;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeDatabase() => Debug.Log("[TABS] Unit database initialised: " + Units.Count + " units, " + Factions.Count + " factions");
    }

    public class Faction : ScriptableObject, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity;
        [SerializeField] private UnitBlueprint[] m_units;
        public DatabaseEntity Entity => m_entity;
        public UnitBlueprint[] Units { get => m_units; set => m_units = value; }
        public void Init() { if (m_entity == null) m_entity = new DatabaseEntity(WorkshopContentType.Faction); }
    }

    public class FactionIcon : ScriptableObject { }
    public class TurningData : ScriptableObject { }
    public class VoiceBundle : ScriptableObject { }

    public class MapAsset : ScriptableObject, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.Map);
        public DatabaseEntity Entity => m_entity;
    }

    public class ColorPalette : ScriptableObject { public List<EquipmentColor> Colors; }

    [Serializable]
    public class EquipmentColor
    {
        public string name = "";
        public int UploadNumber;
        public override string ToString() => name;
    }

    [Serializable]
    public class EnemyTechLevel { public float value; }

    [Serializable]
    public class UnitPersonality
    {
        public EnemyTechLevel enemyTechLevel = new EnemyTechLevel();

        // The game's own choice: the palette's first colour.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EquipmentColor GetColors() => LandfallUnitDatabase.GetDatabase().colorPalette.Colors[0];
    }

    public class Campaign
    {
        public static Campaign current;
        public CampaignSettings settings = new CampaignSettings();
    }

    public class CampaignSettings { public bool allowClothing; }

    public static class Localizer
    {
        public enum Language { English }

        private static Dictionary<Language, Dictionary<string, string>> m_localization =
            Enum.GetValues(typeof(Language)).Cast<Language>().ToDictionary(l => l, l => new Dictionary<string, string>());

        static Localizer()
        {
            m_localization[Language.English]["WEAPON_CLUB"] = "Club";
        }
        private static Language m_locale = Language.English;

        public static string GetSinglePhrase(string key) => key != null && m_localization[m_locale].TryGetValue(key, out var phrase) ? phrase : "";
        public static void SetLanguage(Language language) => m_locale = language;
    }

    public class SoundBank : ScriptableObject { public SoundBankCategory[] Categories; }

    [Serializable]
    public class SoundBankCategory
    {
        public string categoryName = "";
        public SoundEffectInstance[] soundEffects;
    }

    [Serializable]
    public class SoundEffectInstance { public string soundRef = ""; }

    public class SoundEffectVariations
    {
        public enum MaterialType { Metal }
    }

    public class SoundPlayer : MonoBehaviour
    {
        /// <summary>
        /// In this stub the call only writes a log line with its arguments, and no clip is looked
        /// up or played; the game's sound player plays the effect.
        /// </summary>
        public void PlaySoundEffect(string soundRef, float volume, Vector3 position, SoundEffectVariations.MaterialType material, Transform followTransform, float pitch) =>
            Debug.Log("[TABS] SoundPlayer plays '" + soundRef + "' at " + position + " (volume " + volume + ", pitch " + pitch + ", " + material + ")");
    }

    public interface ISaveLoaderService { }

    public class SaveLoaderService : ISaveLoaderService { }

    public class ServiceLocator : MonoBehaviour
    {
        [NonSerialized] private readonly List<object> m_services = new List<object>();
        internal void Register(object service) => m_services.Add(service);

        public static T GetService<T>() where T : class
        {
            var locator = FindObjectOfType<ServiceLocator>();
            return locator ? locator.m_services.OfType<T>().FirstOrDefault() : null;
        }
    }
}

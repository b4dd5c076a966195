// Stand-in for the game's (Totally Accurate Battle Simulator) start: a small base content (one or two of each
// kind, named with the game's suffixes), the content databases, the scenes "MainMenu" and
// "UnitCreator_GamepadUI", and the game manager that on its first frame initialises the unit database,
// puts up the ServiceLocator with its services and loads the main menu.
using System;
using System.Linq;
using DM;
using HighlightingSystem;
using Landfall.TABS.UnitEditor;
using Landfall.TABS.Workshop;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Landfall.TABS
{
    public static class TABSGame
    {
        public static void Boot()
        {
            var icon = Sprite.Create(new Texture2D(64, 64) { name = "Icon_Tribal" }, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
            icon.name = "Icon_Tribal";
            Shader standard = Shader.Find("Standard");
            new Material(standard) { name = "M_Team_Blue" };
            new Material(standard) { name = "M_Team_Red" };

            GameObject arrow = Prefab("Arrow_2 Projectiles_VB", typeof(ProjectileEntity), typeof(Projectile), typeof(ProjectileHit));
            Entity(arrow.GetComponent<ProjectileEntity>(), "PROJECTILE_ARROW", 2001);
            arrow.GetComponent<Projectile>().PrefabId = 77;
            Prefab("Explosion_3 Effects_VB", typeof(Explosion));
            Prefab("Poison", typeof(DamageOverTimeEffect));

            GameObject club = Prefab("Club_1 Weapons_VB", typeof(WeaponItem), typeof(MeleeWeapon), typeof(CollisionWeapon));
            Entity(club.GetComponent<WeaponItem>(), "WEAPON_CLUB", 1001);
            GameObject bow = Prefab("Bow_1 Weapons_VB", typeof(WeaponItem), typeof(RangeWeapon));
            Entity(bow.GetComponent<WeaponItem>(), "WEAPON_BOW", 1002);
            bow.GetComponent<RangeWeapon>().ObjectToSpawn = arrow;

            GameObject helmet = Prefab("CP_Tribal_Helmet", typeof(PropItem));
            Entity(helmet.GetComponent<PropItem>(), "PROP_TRIBAL_HELMET", 3001);
            Child(helmet, "Mesh", typeof(Renderer), typeof(TeamColor));
            GameObject dodge = Prefab("Dodge_4 Moves_VB", typeof(SpecialAbility));
            Entity(dodge.GetComponent<SpecialAbility>(), "MOVE_DODGE", 4001);

            GameObject humanoid = Prefab("Humanoid_0 UnitBases_VB", typeof(Unit), typeof(Highlighter));
            Entity(humanoid.GetComponent<Unit>(), "BASE_HUMANOID", 5001);
            GameObject head = Child(humanoid, "Head", typeof(Renderer));
            Child(head, "Eye_L", typeof(GooglyEye));
            Child(head, "Eye_R", typeof(GooglyEye));

            var blueprint = Asset<UnitBlueprint>("UNIT_TRIBAL_CLUB");
            Entity(blueprint, "UNIT_TRIBAL_CLUB", 6001);
            blueprint.Entity.SpriteIcon = icon;
            blueprint.UnitBase = humanoid;
            blueprint.RightWeapon = club;
            blueprint.m_props = new[] { helmet };
            blueprint.objectsToSpawnAsChildren = new[] { dodge };
            blueprint.fistRef = "Fist/Punch";
            blueprint.DeathRef = "Death/Tribal";
            blueprint.VocalRef = "Vocal/Tribal";

            var faction = Asset<Faction>("Tribal");
            Entity(faction, "FACTION_TRIBAL", 7001);
            faction.Units = new[] { blueprint };
            faction.Entity.SpriteIcon = icon;

            var db = Asset<LandfallUnitDatabase>("LandfallUnitDatabase");
            db.Units.Add(blueprint);
            db.Factions.Add(faction);
            db.FactionIcons.Add(Asset<FactionIcon>("FactionIcon_Tribal"));
            db.CharacterProps.Add(helmet);
            db.CombatMoves.Add(dodge);
            db.Projectiles.Add(arrow);
            db.UnitBases.Add(humanoid);
            db.Weapons.AddRange(new[] { club, bow });
            db.Maps.Add(Entity(Asset<MapAsset>("Map_Farmer"), "MAP_SIMULATION_FARMER", 9001));
            db.Campaigns.Add(Entity(Asset<TABSCampaignAsset>("Campaign_Tribal"), "CAMPAIGN_TRIBAL", 8001));
            db.CampaignLevels.Add(Entity(Asset<TABSCampaignLevelAsset>("Level_Tribal_01"), "LEVEL_TRIBAL_01", 8101));
            db.TurningDatas.Add(Asset<TurningData>("TurningData_Default"));
            db.VoiceBundles.Add(Asset<VoiceBundle>("VoiceBundle_Tribal"));
            db.colorPalette = Asset<ColorPalette>("ColorPalette");
            foreach (var (name, upload) in new[] { ("Grey", 0), ("Green", 0), ("Gold", 1), ("Crimson", 2) })
                db.colorPalette.Colors.Add(new EquipmentColor { name = name, UploadNumber = upload });
            LandfallUnitDatabase.current = db;
            ContentDatabase.instance = new ContentDatabase(new LandfallContentDatabase(db), new AssetLoader());

            var bank = Asset<SoundBank>("CombatSoundBank");
            bank.Categories = new[] { new SoundBankCategory { categoryName = "Bow", soundEffects = new[] { new SoundEffectInstance { soundRef = "Bow/Shoot" }, new SoundEffectInstance { soundRef = "Bow/Reload" } } } };

            SceneManager.sceneBuilders["MainMenu"] = BuildMainMenu;
            SceneManager.sceneBuilders["UnitCreator_GamepadUI"] = BuildUnitCreator;
            var manager = new GameObject("GameManager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            manager.AddComponent<GameManager>();
            Debug.Log("[TABS] Content loaded");
        }

        private static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name).MarkAsset();
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent.transform);
            return go;
        }

        private static T Asset<T>(string name) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        private static T Entity<T>(T item, string name, int id) where T : IDatabaseEntity
        {
            (item as Faction)?.Init();
            item.Entity.Name = name;
            item.Entity.GUID = new DatabaseID(id);
            return item;
        }

        private static void BuildMainMenu()
        {
            new GameObject("Main Camera").AddComponent<Camera>();
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            GameObject buttons = Child(Child(canvas, "Panel", typeof(RectTransform)), "Buttons", typeof(RectTransform));
            foreach (string label in new[] { "Play", "Quit" })
            {
                GameObject button = Child(buttons, label, typeof(RectTransform), typeof(Button));
                GameObject text = Child(button, "Text", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(LocalizeText));
                text.GetComponent<TextMeshProUGUI>().text = label;
                text.GetComponent<LocalizeText>().LocaleID = "MAINMENU_" + label.ToUpperInvariant();
                button.GetComponent<Button>().onClick.AddListener(() => Debug.Log("[TABS] " + label + " pressed"));
            }
        }

        private static void BuildUnitCreator()
        {
            var manager = new GameObject("UnitEditor").AddComponent<UnitEditorManager>();
            manager.UnitBases = LandfallUnitDatabase.GetDatabase().UnitBases.Select(b => new UnitEditorManager.UnitBaseWrapper
            {
                BaseDisplayName = b.name, UnitBaseBlueprint = LandfallUnitDatabase.GetDatabase().Units.FirstOrDefault(u => u.UnitBase == b)
            }).ToArray();
        }
    }

    internal class GameManager : MonoBehaviour
    {
        private void Start()
        {
            LandfallUnitDatabase.GetDatabase().InitializeDatabase();
            var services = new GameObject("ServiceLocator");
            DontDestroyOnLoad(services);
            var locator = services.AddComponent<ServiceLocator>();
            locator.Register(services.AddComponent<SoundPlayer>());
            locator.Register(new CustomContentLoaderModIO());
            SceneManager.LoadScene("MainMenu");
        }

        // The save files are read once the menu is up.
        private void Update()
        {
            if (ServiceLocator.GetService<ISaveLoaderService>() != null) return;
            FindObjectOfType<ServiceLocator>().Register(new SaveLoaderService());
            Debug.Log("[TABS] Saves loaded");
        }
    }
}

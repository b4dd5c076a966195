/*
 * Static helpers for a Totally Accurate Battle Simulator mod: extension methods that set stats on
 * unit blueprints, weapons, projectiles and effects, plus reflection accessors for private
 * collections of the game's content database. The edit methods find the first matching component
 * anywhere under a prefab and overwrite its fields, returning quietly when that component is
 * absent. The database properties resolve the current ContentDatabase instance on every access,
 * then read or write one private field through reflection. A caller can mutate a returned
 * dictionary or list in place, or build a new one and assign it back through the setter. The
 * public static lists at the top are shared, initially empty collections for other code to fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using Landfall.TABS.AI.Components.Modifiers;
using Landfall.TABS.Workshop;
using TMPro;
using UnityEngine;

namespace QuasaVex
{
    public static class HelpLibrary
    {
        /// <summary>
        /// Shared registries, one per content kind; nothing in this class adds to or reads from
        /// them.
        /// </summary>
        public static List<UnitBlueprint> Units = new List<UnitBlueprint>(); 
        public static List<Faction> Factions = new List<Faction>();
        public static List<GameObject> UnitBases = new List<GameObject>();
        public static List<GameObject> CombatMoves = new List<GameObject>();
        public static List<GameObject> CharacterProps = new List<GameObject>();
        public static List<GameObject> Weapons = new List<GameObject>();
        public static List<GameObject> Projectiles = new List<GameObject>();
        public static List<TurningData> TurningDatas = new List<TurningData>();
        public static List<MapAsset> Maps = new List<MapAsset>();
        public static List<TABSCampaignAsset> Campaigns = new List<TABSCampaignAsset>();
        public static List<TABSCampaignLevelAsset> CampaignLevels = new List<TABSCampaignLevelAsset>();
        public static List<VoiceBundle> VoiceBundles = new List<VoiceBundle>();
        public static List<FactionIcon> FactionIcons = new List<FactionIcon>();
        public static List<EquipmentColor> EquipmentColors = new List<EquipmentColor>();

        public static class Settings
        {
            /// <summary>
            /// Nullable, so it has three states; null leaves the choice unset, distinct from true
            /// or false.
            /// </summary>
            public static bool? AllowEquipments = null;
        }

        public static class ModList
        {
            /// <summary>
            /// Shared list of strings for other code to read and fill; this class never touches it.
            /// </summary>
            public static List<string> OtherModAssetsData = new List<string>();
        }

        /// <summary>
        /// Picks which single movement component Init installs on a unit.
        /// </summary>
        public enum MoveType
        {
            Melee, Range, NeverStop
        }

        /// <summary>
        /// Writes the blueprint's "Riders" field through the reflective SetField from OtherLibrary;
        /// if no such field is found, nothing changes.
        /// </summary>
        public static void SetRiders(this UnitBlueprint unit, UnitBlueprint[] units) => unit.SetField("Riders", units);

        // GameObj
        public static void EditLocal(this GameObject gameObject, Vector3 localScale, Vector3 localPostion, Vector3 localRotation)
        {
            // All three values are local, so they are relative to the parent transform; the
            // rotation is given as Euler degrees.
            gameObject.transform.localScale = localScale;
            gameObject.transform.localPosition = localPostion;
            gameObject.transform.localRotation = Quaternion.Euler(localRotation);
        }

        // Unit Weapon
        public static void EditMeleeWeapon(this GameObject gameObject, float force, float cd)
        {
            // Every weapon editor uses this guard: if no matching component exists in the object
            // or its children, the prefab is left untouched.
            if (!gameObject.GetComponentInChildren<MeleeWeapon>()) return;
            var weapon = gameObject.GetComponentInChildren<MeleeWeapon>();
            // One cd value drives the attack-speed multiplier, the cooldown and the current
            // counter, so the first swing also waits the full cooldown.
            weapon.attackSpeedM = cd;
            // Unlike the other values, force scales the existing curve force; for example, force 2
            // on a curve force of 300 gives 600.
            weapon.curveForce *= force;
            weapon.internalCooldown = cd;
            weapon.internalCounter = cd;
        }
        public static void EditCollsionWeapon(this GameObject gameObject, float damage, float force, float cd)
        {
            if (!gameObject.GetComponentInChildren<CollisionWeapon>()) return;
            var weapon = gameObject.GetComponentInChildren<CollisionWeapon>();
            // All three values replace the existing ones, so passing the prefab's current value is
            // how to keep it.
            weapon.cooldown = cd;
            weapon.damage = damage;
            weapon.onImpactForce = force;
        }
        public static void EditRangeWeapon(this GameObject gameObject, float damage, float force, float cd, int numtospawn, float spread)
        {
            if (!gameObject.GetComponentInChildren<RangeWeapon>()) return;
            var weapon = gameObject.GetComponentInChildren<RangeWeapon>();
            // As in EditMeleeWeapon, cd sets both the multiplier and the cooldown, and force
            // replaces the existing value rather than scaling it.
            weapon.attackSpeedM = cd;
            weapon.force = force;
            weapon.internalCooldown = cd;
            weapon.internalCounter = cd;
            // numtospawn sets how many objects each shot spawns, and spread sets how far they
            // scatter.
            weapon.numberOfObjects = numtospawn;
            weapon.spread = spread;
        }

        // Unit

        public static void Init(this UnitBlueprint unit, float hp, float weight, float movespeed, float attckspeed, float size, string name, MoveType moveType)
        {
            // Sets the core stats and display name, then replaces the whole movement component
            // list with the one behaviour picked by moveType.
            unit.health = hp;
            unit.massMultiplier = weight;
            unit.movementSpeedMuiltiplier = movespeed;
            unit.attackSpeedMultiplier = attckspeed;
            unit.sizeMultiplier = size;
            // Setting the random size bounds to the same value as size removes per-spawn size
            // variation; size 1.5 yields exactly 1.5 every time.
            unit.minSizeRandom = size;
            unit.maxSizeRandom = size;
            unit.Entity.Name = name;
            switch (moveType)
            {
                case MoveType.Melee:
                    // A new list is assigned, so any movement components the blueprint already had
                    // are dropped.
                    unit.MovementComponents = new() { new KeepPreferredDistance() };
                    break;
                case MoveType.Range:
                    unit.MovementComponents = new() { new KeepRangedDistance() };
                    break;
                case MoveType.NeverStop:
                    unit.MovementComponents = new() { new NeverStopRunning() };
                    break;
            }
        }

        /// <summary>
        /// Either weapon may be null; hold sets whether the unit grips its weapon with both hands.
        /// </summary>
        public static void SetWeapon(this UnitBlueprint unit, bool hold, GameObject right, GameObject left)
        {
            unit.holdinigWithTwoHands = hold;
            unit.RightWeapon = right;
            unit.LeftWeapon = left;
        }
        /// <summary>
        /// Replaces the whole props array; it does not append to it.
        /// </summary>
        public static void SetClothes(this UnitBlueprint unit, GameObject[] gameObjects) => unit.m_props = gameObjects;
        /// <summary>
        /// The moves are stored as objects spawned as children of the unit, and they replace any
        /// already set.
        /// </summary>
        public static void SetMoves(this UnitBlueprint unit, GameObject[] moves) => unit.objectsToSpawnAsChildren = moves;

        public static void TryChangeColor(this GameObject gameObject, Color color)
        {
            // One material is built and shared by every renderer it is applied to, so a later
            // change to it affects all of them.
            Material markMaterial = new Material(Shader.Find("Standard"));
            markMaterial.SetColor("_Color", color);
            // Standard-shader transparent setup: alpha blending with source alpha over one minus
            // source alpha, drawn in the transparent render queue.
            markMaterial.SetFloat("_Mode", 3f);
            markMaterial.SetInt("_SrcBlend", 5);
            markMaterial.SetInt("_DstBlend", 10);
            markMaterial.EnableKeyword("_ALPHABLEND_ON");
            markMaterial.renderQueue = 3000;
            // The Renderer branch returns, so TeamColor materials are only changed when the object
            // has no Renderer in its hierarchy.
            if (gameObject.GetComponentInChildren<Renderer>())
            {
                foreach (Renderer rend in gameObject.GetComponentsInChildren<Renderer>())
                {
                    rend.material = markMaterial;
                    List<Material> mats = new();
                    // Builds an array the same length as the renderer's current material list, so
                    // each submesh slot gets the tinted material.
                    foreach (Material mat in rend.materials) mats.Add(markMaterial);
                    rend.materials = mats.ToArray();
                }
                return;
            }
            if (gameObject.GetComponentInChildren<TeamColor>())
            {
                // Both team materials get the same tint, so the colour no longer shows which side
                // the unit is on.
                foreach(TeamColor color1 in gameObject.GetComponentsInChildren<TeamColor>())
                {
                    color1.blueMaterial = markMaterial;
                    color1.redMaterial = markMaterial;
                }
            }

        }
        
        
        // GameObject Effect
        public static void EditEffect(this GameObject gameObject, float damage, float time)
        {
            // Only the first UnitEffectBase found is changed, even when the prefab holds several
            // effects.
            if (!gameObject.GetComponentInChildren<UnitEffectBase>()) return;
            gameObject.GetComponentInChildren<UnitEffectBase>().damageMultiplier = damage;
            // time is applied only when a DamageOverTimeEffect exists; otherwise it is ignored.
            if (gameObject.GetComponentInChildren<DamageOverTimeEffect>()) gameObject.GetComponentInChildren<DamageOverTimeEffect>().effectTime = time;
        }

        // Projectiles
        public static void EditExplosion(this GameObject gameObject, float damage, float force, float radius)
        {
            if(!gameObject.GetComponentInChildren<Explosion>()) return;
            var explo = gameObject.GetComponentInChildren<Explosion>();
            explo.damage = damage;
            explo.force = force;
            explo.radius = radius;
            // Turning off random force makes every explosion push with exactly the given force.
            explo.randomForce = false;
        }
        public static void EditProjectHit(this GameObject gameObject, float damage, float force)
        {
            if (!gameObject.GetComponentInChildren<ProjectileHit>()) return;
            var proj = gameObject.GetComponentInChildren<ProjectileHit>();
            proj.damage = damage;
            proj.force = force;
        }

        // Localizer

        public static void AddLocalizer(Localizer.Language language, string key, string localizer)
        {
            // Reads the game's private static localization table; it is a reference, so Add below
            // changes the live table directly.
            Dictionary<Localizer.Language, Dictionary<string, string>> localizers = (Dictionary<Localizer.Language, Dictionary<string, string>>)typeof(Localizer).GetField("m_localization", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            try
            {
                // A duplicate key or a language absent from the table throws here; the empty catch
                // swallows it, so nothing is added and no error reaches the caller.
                localizers[language].Add(key, localizer);
                typeof(Localizer).SetField("m_localization", localizers);
            }
            catch { }
        }

        // Vector3

        public static Vector3 AddV3(this Vector3 vector3, float x, float y, float z)
        {
            // Vector3 is a struct, so the caller's vector is unchanged and must use the returned
            // value.
            vector3 = new Vector3(vector3.x + x, vector3.y + y, vector3.z + z);
            return vector3;
        }

        // GameObject Component
        public static T GetComponentSafe<T>(this GameObject gameObject) where T : MonoBehaviour
        {
            // Searches children too, but when nothing is found the new component is added on the
            // root object itself.
            if (gameObject.GetComponentInChildren<T>() != null) return gameObject.GetComponentInChildren<T>();
            else return gameObject.AddComponent<T>();
        }

        // Vector2
        public static Vector2 AddV2(this Vector2 vector2, float x, float y)
        {
            // As with AddV3, the result must be taken from the return value.
            vector2 = new Vector2(vector2.x + x, vector2.y + y);
            return vector2;
        }

        // Quaternion
        public static Quaternion UseV3ToGet(this Quaternion quaternion, Vector3 vector3) => Quaternion.Euler(vector3);

        // Projectile Spawn
        public static void AddProjectileSpawn(this GameObject gameObject, GameObject[] explosion)
        {
            if (!gameObject.GetComponentInChildren<ProjectileHit>()) return;
            var proj = gameObject.GetComponentInChildren<ProjectileHit>();
            // Keeps the existing spawn entries and appends new ones, so calling it twice spawns
            // each object twice.
            var objs = proj.objectsToSpawn.ToList();
            // Each spawned object is rotated to follow the direction of the projectile that hit.
            foreach (var exp in explosion) objs.Add(new() { objectToSpawn = exp, spawnRotation = ObjectToSpawn.SpawnRotation.ParentProjectileDirection});
            proj.objectsToSpawn = objs.ToArray();
        }

        // GunWeaponProjectile
        public static void EditRangeWeaponProjectile(this GameObject gameObject, GameObject projectile)
        {
            if (!gameObject.GetComponentInChildren<RangeWeapon>()) return;
            // Replaces what the gun fires; the projectile prefab is not copied here.
            gameObject.GetComponentInChildren<RangeWeapon>().ObjectToSpawn = projectile;
        }

        // SwordWeaponExplo
        public static void AddCollsionSpawn(this GameObject gameObject, GameObject[] explosion, float cd)
        {
            if (!gameObject.GetComponentInChildren<CollisionWeapon>()) return;
            var weapon = gameObject.GetComponentInChildren<CollisionWeapon>();
            foreach (var exp in explosion)
            {
                // Adds one spawn component per object on the GameObject that holds the
                // CollisionWeapon, which may be a child; all of them share one cooldown.
                var comp = weapon.gameObject.AddComponent<MeleeWeaponSpawn>();
                comp.objectToSpawn = exp;
                comp.cd = cd;
            }
        }

        public static void AddMeleeEffect(this GameObject gameObject, UnitEffectBase[] effects)
        {
            if (!gameObject.GetComponentInChildren<CollisionWeapon>()) return;
            var weapon = gameObject.GetComponentInChildren<CollisionWeapon>();
            foreach (var effect in effects)
            {
                // Each effect gets its own component on the weapon's GameObject, and every one
                // skips teammates, so allies are not hit by the effect.
                var comp = weapon.gameObject.AddComponent<MeleeWeaponAddEffect>();
                comp.EffectPrefab = effect;
                comp.ignoreTeamMates = true;
            }
        }

        /// <summary>
        /// Reads a named field of the content database through reflection; if the field is missing,
        /// GetField returns null and so does this.
        /// </summary>
        public static Dictionary<Y, T> GetConD<Y, T>(string field) => (Dictionary<Y, T>)DM.ContentDatabase.Instance().GetField(field);
        public static List<T> GetConL<T>(string field) => (List<T>)DM.ContentDatabase.Instance().GetField(field);
        /// <summary>
        /// Writes the collection back into the named field, which makes a newly built collection
        /// visible to the game.
        /// </summary>
        public static void SetConD<Y, T>(this Dictionary<Y, T> keyValuePairs, string field) => DM.ContentDatabase.Instance().SetField(field, keyValuePairs);
        public static void SetConL<T>(this List<T> ts, string field) => DM.ContentDatabase.Instance().SetField(field, ts);

        public static DM.LandfallContentDatabase landfallContentDatabase => DM.ContentDatabase.Instance().LandfallContentDatabase;
        public static Dictionary<DatabaseID, GameObject> m_weapons
        {
            // This property and those below look the field up on every get and set; reading gives
            // the live collection, so Add or Remove on it takes effect even without the setter.
            get => (Dictionary<DatabaseID, GameObject>)typeof(DM.LandfallContentDatabase).GetField("m_weapons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_weapons", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        public static Dictionary<DatabaseID, GameObject> m_projectiles
        {
            get => (Dictionary<DatabaseID, GameObject>)typeof(DM.LandfallContentDatabase).GetField("m_projectiles", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_projectiles", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        public static Dictionary<DatabaseID, GameObject> m_combatMoves
        {
            get => (Dictionary<DatabaseID, GameObject>)typeof(DM.LandfallContentDatabase).GetField("m_combatMoves", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_combatMoves", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        public static Dictionary<DatabaseID, GameObject> m_characterProps
        {
            get => (Dictionary<DatabaseID, GameObject>)typeof(DM.LandfallContentDatabase).GetField("m_characterProps", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_characterProps", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        public static Dictionary<DatabaseID, GameObject> m_unitBases
        {
            get => (Dictionary<DatabaseID, GameObject>)typeof(DM.LandfallContentDatabase).GetField("m_unitBases", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_unitBases", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        /// <summary>
        /// The asset loader keeps its own private cache, which is what m_nonStreamableAssets reads
        /// and writes.
        /// </summary>
        public static DM.AssetLoader assetLoader => DM.ContentDatabase.Instance().AssetLoader;

        public static Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets
        {
            get => (Dictionary<DatabaseID, UnityEngine.Object>)typeof(DM.AssetLoader).GetField("m_nonStreamableAssets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(assetLoader);
            set => typeof(DM.AssetLoader).GetField("m_nonStreamableAssets", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(assetLoader, value);
        }

        /// <summary>
        /// The ordered map array and the index lookup below belong together; after changing one,
        /// the other needs matching changes so each id still maps to its own position.
        /// </summary>
        public static MapAsset[] m_orderedMapAssets
        {
            get => (MapAsset[])typeof(DM.LandfallContentDatabase).GetField("m_orderedMapAssets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_orderedMapAssets", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        public static Dictionary<DatabaseID, int> m_mapAssetIndexLookup
        {
            get => (Dictionary<DatabaseID, int>)typeof(DM.LandfallContentDatabase).GetField("m_mapAssetIndexLookup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_mapAssetIndexLookup", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        public static Dictionary<DatabaseID, TABSCampaignLevelAsset> m_campaignLevels
        {
            get => (Dictionary<DatabaseID, TABSCampaignLevelAsset>)typeof(DM.LandfallContentDatabase).GetField("m_campaignLevels", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_campaignLevels", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        public static Dictionary<DatabaseID, TABSCampaignAsset> m_campaigns
        {
            get => (Dictionary<DatabaseID, TABSCampaignAsset>)typeof(DM.LandfallContentDatabase).GetField("m_campaigns", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_campaigns", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        public static Dictionary<DatabaseID, Faction> m_factions
        {
            get => (Dictionary<DatabaseID, Faction>)typeof(DM.LandfallContentDatabase).GetField("m_factions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_factions", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }


        public static Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints
        {
            get => (Dictionary<DatabaseID, UnitBlueprint>)typeof(DM.LandfallContentDatabase).GetField("m_unitBlueprints", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_unitBlueprints", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }
        public static Dictionary<DatabaseID, TurningData> m_turningDatas
        {
            get => (Dictionary<DatabaseID, TurningData>)typeof(DM.LandfallContentDatabase).GetField("m_turningDatas", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_turningDatas", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        /// <summary>
        /// Lists of ids, not assets; the ids are expected to match entries in the dictionaries
        /// above.
        /// </summary>
        public static List<DatabaseID> m_defaultHotbarFactionIds
        {
            get => (List<DatabaseID>)typeof(DM.LandfallContentDatabase).GetField("m_defaultHotbarFactionIds", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_defaultHotbarFactionIds", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        public static List<DatabaseID> m_factionIconIds
        {
            get => (List<DatabaseID>)typeof(DM.LandfallContentDatabase).GetField("m_factionIconIds", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_factionIconIds", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        public static List<int> m_mainMenuScenes
        {
            get => (List<int>)typeof(DM.LandfallContentDatabase).GetField("m_mainMenuScenes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_mainMenuScenes", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }

        public static Dictionary<DatabaseID, VoiceBundle> m_voiceBundles
        {
            get => (Dictionary<DatabaseID, VoiceBundle>)typeof(DM.LandfallContentDatabase).GetField("m_voiceBundles", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
            set => typeof(DM.LandfallContentDatabase).GetField("m_voiceBundles", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, value);
        }
    }
}

// Stand-in for the game's (Totally Accurate Battle Simulator) units and their parts: Unit, UnitBlueprint (Spawn
// builds a unit from its base with the blueprint's weapons, clothes and moves as children), teams, character
// items, weapons (a RangeWeapon's shot spawns its projectile with a TeamHolder and runs its shoot actions),
// projectiles, explosions, effects, movement components, LocalizeText, GooglyEye, Highlighter, UnitEditorManager.
using System;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS.AI.Components;
using Landfall.TABS.Workshop;
using UnityEngine;

namespace Landfall.TABS
{
    public enum Team { Red, Blue }

    public class UnitBlueprintData : ScriptableObject { }

    public class UnitBlueprint : UnitBlueprintData, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.Unit);
        [SerializeField] private UnitBlueprint[] Riders;
        public GameObject UnitBase;
        public GameObject RightWeapon;
        public GameObject LeftWeapon;
        public GameObject[] m_props;
        public GameObject[] objectsToSpawnAsChildren;
        public List<IMovementComponent> MovementComponents;
        public bool holdinigWithTwoHands;
        public float health = 100f, massMultiplier = 1f, movementSpeedMuiltiplier = 1f, attackSpeedMultiplier = 1f;
        public float sizeMultiplier = 1f, minSizeRandom = 1f, maxSizeRandom = 1f;
        public string fistRef = "", DeathRef = "", VocalRef = "";
        public uint forceCost;

        public DatabaseEntity Entity => m_entity;
        public string Name => m_entity.Name;

        public GameObject[] Spawn(Vector3 position, Quaternion rotation, Team team, float spawnDelay)
        {
            GameObject unit = Instantiate(UnitBase, position, rotation);
            Unit body = unit.GetComponent<Unit>();
            body.unitBlueprint = this;
            body.Team = team;
            var parts = new[] { RightWeapon, LeftWeapon }.Concat(m_props ?? new GameObject[0]).Concat(objectsToSpawnAsChildren ?? new GameObject[0]);
            foreach (GameObject part in parts)
                if (part) Instantiate(part, unit.transform);
            return new[] { unit };
        }
    }

    public class Unit : MonoBehaviour, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.None);
        public UnitBlueprint unitBlueprint;
        public DatabaseEntity Entity => m_entity;
        public Team Team { get; set; }
    }

    public class TeamHolder : MonoBehaviour
    {
        public Team team;
        public GameObject spawner;
    }

    public class TeamColor : MonoBehaviour
    {
        public Material blueMaterial;
        public Material redMaterial;
    }

    [Serializable]
    public class PropItemData { }

    public class CharacterItem : MonoBehaviour, IDatabaseEntity
    {
        public enum UnitBaseRestrictions { None }

        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.None);
        [SerializeField] private bool m_showInEditor = true;
        [SerializeField] private PropItemData m_propData = new PropItemData();
        public DatabaseEntity Entity => m_entity;
        public PropItemData PropData => m_propData;
    }

    public class WeaponItem : CharacterItem { }
    public class PropItem : CharacterItem { }

    public class MeleeWeapon : MonoBehaviour
    {
        public float attackSpeedM = 1f, curveForce = 1f, internalCooldown = 1f, internalCounter, maxRange = 2f, requiredPowerToParry = 1f;
    }

    public class CollisionWeapon : MonoBehaviour
    {
        public float cooldown = 0.5f, damage = 50f, onImpactForce = 100f, screenShakeMultiplier = 1f;
    }

    public class RangeWeapon : MonoBehaviour
    {
        public GameObject ObjectToSpawn;
        public float attackSpeedM = 1f, force = 100f, internalCooldown = 1f, internalCounter, maxRange = 30f, soundDelay = 0.1f, spread;
        public int numberOfObjects = 1;
        [NonSerialized] private List<Action> m_shootActions = new List<Action>();

        public void AddShootAction(Action action) => m_shootActions.Add(action);

        // The game's shot, when its unit attacks: spawns the projectiles with the shooter's team and runs the shoot actions.
        public void Shoot()
        {
            Unit unit = transform.root.GetComponent<Unit>();
            for (int i = 0; i < numberOfObjects; i++)
            {
                var holder = Instantiate(ObjectToSpawn, transform.position, transform.rotation).AddComponent<TeamHolder>();
                holder.team = unit ? unit.Team : Team.Red;
                holder.spawner = transform.root.gameObject;
            }
            internalCounter = 0f;
            foreach (Action action in m_shootActions.ToList()) action();
        }
    }

    public class MeleeWeaponSpawn : MonoBehaviour
    {
        public GameObject objectToSpawn;
        public float cd;
    }

    public class MeleeWeaponAddEffect : MonoBehaviour
    {
        public UnitEffectBase EffectPrefab;
        public bool ignoreTeamMates;
    }

    [Serializable]
    public class ObjectToSpawn
    {
        public enum SpawnRotation { ParentProjectileDirection }
        public GameObject objectToSpawn;
        public SpawnRotation spawnRotation;
    }

    public class Projectile : MonoBehaviour { public int PrefabId; }

    public class ProjectileEntity : MonoBehaviour, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity(WorkshopContentType.None);
        public DatabaseEntity Entity => m_entity;
    }

    public class ProjectileHit : MonoBehaviour
    {
        public ObjectToSpawn[] objectsToSpawn;
        public bool done;
        public float damage = 40f, force = 50f, shakeAmount = 1f, blockPoweredNeeded = 1f;
    }

    public class Explosion : MonoBehaviour
    {
        public float damage = 100f, force = 500f, radius = 3f;
        public bool randomForce = true;
    }

    public class UnitEffectBase : MonoBehaviour { public float damageMultiplier = 1f; }

    public class DamageOverTimeEffect : UnitEffectBase { public float effectTime = 5f; }

    public class GooglyEye : MonoBehaviour { }

    public class LocalizeText : MonoBehaviour { public string LocaleID = ""; }
}

namespace Landfall.TABS.UnitEditor
{
    public class SpecialAbility : CharacterItem { }

    public class UnitEditorManager : MonoBehaviour
    {
        public UnitBaseWrapper[] UnitBases;

        [Serializable]
        public class UnitBaseWrapper
        {
            public string BaseDisplayName = "";
            public UnitBlueprint UnitBaseBlueprint;
            public Sprite BaseIcon;
            public CharacterItem.UnitBaseRestrictions UnitBaseRestriction;
        }
    }
}

namespace Landfall.TABS.AI.Components
{
    public interface IMovementComponent { }
}

namespace Landfall.TABS.AI.Components.Modifiers
{
    [Serializable] public class KeepPreferredDistance : IMovementComponent { }
    [Serializable] public class KeepRangedDistance : IMovementComponent { }
    [Serializable] public class NeverStopRunning : IMovementComponent { }
}

namespace HighlightingSystem
{
    /// <summary>
    /// This stub's Highlighter is empty, so a unit base that carries it draws no highlight; the
    /// highlighting library's component draws an outline or glow around its object's renderers.
    /// </summary>
    public class Highlighter : UnityEngine.MonoBehaviour { }
}

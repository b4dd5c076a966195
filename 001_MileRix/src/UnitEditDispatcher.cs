/*
 * Raises static callbacks when this component starts on a spawned object, choosing which to fire
 * by the components the object carries. Each callback receives the object, the content database
 * and the owning Unit, found on the transform root or, for projectiles, through the TeamHolder's
 * spawner. For combat moves and props it also passes the index of the blueprint entry whose name
 * plus "(Clone)" equals the object's name. One object can fire several callbacks, in the order of
 * the checks below.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using DM;
using Landfall.TABS.UnitEditor;
using UnityEngine;

public class UnitEditDispatcher : MonoBehaviour
{
    /// <summary>
    /// These delegates are static, so one subscriber receives events from every instance; an
    /// unassigned delegate is skipped by the null-conditional invoke.
    /// </summary>
    public static Action<GameObject, Landfall.TABS.Team, Landfall.TABS.Unit, MeleeWeapon, RangeWeapon, LandfallContentDatabase> EditWeapons;

    public static Action<GameObject, ProjectileHit, Landfall.TABS.Unit, LandfallContentDatabase> EditProjectiles;

    public static Action<Landfall.TABS.Unit, LandfallContentDatabase> CodeAfterSpawn;

    public static Action<GameObject, int, Landfall.TABS.Unit, LandfallContentDatabase> EditCombatMoves;

    public static Action<GameObject, CharacterItem, PropItemData, Landfall.TABS.Unit, int, LandfallContentDatabase> EditClothes;
    public void Start()
    {
        // Fetched once and handed to every callback fired below.
        LandfallContentDatabase contentDatabase = ContentDatabase.Instance().LandfallContentDatabase;
        if (gameObject.GetComponent<WeaponItem>())
        {
            EditWeapons?.Invoke(gameObject, gameObject.transform.root.gameObject.GetComponent<Landfall.TABS.Unit>().Team, gameObject.transform.root.gameObject.GetComponent<Landfall.TABS.Unit>(), gameObject.GetComponent<MeleeWeapon>(), gameObject.GetComponent<RangeWeapon>(), contentDatabase);
        }
        if (gameObject.GetComponent<ProjectileHit>())
        {
            // The owning unit comes from the spawner on a child TeamHolder, not from the transform
            // root.
            EditProjectiles?.Invoke(gameObject, gameObject.GetComponent<ProjectileHit>(), GetComponentInChildren<TeamHolder>().spawner.GetComponent<Landfall.TABS.Unit>(), contentDatabase);
        }
        if (gameObject.GetComponent<Landfall.TABS.Unit>())
        {
            CodeAfterSpawn?.Invoke(gameObject.GetComponent<Landfall.TABS.Unit>(), contentDatabase);
        }
        if (gameObject.GetComponent<SpecialAbility>())
        {
            GameObject[] CombatMoves = gameObject.transform.root.gameObject.GetComponent<Landfall.TABS.Unit>().unitBlueprint.objectsToSpawnAsChildren;
            var CombatList = new List<GameObject>();
            for (int i = 0; i < CombatMoves.Length; i++)
            {
                CombatList.Add(CombatMoves[i]);
            }
            // If no entry matches, the index stays 0, the same value a match on the first entry
            // gives.
            int CombatPos = 0;
            for (var i = 0; i < CombatList.Count; i++)
            {
                // For example, "Jump(Clone)" against entries [Dash, Jump] yields 1; when several
                // entries match, the last one wins.
                if (gameObject.name == (CombatList[i].name + "(Clone)"))
                {
                    CombatPos = CombatList.IndexOf(CombatList[i]);
                }
            }
            EditCombatMoves?.Invoke(gameObject, CombatPos, gameObject.transform.root.gameObject.GetComponent<Landfall.TABS.Unit>(), contentDatabase);
        }
        if (gameObject.GetComponent<PropItem>())
        {
            GameObject[] Clothes = gameObject.transform.root.gameObject.GetComponent<Landfall.TABS.Unit>().unitBlueprint.m_props;
            var PropsList = new List<GameObject>();
            for (int i = 0; i < Clothes.Length; i++)
            {
                PropsList.Add(Clothes[i]);
            }
            // Props are matched to blueprint entries the same way as combat moves, with 0 when
            // nothing matches.
            int PropsPos = 0;
            for (var i = 0; i < PropsList.Count; i++)
            {
                if (gameObject.name == (PropsList[i].name + "(Clone)"))
                {
                    PropsPos = PropsList.IndexOf(PropsList[i]);
                }
            }
            // The CharacterItem component supplies both the item argument and its PropData.
            EditClothes?.Invoke(gameObject, gameObject.GetComponent<CharacterItem>(), gameObject.GetComponent<CharacterItem>().PropData, gameObject.transform.root.gameObject.GetComponent<Landfall.TABS.Unit>(), PropsPos, contentDatabase);
        }
    }
}

/*
 * At plugin start, Loader creates a GameObject that survives scene loads and adds Main to it.
 * Main's Awake then fetches the SLMA loader instance and attaches a UnitEditDispatcher to each
 * loaded GameObject that carries a weapon, projectile-hit, unit, special-ability or prop
 * component.
 */
using Landfall.TABS;
using BepInEx;
using QuasaVex;
using SLMA;
using Landfall.TABS.AI.Components;
using Landfall.TABS.AI.Components.Modifiers;
using Landfall.TABS.UnitEditor;
using UnityEngine;
using BepInEx.Logging;
namespace MileRix
{
  [BepInPlugin("org.bepinex.plugins.MileRix", "MileRix", "1.0.0")]
    internal class Loader : BaseUnityPlugin
    {
        void Awake()
        {
            UnityEngine.Debug.Log("SLMA core");
            GameObject mileRixObject = new GameObject("MileRix");
            // The object is kept across scene loads, so the Main component attached to it is not
            // destroyed when the game changes scene.
            DontDestroyOnLoad(mileRixObject);
            mileRixObject.AddComponent<Main>();
        }
    }
    [BepInPlugin("org.bepinex.plugins.MileRix", "MileRix", "1.0.0")]
    public class Main : BaseUnityPlugin
    {
        public LandfallUnitDatabase db;
        public void Awake()
        {
            Debug.Log("Loaded SLMA core.....");


            SLMALoader.GetInstance();

            // FindObjectsOfTypeAll also returns inactive objects and loaded prefabs, not only
            // scene objects, so prefabs get the dispatcher too.
            GameObject[] objs = (GameObject[])Resources.FindObjectsOfTypeAll(typeof(GameObject));
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i].GetComponent<WeaponItem>()) objs[i].AddComponent<UnitEditDispatcher>();
                if (objs[i].GetComponent<ProjectileHit>()) objs[i].AddComponent<UnitEditDispatcher>();
                if (objs[i].GetComponent<Unit>()) objs[i].AddComponent<UnitEditDispatcher>();
                if (objs[i].GetComponent<SpecialAbility>()) objs[i].AddComponent<UnitEditDispatcher>();
                if (objs[i].GetComponent<PropItem>()) objs[i].AddComponent<UnitEditDispatcher>();

            }
        }
    }
}

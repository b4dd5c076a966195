/*
 * Keeps a name-keyed pool of GameObjects for each calling assembly, all parented under one hidden,
 * inactive root. MyPool returns the pool for the assembly that reads it and creates that pool on
 * first use. AddObject copies an object into the pool, or moves it there. It gives any database
 * entity in the object an ID, name and icon, and registers the object in the matching HelpLibrary
 * dictionary for its type. GetObject and RemoveObject then work by the same plain name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Landfall.TABS;
using UnityEngine;
using MileRix;
using QuasaVex;
using DM;

namespace SLMA
{
    public class UPool
    {//ObjectPool
    	/// <summary>
    	/// Inactive root: children placed under it are inactive in the hierarchy, so pooled objects
    	/// do not run in the scene.
    	/// </summary>
    	private GameObject poolParent;
    	public GameObject Pooler {get{return poolParent;} }
        private Dictionary<string, GameObject> dic = new Dictionary<string, GameObject>();
        /// <summary>
        /// The constructor is private, so pools are only created through MyPool.
        /// </summary>
        private UPool()
        {
            poolParent = new GameObject{hideFlags = HideFlags.HideAndDontSave};
            poolParent.SetActive(false);

        }
        public void RemoveObject(string name)
        {
        	// A missing name is ignored. A found object is destroyed as well as removed from the
        	// name table.
        	if(dic.ContainsKey(name)){
        		UnityEngine.Object.Destroy(dic[name]);
            	dic.Remove(name);
        	}
        }
        public GameObject GetObject(string name)
        {
            GameObject obj = null;
            if (dic.ContainsKey(name)) obj = dic[name];
            return obj;
        }

        /// <summary>
        /// With makeCopy the pool holds a fresh clone and the caller's object is left alone.
        /// Without it, the caller's object itself is moved under the pool root. An id of 0 means
        /// DatabaseID.NewID supplies the ID.
        /// </summary>
        public GameObject AddObject(string name, GameObject obj, bool makeCopy = true, HideFlags hideFlags =  HideFlags.DontSave, Sprite icon = null, int id = 0, bool showInEditor = false)
        {
            LandfallContentDatabase prov = ContentDatabase.Instance().LandfallContentDatabase;

            if (!obj) return null;
            GameObject thisobj = obj;
            if (obj)
            {
                if (makeCopy) thisobj = UnityEngine.Object.Instantiate<GameObject>(obj, poolParent.transform);
                else thisobj.transform.SetParent(poolParent.transform);
                IDatabaseEntity entity = thisobj.GetComponentInChildren<IDatabaseEntity>();

                //HIDE
                thisobj.transform.SetHideFlagsChildren(hideFlags);
                // The name is prefixed with the caller's assembly name. For example, name "Sword"
                // from assembly "ModA" becomes "ModA:Sword", while the dictionary key stays
                // "Sword".
                thisobj.name = Assembly.GetCallingAssembly().GetName().Name + ":" + name;
                if (entity != null)
                {
                    CharacterItem item = entity as CharacterItem;
                    entity.Entity.GUID = id != 0 ? new DatabaseID(id) : DatabaseID.NewID();
                    Dictionary<DatabaseID, UnityEngine.Object> x = HelpLibrary.m_nonStreamableAssets;
                    // An ID that is already present stays mapped to its earlier object.
                    if(!x.ContainsKey(entity.Entity.GUID) && thisobj)
                    {
                        x.Add(entity.Entity.GUID, thisobj);
                        HelpLibrary.m_nonStreamableAssets = x;
                    }
                    entity.Entity.Name = name;
                    if (icon) entity.Entity.SpriteIcon = icon;
                    if (item) item.SetField<CharacterItem>("m_showInEditor", showInEditor);
                    // Only the first matching type branch registers the object. Entities of none
                    // of these types are still stored in the name table.
                    if (entity is Landfall.TABS.UnitEditor.SpecialAbility)
                    {
                        Dictionary<DatabaseID, GameObject> super = HelpLibrary.m_combatMoves;
                        super.Add(entity.Entity.GUID, thisobj);
                        HelpLibrary.m_combatMoves = super;
                    }
                    else if (entity is PropItem)
                    {
                        Dictionary<DatabaseID, GameObject> super = HelpLibrary.m_characterProps;
                        super.Add(entity.Entity.GUID, thisobj);
                        HelpLibrary.m_characterProps = super;
                    }
                    else if (entity is Unit)
                    {
                        Dictionary<DatabaseID, GameObject> super = HelpLibrary.m_unitBases;
                        super.Add(entity.Entity.GUID, thisobj);
                        HelpLibrary.m_unitBases = super;
                    }
                    else if (entity is WeaponItem)
                    {
                        Dictionary<DatabaseID, GameObject> super = HelpLibrary.m_weapons;
                        super.Add(entity.Entity.GUID, thisobj);
                        HelpLibrary.m_weapons = super;
                    }

                    else if (entity is ProjectileEntity)
                    {
                        Dictionary<DatabaseID, GameObject> super = HelpLibrary.m_projectiles;
                        super.Add(entity.Entity.GUID, thisobj);
                        HelpLibrary.m_projectiles = super;
                    }
                }
                // Assigning through the indexer replaces any earlier object under the same name
                // without destroying it.
                dic[name] = thisobj;
            }
            Debug.Log(thisobj.name);
            return thisobj;
        }
        public static UPool MyPool
        {
            get
            {
                // GetCallingAssembly is the assembly of the code reading MyPool, so each mod
                // assembly gets its own pool and root.
                Assembly assembly = Assembly.GetCallingAssembly();
                if (!instances.ContainsKey(assembly)) instances.Add(assembly, new UPool());
                else if (instances[assembly] == null) instances[assembly] = new UPool();
                return instances[assembly];
            }
        }
        private static Dictionary<Assembly, UPool> instances = new Dictionary<Assembly, UPool>();
    }
}

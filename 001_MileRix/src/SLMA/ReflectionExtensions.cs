using Landfall.TABS;
using MileRix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
namespace SLMA
{
    /// <summary>
    /// Adds a few useful methods for anybody wanting to mess more easily in Reflection.
    /// </summary>
    public static class ReflectionExtensions
    {

        /// <summary>
        /// Gets a 'privated' field on a class. Returns it as an object, so you'd have to cast it if you know it.
        /// </summary>
        /// <returns>The object value of the required field</returns>
        /// <param name="self">The class's instance you're looking the field in.</param>
        /// <param name="name">The field name.</param>
        /// <typeparam name="T">The class type.</typeparam>
        public static object GetField<T>(this T self, string name) where T : class
        {
            // ~Default sets every binding flag, so the lookup matches public, non-public, static
            // and instance fields. It also sets IgnoreCase and DeclaredOnly, so names match in any
            // case and only fields declared on T itself are found, not inherited ones. T is the
            // static type at the call site, not the runtime type.
            FieldInfo fi = typeof(T).GetField(name, ~BindingFlags.Default);
            if (fi != null)
            {
                // Returns null both when the field is missing and when it holds null; callers
                // cannot tell these apart.
                return fi.GetValue(self);
            }
            else return null;
        }

        /// <summary>
        /// Sets a 'privated' field in a class to the object of your liking.
        /// </summary>
        /// <returns>The instance of the class the field got edited on (could be used when doing an initialisation :P).</returns>
        /// <param name="self">The instance of the class you're editing the field on.</param>
        /// <param name="name">The field name.</param>
        /// <param name="value">The value you want to give the field.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T SetField<T>(this T self, string name, object value) where T : class
        {
            // Same lookup rules as GetField: case-insensitive, only fields declared on T.
            FieldInfo fi = typeof(T).GetField(name,  ~BindingFlags.Default);
            // A missing field is skipped silently and self is still returned unchanged.
            if (fi != null) {
                fi.SetValue(self, value);
            }
            return self;
        }

        /// <summary>
        /// Sets the hide flags of the selected Transform and its children.
        /// </summary>
        /// <returns>The transform.</returns>
        /// <param name="tf">The Transform you want to set the flags recursively to.</param>
        /// <param name="flags">The flags. Defaults to HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSave</param>
        public static Transform SetHideFlagsChildren(this Transform tf, HideFlags flags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSave)
        {
            // Depth-first: the parent is flagged before its children.
            if (tf.gameObject != null) tf.gameObject.SetHideFlags<GameObject>(flags);
            if (tf.childCount > 0) //if it has children
            {
                for (int i = 0; i < tf.childCount; i++) //for each child
                {
                    tf.GetChild(i).SetHideFlagsChildren(flags);
                }
            }
            return tf;
        }

        /// <summary>
        /// Changes the hide flags of any Object that has hide flags.
        /// </summary>
        /// <returns>The object with changed flags.</returns>
        /// <param name="obj">The object you want to change the flags of.</param>
        /// <param name="flags">The hide flags. Defaults to HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSave.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T SetHideFlags<T>(this T obj, HideFlags flags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSave) where T : UnityEngine.Object
        {
            obj.hideFlags = flags;
            return obj;
        }

        /// <summary>
        /// Creates a copy of a component with the same fields and returns it.
        /// </summary>
        /// <returns>The component you added with all the fields already editing.</returns>
        /// <param name="obj">The GameObject you want to add the component on.</param>
        /// <param name="componentToCopy">The component whose field you're copying.</param>
        /// <typeparam name="T">A component.</typeparam>
        public static GameObject AddCopiedComponent<T>(this GameObject obj, T componentToCopy) where T : Component
        {
            // Returns the GameObject, not the new component; only fields and properties declared
            // on T are copied.
            return obj.AddComponent<T>().DeepCopyOf(componentToCopy).gameObject;
        }

        /// <summary>
        /// Copies fields and properties (makes a clone) of a class onto another instance of the same class.
        /// </summary>
        /// <returns>The instance you just edited (handy for initialisation or editing random fields and properties).</returns>
        /// <param name="self">The class instance whose fields and properties you're replacing.</param>
        /// <param name="from">The class instance whose fields and properties you want to copy.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T DeepCopyOf<T>(this T self, T from) where T : class
        {
            // Values are assigned as they are, so fields holding reference types end up pointing
            // at the same objects as in from.
            foreach (FieldInfo fi in typeof(T).GetFields(~BindingFlags.Default))
            {
                try
                {
                    // A field that fails is logged and skipped; the rest are still copied.
                    fi.SetValue(self, fi.GetValue(from));
                }
                catch
                {
                    Debug.Log("[UModLoader] Couldn't DeepCopy a field... :(");
                }

            }
            foreach (PropertyInfo pi in typeof(T).GetProperties(~BindingFlags.Default))
            {
                // Read-only and write-only properties are skipped. Indexed properties throw here
                // and are caught below.
                if (pi.CanWrite && pi.CanRead)
                {
                    try
                    {
                        pi.SetValue(self, pi.GetValue(from));
                    }
                    catch
                    {
                        Debug.Log("[UModLoader] Couldn't DeepCopy a property... :(");
                    }
                }
            }
            return self;
        }

        /// <summary>
        /// Copies a field from one class instance to another.
        /// </summary>
        /// <returns>The instance you're editing (handy for initialisation).</returns>
        /// <param name="self">The instance that'll be edited.</param>
        /// <param name="name">The field name to copy.</param>
        /// <param name="from">The instance to copy from.</param>
        public static T CopyField<T>(this T self, string name, T from) where T : class
        {
            // Same lookup rules as GetField; a missing name is logged rather than thrown.
            FieldInfo fi = typeof(T).GetField(name, ~BindingFlags.Default);
            if (fi != null)
            {
                try
                {
                    fi.SetValue(self, fi.GetValue(from));
                    return self;
                }
                catch
                {
                    Debug.Log("[UModLoader] Couldn't CopyField a field... :(");
                    return self;
                }
            }
            else
            {
                Debug.Log("[UModLoader] Couldn't CopyField : a field named '" + name + "' wasn't found");
                return self;
            }
        }
        /// <summary>
        /// Copies the named fields from one class instance to another.
        /// </summary>
        /// <returns>The instance you're editing (handy for initialisation).</returns>
        /// <param name="self">The instance that'll be edited.</param>
        /// <param name="names">An array of field names to copy.</param>
        /// <param name="from">The instance to copy from.</param>
        public static T CopyField<T>(this T self, string[] names, T from) where T : class
        {
            // Names are handled one at a time; a missing or failing name is logged and the loop
            // continues.
            foreach (string name in names)
            {
                FieldInfo fi = typeof(T).GetField(name, ~BindingFlags.Default);
                if (fi == null)
                {
                    Debug.Log("[UModLoader] Couldn't CopyField : a field named '" + name + "' wasn't found");
                    continue;
                }
                else
                {
                    try
                    {
                        fi.SetValue(self, fi.GetValue(from));
                    }
                    catch
                    {
                        Debug.Log("[UModLoader] Couldn't CopyField a field... :(");
                    }
                }
            }
            return self;
        }

        /// <summary>
        /// Mostly useful because many of the TABS objects are identified by a string.
        /// Contains the key to finding a value within a Dictionary, but also tolerates somewhat errors in the original string's content.
        /// </summary>
        /// <returns>The value from the Dictionary.</returns>
        /// <param name="dic">The Dictionary.</param>
        /// <param name="containsString">The string that should be contained in the original key.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static object GetVal<T>(this Dictionary<string, T> dic, string containsString)
        {
            // An exact key match wins before any substring search.
            if (dic.ContainsKey(containsString))
            {
                return dic[containsString];
            }
            else
            {
                int cnt = 0;
                T val = default(T);
                // The match is case-sensitive. With keys "A_CLUB" and "B_CLUB" and query "CLUB",
                // both match and the later one in enumeration order is returned.
                foreach (KeyValuePair<string, T> kp in dic)
                {
                    if (kp.Key.Contains(containsString))
                    {
                        val = kp.Value;
                        cnt++;
                    }
                }
                if (cnt > 1)
                {
                    Debug.Log("[UModLoader] Found more than one result in Dictionary.GetVal() : returning the last found.");
                }
                else if (cnt == 0)
                {
                    Debug.Log("[UModLoader] Didn't find any key in Dictionary.GetVal() containing : " + containsString);
                }
                // With no match this is default(T), which is null for reference types. Value types
                // come back boxed because the return type is object.
                return val;
            }
        }
    }
}

/*
 * Reflection and object-copy helpers used by the mod library, all written as extension methods.
 * Field access and copying use every BindingFlags value, which reaches private and static members
 * but also makes name lookup case-insensitive and, because DeclaredOnly is included, limits it to
 * members declared on T itself. The lookup type is the static type argument T, not the object's
 * runtime type. Most helpers return their receiver so calls can be chained, and copy failures are
 * logged to the Unity console instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DM;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace QuasaVex
{
    public static partial class OtherLibrary
    {
        /// <summary>
        /// Returns null both when the field is missing and when it holds null, so the caller cannot
        /// tell the two apart.
        /// </summary>
        public static object GetField<T>(this T self, string name) where T: class
        {
            FieldInfo field = typeof(T).GetField(name, (BindingFlags)~0);
            if (field != null) return field.GetValue(self);
            else return null;
        }
        /// <summary>
        /// Does nothing if the field is not found; the receiver is returned either way.
        /// </summary>
        public static T SetField<T>(this T self, string name, object value) where T: class
        {
            FieldInfo field = typeof(T).GetField(name, (BindingFlags)~0);
            if (field != null) field.SetValue(self, value);
            return self;
        }
        // Transform
        public static Transform SetHideFlagsChildren(this Transform tf, HideFlags flags = HideFlags.DontSave)
        {
            // Recurses depth-first through every descendant, setting the same flags on each
            // GameObject.
            if (tf.gameObject != null) tf.gameObject.SetHideFlags(flags);
            if (tf.childCount > 0)
            {
                for (int i = 0; i < tf.childCount; i++) tf.GetChild(i).SetHideFlagsChildren(flags);
            }
            return tf;
        }

        // GameObject
        public static GameObject AddCopiedComponent<T>(this GameObject obj, T componentToCopy) where T : Component => obj.AddComponent<T>().DeepCopyOf(componentToCopy).gameObject;

        // UnityEngine.Object
        public static T SetHideFlags<T>(this T obj, HideFlags flags = HideFlags.DontSave) where T : UnityEngine.Object
        {
            obj.hideFlags = flags;
            return obj;
        }

        /// <summary>
        /// Copies each field and writable property value one by one, so reference-typed members end
        /// up shared between both objects rather than cloned.
        /// </summary>
        public static T DeepCopyOf<T>(this T self, T from) where T : class
        {
            foreach (FieldInfo field in typeof(T).GetFields((BindingFlags)~0))
            {
                try
                {
                    field.SetValue(self, field.GetValue(from));
                }
                catch
                {
                    // A member that fails to copy is logged and skipped, and the rest still copy.
                    Debug.Log("[NorriRoLibrary] Couldn't DeepCopy a field... :(");
                }
            }
            foreach (PropertyInfo property in typeof(T).GetProperties((BindingFlags)~0))
            {
                // Read-only and write-only properties are skipped; indexers fail in GetValue and
                // end up in the catch.
                if (property.CanWrite && property.CanRead)
                {
                    try
                    {
                        property.SetValue(self, property.GetValue(from));
                    }
                    catch
                    {
                        Debug.Log("[NorriRoLibrary] Couldn't DeepCopy a property... :(");
                    }
                }
            }

            return self;
        }

        /// <summary>
        /// Copies one named field from another instance; a missing field or a failed copy is logged
        /// and leaves self unchanged.
        /// </summary>
        public static T CopyField<T>(this T self, string name, T from) where T : class
        {
            FieldInfo field = typeof(T).GetField(name, (BindingFlags)~0);
            if (field != null)
            {
                try
                {
                    field.SetValue(self, field.GetValue(from));
                    return self;
                }
                catch
                {
                    Debug.Log("[NorriRoLibrary] Couldn't CopyField a field... :(");
                    return self;
                }
            }
            else
            {
                Debug.Log("[NorriRoLibrary] Couldn't CopyField : a field named '" + name + "' wasn't found");
                return self;
            }
        }

        /// <summary>
        /// Each name is handled on its own, so a missing or failing field does not stop the ones
        /// after it.
        /// </summary>
        public static T CopyField<T>(this T self, string[] names, T from) where T : class
        {
            foreach(string name in names)
            {
                FieldInfo field = typeof(T).GetField(name, (BindingFlags)~0);
                if (field == null)
                {
                    Debug.Log("[NorriRoLibrary] Couldn't CopyField : a field named '" + name + "' wasn't found");
                    continue;
                }
                try
                {
                    field.SetValue(self, field.GetValue(from));
                }
                catch
                {
                    Debug.Log("[NorriRoLibrary] Couldn't CopyField a field... :(");
                }
            }
            return self;
        }

        /// <summary>
        /// Tries an exact key first, then any key containing the text; with several matches, the
        /// last one in enumeration order wins, and with none it returns default(T), boxed as
        /// object.
        /// </summary>
        public static object GetVal<T>(this Dictionary<string, T> dic, string containsString)
        {
            if (dic.ContainsKey(containsString)) return dic[containsString];
            else
            {
                int No = 0;
                T value = default(T);
                foreach (var x in dic)
                {
                    if (x.Key.Contains(containsString))
                    {
                        value = x.Value;
                        No++;
                    }
                }
                if (No > 1) Debug.Log("[NorriRoLibrary] Found more than one result in Dictionary.GetVal() : returning the last found.");
                if (No == 0) Debug.Log("[NorriRoLibrary] Didn't find any key in Dictionary.GetVal() containing : " + containsString);
                return value;
            }
        }

        public static void syncField(this LandfallUnitDatabase database, string name, object obj) => database.SetField(name, obj);
        
        /// <summary>
        /// Appends ts2 into ts in place and returns ts; if either list is null, ts is returned
        /// unchanged, which may itself be null.
        /// </summary>
        public static List<T> combineLists<T>(this List<T> ts, List<T> ts2)
        {
            if (ts == null || ts2 == null) return ts;
            foreach(T x in ts2) ts.Add(x);
            return ts;
        }

        /// <summary>
        /// Behaves the same as syncField: both write the named field through SetField.
        /// </summary>
        public static void syncFielde(this LandfallUnitDatabase database, string name, object obj) => database.SetField(name, obj);

        public static object InvokeMethod<T>(this T self, string name, object[] parameters) where T: class
        {
            // Harmony's AccessTools finds the method by name, including non-public ones; if none
            // is found, nothing is invoked.
            MethodInfo methodInfo = AccessTools.Method(typeof(T), name);
            object returnValue = null;
            if (methodInfo != null) returnValue = methodInfo.Invoke(self, parameters);
            // null here means either the method was not found, it returns void, or it returned
            // null.
            return returnValue;
        }
    }
}

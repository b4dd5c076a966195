/*
 * Reflection helpers that read and overwrite an object's fields by name, plus an array
 * concatenation used to merge content lists. Lookups use the object's runtime type and cover both
 * public and non-public instance fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using Landfall.TABS;
using UnityEngine.SceneManagement;
using UnityEngine;
using Landfall;

namespace QuasaVex
{
    public static partial class OtherLibrary
    {
        /// <summary>
        /// Returns a new array holding all of l1 followed by all of l2; neither input array is
        /// changed.
        /// </summary>
        public static T1[] combineLists<T1>(T1[] l1, T1[] l2)
        {
            return l1.Concat(l2).ToArray();
        }

        public static void syncField(object target, string fieldName, object value)
        {
            // Private fields declared on a base type are not found by this lookup.
            FieldInfo field = target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.SetField | BindingFlags.GetField | BindingFlags.NonPublic | BindingFlags.Public);
            if (field != null)
            {
                field.SetValue(target, value);
            }
            else
            {
                // When the field is not found, logs the names of the type's public fields to help
                // find the right name, and sets nothing.
                foreach (FieldInfo field1 in target.GetType().GetFields())
                {
                    Debug.Log(field1.Name);
                }
            }
        }

        /// <summary>
        /// Same as syncField, except that the target is typed as a Unity object.
        /// </summary>
        public static void syncFielde(UnityEngine.Object target, string fieldName, object value)
        {
            FieldInfo field = target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.SetField | BindingFlags.GetField | BindingFlags.NonPublic | BindingFlags.Public);
            if (field != null)
            {
                field.SetValue(target, value);
            }
            else
            {
                foreach (FieldInfo field1 in target.GetType().GetFields())
                {
                    Debug.Log(field1.Name);
                }
            }
        }

        /// <summary>
        /// The type argument plays no part in the lookup. Returns null when the field is not found,
        /// which looks the same as a field that holds null.
        /// </summary>
        public static object GetField<T>(object instance, string fieldName)
        {
            FieldInfo field = instance.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.SetField | BindingFlags.GetField | BindingFlags.NonPublic | BindingFlags.Public);
            if (field != null)
            {
                return field.GetValue(instance);
            }
            else
            {
                return null;
            }
        }
    }
}

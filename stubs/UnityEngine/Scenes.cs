// Stand-in for the Unity engine's scenes, Resources and asset bundles (UnityEngine.SceneManagement,
// Resources.FindObjectsOfTypeAll, AssetBundle). A bundle here is UTF-8 text that carries, as Unity's bundles do,
// each prefab's hierarchy and components: one UI GameObject (with a RectTransform) a line, indented two spaces a
// level below its parent, as "name: Full.Component.Type member=value ...". Unindented lines are the assets, in no scene.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }

        public GameObject[] GetRootGameObjects() => Object.live.OfType<GameObject>()
            .Where(g => g.inScene && !g.kept && g.transform.parent == null && (g.hideFlags & HideFlags.DontSave) == 0).ToArray();
    }

    public static class SceneManager
    {
        private static Scene active = new Scene { name = "" };

        // Stand-in only: the game registers how each of its scenes is built.
        public static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Loads at once here, and a name with no registered builder throws KeyNotFoundException;
        /// Unity finishes LoadScene in the next frame and logs an error for a scene that is not in
        /// the build.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            foreach (var root in active.GetRootGameObjects()) Object.Destroy(root);
            active = new Scene { name = sceneName };
            sceneBuilders[sceneName]();
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
            {
                try { handler(active, LoadSceneMode.Single); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine
{
    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var found = Object.live.Where(type.IsInstanceOfType).ToArray();
            var typed = Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return (Object[])typed;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var parents = new List<GameObject>();
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    if (line.Trim().Length == 0) continue;
                    int depth = (line.Length - line.TrimStart().Length) / 2;
                    string[] parts = line.Trim().Split(new[] { ':' }, 2);
                    var go = new GameObject(parts[0].Trim(), typeof(RectTransform)).MarkAsset();
                    Component component = null;
                    foreach (string word in parts.Length > 1 ? parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0])
                        if (word.Split('=') is var pair && pair.Length == 2)
                        {
                            var property = component.GetType().GetProperty(pair[0]);
                            property.SetValue(component, Convert.ChangeType(pair[1], property.PropertyType, CultureInfo.InvariantCulture));
                        }
                        else component = go.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(word)).First(t => t != null));
                    parents.RemoveRange(depth, parents.Count - depth);
                    if (depth == 0) bundle.assets.Add(go); else go.transform.SetParent(parents[depth - 1].transform);
                    parents.Add(go);
                }
            return bundle;
        }

        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
    }
}

// Stand-in for the Unity engine's player loop, for the host program (not a Unity API): scenes that the host
// builds in code, prefabs, frames at a fixed step, and the lifecycle messages in Unity's order
// (Awake and OnEnable, then Start before the first Update, Update in creation order, coroutines, OnGUI,
// destruction and scene switches at the end of the frame, OnApplicationQuit on quit).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
        internal static bool loadingScene;
        internal static bool buildingAsset;
        static string pendingScene;

        // The host's settings: echo the log on the console.
        public static bool echoLog = true;
        public static bool quitRequested { get; internal set; }

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        // The live components of type T on active objects, in creation order (for the host to print what is shown).
        public static List<T> All<T>() where T : Component
        {
            var list = new List<T>();
            foreach (var c in components)
                if (c is T t && !c.destroyed && c.gameObject.activeInHierarchy) list.Add(t);
            return list;
        }
        public static void RegisterPrefab(string name, Func<GameObject> build) { prefabBuilders[name] = build; }

        // Loads a scene at once (the first scene); later loads come through Application.LoadLevel.
        public static void LoadScene(string name)
        {
            pendingScene = name;
            endOfFrame();
        }

        public static void Frame(float deltaTime)
        {
            Time.advance(deltaTime);
            startPending();
            Physics.step();
            // Update runs in the order of the components list, that is creation order; Unity sets
            // no order across scripts unless Script Execution Order is configured.
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && mb.started && runs(mb)) Call(mb, "Update");
            foreach (var co in coroutines.ToArray()) co.step();
            coroutines.RemoveAll(co => co.done);
            GUI.drawn.Clear();
            // OnGUI runs once per frame here, while Unity calls it several times a frame, once per
            // GUI event such as layout, repaint or input, so GUI.drawn holds a single pass.
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && mb.started && runs(mb)) Call(mb, "OnGUI");
            endOfFrame();
            Input.endFrame();
        }

        public static void Quit()
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        internal static void requestQuit() { quitRequested = true; }
        internal static void requestScene(string name) { pendingScene = name; }

        static bool runs(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        static void startPending()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var c in components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.started && runs(mb))
                    {
                        mb.started = true;
                        any = true;
                        Call(mb, "Start");
                    }
            }
        }

        static void endOfFrame()
        {
            while (toDestroy.Count > 0 || pendingScene != null)
            {
                destroyNow();
                if (pendingScene != null)
                {
                    string name = pendingScene;
                    pendingScene = null;
                    switchScene(name);
                }
            }
        }

        static void switchScene(string name)
        {
            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null && !go.keepOnLoad) toDestroy.Add(go);
            destroyNow();
            SceneManagement.SceneManager.activeName = name;
            Time.timeSinceLevelLoad = 0;
            int first = components.Count;
            loadingScene = true;
            try { build(); }
            finally { loadingScene = false; }
            foreach (var c in components.GetRange(first, components.Count - first))
                if (!c.destroyed && c.gameObject.activeInHierarchy) Awaken(c);
        }

        internal static void DestroyLater(Object obj)
        {
            if ((object)obj != null && !toDestroy.Contains(obj)) toDestroy.Add(obj);
        }

        static void destroyNow()
        {
            // Destruction only marks objects and components and drops them from the lists; neither
            // OnDisable nor OnDestroy is called, as Unity would do.
            var list = toDestroy.ToArray();
            toDestroy.Clear();
            foreach (var obj in list)
            {
                if (obj is GameObject go) destroyTree(go.transform);
                else if (obj is Component c && !(c is Transform))
                {
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
                else obj.destroyed = true;
            }
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        static void destroyTree(Transform t)
        {
            foreach (var child in t.children.ToArray()) destroyTree(child);
            if (t.parent != null && !t.parent.destroyed) t.setParentKeepLocal(null);
            t.gameObject.destroyed = true;
            foreach (var c in t.gameObject.components) c.destroyed = true;
        }

        // Awake (once) and OnEnable for a component of an active object.
        internal static void Awaken(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }

        // An object that became active in the hierarchy: Awake the components that never woke, OnEnable the others.
        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (!mb.awoken) Awaken(mb);
                else if (mb.enabled) Call(mb, "OnEnable");
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        // Calls a message method by name, as Unity does; an exception is logged and the frame goes on.
        internal static bool Call(Component target, string name, params object[] args)
        {
            MethodInfo m;
            var key = (target.GetType(), name + args.Length);
            if (!methods.TryGetValue(key, out m))
            {
                for (var t = target.GetType(); t != null && m == null; t = t.BaseType)
                    foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (candidate.Name == name && candidate.GetParameters().Length == args.Length) { m = candidate; break; }
                methods[key] = m;
            }
            if (m == null) return false;
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static FieldInfo[] serializedFields(Type type)
        {
            FieldInfo[] result;
            if (!fields.TryGetValue(type, out result))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized) list.Add(f);
                fields[type] = result = list.ToArray();
            }
            return result;
        }

        // Instantiate: copies the object's whole hierarchy; references inside the copy point at the copy.
        internal static Object Instantiate(Object original)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copied = new List<Component>();
            var copy = copyTree(source.transform, map, copied);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is MonoBehaviour)
                    foreach (var f in serializedFields(pair.Key.GetType())) f.SetValue(pair.Value, remap(f.GetValue(pair.Key), map));
            if (!loadingScene)
                foreach (var c in copied)
                    if (!c.destroyed && c.gameObject.activeInHierarchy) Awaken(c);
            return map[original];
        }

        static GameObject copyTree(Transform source, Dictionary<Object, Object> map, List<Component> copied)
        {
            var go = new GameObject(source.gameObject.name);
            go.tag = source.gameObject.tag;
            go.layer = source.gameObject.layer;
            go.activeSelfValue = source.gameObject.activeSelf;
            go.transform.localPosition = source.localPosition;
            go.transform.localRotation = source.localRotation;
            go.transform.localScale = source.localScale;
            map[source.gameObject] = go;
            map[source] = go.transform;
            foreach (var c in source.gameObject.components)
            {
                if (c is Transform) continue;
                var cc = c.copy();
                cc.attach(go);
                map[c] = cc;
                copied.Add(cc);
            }
            foreach (var child in source.children) copyTree(child, map, copied).transform.setParentKeepLocal(go.transform);
            return go;
        }

        static object remap(object value, Dictionary<Object, Object> map)
        {
            Object mapped;
            if (value is Object o && map.TryGetValue(o, out mapped)) return mapped;
            if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                var b = (Array)a.Clone();
                for (int i = 0; i < b.Length; i++) b.SetValue(remap(b.GetValue(i), map), i);
                return b;
            }
            return value;
        }

        // Resources: the host's prefabs, else a blank placeholder of the requested type.
        internal static Object Load(string path, Type type)
        {
            Object asset;
            // Unity's Resources.Load returns null for a path with no asset; here, when a type is
            // given, a path with no prefab gets a blank GameObject, component or Object of that
            // type, cached under the path so later loads return the same one.
            if (!assets.TryGetValue(path, out asset))
            {
                Func<GameObject> build;
                if (prefabBuilders.TryGetValue(path, out build)) asset = buildAsset(build);
                else if (type == null) return null;
                else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                    asset = buildAsset(() => { var go = new GameObject(path); if (type != typeof(GameObject)) go.AddComponent(type); return go; });
                else
                {
                    asset = (Object)Activator.CreateInstance(type, true);
                    asset.name = path;
                }
                assets[path] = asset;
            }
            if (type == null || type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject prefab && typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
            return null;
        }

        static GameObject buildAsset(Func<GameObject> build)
        {
            buildingAsset = true;
            try { return build(); }
            finally { buildingAsset = false; }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}

// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour and coroutines.
// Plain, but it runs for real: Instantiate copies a whole hierarchy, Destroy acts at the end of the frame,
// a destroyed object compares equal to null, and the lifecycle messages are called as Unity calls them (EngineHost).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }

        static bool isNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            if (isNull(x) || isNull(y)) return isNull(x) && isNull(y);
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !isNull(exists); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { EngineHost.DestroyLater(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object Instantiate(Object original) { return EngineHost.Instantiate(original); }
        public static T Instantiate<T>(T original) where T : Object { return (T)EngineHost.Instantiate(original); }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool keepOnLoad;
        internal bool isAsset;
        Transform _transform;

        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when a tag is assigned that is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            isAsset = EngineHost.buildingAsset;
            _transform = new Transform();
            _transform.attach(this);
            if (!isAsset) EngineHost.objects.Add(this);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get { return activeSelfValue && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Turning an object off sends nothing in this stub, while Unity calls OnDisable on the
        /// scripts that stop being active; only turning one on reaches EngineHost.
        /// </summary>
        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (!was && activeInHierarchy) EngineHost.Activate(this);
        }

        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.attach(this);
            if (!isAsset && !EngineHost.loadingScene && activeInHierarchy) EngineHost.Awaken(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type) { return components.Find(c => type.IsInstanceOfType(c)); }
        public Component GetComponent(string type) { return components.Find(c => c.GetType().Name == type); }
        public T GetComponent<T>() { return (T)(object)components.Find(c => c is T); }

        /// <summary>
        /// The name is compared whole, so a name with '/' matches only an object carrying that
        /// exact name, unlike Unity, which walks such a name down the hierarchy as a path.
        /// </summary>
        public static GameObject Find(string name)
        {
            return EngineHost.objects.Find(o => !o.destroyed && o.name == name && o.activeInHierarchy);
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineHost.objects.FindAll(o => !o.destroyed && o.tag == tag && o.activeInHierarchy).ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour) received |= EngineHost.Call(c, methodName);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        GameObject _gameObject;

        internal virtual void attach(GameObject go)
        {
            _gameObject = go;
            go.components.Add(this);
            if (!go.isAsset) EngineHost.components.Add(this);
        }

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject.transform; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
        public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }

        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return _gameObject.GetComponent(type); }
        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }

        // A copy of this component for a copied object; the copy is attached by the caller.
        internal virtual Component copy() { return (Component)MemberwiseClone(); }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                // Only enabling sends a message here; disabling an awoken script calls no
                // OnDisable, unlike Unity.
                if (value && this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy) EngineHost.Call(this, "OnEnable");
            }
        }
        public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            EngineHost.coroutines.Add(coroutine);
            coroutine.step();
            return coroutine;
        }

        // A new instance: Instantiate copies the fields Unity would serialize; the rest keep the values a new instance has.
        internal override Component copy()
        {
            var c = (Component)Activator.CreateInstance(GetType(), true);
            ((Behaviour)c).enabled = enabled;
            return c;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        Coroutine waitingFor;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void step()
        {
            if (done) return;
            // A coroutine started on an inactive object ends here without a word, while Unity logs
            // an error and does not start it.
            if (!owner || !owner.gameObject.activeInHierarchy) { done = true; return; }
            if (waitingFor != null && !waitingFor.done) return;
            waitingFor = null;
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
                return;
            }
            // Only a yielded Coroutine is waited for; any other yielded value, Unity's timed waits
            // included, lets the routine go on at its next step, while Unity honours the wait.
            waitingFor = routine.Current as Coroutine;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The required type is ignored and AddComponent adds nothing for it, while Unity adds the
        /// required components along with the one that asks for them.
        /// </summary>
        public RequireComponent(Type requiredComponent) { }
    }
}

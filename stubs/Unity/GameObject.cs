// Stand-in for the Unity engine (UnityEngine.GameObject, Component, Behaviour, MonoBehaviour): the component
// model and its messages for the mod's calls; not the engine.
//
// A GameObject runs (its MonoBehaviours get Awake, OnEnable and the loop's messages) when it and its
// parents are active and its root is in the scene. A prefab is a root kept out of the scene
// (GameObject.CreatePrefab, Object.CloneForPrefab, asset bundle prefabs): nothing on it runs, but it is
// searched and copied like any other hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        // While above zero (a copy being built), activation changes send no messages.
        internal static int suspended;
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool prefab;
        bool dying;
        Transform transformField;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components) AddComponent(type);
        }

        // Stand-in only: a new, empty prefab root (out of the scene).
        public static GameObject CreatePrefab(string name) => new GameObject(name) { prefab = true };

        public Transform transform => transformField;
        /// <summary>
        /// Any int is kept here. Unity only accepts layers 0 to 31 and reports an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is kept here, whereas Unity throws for a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (transformField.parentTransform is null || transformField.parentTransform.gameObject.activeInHierarchy);
        internal bool running => !dying && activeSelfField && (transformField.parentTransform is null ? !prefab : transformField.parentTransform.gameObject.running);

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            Sync();
        }

        internal void Sync()
        {
            if (suspended > 0 || destroyed) return;
            foreach (Component c in components.ToArray()) c.Sync();
            foreach (Transform child in transformField.children.ToArray()) child.gameObject.Sync();
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            if (c is Transform transform) transformField = transform;
            components.Add(c);
        }

        // The transform becomes a RectTransform (as UI components make it), keeping pose and children.
        internal RectTransform UseRectTransform()
        {
            if (transformField is RectTransform rect) return rect;
            var old = transformField;
            rect = new RectTransform { owner = this };
            rect.TakeOver(old);
            components[components.IndexOf(old)] = rect;
            transformField = rect;
            old.destroyed = true;
            return rect;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent need in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (need.m_Type0 == typeof(RectTransform)) UseRectTransform();
                else if (GetComponent(need.m_Type0) is null) AddComponent(need.m_Type0);
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            c.Sync();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found) return found;
            }
            return default;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform at = transformField; at; at = at.parent)
            {
                if (!includeInactive && !at.gameObject.activeInHierarchy) continue;
                T found = at.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        // This object and its descendants, depth first, as Unity searches them; inactive ones only when asked.
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transformField.children.ToArray())
            {
                foreach (GameObject g in child.gameObject.Tree(includeInactive)) yield return g;
            }
        }

        // Only the sphere is called for: a unit-diameter ball with a mesh, a renderer and a collider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>().sharedMesh = Mesh.Sphere;
            g.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            g.AddComponent<SphereCollider>();
            return g;
        }

        internal override void DestroyNow()
        {
            dying = true;
            Sync();
            Finish();
            transformField.parentTransform?.children.Remove(transformField);
            transformField.parentTransform = null;
        }

        void Finish()
        {
            foreach (Component c in components.ToArray()) c.Finish();
            foreach (Transform child in transformField.children.ToArray()) child.gameObject.Finish();
            destroyed = true;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        // The component's own lifecycle, not copied with it.
        internal bool awoken, live, started, dying;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        internal override string GetName() => owner is null ? base.GetName() : owner.name;

        internal override void SetName(string value)
        {
            if (owner is null) base.SetName(value);
            else owner.name = value;
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>(false);

        // Brings the component's messages in line with whether it runs now.
        internal virtual void Sync() { }

        internal override void DestroyNow()
        {
            if (this is Transform) return;
            dying = true;
            Sync();
            Finish();
            owner.components.Remove(this);
        }

        internal virtual void Finish() => destroyed = true;
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Sync();
            }
        }

        public bool isActiveAndEnabled => m_Enabled && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour()
        {
            EngineLoop.behaviours.Add(this);
        }

        internal Messages messages => Messages.Of(GetType());

        internal override void Sync()
        {
            if (GameObject.suspended > 0 || destroyed) return;
            if (!awoken && !dying && owner.running)
            {
                awoken = true;
                Send(messages.awake);
            }
            bool on = !dying && !destroyed && enabled && owner.running;
            if (on == live) return;
            live = on;
            Send(on ? messages.onEnable : messages.onDisable);
        }

        internal override void Finish()
        {
            if (awoken && !destroyed) Send(messages.onDestroy);
            base.Finish();
        }

        internal void Send(System.Reflection.MethodInfo message)
        {
            if (message is null) return;
            try
            {
                message.Invoke(this, null);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                EngineLoop.Report(e.InnerException);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Only a single type can be named per attribute here, so a component that needs several
        /// types repeats the attribute. Unity's attribute also has constructors for two or three
        /// types, which fill m_Type1 and m_Type2.
        /// </summary>
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}

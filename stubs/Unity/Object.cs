// Stand-in for the Unity engine (UnityEngine.Object, ScriptableObject, Resources): object identity and
// lifetime, Instantiate as a deep copy, for the mod's calls; not the engine.
//
// A destroyed object compares equal to null and tests false. Destroy takes effect when the loop ends
// the frame (EngineLoop), after its time when one is given; DestroyImmediate at once.
// Copies (Instantiate, CloneForPrefab): every component's instance fields are copied by reflection,
// except delegates (events) and [NonSerialized] fields, which keep the new object's own values.
// Arrays, lists and dictionaries are copied; a reference to an object of the copied hierarchy, also
// inside them or inside a struct, is pointed at its copy; every other reference is shared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61,
    }

    public class Object
    {
        static int lastId;
        // Every object not yet destroyed, in creation order.
        internal static readonly List<Object> all = new List<Object>();

        internal int id;
        internal bool destroyed;
        string objectName = "";

        public Object()
        {
            Register();
        }

        void Register()
        {
            id = ++lastId;
            all.Add(this);
        }

        public string name { get => GetName(); set => SetName(value); }
        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static implicit operator bool(Object exists) => !IsNull(exists);
        public static bool operator ==(Object x, Object y) =>
            IsNull(x) || IsNull(y) ? IsNull(x) && IsNull(y) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsNull(this);
        public override int GetHashCode() => id;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj)) EngineLoop.destroys.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) obj.DestroyNow();
        }

        internal virtual void DestroyNow() => destroyed = true;

        // One scene that never unloads: nothing to do.
        public static void DontDestroyOnLoad(Object target) { }

        // The live components of type T on active GameObjects in the scene (not prefabs).
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Array.FindAll(Resources.FindObjectsOfTypeAll<T>(), o => o is Component c && c.gameObject.running);

        public static T Instantiate<T>(T original) where T : Object => Copy(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Copy(original, t => t.SetParent(parent, worldPositionStays), false, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Copy(original, t => t.SetPositionAndRotation(position, rotation), false, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Copy(original, t =>
            {
                t.SetParent(parent, false);
                t.SetPositionAndRotation(position, rotation);
            }, false, null);

        // Stand-in only (for the library's PrefabAPI.InstantiateClone): a copy of the prefab's hierarchy
        // that is itself a prefab, kept out of the scene, so no Awake or OnEnable runs on it.
        public static GameObject CloneForPrefab(GameObject original, string name) => Copy(original, null, true, name);

        static T Copy<T>(T original, Action<Transform> place, bool prefab, string name) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component component ? component.gameObject : original as GameObject;
            if (source is null)
            {
                Object asset = original.CopyAsset();
                asset.name = original.name + "(Clone)";
                return (T)asset;
            }
            var map = new Dictionary<Object, Object>(new ByReference());
            GameObject copy;
            GameObject.suspended++;
            try
            {
                copy = CopyTree(source, null, map);
                // A component's fields up to Component; a transform's up to Transform, whose pose and
                // children the tree copy has set.
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component from) CopyFields(from, pair.Value, from is Transform ? typeof(Transform) : typeof(Component), map);
                }
                copy.prefab = prefab;
                copy.name = name ?? source.name + "(Clone)";
                place?.Invoke(copy.transform);
            }
            finally
            {
                GameObject.suspended--;
            }
            copy.Sync();
            return (T)map[original];
        }

        // A memberwise copy of an asset (mesh, material, ...), with its own arrays and collections.
        internal virtual Object CopyAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.Register();
            CopyFields(this, copy, typeof(Object), null);
            return copy;
        }

        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, activeSelfField = source.activeSelf, tag = source.tag };
            Transform from = source.transform, to = copy.transform;
            if (from is RectTransform) to = copy.UseRectTransform();
            map[source] = copy;
            map[from] = to;
            if (parent) to.SetParent(parent, false);
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var made = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(made);
                map[c] = made;
            }
            foreach (Transform child in from) CopyTree(child.gameObject, to, map);
            return copy;
        }

        // The object's fields, from its own type up to (not including) stop.
        static void CopyFields(Object from, Object to, Type stop, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != stop; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (Copied(f)) f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static bool Copied(FieldInfo f) => !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array array:
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                        return copy;
                    }
                case IList list when value.GetType().IsGenericType:
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list) copy.Add(CopyValue(item, map));
                        return copy;
                    }
                case IDictionary dictionary when value.GetType().IsGenericType:
                    {
                        var copy = (IDictionary)Activator.CreateInstance(value.GetType());
                        foreach (DictionaryEntry e in dictionary) copy[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                        return copy;
                    }
            }
            Type type = value.GetType();
            if (!type.IsValueType || Plain(type)) return value;
            // A boxed copy, so a box shared with the original (in a list of objects) stays as it was.
            value = RuntimeHelpers.GetObjectValue(value);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!Plain(f.FieldType)) f.SetValue(value, CopyValue(f.GetValue(value), map));
            }
            return value;
        }

        static readonly Dictionary<Type, bool> plain = new Dictionary<Type, bool>();

        // Whether values of the type hold no references that a copy would have to point elsewhere.
        static bool Plain(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
            if (!type.IsValueType) return false;
            if (plain.TryGetValue(type, out bool known)) return known;
            bool result = true;
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                result &= Plain(f.FieldType);
            }
            return plain[type] = result;
        }

        sealed class ByReference : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
            public int GetHashCode(Object o) => RuntimeHelpers.GetHashCode(o);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public sealed class Resources
    {
        // Every loaded object of the type: scene objects, prefabs and assets alike.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object o in Object.all)
            {
                if (o is T t && !o.destroyed) found.Add(t);
            }
            return found.ToArray();
        }
    }
}

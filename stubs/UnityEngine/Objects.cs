// Stand-in for the 3D engine's object model (not a rebuild): objects, components, the transform
// hierarchy, behaviours with coroutines, box colliders and prefab cloning, just as far as the game calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>An object of a cleared scene is destroyed: like a missing one, it compares equal to null.</summary>
    public class Object
    {
        string ownName;
        internal bool destroyed;

        public virtual string name { get { return ownName; } set { ownName = value; } }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            return a ? ReferenceEquals(a, b) : !b;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original);
        }

        public override string ToString()
        {
            return name;
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            EngineLoop.gameObjects.Add(this);
            EngineLoop.Attach(this, new Transform());
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
                EngineLoop.ActivationChanged(this, !was);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            EngineLoop.Attach(this, c);
            if (EngineLoop.running && activeInHierarchy)
                EngineLoop.Wake(c as MonoBehaviour);
            return c;
        }

        public bool CompareTag(string t)
        {
            // A tag that is not defined just compares false in this stub, unlike Unity, which
            // reports an error.
            return tag == t;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public bool CompareTag(string t)
        {
            return owner.tag == t;
        }
    }

    public enum Space { World, Self }

    /// <summary>World position is the parent's world position plus the local one: no rotation or scale is passed down.</summary>
    public class Transform : Component
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            bool was = gameObject.activeInHierarchy;
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            if (worldPositionStays)
                position = world;
            if (was != gameObject.activeInHierarchy)
                EngineLoop.ActivationChanged(gameObject, !was);
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            // relativeTo is ignored, so Space.World also turns about the object's own axes here,
            // unlike Unity, which turns about world axes.
            rotation = rotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            rotation = rotation * Quaternion.AngleAxis(angle, axis);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, enableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because " + name + " is inactive");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.done = true;
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(c => c.owner == this);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal int startFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Every collider is a box: center and size, scaled by the transform's lossyScale.</summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public Vector3 center;
        public Vector3 size = Vector3.one;
        [NonSerialized] internal int id;
    }

    public class BoxCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>Instantiate: clones a whole hierarchy; fields that point into it (also inside arrays and lists) point at the clones.</summary>
    static class Cloner
    {
        public static Object Clone(Object original)
        {
            GameObject root = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<Component>();
            GameObject copy = CloneTree(root, map, pairs);
            copy.transform.localPosition = root.transform.position;
            copy.name = root.name + "(Clone)";
            foreach (Component c in pairs)
                CopyFields(c, (Component)map[c], map);
            if (EngineLoop.running && copy.activeInHierarchy)
                EngineLoop.ActivationChanged(copy, true);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<Component> pairs)
        {
            var go = new GameObject(src.name) { tag = src.tag, active = src.active };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localScale = src.transform.localScale;
            go.transform.rotation = src.transform.rotation;
            foreach (Component c in src.components.Skip(1))
            {
                var clone = (Component)Activator.CreateInstance(c.GetType());
                EngineLoop.Attach(go, clone);
                map[c] = clone;
                pairs.Add(c);
            }
            for (int i = 0; i < src.transform.childCount; i++)
                CloneTree(src.transform.GetChild(i).gameObject, map, pairs).transform.SetParent(go.transform, false);
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            // The walk stops at MonoBehaviour, so Behaviour.enabled is never copied for scripts,
            // and a disabled MonoBehaviour is cloned enabled, unlike Unity.
            for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields are copied too, and a plain class object is shared by
                    // reference rather than copied, unlike Unity, which copies only serialized
                    // fields and gives each serializable class object its own copy.
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                        f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null)
                return null;
            if (map.TryGetValue(value, out object clone))
                return clone;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                    copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }
}

// Stand-in for Unity's Object/GameObject/Component model, not the real UnityEngine package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    // Every live component in creation order; destroyed ones are dropped lazily.
    internal static readonly List<Component> components = new();
    static readonly Dictionary<(Type, string), MethodInfo> methods = new();
    static bool dirty;
    internal bool destroyed;

    string objectName;

    // A component's name is its GameObject's name, as in Unity.
    public string name
    {
        get => this is Component c ? c.gameObject.name : objectName;
        set
        {
            if (this is Component c)
                c.gameObject.name = value;
            else
                objectName = value;
        }
    }

    static bool alive(Object o) => (object)o != null && !o.destroyed;

    public static bool operator ==(Object a, Object b)
    {
        bool aNull = !alive(a), bNull = !alive(b);
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => alive(o);
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// Takes effect at once: the object, and for a GameObject its whole subtree, equals null
    /// straight away and no OnDestroy is sent, whereas Unity delays destruction to the end of the
    /// frame and calls OnDestroy.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (!alive(obj))
            return;
        if (obj is GameObject go)
        {
            go.transform.parentT?.children.Remove(go.transform);
            destroyTree(go);
        }
        else if (obj is Transform)
            Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
        else if (obj is Component c)
        {
            c.destroyed = dirty = true;
            c.gameObject.comps.Remove(c);
        }
        else
            obj.destroyed = true;
    }

    static void destroyTree(GameObject go)
    {
        go.destroyed = dirty = true;
        foreach (var t in go.transform.children.ToArray())
            destroyTree(t.gameObject);
        foreach (var c in go.comps)
            c.destroyed = true;
    }

    public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

    /// <summary>
    /// Clones are shallow member copies, so reference fields are shared with the original and
    /// references between objects in the copied tree still point at the originals, which Unity
    /// remaps to the clones; a clone also keeps the original's world position under a new parent,
    /// where Unity by default places it relative to the parent.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        if (!alive(original))
            throw new ArgumentException("The Object you want to instantiate is null.");
        var source = original as GameObject ?? (original as Component)?.gameObject;
        if (source == null)
        {
            var copy = (Object)original.MemberwiseClone();
            copy.destroyed = false;
            return (T)copy;
        }
        var clone = cloneTree(source, parent);
        clone.name = source.name + "(Clone)";
        clone.awakeTree();
        if (original is Component oc)
            return (T)(Object)clone.comps[source.comps.IndexOf(oc)];
        return (T)(Object)clone;
    }

    static GameObject cloneTree(GameObject source, Transform parent)
    {
        var go = (GameObject)source.MemberwiseClone();
        go.destroyed = false;
        go.comps = new();
        foreach (var c in source.comps)
        {
            var k = (Component)c.MemberwiseClone();
            k.destroyed = k.awoken = k.started = false;
            go.attach(k);
        }
        var t = go.transform = (Transform)go.comps[0];
        t.children = new();
        (t.parentT = parent)?.children.Add(t);
        foreach (var child in source.transform.children)
            cloneTree(child.gameObject, t);
        return go;
    }

    internal static Component[] snapshot()
    {
        if (dirty)
            components.RemoveAll(c => c.destroyed);
        dirty = false;
        return components.ToArray();
    }

    static IEnumerable<T> live<T>() =>
        components.Where(c => !c.destroyed && c is T && c.gameObject.activeInHierarchy).Cast<T>();

    public static T FindObjectOfType<T>() where T : Object => live<T>().FirstOrDefault();
    public static T FindFirstObjectByType<T>() where T : Object => live<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object => live<T>().ToArray();

    // Calls a message method (Awake, Start, Update...) if the component's class has one,
    // reporting any exception through Debug.LogException as Unity does.
    internal static void invoke(Component c, string method)
    {
        var type = c.GetType();
        if (!methods.TryGetValue((type, method), out var m))
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public |
                BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; m == null && t != typeof(Component); t = t.BaseType)
                m = t.GetMethod(method, flags, null, Type.EmptyTypes, null);
            methods[(type, method)] = m;
        }
        try
        {
            m?.Invoke(c, null);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException ?? e);
        }
    }
}

public class GameObject : Object
{
    internal List<Component> comps = new();

    public GameObject() : this("New Game Object") { }

    public GameObject(string name)
    {
        this.name = name;
        transform = attach(new Transform());
    }

    public Transform transform { get; internal set; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy =>
        activeSelf && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

    internal T attach<T>(T c) where T : Component
    {
        c.gameObject = this;
        comps.Add(c);
        components.Add(c);
        return c;
    }

    public T AddComponent<T>() where T : Component
    {
        var c = attach((T)Activator.CreateInstance(typeof(T), true));
        if (activeInHierarchy)
        {
            c.awoken = true;
            invoke(c, "Awake");
        }
        return c;
    }

    public T GetComponent<T>()
    {
        foreach (var c in comps)
            if (c is T t)
                return t;
        return default;
    }

    /// <summary>
    /// Only stores the flag and runs Awake on newly active components; Unity also sends OnEnable or
    /// OnDisable.
    /// </summary>
    public void SetActive(bool value)
    {
        activeSelf = value;
        awakeTree();
    }

    // Runs Awake on every not yet awoken component now active in hierarchy.
    internal void awakeTree()
    {
        if (destroyed || !activeInHierarchy)
            return;
        foreach (var c in comps.ToArray())
            if (!c.awoken && !c.destroyed)
            {
                c.awoken = true;
                invoke(c, "Awake");
            }
        foreach (var t in transform.children.ToArray())
            t.gameObject.awakeTree();
    }
}

public class Component : Object
{
    internal bool awoken, started;

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInParent<T>()
    {
        for (var t = transform; t != null; t = t.parentT)
        {
            var c = t.gameObject.GetComponent<T>();
            if (c != null)
                return c;
        }
        return default;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        collect(gameObject, found, includeInactive);
        return found.ToArray();
    }

    static void collect<T>(GameObject go, List<T> found, bool includeInactive)
    {
        found.AddRange(go.comps.OfType<T>());
        foreach (var t in go.transform.children)
            if (includeInactive || t.gameObject.activeSelf)
                collect(t.gameObject, found, includeInactive);
    }
}

public class Behaviour : Component { }

public class MonoBehaviour : Behaviour { }

public class Transform : Component
{
    internal Transform parentT;
    internal List<Transform> children = new();

    internal Transform() { }

    Vector3 worldPosition;

    // World values are stored directly; a move takes the children along by the same offset
    // (rotation is not passed on).
    public Vector3 position
    {
        get => worldPosition;
        set
        {
            var offset = value - worldPosition;
            worldPosition = value;
            foreach (var child in children)
                child.position += offset;
        }
    }
    public Vector3 eulerAngles { get; set; }

    public Vector3 forward
    {
        get
        {
            float x = eulerAngles.x * Mathf.Deg2Rad, y = eulerAngles.y * Mathf.Deg2Rad;
            return new Vector3(MathF.Sin(y) * MathF.Cos(x), -MathF.Sin(x), MathF.Cos(y) * MathF.Cos(x));
        }
    }

    public Transform parent
    {
        get => parentT;
        set => SetParent(value);
    }

    public void SetParent(Transform p)
    {
        parentT?.children.Remove(this);
        parentT = p;
        p?.children.Add(this);
        gameObject.awakeTree();
    }
}

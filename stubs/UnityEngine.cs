// Stand-in for the Unity engine: a scene of live objects, frames with Start and coroutines, Unity's null for destroyed objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    internal static readonly List<GameObject> scene = new();
    internal bool destroyed;

    public static bool operator ==(Object a, Object b) => a?.destroyed ?? true ? b?.destroyed ?? true : (object)a == b;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o != null;

    /// <summary>
    /// Takes effect at once; Unity destroys the object after the current frame's update.
    /// </summary>
    public static void Destroy(Object o)
    {
        o.destroyed = true;
        if (o is GameObject g && scene.Remove(g)) g.components.ForEach(c => c.destroyed = true);
    }

    public static void DontDestroyOnLoad(Object o) => ((GameObject)o).kept = true;

    public static T FindFirstObjectByType<T>() => Components<T>().FirstOrDefault();
    internal static IEnumerable<T> Components<T>() => scene.SelectMany(g => g.components).OfType<T>();

    public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        var g = new GameObject(prefab.name + "(Clone)") { transform = { position = position, rotation = rotation } };
        foreach (var c in prefab.components)
        {
            var n = g.Add((Component)Activator.CreateInstance(c.GetType()));
            for (var t = c.GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && (f.FieldType.IsValueType
                        || f.FieldType == typeof(string) || f.FieldType.IsSubclassOf(typeof(Object))))
                        f.SetValue(n, f.GetValue(c));
        }
        g.components.ForEach(c => c.Send("Awake"));
        return g;
    }
}

public class GameObject : Object
{
    public string name;
    public readonly Transform transform = new();
    internal readonly List<Component> components = new();
    internal bool kept;
    private readonly bool prefab;

    // A prefab stays out of the scene: it is not found, unloaded or started.
    public GameObject(string name = "GameObject", bool prefab = false)
    {
        (this.name, this.prefab) = (name, prefab);
        if (!prefab) scene.Add(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var c = Add(new T());
        if (!prefab) c.Send("Awake");
        return c;
    }

    internal T Add<T>(T c) where T : Component
    {
        c.gameObject = this;
        components.Add(c);
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    /// <summary>
    /// A missing method is silently skipped; Unity's SendMessage by default logs an error when no
    /// component has it.
    /// </summary>
    public void SendMessage(string method, object value = null) => components.ForEach(c => c.Send(method, value == null ? null : [value]));
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    /// <summary>
    /// Searches only this object; Unity's GetComponentInParent also walks up the parents.
    /// </summary>
    public T GetComponentInParent<T>() => GetComponent<T>();
    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    internal void Send(string method, object[] args = null) => GetType().GetMethod(method, All)?.Invoke(this, args);
}

public class MonoBehaviour : Component
{
    public bool enabled = true;
    internal bool started;
    private readonly List<(IEnumerator routine, float wait)> routines = new();

    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext()) routines.Add((routine, (routine.Current as WaitForSeconds)?.seconds ?? 0));
    }

    internal void Tick(float seconds)
    {
        var due = routines.ToArray();
        routines.Clear();
        foreach (var (routine, wait) in due)
            if (wait > seconds) routines.Add((routine, wait - seconds));
            else if (!destroyed) StartCoroutine(routine);
    }
}

// Unity's player loop: one frame of the given length.
public static class PlayerLoop
{
    public static void Frame(float seconds)
    {
        foreach (var b in Object.Components<MonoBehaviour>().ToArray())
        {
            if (b.destroyed) continue;
            // Start is sent even to disabled behaviours; Unity calls Start only once the script is
            // enabled.
            if (!b.started) { b.started = true; b.Send("Start"); }
            b.Tick(seconds);
        }
    }
}

public class Transform
{
    public Vector3 position;
    public Quaternion rotation;
}

public record struct Vector3(float x, float y, float z)
{
    public override string ToString() => $"({x}, {y}, {z})";
    public static float Distance(Vector3 a, Vector3 b) => new System.Numerics.Vector3(a.x - b.x, a.y - b.y, a.z - b.z).Length();
}

public struct Quaternion;
public class Collider : Component;
public record WaitForSeconds(float seconds);
public class SerializeField : Attribute;
public class HeaderAttribute(string header) : Attribute;

public static class Physics
{
    /// <summary>
    /// Tests only each collider's transform position against the radius; Unity tests the collider's
    /// shape.
    /// </summary>
    public static Collider[] OverlapSphere(Vector3 position, float radius) =>
        Object.Components<Collider>().Where(c => Vector3.Distance(c.transform.position, position) <= radius).ToArray();
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.WriteLine("ERROR: " + message);
}

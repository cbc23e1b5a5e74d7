/*
 * Stand-in for the Unity engine (UnityEngine): only the members that the mod, the game's stand-in
 * classes, the example and the tests call. Engine.RunFrame takes the place of Unity's player loop:
 * the host calls it once a frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public enum KeyCode { None = 0, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public class Object
    {
        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object exists) => exists != null;

        // There are no scene loads here, so every object already lives on.
        public static void DontDestroyOnLoad(Object target) { }

        // Takes a GameObject out of the scene: its behaviours get no more frames.
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) GameObject.scene.Remove(go);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            scene.Add(this);
        }

        public string name { get; set; }
        public Transform transform { get; }

        // Awake, then OnEnable, run at once, as in Unity.
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            Engine.Call(c, "Awake");
            if (c is Behaviour) Engine.Call(c, "OnEnable");
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        internal bool started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r; this.g = g; this.b = b; a = 1f;
        }

        public static Color white => new Color(1f, 1f, 1f);

        public override string ToString() => FormattableString.Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Sqrt(float f) => MathF.Sqrt(f);
    }

    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)source.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static KeyCode pressed;

        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == pressed;
    }

    public static class Engine
    {
        // One frame: Start for each behaviour new to the loop, then every Update, then every
        // LateUpdate, with the frame's time step in Time and its key seen by Input.GetKeyDown.
        public static void RunFrame(float deltaTime, KeyCode pressed = KeyCode.None)
        {
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            Input.pressed = pressed;
            var live = GameObject.scene.SelectMany(go => go.components).OfType<Behaviour>().ToList();
            foreach (var b in live.Where(b => b.enabled && !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in live.Where(b => b.enabled)) Call(b, "Update");
            foreach (var b in live.Where(b => b.enabled)) Call(b, "LateUpdate");
            Input.pressed = KeyCode.None;
        }

        // Unity finds these methods by name, private ones included.
        internal static void Call(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, null);
    }
}

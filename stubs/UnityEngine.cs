// Stand-in for the engine (Unity, as the IL2CPP wrappers show it): objects, components and a frame
// loop that advances Time and calls each live component's Update and then OnGUI; Input answers from
// the keys of the current frame; GUI.Label keeps the text drawn that frame. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        // The live objects, in the order they were made.
        internal static readonly List<Object> Live = new();
        bool destroyed;
        public string name = "";

        public Object() : this(IntPtr.Zero) { }
        public Object(IntPtr ptr) : base(ptr) { Live.Add(this); }

        /// <summary>
        /// Unity's Destroy waits until the end of the frame, but this one marks the object and
        /// drops it from Live at once, so Engine.Frame skips it from then on, even later in the
        /// same frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            Live.Remove(obj);
        }

        // As in the engine, a destroyed object equals null.
        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public class ScriptableObject : Object { }

    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation;
    }

    public class GameObject : Object
    {
        public Transform transform { get; } = new Transform();
        public GameObject(string name) { this.name = name; }
    }

    public class Component : Object
    {
        /// <summary>
        /// Each component here has its own Transform, whereas in Unity a component's transform is
        /// the one of its GameObject.
        /// </summary>
        public Transform transform { get; } = new Transform();
        public Component() { }
        public Component(IntPtr ptr) : base(ptr) { }
    }

    public class MonoBehaviour : Component
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr ptr) : base(ptr) { }
    }

    public class RectTransform : Component { }
    public class Sprite : Object { }

    // The frame loop: each frame sets Time, the keys held and pressed, then runs Update on every live
    // MonoBehaviour and OnGUI on every one after that.
    public static class Engine
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Frame(params KeyCode[] pressed) => Frame(1f / 30f, pressed);

        public static void Frame(float seconds, params KeyCode[] pressed)
        {
            Time.deltaTime = seconds;
            Time.unscaledTime += seconds;
            Input.Keys = pressed;
            GUI.Labels.Clear();
            var behaviours = Object.Live.OfType<MonoBehaviour>().ToList();
            foreach (var m in behaviours) Call(m, "Update");
            foreach (var m in behaviours) Call(m, "OnGUI");
            Input.Keys = Array.Empty<KeyCode>();
        }

        // Real seconds of frames, 30 a second.
        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds * 30f); i++) Frame();
        }

        static void Call(MonoBehaviour m, string name)
        {
            if (Object.Live.Contains(m)) m.GetType().GetMethod(name, Any, null, Type.EmptyTypes, null)?.Invoke(m, null);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Input
    {
        internal static KeyCode[] Keys = Array.Empty<KeyCode>();
        public static bool GetKey(KeyCode key) => Keys.Contains(key);
        /// <summary>
        /// This is true for every key held in the frame, just like GetKey, whereas Unity's
        /// GetKeyDown is true only in the frame the key goes down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => Keys.Contains(key);
    }

    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Comma, Period, Escape, LeftControl, RightControl, LeftShift, RightShift, LeftAlt, RightAlt,
        JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
    }

    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Il2CppSystem.Type type) =>
            Object.Live.Where(type.Managed.IsInstanceOfType).ToArray();
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static float Distance(Vector3 a, Vector3 b) =>
            MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion { public float x, y, z, w; }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)MathF.Round(f);
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080, whereas Unity reports the real screen size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; } = new GUIStyleState();
        public int fontSize;
        // Text is measured at half the font size a character, one font size high.
        public Vector2 CalcSize(GUIContent content) => new Vector2(content.text.Length * fontSize * 0.5f, fontSize);
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent("");
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public static class GUI
    {
        // The labels drawn this frame.
        public static readonly List<string> Labels = new();
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        public static void Label(Rect position, string text, GUIStyle style) => Labels.Add(text);
    }
}

// A plain stand-in for the Unity engine's scene objects, components and services (UnityEngine),
// written for this project's scripts from what they call; it is not the engine. It draws
// nothing, plays no sound, and its physics is a flat ground at y = 0.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>Clones the object with its children and components; references inside it point at the clone.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            var map = new Dictionary<object, object>();
            var clone = original.CloneInto(map, null);
            foreach (var component in map.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                        | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        // Only fields that hold a single Object are remapped. Lists and arrays are
                        // shared with the original through MemberwiseClone and still point at it,
                        // whereas Unity's copy remaps serialized references inside them too.
                        if (value is Object && map.TryGetValue(value, out var inside)) field.SetValue(component, inside);
                    }
                }
            }
            foreach (var component in map.Values.OfType<Component>()) PlayerLoop.Added(component);
            return clone;
        }

        /// <summary>
        /// Only a GameObject can be passed here, because any other Object fails the cast and
        /// throws. Unity's Destroy also takes components and assets.
        /// </summary>
        public static void Destroy(Object obj) => PlayerLoop.Destroy((GameObject)obj);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        bool _active = true;
        public int layer;
        public Transform transform { get; private set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = Attach(new Transform());
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            if (component is Transform replacement)
            {
                Components.Remove(transform);
                transform = replacement;
            }
            Attach(component);
            PlayerLoop.Added(component);
            return component;
        }

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            PlayerLoop.ActiveChanged(this);
        }

        internal GameObject CloneInto(Dictionary<object, object> map, Transform parent)
        {
            // Every cloned child also gets "(Clone)" appended to its name here; in Unity only the
            // root of the copy is renamed.
            var clone = new GameObject(name + "(Clone)") { _active = _active, layer = layer };
            map[this] = clone;
            map[transform] = clone.transform;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.transform.localScale = transform.localScale;
            clone.transform.SetParentKeepingLocal(parent);
            foreach (var component in Components.Where(c => c != transform))
                map[component] = clone.Attach(component.Copy());
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.CloneInto(map, clone.transform);
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken, Started;
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
    }

    public class ScriptableObject : Object { }

    public class Transform : Component
    {
        Transform _parent;
        readonly List<Transform> _children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition);
            set
            {
                if (_parent == null) { localPosition = value; return; }
                var local = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
                var scale = _parent.lossyScale;
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        /// <summary>Keeps the world position, rotation and scale, as the engine does.</summary>
        public Transform parent
        {
            get => _parent;
            set
            {
                Vector3 worldPosition = position, worldScale = lossyScale;
                Quaternion worldRotation = rotation;
                SetParentKeepingLocal(value);
                position = worldPosition;
                rotation = worldRotation;
                var scale = _parent == null ? Vector3.one : _parent.lossyScale;
                localScale = new Vector3(worldScale.x / scale.x, worldScale.y / scale.y, worldScale.z / scale.z);
            }
        }

        internal void SetParentKeepingLocal(Transform value)
        {
            _parent?._children.Remove(this);
            _parent = value;
            value?._children.Add(this);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }

    public class RectTransform : Transform { }

    public class Coroutine
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal int ResumeFrame;
        internal float ResumeTime;
        internal bool Done;
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _properties = new();
        public Material() { }
        public Material(Material source) { _properties = new(source._properties); }
        public void SetFloat(string property, float value) => _properties[property] = value;
        public void SetColor(string property, Color value) => _properties[property] = value;
        public float GetFloat(string property) => _properties.TryGetValue(property, out var v) ? (float)v : 0;
        public Color GetColor(string property) => _properties.TryGetValue(property, out var v) ? (Color)v : default;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
    }

    public class MeshFilter : Component { public Mesh mesh; }
    public class MeshCollider : Component { public Mesh sharedMesh; }

    public class Renderer : Component
    {
        Material _material;
        bool _ownMaterial;

        /// <summary>Reading it gives this renderer its own copy of the material, as the engine does.</summary>
        public Material material
        {
            get
            {
                if (!_ownMaterial && _material != null) (_material, _ownMaterial) = (new Material(_material), true);
                return _material;
            }
            set => (_material, _ownMaterial) = (value, false);
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];
        public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, value); }
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float volume = 1, pitch = 1;
        /// <summary>
        /// This plays nothing; in Unity it plays the clip once on this source.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
    }

    public class AudioLowPassFilter : Behaviour { public float cutoffFrequency = 5000; }
    public class Camera : Behaviour { }

    public class CharacterController : Component
    {
        public float radius = 0.5f;

        /// <summary>Moves the transform and stops it on the flat ground at y = 0.</summary>
        public void Move(Vector3 motion)
        {
            var next = transform.position + motion;
            if (next.y < 0) next.y = 0;
            transform.position = next;
        }
    }

    public struct LayerMask { }

    public static class Physics
    {
        /// <summary>
        /// The layer mask is ignored and only the ground plane counts, while Unity tests the sphere
        /// against every collider in the mask.
        /// </summary>
        public static bool CheckSphere(Vector3 position, float radius, LayerMask layerMask) => position.y - radius <= 0;
    }

    public enum KeyCode
    {
        Return = 13, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
    }

    public static class Input
    {
        static KeyCode[] _held = new KeyCode[0];
        static bool _down;

        /// <summary>Set by the host before each frame: the keys held, and whether they go down on it.</summary>
        public static void SetKeys(KeyCode[] held, bool goDown) => (_held, _down) = (held, goDown);

        public static bool GetKeyDown(KeyCode key) => _down && _held.Contains(key);
        /// <summary>
        /// Only "Jump" is mapped, to Space, and every other button name gives false; Unity reads
        /// the names from its input settings and throws on an unknown one.
        /// </summary>
        public static bool GetButtonDown(string button) => button == "Jump" && GetKeyDown(KeyCode.Space);

        /// <summary>
        /// Any axis name other than "Horizontal" reads as the vertical axis, while Unity throws on
        /// a name it does not define.
        /// </summary>
        public static float GetAxisRaw(string axis)
        {
            float Held(KeyCode arrow, KeyCode letter) => _held.Contains(arrow) || _held.Contains(letter) ? 1 : 0;
            return axis == "Horizontal"
                ? Held(KeyCode.RightArrow, KeyCode.D) - Held(KeyCode.LeftArrow, KeyCode.A)
                : Held(KeyCode.UpArrow, KeyCode.W) - Held(KeyCode.DownArrow, KeyCode.S);
        }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public enum LogType { Log, Exception }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
            Application.Report(message.ToString(), LogType.Log);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine(exception);
            Application.Report(exception.ToString(), LogType.Exception);
        }
    }

    public static class Application
    {
        public static event Action<string, string, LogType> logMessageReceived;
        internal static bool HasQuit;
        /// <summary>
        /// The stack trace argument is always an empty string, whereas Unity passes the real stack
        /// trace.
        /// </summary>
        internal static void Report(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
        public static void Quit() => HasQuit = true;
    }

    public static class Time
    {
        public static float deltaTime => PlayerLoop.FrameTime;
        /// <summary>
        /// This gives the frame time. In Unity the fixed timestep is a separate setting that does
        /// not follow the frame.
        /// </summary>
        public static float fixedDeltaTime => PlayerLoop.FrameTime;
        public static float time { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}

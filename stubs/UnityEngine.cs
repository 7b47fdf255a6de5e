// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.SceneManagement): the
// object model, life cycle, frame clock, coroutines and asset loading that the game's scripts use, so
// they run for real without the engine. Nothing is rendered; PlayerLoop.Frame is the engine's frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Clones the whole hierarchy with its components and their serialized fields; fields that
        /// referred inside the original point at the clone's counterparts. The clone wakes at once.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = Clone(original as GameObject ?? ((Component)(object)original).gameObject, map);
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                for (Type type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) continue;
                        object value = field.GetValue(pair.Key);
                        // Values that are not engine objects are copied by reference, so a List
                        // field ends up shared by the original and its clone. Unity serializes
                        // such a field and gives the clone its own copy.
                        field.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out Object inside) ? inside : value);
                    }
                }
            }
            clone.transform.SetParent(parent, false);
            PlayerLoop.Wake(clone.GetComponentsInChildren<MonoBehaviour>());
            return (T)map[original];
        }

        static GameObject Clone(GameObject original, Dictionary<Object, Object> map)
        {
            // The clone keeps the original's name; Unity adds "(Clone)" to the root's name.
            var clone = new GameObject(original.name);
            clone.SetActive(original.activeSelf);
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (Component component in original.components.Skip(1))
            {
                map[component] = clone.Add((Component)Activator.CreateInstance(component.GetType()));
            }
            foreach (Transform child in original.transform.children)
            {
                Clone(child.gameObject, map).transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        /// <summary>Destroys a GameObject at the end of the frame.</summary>
        public static void Destroy(Object obj) => PlayerLoop.destroying.Add((GameObject)obj);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            PlayerLoop.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            Add(new RectTransform());
            PlayerLoop.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only flips the flag. Unity runs Awake and OnEnable at once when an object becomes
        /// active; here Awake waits for the next Frame, and OnEnable and OnDisable never run.
        /// </summary>
        public void SetActive(bool value) => active = value;

        /// <summary>
        /// The new component's Awake waits for the next Frame or an Instantiate; Unity runs it
        /// inside AddComponent when the object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Includes children on inactive objects, unlike Unity, whose default skips them.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        /// <summary>The first active object with this name.</summary>
        public static GameObject Find(string name) => PlayerLoop.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    /// <summary>Hierarchy and a plain stored position: no layout, no local/world math.</summary>
    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 position;

        public Transform parent => parentTransform;
        public int childCount => children.Count;

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(Math.Min(index, parentTransform.children.Count), this);
        }

        /// <summary>A direct child by name.</summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>Runs the coroutine at once up to its first yield.</summary>
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Resume(new PlayerLoop.Routine { owner = this, steps = routine });
    }

    public class ScriptableObject : Object { }

    /// <summary>A named blank placeholder: there is no art.</summary>
    public class Sprite : Object { }

    /// <summary>A named blank placeholder: there is no sound.</summary>
    public class AudioClip : Object { }

    /// <summary>A device stand-in: remembers the clip it last played.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip lastPlayed { get; private set; }

        public void PlayOneShot(AudioClip clip) => lastPlayed = clip;
    }

    public class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts = true;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 operator *(Vector2 v, float d) => new Vector2(v.x * d, v.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>The maximum is excluded.</summary>
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Resources
    {
        /// <summary>Reads "Resources/path.json" beside the program into the asset's fields; null when missing.</summary>
        public static T Load<T>(string path) where T : Object, new()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            var asset = new T();
            foreach (JsonProperty property in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject())
            {
                FieldInfo field = typeof(T).GetField(property.Name);
                field.SetValue(asset, property.Value.Deserialize(field.FieldType));
            }
            return asset;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    /// <summary>
    /// The engine's part: one call to Frame advances a frame by the given time: Awake, Start and
    /// Update, waiting coroutines, tweens, then that frame's Destroy calls.
    /// </summary>
    public static class PlayerLoop
    {
        internal class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator steps;
            internal float resumeAt;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroying = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static float time;

        public static void Frame(float deltaTime)
        {
            time += deltaTime;
            var behaviours = Behaviours();
            Wake(behaviours);
            behaviours = behaviours.Where(b => b.enabled).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Call(behaviour, "Update");
            }
            foreach (Routine routine in routines.ToList())
            {
                // A coroutine keeps running while its owner's object is inactive; Unity stops
                // coroutines when the object is deactivated.
                if (routine.owner.destroyed) routines.Remove(routine);
                else if (time >= routine.resumeAt) Resume(routine);
            }
            DG.Tweening.Tween.UpdateAll(deltaTime);
            DestroyPending();
        }

        static void DestroyPending()
        {
            foreach (GameObject gameObject in destroying.ToList())
            {
                gameObject.transform.SetParent(null, false);
                foreach (GameObject inside in gameObject.GetComponentsInChildren<Transform>().Select(t => t.gameObject))
                {
                    // No OnDestroy message is sent, unlike Unity.
                    inside.destroyed = true;
                    inside.components.ForEach(c => c.destroyed = true);
                    objects.Remove(inside);
                }
            }
            destroying.Clear();
        }

        /// <summary>Destroys every object, coroutine and tween: a new, empty scene.</summary>
        public static void Clear()
        {
            destroying.AddRange(objects.Where(g => g.transform.parent == null));
            DestroyPending();
            routines.Clear();
            DG.Tweening.Tween.running.Clear();
        }

        /// <summary>Awake, once, for each of these behaviours whose object is active.</summary>
        internal static void Wake(IEnumerable<MonoBehaviour> behaviours)
        {
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.awoken && b.gameObject.activeInHierarchy))
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
        }

        static List<MonoBehaviour> Behaviours() => Object.FindObjectsOfType<MonoBehaviour>().ToList();

        static void Call(MonoBehaviour behaviour, string method) =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(behaviour, null);

        internal static void Resume(Routine routine)
        {
            if (routine.steps.MoveNext())
            {
                // Anything other than WaitForSeconds counts as no wait, including a yielded
                // IEnumerator, which Unity would run as a nested coroutine. A routine started
                // during Update gets resumed later in that same Frame, one frame earlier than
                // Unity resumes after yield null.
                routine.resumeAt = time + (routine.steps.Current is WaitForSeconds wait ? wait.seconds : 0);
                if (!routines.Contains(routine)) routines.Add(routine);
            }
            else
            {
                routines.Remove(routine);
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => listeners.ForEach(l => l());
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Only so that the scripts' using resolves: there is one scene, built by the start.</summary>
    public static class SceneManager { }
}

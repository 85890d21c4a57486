// Stand-in for the Unity engine (UnityEngine), which does not run here: only the members the game's code
// calls. The scene is the game objects made since the last Application.LoadLevel; finds see active ones only.
// Objects have no children, so GetComponentInChildren looks at the object itself. PlayerPrefs are kept in
// PlayerPrefs.json in the working folder between runs, as Unity keeps them on the player's machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public static T FindObjectOfType<T>() where T : Component
        {
            return GameObject.Scene.Where(o => o.activeSelf).Select(o => o.GetComponent<T>())
                .FirstOrDefault(c => c != null);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        private readonly List<Component> _components = new List<Component>();

        public string name;
        public string tag = "Untagged";
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            this.transform = this.AddComponent<Transform>();
            Scene.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            return Scene.FirstOrDefault(o => o.activeSelf && o.tag == tag);
        }

        /// <summary>
        /// Only the flag changes here: no OnEnable or OnDisable is called, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            this.activeSelf = value;
        }

        /// <summary>
        /// No Awake or OnEnable runs on the new component here, unlike Unity; a second Transform is
        /// also added here, where Unity refuses it.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            this._components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return this._components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return this.gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return this.gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return this.gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localEulerAngles;

        // Objects have no parents, so the world position is the local one.
        public Vector3 position
        {
            get { return this.localPosition; }
            set { this.localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return Quaternion.Euler(this.localEulerAngles); }
            // The angles are stored as given, while Unity's localEulerAngles reads back normalized
            // to 0 to 360 degrees.
            set { this.localEulerAngles = value.eulerAngles; }
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    // Kept as its Euler angles: nothing here turns or interpolates rotations.
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(Vector3 euler)
        {
            return new Quaternion { eulerAngles = euler };
        }
    }

    public class Camera : Component
    {
        public float farClipPlane = 1000f;
    }

    public class AudioSource : Component
    {
        public float volume = 1f;
    }

    public static class Application
    {
        public static string loadedLevelName { get; private set; } = string.Empty;

        // No scene files here: the level starts empty and the host builds its objects.
        public static void LoadLevel(string name)
        {
            GameObject.Scene.Clear();
            loadedLevelName = name;
        }
    }

    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static readonly Dictionary<string, object> Values = Load();

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out var value) && value is float f ? f : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;
        }

        /// <summary>
        /// Set values reach the file only through Save; Unity also saves them when the application
        /// quits, and this stub does not.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        // Each value is written with a letter for its type: i, f or s.
        public static void Save()
        {
            var file = Values.ToDictionary(p => p.Key,
                p => (p.Value is int ? "i" : p.Value is float ? "f" : "s") +
                     Convert.ToString(p.Value, CultureInfo.InvariantCulture));
            File.WriteAllText(FileName, JsonSerializer.Serialize(file));
        }

        private static Dictionary<string, object> Load()
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(FileName))
                return values;

            foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName)))
            {
                var text = pair.Value.Substring(1);
                values[pair.Key] = pair.Value[0] == 'i' ? int.Parse(text, CultureInfo.InvariantCulture)
                    : pair.Value[0] == 'f' ? float.Parse(text, CultureInfo.InvariantCulture)
                    : (object) text;
            }

            return values;
        }
    }
}

// Stand-in for Unity's UnityEngine, the game's engine: a plain replacement with only the members this project calls.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>Nothing to free without the engine.</summary>
        public static void Destroy(Object obj) { }
    }

    public class MonoBehaviour : Object
    {
        /// <summary>Runs the routine through to its end at once, in place of Unity's frame loop.</summary>
        public void StartCoroutine(IEnumerator routine) { while (routine.MoveNext()) { } }
    }

    public class GameObject : Object
    {
        public GameObject(string name) { this.name = name; }

        /// <summary>Creates the component and calls its Awake, as Unity does when BepInEx loads a plugin.</summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var c = new T();
            // Only Awake runs; Unity also calls OnEnable, and later Start.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }
    }

    public class AudioClip : Object { }

    public enum AudioType { MPEG, OGGVORBIS, WAV }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        /// <summary>A whole number from min up to max, max excluded.</summary>
        public static int Range(int min, int max) { return rng.Next(min, max); }
    }
}

// Stand-in for the Unity engine: scene objects and components, the player loop that runs them,
// time, the data folder and the console. Unity itself does not run here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Objects live in a static list and receive only Start, Update and OnDestroy, looked up by
    /// reflection; AddComponent sends no Awake or OnEnable as Unity does, and a destroyed object
    /// does not compare equal to null as it does in Unity.
    /// </summary>
    public class Object
    {
        public string name { get; set; }

        public static T FindAnyObjectByType<T>() where T : Object =>
            GameObject.Live.SelectMany(g => g.Components).OfType<T>().FirstOrDefault();

        // Immediate here (Unity waits for the end of the frame); OnDestroy is sent to each component.
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                GameObject.Live.Remove(gameObject);
                foreach (var component in gameObject.Components.ToList()) Destroy(component);
            }
            else if (obj is Component component && component.gameObject.Components.Remove(component))
            {
                PlayerLoop.Send(component, "OnDestroy");
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new();
        internal readonly List<Component> Components = new();

        public GameObject(string name)
        {
            this.name = name;
            Live.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object { }

    /// <summary>The player loop: Start once for each new component, then Update, each frame.</summary>
    public static class PlayerLoop
    {
        private static readonly HashSet<Component> Started = new();

        public static void Frame()
        {
            Time.Advance();
            var components = GameObject.Live.SelectMany(g => g.Components).ToList();
            foreach (var component in components.Where(Started.Add)) Send(component, "Start");
            foreach (var component in components.Where(c => c.gameObject.Components.Contains(c))) Send(component, "Update");
        }

        /// <summary>The end of play: every object is destroyed.</summary>
        public static void Quit()
        {
            foreach (var gameObject in GameObject.Live.ToList()) Object.Destroy(gameObject);
        }

        // As in Unity, an exception in a message is logged and the loop goes on.
        internal static void Send(Component component, string message)
        {
            try
            {
                component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null)?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static double _lastFrame = -1;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;

        /// <summary>
        /// Each frame adds the raw wall-clock gap since the last one, with no timeScale and no
        /// maximumDeltaTime cap, both of which Unity applies.
        /// </summary>
        internal static void Advance()
        {
            double now = Clock.Elapsed.TotalSeconds;
            if (_lastFrame >= 0)
            {
                deltaTime = (float)(now - _lastFrame);
                time += deltaTime;
            }
            _lastFrame = now;
        }
    }

    public static class Application
    {
        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") is { Length: > 0 } path
                ? path
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "NoiseTool");
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}

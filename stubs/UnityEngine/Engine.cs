// Stand-in for the Unity engine, not the engine itself: the frame loop that sends the scripts'
// messages, the clock, the log and the data folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The engine's part: what a host calls to play the scene's frames.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();

        /// <summary>An object kept out of the scene, to be cloned with Instantiate.</summary>
        public static GameObject Prefab(string name)
        {
            return new GameObject(name, false);
        }

        /// <summary>
        /// Advances the clock by deltaTime and plays one frame: Start on each behaviour not yet
        /// started, Update then LateUpdate on the started ones, then the destructions that are due.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                if (started.Add(behaviour)) Send(behaviour, "Start");
            }
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in Behaviours())
                {
                    if (started.Contains(behaviour)) Send(behaviour, message);
                }
            }
            foreach (KeyValuePair<Object, float> entry in doomed.Where(entry => entry.Value <= Time.time).ToList())
            {
                doomed.Remove(entry);
                entry.Key.destroyed = true;
                if (entry.Key is GameObject obj)
                {
                    scene.Remove(obj);
                    obj.components.ForEach(component => component.destroyed = true);
                }
                if (entry.Key is Component part) part.gameObject.components.Remove(part);
            }
        }

        /// <summary>Sends OnApplicationQuit to every behaviour in the scene.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in Behaviours()) Send(behaviour, "OnApplicationQuit");
        }

        /// <summary>Empties the scene, as loading a new one does.</summary>
        public static void Clear()
        {
            scene.ForEach(obj => obj.destroyed = true);
            scene.Clear();
            started.Clear();
            doomed.Clear();
        }

        internal static void Destroy(Object obj, float delay)
        {
            doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static List<MonoBehaviour> Behaviours()
        {
            return scene.Where(obj => obj).SelectMany(obj => obj.components.OfType<MonoBehaviour>()).ToList();
        }

        /// <summary>Calls the named method, private or not; what it throws is logged, as the engine does.</summary>
        static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method == null || !behaviour) return;
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }

    public static class Time
    {
        /// <summary>Seconds since the first frame began.</summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        /// <summary>Nothing is drawn: there is no renderer.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Application
    {
        /// <summary>The folder the program runs from.</summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/'); } }
    }
}

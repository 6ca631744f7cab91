// Stand-in for the Unity engine (not the engine's code): the player loop. It builds a scene from a
// registered builder, wakes its objects, runs frames (Start, Update, coroutines, then destroys and
// scene loads at the end of the frame) and keeps what a text screen needs to show.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, Func<bool> ready)> coroutines = new();
        static readonly List<GameObject> doomed = new List<GameObject>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static bool loading;
        internal static string sceneName, pendingScene;

        internal const float FrameTime = 1 / 30f;
        public static float Time { get; private set; }
        public static bool Quit { get; internal set; }
        /// <summary>The names of the clips played, for the screen to show and clear.</summary>
        public static readonly List<string> Sounds = new List<string>();
        public static IEnumerable<GameObject> Objects => scene.Where(o => !o.destroyed && o.activeInHierarchy);
        public static IEnumerable<T> Find<T>() => Objects.SelectMany(o => o.components.OfType<T>());

        /// <summary>Registers the builder of a scene and loads it now.</summary>
        public static void LoadScene(string name, Action build)
        {
            builders[name] = build;
            Quit = false;
            Load(name);
        }

        /// <summary>Takes an object and its children out of the scene, as a prefab asset.</summary>
        public static GameObject Prefab(GameObject root)
        {
            foreach (var o in Tree(root)) { o.asset = true; scene.Remove(o); }
            return root;
        }

        static void Load(string name)
        {
            foreach (var o in scene.ToList()) DestroyNow(o);
            scene.Clear();
            coroutines.Clear();
            doomed.Clear();
            sceneName = name;
            loading = true;
            builders[name]();
            loading = false;
            foreach (var o in scene.ToList()) AwakeIfRunning(o);
        }

        /// <summary>Runs one frame; false once the application has quit.</summary>
        public static bool Frame()
        {
            // Only Awake, Start, Update and OnDestroy are ever called by name here; unlike Unity,
            // no OnEnable, OnDisable, LateUpdate or FixedUpdate runs, and a behaviour has no
            // enabled switch of its own.
            foreach (var b in Behaviours().Where(b => !b.started).ToList())
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in Behaviours().Where(b => b.started).ToList())
            {
                if (b.gameObject.activeInHierarchy) Call(b, "Update");
            }
            foreach (var c in coroutines.ToList())
            {
                // A coroutine of an inactive object is only skipped and resumes once the object is
                // active again, unlike Unity, which stops a behaviour's coroutines when its object
                // is deactivated.
                if (!coroutines.Contains(c) || !c.owner.gameObject.activeInHierarchy || !c.ready()) continue;
                coroutines.Remove(c);
                Step(c.owner, c.routine);
            }
            Time += FrameTime;
            foreach (var o in doomed.ToList()) DestroyNow(o);
            doomed.Clear();
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                Load(name);
            }
            return !Quit;
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            Objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.awoken);

        static IEnumerable<GameObject> Tree(GameObject root) =>
            new[] { root }.Concat(root.transform.children.SelectMany(c => Tree(c.gameObject)));

        static void Call(Component c, string method) =>
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(c, null);

        internal static void Register(GameObject o)
        {
            if (!o.asset) scene.Add(o);
        }

        /// <summary>Wakes what an active object of a running scene holds, and its children.</summary>
        internal static void AwakeIfRunning(GameObject o)
        {
            if (loading || o.asset || !scene.Contains(o) || !o.activeInHierarchy) return;
            foreach (var c in o.components.ToList().Where(c => !c.awoken))
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            foreach (var child in o.transform.children.ToList()) AwakeIfRunning(child.gameObject);
        }

        /// <summary>
        /// Copies an object with its children and components. Fields are copied, and references to
        /// anything inside the original, listeners set in the scene included, point at the copy's own.
        /// </summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<object, object>();
            var copy = Copy(original, parent, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (var type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = f.GetValue(pair.Key);
                        f.SetValue(pair.Value, value is UnityEvent e ? e.Copy(map) : value != null && map.TryGetValue(value, out var mapped) ? mapped : value);
                    }
                }
            }
            AwakeIfRunning(copy);
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (var c in original.components.Where(c => !(c is Transform)))
            {
                var made = (Component)Activator.CreateInstance(c.GetType());
                made.gameObject = copy;
                copy.components.Add(made);
                map[c] = made;
            }
            foreach (var child in original.transform.children) Copy(child.gameObject, copy.transform, map);
            return copy;
        }

        internal static void Destroy(GameObject o) => doomed.Add(o);

        static void DestroyNow(GameObject o)
        {
            if (o.destroyed) return;
            foreach (var child in o.transform.children.ToList()) DestroyNow(child.gameObject);
            foreach (var c in o.components.Where(c => c.awoken)) Call(c, "OnDestroy");
            o.destroyed = true;
            coroutines.RemoveAll(c => c.owner.gameObject == o);
            o.transform.SetParent(null, false);
            scene.Remove(o);
        }

        /// <summary>Runs the routine to its first yield now; Frame resumes it when its wait is over.</summary>
        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine) => Step(owner, routine);

        static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            if (!routine.MoveNext()) return;
            Func<bool> ready = () => true;
            if (routine.Current is WaitForSeconds wait)
            {
                var until = Time + wait.seconds;
                ready = () => Time >= until;
            }
            else if (routine.Current is WaitUntil condition)
            {
                ready = condition.predicate;
            }
            coroutines.Add((owner, routine, ready));
        }

        internal static void StopCoroutines(MonoBehaviour owner) => coroutines.RemoveAll(c => c.owner == owner);
    }

    public static class Time
    {
        /// <summary>
        /// This is a fixed thirtieth of a second however long the frame really took, unlike Unity,
        /// which measures each frame.
        /// </summary>
        public static float deltaTime => Engine.FrameTime;
        public static float time => Engine.Time;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so max itself never comes back, unlike Unity, whose float
        /// Range includes max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Application
    {
        public static void Quit() => Engine.Quit = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1280 by 720 pixels, unlike Unity, which reports the current
        /// window size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }

    public class HideInInspector : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name => Engine.sceneName;
    }

    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
        public static Scene GetActiveScene() => new Scene();
    }
}

// Stand-in for the Unity engine (not Unity): the frame loop that hosts the scripts, with the static
// services they call (Time, Application, QualitySettings, Debug) and their inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly HashSet<(Collider trigger, Collider other)> touching =
            new HashSet<(Collider, Collider)>();
        private static volatile bool quitRequested;
        private static int frame;

        internal static void Register(GameObject gameObject) => objects.Add(gameObject);

        internal static List<T> Components<T>() => objects.SelectMany(o => o.Components).OfType<T>().ToList();

        internal static T Find<T>() where T : Object => Components<T>().FirstOrDefault();

        // Scene load: Awake on every behaviour, then Start on the enabled ones.
        public static void Load()
        {
            Application.isPlaying = true;
            foreach (MonoBehaviour behaviour in Components<MonoBehaviour>())
                Send(behaviour, "Awake");
            foreach (MonoBehaviour behaviour in Components<MonoBehaviour>().Where(b => b.enabled))
                Send(behaviour, "Start");
        }

        // One frame: physics step, trigger messages, Update, then the coroutines.
        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            // Unlike Unity, this physics step only moves bodies by their velocity. There is no
            // gravity, no forces and no collision response, so a falling or pushed body passes
            // through other colliders.
            foreach (Rigidbody body in Components<Rigidbody>().Where(b => !b.isKinematic))
                body.transform.position += body.linearVelocity * deltaTime;

            List<Collider> colliders = Components<Collider>();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
            {
                // Overlap is tested on axis-aligned bounds. Only the non-trigger collider's own
                // Rigidbody counts here. Unity also fires trigger messages when the rigidbody is
                // on the trigger's side.
                foreach (Collider other in colliders.Where(c => c != trigger && c.GetComponent<Rigidbody>() != null))
                {
                    bool overlaps = trigger.bounds.Intersects(other.bounds);
                    if (overlaps == touching.Contains((trigger, other)))
                        continue;
                    if (overlaps)
                        touching.Add((trigger, other));
                    else
                        touching.Remove((trigger, other));
                    // Enter and exit messages go only to the trigger's behaviours. Unity also
                    // sends them to the scripts of the other collider.
                    foreach (MonoBehaviour behaviour in trigger.gameObject.Components.OfType<MonoBehaviour>())
                        Send(behaviour, overlaps ? "OnTriggerEnter" : "OnTriggerExit", other);
                }
            }

            foreach (MonoBehaviour behaviour in Components<MonoBehaviour>().Where(b => b.enabled))
                Send(behaviour, "Update");

            // The only yielded value that holds a coroutine is an unfinished AsyncOperation.
            // Anything else, including a Coroutine that Unity would wait on, just waits one frame.
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                // One started in this frame already ran to its first yield.
                if (!coroutine.done && coroutine.startFrame != frame
                    && !(coroutine.routine.Current is AsyncOperation { isDone: false }))
                    Advance(coroutine);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // The player: loads the scene if needed and runs paced frames until Application.Quit or Ctrl+C.
        public static void Run()
        {
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                Application.Quit();
            };
            if (!Application.isPlaying)
                Load();
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!quitRequested)
            {
                // VSync pacing assumes a 60 Hz display, where Unity uses the monitor's real
                // refresh rate.
                double wait = last + FrameInterval() - clock.Elapsed.TotalSeconds;
                if (wait > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                double now = clock.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
            }
            Shutdown();
        }

        // VSync wins over targetFrameRate, as in Unity; -1 leaves the frames unpaced.
        private static double FrameInterval() =>
            QualitySettings.vSyncCount > 0 ? QualitySettings.vSyncCount / 60.0
            : Application.targetFrameRate > 0 ? 1.0 / Application.targetFrameRate
            : 0;

        // Quitting: OnApplicationQuit, then OnDestroy, on every behaviour; the scene is then empty.
        public static void Shutdown()
        {
            foreach (MonoBehaviour behaviour in Components<MonoBehaviour>())
                Send(behaviour, "OnApplicationQuit");
            foreach (MonoBehaviour behaviour in Components<MonoBehaviour>())
                Send(behaviour, "OnDestroy");
            objects.Clear();
            coroutines.Clear();
            touching.Clear();
            Application.isPlaying = false;
            quitRequested = false;
        }

        internal static void RequestQuit() => quitRequested = true;

        // As in Unity, a coroutine runs to its first yield at once.
        internal static Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine, frame);
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
                coroutine.done = true;
        }

        private static void Advance(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.routine.MoveNext())
                    coroutine.done = true;
            }
            catch (Exception ex)
            {
                coroutine.done = true;
                Debug.LogError(ex);
            }
        }

        // Unity's messages: a method of that name, of any access, on the behaviour's class.
        private static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = behaviour.GetType().GetMethod(
                message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
            );
            if (method == null || method.GetParameters().Length != args.Length)
                return;
            try
            {
                method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogError(ex.InnerException);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => Engine.RequestQuit();
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Debug
    {
        /// <summary>
        /// The context object is ignored. Unity uses it to point at that object in the editor.
        /// </summary>
        public static void Log(object message, Object context = null) => Console.WriteLine(message);

        public static void LogWarning(object message, Object context = null) => Console.WriteLine("[Warning] " + message);

        public static void LogError(object message, Object context = null) => Console.WriteLine("[Error] " + message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The text is dropped. Unity shows it in the inspector.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }
}

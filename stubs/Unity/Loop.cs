// Stand-in for the Unity engine's player loop (UnityEngine.Time, DefaultExecutionOrder) and, stand-in only,
// EngineLoop: the host (the example, the tests, the game stand-in's GameHost) drives it, one call a frame;
// not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Time
    {
        internal static double now, fixedNow;
        internal static float frameDelta;
        internal static bool inFixedStep;

        // Inside FixedUpdate, time and deltaTime are the fixed step's, as in Unity.
        public static float time => (float)(inFixedStep ? fixedNow : now);
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => (float)fixedNow;
        public static float unscaledDeltaTime => frameDelta;
        public static int frameCount { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }

    // Stand-in only. One Frame: Time advances; Start for behaviours that have not started (before each
    // pass, so never after their first update); FixedUpdate in steps of Time.fixedDeltaTime up to the
    // frame's time, each step followed by onFixedUpdate; Update, then onUpdate; LateUpdate; OnRenderObject.
    // Each pass takes the running (enabled, active, in the scene) MonoBehaviours by [DefaultExecutionOrder],
    // then by creation. Due Destroy calls take effect after each fixed step and at the end of the frame.
    // An exception in a message is reported to Console.Error and kept in errors, and the frame goes on.
    public static class EngineLoop
    {
        public static event Action onFixedUpdate;
        public static event Action onUpdate;
        public static readonly List<Exception> errors = new List<Exception>();

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<(Object target, float due)> destroys = new List<(Object, float)>();

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameDelta = deltaTime;
            Time.now += deltaTime;
            Time.frameCount++;
            Input.NextFrame();
            while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-6)
            {
                Time.fixedNow += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Pass(m => m.fixedUpdate);
                    Raise(onFixedUpdate);
                    EndDestroys();
                }
                finally
                {
                    Time.inFixedStep = false;
                }
            }
            Pass(m => m.update);
            Raise(onUpdate);
            Pass(m => m.lateUpdate);
            Pass(m => m.onRenderObject);
            EndDestroys();
            behaviours.RemoveAll(b => b.destroyed);
            Object.all.RemoveAll(o => o.destroyed);
        }

        public static void Run(float seconds)
        {
            double end = Time.now + seconds;
            while (end - Time.now > 1e-6) Frame((float)Math.Min(1.0 / 60.0, end - Time.now));
        }

        static void Pass(Func<Messages, MethodInfo> message)
        {
            List<MonoBehaviour> running = behaviours.Where(b => b.live).OrderBy(b => b.messages.order).ToList();
            foreach (MonoBehaviour b in running)
            {
                if (b.started || !b.live) continue;
                b.started = true;
                b.Send(b.messages.start);
            }
            foreach (MonoBehaviour b in running)
            {
                if (b.live && b.started) b.Send(message(b.messages));
            }
        }

        static void Raise(Action handlers)
        {
            try
            {
                handlers?.Invoke();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        static void EndDestroys()
        {
            float now = Time.time;
            var due = destroys.Where(d => d.due <= now).ToList();
            destroys.RemoveAll(d => d.due <= now);
            foreach (var d in due) Object.DestroyImmediate(d.target);
        }

        internal static void Report(Exception e)
        {
            errors.Add(e);
            Console.Error.WriteLine(e);
        }
    }

    // The messages a MonoBehaviour type implements (private, parameterless, any declaring class).
    internal sealed class Messages
    {
        static readonly Dictionary<Type, Messages> known = new Dictionary<Type, Messages>();

        internal MethodInfo awake, onEnable, start, fixedUpdate, update, lateUpdate, onRenderObject, onDisable, onDestroy;
        internal int order;

        internal static Messages Of(Type type)
        {
            if (known.TryGetValue(type, out Messages m)) return m;
            return known[type] = new Messages
            {
                awake = Find(type, "Awake"),
                onEnable = Find(type, "OnEnable"),
                start = Find(type, "Start"),
                fixedUpdate = Find(type, "FixedUpdate"),
                update = Find(type, "Update"),
                lateUpdate = Find(type, "LateUpdate"),
                onRenderObject = Find(type, "OnRenderObject"),
                onDisable = Find(type, "OnDisable"),
                onDestroy = Find(type, "OnDestroy"),
                order = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0,
            };
        }

        static MethodInfo Find(Type type, string name)
        {
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }
    }
}

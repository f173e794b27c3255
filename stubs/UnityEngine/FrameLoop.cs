// A stand-in of Unity's player loop and coroutines for this project, not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Time
    {
        public static float fixedTime { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class FrameLoop
    {
        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public int resumeFrame;
            public float resumeAt;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static int frame;
        private static double clock;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>
        /// Each call runs only Start, Update and the coroutine steps; unlike Unity's loop, it sends
        /// no FixedUpdate or LateUpdate.
        /// </summary>
        public static void Frame()
        {
            frame++;
            // Summed as decimal-rounded doubles so 0.02 steps do not drift.
            clock += (double)(decimal)fixedDeltaTime;
            Time.fixedTime = (float)clock;
            foreach (MonoBehaviour component in components.ToArray())
            {
                if (!component.destroyed && !component.started)
                {
                    component.started = true;
                    Call(component, "Start", null);
                }
                if (!component.destroyed)
                {
                    Call(component, "Update", null);
                }
            }
            foreach (Routine routine in routines.ToArray())
            {
                if (routine.owner.destroyed)
                {
                    routines.Remove(routine);
                }
                else if (frame >= routine.resumeFrame && Time.fixedTime >= routine.resumeAt)
                {
                    Step(routine);
                }
            }
        }

        public static void Run(float seconds, int sleepMillisecondsPerFrame = 0)
        {
            float end = Time.fixedTime + seconds;
            while (Time.fixedTime < end)
            {
                Frame();
                if (sleepMillisecondsPerFrame > 0)
                {
                    Thread.Sleep(sleepMillisecondsPerFrame);
                }
            }
        }

        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour component in components.ToArray())
            {
                if (!component.destroyed)
                {
                    Call(component, "OnApplicationPause", paused);
                }
            }
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator steps)
        {
            Routine routine = new Routine { owner = owner, steps = steps };
            routines.Add(routine);
            Step(routine);
        }

        private static void Step(Routine routine)
        {
            bool more = false;
            Guard(() => more = routine.steps.MoveNext());
            if (!more)
            {
                routines.Remove(routine);
                return;
            }
            routine.resumeFrame = frame + 1;
            // Only WaitForSeconds sets a wait time; any other yielded value resumes on the next
            // frame, whereas Unity runs a yielded IEnumerator to its end before resuming.
            routine.resumeAt = routine.steps.Current is WaitForSeconds wait ? Time.fixedTime + wait.seconds : 0f;
        }

        // Calls the named method (0 or 1 parameter) on the target; false when it has none.
        internal static bool Call(object target, string methodName, object value)
        {
            MethodInfo method = Find(target.GetType(), methodName);
            if (method == null)
            {
                return false;
            }
            object[] args = method.GetParameters().Length == 0 ? null : new[] { value };
            Guard(() => method.Invoke(target, args));
            return true;
        }

        internal static MethodInfo Find(Type type, string methodName)
        {
            if (methods.TryGetValue((type, methodName), out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(flags))
                {
                    if (method.Name == methodName && method.GetParameters().Length <= 1)
                    {
                        found = method;
                        break;
                    }
                }
            }
            methods[(type, methodName)] = found;
            return found;
        }

        // Script exceptions are logged and the loop goes on, as in Unity.
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception shown = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Debug.LogError(shown.ToString());
            }
        }
    }
}

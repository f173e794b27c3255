// A stand-in of Unity's objects, components, messages and logging for this project, not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Does nothing in this stub; Unity keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // Takes a GameObject (with its components) or a single component out of the live objects at once.
        public static void Destroy(Object target)
        {
            if (target is GameObject gameObject)
            {
                FrameLoop.objects.Remove(gameObject);
                foreach (MonoBehaviour component in gameObject.components.ToArray())
                {
                    Destroy(component);
                }
            }
            else if (target is MonoBehaviour component)
            {
                // Unity waits until after the current Update loop to destroy and sends OnDestroy;
                // here the component is gone at once and no OnDestroy is called.
                component.destroyed = true;
                FrameLoop.components.Remove(component);
                component.gameObject?.components.Remove(component);
            }
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver, DontRequireReceiver
    }

    public class GameObject : Object
    {
        internal readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        public GameObject(string name)
        {
            this.name = name;
            FrameLoop.objects.Add(this);
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            FrameLoop.components.Add(component);
            FrameLoop.Call(component, "Awake", null);
            return component;
        }

        public static GameObject Find(string name) => FrameLoop.objects.Find(o => o.name == name);
        public void SendMessage(string methodName, object value) => Send("SendMessage", methodName, value, SendMessageOptions.RequireReceiver);
        /// <summary>
        /// With no parent-child hierarchy in this stub, BroadcastMessage reaches just the object's
        /// own components, the same as SendMessage.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter) => Send("BroadcastMessage", methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => Send("BroadcastMessage", methodName, parameter, options);

        private void Send(string kind, string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (MonoBehaviour component in components.ToArray())
            {
                received |= FrameLoop.Call(component, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError(kind + " " + methodName + " has no receiver!");
            }
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject;
        internal bool started;
        internal bool destroyed;

        // Runs the coroutine up to its first yield now; the frame loop steps it afterwards.
        public void StartCoroutine(string methodName)
        {
            MethodInfo method = FrameLoop.Find(GetType(), methodName);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return;
            }
            IEnumerator steps = null;
            FrameLoop.Guard(() => steps = (IEnumerator)method.Invoke(this, null));
            if (steps != null)
            {
                FrameLoop.StartRoutine(this, steps);
            }
        }
    }

    public enum LogType
    {
        Error, Assert, Warning, Log, Exception
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
            Application.Raise(message?.ToString(), LogType.Log);
        }

        public static void LogError(object message)
        {
            Console.Out.WriteLine("ERROR: " + message);
            Application.Raise(message?.ToString(), LogType.Error);
        }
    }
}

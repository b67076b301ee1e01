// Stand-in for the Unity engine (not the engine itself): the player loop that the engine runs and
// that nothing in src/ starts. The host (the example, a test) builds a scene and calls RunFrame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly string[] frameMessages = { "FixedUpdate", "Update", "OnGUI", "OnDrawGizmos" };

        /// <summary>
        /// One frame: Start for each script that has not started, then FixedUpdate, Update, OnGUI and
        /// OnDrawGizmos where the class has them, then the deferred Destroys.
        /// </summary>
        public static void RunFrame()
        {
            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            foreach (GameObject gameObject in gameObjects)
            {
                foreach (Component component in gameObject.components)
                {
                    if (component is MonoBehaviour script)
                    {
                        scripts.Add(script);
                    }
                }
            }
            foreach (MonoBehaviour script in scripts)
            {
                if (started.Add(script))
                {
                    Send(script, "Start");
                }
            }
            foreach (string message in frameMessages)
            {
                if (message == "OnDrawGizmos")
                {
                    Gizmos.lines.Clear();
                }
                foreach (MonoBehaviour script in scripts)
                {
                    Send(script, message);
                }
            }
            foreach (Object obj in pendingDestroys.ToArray())
            {
                Remove(obj);
            }
            pendingDestroys.Clear();
        }

        /// <summary>Destroys every object, as loading a new scene does.</summary>
        public static void UnloadScene()
        {
            gameObjects.Clear();
            pendingDestroys.Clear();
            started.Clear();
        }

        static void Send(MonoBehaviour script, string message)
        {
            MethodInfo method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(script, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        static void Remove(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    Remove(child.gameObject);
                }
                gameObject.transform.parent?.children.Remove(gameObject.transform);
                gameObjects.Remove(gameObject);
            }
        }
    }
}

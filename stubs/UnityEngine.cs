// A plain stand-in for the Unity engine, which cannot be had here. It holds only the members that
// the plugins and the host call. The host program sets the data folder and each frame's input, and
// calls each behaviour's frame methods as the engine would.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode { LeftControl, RightControl, V, Delete }

    public enum IMECompositionMode { On, Off }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class Component
    {
        public Transform transform = new Transform();

        /// <summary>
        /// Calls the method of that name on this component, public or private, if it has one, as
        /// the engine calls Awake, Update and OnApplicationQuit.
        /// </summary>
        public void SendMessage(string methodName)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject
    {
        internal static readonly List<Component> Added = new List<Component>();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Added.Add(component);
            component.SendMessage("Awake");
            return component;
        }
    }

    public static class Application
    {
        public static string dataPath;

        /// <summary>
        /// Calls OnApplicationQuit on every component added so far. They are gone afterwards.
        /// </summary>
        public static void Quit()
        {
            foreach (Component component in GameObject.Added.ToArray())
                component.SendMessage("OnApplicationQuit");
            GameObject.Added.Clear();
        }
    }

    public static class Input
    {
        public static string inputString = "";
        public static string compositionString = "";
        public static IMECompositionMode imeCompositionMode = IMECompositionMode.Off;
        public static Vector2 compositionCursorPos;
        public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => keysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Screen
    {
        public static int height;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer = "";
    }
}

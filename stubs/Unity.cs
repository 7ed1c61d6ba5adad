// Stand-in for Unity's UnityEngine, which can't be had here: only the members the plugin and its
// host call. A host sets Time.deltaTime and calls SendMessage as the engine does each frame.
using System;
using System.Reflection;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine(message); }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class Component
    {
        public Transform transform { get; } = new Transform();

        // Calls this component's method of that name, public or not, as the engine calls Awake,
        // Update and OnDestroy.
        public void SendMessage(string methodName)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component { }
}

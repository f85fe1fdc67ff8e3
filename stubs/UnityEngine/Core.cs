// Stand-in for Unity's Time, Application, Debug, Cursor and script attributes.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public const float frameLength = 1f / 60f;
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Fixed at one sixtieth of a second in this stub, whereas in Unity it is the real time the
        /// last frame took.
        /// </summary>
        public static float unscaledDeltaTime { get { return frameLength; } }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = frameLength * timeScale;
            time += deltaTime;
            unscaledTime += frameLength;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f; deltaTime = 0f; time = 0f; unscaledTime = 0f; timeSinceLevelLoad = 0f; frameCount = 0;
        }
    }

    public static class Application
    {
        static string _persistentDataPath;
        /// <summary>A folder under the user's home; a test may point it elsewhere.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                    _persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game2");
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            // Settable in this stub, unlike Unity, where persistentDataPath is read-only.
            set { _persistentDataPath = value; }
        }
        public static int loadedLevel { get { return Runtime.loadedLevel; } }
        public static string loadedLevelName { get { return Runtime.loadedLevelName; } }
        public static void LoadLevel(int index) { Runtime.RequestLevel(index); }
        public static void LoadLevel(string name) { Runtime.RequestLevel(name); }
        public static void Quit() { Runtime.quitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Runtime.Print(message == null ? "Null" : message.ToString()); }
        /// <summary>
        /// Writes the same output as Log in this stub, whereas Unity marks the entry as an error.
        /// </summary>
        public static void LogError(object message) { Log(message); }
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class RPC : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type[] types;
        public RequireComponent(Type type) { types = new[] { type }; }
        public RequireComponent(Type type, Type type2) { types = new[] { type, type2 }; }
    }
}

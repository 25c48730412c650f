// Stand-in for the Unity engine's runtime statics (not the engine itself): clock, screen, input,
// application paths and log. The clock advances one frame at a time, driven by Engine.Frame.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        private static double _time;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => timeScale / 60f;
        public static int frameCount { get; private set; }
        internal static double time => _time;

        internal static void NextFrame()
        {
            frameCount++;
            _time += deltaTime;
        }

        internal static void Reset()
        {
            _time = 0;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }

    public struct Touch
    {
        public int fingerId => 0;
    }

    public static class Input
    {
        public static int touchCount { get; internal set; }

        public static Touch GetTouch(int index) => new Touch();
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        IPhonePlayer,
        LinuxEditor
    }

    public static class Application
    {
        private static string _persistentDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-standin");

        /// <summary>
        /// The game's data folder; the host or a test may point it elsewhere.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set { _persistentDataPath = value; }
        }

        public static bool isEditor => true;
        public static string version => "1.0";
        public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Android's Java bridge: only built on a device, which the stand-in is not.
    /// </summary>
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new NotSupportedException("No Android runtime in the stand-in");
        }

        public T GetStatic<T>(string field) => default;
        public T CallStatic<T>(string method, params object[] args) => default;
        public T Call<T>(string method, params object[] args) => default;

        public void Call(string method, params object[] args)
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

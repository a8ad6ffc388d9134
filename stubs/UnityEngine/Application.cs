// Stand-in for the Unity engine (UnityEngine): the application, its paths and network state, logging and
// random numbers. The host program or a test sets what a device would.
using System;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// False: the scripts run as on a device, unless a test sets it.
        /// </summary>
        public static bool isEditor { get; set; }

        public static bool runInBackground { get; set; }

        public static string streamingAssetsPath { get; set; }

        public static string persistentDataPath { get; set; }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void Quit()
        {
            Host.QuitRequested = true;
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static float Range(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }
    }
}

// Stand-in for the Unity engine, which is not rebuilt: only the two members the plug-in calls.
using System;

namespace UnityEngine
{
    public static class Application
    {
        // The folder the program runs from.
        public static String dataPath
        {
            get { return AppContext.BaseDirectory; }
        }
    }

    public static class Debug
    {
        public static void LogError(Object message)
        {
            Console.Error.WriteLine(message);
        }
    }
}

// Stand-in for the game engine's Application: folders the program reads and writes.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string persistentDataPath => Path.Combine(Path.GetTempPath(), "Studio");
    }
}

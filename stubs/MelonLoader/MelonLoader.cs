// Stand-in for MelonLoader's mod API: the MelonMod base class with the hooks a mod overrides, the
// logger (writing to standard output) and the assembly attributes that name the mod and its game.
using System;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public HarmonyLib.Harmony HarmonyInstance { get; set; }

        public virtual void OnInitializeMelon()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
        }

        public virtual void OnApplicationQuit()
        {
        }
    }

    public static class MelonLogger
    {
        /// <summary>
        /// This stub writes to standard output only; MelonLoader also writes its log file.
        /// </summary>
        public static void Msg(string text) => Console.WriteLine("[Melon] " + text);

        public static void Warning(string text) => Console.WriteLine("[Melon] [Warning] " + text);

        public static void Error(string text) => Console.WriteLine("[Melon] [Error] " + text);
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        /// <summary>
        /// downloadLink is dropped here; MelonLoader keeps it as DownloadLink.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonGameAttribute : Attribute
    {
        public MelonGameAttribute(string developer, string name)
        {
            Developer = developer;
            Name = name;
        }

        public string Developer { get; }
        public string Name { get; }
    }
}

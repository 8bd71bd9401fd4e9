// Stand-in for the game running MelonLoader: it does MelonLoader's part (creates the mod named by
// the assembly's MelonInfo, gives it a Harmony instance, applies the assembly's [HarmonyPatch]
// classes, calls OnInitializeMelon) and Unity's part (loads scenes, runs frames with Time.frameCount
// and Input set, calls OnUpdate, and OnApplicationQuit at the end), and no more.
//
// Usage: Host [path/to/MohismAccessibility.dll, by default Mods/ beside the host] < keys.txt
// Standard input gives one frame a line: the KeyCode names pressed in it joined by "+" (for
// example "LeftControl+PageUp" or "LeftShift+C"; "Mouse0" is a left click), an empty line for an
// idle frame, or "scene NAME" to load a scene.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using HarmonyLib;
using MelonLoader;
using UnityEngine;

public static class MelonHost
{
    private static readonly string[] Scenes = { "MainMenu", "Game" };

    public static MelonMod Load(string modPath)
    {
        // As on Windows, native libraries are also found in the game's root folder.
        AssemblyLoadContext.Default.ResolvingUnmanagedDll += (_, name) =>
            NativeLibrary.TryLoad(Path.Combine(AppContext.BaseDirectory, "lib" + name + ".so"), out IntPtr handle) ? handle : IntPtr.Zero;
        Assembly assembly = Assembly.LoadFrom(modPath);
        MelonInfoAttribute info = assembly.GetCustomAttribute<MelonInfoAttribute>();
        var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        mod.HarmonyInstance = new Harmony(info.Name);
        mod.HarmonyInstance.PatchAll(assembly);
        mod.OnInitializeMelon();
        LoadScene(mod, "MainMenu");
        return mod;
    }

    public static void LoadScene(MelonMod mod, string name)
    {
        mod.OnSceneWasLoaded(Array.IndexOf(Scenes, name), name);
    }

    /// <summary>Runs one frame with the keys of an input line pressed.</summary>
    public static void Frame(MelonMod mod, string keys)
    {
        Time.frameCount++;
        Input.SetFrame(KeyNames(keys).Select(k => Enum.Parse<KeyCode>(k)));
        mod.OnUpdate();
    }

    private static string[] KeyNames(string line) => line.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    public static int Main(string[] args)
    {
        string modPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "Mods", "MohismAccessibility.dll"));
        Environment.CurrentDirectory = AppContext.BaseDirectory;
        MelonMod mod = Load(modPath);

        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.StartsWith("scene "))
            {
                LoadScene(mod, line.Substring(6).Trim());
                continue;
            }
            if (!KeyNames(line).All(k => Enum.TryParse(k, out KeyCode _)))
            {
                Console.Error.WriteLine("[Host] unknown key in: " + line);
                continue;
            }
            Frame(mod, line);
        }
        mod.OnApplicationQuit();
        return 0;
    }
}

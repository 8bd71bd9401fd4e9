using System;
using System.Diagnostics;
using System.IO;
using MelonLoader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MohismAccessibility.Tests
{
    /// <summary>
    /// The mod loaded once for the test run, the way the host loads it, with speech on and the
    /// first run done; frames, scenes and the SpeechHelper stand-in's record of what was spoken.
    /// </summary>
    internal static class ModRun
    {
        private static MelonMod _mod;
        internal static string[] LoadSpoken;

        private static string Log => Path.GetFullPath(Environment.GetEnvironmentVariable("SPEECHHELPER_LOG"));

        internal static string ModDir => AppContext.BaseDirectory;

        internal static MelonMod Mod
        {
            get
            {
                if (_mod == null)
                {
                    File.WriteAllText(Path.Combine(ModDir, "accessibility_config.json"), "{\"speech_enabled\": true, \"first_run\": false}");
                    LoadSpoken = Spoken(() => _mod = MelonHost.Load(Path.Combine(ModDir, "MohismAccessibility.dll")));
                }
                return _mod;
            }
        }

        /// <summary>The lines the SpeechHelper stand-in received while the action ran.</summary>
        internal static string[] Spoken(Action action)
        {
            File.Delete(Log);
            action();
            return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];
        }

        internal static string[] Press(params string[] frames)
        {
            var mod = Mod;
            return Spoken(() =>
            {
                foreach (string keys in frames)
                    MelonHost.Frame(mod, keys);
            });
        }

        internal static void Scene(string name) => MelonHost.LoadScene(Mod, name);

        internal static T Make<T>(Transform parent = null, string name = "go") where T : Component, new()
        {
            var go = new GameObject(name);
            go.transform.parent = parent;
            return go.AddComponent<T>();
        }

        /// <summary>Runs the host program on a copy of the mod in a new folder (or again in dir), with standard input.</summary>
        internal static (string Output, string Dir) RunHost(string input, bool withSetupTool, string dir = null)
        {
            dir ??= Directory.CreateTempSubdirectory("mod").FullName;
            File.Copy(Path.Combine(ModDir, "MohismAccessibility.dll"), Path.Combine(dir, "MohismAccessibility.dll"), true);
            if (withSetupTool)
            {
                Directory.CreateDirectory(Path.Combine(dir, "Speech"));
                string tool = Path.Combine(dir, "Speech", "SetSpeechConfig.exe");
                File.WriteAllText(tool, "#!/bin/sh\ntouch \"$(dirname \"$0\")/launched\"\n");
#pragma warning disable CA1416
                File.SetUnixFileMode(tool, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
#pragma warning restore CA1416
            }
            var psi = new ProcessStartInfo("dotnet", new[] { Path.Combine(ModDir, "Host.dll"), Path.Combine(dir, "MohismAccessibility.dll") })
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using var host = Process.Start(psi);
            host.StandardInput.Write(input);
            host.StandardInput.Close();
            string output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            return (output, dir);
        }
    }
}

using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using GYAlpha;
using GYAlpha.Scene;
using GYAlpha.UI;
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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

        /// <summary>Unity's PlayerPrefs, kept in the working folder: the tests' and the host's (its own folder) alike.</summary>
        private static string PrefsFile => Path.Combine(ModDir, "PlayerPrefs.json");

        internal static MelonMod Mod
        {
            get
            {
                if (_mod == null)
                {
                    File.WriteAllText(Path.Combine(ModDir, "accessibility_config.json"), "{\"speech_enabled\": true, \"first_run\": false}");
                    File.Delete(PrefsFile);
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

        private static readonly List<GameObject> _made = new List<GameObject>();

        /// <summary>A new GameObject with a T on it (RectTransform: as its transform), under parent.</summary>
        internal static T Make<T>(Component parent = null, string name = "go", bool active = true) where T : Component, new()
        {
            var go = typeof(T) == typeof(RectTransform) ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.parent = parent?.transform;
            go.SetActive(active);
            _made.Add(go);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        internal static Text Label(Component parent, string text, string name = "text")
        {
            var label = Make<Text>(parent, name);
            label.text = text;
            return label;
        }

        /// <summary>Destroys every stand-in object made so far and loads the scene.</summary>
        internal static void Clear(string scene)
        {
            foreach (GameObject go in _made)
                UnityEngine.Object.Destroy(go);
            _made.Clear();
            EventSystem.current = null;
            Scene(scene);
            Press("");
        }

        /// <summary>Calls a game method as the game does, private ones included.</summary>
        internal static object Call(object target, string method, params object[] args) =>
            AccessTools.Method(target.GetType(), method).Invoke(target, args);

        /// <summary>Sets a field of target, or a static one when target is a Type.</summary>
        internal static void SetField(object target, string field, object value) =>
            AccessTools.Field(target as System.Type ?? target.GetType(), field).SetValue(target is System.Type ? null : target, value);

        internal static T GetField<T>(object target, string field) => (T)AccessTools.Field(target.GetType(), field).GetValue(target);

        /// <summary>The Game scene's controllers, as the game sets them up, with no panel open.</summary>
        internal static GameScreen GameScene()
        {
            Clear("Game");
            var s = new GameScreen { Game = Make<GameController>(), Pointer = Make<PointerController>(), PanelUI = Make<PanelUI>() };
            s.Pointer.rectTransformPointer = Make<RectTransform>();
            s.PanelUI.textSceneName = Label(s.PanelUI, "后院");
            s.PanelUI.gameObjectMenu = Make<Transform>(s.PanelUI, "menu", false).gameObject;
            s.PanelUI.rectTransformScene = Make<RectTransform>(s.PanelUI, "scene");
            s.PanelUI.gameObjectSceneName = Make<Transform>(s.PanelUI, "sceneName").gameObject;
            s.UI = Make<UIController>();
            s.UI.gameController = s.Game;
            s.UI._panelUI = s.PanelUI;
            s.UI.pointerController = s.Pointer;
            s.Scene = Make<SceneController>();
            s.Scene.gameController = s.Game;
            s.Scene.cameraScene = Make<Camera>();
            return s;
        }

        /// <summary>Runs the host program on a copy of the mod in a new folder (or again in dir), with standard input.</summary>
        internal static (string Output, string Dir) RunHost(string input, bool withSetupTool, string dir = null)
        {
            // A new folder is a new install: the host starts with no PlayerPrefs.
            if (dir == null)
            {
                File.Delete(PrefsFile);
                dir = Directory.CreateTempSubdirectory("mod").FullName;
            }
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

    internal sealed class GameScreen
    {
        public GameController Game;
        public PointerController Pointer;
        public PanelUI PanelUI;
        public UIController UI;
        public SceneController Scene;
    }
}

/*
 * Checks the mod's behaviour outside any one screen: loading and its Harmony patches, the
 * first-run prompt, global hotkeys, the spoken-line history, the language toggle and saving on
 * quit. Press runs frames with the given keys and returns the lines the speech log recorded during
 * them, Scene fires a scene load, and RunHost starts a separate host process so first-run and
 * restart behaviour can be observed. The mod is loaded once per run and tests run one at a time,
 * so speech, debug mode, history browsing and language carry over between tests, and each test
 * puts them back before it ends.
 */
using System.IO;
using System.Linq;
using GYAlpha;
using GYAlpha.UI;
using HarmonyLib;
using Lean.Localization;
using UnityEngine;
using Xunit;
using static MohismAccessibility.Tests.ModRun;

namespace MohismAccessibility.Tests
{
    public class GlobalTests
    {
        /// <summary>
        /// Expected F1 help line in the default Chinese language; M2 checks it both as spoken and
        /// as copied to the clipboard.
        /// </summary>
        private const string Help = "快捷键：F1 帮助，F5 刷新配置，R 重复对话，F12 调试模式。场景中：左右方括号切换交互点，反斜杠交互，减号键退出特写，M打开地图";

        /// <summary>
        /// Read fresh on each use, so an assertion sees what the mod has just written to its config
        /// file.
        /// </summary>
        private static string Config => File.ReadAllText(Path.Combine(ModDir, "accessibility_config.json"));

        [Fact]
        public void M1_LoadAppliesPatchesAndSpeaksStartupLine()
        {
            Assert.NotNull(Mod.HarmonyInstance);
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            Assert.Contains("PanelTop.OnCaseClosed", patched);
            Assert.Contains("PanelDialogue.HandleDialogueCoroutine", patched);
            // The number of patched methods must equal the number of types in the mod assembly
            // carrying [HarmonyPatch] directly, so a patch class that does not apply, or two
            // classes on one method, changes the count.
            Assert.Equal(typeof(Main).Assembly.GetTypes().Count(t => t.IsDefined(typeof(HarmonyPatch), false)), patched.Count);
            // LoadSpoken holds what was spoken while ModRun first loaded the mod: the Init call,
            // then the startup announcement.
            Assert.StartsWith("Init ", LoadSpoken[0]);
            Assert.StartsWith("Speak 0 墨影侠踪无障碍已启动", LoadSpoken[1]);
        }

        [Fact]
        public void M1_FirstRunYesLaunchesSetupToolAndNoTurnsSpeechOff()
        {
            // A fresh folder has no config, so the first-run box appears; y answers it, and the
            // script written as the setup tool leaves a launched file when it runs.
            var (output, dir) = RunHost("y\nF1\n", withSetupTool: true);
            Assert.Contains("[MessageBox] 墨影侠踪无障碍: 检测到您是第一次使用此mod", output);
            Assert.Contains("[MessageBox] 墨影侠踪无障碍: 确认后将打开语音设置面板", output);
            Assert.Matches("\"speech_enabled\": true,\\s*\"first_run\": false", File.ReadAllText(Path.Combine(dir, "accessibility_config.json")));
            Assert.True(File.Exists(Path.Combine(dir, "Speech", "launched")));
            Assert.DoesNotContain("Speak 0 快捷键", output);

            // No: speech off, the startup line and F1 are silent; F6 launches the tool and quits.
            (output, dir) = RunHost("n\nF1\nF6\nF1\n", withSetupTool: true);
            // After n the config keeps speech off with first_run cleared, and no Speak line is
            // written at all.
            Assert.Matches("\"speech_enabled\": false,\\s*\"first_run\": false", File.ReadAllText(Path.Combine(dir, "accessibility_config.json")));
            Assert.DoesNotContain("[SpeechHelper] Speak", output);
            Assert.True(File.Exists(Path.Combine(dir, "Speech", "launched")));
            // Close must be the last output, so the final F1 after F6 produced nothing.
            Assert.EndsWith("[SpeechHelper] Close\n", output);

            // A second start asks nothing.
            (output, _) = RunHost("", withSetupTool: false, dir);
            // Reusing the folder keeps the saved config with first_run false.
            Assert.DoesNotContain("[MessageBox]", output);
        }

        [Fact]
        public void M2_GlobalKeys()
        {
            Scene("MainMenu");
            Assert.Equal(new[] { "Speak 0 " + Help }, Press("F1"));
            // Debug mode is on at start, so the first F12 turns it off and the second restores it
            // for later tests.
            Assert.Equal(new[] { "Speak 0 调试模式已关闭" }, Press("F12"));
            Assert.Equal(new[] { "Speak 0 调试模式已开启" }, Press("F12"));
            Assert.Equal(new[] { "Stop" }, Press("LeftControl"));
            Assert.Equal(new[] { "Speak 0 配置已刷新" }, Press("F5"));

            // Speech off is kept and silent, but still recorded for Shift+C.
            Assert.Equal(new[] { "Speak 1 语音已关闭" }, Press("BackQuote"));
            Assert.Contains("\"speech_enabled\": false", Config);
            // With speech off nothing is spoken, yet the help line still becomes the newest line
            // and Shift+C copies it.
            Assert.Empty(Press("F1", "LeftShift+C"));
            Assert.Equal(Help, GUIUtility.systemCopyBuffer);
            Assert.Equal(new[] { "Speak 1 语音已开启" }, Press("BackQuote"));
            Assert.Contains("\"speech_enabled\": true", Config);

            GUIUtility.systemCopyBuffer = "";
            // The speech-on notice is the newest line, so that is what gets copied.
            Assert.Equal(new[] { "Speak 1 已复制" }, Press("LeftShift+C"));
            Assert.Equal("语音已开启", GUIUtility.systemCopyBuffer);
            // Shift+D adds the newest line, the copy confirmation, after a newline to what the
            // clipboard already holds.
            Press("LeftShift+D");
            Assert.Equal("语音已开启\n已复制", GUIUtility.systemCopyBuffer);

            // Enter or a click stops speech in dialogue, and only there.
            Assert.Empty(Press("Return"));
            GameScene();
            Make<PanelDialogue>();
            // The empty first frame lets the mod see the dialogue panel before Return arrives.
            Assert.Equal(new[] { "Stop" }, Press("", "Return"));
            Assert.Equal(new[] { "Stop" }, Press("Mouse0"));
            Clear("MainMenu");
        }

        [Fact]
        public void M3_HistoryWalksTheLast30LinesAndStopsAtBothEnds()
        {
            Scene("MainMenu");
            Mod.OnUpdate();
            for (int i = 0; i < 31; i++)
                ScreenReader.Say("line " + i);

            Assert.Equal(new[] { "Speak 1 line 30", "Speak 1 line 29" }, Press("LeftControl+PageUp", "LeftControl+PageUp"));
            Assert.Equal(new[] { "Speak 1 line 30", "Speak 1 line 30" }, Press("LeftControl+PageDown", "LeftControl+PageDown"));
            string[] back = Press(Enumerable.Repeat("LeftControl+PageUp", 31).ToArray());
            Assert.Equal("Speak 1 line 1", back[29]);
            Assert.Equal("Speak 1 line 1", back[30]);

            // Another key ends browsing: the next walk starts at the newest line again.
            Press("F5");
            Assert.Equal(new[] { "Speak 1 配置已刷新" }, Press("LeftControl+PageUp"));
            Press("F1");
        }

        [Fact]
        public void M4_LanguageToggleAndSceneRestore()
        {
            Scene("MainMenu");
            Assert.Equal(new[] { "Speak 0 Language switched to English" }, Press("L"));
            // The switch reaches the game's setting, Lean Localization, a PlayerPrefs key and the
            // config, and the English name files are created.
            Assert.Equal("English", Tools.settingsLanguage);
            Assert.Equal("English", LeanLocalization.CurrentLanguage);
            Assert.Equal("English", PlayerPrefs.GetString("MOHISM_ACC_LANGUAGE"));
            Assert.Contains("\"language\": \"English\"", Config);
            Assert.True(File.Exists(Path.Combine(ModDir, "language", "EN", "character_names.json")));
            Assert.Equal(new[] { "Speak 0 Config reloaded" }, Press("F5"));

            // The game falls back to its own setting; a scene load restores the saved language.
            Tools.settingsLanguage = "SimplifiedChinese";
            Scene("Game");
            Assert.Equal("English", Tools.settingsLanguage);
            Assert.Empty(Press("L"));

            Scene("MainMenu");
            // Switching back to Chinese leaves the language the other tests expect.
            Assert.Equal(new[] { "Speak 0 语言已切换为中文" }, Press("L"));
            Assert.Contains("\"language\": \"SimplifiedChinese\"", Config);

            // The language is kept across a restart: the next start's scene load keeps English.
            var (_, dir) = RunHost("y\nL\n", withSetupTool: false);
            // The second run in the same folder reads help in English, so the language chosen in
            // the first run was kept.
            var (output, _) = RunHost("F1\n", withSetupTool: false, dir);
            Assert.Contains("[SpeechHelper] Speak 0 Keys: F1 Help", output);
            Assert.Contains("\"language\": \"English\"", File.ReadAllText(Path.Combine(dir, "accessibility_config.json")));
        }

        [Fact]
        public void M19_QuitSavesNameFilesAndClosesSpeech()
        {
            // Quitting speaks nothing but the Close call and writes the three Chinese name files.
            Assert.Equal(new[] { "Close" }, Spoken(Mod.OnApplicationQuit));
            foreach (string file in new[] { "character_names.json", "visual_descriptions.json", "point_names.json" })
                Assert.True(File.Exists(Path.Combine(ModDir, "language", "CN", file)));
            // Reinitialized because later tests still need speech after Close.
            ScreenReader.Initialize();
        }
    }
}

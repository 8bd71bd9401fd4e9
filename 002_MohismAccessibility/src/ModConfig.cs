/*
 * Stores two flags, whether speech is on and whether this is the first run, in a small JSON file
 * beside the mod's assembly. Initialize sets the file path, loads the flags and, on a first run,
 * asks the user through a Windows message box whether to use speech. A yes launches the external
 * speech setup tool: the screen reader is shut down, any bridging process is killed, the tool is
 * started and the game is asked to quit. Initialize must run before ToggleSpeech, because saving
 * needs the path that Initialize sets; without it the save fails and only logs a warning.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using MelonLoader;
using UnityEngine;
using Process = System.Diagnostics.Process;

namespace MohismAccessibility
{
    public static class ModConfig
    {
        /// <summary>
        /// Set only by Initialize. LoadConfig and SaveConfig both read it.
        /// </summary>
        private static string _configPath;
        /// <summary>
        /// Defaults to true, so a missing or unreadable config leads to the first-run prompt.
        /// </summary>
        private static bool _firstRun = true;
        private static bool _speechEnabled = true;

        public static bool SpeechEnabled => _speechEnabled;

        /// <summary>
        /// These are Win32 MessageBox style flags and are combined with OR. For example, MB_YESNO |
        /// MB_ICONQUESTION gives 0x24.
        /// </summary>
        private const uint MB_YESNO = 0x00000004;
        private const uint MB_OK = 0x00000000;
        private const uint MB_ICONQUESTION = 0x00000020;
        private const uint MB_ICONINFORMATION = 0x00000040;
        private const int IDYES = 6;

        /// <summary>
        /// Binds the Unicode MessageBox so localized text is passed as UTF-16. The return value is
        /// the ID of the button that was pressed, and an IntPtr.Zero owner means the box has no
        /// parent window.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);

        public static void Initialize()
        {
            string modsDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _configPath = Path.Combine(modsDir, "accessibility_config.json");

            LoadConfig();

            if (_firstRun)
            {
                HandleFirstRun(modsDir);
            }
        }

        private static void HandleFirstRun(string modsDir)
        {
            string question = Loc.Get("first_run_question");
            string caption = Loc.Get("first_run_caption");

            // Any result other than IDYES turns speech off.
            int result = MessageBox(IntPtr.Zero, question, caption, MB_YESNO | MB_ICONQUESTION);

            if (result == IDYES)
            {
                _speechEnabled = true;

                string confirmMsg = Loc.Get("first_run_confirm");
                MessageBox(IntPtr.Zero, confirmMsg, caption, MB_OK | MB_ICONINFORMATION);

                string configExePath = Path.Combine(modsDir, "Speech", "SetSpeechConfig.exe");
                LaunchSpeechConfig(configExePath);
            }
            else
            {
                _speechEnabled = false;
            }

            // Cleared before saving, whatever the answer, so the prompt appears only once.
            _firstRun = false;
            SaveConfig();
        }

        public static void ToggleSpeech()
        {
            _speechEnabled = !_speechEnabled;
            SaveConfig();
        }

        public static void LaunchSpeechConfigAndQuit()
        {
            // Builds the tool path itself, so this method does not depend on Initialize.
            string modsDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string configExePath = Path.Combine(modsDir, "Speech", "SetSpeechConfig.exe");
            LaunchSpeechConfig(configExePath);
        }

        /// <summary>
        /// Shuts down speech and kills the bridging process before starting the tool, then quits
        /// the game. If the executable is missing, the method only logs an error and the game keeps
        /// running.
        /// </summary>
        private static void LaunchSpeechConfig(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    ScreenReader.Shutdown();
                    KillBridgingProcess();

                    ProcessStartInfo psi = new ProcessStartInfo
                    {
                        FileName = path,
                        WorkingDirectory = Path.GetDirectoryName(path),
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                    Application.Quit();
                }
                else
                {
                    MelonLogger.Error("SetSpeechConfig.exe not found at: " + path);
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Error("Failed to launch SetSpeechConfig: " + ex.Message);
            }
        }

        private static void KillBridgingProcess()
        {
            try
            {
                // Matches processes by name without the extension. An exception stops the loop, so
                // any processes left are not killed and only a warning is logged.
                foreach (Process p in Process.GetProcessesByName("Speech.Bridging"))
                {
                    p.Kill();
                    p.Dispose();
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Failed to kill Speech.Bridging: " + ex.Message);
            }
        }

        /// <summary>
        /// This is not a real JSON parse. A regex takes the first occurrence of each key followed
        /// by a bare true or false. A missing key, or a quoted value such as "false", falls back to
        /// true.
        /// </summary>
        private static void LoadConfig()
        {
            try
            {
                if (!File.Exists(_configPath))
                {
                    _firstRun = true;
                    _speechEnabled = true;
                    return;
                }

                string json = File.ReadAllText(_configPath);

                Match firstRunMatch = Regex.Match(json, "\"first_run\"\\s*:\\s*(true|false)");
                if (firstRunMatch.Success)
                    _firstRun = firstRunMatch.Groups[1].Value == "true";
                else
                    _firstRun = true;

                Match speechMatch = Regex.Match(json, "\"speech_enabled\"\\s*:\\s*(true|false)");
                if (speechMatch.Success)
                    _speechEnabled = speechMatch.Groups[1].Value == "true";
                else
                    _speechEnabled = true;
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Failed to load config: " + ex.Message);
                _firstRun = true;
                _speechEnabled = true;
            }
        }

        /// <summary>
        /// Rewrites the whole file and keeps only a language value read back from the old file. For
        /// example, language "EN", speech off and first run done gives {"language": "EN",
        /// "speech_enabled": false, "first_run": false}.
        /// </summary>
        private static void SaveConfig()
        {
            try
            {
                string lang = "";
                if (File.Exists(_configPath))
                {
                    string existing = File.ReadAllText(_configPath);
                    Match langMatch = Regex.Match(existing, "\"language\"\\s*:\\s*\"([^\"]*)\"");
                    if (langMatch.Success)
                        lang = langMatch.Groups[1].Value;
                }

                string json = "{\n";
                // When no language value was found, the language line is left out completely.
                if (!string.IsNullOrEmpty(lang))
                    json += "  \"language\": \"" + lang + "\",\n";
                json += "  \"speech_enabled\": " + (_speechEnabled ? "true" : "false") + ",\n";
                json += "  \"first_run\": " + (_firstRun ? "true" : "false") + "\n";
                json += "}";

                // Does nothing when the directory already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(_configPath));
                File.WriteAllText(_configPath, json);
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Failed to save config: " + ex.Message);
            }
        }
    }
}

/*
 * Keeps a two-language (Chinese and English) string table for the mod's spoken messages and
 * decides which language is active. Initialize fills the table, reads a startup language from a
 * JSON file beside the mod assembly, and records the current language folder. Until
 * MarkGameInitialized runs, GetEffectiveLanguage returns that startup value; after that it reads
 * the game's Tools.settingsLanguage, falling back to PlayerPrefs. CheckLanguageChanged, polled
 * every frame, and ToggleLanguage both save a new language to PlayerPrefs and the config file and
 * make DialogueHandler and SceneHandler reload. Get looks in the active dictionary, then the
 * Chinese one, and otherwise returns the key itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using GYAlpha;
using Lean.Localization;
using MelonLoader;
using UnityEngine;

namespace MohismAccessibility
{
    public static class Loc
    {
        /// <summary>
        /// Written only through Add, which stores the same key in both dictionaries, so the two
        /// always share one key set.
        /// </summary>
        private static Dictionary<string, string> _chinese = new Dictionary<string, string>();
        private static Dictionary<string, string> _english = new Dictionary<string, string>();
        /// <summary>
        /// Set at the end of Initialize; Get calls Initialize itself while this is false.
        /// </summary>
        private static bool _initialized = false;
        /// <summary>
        /// Short code set by RefreshLanguage: "en" when the effective language is "English",
        /// otherwise "zh".
        /// </summary>
        private static string _currentLang = "zh";
        /// <summary>
        /// Folder code ("EN" or "CN") last seen by CheckLanguageChanged; Initialize fills it so the
        /// first per-frame check does not report a change.
        /// </summary>
        private static string _lastLangFolder = "";
        /// <summary>
        /// Language read from the config file, or null when there is no file or no match; while the
        /// game is not yet initialized, a non-null value overrides Tools.settingsLanguage.
        /// </summary>
        private static string _startupLang = null;
        /// <summary>
        /// Once set by MarkGameInitialized it is never cleared here, so the startup override stops
        /// applying for the rest of the session.
        /// </summary>
        private static bool _gameInitialized = false;

        // Valid game language values
        private static readonly string[] _supportedLanguages = new string[]
        {
            "SimplifiedChinese", "English"
        };

        /// <summary>
        /// Mod-owned PlayerPrefs key, kept apart from the game's own "SETTINGS_LANGUAGE" key that
        /// GetEffectiveLanguage falls back to.
        /// </summary>
        private const string PREFS_KEY_LANGUAGE = "MOHISM_ACC_LANGUAGE";
        private static string _configPath;

        /// <summary>
        /// Called each frame to check if language has changed.
        /// </summary>
        public static void CheckLanguageChanged()
        {
            // Folder codes are compared, not raw names, so any value other than "English" maps to
            // "CN"; a switch between two non-English values is not reported.
            var currentFolder = GetLanguageFolder();
            if (currentFolder != _lastLangFolder)
            {
                DebugLogger.Log(LogCategory.State, "Loc", $"Language changed: {_lastLangFolder} -> {currentFolder}");
                // Updated before saving so the change is handled only once, not again on the next
                // frame.
                _lastLangFolder = currentFolder;
                var lang = GetEffectiveLanguage();
                // Stored in both PlayerPrefs and the config file, so both the startup path
                // (config) and the scene-load sync in Main (PlayerPrefs) see the new language.
                SaveLanguage(lang);
                SaveConfigLanguage(lang);
                // Both handlers reload so their content follows the new language.
                DialogueHandler.ReloadConfig();
                SceneHandler.ReloadConfig();
            }
        }

        /// <summary>
        /// Initialize localization and read the startup language from the config file.
        /// </summary>
        public static void Initialize()
        {
            // The config file sits in the same directory as the mod's assembly.
            _configPath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "accessibility_config.json");
            InitializeStrings();
            // Read before RefreshLanguage and GetLanguageFolder, so both use the config language
            // rather than the game setting, which is read only after the game scene loads.
            _startupLang = LoadConfigLanguage();
            RefreshLanguage();
            _lastLangFolder = GetLanguageFolder();
            // Set last; Initialize never calls Get, so the lazy call in Get cannot recurse.
            _initialized = true;
        }

        /// <summary>
        /// Called when the Game scene loads and GYAlpha.Tools is available.
        /// Stops using startup default and follows actual game settings.
        /// </summary>
        public static void MarkGameInitialized()
        {
            // Main calls this on every scene load; the guard makes only the first call take
            // effect.
            if (_gameInitialized) return;
            _gameInitialized = true;
            // ToggleLanguage sets _startupLang again later, but once _gameInitialized is true
            // GetEffectiveLanguage no longer reads it.
            _startupLang = null;
            DebugLogger.Log(LogCategory.State, "Loc", "Game settings initialized, using Tools.settingsLanguage");
        }

        /// <summary>
        /// Re-read the effective language. Call this to pick up changes.
        /// </summary>
        public static void RefreshLanguage()
        {
            // Example: "English" gives "en"; "SimplifiedChinese", an empty string or any other
            // value gives "zh".
            _currentLang = (GetEffectiveLanguage() == "English") ? "en" : "zh";
        }

        /// <summary>
        /// Order of sources: the startup config value before the game is initialized, then
        /// Tools.settingsLanguage, then PlayerPrefs "SETTINGS_LANGUAGE" defaulting to
        /// "SimplifiedChinese". Example: config "English" before the Game scene returns "English"
        /// whatever Tools holds.
        /// </summary>
        public static string GetEffectiveLanguage()
        {
            // Before Game scene loads, use startup default set in Initialize()
            if (!_gameInitialized && _startupLang != null)
                return _startupLang;
            var lang = Tools.settingsLanguage;
            if (string.IsNullOrEmpty(lang))
                lang = PlayerPrefs.GetString("SETTINGS_LANGUAGE", "SimplifiedChinese");
            return lang;
        }

        /// <summary>
        /// Get localized string by key.
        /// </summary>
        public static string Get(string key)
        {
            if (!_initialized)
                Initialize();

            // The language is worked out on each call instead of using _currentLang, so a change
            // in the game setting shows up at once.
            var effective = GetEffectiveLanguage();
            var dict = (effective == "English") ? _english : _chinese;
            string result;
            if (dict.TryGetValue(key, out result))
                return result;

            string fallback;
            if (_chinese.TryGetValue(key, out fallback))
                return fallback;

            // An unknown key comes back unchanged, so the caller speaks the key instead of getting
            // null.
            return key;
        }

        /// <summary>
        /// Get localized string with format arguments.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            // Template comes from the one-argument Get; a call with only a key binds to that
            // overload, so a template such as "{0}" is then returned unformatted.
            string template = Get(key);
            try
            {
                // Example: Get("point_position", 3, 10) in English gives "3 of 10".
                return string.Format(template, args);
            }
            catch
            {
                // A FormatException, for example a template with {2} but only two arguments,
                // returns the raw template instead of throwing.
                return template;
            }
        }

        /// <summary>
        /// Uses the indexer, so adding a key twice keeps the later pair.
        /// </summary>
        private static void Add(string key, string chinese, string english)
        {
            _chinese[key] = chinese;
            _english[key] = english;
        }

        public static string GetLanguageFolder()
        {
            // "EN" only for exactly "English"; every other value, including an empty one, gives
            // "CN".
            return (GetEffectiveLanguage() == "English") ? "EN" : "CN";
        }

        /// <summary>
        /// Read language persisted by us (survives restart).
        /// Returns null if not set.
        /// </summary>
        public static string GetPersistedLanguage()
        {
            // The HasKey check lets null mean "never saved"; Main uses that null to skip its
            // scene-load sync.
            if (PlayerPrefs.HasKey(PREFS_KEY_LANGUAGE))
                return PlayerPrefs.GetString(PREFS_KEY_LANGUAGE);
            return null;
        }

        /// <summary>
        /// Save our language to persist across restarts.
        /// </summary>
        public static void SaveLanguage(string lang)
        {
            // Null or empty input is ignored; PlayerPrefs.Save writes the value to disk right
            // away.
            if (string.IsNullOrEmpty(lang)) return;
            PlayerPrefs.SetString(PREFS_KEY_LANGUAGE, lang);
            PlayerPrefs.Save();
            DebugLogger.Log(LogCategory.State, "Loc", "Language persisted to PlayerPrefs: " + lang);
        }

        /// <summary>
        /// Toggle between Chinese and English, update both Tools and LeanLocalization.
        /// </summary>
        public static string ToggleLanguage()
        {
            var current = GetEffectiveLanguage();
            // Anything other than "English" switches to English, so "SimplifiedChinese" gives
            // "English" and "English" gives "SimplifiedChinese".
            var newLang = (current == "English") ? "SimplifiedChinese" : "English";

            // Update Tools (main game setting getter), and the startup language that stands in
            // for it until the game settings take over
            Tools.settingsLanguage = newLang;
            _startupLang = newLang;

            // Update LeanLocalization (affects prefabs with LeanLocalizedText)
            try { LeanLocalization.SetCurrentLanguageAll(newLang); }
            catch (Exception ex) { DebugLogger.Log(LogCategory.State, "Loc", "LeanLocalization toggle failed: " + ex.Message); }

            // Persist for next restart
            SaveLanguage(newLang);
            SaveConfigLanguage(newLang);
            // Set directly to the new folder so the next CheckLanguageChanged sees no difference
            // and does not save and reload a second time.
            _lastLangFolder = (newLang == "English") ? "EN" : "CN";
            DialogueHandler.ReloadConfig();
            SceneHandler.ReloadConfig();

            // Read through Get after the switch, so it returns the new language's own name.
            return Get("lang_current");
        }

        /// <summary>
        /// Uses a regex instead of a JSON parser: it takes the first "language": "..." string
        /// value, which cannot contain a quote. An empty value returns "", which later counts as
        /// Chinese; a missing file, no match or any exception returns null.
        /// </summary>
        private static string LoadConfigLanguage()
        {
            try
            {
                if (!File.Exists(_configPath)) return null;
                var json = File.ReadAllText(_configPath);
                var match = Regex.Match(json,
                    @"""language""\s*:\s*""([^""]*)""");
                if (match.Success)
                {
                    var lang = match.Groups[1].Value;
                    DebugLogger.Log(LogCategory.State, "Loc", "Config language loaded: " + lang);
                    return lang;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged as warnings and not thrown, so startup goes on with the game's
                // own language setting.
                MelonLogger.Warning("Failed to load accessibility config: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the whole file from three keys, reading the other two values from the existing
        /// file first.
        /// </summary>
        private static void SaveConfigLanguage(string lang)
        {
            if (string.IsNullOrEmpty(lang)) return;
            try
            {
                // Load existing values to preserve speech_enabled and first_run
                var speechVal = "true";
                var firstRunVal = "false";
                if (File.Exists(_configPath))
                {
                    var json = File.ReadAllText(_configPath);
                    // Only a literal true or false is carried over; any other value falls back to
                    // the default.
                    var ms = Regex.Match(json, @"""speech_enabled""\s*:\s*(true|false)");
                    if (ms.Success) speechVal = ms.Groups[1].Value;
                    var fr = Regex.Match(json, @"""first_run""\s*:\s*(true|false)");
                    if (fr.Success) firstRunVal = fr.Groups[1].Value;
                }
                // Example output: {"language": "English", "speech_enabled": true, "first_run":
                // false}, spread over several lines.
                var content = "{\n  \"language\": \"" + lang + "\",\n  \"speech_enabled\": " + speechVal + ",\n  \"first_run\": " + firstRunVal + "\n}";
                Directory.CreateDirectory(Path.GetDirectoryName(_configPath));
                File.WriteAllText(_configPath, content);
                DebugLogger.Log(LogCategory.State, "Loc", "Config language saved: " + lang);
            }
            catch (Exception ex)
            {
                // A failed write is only logged; because the callers run SaveLanguage first,
                // PlayerPrefs still holds the new language.
                MelonLogger.Warning("Failed to save accessibility config: " + ex.Message);
            }
        }

        /// <summary>
        /// Each entry gives a key, then the Chinese text, then the English text; entries with {n}
        /// placeholders are meant for Get(key, args).
        /// </summary>
        private static void InitializeStrings()
        {
            // Mod loaded
            Add("mod_loaded", "墨影侠踪无障碍已启动，按F1获取帮助。\n健康游戏忠告：\n抵制不良游戏，拒绝盗版游戏。\n注意自我保护，谨防受骗上当。\n适度游戏益脑，沉迷游戏伤身。\n合理安排时间，享受健康生活。\n玄镜工作室Black Mirror Studio",
                "MohismAccessibility loaded. F1 for help.");

            // Hotkeys
            Add("help", "快捷键：F1 帮助，F5 刷新配置，R 重复对话，F12 调试模式。场景中：左右方括号切换交互点，反斜杠交互，减号键退出特写，M打开地图",
                "Keys: F1 Help, F5 Reload config, R Repeat dialogue, F12 Debug mode. Scene: [ ] navigate points, \\ interact, - exit close-up, M open map");
            Add("debug_on", "调试模式已开启", "Debug mode enabled");
            Add("debug_off", "调试模式已关闭", "Debug mode disabled");
            Add("config_reloaded", "配置已刷新", "Config reloaded");

            // Speech toggle
            Add("speech_on", "语音已开启", "Speech enabled");
            Add("speech_off", "语音已关闭", "Speech disabled");
            Add("copied", "已复制", "Copied");
            Add("appended", "已追加", "Appended");

            // First run
            Add("first_run_caption", "墨影侠踪无障碍", "MohismAccessibility");
            Add("first_run_question", "检测到您是第一次使用此mod，请问您在游玩过程中需要语音辅助吗？游戏中也可按大键盘数字1左边的`键随时开关语音。",
                "This appears to be your first time using this mod. Would you like speech assistance during gameplay?");
            Add("first_run_confirm", "确认后将打开语音设置面板，设定完成后请自行启动游戏。游戏过程中可随时按F6启动配置程序（游戏会退出），按大键盘数字1左边的`键可随时开关语音朗读。", "The speech settings panel will now open. Please restart the game after configuration. Press F6 anytime to open settings (game will close). Press ` (left of 1) to toggle speech on/off.");

            // Dialogue
            Add("no_dialogue_id", "当前没有对话", "No active dialogue");
            Add("vd_already_exists", "已存在", "already exists");
            Add("vd_added", "已添加", "added");
            Add("locked", "已锁定", "Locked");
            Add("chapter_select", "章节选择", "Chapter Select");
            Add("on", "开", "On");
            Add("off", "关", "Off");
            Add("selected", "已选中", "Selected");
            Add("not_selected", "未选中", "Not selected");

            // Scene / Map
            Add("scene_entered", "{0}", "{0}");
            Add("no_points", "没有可用的交互点", "No interactive points available");
            Add("no_point_selected", "未选择交互点，按左右方括号选择", "No point selected. Use [ ] to select.");
            Add("point_not_interactable", "此交互点当前不可交互", "This point is not interactable");
            Add("point_position", "第{0}个，共{1}个", "{0} of {1}");
            Add("unknown_point", "未知交互点", "Unknown point");
            Add("mini_scene_entered", "特写场景", "Close-up scene");
            Add("mini_scene_left", "返回场景", "Returned to scene");
            Add("options_available", "出现选项", "Options available");
            Add("investigated", "已调查", "Investigated");
            // Takes two arguments: the current location name and the number of destinations.
            Add("map_opened", "当前位置：{0}，共{1}个可前往地点，按左右方括号切换，反斜杠前往，M关闭地图",
                "Current location: {0}, {1} destinations. [ ] to browse, \\ to travel, M to close map.");
            Add("map_closed", "地图已关闭", "Map closed");
            Add("map_no_destinations", "当前没有可前往的地点", "No destinations available");
            Add("map_not_available", "地图不可用", "Map not available");
            Add("map_traveling", "前往{0}", "Traveling to {0}");

            // Save/load
            Add("save_slot_empty", "空存档位", "Empty slot");
            Add("save_slot", "存档 {0}", "Save {0}");
            Add("quick_save", "快速存档", "Quick Save");

            // Archive
            Add("archive_opened", "档案", "Archive");
            Add("archive_tab_item", "物品", "Items");
            Add("archive_tab_people", "人物", "People");
            Add("archive_tab_log", "记录", "Log");
            Add("log_entry_count", "共{0}条记录", "{0} log entries");
            Add("log_position", "第{0}条，共{1}条", "{0} of {1}");
            Add("log_narrator", "旁白", "Narrator");
            Add("log_thinking", "内心", "Thinking");

            // Battle
            Add("battle_started", "舌战开始", "Battle started");
            Add("battle_skip_available", "正在进入墨家玄境，回车或空格可跳过。", "Press Enter or Space to skip animation");
            Add("battle_skipped", "已跳过", "Skipped");
            Add("battle_victory", "舌战胜利", "Battle won");
            Add("battle_select_evidence", "选择证据，共{0}个，上下键切换，回车选择", "Select evidence, {0} items. Up/Down to navigate, Enter to select.");
            Add("battle_correct", "正确！", "Correct!");
            Add("battle_wrong", "错误！", "Wrong!");
            Add("battle_timeout", "时间到！", "Time's up!");
            Add("battle_game_over", "游戏结束", "Game over");
            Add("battle_round", "第{0}回合", "Round {0}");
            // Needs three arguments; with fewer, string.Format throws and Get returns the raw
            // template.
            Add("battle_dialogue", "{0}，论点{1}共{2}", "{0}, point {1} of {2}");

            // Brainstorming
            Add("brainstorming_started", "头脑风暴开始", "Brainstorming started");
            Add("brainstorming_ended", "头脑风暴结束", "Brainstorming ended");
            Add("brainstorming_correct", "正确！", "Correct!");
            Add("brainstorming_wrong", "错误！", "Wrong!");
            Add("brainstorming_timeout", "时间到！", "Time's up!");

            // Event chain deduction
            Add("eventchain_started", "事件链推演。上下键切换上方链槽和下方事件列表，左右键导航，回车选中或放置事件，Delete取消选择，左Shift推断", "Event Chain. Up/Down switch between chain slots and event list, Left/Right navigate, Enter select/place, Delete cancel, LeftShift deduce");
            Add("eventchain_ended", "事件链结束", "Event Chain ended");
            Add("eventchain_correct", "推演成功！", "Deduction correct!");
            Add("eventchain_wrong", "推演失败！", "Deduction failed!");
            Add("eventchain_empty_slot", "空", "Empty");
            Add("eventchain_selected", "已选中", "Selected");
            Add("eventchain_placed", "已放置", "Placed");
            Add("eventchain_cancelled", "已取消", "Cancelled");

            // Case end / Game over
            Add("case_closed_prompt", "案件结束，是否保存？", "Case closed. Save game?");
            Add("game_over", "游戏结束", "Game Over");

            // Language toggle
            Add("lang_current", "中文", "English");
            Add("lang_switched", "语言已切换为中文", "Language switched to English");
        }
    }
}

/*
 * Speaks a game's dialogue, option lists and event-chain deduction panel through ScreenReader,
 * mostly by Harmony prefixes and postfixes that forward the text the game shows. Dialogue text
 * goes from the ShowDialogueContent postfix into DialogueHandler.OnDialogueContent, which strips
 * markup, resolves the speaker through a JSON name table, prepends any visual description keyed by
 * the dialogue ID captured when the dialogue coroutine starts, and speaks the result. Option and
 * event-chain patches share static one-shot flags: OptionListShowPatch arms an "options available"
 * prefix for the next selected option, and EventChainAnnouncer makes EventTipsPatch skip its next
 * announcement. A separate dumper writes dialogue picture textures and prefab details to disk.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using MelonLoader;
using HarmonyLib;
using GYAlpha;
using GYAlpha.UI;
using GYAlpha.UI.EventChain;
using TMPro;

namespace MohismAccessibility
{
    // --------------------------------------------------------
    // DebugLogger -- categorized debug output via MelonLogger
    // All methods silently return when Main.DebugMode is false.
    // --------------------------------------------------------
    public static class DebugLogger
    {
        public static void Log(LogCategory category, string message)
        {
            if (Main.DebugMode == false)
                return;
            // For example Log(LogCategory.Input, "x") prints "[INPUT] x", with the tag taken from
            // GetPrefix.
            MelonLogger.Msg(GetPrefix(category) + " " + message);
        }

        /// <summary>
        /// Adds a bracketed source tag between category and message, e.g. Log(LogCategory.Handler,
        /// "Dialogue", "hi") prints "[HANDLER] [Dialogue] hi".
        /// </summary>
        public static void Log(LogCategory category, string source, string message)
        {
            if (Main.DebugMode == false)
                return;
            MelonLogger.Msg(GetPrefix(category) + " [" + source + "] " + message);
        }

        /// <summary>
        /// Uses the same "[SR]" tag that Log gives LogCategory.ScreenReader, so both paths look
        /// alike in the log.
        /// </summary>
        public static void LogScreenReader(string text)
        {
            if (Main.DebugMode == false)
                return;
            MelonLogger.Msg("[SR] " + text);
        }

        /// <summary>
        /// With an action the line reads "[INPUT] key -&gt; action"; with the default null only the
        /// key name follows the tag.
        /// </summary>
        public static void LogInput(string keyName, string action = null)
        {
            if (Main.DebugMode == false)
                return;
            string detail = action != null ? keyName + " -> " + action : keyName;
            MelonLogger.Msg("[INPUT] " + detail);
        }

        public static void LogState(string description)
        {
            if (Main.DebugMode == false)
                return;
            MelonLogger.Msg("[STATE] " + description);
        }

        /// <summary>
        /// Formatting goes through string.Format, so a null value prints as empty text and other
        /// values use their ToString.
        /// </summary>
        public static void LogGameValue(string name, object value)
        {
            if (Main.DebugMode == false)
                return;
            MelonLogger.Msg(string.Format("[GAME] {0} = {1}", name, value));
        }

        /// <summary>
        /// Maps each of the five named categories to its bracketed tag; any other value falls back
        /// to "[DEBUG]".
        /// </summary>
        private static string GetPrefix(LogCategory category)
        {
            switch (category)
            {
                case LogCategory.ScreenReader: return "[SR]";
                case LogCategory.Input: return "[INPUT]";
                case LogCategory.State: return "[STATE]";
                case LogCategory.Handler: return "[HANDLER]";
                case LogCategory.Game: return "[GAME]";
                default: return "[DEBUG]";
            }
        }
    }

    // DialogueHandler — Wraps PanelDialogue runtime text changes
    public class DialogueHandler
    {
        /// <summary>
        /// Overwritten by each construction; the static hooks act on whichever instance was created
        /// last and do nothing before the first one exists.
        /// </summary>
        private static DialogueHandler _instance;
        /// <summary>
        /// The three _last fields hold the cleaned text, resolved name and frame of the last spoken
        /// line for duplicate suppression, while the two raw fields keep the unprocessed speaker id
        /// and text for RepeatLastDialogue.
        /// </summary>
        private string _lastContent = "";
        private string _lastSpeaker = "";
        private int _lastFrame = -1;
        private string _lastRawSpeaker = "";
        private string _lastRawContent = "";

        /// <summary>
        /// Constructing registers the instance and loads both JSON tables, creating empty files
        /// when they are missing, so the static lookups below depend on this having run.
        /// </summary>
        public DialogueHandler()
        {
            _instance = this;
            LoadSpeakerNames();
            LoadVisualDescriptions();
        }

        // Dictionary: spriteId -> display name. Loaded from JSON in language/<language>/character_names.json.
        // Unknown spriteIds are logged and stripped of name_ prefix as fallback.
        private static Dictionary<string, string> _speakerNames;
        /// <summary>
        /// Set by LoadSpeakerNames and reused by SaveSpeakerNames, so saving writes back to
        /// whichever file was loaded or created, including the root fallback.
        /// </summary>
        private static string _jsonPath;
        /// <summary>
        /// Set when ResolveSpeakerName adds a new id; SaveSpeakerNames does nothing while it is
        /// false and clears it only after a successful write.
        /// </summary>
        private static bool _jsonDirty = false;

        /// <summary>
        /// Maps a dialogue ID, written as a decimal string, to text spoken before that dialogue's
        /// lines; an empty value marks an ID that has been flagged but not yet described.
        /// </summary>
        private static Dictionary<string, string> _visualDescriptions;
        private static string _vdJsonPath;
        private static bool _vdDirty = false;
        /// <summary>
        /// Set by DialogueIDCapturePatch each time a dialogue coroutine starts; -1 means no
        /// dialogue has started yet.
        /// </summary>
        internal static int CurrentDialogueID = -1;

        /// <summary>
        /// Builds the path from the assembly's folder plus the current language folder, falls back
        /// to a root-level file, and when neither exists writes an empty object into the language
        /// folder and stops; the dictionary is replaced on each call, so a reload drops entries the
        /// file no longer has.
        /// </summary>
        private static void LoadSpeakerNames()
        {
            _speakerNames = new Dictionary<string, string>();
            var asmPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var lang = Loc.GetLanguageFolder();
            _jsonPath = System.IO.Path.Combine(asmPath, "language", lang, "character_names.json");

            // Fall back to root location if language folder doesn't have the file
            if (System.IO.File.Exists(_jsonPath) == false)
            {
                var rootPath = System.IO.Path.Combine(asmPath, "character_names.json");
                if (System.IO.File.Exists(rootPath))
                {
                    _jsonPath = rootPath;
                    MelonLogger.Msg("Language-specific character_names.json not found, using root: " + rootPath);
                }
                else
                {
                    MelonLogger.Msg("character_names.json not found, creating at " + _jsonPath);
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_jsonPath));
                    System.IO.File.WriteAllText(_jsonPath, "{}");
                    return;
                }
            }

            try
            {
                var json = System.IO.File.ReadAllText(_jsonPath);
                // Parsing is a regex over the raw text rather than a JSON library: every pair
                // whose key and value are quoted strings without embedded quotes becomes an entry,
                // and a later duplicate key overwrites an earlier one.
                var matches = System.Text.RegularExpressions.Regex.Matches(json,
                    "\"([^\"]+)\"\\s*:\\s*\"([^\"]*)\"");
                foreach (System.Text.RegularExpressions.Match m in matches)
                    _speakerNames[m.Groups[1].Value] = m.Groups[2].Value;
                MelonLogger.Msg(string.Format("Loaded {0} character names from JSON", _speakerNames.Count));
            }
            catch (Exception ex)
            {
                // A read failure is only logged, leaving the freshly created table empty so
                // lookups still work.
                MelonLogger.Error("Failed to load character_names.json: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the whole table as a flat JSON object, one pair per line, only when a change is
        /// pending; a failed write keeps the dirty flag so the next call tries again.
        /// </summary>
        private static void SaveSpeakerNames()
        {
            if (_jsonDirty == false)
                return;
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("{");
                int idx = 0;
                foreach (var kvp in _speakerNames)
                {
                    idx++;
                    // Every entry but the last gets a comma: with 3 entries idx runs 1, 2, 3 and
                    // only idx 3 gets none, keeping the object well formed.
                    string comma = idx < _speakerNames.Count ? "," : "";
                    sb.AppendLine("  \"" + kvp.Key + "\": \"" + kvp.Value + "\"" + comma);
                }
                sb.AppendLine("}");
                System.IO.File.WriteAllText(_jsonPath, sb.ToString());
                _jsonDirty = false;
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Failed to save character_names.json: " + ex.Message);
            }
        }

        // ---- visual descriptions ----

        private static void LoadVisualDescriptions()
        {
            // Same loading pattern as LoadSpeakerNames but with no root-folder fallback: a missing
            // language file is created empty and loading stops there.
            _visualDescriptions = new Dictionary<string, string>();
            var asmPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var lang = Loc.GetLanguageFolder();
            _vdJsonPath = System.IO.Path.Combine(asmPath, "language", lang, "visual_descriptions.json");

            if (System.IO.File.Exists(_vdJsonPath) == false)
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_vdJsonPath));
                System.IO.File.WriteAllText(_vdJsonPath, "{}");
                MelonLogger.Msg("Created visual_descriptions.json at " + _vdJsonPath);
                return;
            }

            try
            {
                var json = System.IO.File.ReadAllText(_vdJsonPath);
                var matches = System.Text.RegularExpressions.Regex.Matches(json,
                    "\"([^\"]+)\"\\s*:\\s*\"([^\"]*)\"");
                foreach (System.Text.RegularExpressions.Match m in matches)
                    _visualDescriptions[m.Groups[1].Value] = m.Groups[2].Value;
                MelonLogger.Msg(string.Format("Loaded {0} visual descriptions from JSON", _visualDescriptions.Count));
            }
            catch (Exception ex)
            {
                MelonLogger.Error("Failed to load visual_descriptions.json: " + ex.Message);
            }
        }

        /// <summary>
        /// Mirrors SaveSpeakerNames for the visual descriptions table, including the comma rule and
        /// keeping the dirty flag on failure.
        /// </summary>
        private static void SaveVisualDescriptions()
        {
            if (_vdDirty == false)
                return;
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("{");
                int idx = 0;
                foreach (var kvp in _visualDescriptions)
                {
                    idx++;
                    string comma = idx < _visualDescriptions.Count ? "," : "";
                    sb.AppendLine("  \"" + kvp.Key + "\": \"" + kvp.Value + "\"" + comma);
                }
                sb.AppendLine("}");
                System.IO.File.WriteAllText(_vdJsonPath, sb.ToString());
                _vdDirty = false;
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("Failed to save visual_descriptions.json: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the current dialogue ID with an empty description so it can be filled in later in
        /// the file; an existing entry, even an empty one, is left unchanged, and the save happens
        /// at once rather than at shutdown. Without a dialogue ID it only speaks a notice.
        /// </summary>
        public static void MarkCurrentDialogueForDescription()
        {
            if (CurrentDialogueID < 0)
            {
                ScreenReader.Say(Loc.Get("no_dialogue_id"), false);
                return;
            }
            string key = CurrentDialogueID.ToString();
            if (_visualDescriptions.ContainsKey(key))
            {
                ScreenReader.Say("ID " + key + " " + Loc.Get("vd_already_exists"), false);
                return;
            }
            _visualDescriptions[key] = "";
            _vdDirty = true;
            SaveVisualDescriptions();
            ScreenReader.Say("ID " + key + " " + Loc.Get("vd_added"), false);
        }

        /// <summary>
        /// Does nothing; all dialogue speech is triggered by the Harmony postfix through
        /// OnDialogueContent.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Rereads both files, replacing the in-memory tables, so edits made to the files while the
        /// game runs take effect.
        /// </summary>
        public static void ReloadConfig()
        {
            LoadSpeakerNames();
            LoadVisualDescriptions();
            MelonLogger.Msg("Character names and visual descriptions reloaded from JSON");
        }

        /// <summary>
        /// Rebuilds the line from the stored raw values rather than the cached clean ones, so names
        /// changed through ReloadConfig apply; it never interrupts and leaves out any visual
        /// description prefix.
        /// </summary>
        public void RepeatLastDialogue()
        {
            if (string.IsNullOrEmpty(_lastRawContent))
                return;
            var speaker = ResolveSpeakerName(_lastRawSpeaker);
            var content = StripMarkup(_lastRawContent);
            string text;
            if (string.IsNullOrEmpty(speaker))
                text = content;
            else
                text = speaker + ": " + content;
            ScreenReader.Say(text, false);
        }

        /// <summary>
        /// Saves both tables; each save is a no-op when its dirty flag is clear.
        /// </summary>
        public static void OnShutdown()
        {
            SaveSpeakerNames();
            SaveVisualDescriptions();
        }

        /// <summary>
        /// Entry point for every shown dialogue string together with the speaker sprite name; it
        /// returns at once until a DialogueHandler instance exists.
        /// </summary>
        public static void OnDialogueContent(string speakerName, string content)
        {
            if (_instance == null)
                return;

            // Skip empty or reset calls
            if (string.IsNullOrEmpty(content) || content == "hide")
                return;

            // Strip markup tags for readability
            var cleanContent = StripMarkup(content);

            if (string.IsNullOrEmpty(cleanContent))
                return;

            // Store raw data for repeat (before early return so repeat works during duplicate suppression)
            _instance._lastRawSpeaker = speakerName;
            _instance._lastRawContent = content;

            // Resolving may add an unknown sprite id to the names file as a side effect, even when
            // the line is then dropped as a duplicate.
            var displayName = ResolveSpeakerName(speakerName);

            // Deduplicate pure duplicates (same speaker, same text, same frame)
            if (cleanContent == _instance._lastContent &&
                displayName == _instance._lastSpeaker &&
                UnityEngine.Time.frameCount == _instance._lastFrame)
                return;

            // Only lines that pass the same-frame check update the cache, so identical text from
            // the same speaker on a later frame is spoken again.
            _instance._lastContent = cleanContent;
            _instance._lastSpeaker = displayName;
            _instance._lastFrame = UnityEngine.Time.frameCount;

            // A non-empty description for the current dialogue ID is prepended with "。" as
            // separator: description "Rain falls", speaker "Guard" and text "Halt" give "Rain
            // falls。Guard: Halt". The prefix is added to every line spoken while that ID is
            // current.
            string vdPrefix = "";
            if (CurrentDialogueID >= 0 && _visualDescriptions != null)
            {
                string idKey = CurrentDialogueID.ToString();
                if (_visualDescriptions.TryGetValue(idKey, out string vdText) && !string.IsNullOrEmpty(vdText))
                    vdPrefix = vdText + "。";
            }

            string announce;
            if (string.IsNullOrEmpty(displayName))
                announce = vdPrefix + cleanContent;
            else
                announce = vdPrefix + displayName + ": " + cleanContent;

            DebugLogger.Log(LogCategory.Handler, "Dialogue", "[" + displayName + "] " + cleanContent);

            // Interrupt only if the player gave input recently
            bool interrupt = Main.WasRecentInput(3);
            // When there was no recent input the line is queued behind current speech instead of
            // cutting it off.
            ScreenReader.Say(announce, interrupt);
        }

        /// <summary>
        /// Returns null for a missing sprite id, so callers speak the text with no "name: " prefix.
        /// A mapped non-empty name wins; an id seen for the first time is stored with an empty name
        /// and saved at once, so the file collects ids to fill in. Otherwise the id itself is
        /// returned minus a leading "name_": "name_guard" becomes "guard".
        /// </summary>
        internal static string ResolveSpeakerName(string spriteId)
        {
            if (string.IsNullOrEmpty(spriteId))
                return null;

            // Look up name in JSON dictionary
            if (_speakerNames.TryGetValue(spriteId, out var name) && !string.IsNullOrEmpty(name))
                return name;

            // Unknown speaker -- log and add to dictionary for future reference
            if (_speakerNames.ContainsKey(spriteId) == false)
            {
                _speakerNames[spriteId] = "";
                _jsonDirty = true;
                SaveSpeakerNames();
                DebugLogger.Log(LogCategory.Game, "Dialogue", "New speaker added to JSON: " + spriteId);
            }

            // Strip name_ prefix as last resort
            if (spriteId.StartsWith("name_"))
                return spriteId.Substring(5);

            return spriteId;
        }

        /// <summary>
        /// Worked case: the text &lt;b&gt;Hi&lt;/b&gt; followed by a literal backslash-n becomes
        /// &lt;b&gt;Hi&lt;/b&gt; plus a newline, then Hi plus a newline once tags are removed, then
        /// "Hi" after Trim.
        /// </summary>
        private static string StripMarkup(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            // Replace literal \n (two chars) with actual newline
            text = text.Replace("\\n", "\n");
            // Remove all markup tags, keeping their inner text
            text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>", "");
            return text.Trim();
        }
    }

    /// <summary>
    /// Runs before the dialogue coroutine starts, so CurrentDialogueID is already set when that
    /// dialogue's first content is spoken; Harmony binds p_dialogueID by name, so it must match the
    /// patched method's parameter name.
    /// </summary>
    [HarmonyPatch(typeof(GYAlpha.UI.PanelDialogue), "HandleDialogueCoroutine")]
    public static class DialogueIDCapturePatch
    {
        public static void Prefix(int p_dialogueID)
        {
            DialogueHandler.CurrentDialogueID = p_dialogueID;
        }
    }

    [HarmonyPatch(typeof(GYAlpha.UI.PanelDialogueContentInPanelDialogue), "ShowDialogueContent")]
    public static class DialogueContentPatch
    {
        public static void Postfix(PanelDialogueContentInPanelDialogue __instance, string p_content)
        {
            // A missing speaker image becomes "", which ResolveSpeakerName turns into no speaker.
            DialogueHandler.OnDialogueContent(__instance.imageName?.name ?? "", p_content);
        }
    }

    /// <summary>
    /// Speaks an option whenever it gains selection, interrupting current speech, and adds an
    /// "investigated" suffix when the player data marks that option's script as finished.
    /// </summary>
    [HarmonyPatch(typeof(OptionInPanelOptionListEntity), "OnSelect")]
    public static class OptionSelectPatch
    {
        // Set by OptionListShowPatch when an option list is shown; the next
        // selected option is then prefixed with an "options available" notice.
        internal static bool PendingOptionsAnnounce;

        public static void Postfix(OptionInPanelOptionListEntity __instance)
        {
            if (__instance.textOption == null || string.IsNullOrEmpty(__instance.textOption.text))
                return;

            var announce = __instance.textOption.text;
            // The scene is searched on every selection; with no UIController the option is spoken
            // without the investigated check.
            var uiController = UnityEngine.Object.FindObjectOfType<UIController>();
            if (uiController != null)
            {
                var optionDict = uiController.gameController.playerDataController.interactiveScriptOptionDataDict;
                if (optionDict != null && optionDict.TryGetValue(__instance.optionDefineID, out var optionData) &&
                    optionData.boolFinished == true)
                {
                    announce = announce + " (" + Loc.Get("investigated") + ")";
                }
            }

            // Consuming the flag here means only the first selection after a list appears gets the
            // localized notice, a comma, and then the option text.
            if (PendingOptionsAnnounce)
            {
                PendingOptionsAnnounce = false;
                announce = Loc.Get("options_available") + ", " + announce;
            }

            ScreenReader.Say(announce, true);
        }
    }

    [HarmonyPatch(typeof(PanelOptionList), "ShowInteractiveScriptOptionList")]
    public static class OptionListShowPatch
    {
        /// <summary>
        /// The notice is armed only when the list panel is active after the call, so a list that
        /// stays hidden does not leave the flag set.
        /// </summary>
        public static void Postfix(PanelOptionList __instance)
        {
            if (__instance.gameObject.activeSelf == false)
                return;
            OptionSelectPatch.PendingOptionsAnnounce = true;
        }
    }

    // --------------------------------------------------------
    // DialoguePictureDumper -- dumps dialogue picture textures
    // from Unity Resources to Mods/dialogue_pictures/ on demand
    // and writes prefab inspection info.
    // Runs once per session (_dumped flag).
    // --------------------------------------------------------
    public static class DialoguePictureDumper
    {
        /// <summary>
        /// A relative path, so it is resolved against the process working directory.
        /// </summary>
        private static readonly string _outputDir = System.IO.Path.Combine("Mods", "dialogue_pictures");
        private static bool _dumped = false;
        /// <summary>
        /// Reset at the start of each dump; counts saved textures that are 2048 pixels or more on a
        /// side.
        /// </summary>
        private static int _largeTexCount = 0;

        /// <summary>
        /// Both phases load everything under the Resources path UI/DialoguePicture: textures are
        /// saved as PNGs, prefabs are only described into prefab_info.txt. _dumped is set only
        /// after both phases succeed, so a failed dump can be run again.
        /// </summary>
        public static void Dump()
        {
            if (_dumped)
            {
                ScreenReader.Say("Dialogue pictures already dumped", interrupt: false);
                return;
            }

            try
            {
                System.IO.Directory.CreateDirectory(_outputDir);
                int saved = 0;
                _largeTexCount = 0;
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("# DialoguePicture Prefab Info");
                sb.AppendLine();

                // Phase 1: Dump Texture assets (file names are perfect)
                var textures = Resources.LoadAll<Texture>("UI/DialoguePicture");
                MelonLogger.Msg($"[DPDumper] Phase 1: {textures.Length} Texture assets");
                foreach (var tex in textures)
                    saved += SaveTexture(tex, tex.name, _outputDir);

                // Phase 2: Prefab inspection — log components, children, text
                var prefabs = Resources.LoadAll<GameObject>("UI/DialoguePicture");
                MelonLogger.Msg($"[DPDumper] Phase 2: {prefabs.Length} GameObject prefabs (inspect only)");
                foreach (var prefab in prefabs)
                    InspectPrefab(prefab, sb);
                System.IO.File.WriteAllText(System.IO.Path.Combine(_outputDir, "prefab_info.txt"), sb.ToString(), System.Text.Encoding.UTF8);

                _dumped = true;
                string msg = $"Prefab inspection done: {prefabs.Length} prefabs, see prefab_info.txt and log";
                MelonLogger.Msg("[DPDumper] " + msg);
                ScreenReader.Say(msg, interrupt: false);
            }
            catch (Exception ex)
            {
                MelonLogger.Error($"[DPDumper] Dump failed: {ex}");
                ScreenReader.Say("Dialogue picture dump failed, check log", interrupt: false);
            }
        }

        /// <summary>
        /// Appends one section per prefab: root components, the child tree, then every Text and
        /// TextMeshProUGUI string, including those on inactive children because of the true
        /// argument; each line is also echoed to the log.
        /// </summary>
        private static void InspectPrefab(GameObject prefab, System.Text.StringBuilder sb)
        {
            if (prefab == null) return;
            sb.AppendLine($"## {prefab.name}");
            MelonLogger.Msg($"[DPDumper] === Prefab: {prefab.name} ===");

            // Components on root
            var comps = prefab.GetComponents<Component>();
            foreach (var c in comps)
            {
                // Null entries are skipped so GetType is never called on them.
                if (c == null) continue;
                sb.AppendLine($"  Component: {c.GetType().Name}");
                MelonLogger.Msg($"[DPDumper]   Component: {c.GetType().Name}");
            }

            // Children hierarchy
            InspectChildren(prefab.transform, sb, "  ");

            // Unity text components
            foreach (var uiText in prefab.GetComponentsInChildren<Text>(true))
            {
                sb.AppendLine($"  TEXT: \"{uiText.text}\" (on {uiText.gameObject.name})");
                MelonLogger.Msg($"[DPDumper]   TEXT on '{uiText.gameObject.name}': \"{uiText.text}\"");
            }
            foreach (var tmp in prefab.GetComponentsInChildren<TextMeshProUGUI>(true))
            {
                sb.AppendLine($"  TMP: \"{tmp.text}\" (on {tmp.gameObject.name})");
                MelonLogger.Msg($"[DPDumper]   TMP on '{tmp.gameObject.name}': \"{tmp.text}\"");
            }

            sb.AppendLine();
        }

        /// <summary>
        /// Depth-first walk where each level adds two spaces, so a grandchild line reads like "
        /// &gt; Name: [Image]"; Transform is omitted because every child has one.
        /// </summary>
        private static void InspectChildren(Transform parent, System.Text.StringBuilder sb, string indent)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                var child = parent.GetChild(i);
                var comps = child.GetComponents<Component>();
                var sbLine = new System.Text.StringBuilder();
                sbLine.Append($"{indent}> {child.name}:");
                foreach (var c in comps)
                {
                    if (c == null || c is Transform) continue;
                    sbLine.Append($" [{c.GetType().Name}]");
                }
                sb.AppendLine(sbLine.ToString());
                MelonLogger.Msg($"[DPDumper] {sbLine}");

                if (child.childCount > 0)
                    InspectChildren(child, sb, indent + "  ");
            }
        }

        /// <summary>
        /// Returns 1 when a PNG was written and 0 otherwise, so Dump can add up results; an
        /// existing file is never overwritten, which also skips a second texture with the same
        /// sanitized name.
        /// </summary>
        private static int SaveTexture(Texture tex, string name, string dir)
        {
            if (tex == null || string.IsNullOrEmpty(name)) return 0;
            string fileName = SanitizeFileName(name) + ".png";
            string fullPath = System.IO.Path.Combine(dir, fileName);
            if (System.IO.File.Exists(fullPath)) return 0;

            // Skip extremely oversized textures that cause GPU/GC crashes
            if (tex.width > 4096 || tex.height > 4096)
            {
                MelonLogger.Warning($"[DPDumper] Skipping oversized: {name} ({tex.width}x{tex.height})");
                return 0;
            }

            try
            {
                byte[] pngData = TextureToPng(tex);
                if (pngData != null && pngData.Length > 0)
                {
                    // GC.Collect on large ones to prevent descriptor pool exhaustion
                    System.IO.File.WriteAllBytes(fullPath, pngData);
                    MelonLogger.Msg($"[DPDumper] Saved: {name} ({tex.width}x{tex.height})");
                    if (tex.width >= 2048 || tex.height >= 2048)
                    {
                        _largeTexCount++;
                        // Large textures are counted 1, 2, 3 and so on, so collection runs after
                        // the 3rd, 6th, 9th.
                        if (_largeTexCount % 3 == 0)
                        {
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();
                        }
                    }
                    return 1;
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning($"[DPDumper] Failed: {name} - {ex.Message}");
            }
            return 0;
        }

        /// <summary>
        /// Saves one texture under the prefab's name, taking the first source found in the order
        /// RawImage, SpriteRenderer, Image; returns 0 when none has a texture or the file already
        /// exists.
        /// </summary>
        private static int SavePrefabTextures(GameObject prefab, string dir)
        {
            if (prefab == null) return 0;
            string name = prefab.name;
            string checkName = System.IO.Path.Combine(dir, SanitizeFileName(name) + ".png");
            if (System.IO.File.Exists(checkName)) return 0;

            // No deep copy — go straight to texture fetch from the live prefab
            try
            {
                var raw = prefab.GetComponentInChildren<RawImage>(true);
                if (raw != null && raw.texture != null)
                    return SaveTexture(raw.texture, name, dir);

                var sr = prefab.GetComponentInChildren<SpriteRenderer>(true);
                if (sr != null && sr.sprite != null && sr.sprite.texture != null)
                    return SaveTexture(sr.sprite.texture, name, dir);

                var img = prefab.GetComponentInChildren<Image>(true);
                if (img != null && img.mainTexture != null)
                    return SaveTexture(img.mainTexture, name, dir);
            }
            catch (Exception ex)
            {
                MelonLogger.Warning($"[DPDumper] Failed prefab: {name} - {ex.Message}");
            }
            return 0;
        }

        /// <summary>
        /// Copies the texture through a temporary ARGB32 render texture because ReadPixels reads
        /// from the active render target, which also works for textures whose pixels the CPU cannot
        /// read directly. The previous active target is restored before release.
        /// </summary>
        private static byte[] TextureToPng(Texture tex)
        {
            RenderTexture rt = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(tex, rt);

            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = rt;

            Texture2D readable = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
            readable.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
            readable.Apply();

            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);

            byte[] png = readable.EncodeToPNG();
            UnityEngine.Object.Destroy(readable);
            return png;
        }

        /// <summary>
        /// Replaces each character the platform forbids in file names with '_', so "a/b" becomes
        /// "a_b".
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }
    }

    /// <summary>
    /// Polled each frame; speaks a start or end notice once per transition into or out of
    /// GameState.EventChain.
    /// </summary>
    public class EventChainHandler
    {
        /// <summary>
        /// Holds the last seen state so further frames in the same state stay silent.
        /// </summary>
        private bool _wasInEventChain;

        public void Update()
        {
            if (AccessStateManager.CurrentState != GameState.EventChain)
            {
                if (_wasInEventChain)
                    OnEventChainLeft();
                return;
            }

            if (!_wasInEventChain)
                OnEventChainEntered();
        }

        private void OnEventChainEntered()
        {
            _wasInEventChain = true;
            ScreenReader.Say(Loc.Get("eventchain_started"), false);
            DebugLogger.LogState("EventChain entered");
        }

        private void OnEventChainLeft()
        {
            _wasInEventChain = false;
            ScreenReader.Say(Loc.Get("eventchain_ended"), false);
            DebugLogger.LogState("EventChain left");
        }
    }

    [HarmonyPatch(typeof(PanelEventChain), "ShowEventChain")]
    public static class EventChainShowPatch
    {
        public static void Postfix(PanelEventChain __instance)
        {
            // Publishes the panel instance through AccessStateManager.ActiveEventChainPanel after
            // ShowEventChain runs.
            AccessStateManager.ActiveEventChainPanel = __instance;
            DebugLogger.Log(LogCategory.Handler, "EventChain", "Panel captured via ShowEventChain patch");
        }
    }

    [HarmonyPatch(typeof(PanelEventChain), "FinishDeductionCorrectly")]
    public static class EventChainCorrectPatch
    {
        /// <summary>
        /// A prefix, so the verdict is spoken before the game's own handling of the correct
        /// deduction runs.
        /// </summary>
        public static void Prefix()
        {
            ScreenReader.Say(Loc.Get("eventchain_correct"), false);
            DebugLogger.Log(LogCategory.Handler, "EventChain", "Deduction correct");
        }
    }

    [HarmonyPatch(typeof(PanelEventChain), "FinishDeductionIncorrectly")]
    public static class EventChainIncorrectPatch
    {
        /// <summary>
        /// A prefix, so the verdict is spoken before the game's own handling of the wrong deduction
        /// runs.
        /// </summary>
        public static void Prefix()
        {
            ScreenReader.Say(Loc.Get("eventchain_wrong"), false);
            DebugLogger.Log(LogCategory.Handler, "EventChain", "Deduction incorrect");
        }
    }

    [HarmonyPatch(typeof(PanelEventChain_Joycon), "GoToTop")]
    public static class GoToTopPatch
    {
        /// <summary>
        /// After the cursor moves to chain slot _tar, speaks either an empty-slot notice for define
        /// ID -1 or the event's archive entry; _tar indexes eventInChainEntityList directly.
        /// </summary>
        public static void Postfix(PanelEventChain_Joycon __instance, int _tar)
        {
            var entity = __instance.panelEventChain._eventChainEntity.eventInChainEntityList[_tar];
            if (entity.intEventDefineID == -1)
            {
                ScreenReader.Say(Loc.Get("eventchain_empty_slot"), interrupt: true);
                DebugLogger.Log(LogCategory.Handler, "EventChain", string.Format("Empty chain slot {0}", _tar));
                return;
            }
            EventChainAnnouncer.AnnounceEvent(entity.intEventDefineID, string.Format("Chain slot {0}", _tar));
        }
    }

    [HarmonyPatch]
    public static class GoToUnderPatch
    {
        /// <summary>
        /// Locates GoToUnder by name at patch time instead of through the attribute.
        /// </summary>
        public static MethodBase TargetMethod()
            => AccessTools.Method(typeof(PanelEventChain_Joycon), "GoToUnder");

        /// <summary>
        /// Announces the event at index _tar of the lower event list; unlike GoToTopPatch there is
        /// no empty-slot check.
        /// </summary>
        public static void Postfix(PanelEventChain_Joycon __instance, int _tar)
        {
            EventChainAnnouncer.AnnounceEvent(
                __instance.panelEventChain._eventEntityList[_tar].intEventDefineID,
                string.Format("Event list {0}", _tar));
        }
    }

    internal static class EventChainAnnouncer
    {
        internal static bool SuppressNextEventTips;

        /// <summary>
        /// Speaks the archive entry as "name, text", or the name alone when the text is empty; an
        /// ID missing from archiveDefineDict is silent.
        /// </summary>
        internal static void AnnounceEvent(int eventDefineID, string debugContext)
        {
            // Set before the lookup, so the next ShowEventTips announcement is skipped whether or
            // not this ID was found.
            SuppressNextEventTips = true;
            if (GameDefineController.archiveDefineDict.TryGetValue(eventDefineID, out var arc))
            {
                var name = arc.name ?? "";
                var text = arc.text ?? "";
                var announce = string.IsNullOrEmpty(text) ? name : name + ", " + text;
                ScreenReader.Say(announce, interrupt: true);
                DebugLogger.Log(LogCategory.Handler, "EventChain", debugContext + ": " + name);
            }
        }
    }

    [HarmonyPatch(typeof(PanelEventChain_Joycon), "ChangeTopEventInEntity")]
    public static class ChainNavigateAllSlotsPatch
    {
        // Replace the original with ChangeTopEventInEntityInChoosing.
        public static bool Prefix(PanelEventChain_Joycon __instance, bool next)
        {
            __instance.ChangeTopEventInEntityInChoosing(next);
            // Returning false from a Harmony prefix skips the original, so only the choosing
            // variant runs for both directions.
            return false;
        }
    }

    [HarmonyPatch(typeof(PanelEventChain_Joycon), "OnKeyEnterDown")]
    public static class KeyEnterPatch
    {
        /// <summary>
        /// Shared by one call's prefix and postfix; each key press overwrites it.
        /// </summary>
        private static bool _wasNormalMode;

        public static void Prefix(PanelEventChain_Joycon __instance)
        {
            _wasNormalMode = __instance.isNormalMode;
        }

        /// <summary>
        /// Leaving normal mode is spoken as selected, returning to it as placed, and an unchanged
        /// mode says nothing.
        /// </summary>
        public static void Postfix(PanelEventChain_Joycon __instance)
        {
            if (_wasNormalMode && !__instance.isNormalMode)
            {
                ScreenReader.Say(Loc.Get("eventchain_selected"), interrupt: true);
                return;
            }
            if (!_wasNormalMode && __instance.isNormalMode)
            {
                ScreenReader.Say(Loc.Get("eventchain_placed"), interrupt: true);
            }
        }
    }

    [HarmonyPatch(typeof(PanelEventChain_Joycon), "OnKeyDeleteDown")]
    public static class KeyDeletePatch
    {
        private static bool _wasNormalMode;

        public static void Prefix(PanelEventChain_Joycon __instance)
        {
            _wasNormalMode = __instance.isNormalMode;
        }

        public static void Postfix(PanelEventChain_Joycon __instance)
        {
            // Only a switch back into normal mode is spoken, as cancelled; a delete while already
            // in normal mode is silent.
            if (!_wasNormalMode && __instance.isNormalMode)
                ScreenReader.Say(Loc.Get("eventchain_cancelled"), interrupt: true);
        }
    }

    // Announces the event chain title after UpdateEventChainAfterIndexSet,
    // interrupting any current speech.
    [HarmonyPatch]
    public static class EventChainTitlePatch
    {
        public static MethodBase TargetMethod()
            => AccessTools.Method(typeof(PanelEventChain), "UpdateEventChainAfterIndexSet");

        public static void Postfix(PanelEventChain __instance)
        {
            // Nothing is spoken when there is no title component or the title text is empty.
            if (__instance.textEventChainTitle == null) return;
            var title = __instance.textEventChainTitle.text;
            if (string.IsNullOrEmpty(title)) return;
            ScreenReader.Say(title, interrupt: true);
            DebugLogger.Log(LogCategory.Handler, "EventChain", "Title: " + title);
        }
    }

    // Announces the event name and description shown in the event tips,
    // unless EventChainAnnouncer has just announced the event itself.
    [HarmonyPatch]
    public static class EventTipsPatch
    {
        public static MethodBase TargetMethod()
            => AccessTools.Method(typeof(PanelEventChain), "ShowEventTips");

        public static void Postfix(PanelEventChain __instance)
        {
            // One-shot: clearing the flag here means only the first tips display after an
            // AnnounceEvent call is skipped.
            if (EventChainAnnouncer.SuppressNextEventTips)
            {
                EventChainAnnouncer.SuppressNextEventTips = false;
                return;
            }
            var name = __instance.textEventTipsName != null ? __instance.textEventTipsName.text : "";
            if (string.IsNullOrEmpty(name)) return;
            var desc = __instance.textEventTipsDescription != null ? __instance.textEventTipsDescription.text : "";
            // Spoken as "name, description", or the name alone when there is no description.
            var announce = string.IsNullOrEmpty(desc) ? name : name + ", " + desc;
            ScreenReader.Say(announce, interrupt: true);
            DebugLogger.Log(LogCategory.Handler, "EventChain", "Event: " + name);
        }
    }
}

/*
 * Entry point of the mod under MelonLoader. At startup it applies the pointer-focus patch, starts
 * the screen reader, localization and mod config, builds the handlers and announces that the mod
 * has loaded. Each frame it records the latest input frame, stops speech on Enter or click during
 * dialogue, runs the shared per-frame checks and then global hotkeys; a handled hotkey skips every
 * handler update for that frame. On each scene load it syncs the game's language with the one the
 * mod saved, pushes it to LeanLocalization and lets Loc switch to the game setting. On quit it
 * shuts down the dialogue handler and the screen reader.
 */
using System;
using GYAlpha;
using HarmonyLib;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(MohismAccessibility.Main), "MohismAccessibility", "1.0.0", "ModAuthor", null)]
[assembly: MelonGame("盛趣游戏", "墨影侠踪")]

namespace MohismAccessibility
{
    public class Main : MelonMod
    {
        // Debug mode - set to true to enable debug logging
        public static bool DebugMode = true;

        // Frame counter for input detection (used by ButtonTextOnEnterPatch, CaseCardOnEnterPatch)
        internal static int LastInputFrame { get; private set; } = -1;

        // Handlers
        private MainMenuHandler _mainMenuHandler;
        private SettingsHandler _settingsHandler;
        private DialogueHandler _dialogueHandler;
        private SceneHandler _sceneHandler;
        private BattleHandler _battleHandler;
        private BrainstormingHandler _brainstormingHandler;
        private EventChainHandler _eventChainHandler;

        /// <summary>
        /// Check if there was recent user input (within the last N frames).
        /// Used by patches to determine if focus changes are user-triggered.
        /// </summary>
        internal static bool WasRecentInput(int frameTolerance = 3)
        {
            // Example: LastInputFrame 100 and frameCount 103 gives 3 <= 3, true; at frame 104 it
            // is false. While LastInputFrame is still -1, frames 0 to 2 also count as recent.
            return Time.frameCount - LastInputFrame <= frameTolerance;
        }

        public override void OnInitializeMelon()
        {
            // Patched before anything else is set up; the rest of the order matters too, since
            // ScreenReader and Loc must be ready for the Say and Get calls below.
            PointerFocusPatch.Apply(HarmonyInstance);
            ScreenReader.Initialize();
            Loc.Initialize();
            ModConfig.Initialize();

            _mainMenuHandler = new MainMenuHandler();
            _settingsHandler = new SettingsHandler();
            _dialogueHandler = new DialogueHandler();
            _sceneHandler = new SceneHandler();
            _battleHandler = new BattleHandler();
            _brainstormingHandler = new BrainstormingHandler();
            _eventChainHandler = new EventChainHandler();

            // Not interrupting, so the announcement queues behind any current speech.
            ScreenReader.Say(Loc.Get("mod_loaded"), interrupt: false);
        }

        public override void OnUpdate()
        {
            // Track user input for ButtonText/CaseCard patches (pointer focus prevention)
            if (Input.anyKeyDown || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                LastInputFrame = Time.frameCount;

            // Speech interruption: pressing Enter or clicking stops current speech
            if (AccessStateManager.CurrentState == GameState.Dialogue)
            {
                // Runs before hotkey processing on every frame, so Enter or a left click in
                // dialogue stops speech even when a hotkey then takes the frame.
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetMouseButtonDown(0))
                {
                    ScreenReader.Stop();
                }
            }

            // Suppression, language change and state are all updated before hotkeys, so handlers
            // and hotkeys see this frame's state.
            PointerFocusPatch.UpdateSuppression();
            Loc.CheckLanguageChanged();
            AccessStateManager.Update();

            // Hotkeys: F1 help, F12 debug, ` speech, F5 reload, R repeat, Ctrl+PageUp/PageDown history, Ctrl stop
            if (ProcessHotkeys())
                return;

            // Reached only when ProcessHotkeys returned false.
            UpdateHandlers();
        }

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            MelonLogger.Msg("Scene loaded: " + sceneName);
            DebugLogger.LogState("Scene changed to: " + sceneName);
            AccessStateManager.OnSceneChanged(sceneName);

            // Log case definitions when entering Game scene
            if (sceneName == "Game")
            {
                try
                {
                    // Lists each case definition in the log; any exception while reading them is
                    // swallowed so the rest of scene handling still runs.
                    foreach (var kvp in GameDefineController.caseDefineDict)
                    {
                        MelonLogger.Msg($"[CaseDefine] ID={kvp.Key} name='{kvp.Value.name}' chapters={kvp.Value.chapterList.Count}");
                    }
                }
                catch { }
            }

            // Sync game language with the language persisted by the mod
            var savedLang = Tools.settingsLanguage;
            // The language saved by the mod wins: with the game at "SimplifiedChinese" and
            // "English" saved, Tools is set to "English".
            var persisted = Loc.GetPersistedLanguage();
            if (persisted != null && savedLang != persisted)
            {
                DebugLogger.Log(LogCategory.State, "Loc", "Tools.settingsLanguage=" + savedLang + " differs from persisted=" + persisted + ", syncing");
                savedLang = persisted;
                Tools.settingsLanguage = persisted;
            }

            // LeanLocalization is refreshed only when a language name is known, and a failure
            // there is just logged.
            if (!string.IsNullOrEmpty(savedLang))
            {
                try { Lean.Localization.LeanLocalization.SetCurrentLanguageAll(savedLang); }
                catch (Exception ex) { DebugLogger.Log(LogCategory.State, "Loc", "LeanLocalization refresh failed: " + ex.Message); }
            }

            // Now use actual game settings
            Loc.MarkGameInitialized();
        }

        public override void OnApplicationQuit()
        {
            // The dialogue handler is shut down before the screen reader.
            DialogueHandler.OnShutdown();
            ScreenReader.Shutdown();
        }

        /// <summary>
        /// Process global hotkeys before handler updates.
        /// Returns true if a hotkey was handled (skip handler update).
        /// </summary>
        private bool ProcessHotkeys()
        {
            bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            bool pageUp = Input.GetKeyDown(KeyCode.PageUp);
            bool pageDown = Input.GetKeyDown(KeyCode.PageDown);
            // ctrl means held this frame; ctrlDown means pressed this frame, which is what stops
            // speech.
            bool ctrlDown = Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl);

            // Ctrl+PageUp - history back
            if (ctrl && pageUp)
            {
                // History keys return at once, so nothing else, including the history reset below,
                // runs on that frame.
                ScreenReader.HistoryBack();
                return true;
            }

            // Ctrl+PageDown - history forward
            if (ctrl && pageDown)
            {
                ScreenReader.HistoryForward();
                return true;
            }

            // Ctrl press - stop speech
            if (ctrlDown && !pageUp && !pageDown)
            {
                // Does not return, so a Ctrl press also lets later hotkeys and the handler update
                // run.
                ScreenReader.Stop();
            }

            // Any other key resets history browsing
            if (Input.anyKeyDown && !ctrlDown && !pageUp && !pageDown)
            {
                // Any key other than Ctrl and the paging keys ends history browsing, including the
                // hotkeys checked below.
                ScreenReader.ResetHistoryBrowsing();
            }

            // F12 - debug mode
            if (Input.GetKeyDown(KeyCode.F12))
            {
                // Flips the shared static flag read by the debug logging.
                DebugMode = !DebugMode;
                ScreenReader.Say(Loc.Get(DebugMode ? "debug_on" : "debug_off"), interrupt: false);
                return true;
            }

            // Speech toggle on ` (backquote)
            if (Input.GetKeyDown(KeyCode.BackQuote))
            {
                // When speech has just been turned off, the message goes through ForceSay instead
                // of Say.
                ModConfig.ToggleSpeech();
                var msg = Loc.Get(ModConfig.SpeechEnabled ? "speech_on" : "speech_off");
                if (!ModConfig.SpeechEnabled)
                    ScreenReader.ForceSay(msg, interrupt: true);
                else
                    ScreenReader.Say(msg, interrupt: true);
                return true;
            }

            // F6 - launch speech config
            if (Input.GetKeyDown(KeyCode.F6))
            {
                DebugLogger.LogInput("F6", "Launch speech config");
                ModConfig.LaunchSpeechConfigAndQuit();
                return true;
            }

            // Shift+C - copy last speech
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // Returns true even when nothing has been spoken yet, so Shift+C is always consumed.
            if (shift && Input.GetKeyDown(KeyCode.C))
            {
                var last = ScreenReader.LastSpokenText;
                if (!string.IsNullOrEmpty(last))
                {
                    GUIUtility.systemCopyBuffer = last;
                    ScreenReader.Say(Loc.Get("copied"), interrupt: true);
                }
                return true;
            }

            // Shift+D - append last speech to clipboard
            if (shift && Input.GetKeyDown(KeyCode.D))
            {
                var last = ScreenReader.LastSpokenText;
                if (!string.IsNullOrEmpty(last))
                {
                    var existing = GUIUtility.systemCopyBuffer ?? "";
                    // Example: an empty clipboard becomes just the last text; a clipboard holding
                    // "A" becomes "A", a newline and the last text.
                    GUIUtility.systemCopyBuffer = string.IsNullOrEmpty(existing) ? last : existing + "\n" + last;
                    ScreenReader.Say(Loc.Get("appended"), interrupt: true);
                }
                return true;
            }

            // F1 - Help
            if (Input.GetKeyDown(KeyCode.F1))
            {
                DebugLogger.LogInput("F1", "Help");
                ScreenReader.Say(Loc.Get("help"), interrupt: false);
                return true;
            }

            // F8 - mark dialogue for visual description (Game only)
            if (Input.GetKeyDown(KeyCode.F8) && AccessStateManager.CurrentScene == "Game")
            {
                // F8, F9 and F10 act only in the "Game" scene; elsewhere the key falls through to
                // the later checks and the handlers.
                DebugLogger.LogInput("F8", "Mark dialogue for visual description");
                DialogueHandler.MarkCurrentDialogueForDescription();
                return true;
            }

            // F9 - dump script (Game only)
            if (Input.GetKeyDown(KeyCode.F9) && AccessStateManager.CurrentScene == "Game")
            {
                DebugLogger.LogInput("F9", "Dump script");
                ScriptDumper.Dump();
                return true;
            }

            // F10 - dump dialogue pictures (Game only)
            if (Input.GetKeyDown(KeyCode.F10) && AccessStateManager.CurrentScene == "Game")
            {
                DebugLogger.LogInput("F10", "Dump dialogue pictures");
                DialoguePictureDumper.Dump();
                return true;
            }

            // F5 - Reload config
            if (Input.GetKeyDown(KeyCode.F5))
            {
                DebugLogger.LogInput("F5", "Reload config");
                // Same reload pair used by Loc on a language change.
                DialogueHandler.ReloadConfig();
                SceneHandler.ReloadConfig();
                ScreenReader.Say(Loc.Get("config_reloaded"), interrupt: false);
                return true;
            }

            // R - Repeat last dialogue
            if (Input.GetKeyDown(KeyCode.R))
            {
                // R is consumed only in Dialogue or SceneInvestigation; in any other state it
                // falls through so handlers can still receive it.
                if (AccessStateManager.CurrentState == GameState.Dialogue ||
                    AccessStateManager.CurrentState == GameState.SceneInvestigation)
                {
                    DebugLogger.LogInput("R", "Repeat dialogue");
                    _dialogueHandler.RepeatLastDialogue();
                    return true;
                }
            }

            // L - language toggle (MainMenu only)
            if (Input.GetKeyDown(KeyCode.L) && AccessStateManager.CurrentScene == "MainMenu")
            {
                DebugLogger.LogInput("L", "Toggle language");
                // The returned name is ignored; "lang_switched" is read afterwards, so it is
                // spoken in the new language.
                Loc.ToggleLanguage();
                ScreenReader.Say(Loc.Get("lang_switched"), interrupt: false);
                return true;
            }

            // False lets Update go on to UpdateHandlers.
            return false;
        }

        /// <summary>
        /// Update all handlers. Called after hotkeys are processed.
        /// </summary>
        private void UpdateHandlers()
        {
            // SaveLoadHandler is updated through its static method and runs first; the remaining
            // handlers run in this fixed order every frame.
            SaveLoadHandler.Update();
            _mainMenuHandler.Update();
            _settingsHandler.Update();
            _dialogueHandler.Update();
            _sceneHandler.Update();
            _battleHandler.Update();
            _brainstormingHandler.Update();
            _eventChainHandler.Update();
        }
    }
}

using System;
using System.Text;
using GYAlpha;
using GYAlpha.UI;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace MohismAccessibility
{
    /// <summary>
    /// Handles main menu navigation announcements.
    /// Announces the chapter selection panel and its difficulty dialog when they appear.
    /// Detects loading text appearance for announcement.
    /// ButtonText.OnEnter and CaseCard.OnEnter are patched via Harmony for hover announcements.
    /// </summary>
    public class MainMenuHandler
    {
        /// <summary>
        /// The controller is cached and looked up again only when null, which also covers a
        /// destroyed object under Unity's null check.
        /// </summary>
        private MainMenuController _controller;
        private bool _wasNewGamePanelActive = false;
        private bool _wasDifficultyActive = false;
        private bool _wasLoadingTextActive = false;
        private bool _controllerInitialized = false;

        public void Update()
        {
            // Does nothing outside the main menu scene, so the cached controller is kept across
            // scenes until Unity reports it destroyed.
            if (AccessStateManager.CurrentScene != "MainMenu")
                return;

            // Re-find controller if lost
            if (_controller == null)
            {
                _controller = UnityEngine.Object.FindObjectOfType<MainMenuController>();
                if (_controller == null)
                    return;
                _controllerInitialized = false;
            }

            if (!_controllerInitialized)
            {
                _controllerInitialized = true;
            }

            DetectPanelNewGame();
            DetectLoadingText();
        }

        // --- Panel NewGame: announce "chapter selection" + difficulty text when they appear ---
        private void DetectPanelNewGame()
        {
            var panel = _controller.panelNewGame;
            if (panel == null) return;

            var active = panel.gameObject.activeSelf;
            // Announces only on the inactive-to-active edge, once per opening of the panel.
            if (active && !_wasNewGamePanelActive)
            {
                ScreenReader.Say(Loc.Get("chapter_select"), interrupt: false);
            }
            _wasNewGamePanelActive = active;

            // The difficulty dialog is tracked only while the panel is active; a closed panel
            // clears it, so a dialog still showing when the panel reopens is read again.
            if (active && panel.gameObjectDialogueBoxDifficulty != null)
            {
                var diffActive = panel.gameObjectDialogueBoxDifficulty.activeSelf;
                if (diffActive && !_wasDifficultyActive)
                {
                    string diffText = FindFirstText(panel.gameObjectDialogueBoxDifficulty);
                    if (!string.IsNullOrEmpty(diffText))
                        ScreenReader.Say(diffText, interrupt: true);
                }
                _wasDifficultyActive = diffActive;
            }
            else if (!active)
            {
                _wasDifficultyActive = false;
            }
        }

        // --- Loading text appearance: collect all Text under gameObjectLoading, log other active Text ---
        private void DetectLoadingText()
        {
            if (_controller.gameObjectLoading == null) return;
            var loadingActive = _controller.gameObjectLoading.activeSelf;
            if (loadingActive && !_wasLoadingTextActive)
            {
                // Inactive children are included, and texts are joined with no separator.
                var texts = _controller.gameObjectLoading.GetComponentsInChildren<Text>(true);
                var sb = new StringBuilder();
                foreach (var t in texts)
                {
                    if (t != null && !string.IsNullOrEmpty(t.text))
                    {
                        sb.Append(t.text);
                    }
                }
                // Log extra active Text components not already captured from gameObjectLoading
                var controllerTexts = _controller.GetComponentsInChildren<Text>(true);
                foreach (var t in controllerTexts)
                {
                    if (t == null || string.IsNullOrEmpty(t.text)) continue;
                    if (!t.gameObject.activeInHierarchy) continue;
                    // Check if this text is already captured or in a known button
                    if (sb.ToString().Contains(t.text)) continue;
                    if (t.GetComponentInParent<ButtonText>() != null) continue;
                    if (t.GetComponentInParent<CaseCardInPanelNewGame>() != null) continue;
                    DebugLogger.Log(LogCategory.Handler, "MainMenu",
                        "Extra active Text during loading: '" + t.text + "' obj=" + t.gameObject.name
                        + " parent=" + t.transform.parent?.name);
                }
                // Only the loading text is spoken; the extra texts above are logged, never spoken.
                var text = sb.ToString().Trim();
                if (!string.IsNullOrEmpty(text))
                    ScreenReader.Say(text, interrupt: true);
            }
            _wasLoadingTextActive = loadingActive;
        }

        /// <summary>
        /// Find panel title Text NOT belonging to "exclude" subtree (e.g. exclude difficulty while checking title).
        /// </summary>
        private static string FindTitleExcluding(GameObject panel, GameObject exclude)
        {
            var texts = panel.GetComponentsInChildren<Text>(true);
            foreach (var t in texts)
            {
                if (string.IsNullOrEmpty(t.text)) continue;
                if (exclude != null && t.transform.IsChildOf(exclude.transform)) continue;
                if (t.GetComponentInParent<ButtonText>() != null) continue;
                if (t.GetComponentInParent<CaseCardInPanelNewGame>() != null) continue;
                return t.text;
            }
            return null;
        }

        private static string FindFirstText(GameObject go)
        {
            var texts = go.GetComponentsInChildren<Text>(true);
            foreach (var t in texts)
            {
                // Returns the first non-empty text that is not inside a ButtonText, including
                // inactive children; null if none.
                if (!string.IsNullOrEmpty(t.text) && t.GetComponentInParent<ButtonText>() == null)
                    return t.text;
            }
            return null;
        }

        // --- Static methods called by patches ---

        public static void OnButtonEnter(ButtonText buttonText)
        {
            var name = GetButtonName(buttonText);
            if (!string.IsNullOrEmpty(name))
                ScreenReader.Say(name, interrupt: true);
        }

        public static void OnCaseCardEnter(CaseCardInPanelNewGame card)
        {
            // Cards with no name text are not announced; locked cards get a localized suffix.
            if (card.textName != null && !string.IsNullOrEmpty(card.textName.text))
            {
                var name = card.textName.text;
                if (!card.boolUnlocked)
                    name += " (" + Loc.Get("locked") + ")";
                ScreenReader.Say(name, interrupt: true);
            }
        }

        private static string GetButtonName(ButtonText buttonText)
        {
            // Priority 1: Localized text from ButtonText.text
            if (buttonText.text != null && !string.IsNullOrEmpty(buttonText.text.text))
            {
                var t = buttonText.text.text;
                // These placeholder labels return null so nothing is spoken for them.
                if (t == "按钮文本" || t == "ButtonText") return null;
                return t;
            }
            // Priority 2: GameObject name (e.g. button_start_game, panel_new_game)
            var objName = buttonText.gameObject.name;
            DebugLogger.Log(LogCategory.Handler, "MainMenu", "ButtonText obj name: " + objName);
            return objName;
        }

    }

    // --- Harmony patches for pointer/mouse enter ---

    [HarmonyPatch(typeof(ButtonText), "OnEnter")]
    public static class ButtonTextOnEnterPatch
    {
        /// <summary>
        /// Runs after the game's OnEnter, so the button's text is already set when it is read.
        /// </summary>
        public static void Postfix(ButtonText __instance)
        {
            MainMenuHandler.OnButtonEnter(__instance);
        }
    }

    [HarmonyPatch(typeof(CaseCardInPanelNewGame), "OnEnter")]
    public static class CaseCardOnEnterPatch
    {
        public static void Postfix(CaseCardInPanelNewGame __instance)
        {
            MainMenuHandler.OnCaseCardEnter(__instance);
        }
    }
}

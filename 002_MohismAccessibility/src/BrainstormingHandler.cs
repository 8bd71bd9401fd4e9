/*
 * Narrates brainstorming by polling each frame while AccessStateManager reports Brainstorming.
 * Entering and leaving are detected with a flag and announced once. In between, the panel's theme
 * text and the object selected in the event system are compared with the last values seen, and
 * only changes are spoken. Both remembered values are cleared on entry and exit, so the first
 * theme and selection of each session are read.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using GYAlpha.UI;

namespace MohismAccessibility
{
    /// <summary>
    /// 脑爆会处理器
    /// </summary>
    public class BrainstormingHandler
    {
        private bool _wasInBrainstorming;
        private GameObject _lastSelectedObject;

        public void Update()
        {
            if (AccessStateManager.CurrentState != GameState.Brainstorming)
            {
                if (_wasInBrainstorming)
                {
                    OnBrainstormingLeft();
                }
                return;
            }

            if (!_wasInBrainstorming)
            {
                OnBrainstormingEntered();
            }

            CheckThemeChange();
            CheckTextOptionNavigation();
        }

        private void OnBrainstormingEntered()
        {
            _wasInBrainstorming = true;
            _lastThemeText = "";
            _lastSelectedObject = null;

            ScreenReader.Say(Loc.Get("brainstorming_started"), false);
            DebugLogger.LogState("Brainstorming entered");
        }

        private void OnBrainstormingLeft()
        {
            _wasInBrainstorming = false;
            _lastThemeText = "";
            _lastSelectedObject = null;

            ScreenReader.Say(Loc.Get("brainstorming_ended"), false);
            DebugLogger.LogState("Brainstorming left");
        }

        private void CheckThemeChange()
        {
            var panelBrainstorming = UnityEngine.Object.FindObjectOfType<PanelBrainstorming>();
            if (panelBrainstorming == null || panelBrainstorming.textTheme == null)
                return;

            string currentTheme = panelBrainstorming.textTheme.text;
            // Empty text is skipped without updating the remembered theme, so the next non-empty
            // theme is still spoken.
            if (string.IsNullOrEmpty(currentTheme) || currentTheme == _lastThemeText)
                return;

            _lastThemeText = currentTheme;
            ScreenReader.Say(currentTheme, false);
            DebugLogger.Log(LogCategory.Handler, "Brainstorming", "Theme: " + currentTheme);
        }

        private void CheckTextOptionNavigation()
        {
            if (EventSystem.current == null)
                return;

            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected == null || selected == _lastSelectedObject)
                return;

            // The object is remembered before the component check, so a selected non-option object
            // is not inspected again every frame.
            _lastSelectedObject = selected;

            var entity = selected.GetComponent<BrainstormingTextOptionEntity>();
            if (entity == null || entity.textOption == null)
                return;

            string optionText = entity.textOption.text;
            if (string.IsNullOrEmpty(optionText))
                return;
            // Option text interrupts current speech, whereas the theme is queued behind it.
            ScreenReader.Say(optionText, true);
            DebugLogger.Log(LogCategory.Handler, "Brainstorming", "Text option: " + optionText);
        }

        private string _lastThemeText = "";
    }
}

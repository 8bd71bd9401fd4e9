/*
 * Speaks the settings panel by polling the UI selection every frame while the tracked state is
 * Settings. Update clears its tracking once on entering or leaving that state and searches for the
 * panel again whenever it is missing or inactive. A newly selected control is announced with its
 * group heading, its own label and its value. While the same control stays selected, only a toggle
 * switching on or a slider moving more than half a percentage point is spoken.
 */
using GYAlpha.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MohismAccessibility
{
    public class SettingsHandler
    {
        private PanelSettings _panel;
        /// <summary>
        /// The selection seen on the previous frame; resetting it to null makes the next selected
        /// object count as new.
        /// </summary>
        private GameObject _lastSelected;
        /// <summary>
        /// Whether the previous Update ran in the Settings state, so tracking is reset once on
        /// entry and once on exit.
        /// </summary>
        private bool _wasActive;
        /// <summary>
        /// Toggle state recorded for the current selection, compared each frame to detect a switch
        /// to on.
        /// </summary>
        private bool _lastToggleOn;

        public void Update()
        {
            if (AccessStateManager.CurrentState != GameState.Settings)
            {
                if (_wasActive)
                {
                    _wasActive = false;
                    _lastSelected = null;
                    _lastSliderValue = -1f;
                }
                return;
            }

            if (!_wasActive)
            {
                _wasActive = true;
                _lastSelected = null;
                _lastSliderValue = -1f;
            }

            // Re-find panel if needed
            if (_panel == null || !_panel.gameObject.activeSelf)
                _panel = Object.FindObjectOfType<PanelSettings>();
            if (_panel == null || !_panel.gameObject.activeSelf)
                return;

            // Detect selection changes
            GameObject current = EventSystem.current?.currentSelectedGameObject;
            // With nothing selected, the tracked selection is kept, so reselecting that same
            // object later is not announced again.
            if (current == null)
                return;

            if (current != _lastSelected)
            {
                _lastSelected = current;
                // This -1 is replaced inside AnnounceSelected, whose GetValue call stores the
                // slider's current percentage, so the change check starts from the value just
                // spoken.
                _lastSliderValue = -1f;
                var toggle = current.GetComponent<Toggle>();
                _lastToggleOn = toggle != null && toggle.isOn;
                AnnounceSelected(current, true);
                // Returning skips the change checks this frame, so the value just read is not also
                // reported as a change.
                return;
            }

            // Check toggle state change
            var t = current.GetComponent<Toggle>();
            if (t != null)
            {
                // Only an off-to-on switch is spoken; turning a toggle off just updates the record
                // silently.
                if (t.isOn && !_lastToggleOn)
                {
                    ScreenReader.Say(Loc.Get("selected"), false);
                }
                _lastToggleOn = t.isOn;
            }

            // Check slider value change
            var slider = current.GetComponent<Slider>();
            if (slider != null)
            {
                float pct = GetSliderPercent(slider);
                // With a baseline of 40, a move to 40.4 is silent and keeps the baseline at 40; a
                // move to 40.6 differs by 0.6, so "41%" is spoken and 40.6 becomes the new
                // baseline.
                if (_lastSliderValue >= 0 && Mathf.Abs(pct - _lastSliderValue) > 0.5f)
                {
                    _lastSliderValue = pct;
                    ScreenReader.Say(Mathf.RoundToInt(pct) + "%", false);
                }
                else if (_lastSliderValue < 0)
                {
                    // The first reading after a reset becomes the baseline without any speech.
                    _lastSliderValue = pct;
                }
            }
        }

        /// <summary>
        /// Builds the text as group, space, label, colon, value, skipping empty parts, so "Audio",
        /// "Music" and "80%" give "Audio Music: 80%". Falls back to the object's name when all
        /// three parts are empty.
        /// </summary>
        private void AnnounceSelected(GameObject go, bool full)
        {
            string group = FindGroupLabel(go);
            string label = FindOwnLabel(go);
            string value = GetValue(go);

            string text = "";
            if (full && !string.IsNullOrEmpty(group))
                text = group;
            if (!string.IsNullOrEmpty(label))
            {
                if (text.Length > 0) text += " ";
                text += label;
            }
            if (!string.IsNullOrEmpty(value))
            {
                if (text.Length > 0) text += ": ";
                text += value;
            }
            if (string.IsNullOrEmpty(text))
                text = go.name;

            DebugLogger.Log(LogCategory.Handler, "Settings",
                "Selected: " + go.name + " -> " + text);
            ScreenReader.Say(text, true);
        }

        private string FindGroupLabel(GameObject go)
        {
            Transform p = go.transform.parent;
            // Checks at most three ancestors, the parent, grandparent and great-grandparent,
            // scanning each one's direct children in order and returning the first match.
            for (int i = 0; i < 3 && p != null; i++, p = p.parent)
            {
                foreach (Transform sibling in p)
                {
                    if (sibling.gameObject == go) continue;
                    // Siblings carrying a Toggle or Slider are skipped, and Text is looked for
                    // only on each sibling object itself, not inside it.
                    if (sibling.GetComponent<Toggle>() != null) continue;
                    if (sibling.GetComponent<Slider>() != null) continue;
                    var text = sibling.GetComponent<Text>();
                    if (text != null && !string.IsNullOrEmpty(text.text))
                        return text.text;
                }
            }
            return null;
        }

        private string FindOwnLabel(GameObject go)
        {
            // GetComponentInChildren checks the object itself and then its children; the true
            // argument includes inactive ones, and the first Text found is used.
            var text = go.GetComponentInChildren<Text>(true);
            if (text != null && !string.IsNullOrEmpty(text.text))
                return text.text;
            return null;
        }

        private string GetValue(GameObject go)
        {
            var slider = go.GetComponent<Slider>();
            if (slider != null)
            {
                // Side effect: this sets the baseline that Update's slider check compares against.
                _lastSliderValue = GetSliderPercent(slider);
                return Mathf.RoundToInt(_lastSliderValue) + "%";
            }

            var toggle = go.GetComponent<Toggle>();
            if (toggle != null)
            {
                return toggle.isOn ? Loc.Get("selected") : Loc.Get("not_selected");
            }

            return null;
        }

        private float GetSliderPercent(Slider slider)
        {
            // Guards against dividing by zero; a range of 0 or below always reads as 0%. The
            // percentage counts from minValue, so for min 10, max 20, value 15 this gives 50%.
            float range = slider.maxValue - slider.minValue;
            if (range <= 0f) return 0f;
            return (slider.value - slider.minValue) / range * 100f;
        }

        /// <summary>
        /// Percentage of the slider's range last spoken or recorded; -1 means no baseline yet.
        /// </summary>
        private float _lastSliderValue = -1f;
    }
}

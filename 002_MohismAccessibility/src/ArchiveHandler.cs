/*
 * Keeps the archive log list and a cursor into it, so entries can be spoken one at a time as the
 * player scrolls. CacheLogData fetches the list through reflection and puts the cursor on the
 * newest entry. OnScrollUp and OnScrollDown move the cursor, speak the entry, then move the game's
 * scroller to the same index. GetLogEntryText builds each spoken line and is also used by the
 * tab-change patch.
 */
using System.Collections.Generic;
using GYAlpha.UI;

namespace MohismAccessibility
{
    public static class ArchiveHandler
    {
        /// <summary>
        /// LogIndex is -1 while nothing is cached; otherwise it stays between 0 and LogCount - 1.
        /// </summary>
        internal static bool HasLogData => _logDataCache != null && _logDataCache.Count > 0;
        internal static int LogCount => _logDataCache?.Count ?? 0;
        internal static int LogIndex => _logIndex;

        internal static void CacheLogData(PanelArchive panel)
        {
            // Both values are reset first, so a failed or empty read leaves no stale list from an
            // earlier panel.
            _logDataCache = null;
            _logIndex = -1;

            if (panel == null || panel.logController == null)
            {
                DebugLogger.Log(LogCategory.Handler, "Archive", "LogController is null");
                return;
            }

            if (_logDataListField == null)
            {
                DebugLogger.Log(LogCategory.Handler, "Archive", "_logDataList field not found");
                return;
            }

            try
            {
                var list = _logDataListField.GetValue(panel.logController) as List<LogData>;
                if (list != null && list.Count > 0)
                {
                    // This holds the game's own list object, not a copy.
                    _logDataCache = list;
                    // The cursor starts on the newest entry. With 5 entries it is 4, which is read
                    // as position 5 of 5.
                    _logIndex = list.Count - 1;
                }
            }
            catch (System.Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "Archive", $"Failed to read _logDataList: {ex.Message}");
            }
        }

        internal static string GetLogEntryText(int index)
        {
            // An out-of-range index yields an empty string, which ReadLogEntry treats as nothing
            // to say.
            if (_logDataCache == null || index < 0 || index >= _logDataCache.Count)
                return "";

            LogData entry = _logDataCache[index];
            string content;

            // Thinking lines use the first string alone. Narration types and notes put a localized
            // label before the second string. Every other type resolves a speaker from the first
            // string and falls back to the raw value when that gives nothing.
            switch (entry.dialogueType)
            {
                case GameDefine.DialogueType.Thinking:
                    content = entry.stringFirst ?? "";
                    break;
                case GameDefine.DialogueType.Input:
                case GameDefine.DialogueType.Monologue:
                case GameDefine.DialogueType.Overall:
                case GameDefine.DialogueType.SubText:
                    content = Loc.Get("log_narrator") + ": " + entry.stringSecond;
                    break;
                case GameDefine.DialogueType.Note:
                    content = Loc.Get("log_thinking") + ": " + entry.stringSecond;
                    break;
                default:
                    string speaker = DialogueHandler.ResolveSpeakerName(entry.stringFirst);
                    if (string.IsNullOrEmpty(speaker))
                        speaker = entry.stringFirst ?? "";
                    content = speaker + ": " + entry.stringSecond;
                    break;
            }

            // The position is one-based: index 0 of 12 entries is passed as 1 and 12.
            string position = Loc.Get("log_position", index + 1, _logDataCache.Count);
            return content + ", " + position;
        }

        internal static void ReadLogEntry(int index)
        {
            string text = GetLogEntryText(index);
            if (string.IsNullOrEmpty(text))
                return;
            ScreenReader.Say(text, false);
            DebugLogger.Log(LogCategory.Handler, "Archive", $"Log entry {index + 1}/{_logDataCache.Count}");
        }

        internal static void OnScrollUp(PanelArchive panel)
        {
            if (_logDataCache == null || _logDataCache.Count == 0)
                return;
            // Scrolling stops at the oldest entry without speaking, so repeated presses at the top
            // stay silent.
            if (_logIndex <= 0)
                return;
            _logIndex--;
            ReadLogEntry(_logIndex);
            SyncScroller(panel);
        }

        internal static void OnScrollDown(PanelArchive panel)
        {
            if (_logDataCache == null || _logDataCache.Count == 0)
                return;
            if (_logIndex >= _logDataCache.Count - 1)
                return;
            _logIndex++;
            ReadLogEntry(_logIndex);
            SyncScroller(panel);
        }

        private static void SyncScroller(PanelArchive panel)
        {
            if (panel == null || panel.logController == null)
                return;
            if (_logDataCache == null || _logIndex < 0)
                return;
            try
            {
                // Failures are logged and swallowed, so the spoken entry still stands even if the
                // visible list does not follow.
                panel.logController.enhancedScrollerLog.JumpToDataIndex(_logIndex, 0f, 0f, true);
            }
            catch (System.Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "Archive", $"JumpToDataIndex failed: {ex.Message}");
            }
        }

        /// <summary>
        /// This is null when the private field is not found, which CacheLogData checks before
        /// reading.
        /// </summary>
        private static readonly System.Reflection.FieldInfo _logDataListField = typeof(LogController).GetField("_logDataList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        private static List<LogData> _logDataCache;
        private static int _logIndex = -1;
    }
}

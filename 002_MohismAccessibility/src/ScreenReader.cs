/*
 * Wraps a native SpeechHelper library through P/Invoke. Initialize must run first and calls Init
 * once; after that, Say, ForceSay and Stop reach the native Speak and Stop only if Init reported
 * success, and Shutdown calls Close and resets both flags. Say also records each message as the
 * last spoken text and in a 30-slot ring buffer. HistoryBack and HistoryForward walk that buffer
 * and replay entries through Say. While browsing, nothing new is recorded, and
 * ResetHistoryBrowsing is the only way to resume recording.
 */
using System.IO;
using System.Runtime.InteropServices;
using MelonLoader;

namespace MohismAccessibility
{
    public static class ScreenReader
    {
        /// <summary>
        /// CharSet.Unicode marshals the managed strings as UTF-16 wide strings.
        /// </summary>
        [DllImport("SpeechHelper", EntryPoint = "Init", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool NativeInit(string path);

        [DllImport("SpeechHelper", EntryPoint = "Speak", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void NativeSpeak(string text, bool interrupt);

        [DllImport("SpeechHelper", EntryPoint = "Stop", CallingConvention = CallingConvention.StdCall)]
        private static extern void NativeStop();

        [DllImport("SpeechHelper", EntryPoint = "Close", CallingConvention = CallingConvention.StdCall)]
        private static extern void NativeClose();

        /// <summary>
        /// _available gates every native call except Close. _initialized makes Initialize run at
        /// most once until Shutdown.
        /// </summary>
        private static bool _available = false;
        private static bool _initialized = false;
        private static string _lastSpokenText = "";

        // Message history for review
        private const int HistorySize = 30;
        private static string[] _history = new string[HistorySize];
        private static int _historyHead = 0;
        private static int _historyCount = 0;
        private static int _historyCursor = -1;
        private static bool _isBrowsingHistory = false;

        public static string LastSpokenText => _lastSpokenText;

        /// <summary>
        /// _initialized is set even when loading fails, so a missing or failing library is not
        /// retried on later calls. The path passed is the Speech folder under Mods in the
        /// application base directory.
        /// </summary>
        public static void Initialize()
        {
            if (_initialized)
                return;

            try
            {
                _available = NativeInit(
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Mods", "Speech"));

                if (_available)
                {
                    MelonLogger.Msg("SpeechHelper initialized successfully");
                }
                else
                {
                    MelonLogger.Warning("SpeechHelper NativeInit returned false");
                }
            }
            catch (System.DllNotFoundException)
            {
                // DllNotFoundException comes from the first call into a library that cannot be
                // loaded; speech then stays unavailable.
                MelonLogger.Error("SpeechHelper.dll not found! Place it in the game root folder.");
                _available = false;
            }
            catch (System.Exception ex)
            {
                MelonLogger.Error("Failed to initialize SpeechHelper: " + ex.Message);
                _available = false;
            }

            _initialized = true;
        }

        /// <summary>
        /// Null or empty text is dropped before anything is recorded. Other text is logged and
        /// stored even when speech is off or unavailable, so history browsing still has entries
        /// then.
        /// </summary>
        public static void Say(string text, bool interrupt = false)
        {
            if (string.IsNullOrEmpty(text))
                return;

            _lastSpokenText = text;

            DebugLogger.LogScreenReader(text);

            // Recording is skipped during browsing. This covers replays from HistoryBack and
            // HistoryForward, and also any other message said in that time.
            if (!_isBrowsingHistory)
            {
                AddToHistory(text);
            }

            if (!_available || !ModConfig.SpeechEnabled)
                return;

            try
            {
                NativeSpeak(text, interrupt);
            }
            catch (System.Exception ex)
            {
                MelonLogger.Warning("ScreenReader.Say failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Not gated by ModConfig.SpeechEnabled, so it can silence speech even when speaking is
        /// switched off.
        /// </summary>
        public static void Stop()
        {
            if (!_available)
                return;

            try
            {
                NativeStop();
            }
            catch (System.Exception ex)
            {
                MelonLogger.Warning("ScreenReader.Stop failed: " + ex.Message);
            }
        }

        // Speaks even when speech is disabled.
        public static void ForceSay(string text, bool interrupt = false)
        {
            // Unlike Say, this leaves LastSpokenText and the history untouched, but it still
            // requires the library to have loaded.
            if (string.IsNullOrEmpty(text))
                return;
            if (!_available)
                return;
            try
            {
                NativeSpeak(text, interrupt);
            }
            catch (System.Exception ex)
            {
                MelonLogger.Warning("ScreenReader.ForceSay failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Exceptions from Close are swallowed, and the reset flags let Initialize run again.
        /// </summary>
        public static void Shutdown()
        {
            if (!_initialized)
                return;
            try { NativeClose(); } catch { }
            _initialized = false;
            _available = false;
        }

        public static bool IsAvailable => _available;


        // --- History ---

        private static void AddToHistory(string text)
        {
            // _historyHead is the next slot to write. After 32 messages, head is 2 and count stays
            // at 30; the newest entry is in slot 1 and the oldest surviving one in slot 2.
            _history[_historyHead] = text;
            _historyHead = (_historyHead + 1) % HistorySize;
            if (_historyCount < HistorySize)
                _historyCount++;
        }

        /// <summary>
        /// The first press starts at the newest entry. Each further press steps one entry older and
        /// stops at the oldest, repeating it rather than wrapping.
        /// </summary>
        public static void HistoryBack()
        {
            if (_historyCount == 0)
                return;
            _isBrowsingHistory = true;

            if (_historyCursor == -1)
            {
                // First press: start at most recent
                _historyCursor = (_historyHead - 1 + HistorySize) % HistorySize;
            }
            else
            {
                // tail is the oldest entry's slot: with head 2 and count 30, (2 - 30 + 30) % 30 =
                // 2; with 5 entries and head 5, tail is 0.
                int tail = (_historyHead - _historyCount + HistorySize) % HistorySize;
                int next = (_historyCursor - 1 + HistorySize) % HistorySize;
                if (_historyCursor != tail)
                {
                    _historyCursor = next;
                }
                // At tail: stay at oldest (no wrap to newest)
            }

            // Replay goes through Say with interrupt, which also refreshes LastSpokenText;
            // browsing is on, so the entry is not recorded again.
            string text = _history[_historyCursor];
            if (!string.IsNullOrEmpty(text))
            {
                Say(text, true);
            }
        }

        /// <summary>
        /// Moves one entry newer and stops at the newest. When not yet browsing, it starts browsing
        /// and replays the newest entry.
        /// </summary>
        public static void HistoryForward()
        {
            if (_historyCount == 0)
                return;

            if (!_isBrowsingHistory)
            {
                // Not browsing yet: start at most recent
                _isBrowsingHistory = true;
                _historyCursor = (_historyHead - 1 + HistorySize) % HistorySize;
            }
            else
            {
                int newest = (_historyHead - 1 + HistorySize) % HistorySize;
                if (_historyCursor != newest)
                {
                    _historyCursor = (_historyCursor + 1) % HistorySize;
                }
                // At newest: stay, do not wrap
            }

            string text = _history[_historyCursor];
            if (!string.IsNullOrEmpty(text))
            {
                Say(text, true);
            }
        }

        /// <summary>
        /// Clears the cursor so the next HistoryBack starts again at the newest entry, and lets Say
        /// record messages again.
        /// </summary>
        public static void ResetHistoryBrowsing()
        {
            _historyCursor = -1;
            _isBrowsingHistory = false;
        }
    }
}

/*
 * Speaks brainstorming results. Seven Harmony prefixes on PanelBrainstorming's result methods
 * forward to BrainstormingResultHelper: three map to correct, three to wrong and one to timeout.
 * Each outcome therefore has a single message and log line whichever path the game takes. Because
 * these are prefixes, the announcement is queued before the game's own handler body executes.
 */
using HarmonyLib;
using GYAlpha.UI;

namespace MohismAccessibility
{
    internal static class BrainstormingResultHelper
    {
        /// <summary>
        /// None of the three messages interrupts, so a result waits behind whatever is already
        /// being read.
        /// </summary>
        public static void AnnounceCorrect()
        {
            ScreenReader.Say(Loc.Get("brainstorming_correct"), false);
            DebugLogger.Log(LogCategory.Handler, "Brainstorming", "Correct");
        }

        public static void AnnounceWrong()
        {
            ScreenReader.Say(Loc.Get("brainstorming_wrong"), false);
            DebugLogger.Log(LogCategory.Handler, "Brainstorming", "Wrong");
        }

        public static void AnnounceTimeout()
        {
            ScreenReader.Say(Loc.Get("brainstorming_timeout"), false);
            DebugLogger.Log(LogCategory.Handler, "Brainstorming", "Timeout");
        }
    }

    [HarmonyPatch(typeof(PanelBrainstorming), nameof(PanelBrainstorming.OnBrainstormingCorrect))]
    public static class BrainstormingCorrectPatch
    {
        /// <summary>
        /// No parameters are taken because only the fact that the method was called matters here.
        /// </summary>
        public static void Prefix()
        {
            BrainstormingResultHelper.AnnounceCorrect();
        }
    }

    [HarmonyPatch(typeof(PanelBrainstorming), nameof(PanelBrainstorming.OnHandlingTextOptionCorrect))]
    public static class BrainstormingTextCorrectPatch
    {
        public static void Prefix()
        {
            BrainstormingResultHelper.AnnounceCorrect();
        }
    }

    [HarmonyPatch(typeof(PanelBrainstorming), nameof(PanelBrainstorming.OnHandlingIconOptionCorrect))]
    public static class BrainstormingIconCorrectPatch
    {
        public static void Prefix()
        {
            BrainstormingResultHelper.AnnounceCorrect();
        }
    }

    [HarmonyPatch(typeof(PanelBrainstorming), nameof(PanelBrainstorming.OnBrainstormingWrong))]
    public static class BrainstormingWrongPatch
    {
        public static void Prefix()
        {
            BrainstormingResultHelper.AnnounceWrong();
        }
    }

    [HarmonyPatch(typeof(PanelBrainstorming), nameof(PanelBrainstorming.OnHandlingTextOptionWrong))]
    public static class BrainstormingTextWrongPatch
    {
        public static void Prefix()
        {
            BrainstormingResultHelper.AnnounceWrong();
        }
    }

    [HarmonyPatch(typeof(PanelBrainstorming), nameof(PanelBrainstorming.OnHandlingIconOptionWrong))]
    public static class BrainstormingIconWrongPatch
    {
        public static void Prefix()
        {
            BrainstormingResultHelper.AnnounceWrong();
        }
    }

    /// <summary>
    /// Countdown end is the only source of the timeout message.
    /// </summary>
    [HarmonyPatch(typeof(PanelBrainstorming), nameof(PanelBrainstorming.OnCountdownEnd))]
    public static class BrainstormingTimeoutPatch
    {
        public static void Prefix()
        {
            BrainstormingResultHelper.AnnounceTimeout();
        }
    }
}

/*
 * Speaks a victory message from a prefix on PanelBattle's FinishBattleAfterCameraBackToOrigin.
 * AccessTools finds that method by name, so the message is queued before its body runs.
 */
using HarmonyLib;
using GYAlpha.UI;

namespace MohismAccessibility
{
    /// <summary>
    /// 战斗胜利时朗读
    /// </summary>
    [HarmonyPatch]
    public static class BattleVictoryPatch
    {
        public static System.Reflection.MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(PanelBattle), "FinishBattleAfterCameraBackToOrigin");
        }

        public static void Prefix()
        {
            ScreenReader.Say(Loc.Get("battle_victory"), false);
            DebugLogger.LogState("Battle victory (animation playing)");
        }
    }
}

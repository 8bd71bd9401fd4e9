/*
 * Hooks the private ScrollUpLog method, resolved by name at patch time. After it runs,
 * ArchiveHandler steps back one entry, reads it and syncs the scroller.
 */
using System.Reflection;
using HarmonyLib;
using GYAlpha.UI;

namespace MohismAccessibility
{
    /// <summary>
    /// 档案Log向上滚动时朗读
    /// </summary>
    [HarmonyPatch]
    public static class ArchiveScrollUpLogPatch
    {
        public static MethodBase TargetMethod()
        {
            return typeof(PanelArchive).GetMethod("ScrollUpLog", BindingFlags.NonPublic | BindingFlags.Instance);
        }

        public static void Postfix(PanelArchive __instance)
        {
            ArchiveHandler.OnScrollUp(__instance);
        }
    }
}

/*
 * Runs after the private ScrollDownLog method, which is found by name through reflection.
 * ArchiveHandler then advances its cursor, speaks the entry and syncs the scroller.
 */
using System.Reflection;
using HarmonyLib;
using GYAlpha.UI;

namespace MohismAccessibility
{
    /// <summary>
    /// 档案Log向下滚动时朗读
    /// </summary>
    [HarmonyPatch]
    public static class ArchiveScrollDownLogPatch
    {
        public static MethodBase TargetMethod()
        {
            return typeof(PanelArchive).GetMethod("ScrollDownLog", BindingFlags.NonPublic | BindingFlags.Instance);
        }

        public static void Postfix(PanelArchive __instance)
        {
            ArchiveHandler.OnScrollDown(__instance);
        }
    }
}

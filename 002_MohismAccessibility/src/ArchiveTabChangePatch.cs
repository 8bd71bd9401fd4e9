/*
 * Speaks the newly selected archive tab after OnTabChange runs. Switching to the log tab also
 * recaches the log and reads the entry count and the newest entry.
 */
using HarmonyLib;
using GYAlpha.UI;

namespace MohismAccessibility
{
    /// <summary>
    /// 档案标签切换时朗读
    /// </summary>
    [HarmonyPatch(typeof(PanelArchive), nameof(PanelArchive.OnTabChange))]
    public static class ArchiveTabChangePatch
    {
        public static void Postfix(PanelArchive __instance, bool p_isOn)
        {
            // Toggle changes fire for tabs turning off too, so only the tab turning on, on an
            // active panel, is announced.
            if (!p_isOn || !__instance.gameObject.activeSelf)
                return;

            if (__instance.toggleTabItem.gameObject.activeSelf && __instance.toggleTabItem.isOn)
            {
                ScreenReader.Say(Loc.Get("archive_tab_item"), true);
            }
            else if (__instance.toggleTabPeople.gameObject.activeSelf && __instance.toggleTabPeople.isOn)
            {
                ScreenReader.Say(Loc.Get("archive_tab_people"), true);
            }
            else if (__instance.toggleTabLog.isOn)
            {
                // The log is recached on every switch to this tab, so the cursor restarts at the
                // newest entry, which LogIndex then points to.
                ArchiveHandler.CacheLogData(__instance);
                string text = Loc.Get("archive_tab_log");
                if (ArchiveHandler.HasLogData)
                {
                    text += ", " + Loc.Get("log_entry_count", ArchiveHandler.LogCount);
                    text += ", " + ArchiveHandler.GetLogEntryText(ArchiveHandler.LogIndex);
                }
                ScreenReader.Say(text, true);
            }
        }
    }
}

/*
 * Announces that the archive panel opened and adds the selected tab's name. It runs after the Show
 * overload that takes a DisplayType.
 */
using HarmonyLib;
using GYAlpha.UI;

namespace MohismAccessibility
{
    /// <summary>
    /// 档案面板打开时朗读
    /// </summary>
    [HarmonyPatch(typeof(PanelArchive), nameof(PanelArchive.Show),
        new System.Type[] { typeof(PanelArchive.DisplayType) })]
    public static class ArchivePanelShowPatch
    {
        public static void Postfix(PanelArchive __instance)
        {
            string currentTab = "";
            // The item and people tabs count only when their toggle's GameObject is active as well
            // as on. The log tab needs only isOn. If none matches, the opening message is spoken
            // alone.
            if (__instance.toggleTabItem.gameObject.activeSelf && __instance.toggleTabItem.isOn)
            {
                currentTab = Loc.Get("archive_tab_item");
            }
            else if (__instance.toggleTabPeople.gameObject.activeSelf && __instance.toggleTabPeople.isOn)
            {
                currentTab = Loc.Get("archive_tab_people");
            }
            else if (__instance.toggleTabLog.isOn)
            {
                currentTab = Loc.Get("archive_tab_log");
            }

            ScreenReader.Say(Loc.Get("archive_opened") + (string.IsNullOrEmpty(currentTab) ? "" : ", " + currentTab), true);
        }
    }
}

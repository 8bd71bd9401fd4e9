/*
 * Speaks an archive grid cell's name, plus its description when it has one, after the game's
 * OnSelect runs, looking the cell's ID up in the archive definition table.
 */
using HarmonyLib;
using GYAlpha;
using GYAlpha.UI;

namespace MohismAccessibility
{
    /// <summary>
    /// 档案物品/人物选中时朗读名称+描述
    /// </summary>
    [HarmonyPatch(typeof(ArchiveInGrid), nameof(ArchiveInGrid.OnSelect))]
    public static class ArchiveInGridSelectPatch
    {
        public static void Postfix(ArchiveInGrid __instance)
        {
            // A cell whose ID is -1 is skipped before any lookup.
            if (__instance.intDefineID == -1)
                return;

            if (!GameDefineController.archiveDefineDict.TryGetValue(__instance.intDefineID, out var archiveDefine))
                return;

            // Override strings take precedence over the base name and text whenever they are
            // non-empty.
            string name = !string.IsNullOrEmpty(archiveDefine.name_override) ? archiveDefine.name_override : archiveDefine.name;
            if (string.IsNullOrEmpty(name))
                return;

            string text = !string.IsNullOrEmpty(archiveDefine.text_override) ? archiveDefine.text_override : archiveDefine.text;
            if (!string.IsNullOrEmpty(text))
            {
                // This replaces the two-character sequence backslash-n, not a real newline, so the
                // escaped break becomes a space in speech.
                text = text.Replace("\\n", " ");
                ScreenReader.Say(name + ", " + text, true);
            }
            else
            {
                ScreenReader.Say(name, true);
            }
        }
    }
}

/*
 * Speaks brainstorming choices picked on the controller-style panels. One postfix reads a floating
 * text entity's private string through reflection. The other reads an icon option's visible name
 * label.
 */
using System.Reflection;
using HarmonyLib;
using GYAlpha.UI;

namespace MohismAccessibility
{
    /// <summary>
    /// 脑爆会漂浮选项选中时朗读
    /// </summary>
    [HarmonyPatch(typeof(PanelBrainstorming_Joycon), nameof(PanelBrainstorming_Joycon.SelectText))]
    public static class BrainstormingSelectTextPatch
    {
        /// <summary>
        /// This is null if the private field is missing, and the text postfix then says nothing.
        /// </summary>
        private static readonly System.Reflection.FieldInfo _stringTextField =
            typeof(BrainstormingTextEntity).GetField("_stringText", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Harmony fills this parameter by matching its name to the patched method's argument, so
        /// renaming it breaks the injection.
        /// </summary>
        public static void Postfix(BrainstormingTextEntity textEntity)
        {
            if (textEntity == null || _stringTextField == null)
                return;
            string text = _stringTextField.GetValue(textEntity) as string;
            if (string.IsNullOrEmpty(text))
                return;
            ScreenReader.Say(text, true);
            DebugLogger.Log(LogCategory.Handler, "Brainstorming", "Floating text: " + text);
        }
    }

    /// <summary>
    /// 脑爆会图标选项选中时朗读
    /// </summary>
    [HarmonyPatch(typeof(PanelBrainstormingIconOption_Joycon), nameof(PanelBrainstormingIconOption_Joycon.SelectIcon))]
    public static class BrainstormingSelectIconPatch
    {
        /// <summary>
        /// The name textEntity matches the patched method's argument, which Harmony relies on to
        /// pass the icon entity in.
        /// </summary>
        public static void Postfix(BrainstormingIconOptionEntity textEntity)
        {
            if (textEntity == null || textEntity.textName == null)
                return;
            string name = textEntity.textName.text;
            if (string.IsNullOrEmpty(name))
                return;
            ScreenReader.Say(name, true);
            DebugLogger.Log(LogCategory.Handler, "Brainstorming", "Icon: " + name);
        }
    }
}

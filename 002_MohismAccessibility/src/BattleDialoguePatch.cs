/*
 * Reads a whole battle dialogue line aloud, with its position in the sequence, before the game's
 * ShowDialogueContent runs.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Text;
using GYAlpha.UI;

namespace MohismAccessibility
{
    /// <summary>
    /// 战斗对话打字机显示完成时朗读
    /// </summary>
    [HarmonyPatch(typeof(PanelDialogueContentInPanelBattle), nameof(PanelDialogueContentInPanelBattle.ShowDialogueContent))]
    public static class BattleDialoguePatch
    {
        public static void Prefix(Queue<DialogueChar> p_dialogueCharQueue, int p_current, int p_total)
        {
            if (p_dialogueCharQueue == null || p_dialogueCharQueue.Count == 0)
                return;

            var sb = new StringBuilder();
            // Enumerating a Queue does not dequeue, so the queue passed on to the game is left
            // unchanged.
            foreach (var charData in p_dialogueCharQueue)
            {
                sb.Append(charData.stringCharacter);
            }

            string text = sb.ToString().Trim();
            if (string.IsNullOrEmpty(text))
                return;

            // Current speech is interrupted only when Main reports input within the window of 3.
            // Otherwise the line queues behind earlier speech.
            bool interrupt = Main.WasRecentInput(3);
            ScreenReader.Say(Loc.Get("battle_dialogue", text, p_current, p_total), interrupt);
            DebugLogger.Log(LogCategory.Handler, "BattleDialogue", $"{p_current}/{p_total}: {text}");
        }
    }
}

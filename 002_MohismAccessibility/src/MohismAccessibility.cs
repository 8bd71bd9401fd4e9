/*
 * Harmony postfix patches that announce game interface text through ScreenReader: archive and
 * scene popups, the save/load panel title, the save confirmation dialog, the case-closed prompt
 * and game over. Reading a save slot is deferred. The OnEnter postfix records the slot and the
 * current frame, and SaveLoadHandler.Update speaks it on a later frame. Update has to be called
 * every frame for slot text to be spoken. If several slots are entered in the same frame, only the
 * last one is read.
 */
using System.Text;
using GYAlpha;
using GYAlpha.ProfoundWorld;
using GYAlpha.Scene;
using GYAlpha.UI;
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

namespace MohismAccessibility
{
    [HarmonyPatch(typeof(PopupInfoInPanelUI), nameof(PopupInfoInPanelUI.ShowNewArchive))]
    public static class PopupArchivePatch
    {
        /// <summary>
        /// Reads the description before the name, joined by a comma. If only one of them is empty
        /// the result still contains the separator; for example, an empty description and the name
        /// "X" give ", X".
        /// </summary>
        public static void Postfix(PopupInfoInPanelUI __instance)
        {
            if (__instance.textDescription == null || __instance.textName == null)
                return;
            string desc = __instance.textDescription.text ?? "";
            string name = __instance.textName.text ?? "";
            if (string.IsNullOrEmpty(desc) && string.IsNullOrEmpty(name))
                return;
            ScreenReader.Say(desc + ", " + name);
        }
    }

    [HarmonyPatch(typeof(PopupInfoInPanelUI), nameof(PopupInfoInPanelUI.ShowNewScene))]
    public static class PopupScenePatch
    {
        /// <summary>
        /// Same behaviour as the archive patch, but it runs after ShowNewScene.
        /// </summary>
        public static void Postfix(PopupInfoInPanelUI __instance)
        {
            if (__instance.textDescription == null || __instance.textName == null)
                return;
            string desc = __instance.textDescription.text ?? "";
            string name = __instance.textName.text ?? "";
            if (string.IsNullOrEmpty(desc) && string.IsNullOrEmpty(name))
                return;
            ScreenReader.Say(desc + ", " + name);
        }
    }

    public class SaveLoadHandler
    {
        /// <summary>
        /// Holds the most recently entered slot that has not been read yet. It is null when nothing
        /// is pending.
        /// </summary>
        private static SaveDataEntity _pendingEntity;
        private static int _pendingFrame = -1;

        public static void Update()
        {
            // The strict greater-than means the slot is never read on the frame it was entered,
            // only on a later one.
            if (_pendingEntity != null && Time.frameCount > _pendingFrame)
            {
                string text = GetSlotText(_pendingEntity);
                if (!string.IsNullOrEmpty(text))
                    ScreenReader.Say(text, interrupt: false);
                // Cleared after the check even when the text was empty, so each entry is handled
                // once.
                _pendingEntity = null;
            }
        }

        public static void OnSlotEntered(SaveDataEntity entity)
        {
            // Overwrites any unread slot, so a later entry replaces an earlier one.
            _pendingEntity = entity;
            _pendingFrame = Time.frameCount;
        }

        /// <summary>
        /// Returns null for a null slot. Returns the empty-slot text when the slot's "new" object
        /// is active. Otherwise the number, case, index and timestamp are joined with commas. For
        /// example, number "3" and timestamp "T" give the localized slot-3 text followed by ", T".
        /// If the number is missing, the result starts with ", ".
        /// </summary>
        public static string GetSlotText(SaveDataEntity entity)
        {
            if (entity == null)
                return null;
            if (entity.gameObjectNew != null && entity.gameObjectNew.activeSelf)
                return Loc.Get("save_slot_empty");

            var sb = new StringBuilder();
            if (entity.textNumber != null && !string.IsNullOrEmpty(entity.textNumber.text))
            {
                // A slot whose number label is this single character is announced with the
                // quick-save text instead of a slot number.
                if (entity.textNumber.text == "速")
                    sb.Append(Loc.Get("quick_save"));
                else
                    sb.Append(Loc.Get("save_slot", entity.textNumber.text));
            }
            if (entity.textCase != null && !string.IsNullOrEmpty(entity.textCase.text))
                sb.Append(", ").Append(entity.textCase.text);
            if (entity.textIndex != null && !string.IsNullOrEmpty(entity.textIndex.text))
                sb.Append(", ").Append(entity.textIndex.text);
            if (entity.textTimestamp != null && !string.IsNullOrEmpty(entity.textTimestamp.text))
                sb.Append(", ").Append(entity.textTimestamp.text);

            return sb.ToString();
        }
    }

    [HarmonyPatch(typeof(PanelSaveAndLoad), nameof(PanelSaveAndLoad.ShowDialogueBoxConfirmation))]
    public static class ConfirmationDialogShowPatch
    {
        public static void Postfix(PanelSaveAndLoad __instance)
        {
            // Checked after the original method has run, so nothing is said when the dialog ends
            // up hidden.
            if (!__instance.gameObjectDialogueBoxConfirmation.activeSelf)
                return;
            if (__instance.textConfirmation != null && !string.IsNullOrEmpty(__instance.textConfirmation.text))
                ScreenReader.Say(__instance.textConfirmation.text);
        }
    }

    [HarmonyPatch(typeof(PanelTop), nameof(PanelTop.OnCaseClosed))]
    public static class CaseClosedPatch
    {
        public static void Postfix()
        {
            // Speaks a fixed localized prompt and reads no game text.
            ScreenReader.Say(Loc.Get("case_closed_prompt"));
        }
    }

    [HarmonyPatch(typeof(PanelTop), nameof(PanelTop.ShowGameOver))]
    public static class GameOverPatch
    {
        public static void Postfix()
        {
            ScreenReader.Say(Loc.Get("game_over"));
        }
    }

    [HarmonyPatch(typeof(SaveDataEntity), nameof(SaveDataEntity.OnEnter))]
    public static class SaveDataEntityEnterPatch
    {
        public static void Postfix(SaveDataEntity __instance)
        {
            SaveLoadHandler.OnSlotEntered(__instance);
        }
    }

    [HarmonyPatch(typeof(PanelSaveAndLoad), nameof(PanelSaveAndLoad.Show))]
    public static class PanelSaveAndLoadShowPatch
    {
        public static void Postfix(PanelSaveAndLoad __instance)
        {
            // Passes interrupt: false, so nothing is spoken when the title text is empty or
            // missing.
            if (__instance.textTitle != null && !string.IsNullOrEmpty(__instance.textTitle.text))
                ScreenReader.Say(__instance.textTitle.text, interrupt: false);
        }
    }
}

/*
 * Narrates a battle by polling the battle panel each frame and comparing it with remembered
 * values. Update acts only while AccessStateManager reports Battle. On the first such frame it
 * seeds the remembered values, then checks the skip button, stage, round and focused evidence,
 * speaking only what changed. Private panel fields are read through FieldInfo objects resolved
 * once. Leaving Battle clears the entry flag, so the next battle is announced again.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using GYAlpha.UI;
using UnityEngine;

namespace MohismAccessibility
{
    /// <summary>
    /// 战斗处理器
    /// 战斗有计时器，需要轮询状态变化来朗读
    /// </summary>
    public class BattleHandler
    {
        /// <summary>
        /// This flag separates entry, ongoing and exit handling in Update.
        /// </summary>
        private bool _wasInBattle;
        private bool _skipButtonWasActive;
        private PanelBattle.BattleStage _lastBattleStage;
        private int _lastRound;

        /// <summary>
        /// Each of these is null if the game lacks the field, and the methods that read them return
        /// early in that case.
        /// </summary>
        private static readonly FieldInfo _intBattleRoundField =
            typeof(PanelBattle).GetField("_intBattleRound", BindingFlags.NonPublic | BindingFlags.Instance);

        private static readonly FieldInfo _archiveOptionListField =
            typeof(PanelBattle).GetField("_archiveOptionList", BindingFlags.NonPublic | BindingFlags.Instance);

        private static readonly FieldInfo _intFocusedArchiveOptionIndexField =
            typeof(PanelBattle).GetField("_intFocusedArchiveOptionIndex", BindingFlags.NonPublic | BindingFlags.Instance);

        public void Update()
        {
            if (AccessStateManager.CurrentState != GameState.Battle)
            {
                if (_wasInBattle)
                {
                    OnBattleLeft();
                }
                return;
            }

            var panel = GetPanelBattle();
            if (panel == null)
                return;

            if (!_wasInBattle)
            {
                OnBattleEntered(panel);
            }

            CheckSkipButton(panel);
            CheckStageChange(panel);
            CheckRoundChange(panel);
            CheckEvidenceNavigation(panel);
        }

        private void OnBattleEntered(PanelBattle panel)
        {
            _wasInBattle = true;
            // The stage is seeded from the panel so CheckStageChange does not announce the
            // starting stage again. A _lastRound of 0 lets the first positive round be spoken.
            _lastBattleStage = panel._battleStage;
            _lastFocusedIndex = -1;
            _lastRound = 0;

            ScreenReader.Say(Loc.Get("battle_started"), false);
            DebugLogger.LogState("Battle entered");

            // Because the stage was seeded, a battle that opens already in PlayerChoose would
            // otherwise never announce the evidence prompt.
            if (panel._battleStage == PanelBattle.BattleStage.PlayerChoose)
            {
                OnHandleStage(panel);
            }
        }

        private void OnBattleLeft()
        {
            _wasInBattle = false;
            // Round, stage and focus are not cleared here because OnBattleEntered reseeds them.
            _skipButtonWasActive = false;
            DebugLogger.LogState("Battle left");
        }

        /// <summary>
        /// CG/视频播放期间显示跳过按钮，给屏幕阅读器用户提供文字信息
        /// </summary>
        private void CheckSkipButton(PanelBattle panel)
        {
            bool skipActive = panel.gameObjectButtonSkip != null && panel.gameObjectButtonSkip.activeSelf;

            // The announcement is made only on the frame the button appears, not while it stays
            // visible.
            if (skipActive && !_skipButtonWasActive)
            {
                ScreenReader.Say(Loc.Get("battle_skip_available"), false);
                DebugLogger.Log(LogCategory.Handler, "Battle", "Skip button appeared");
            }

            if (skipActive)
            {
                // Return or Space calls the same handler as clicking skip, but only while the
                // button is shown.
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space))
                {
                    panel.OnButtonSkipClick();
                    ScreenReader.Say(Loc.Get("battle_skipped"), true);
                    DebugLogger.Log(LogCategory.Handler, "Battle", "Skip button activated via keyboard");
                }
            }

            _skipButtonWasActive = skipActive;
        }

        private void CheckStageChange(PanelBattle panel)
        {
            var current = panel._battleStage;
            if (current == _lastBattleStage)
                return;

            DebugLogger.LogState($"Battle stage: {_lastBattleStage} -> {current}");
            _lastBattleStage = current;

            // Correct and wrong results interrupt speech. Timeout and game over are queued. Other
            // stages say nothing.
            switch (current)
            {
                case PanelBattle.BattleStage.PlayerChoose:
                    OnHandleStage(panel);
                    break;
                case PanelBattle.BattleStage.PlayerCorrect:
                    ScreenReader.Say(Loc.Get("battle_correct"), true);
                    break;
                case PanelBattle.BattleStage.PlayerWrong:
                    ScreenReader.Say(Loc.Get("battle_wrong"), true);
                    break;
                case PanelBattle.BattleStage.Timeout:
                    ScreenReader.Say(Loc.Get("battle_timeout"), false);
                    break;
                case PanelBattle.BattleStage.GameOver:
                case PanelBattle.BattleStage.GameOverConfirmed:
                    ScreenReader.Say(Loc.Get("battle_game_over"), false);
                    break;
            }
        }

        /// <summary>
        /// Speaks how many evidence options the private list holds, or 0 if it cannot be read. It
        /// then clears the remembered focus so the focused option is read again for this choice.
        /// </summary>
        private void OnHandleStage(PanelBattle panel)
        {
            var evidenceList = _archiveOptionListField?.GetValue(panel) as List<ArchiveOptionInPanelBattleEntity>;
            int count = evidenceList?.Count ?? 0;
            ScreenReader.Say(Loc.Get("battle_select_evidence", count), false);
            _lastFocusedIndex = -1;
            CheckEvidenceNavigation(panel);
        }

        private void CheckRoundChange(PanelBattle panel)
        {
            if (_intBattleRoundField == null)
                return;

            int currentRound = (int)_intBattleRoundField.GetValue(panel);
            // Non-positive rounds are ignored, so a 0 just after entry leaves _lastRound at 0.
            if (currentRound == _lastRound || currentRound <= 0)
                return;

            _lastRound = currentRound;
            ScreenReader.Say(Loc.Get("battle_round", currentRound), true);
        }

        private void CheckEvidenceNavigation(PanelBattle panel)
        {
            if (_intFocusedArchiveOptionIndexField == null)
                return;

            int currentIndex = (int)_intFocusedArchiveOptionIndexField.GetValue(panel);
            if (currentIndex == _lastFocusedIndex || currentIndex < 0)
                return;

            // The index is recorded before the list checks, so an index with no readable name is
            // not retried until focus moves.
            _lastFocusedIndex = currentIndex;

            var evidenceList = _archiveOptionListField?.GetValue(panel) as List<ArchiveOptionInPanelBattleEntity>;
            if (evidenceList == null || currentIndex >= evidenceList.Count)
                return;

            var optionName = evidenceList[currentIndex].textName?.text ?? "";
            if (string.IsNullOrEmpty(optionName))
                return;

            // The number is one-based: focus index 2 on an option named X is spoken as 3:X.
            ScreenReader.Say($"{currentIndex + 1}:{optionName}", true);
        }

        private PanelBattle GetPanelBattle()
        {
            var uiController = UnityEngine.Object.FindObjectOfType<UIController>();
            return uiController?._panelBattle;
        }

        /// <summary>
        /// A value of -1 means no option has been read yet, so any focused index of 0 or more
        /// counts as new.
        /// </summary>
        private int _lastFocusedIndex = -1;
    }
}

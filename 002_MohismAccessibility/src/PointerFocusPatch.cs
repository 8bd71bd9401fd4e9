/*
 * Tracks the last game state seen by UpdateSuppression and, on each change, has the scene's
 * PointerController simulate a mouse move; Apply only logs and installs no patches.
 */
using System;
using UnityEngine;
using MelonLoader;
using HarmonyLib;
using GYAlpha.UI;

namespace MohismAccessibility
{
    // PointerFocusPatch — parks the game's virtual mouse cursor near the
    // top-left corner of the screen whenever the game state changes.
    public static class PointerFocusPatch
    {
        /// <summary>
        /// Starts at the enum's default value, so the first call parks only if the current state
        /// differs from it.
        /// </summary>
        private static GameState _lastState;

        public static void Apply(HarmonyLib.Harmony harmony)
        {
            MelonLogger.Msg("PointerFocusPatch: using cursor-park strategy (no Harmony patches)");
        }

        /// <summary>
        /// Compares the current state with the last one seen, recording it and parking only on a
        /// change.
        /// </summary>
        public static void UpdateSuppression()
        {
            GameState cur = AccessStateManager.CurrentState;
            if (cur != _lastState)
            {
                _lastState = cur;
                ParkCursor();
            }
        }

        private static void ParkCursor()
        {
            try
            {
                var pc = UnityEngine.Object.FindObjectOfType<GYAlpha.PointerController>();
                if (pc != null && pc.mouseSimulator != null)
                {
                    // On a 1080-pixel-high screen this moves to x 10, y 1070, which with Unity's
                    // bottom-left screen origin is 10 pixels from both the left and top edges.
                    pc.mouseSimulator.MouseMoveSimulate(10, Screen.height - 10);
                    DebugLogger.Log(LogCategory.Input, "PtrPark", $"Parked cursor at top-left (state: {AccessStateManager.CurrentState})");
                }
            }
            catch (Exception ex)
            {
                // The new state is already recorded, so a failed park is not retried until the
                // next state change, and the failure shows only in debug mode.
                DebugLogger.Log(LogCategory.Input, "PtrPark", "Failed: " + ex.Message);
            }
        }
    }
}

/*
 * Categories passed to DebugLogger.Log to group its messages by the part of the mod writing them.
 */
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

namespace MohismAccessibility
{
    public enum LogCategory
    {
        ScreenReader,
        Input,
        State,
        Handler,
        Game,
    }
}

/*
 * Names the game modes the mod tracks; Unknown is listed first, so it is the enum's default value.
 */
using UnityEngine;

namespace MohismAccessibility
{
    public enum GameState
    {
        Unknown,
        MainMenu,
        Settings,
        SaveLoad,
        Dialogue,
        Battle,
        Brainstorming,
        EventChain,
        SceneInvestigation,
        GameOver
    }
}

/*
 * Tracks which screen the player is on, so other handlers can decide what to narrate.
 * OnSceneChanged records the scene name and resets the state. Update, called each frame, probes
 * the live scene with FindObjectOfType for known panels and picks one GameState. Every change goes
 * through SetState, which keeps the current and previous state and logs only real transitions.
 * ActiveEventChainPanel holds the event-chain panel found by the most recent probe that matched
 * it.
 */
using GYAlpha.UI;

namespace MohismAccessibility
{
    /// <summary>
    /// 无障碍状态管理器
    /// 追踪当前游戏状态
    /// </summary>
    public static class AccessStateManager
    {
        /// <summary>
        /// 当前游戏状态
        /// </summary>
        public static GameState CurrentState => _currentState;

        /// <summary>
        /// 上一个游戏状态
        /// </summary>
        public static GameState PreviousState => _previousState;

        /// <summary>
        /// 当前场景名
        /// </summary>
        public static string CurrentScene => _currentScene;

        /// <summary>
        /// 当前活跃的事件链Panel
        /// </summary>
        public static PanelEventChain ActiveEventChainPanel { get; set; }

        /// <summary>
        /// 场景变化时调用
        /// </summary>
        public static void OnSceneChanged(string sceneName)
        {
            _currentScene = sceneName;

            // Only the main menu gets a definite state here. Any other scene starts as Unknown
            // until Update detects a panel in it.
            if (sceneName == "MainMenu")
            {
                SetState(GameState.MainMenu);
            }
            else
            {
                SetState(GameState.Unknown);
            }
        }

        /// <summary>
        /// 每帧更新，检测当前界面状态
        /// </summary>
        public static void Update()
        {
            // Scenes other than these two are not probed, so their state stays whatever
            // OnSceneChanged set.
            if (_currentScene == "MainMenu")
            {
                DetectMainMenuState();
            }
            else if (_currentScene == "Game")
            {
                DetectGameState();
            }
        }

        /// <summary>
        /// Settings is checked before save/load. When neither panel is active, the state falls back
        /// to MainMenu, which also restores it after a panel closes.
        /// </summary>
        private static void DetectMainMenuState()
        {
            var panelSettings = UnityEngine.Object.FindObjectOfType<PanelSettings>();
            if (panelSettings != null && panelSettings.gameObject.activeSelf)
            {
                SetState(GameState.Settings);
                return;
            }

            var panelSaveAndLoad = UnityEngine.Object.FindObjectOfType<PanelSaveAndLoad>();
            if (panelSaveAndLoad != null && panelSaveAndLoad.gameObject.activeSelf)
            {
                SetState(GameState.SaveLoad);
                return;
            }

            SetState(GameState.MainMenu);
        }

        private static void DetectGameState()
        {
            var uiController = UnityEngine.Object.FindObjectOfType<UIController>();
            // Without the UI controller nothing is probed, and the previous state is kept for this
            // frame.
            if (uiController == null)
                return;

            // The checks run in priority order and the first active panel wins. If brainstorming
            // and dialogue panels are both active, the state is Brainstorming, so reordering these
            // blocks changes which handler takes over.
            var panelBrainstorming = UnityEngine.Object.FindObjectOfType<PanelBrainstorming>();
            if (panelBrainstorming != null && panelBrainstorming.gameObject.activeSelf)
            {
                SetState(GameState.Brainstorming);
                return;
            }

            var panelEventChain = UnityEngine.Object.FindObjectOfType<PanelEventChain>();
            if (panelEventChain != null && panelEventChain.gameObject.activeSelf)
            {
                // The panel is stored before the state changes, so code reacting to EventChain can
                // already read it.
                ActiveEventChainPanel = panelEventChain;
                SetState(GameState.EventChain);
                return;
            }

            if (uiController._panelBattle != null && uiController._panelBattle.gameObject.activeSelf)
            {
                SetState(GameState.Battle);
                return;
            }

            if (uiController._panelUI != null &&
                uiController._panelUI.gameObjectMenu != null &&
                uiController._panelUI.gameObjectMenu.activeSelf)
            {
                SetState(GameState.Settings);
                return;
            }

            var panelSettings = UnityEngine.Object.FindObjectOfType<PanelSettings>();
            if (panelSettings != null && panelSettings.gameObject.activeSelf)
            {
                SetState(GameState.Settings);
                return;
            }

            var panelSaveAndLoad = UnityEngine.Object.FindObjectOfType<PanelSaveAndLoad>();
            if (panelSaveAndLoad != null && panelSaveAndLoad.gameObject.activeSelf)
            {
                SetState(GameState.SaveLoad);
                return;
            }

            var panelArchive = UnityEngine.Object.FindObjectOfType<PanelArchive>();
            if (panelArchive != null && panelArchive.gameObject.activeSelf)
            {
                SetState(GameState.Settings);
                return;
            }

            var panelOptionList = UnityEngine.Object.FindObjectOfType<PanelOptionList>();
            if (panelOptionList != null && panelOptionList.gameObject.activeSelf)
            {
                SetState(GameState.Dialogue);
                return;
            }

            var panelDialogue = UnityEngine.Object.FindObjectOfType<PanelDialogue>();
            if (panelDialogue != null && panelDialogue.gameObject.activeSelf)
            {
                SetState(GameState.Dialogue);
                return;
            }

            // This is reached when no probed panel is active, so exploration is the default in the
            // Game scene.
            SetState(GameState.SceneInvestigation);
        }

        private static void SetState(GameState newState)
        {
            // Update calls this every frame, mostly with the same value. Returning early keeps
            // PreviousState on the last distinct state and logs a change such as MainMenu ->
            // Settings once rather than every frame.
            if (newState == _currentState)
                return;

            _previousState = _currentState;
            _currentState = newState;
            DebugLogger.LogState($"{_previousState} -> {_currentState}");
        }

        /// <summary>
        /// Both states start as Unknown and the scene as empty, so Update probes nothing until
        /// OnSceneChanged supplies a name.
        /// </summary>
        private static GameState _currentState = GameState.Unknown;
        private static GameState _previousState = GameState.Unknown;
        private static string _currentScene = "";
    }
}

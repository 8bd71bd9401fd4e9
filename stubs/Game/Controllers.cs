// Stand-in for the game's controllers, scene and save-screen entities (GYAlpha, GYAlpha.Scene,
// GYAlpha.ProfoundWorld, GYAlpha.InteractiveScript). Where the mod calls into the game, only the
// plain visible part of what the game does happens; other calls are reported on standard output.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GYAlpha.InteractiveScript;
using GYAlpha.UI;

#pragma warning disable 0169, 0414, 0649

namespace GYAlpha
{
    public class GameController : MonoBehaviour
    {
        public bool boolInMiniScene;
        public PlayerDataController playerDataController = new PlayerDataController();
    }

    public class PlayerDataController
    {
        public int intSceneDefineID;
        public Dictionary<int, InteractiveScriptOptionData> interactiveScriptOptionDataDict = new Dictionary<int, InteractiveScriptOptionData>();
        /// <summary>Points and options that the story has not opened yet.</summary>
        public HashSet<int> lockedIDs = new HashSet<int>();

        public bool IsInteractivePointInSceneInteractable(int defineID) => !lockedIDs.Contains(defineID);

        public bool IsInteractiveScriptOptionInteractable(int optionID) => !lockedIDs.Contains(optionID);
    }

    public class MouseSimulator
    {
        public Vector2 position { get; private set; }

        public void MouseMoveSimulate(int x, int y)
        {
            position = new Vector2(x, y);
        }
    }

    public class PointerController : MonoBehaviour
    {
        public MouseSimulator mouseSimulator = new MouseSimulator();
        public RectTransform rectTransformPointer;
    }

    public class MainMenuController : MonoBehaviour
    {
        public PanelNewGame panelNewGame;
        public GameObject gameObjectLoading;
    }
}

namespace GYAlpha.InteractiveScript
{
    public class InteractiveScriptOptionData
    {
        public bool boolFinished;
    }
}

namespace GYAlpha.Scene
{
    public class InteractivePointInSceneEntity : MonoBehaviour
    {
        public int defineID;
        public Text textHint;
    }

    public class InvestigationPointEntity : MonoBehaviour
    {
        public int optionID;
    }

    public class SceneController : MonoBehaviour
    {
        public GameController gameController;
        public Camera cameraScene;
        public Camera cameraMiniScene;
        private Dictionary<int, InteractivePointInSceneEntity> _interactivePointEntityInSceneDict = new Dictionary<int, InteractivePointInSceneEntity>();
        private Dictionary<int, InvestigationPointEntity> _investigationPointEntityInSceneDict = new Dictionary<int, InvestigationPointEntity>();
        private Dictionary<int, InvestigationPointEntity> _investigationPointEntityInMiniSceneDict = new Dictionary<int, InvestigationPointEntity>();

        private void OnInteractivePointEnter(InteractivePointInSceneEntity p_interactivePointInSceneEntity)
        {
        }

        public void OnInteractivePointClick(InteractivePointInSceneEntity p_interactivePointInSceneEntity)
        {
            // This stub only writes the point's ID to standard output; the game's own response to
            // the click does not run.
            Console.WriteLine("[Game] interactive point clicked: " + p_interactivePointInSceneEntity.defineID);
        }

        public void OnInvestigationPointClick(InvestigationPointEntity p_investigationPointEntity, Vector2 p_screenPosition)
        {
            // Only the option ID and position are printed here; the game's investigation handling
            // is not carried out.
            Console.WriteLine("[Game] investigation point clicked: " + p_investigationPointEntity.optionID + " at " + p_screenPosition);
        }

        public void OnMiniSceneButtonExitClick()
        {
            gameController.boolInMiniScene = false;
        }
    }
}

namespace GYAlpha.ProfoundWorld
{
    public class SaveDataEntity : MonoBehaviour
    {
        public GameObject gameObjectNew;
        public Text textNumber;
        public Text textCase;
        public Text textIndex;
        public Text textTimestamp;

        public void OnEnter()
        {
        }
    }
}

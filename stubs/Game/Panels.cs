// Stand-in for the game's UI panels (GYAlpha.UI, GYAlpha.UI.EventChain): the fields the mod
// reads and the methods it patches or calls, with only the plain visible part of the game's work.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GYAlpha.UI.EventChain;

#pragma warning disable 0169, 0414, 0649

namespace GYAlpha.UI
{
    public class UIController : MonoBehaviour
    {
        public PanelBattle _panelBattle;
        public PanelUI _panelUI;
        public GameController gameController;
        public PointerController pointerController;
    }

    public class PanelSettings : MonoBehaviour
    {
    }

    public class PanelSaveAndLoad : MonoBehaviour
    {
        public Text textTitle;
        public GameObject gameObjectDialogueBoxConfirmation;
        public Text textConfirmation;

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void ShowDialogueBoxConfirmation()
        {
            gameObjectDialogueBoxConfirmation.SetActive(true);
        }
    }

    public class PanelTop : MonoBehaviour
    {
        public void OnCaseClosed()
        {
        }

        public void ShowGameOver()
        {
        }
    }

    public class PopupInfoInPanelUI : MonoBehaviour
    {
        public Text textDescription;
        public Text textName;

        public void ShowNewArchive()
        {
        }

        public void ShowNewScene()
        {
        }
    }

    public class PanelNewGame : MonoBehaviour
    {
        public GameObject gameObjectDialogueBoxDifficulty;
    }

    public class ButtonText : MonoBehaviour
    {
        public Text text;

        private void OnEnter()
        {
        }
    }

    public class CaseCardInPanelNewGame : MonoBehaviour
    {
        public Text textName;
        public bool boolUnlocked;

        private void OnEnter()
        {
        }
    }

    public class PanelDialogue : MonoBehaviour
    {
        private IEnumerator HandleDialogueCoroutine(int p_dialogueID)
        {
            // In this stub the coroutine ends on its first step, so no dialogue is shown or
            // advanced, unlike the game's panel.
            yield break;
        }
    }

    public class PanelDialogueContentInPanelDialogue : MonoBehaviour
    {
        public Image imageName;

        private void ShowDialogueContent(string p_content)
        {
        }
    }

    public class PanelOptionList : MonoBehaviour
    {
        private void ShowInteractiveScriptOptionList()
        {
        }
    }

    public class OptionInPanelOptionListEntity : MonoBehaviour
    {
        public Text textOption;
        public int optionDefineID;

        private void OnSelect()
        {
        }
    }

    public class PanelUI : MonoBehaviour
    {
        public GameObject gameObjectMenu;
        public Text textSceneName;
        public RectTransform rectTransformScene;
        public GameObject gameObjectSceneName;
        private List<SceneInPanelUI> _sceneInPanelUIList = new List<SceneInPanelUI>();

        /// <summary>Switches between the scene-name view and the map view.</summary>
        public void OnSceneOrButtonShowOrHideClick()
        {
            gameObjectSceneName.SetActive(!gameObjectSceneName.activeSelf);
        }

        public void OnSceneClick(int p_sceneDefineID)
        {
            FindObjectOfType<GameController>().playerDataController.intSceneDefineID = p_sceneDefineID;
        }
    }

    public class SceneInPanelUI : MonoBehaviour
    {
        public Text textName;
        public int intSceneDefineID;
    }

    public class DialogueChar
    {
        public string stringCharacter;
    }

    public class ArchiveOptionInPanelBattleEntity : MonoBehaviour
    {
        public Text textName;
    }

    public class PanelBattle : MonoBehaviour
    {
        public enum BattleStage { Dialogue, PlayerChoose, PlayerCorrect, PlayerWrong, Timeout, GameOver, GameOverConfirmed }

        public BattleStage _battleStage;
        public GameObject gameObjectButtonSkip;
        private int _intBattleRound;
        private List<ArchiveOptionInPanelBattleEntity> _archiveOptionList = new List<ArchiveOptionInPanelBattleEntity>();
        private int _intFocusedArchiveOptionIndex = -1;

        public void OnButtonSkipClick()
        {
            gameObjectButtonSkip.SetActive(false);
        }

        private void FinishBattleAfterCameraBackToOrigin()
        {
        }
    }

    public class PanelDialogueContentInPanelBattle : MonoBehaviour
    {
        public void ShowDialogueContent(Queue<DialogueChar> p_dialogueCharQueue, int p_current, int p_total)
        {
        }
    }

    public class PanelBrainstorming : MonoBehaviour
    {
        public Text textTheme;

        public void OnBrainstormingCorrect()
        {
        }

        public void OnHandlingTextOptionCorrect()
        {
        }

        public void OnHandlingIconOptionCorrect()
        {
        }

        public void OnBrainstormingWrong()
        {
        }

        public void OnHandlingTextOptionWrong()
        {
        }

        public void OnHandlingIconOptionWrong()
        {
        }

        public void OnCountdownEnd()
        {
        }
    }

    public class BrainstormingTextEntity : MonoBehaviour
    {
        private string _stringText;
    }

    public class BrainstormingTextOptionEntity : MonoBehaviour
    {
        public Text textOption;
    }

    public class BrainstormingIconOptionEntity : MonoBehaviour
    {
        public Text textName;
    }

    public class PanelBrainstorming_Joycon : MonoBehaviour
    {
        public void SelectText(BrainstormingTextEntity textEntity)
        {
        }
    }

    public class PanelBrainstormingIconOption_Joycon : MonoBehaviour
    {
        public void SelectIcon(BrainstormingIconOptionEntity textEntity)
        {
        }
    }

    public class EnhancedScroller : MonoBehaviour
    {
        public int dataIndex { get; private set; }

        public void JumpToDataIndex(int dataIndex, float scrollerOffset, float cellOffset, bool useSpacing)
        {
            // Only the index is recorded here; scrollerOffset, cellOffset and useSpacing are
            // ignored and the view does not move, unlike EnhancedScroller, which scrolls to that
            // cell.
            this.dataIndex = dataIndex;
        }
    }

    public class LogData
    {
        public GameDefine.DialogueType dialogueType;
        public string stringFirst;
        public string stringSecond;
    }

    public class LogController : MonoBehaviour
    {
        public EnhancedScroller enhancedScrollerLog;
        private List<LogData> _logDataList = new List<LogData>();
    }

    public class ArchiveInGrid : MonoBehaviour
    {
        public int intDefineID = -1;

        public void OnSelect()
        {
        }
    }

    public class PanelArchive : MonoBehaviour
    {
        public enum DisplayType { Item, People, Log }

        public Toggle toggleTabItem;
        public Toggle toggleTabPeople;
        public Toggle toggleTabLog;
        public LogController logController;

        public void Show(DisplayType p_displayType)
        {
            gameObject.SetActive(true);
            toggleTabItem.isOn = p_displayType == DisplayType.Item;
            toggleTabPeople.isOn = p_displayType == DisplayType.People;
            toggleTabLog.isOn = p_displayType == DisplayType.Log;
        }

        public void OnTabChange(bool p_isOn)
        {
        }

        private void ScrollUpLog()
        {
        }

        private void ScrollDownLog()
        {
        }
    }

    public class PanelEventChain : MonoBehaviour
    {
        public Text textEventChainTitle;
        public Text textEventTipsName;
        public Text textEventTipsDescription;
        public EventChainEntity _eventChainEntity;
        public List<EventEntity> _eventEntityList = new List<EventEntity>();

        private void ShowEventChain()
        {
        }

        private void UpdateEventChainAfterIndexSet()
        {
        }

        private void ShowEventTips()
        {
        }

        private void FinishDeductionCorrectly()
        {
        }

        private void FinishDeductionIncorrectly()
        {
        }
    }
}

namespace GYAlpha.UI.EventChain
{
    public class EventInChainEntity : MonoBehaviour
    {
        public int intEventDefineID = -1;
    }

    public class EventChainEntity : MonoBehaviour
    {
        public List<EventInChainEntity> eventInChainEntityList = new List<EventInChainEntity>();
    }

    public class EventEntity : MonoBehaviour
    {
        public int intEventDefineID = -1;
    }

    public class PanelEventChain_Joycon : MonoBehaviour
    {
        public PanelEventChain panelEventChain;
        public bool isNormalMode = true;
        private int _intTopIndex = -1;

        /// <summary>Moves along all chain slots, empty ones included.</summary>
        public void ChangeTopEventInEntityInChoosing(bool next)
        {
            int count = panelEventChain._eventChainEntity.eventInChainEntityList.Count;
            _intTopIndex = (_intTopIndex + (next ? 1 : -1) + count) % count;
            GoToTop(_intTopIndex);
        }

        private void ChangeTopEventInEntity(bool next)
        {
        }

        private void GoToTop(int _tar)
        {
        }

        private void GoToUnder(int _tar)
        {
        }

        /// <summary>Enter picks an event (leaving normal mode) or places it (back to normal mode).</summary>
        private void OnKeyEnterDown()
        {
            isNormalMode = !isNormalMode;
        }

        /// <summary>Delete cancels a pick.</summary>
        private void OnKeyDeleteDown()
        {
            isNormalMode = true;
        }
    }
}

// Stand-in for the game's define data (GameDefine, GameDefineController), its Tools and
// Lean.Localization: the tables and settings the mod reads, filled by the host or a test.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class GameDefine
{
    public enum DialogueType { Normal, Thinking, Input, Monologue, Overall, SubText, Note }

    public enum EffectType { None }

    public enum AnchorType { None }

    public enum ScriptType { None }

    public enum ActionType { None }

    public enum ArchiveType { Item, People, Event }

    public enum ChapterPointType { None }

    public class DialogueEffect
    {
        public EffectType type;
        public float time;
    }

    public class DialogueBig
    {
        public string name;
        public float fadeTime;
        public bool background;
        public bool wait;
    }

    public class DialogueSmall
    {
        public string name;
        public AnchorType anchor;
        public bool frame;
    }

    public class DialogueAnimationSpeaker
    {
        public string name;
        public int move;
        public float moveTime;
        public float fadeTime;
        public int times;
        public bool wait;
    }

    public class BGM
    {
        public string name;
        public bool loop;
        public float time;
    }

    public class VolumeChange
    {
        public float value;
        public float time;
    }

    public class DialogueDefine
    {
        public int ID;
        public int connectedID;
        public string name;
        public string content;
        public string content_override;
        public DialogueType type;
        public float wait;
        public float speed;
        public bool skip;
        public bool showMenu;
        public bool voiceShort;
        public List<string> seList;
        public List<BGM> bgm;
        public VolumeChange bgmVolumeChange;
        public List<string> voiceList;
        public DialogueEffect preEffect;
        public DialogueEffect postEffect;
        public DialogueBig preBig;
        public DialogueBig postBig;
        public DialogueSmall small;
        public DialogueAnimationSpeaker preSpeaker;
        public DialogueAnimationSpeaker postSpeaker;
    }

    public class BoolChange
    {
        public int ID;
        public bool value;
    }

    public class ClickReaction
    {
        public string ID;
        public int correctID;
        public int wrongID;
        public bool force;
    }

    public class InteractiveAction
    {
        public int ID = -1;
        public ActionType type;
    }

    public class InteractiveScriptDefine
    {
        public int scriptID;
        public int optionID;
        public ScriptType scriptType;
        public string text;
        public string text_override;
        public bool isDefaultInvoked;
        public bool showInteracted;
        public bool hideInteractivePoint;
        public bool isAutoTriggerOnce;
        public bool isEnd;
        public bool isEndAll;
        public bool isEndChapter;
        public int chainID;
        public int HPCost;
        public int SP;
        public List<string> dialogueIDList;
        public List<string> repeatDialogueIDList;
        public List<int> parsedDialogueIDList;
        public List<int> parsedRepeatDialogueIDList;
        public List<BoolChange> archiveList;
        public List<BoolChange> interactiveScriptOptionList;
        public List<BoolChange> interactivePointList;
        public List<BoolChange> sceneVisibilityChangeList;
        public List<BoolChange> sceneMovabilityChangeList;
        public List<BoolChange> sceneLeaveChangeList;
        public ClickReaction clickReaction;
        public InteractiveAction interactiveAction;
        public List<int> progressCheckList;
    }

    public class ArchiveDefine
    {
        public int ID;
        public ArchiveType type;
        public string name;
        public string name_override;
        public string icon;
        public string res;
        public int miniSceneID;
        public string text;
        public string text_override;
    }

    public class ChapterDefine
    {
        public string name;
        public string name_English;
        public int startID;
        public ChapterPointType startType;
        public int endID;
        public ChapterPointType endType;
    }

    public class CaseDefine
    {
        public int ID;
        public string name;
        public string name_English;
        public string name_TraditionalChinese;
        public List<ChapterDefine> chapterList = new List<ChapterDefine>();
    }

    public class SceneDefine
    {
        public string name;
    }

    public class InteractivePointDefine
    {
        public string name;
    }
}

#pragma warning disable 0169

namespace GYAlpha
{
    public class GameDefineController
    {
        public static Dictionary<int, GameDefine.CaseDefine> caseDefineDict = new Dictionary<int, GameDefine.CaseDefine>();
        public static Dictionary<int, GameDefine.ArchiveDefine> archiveDefineDict = new Dictionary<int, GameDefine.ArchiveDefine>();
        public static Dictionary<int, GameDefine.SceneDefine> sceneDefineDict = new Dictionary<int, GameDefine.SceneDefine>();
        public static Dictionary<int, GameDefine.InteractivePointDefine> interactivePointDefineDict = new Dictionary<int, GameDefine.InteractivePointDefine>();
        public static Dictionary<int, GameDefine.InteractiveScriptDefine> interactiveScriptOptionDefineDict = new Dictionary<int, GameDefine.InteractiveScriptDefine>();
        public static Dictionary<int, GameDefine.DialogueDefine> dialogueDefineDict = new Dictionary<int, GameDefine.DialogueDefine>();

        // The whole release's tables, loaded only in a full release build; null otherwise.
        private static Dictionary<int, List<Dictionary<int, GameDefine.DialogueDefine>>> _dialogueDefineDictFullRelease;
        private static Dictionary<int, GameDefine.DialogueDefine> _dialogueDefineDictGlobal;
        private static Dictionary<int, List<Dictionary<int, GameDefine.InteractiveScriptDefine>>> _interactiveScriptOptionDefineDictFullRelease;
        private static Dictionary<int, Dictionary<int, GameDefine.ArchiveDefine>> _archiveDefineDictFullRelease;
        private static Dictionary<int, GameDefine.ArchiveDefine> _archiveDefineDictGlobal;
    }

    public static class Tools
    {
        public static bool resolutionScaleByWidth = true;

        /// <summary>The game's language setting, kept in PlayerPrefs.</summary>
        public static string settingsLanguage
        {
            get { return PlayerPrefs.GetString("SETTINGS_LANGUAGE", ""); }
            set { PlayerPrefs.SetString("SETTINGS_LANGUAGE", value); }
        }

        public static string StripHTMLMarkup(string text) => Regex.Replace(text, "<[^>]+>", "");
    }
}

namespace Lean.Localization
{
    public class LeanLocalization
    {
        public static string CurrentLanguage { get; private set; }

        /// <summary>
        /// This stub only stores the name in a static property; Lean Localization's
        /// SetCurrentLanguageAll also refreshes the translated text.
        /// </summary>
        public static void SetCurrentLanguageAll(string newLanguage)
        {
            CurrentLanguage = newLanguage;
        }
    }
}

/*
 * Drives the accessibility mod through the game's archive, debate battle, brainstorming and
 * event-chain panels, and through its F9 script dump, F10 picture dump and pointer parking,
 * checking the lines it speaks. Each test starts from GameScene and builds panel components with
 * Make and Label. Private state is set by SetField, and private methods are invoked by Call. Press
 * runs frames with one key name per frame, where an empty name presses nothing, and returns what
 * was spoken; Spoken gathers the lines said during one action. Announcements that depend on a
 * panel's state appear on a frame, while the panel methods called here speak at once. The dump
 * tests write under Mods in the working folder and then read back the JSON, PNG and text files.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using GYAlpha;
using GYAlpha.UI;
using GYAlpha.UI.EventChain;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static MohismAccessibility.Tests.ModRun;

namespace MohismAccessibility.Tests
{
    /// <summary>Jobs M12-M18: archive, battle, brainstorming, event chain, script and picture dumps, pointer parking.</summary>
    public class FlowTests
    {
        [Fact]
        public void M12_ArchiveTabsSelectionAndLog()
        {
            GameScene();
            // The name file is written before F5 is pressed. The log line checked at the end shows
            // the key name_Li spoken as 李捕头.
            File.WriteAllText(Path.Combine(ModDir, "language", "CN", "character_names.json"), "{\"name_Li\": \"李捕头\"}");
            Press("F5");
            var archive = Make<PanelArchive>(null, "archive", false);
            archive.toggleTabItem = Make<Toggle>(archive);
            archive.toggleTabPeople = Make<Toggle>(archive);
            archive.toggleTabLog = Make<Toggle>(archive);
            archive.logController = Make<LogController>(archive);
            archive.logController.enhancedScrollerLog = Make<EnhancedScroller>(archive.logController);
            // There are four log entries, oldest first. Monologue is spoken with 旁白 in front, Note
            // with 内心, Thinking with no prefix, and the last entry with its speaker's name.
            GetField<List<LogData>>(archive.logController, "_logDataList").AddRange(new[]
            {
                new LogData { dialogueType = GameDefine.DialogueType.Monologue, stringSecond = "夜深了" },
                new LogData { dialogueType = GameDefine.DialogueType.Note, stringSecond = "有蹊跷" },
                new LogData { dialogueType = GameDefine.DialogueType.Thinking, stringFirst = "他在撒谎" },
                new LogData { stringFirst = "name_Li", stringSecond = "站住" },
            });

            Assert.Equal(new[] { "Speak 1 档案, 物品" }, Spoken(() => archive.Show(PanelArchive.DisplayType.Item)));
            archive.toggleTabItem.isOn = false;
            archive.toggleTabPeople.isOn = true;
            Assert.Equal(new[] { "Speak 1 人物" }, Spoken(() => archive.OnTabChange(true)));
            // Only the tab being switched on is announced; OnTabChange(false) stays silent.
            Assert.Empty(Spoken(() => archive.OnTabChange(false)));

            // The "\\n" is a backslash and an n in the text itself, and is spoken as a space, as
            // in "温润 有字".
            GameDefineController.archiveDefineDict[40] = new GameDefine.ArchiveDefine { name = "玉佩", name_override = "", text = "温润\\n有字" };
            var cell = Make<ArchiveInGrid>(archive);
            // A cell whose intDefineID is still unset says nothing.
            Assert.Empty(Spoken(cell.OnSelect));
            cell.intDefineID = 40;
            Assert.Equal(new[] { "Speak 1 玉佩, 温润 有字" }, Spoken(cell.OnSelect));

            archive.toggleTabPeople.isOn = false;
            archive.toggleTabLog.isOn = true;
            // Opening the log tab gives the count and then the newest entry, which is 4 of 4.
            Assert.Equal(new[] { "Speak 1 记录, 共4条记录, 李捕头: 站住, 第4条，共4条" }, Spoken(() => archive.OnTabChange(true)));
            // Scrolling down from the last entry stays there silently.
            Assert.Empty(Spoken(() => Call(archive, "ScrollDownLog")));
            // Four ScrollUp calls give only three lines: the fourth, already at entry 1, is
            // silent, and dataIndex stays at 0.
            Assert.Equal(new[] { "Speak 0 他在撒谎, 第3条，共4条", "Speak 0 内心: 有蹊跷, 第2条，共4条", "Speak 0 旁白: 夜深了, 第1条，共4条" },
                Spoken(() => { for (int i = 0; i < 4; i++) Call(archive, "ScrollUpLog"); }));
            Assert.Equal(0, archive.logController.enhancedScrollerLog.dataIndex);
            Assert.Equal(new[] { "Speak 0 内心: 有蹊跷, 第2条，共4条" }, Spoken(() => Call(archive, "ScrollDownLog")));
            Assert.Equal(1, archive.logController.enhancedScrollerLog.dataIndex);
        }

        [Fact]
        public void M13_BattleStagesRoundsEvidenceAndVictory()
        {
            var s = GameScene();
            var battle = s.UI._panelBattle = Make<PanelBattle>();
            battle.gameObjectButtonSkip = Make<Transform>(battle, "skip").gameObject;
            // The first frame with the battle panel announces the start and the skip hint. Space
            // then skips and hides the skip button.
            Assert.Equal(new[] { "Speak 0 舌战开始", "Speak 0 正在进入墨家玄境，回车或空格可跳过。" }, Press(""));
            Assert.Equal(new[] { "Speak 1 已跳过" }, Press("Space"));
            Assert.False(battle.gameObjectButtonSkip.activeSelf);

            var evidence = GetField<List<ArchiveOptionInPanelBattleEntity>>(battle, "_archiveOptionList");
            foreach (string name in new[] { "玉佩", "腰牌" })
            {
                var option = Make<ArchiveOptionInPanelBattleEntity>(battle);
                option.textName = Label(option, name);
                evidence.Add(option);
            }
            battle._battleStage = PanelBattle.BattleStage.PlayerChoose;
            SetField(battle, "_intFocusedArchiveOptionIndex", 0);
            SetField(battle, "_intBattleRound", 1);
            // A single frame in PlayerChoose speaks the instructions with the evidence count, the
            // focused item numbered from 1, and the round.
            Assert.Equal(new[] { "Speak 0 选择证据，共2个，上下键切换，回车选择", "Speak 1 1:玉佩", "Speak 1 第1回合" }, Press(""));
            SetField(battle, "_intFocusedArchiveOptionIndex", 1);
            // After the focus moves, only the new item is spoken over two frames. The unchanged
            // round is not repeated.
            Assert.Equal(new[] { "Speak 1 2:腰牌" }, Press("", ""));

            var stages = new[] { (PanelBattle.BattleStage.PlayerCorrect, "Speak 1 正确！"), (PanelBattle.BattleStage.PlayerWrong, "Speak 1 错误！"),
                (PanelBattle.BattleStage.Timeout, "Speak 0 时间到！"), (PanelBattle.BattleStage.GameOver, "Speak 0 游戏结束") };
            foreach (var (stage, said) in stages)
            {
                battle._battleStage = stage;
                // Each stage is announced once, on the first frame after it is set.
                Assert.Equal(new[] { said }, Press(""));
            }

            var line = Make<PanelDialogueContentInPanelBattle>(battle);
            var chars = new Queue<DialogueChar>("你在说谎".Select(c => new DialogueChar { stringCharacter = c.ToString() }));
            Press("", "", "", "");
            // The queued characters are joined into the line, followed by 论点1共3 built from the
            // arguments 1 and 3.
            Assert.Equal(new[] { "Speak 0 你在说谎，论点1共3" }, Spoken(() => line.ShowDialogueContent(chars, 1, 3)));
            Assert.Equal(new[] { "Speak 0 舌战胜利" }, Spoken(() => Call(battle, "FinishBattleAfterCameraBackToOrigin")));
        }

        [Fact]
        public void M14_BrainstormingOptionsAndResults()
        {
            GameScene();
            var panel = Make<PanelBrainstorming>();
            panel.textTheme = Label(panel, "谁是凶手");
            // The first frame with the panel present speaks the start and the theme label.
            Assert.Equal(new[] { "Speak 0 头脑风暴开始", "Speak 0 谁是凶手" }, Press(""));

            EventSystem.current = Make<EventSystem>();
            var option = Make<BrainstormingTextOptionEntity>(panel);
            option.textOption = Label(option, "管家");
            EventSystem.current.currentSelectedGameObject = option.gameObject;
            // The option selected in the EventSystem is spoken once across two frames.
            Assert.Equal(new[] { "Speak 1 管家" }, Press("", ""));

            var floating = Make<BrainstormingTextEntity>(panel);
            SetField(floating, "_stringText", "血迹");
            // The floating text is spoken from its private _stringText when the controller selects
            // it.
            Assert.Equal(new[] { "Speak 1 血迹" }, Spoken(() => Make<PanelBrainstorming_Joycon>(panel).SelectText(floating)));
            var icon = Make<BrainstormingIconOptionEntity>(panel);
            icon.textName = Label(icon, "匕首");
            Assert.Equal(new[] { "Speak 1 匕首" }, Spoken(() => Make<PanelBrainstormingIconOption_Joycon>(panel).SelectIcon(icon)));

            // Both correct handlers say 正确！, both wrong handlers say 错误！, and the countdown end
            // says 时间到！.
            Assert.Equal(new[] { "Speak 0 正确！", "Speak 0 正确！", "Speak 0 错误！", "Speak 0 错误！", "Speak 0 时间到！" }, Spoken(() =>
            {
                panel.OnBrainstormingCorrect();
                panel.OnHandlingIconOptionCorrect();
                panel.OnBrainstormingWrong();
                panel.OnHandlingTextOptionWrong();
                panel.OnCountdownEnd();
            }));
            panel.gameObject.SetActive(false);
            // After the panel is deactivated, the next frame announces that brainstorming is over.
            Assert.Equal("Speak 0 头脑风暴结束", Press("")[0]);
        }

        [Fact]
        public void M15_EventChainSlotsListSelectionTipsAndDeduction()
        {
            GameScene();
            GameDefineController.archiveDefineDict[100] = new GameDefine.ArchiveDefine { name = "血书", text = "写着名字" };
            // Event 101 has empty text. The next check shows that an empty description is left out
            // rather than spoken as a trailing comma.
            GameDefineController.archiveDefineDict[101] = new GameDefine.ArchiveDefine { name = "脚印", text = "" };
            var panel = Make<PanelEventChain>();
            panel.textEventChainTitle = Label(panel, "谁进过书房");
            panel.textEventTipsName = Label(panel, "脚印");
            panel.textEventTipsDescription = Label(panel, "泥土");
            panel._eventChainEntity = Make<EventChainEntity>(panel);
            foreach (int id in new[] { 100, -1 })
            {
                var slot = Make<EventInChainEntity>(panel);
                slot.intEventDefineID = id;
                panel._eventChainEntity.eventInChainEntityList.Add(slot);
            }
            var listed = Make<EventEntity>(panel);
            listed.intEventDefineID = 101;
            panel._eventEntityList.Add(listed);
            var joycon = Make<PanelEventChain_Joycon>(panel);
            joycon.panelEventChain = panel;

            // Only the start is checked; the spoken introduction goes on past the first sentence.
            Assert.StartsWith("Speak 0 事件链推演。", Press("")[0]);
            Call(panel, "ShowEventChain");
            // ShowEventChain records this panel as the active event chain in AccessStateManager.
            Assert.Same(panel, AccessStateManager.ActiveEventChainPanel);
            Assert.Equal(new[] { "Speak 1 谁进过书房" }, Spoken(() => Call(panel, "UpdateEventChainAfterIndexSet")));

            // All slots, the empty one included, then back round.
            Assert.Equal(new[] { "Speak 1 血书, 写着名字", "Speak 1 空", "Speak 1 血书, 写着名字" },
                Spoken(() => { for (int i = 0; i < 3; i++) Call(joycon, "ChangeTopEventInEntity", true); }));
            // Moving to list item 0 speaks event 101's name alone, because its text is empty.
            Assert.Equal(new[] { "Speak 1 脚印" }, Spoken(() => Call(joycon, "GoToUnder", 0)));
            // Tips right after an announced event are dropped once.
            Assert.Equal(new[] { "Speak 1 脚印, 泥土" }, Spoken(() => { Call(panel, "ShowEventTips"); Call(panel, "ShowEventTips"); }));

            // Five key calls give four lines. Enter selects, Enter places, Enter selects again,
            // Delete cancels, and the second Delete, with nothing selected, is silent.
            Assert.Equal(new[] { "Speak 1 已选中", "Speak 1 已放置", "Speak 1 已选中", "Speak 1 已取消" }, Spoken(() =>
            {
                foreach (string key in new[] { "OnKeyEnterDown", "OnKeyEnterDown", "OnKeyEnterDown", "OnKeyDeleteDown", "OnKeyDeleteDown" })
                    Call(joycon, key);
            }));
            Assert.Equal(new[] { "Speak 0 推演成功！", "Speak 0 推演失败！" },
                Spoken(() => { Call(panel, "FinishDeductionCorrectly"); Call(panel, "FinishDeductionIncorrectly"); }));
            panel.gameObject.SetActive(false);
            // Closing the panel is announced as the end on the next frame.
            Assert.Equal("Speak 0 事件链结束", Press("")[0]);
        }

        [Fact]
        public void M16_ScriptDumpOncePerSession()
        {
            GameScene();
            // The dump folder is resolved against the working folder, the same place the mod
            // writes to.
            string dir = Path.GetFullPath(Path.Combine("Mods", "script_dump"));
            var dialogue = new GameDefine.DialogueDefine { ID = 1, name = "name_Li", content = "他说\"站住\"", speed = 0.5f, seList = new List<string> { "door" } };
            var script = new GameDefine.InteractiveScriptDefine { scriptID = 2, text = "查看", parsedDialogueIDList = new List<int> { 1 }, interactiveAction = new GameDefine.InteractiveAction() };
            var archive = new GameDefine.ArchiveDefine { ID = 3, name = "玉佩" };
            GameDefineController.dialogueDefineDict[1] = dialogue;
            GameDefineController.interactiveScriptOptionDefineDict[2] = script;
            GameDefineController.archiveDefineDict[3] = archive;
            GameDefineController.caseDefineDict[1] = new GameDefine.CaseDefine { ID = 1, name = "第一案", chapterList = { new GameDefine.ChapterDefine { name = "序" } } };

            // The archive count comes from the static table itself, since GameScene and other
            // tests also add archives to it.
            Assert.Equal(new[] { "Speak 0 Script dump complete: 1 dialogues, 1 scripts, " + GameDefineController.archiveDefineDict.Count + " archives" }, Press("F9"));
            // A second F9 in the same session is refused with a message and writes nothing.
            Assert.Equal(new[] { "Speak 0 Script already dumped" }, Press("F9"));
            var json = new[] { "dialogues", "scripts", "archives", "cases" }.Select(f => JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, f + ".json"))).RootElement).ToArray();
            // Quotes inside a dialogue survive in the JSON. Plain tables are keyed under "current"
            // and then by ID.
            Assert.Equal("他说\"站住\"", json[0].GetProperty("current").GetProperty("1").GetProperty("content").GetString());
            Assert.Equal("序", json[3].GetProperty("1").GetProperty("chapters")[0].GetProperty("name").GetString());

            // The full release's tables, when the game has them, are dumped instead.
            SetField(typeof(ScriptDumper), "_dumped", false);
            var fields = typeof(GameDefineController);
            // Case 1 has two chapters of dialogue. Chapter 0 is empty and gets no key, chapter 1
            // holds dialogue 1, and the global table holds dialogue 9, giving 2 dialogues in
            // "global" and "case_1_chapter_1". Scripts are grouped per chapter and archives per
            // case, and the empty global archive table gets no key.
            SetField(fields, "_dialogueDefineDictFullRelease", new Dictionary<int, List<Dictionary<int, GameDefine.DialogueDefine>>> { [1] = new List<Dictionary<int, GameDefine.DialogueDefine>> { new Dictionary<int, GameDefine.DialogueDefine>(), new Dictionary<int, GameDefine.DialogueDefine> { [1] = dialogue } } });
            SetField(fields, "_dialogueDefineDictGlobal", new Dictionary<int, GameDefine.DialogueDefine> { [9] = dialogue });
            SetField(fields, "_interactiveScriptOptionDefineDictFullRelease", new Dictionary<int, List<Dictionary<int, GameDefine.InteractiveScriptDefine>>> { [1] = new List<Dictionary<int, GameDefine.InteractiveScriptDefine>> { new Dictionary<int, GameDefine.InteractiveScriptDefine> { [2] = script } } });
            SetField(fields, "_archiveDefineDictFullRelease", new Dictionary<int, Dictionary<int, GameDefine.ArchiveDefine>> { [1] = new Dictionary<int, GameDefine.ArchiveDefine> { [3] = archive } });
            SetField(fields, "_archiveDefineDictGlobal", new Dictionary<int, GameDefine.ArchiveDefine>());
            try
            {
                Assert.Equal(new[] { "Speak 0 Script dump complete: 2 dialogues, 1 scripts, 1 archives" }, Press("F9"));
                json = new[] { "dialogues", "scripts", "archives" }.Select(f => JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, f + ".json"))).RootElement).ToArray();
                Assert.Equal(new[] { "global", "case_1_chapter_1" }, json[0].EnumerateObject().Select(p => p.Name));
                Assert.Equal("case_1_chapter_0", json[1].EnumerateObject().Single().Name);
                Assert.Equal("case_1", json[2].EnumerateObject().Single().Name);
            }
            finally
            {
                // The full-release tables are set back to null, so later tests go back to dumping
                // the plain tables.
                foreach (string field in new[] { "_dialogueDefineDictFullRelease", "_dialogueDefineDictGlobal", "_interactiveScriptOptionDefineDictFullRelease", "_archiveDefineDictFullRelease", "_archiveDefineDictGlobal" })
                    SetField(fields, field, null);
            }
        }

        [Fact]
        public void M17_PictureDumpSavesPngsAndPrefabInfo()
        {
            GameScene();
            string dir = Path.GetFullPath(Path.Combine("Mods", "dialogue_pictures"));
            // Old output is removed so the files read below come from this run.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            // The slash in the texture name becomes an underscore in the file name, cg_01.png.
            var texture = new Texture2D(2, 1) { name = "cg/01" };
            // Two pixels in one row: opaque red, then blue at alpha 128.
            texture.SetPixels32(new[] { new Color32(255, 0, 0, 255), new Color32(0, 0, 255, 128) });
            Resources.Add("UI/DialoguePicture", texture);
            var prefab = new GameObject("picture_prefab");
            prefab.AddComponent<Image>();
            var caption = new GameObject("caption");
            // The caption is a child of the prefab and is inactive, yet it still appears in
            // prefab_info.txt.
            caption.transform.parent = prefab.transform;
            caption.AddComponent<Text>().text = "雨夜";
            caption.SetActive(false);
            Resources.Add("UI/DialoguePicture", prefab);
            prefab.transform.parent = Make<Transform>(null, "resources", false).transform;

            Assert.Equal(new[] { "Speak 0 Prefab inspection done: 1 prefabs, see prefab_info.txt and log" }, Press("F10"));
            Assert.Equal(new[] { "Speak 0 Dialogue pictures already dumped" }, Press("F10"));
            byte[] png = File.ReadAllBytes(Path.Combine(dir, "cg_01.png"));
            // The PNG signature is followed by the IHDR length, 13, as four big-endian bytes.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13 }, png.Take(12));
            // The IDAT data starts at 8 (signature) + 25 (IHDR chunk) + 8 (IDAT length and type) =
            // 41. The last 16 bytes are the IDAT CRC (4) and the IEND chunk (12).
            using var pixels = new ZLibStream(new MemoryStream(png, 41, png.Length - 41 - 16), CompressionMode.Decompress);
            var row = new byte[9];
            pixels.ReadExactly(row);
            // The one row is filter byte 0, then R, G, B, A for each of the two pixels.
            Assert.Equal(new byte[] { 0, 255, 0, 0, 255, 0, 0, 255, 128 }, row);
            string info = File.ReadAllText(Path.Combine(dir, "prefab_info.txt"));
            Assert.Contains("## picture_prefab", info);
            Assert.Contains("  Component: Image", info);
            Assert.Contains("  > caption: [Text]", info);
            Assert.Contains("  TEXT: \"雨夜\" (on caption)", info);
        }

        [Fact]
        public void M18_PointerParksTopLeftOnStateChange()
        {
            var s = GameScene();
            s.Pointer.mouseSimulator.MouseMoveSimulate(500, 500);
            Press("");
            Make<PanelDialogue>();
            Press("", "");
            // After the dialogue panel appears, the pointer is parked at x 10 and y 1070, which is
            // 10 pixels below the top of a 1080-pixel screen measured from the bottom.
            Assert.Equal((10f, 1070f), (s.Pointer.mouseSimulator.position.x, s.Pointer.mouseSimulator.position.y));
            s.Pointer.mouseSimulator.MouseMoveSimulate(500, 500);
            Press("");
            // With no change of state, a new pointer position is left alone.
            Assert.Equal(500f, s.Pointer.mouseSimulator.position.x);
        }
    }
}

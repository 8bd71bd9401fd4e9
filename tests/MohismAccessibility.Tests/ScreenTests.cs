/*
 * Drives single game screens and checks what the mod announces or which state it derives:
 * screen-state detection, main menu, settings controls, save/load, case-closed and popups,
 * dialogue, scene investigation points and the map. Each test builds bare game objects with Make
 * and Label and sets the fields the game would set. It then either calls a game method directly so
 * the mod's Harmony patches fire, or runs frames with Press so the mod's per-frame update reads
 * the scene. Many announcements come a frame after the change, which is why several checks run one
 * or two empty frames. Clear and GameScene reset objects and scene first, so no test sees
 * another's panels.
 */
using System.Collections.Generic;
using System.IO;
using GYAlpha;
using GYAlpha.InteractiveScript;
using GYAlpha.ProfoundWorld;
using GYAlpha.Scene;
using GYAlpha.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static MohismAccessibility.Tests.ModRun;

namespace MohismAccessibility.Tests
{
    /// <summary>Jobs M5-M11: screen state, main menu, settings, save/load, dialogue, scene investigation, map.</summary>
    public class ScreenTests
    {
        /// <summary>
        /// Runs one empty frame so the mod re-reads the scene, then returns the state it settled
        /// on.
        /// </summary>
        private static GameState StateAfterFrame()
        {
            Press("");
            return AccessStateManager.CurrentState;
        }

        [Fact]
        public void M5_StateFollowsActivePanelsInPriorityOrder()
        {
            Clear("MainMenu");
            // In the main menu, no panel gives MainMenu, a save/load panel gives SaveLoad, and
            // settings made after it gives Settings.
            Assert.Equal(GameState.MainMenu, StateAfterFrame());
            var saveLoad = Make<PanelSaveAndLoad>();
            Assert.Equal(GameState.SaveLoad, StateAfterFrame());
            var settings = Make<PanelSettings>();
            Assert.Equal(GameState.Settings, StateAfterFrame());

            var s = GameScene();
            // The Game scene with no panel open is SceneInvestigation.
            Assert.Equal(GameState.SceneInvestigation, StateAfterFrame());
            var panels = new List<Component>();
            // Each panel made active outranks all the ones before it.
            Assert.Equal(GameState.Dialogue, Open(panels, Make<PanelDialogue>()));
            Assert.Equal(GameState.Dialogue, Open(panels, Make<PanelOptionList>()));
            // The archive panel counts as Settings.
            Assert.Equal(GameState.Settings, Open(panels, Make<PanelArchive>()));
            Assert.Equal(GameState.SaveLoad, Open(panels, Make<PanelSaveAndLoad>()));
            Assert.Equal(GameState.Settings, Open(panels, Make<PanelSettings>()));
            s.PanelUI.gameObjectMenu.SetActive(true);
            Assert.Equal(GameState.Settings, StateAfterFrame());
            // A battle panel set on the UI controller outranks every panel so far, with its skip
            // button inactive.
            s.UI._panelBattle = Make<PanelBattle>();
            s.UI._panelBattle.gameObjectButtonSkip = Make<Transform>(null, "skip", false).gameObject;
            Assert.Equal(GameState.Battle, StateAfterFrame());
            Assert.Equal(GameState.EventChain, Open(panels, Make<PanelEventChain>()));
            Assert.Equal(GameState.Brainstorming, Open(panels, Make<PanelBrainstorming>()));

            // Closing the top panel gives the state back to the next one.
            panels[panels.Count - 1].gameObject.SetActive(false);
            Assert.Equal(GameState.EventChain, StateAfterFrame());
            Clear("Game");
        }

        /// <summary>
        /// Records the panel so the test can close the newest one later, then reads the state after
        /// a frame.
        /// </summary>
        private static GameState Open(List<Component> panels, Component panel)
        {
            panels.Add(panel);
            return StateAfterFrame();
        }

        [Fact]
        public void M6_MainMenuAnnouncements()
        {
            Clear("MainMenu");
            var menu = Make<MainMenuController>();
            menu.panelNewGame = Make<PanelNewGame>(menu, "newGame", false);
            menu.panelNewGame.gameObjectDialogueBoxDifficulty = Make<Transform>(menu.panelNewGame, "difficulty", false).gameObject;
            Label(menu.panelNewGame.gameObjectDialogueBoxDifficulty.transform, "请选择难度");
            menu.gameObjectLoading = Make<Transform>(menu, "loading", false).gameObject;
            Label(menu.gameObjectLoading.transform, "正在加载");

            menu.panelNewGame.gameObject.SetActive(true);
            // Over two frames after the new-game panel opens, the chapter-selection title is
            // spoken once.
            Assert.Equal(new[] { "Speak 0 章节选择" }, Press("", ""));
            menu.panelNewGame.gameObjectDialogueBoxDifficulty.SetActive(true);
            // The difficulty box is read by the label inside it.
            Assert.Equal(new[] { "Speak 1 请选择难度" }, Press("", ""));
            menu.gameObjectLoading.SetActive(true);
            Assert.Equal(new[] { "Speak 1 正在加载" }, Press("", ""));

            // With no text component set, entering the button reads its GameObject name.
            var button = Make<ButtonText>(null, "button_start_game");
            Assert.Equal(new[] { "Speak 1 button_start_game" }, Spoken(() => Call(button, "OnEnter")));
            button.text = Label(button, "开始游戏");
            Assert.Equal(new[] { "Speak 1 开始游戏" }, Spoken(() => Call(button, "OnEnter")));
            button.text.text = "按钮文本";
            // When the label holds exactly 按钮文本, entering speaks nothing.
            Assert.Empty(Spoken(() => Call(button, "OnEnter")));

            var card = Make<CaseCardInPanelNewGame>();
            card.textName = Label(card, "第二案");
            // A card whose boolUnlocked is false gets a locked marker after its name.
            Assert.Equal(new[] { "Speak 1 第二案 (已锁定)" }, Spoken(() => Call(card, "OnEnter")));
            card.boolUnlocked = true;
            Assert.Equal(new[] { "Speak 1 第二案" }, Spoken(() => Call(card, "OnEnter")));
        }

        [Fact]
        public void M7_SettingsReadGroupLabelAndValue()
        {
            Clear("MainMenu");
            Make<PanelSettings>();
            // Selection is read from EventSystem.current, so one must exist.
            EventSystem.current = Make<EventSystem>();
            var group = Make<Transform>(null, "audio");
            Label(group, "音频");
            var toggle = Make<Toggle>(group, "mute");
            Label(toggle, "静音");
            var slider = Make<Slider>(group, "music");
            Label(slider, "音乐");
            slider.value = 0.5f;

            EventSystem.current.currentSelectedGameObject = toggle.gameObject;
            // The parent's label comes first, then the control's own label and its state.
            Assert.Equal(new[] { "Speak 1 音频 静音: 未选中" }, Press(""));
            toggle.isOn = true;
            // A change to the selected toggle reads only the new state, once over two frames.
            Assert.Equal(new[] { "Speak 0 已选中" }, Press("", ""));
            toggle.isOn = false;
            Assert.Empty(Press(""));

            EventSystem.current.currentSelectedGameObject = slider.gameObject;
            Assert.Equal(new[] { "Speak 1 音频 音乐: 50%" }, Press(""));
            slider.value = 0.504f;
            // 0.504 still shows as 50%, so no change is spoken.
            Assert.Empty(Press(""));
            slider.value = 0.8f;
            Assert.Equal(new[] { "Speak 0 80%" }, Press("", ""));

            // The percentage counts from the slider's minimum, which may lie below zero.
            var balance = Make<Slider>(group, "balance");
            Label(balance, "平衡");
            balance.minValue = -1f;
            balance.value = -0.5f;
            EventSystem.current.currentSelectedGameObject = balance.gameObject;
            // With the default maximum of 1, (-0.5 - -1) / (1 - -1) = 0.25 gives 25%; the value
            // 0.5 below gives 1.5 / 2 = 75%.
            Assert.Equal(new[] { "Speak 1 音频 平衡: 25%" }, Press(""));
            balance.value = 0.5f;
            Assert.Equal(new[] { "Speak 0 75%" }, Press("", ""));
        }

        [Fact]
        public void M8_SaveLoadCaseClosedGameOverAndPopups()
        {
            Clear("MainMenu");
            var panel = Make<PanelSaveAndLoad>(null, "saveLoad", false);
            panel.textTitle = Label(panel, "读取存档");
            panel.gameObjectDialogueBoxConfirmation = Make<Transform>(panel, "confirm", false).gameObject;
            panel.textConfirmation = Label(panel.gameObjectDialogueBoxConfirmation.transform, "确定覆盖此存档吗？");
            // Show reads the panel's title at once.
            Assert.Equal(new[] { "Speak 0 读取存档" }, Spoken(panel.Show));

            var slot = Make<SaveDataEntity>(panel);
            slot.gameObjectNew = Make<Transform>(slot, "new", false).gameObject;
            slot.textNumber = Label(slot, "3");
            slot.textCase = Label(slot, "第一案");
            slot.textIndex = Label(slot, "第二章");
            slot.textTimestamp = Label(slot, "2026/12/13 12:00");
            // Read one frame later, and only the last slot entered in a frame.
            Assert.Empty(Spoken(slot.OnEnter));
            // The slot entered last is read on the next frame as number, case, index text and
            // timestamp, joined with commas.
            Assert.Equal(new[] { "Speak 0 存档 3, 第一案, 第二章, 2026/12/13 12:00" }, Press(""));
            slot.textNumber.text = "速";
            slot.OnEnter();
            // The number text 速 is read as a quick-save slot instead of a numbered one.
            Assert.Equal(new[] { "Speak 0 快速存档, 第一案, 第二章, 2026/12/13 12:00" }, Press("", ""));
            slot.gameObjectNew.SetActive(true);
            slot.OnEnter();
            // An active gameObjectNew marks the slot as empty, and its other texts are not read.
            Assert.Equal(new[] { "Speak 0 空存档位" }, Press(""));

            Assert.Equal(new[] { "Speak 0 确定覆盖此存档吗？" }, Spoken(panel.ShowDialogueBoxConfirmation));

            var top = Make<PanelTop>();
            Assert.Equal(new[] { "Speak 0 案件结束，是否保存？" }, Spoken(top.OnCaseClosed));
            Assert.Equal(new[] { "Speak 0 游戏结束" }, Spoken(top.ShowGameOver));
            var popup = Make<PopupInfoInPanelUI>();
            popup.textName = Label(popup, "玉佩");
            popup.textDescription = Label(popup, "获得新档案");
            // The description is read before the name.
            Assert.Equal(new[] { "Speak 0 获得新档案, 玉佩" }, Spoken(popup.ShowNewArchive));
            popup.textName.text = "后院";
            popup.textDescription.text = "";
            // An empty description still leaves the separating comma.
            Assert.Equal(new[] { "Speak 0 , 后院" }, Spoken(popup.ShowNewScene));
        }

        [Fact]
        public void M9_DialogueLinesNamesDescriptionsAndOptions()
        {
            var s = GameScene();
            // Both lookup files are overwritten and F5 reloads them, so only name_Li and
            // description 8 are known.
            string names = Path.Combine(ModDir, "language", "CN", "character_names.json");
            string descriptions = Path.Combine(ModDir, "language", "CN", "visual_descriptions.json");
            File.WriteAllText(names, "{\n  \"name_Li\": \"李捕头\"\n}");
            File.WriteAllText(descriptions, "{\n  \"8\": \"雨夜\"\n}");
            Press("F5");

            var dialogue = Make<PanelDialogue>();
            var content = Make<PanelDialogueContentInPanelDialogue>(dialogue);
            // The speaker key is the name of the GameObject holding the name image.
            content.imageName = Make<Image>(content, "name_Wang");
            Press("");
            // The number passed here is the dialogue ID that F8 and the visual descriptions use.
            Call(dialogue, "HandleDialogueCoroutine", 7);
            // An unknown speaker is added to the name file and read without its prefix; markup is
            // stripped and the same line again in one frame is dropped.
            Press("", "", "");
            // The speech log stores one entry per text line, so the spoken newline comes back as
            // two entries and is joined again.
            Assert.Equal("Speak 0 Wang: 你好\n世界", string.Join("\n", Spoken(() =>
            {
                Call(content, "ShowDialogueContent", "<color=red>你好</color>\\n世界");
                Call(content, "ShowDialogueContent", "<color=red>你好</color>\\n世界");
            })));
            Assert.Contains("\"name_Wang\": \"\"", File.ReadAllText(names));
            // R repeats the last dialogue line in full.
            Assert.Equal("Speak 0 Wang: 你好\n世界", string.Join("\n", Press("R")));

            // F8 adds the current dialogue ID 7 with an empty description; a second press finds it
            // already there.
            Assert.Equal(new[] { "Speak 0 ID 7 已添加" }, Press("F8"));
            Assert.Contains("\"7\": \"\"", File.ReadAllText(descriptions));
            Assert.Equal(new[] { "Speak 0 ID 7 已存在" }, Press("F8"));

            // A known speaker with a visual description; a line given by the player's key interrupts.
            Call(dialogue, "HandleDialogueCoroutine", 8);
            content.imageName.name = "name_Li";
            // After Return, the next dialogue line is logged with 1 instead of 0 and gains the
            // description of ID 8 before the known name.
            Press("Return");
            Assert.Equal(new[] { "Speak 1 雨夜。李捕头: 站住" }, Spoken(() => Call(content, "ShowDialogueContent", "站住")));

            var options = Make<PanelOptionList>();
            var ask = Make<OptionInPanelOptionListEntity>(options);
            ask.textOption = Label(ask, "询问");
            var look = Make<OptionInPanelOptionListEntity>(options);
            look.textOption = Label(look, "查看");
            look.optionDefineID = 12;
            // Option 12 is marked finished in player data, which the mod reads as already
            // investigated.
            s.Game.playerDataController.interactiveScriptOptionDataDict[12] = new InteractiveScriptOptionData { boolFinished = true };
            Call(options, "ShowInteractiveScriptOptionList");
            // The first option selected after the list opens is prefixed with the notice that
            // options appeared.
            Assert.Equal(new[] { "Speak 1 出现选项, 询问" }, Spoken(() => Call(ask, "OnSelect")));
            Assert.Equal(new[] { "Speak 1 查看 (已调查)" }, Spoken(() => Call(look, "OnSelect")));
        }

        private static (InteractivePointInSceneEntity, InvestigationPointEntity) Points(GameScreen s)
        {
            // Point 1 gets a defined name and a hint with markup; point 2 has no name, so it is
            // read by its option ID.
            GameDefineController.interactivePointDefineDict[1] = new GameDefine.InteractivePointDefine { name = "木箱" };
            var box = Make<InteractivePointInSceneEntity>();
            box.defineID = 1;
            box.textHint = Label(box, "<b>可打开</b>");
            box.transform.position = new Vector3(100, 50, 0);
            var steps = Make<InvestigationPointEntity>();
            steps.optionID = 2;
            // The scene controller's private dictionaries are filled directly, as the game's own
            // setup would fill them.
            GetField<Dictionary<int, InteractivePointInSceneEntity>>(s.Scene, "_interactivePointEntityInSceneDict")[1] = box;
            GetField<Dictionary<int, InvestigationPointEntity>>(s.Scene, "_investigationPointEntityInSceneDict")[2] = steps;
            return (box, steps);
        }

        [Fact]
        public void M10_SceneInvestigationPoints()
        {
            var s = GameScene();
            // An empty point-name file means point 2 has no name; F5 reloads it.
            File.WriteAllText(Path.Combine(ModDir, "language", "CN", "point_names.json"), "{}");
            Press("F5");
            var (box, steps) = Points(s);
            Assert.Equal(new[] { "Speak 0 后院" }, Press(""));

            Assert.Equal(new[] { "Speak 1 1:木箱, 可打开" }, Press("RightBracket"));
            // The pointer goes to the point's position offset by (960, 540): 100 + 960 = 1060 and
            // 50 + 540 = 590.
            Assert.Equal((1060f, 590f), (s.Pointer.mouseSimulator.position.x, s.Pointer.mouseSimulator.position.y));
            // Two presses wrap from point 2 back to point 1, and LeftBracket wraps back to 2;
            // reading the unnamed point adds its ID to point_names.json.
            Assert.Equal(new[] { "Speak 1 2:2", "Speak 1 1:木箱, 可打开", "Speak 1 2:2" }, Press("RightBracket", "RightBracket", "LeftBracket"));
            Assert.Contains("\"2\": \"\"", File.ReadAllText(Path.Combine(ModDir, "language", "CN", "point_names.json")));
            // Console output is captured to see the game's click log, then standard output is
            // restored.
            var console = new StringWriter();
            System.Console.SetOut(console);
            Assert.Empty(Press("Backslash"));
            System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
            // Point 2 sits at the origin, so the click lands at 960, 540.
            Assert.Contains("[Game] investigation point clicked: 2 at (960.0, 540.0)", console.ToString());
            s.Game.playerDataController.lockedIDs.Add(1);
            // Once point 1's ID is locked, selecting it still reads it but interacting is refused.
            Assert.Equal(new[] { "Speak 1 1:木箱, 可打开", "Speak 0 此交互点当前不可交互" }, Press("LeftBracket", "Backslash"));
            // Hovering a point with the mouse reads it without the index prefix.
            Assert.Equal(new[] { "Speak 1 木箱, 可打开" }, Spoken(() => Call(s.Scene, "OnInteractivePointEnter", box)));

            // Close-up: its own points, "-" leaves it.
            s.Game.boolInMiniScene = true;
            var clue = Make<InvestigationPointEntity>();
            clue.optionID = 3;
            GetField<Dictionary<int, InvestigationPointEntity>>(s.Scene, "_investigationPointEntityInMiniSceneDict")[3] = clue;
            // The close-up is announced on the next frame, and its list holds only its own point,
            // numbered 1.
            Assert.Equal(new[] { "Speak 0 特写场景", "Speak 1 1:3" }, Press("", "RightBracket"));
            Assert.Equal(new[] { "Speak 0 返回场景" }, Press("Minus", ""));
            Assert.False(s.Game.boolInMiniScene);
        }

        [Fact]
        public void M11_MapBrowseAndTravel()
        {
            var s = GameScene();
            Points(s);
            // With no place in the panel's scene list, M reports that nothing can be reached.
            Assert.Equal(new[] { "Speak 0 后院", "Speak 0 当前没有可前往的地点" }, Press("", "M"));
            var list = GetField<List<SceneInPanelUI>>(s.PanelUI, "_sceneInPanelUIList");
            foreach (var (name, id) in new[] { ("大街", 5), ("码头", 6) })
            {
                var place = Make<SceneInPanelUI>(s.PanelUI);
                place.textName = Label(place, name);
                place.intSceneDefineID = id;
                list.Add(place);
            }
            s.PanelUI.gameObjectSceneName.SetActive(true);

            // Opening reads the current place and the count of places, and hides the scene-name
            // object.
            Assert.Equal(new[] { "Speak 0 当前位置：后院，共2个可前往地点，按左右方括号切换，反斜杠前往，M关闭地图" }, Press("M"));
            Assert.False(s.PanelUI.gameObjectSceneName.activeSelf);
            // LeftBracket from the start wraps to the last place, RightBracket wraps on to the
            // first, and the empty frame speaks nothing.
            Assert.Equal(new[] { "Speak 1 2:码头", "Speak 1 1:大街" }, Press("LeftBracket", "RightBracket", ""));
            Assert.Equal(new[] { "Speak 0 前往大街" }, Press("Backslash"));
            // Travel sets the player's scene ID to the chosen place's ID, 5.
            Assert.Equal(5, s.Game.playerDataController.intSceneDefineID);

            Press("M");
            // This M closes the map and makes the scene-name object active again.
            Assert.Equal(new[] { "Speak 0 地图已关闭" }, Press("M"));
            Assert.True(s.PanelUI.gameObjectSceneName.activeSelf);
            // With the scene rect inactive the map cannot open.
            s.PanelUI.rectTransformScene.gameObject.SetActive(false);
            Assert.Equal(new[] { "Speak 0 地图不可用" }, Press("M"));
        }
    }
}

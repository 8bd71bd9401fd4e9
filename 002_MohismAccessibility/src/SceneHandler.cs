/*
 * Gives keyboard and screen-reader access to the game's scene exploration. Each frame in a game
 * scene or MiniScene, Update rebuilds a list of visible interactive and investigation points from
 * the SceneController's private dictionaries. ProcessInput then lets ] and [ cycle through them, \
 * activate the selected one and - leave a MiniScene. M toggles a travel map built from the
 * PanelUI's private destination list, and while it is open the same three keys select and travel
 * to destinations instead. A static table loaded from point_names.json maps point IDs to names;
 * GetPointNameFromJson reads it and AddPointToJson extends it. Selection is index-based and is
 * reset on every scene or MiniScene transition.
 */
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using GYAlpha;
using GYAlpha.UI;
using GYAlpha.Scene;
using GYAlpha.InteractiveScript;
using MelonLoader;

namespace MohismAccessibility
{
    public class SceneHandler
    {
        /// <summary>
        /// Private fields are looked up once by name. If a name is absent, GetField returns null,
        /// and the null-conditional GetValue calls below then leave the point or destination lists
        /// empty instead of throwing.
        /// </summary>
        private static readonly System.Reflection.FieldInfo _interactivePointDictField =
            typeof(GYAlpha.Scene.SceneController).GetField("_interactivePointEntityInSceneDict",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        private static readonly System.Reflection.FieldInfo _investigationPointDictField =
            typeof(GYAlpha.Scene.SceneController).GetField("_investigationPointEntityInSceneDict",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        private static readonly System.Reflection.FieldInfo _miniSceneInvestigationDictField =
            typeof(GYAlpha.Scene.SceneController).GetField("_investigationPointEntityInMiniSceneDict",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        private static readonly System.Reflection.FieldInfo _sceneInPanelUIListField =
            typeof(GYAlpha.UI.PanelUI).GetField("_sceneInPanelUIList",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        /// <summary>
        /// Rebuilt from scratch on every refresh, so entries are valid only for the current frame.
        /// Interactive points come first, then investigation points, each in dictionary enumeration
        /// order.
        /// </summary>
        private List<ScenePoint> _activePoints = new List<ScenePoint>();
        /// <summary>
        /// Index into _activePoints of the selected point. -1 means nothing is selected, so the
        /// first ] picks entry 0 and the first [ picks the last entry.
        /// </summary>
        private int _currentIndex = -1;
        private SceneController _sceneController;
        private bool _wasInScene = false;
        private bool _wasInMiniScene = false;
        /// <summary>
        /// Point count from the previous refresh, used to log changes. Transitions set it to 0, so
        /// the first fill after them is not reported as a change.
        /// </summary>
        private int _lastPointCount = 0;

        // Map navigation
        private List<SceneInPanelUI> _mapDestinations = new List<SceneInPanelUI>();
        /// <summary>
        /// Selected index into _mapDestinations, -1 while nothing is picked. _isMapOpen routes the
        /// navigation keys to the map instead of to scene points.
        /// </summary>
        private int _mapIndex = -1;
        private bool _isMapOpen = false;

        public SceneHandler()
        {
            // Each new handler reloads the static name table, so all instances share, and replace,
            // the same dictionary and path.
            LoadPointNames();
        }

        /// <summary>
        /// Keys are point IDs as decimal strings; an empty value marks an ID that was recorded but
        /// not yet named.
        /// </summary>
        private static Dictionary<string, string> _pointNames;
        private static string _jsonPath;
        /// <summary>
        /// Set when a new key is added and cleared only after a successful write, so a failed save
        /// leaves it set.
        /// </summary>
        private static bool _jsonDirty = false;

        /// <summary>
        /// Resolves the file as &lt;mod folder&gt;/language/&lt;language
        /// folder&gt;/point_names.json, then falls back to point_names.json beside the mod
        /// assembly. If neither exists, it creates an empty object at the language path and returns
        /// with an empty table.
        /// </summary>
        private static void LoadPointNames()
        {
            _pointNames = new Dictionary<string, string>();
            string modDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string lang = Loc.GetLanguageFolder();
            _jsonPath = Path.Combine(modDir, "language", lang, "point_names.json");

            if (!File.Exists(_jsonPath))
            {
                // Fallback to root point_names.json
                string rootPath = Path.Combine(modDir, "point_names.json");
                if (File.Exists(rootPath))
                {
                    _jsonPath = rootPath;
                    MelonLogger.Msg("Language-specific point_names.json not found, using root: " + rootPath);
                }
                else
                {
                    MelonLogger.Msg("point_names.json not found, creating at " + _jsonPath);
                    Directory.CreateDirectory(Path.GetDirectoryName(_jsonPath));
                    File.WriteAllText(_jsonPath, "{}");
                    return;
                }
            }

            try
            {
                string json = File.ReadAllText(_jsonPath);
                // Each match is a "key": "value" pair whose key has at least one character and
                // where neither part contains a double quote. Text of any other shape is skipped
                // without being reported.
                var matches = Regex.Matches(json, "\"([^\"]+)\"\\s*:\\s*\"([^\"]*)\"");
                foreach (Match m in matches)
                {
                    // Indexer assignment lets a later duplicate key overwrite an earlier one
                    // instead of throwing.
                    _pointNames[m.Groups[1].Value] = m.Groups[2].Value;
                }
                MelonLogger.Msg($"Loaded {_pointNames.Count} point names from JSON");
            }
            catch (System.Exception ex)
            {
                // After a failure the table keeps whatever was read before it, which is usually
                // nothing, and _jsonPath is kept, so later saves still target this file.
                MelonLogger.Error("Failed to load point_names.json: " + ex.Message);
            }
        }

        private static void SavePointNames()
        {
            if (!_jsonDirty) return;
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("{");
                int idx = 0;
                foreach (var kv in _pointNames)
                {
                    idx++;
                    // Writes a comma after every pair except the last. With three entries idx runs
                    // 1, 2, 3, and only the third pair is written without a trailing comma.
                    string comma = idx < _pointNames.Count ? "," : "";
                    sb.AppendLine($"  \"{kv.Key}\": \"{kv.Value}\"{comma}");
                }
                sb.AppendLine("}");
                File.WriteAllText(_jsonPath, sb.ToString());
                _jsonDirty = false;
            }
            catch (System.Exception ex)
            {
                MelonLogger.Warning("Failed to save point_names.json: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns null both for an unknown ID and for one whose stored name is empty. For example,
        /// with {"42": ""}, ID 42 gives null, so placeholders added by AddPointToJson read as
        /// missing.
        /// </summary>
        public static string GetPointNameFromJson(int id)
        {
            string key = id.ToString();
            if (_pointNames != null && _pointNames.TryGetValue(key, out string name))
            {
                if (!string.IsNullOrEmpty(name))
                    return name;
            }
            return null;
        }

        /// <summary>
        /// Records only IDs not yet present and never overwrites an existing name. Nothing happens
        /// before the table has been loaded, and each addition rewrites the whole file at once.
        /// </summary>
        public static void AddPointToJson(int id, string defaultName = "")
        {
            string key = id.ToString();
            if (_pointNames == null) return;
            if (_pointNames.ContainsKey(key)) return;
            _pointNames[key] = defaultName;
            _jsonDirty = true;
            SavePointNames();
            DebugLogger.Log(LogCategory.Handler, "Scene", "New point added to JSON: " + key);
        }

        /// <summary>
        /// Re-runs the full path resolution, so a changed language folder picks up that language's
        /// file.
        /// </summary>
        public static void ReloadConfig()
        {
            LoadPointNames();
            MelonLogger.Msg("Point names reloaded from JSON");
        }

        /// <summary>
        /// Runs each frame. MiniScene handling takes precedence over the investigation-state check,
        /// and each branch refreshes points before reading input so key presses act on this frame's
        /// list.
        /// </summary>
        public void Update()
        {
            // Outside the scene named "Game" nothing runs, and the enter and leave flags keep
            // their values until it returns.
            if (AccessStateManager.CurrentScene != "Game")
                return;

            // MiniScene handling
            if (IsInMiniScene())
            {
                if (!_wasInMiniScene)
                {
                    OnEnterMiniScene();
                }
                // Set after the enter handler so OnEnterMiniScene fires only once per stay.
                _wasInMiniScene = true;

                RefreshActivePoints();
                ProcessInput();
                return;
            }

            // _wasInScene is not updated during a MiniScene. Returning to the same investigation
            // state afterwards therefore does not run OnEnterScene or announce the scene again.
            if (_wasInMiniScene)
            {
                OnLeaveMiniScene();
                _wasInMiniScene = false;
            }

            bool isInScene = AccessStateManager.CurrentState == GameState.SceneInvestigation;

            // Edge-triggered: the enter and leave handlers run only on the frame the state
            // changes.
            if (isInScene && !_wasInScene)
            {
                OnEnterScene();
            }
            else if (!isInScene && _wasInScene)
            {
                OnLeaveScene();
            }

            _wasInScene = isInScene;

            if (!isInScene)
                return;

            // The controller may not exist yet on the frame the state changes, so the lookup is
            // retried every frame until found. RefreshActivePoints sets _lastPointCount to the new
            // count, so the announcement condition holds whenever at least one point is active.
            if (_sceneController == null)
            {
                _sceneController = Object.FindObjectOfType<SceneController>();
                if (_sceneController != null)
                {
                    DebugLogger.Log(LogCategory.Handler, "Scene", "Late SceneController found");
                    RefreshActivePoints();
                    LogAllPoints();
                    if (_activePoints.Count > 0 && _lastPointCount == _activePoints.Count)
                    {
                        string sceneName = GetCurrentSceneName();
                        ScreenReader.Say(Loc.Get("scene_entered", sceneName), false);
                    }
                }
            }

            RefreshActivePoints();
            ProcessInput();
        }

        /// <summary>
        /// Also fills in _sceneController when missing, so it can find the controller even outside
        /// investigation. Returns false when no controller or game controller exists.
        /// </summary>
        private bool IsInMiniScene()
        {
            if (_sceneController == null)
            {
                _sceneController = Object.FindObjectOfType<SceneController>();
            }
            if (_sceneController == null)
                return false;

            var gc = _sceneController.gameController;
            return gc != null && gc.boolInMiniScene;
        }

        /// <summary>
        /// Resets the selection so an index from the outer scene is not reused. The entry message
        /// is spoken only when the MiniScene has visible points.
        /// </summary>
        private void OnEnterMiniScene()
        {
            _currentIndex = -1;
            _lastPointCount = 0;
            RefreshActivePoints();
            LogAllPoints();
            DebugLogger.Log(LogCategory.Handler, "Scene", $"Entered MiniScene with {_activePoints.Count} points");
            if (_activePoints.Count > 0)
            {
                ScreenReader.Say(Loc.Get("mini_scene_entered"), false);
            }
        }

        /// <summary>
        /// The leave message is spoken even when the MiniScene had no points.
        /// </summary>
        private void OnLeaveMiniScene()
        {
            _currentIndex = -1;
            _lastPointCount = 0;
            DebugLogger.Log(LogCategory.Handler, "Scene", "Left MiniScene");
            ScreenReader.Say(Loc.Get("mini_scene_left"), false);
        }

        private void OnEnterScene()
        {
            // Looks the controller up afresh on each entry. If it is still null, the late lookup
            // in Update retries and makes the announcement once the controller is found.
            _sceneController = Object.FindObjectOfType<SceneController>();
            _currentIndex = -1;
            _lastPointCount = 0;
            DebugLogger.Log(LogCategory.Handler, "Scene", "OnEnterScene: controller=" + (_sceneController != null ? "found" : "null"));
            RefreshActivePoints();
            LogAllPoints();
            if (_activePoints.Count > 0)
            {
                string sceneName = GetCurrentSceneName();
                ScreenReader.Say(Loc.Get("scene_entered", sceneName), false);
            }
        }

        /// <summary>
        /// Prefers the name shown in the panel, then the name in sceneDefineDict for the player's
        /// current scene define ID. Falls back to "?" when both are missing or empty.
        /// </summary>
        private string GetCurrentSceneName()
        {
            // Try PanelUI display text first
            var panelUI = FindPanelUI();
            if (panelUI != null && panelUI.textSceneName != null
                && !string.IsNullOrEmpty(panelUI.textSceneName.text))
            {
                return panelUI.textSceneName.text;
            }
            // Fallback: scene define name from dictionary
            if (_sceneController != null && _sceneController.gameController != null)
            {
                int sceneDefineID = _sceneController.gameController.playerDataController.intSceneDefineID;
                if (GameDefineController.sceneDefineDict != null
                    && GameDefineController.sceneDefineDict.TryGetValue(sceneDefineID, out var sceneDef)
                    && !string.IsNullOrEmpty(sceneDef.name))
                {
                    return sceneDef.name;
                }
            }
            return "?";
        }

        /// <summary>
        /// Writes one debug line per active point. Interactive points show their define ID, define
        /// name and hint text; investigation points show their option ID and option definition
        /// fields, or "NOT IN DICT".
        /// </summary>
        private void LogAllPoints()
        {
            foreach (var p in _activePoints)
            {
                if (p.IsInteractive)
                {
                    var ip = p.InteractivePoint;
                    string ipName = "?";
                    string ipText = "";
                    if (GameDefineController.interactivePointDefineDict != null
                        && GameDefineController.interactivePointDefineDict.TryGetValue(ip.defineID, out var ipDef))
                        ipName = ipDef.name;
                    if (ip.textHint != null)
                        ipText = ip.textHint.text ?? "";
                    DebugLogger.Log(LogCategory.Handler, "Scene", $"InteractivePoint ID={ip.defineID} name='{ipName}' hint='{ipText}'");
                }
                else
                {
                    var inv = p.InvestigationPoint;
                    string optName = "NOT IN DICT";
                    if (GameDefineController.interactiveScriptOptionDefineDict != null
                        && GameDefineController.interactiveScriptOptionDefineDict.TryGetValue(inv.optionID, out var optDef))
                        optName = $"text='{optDef.text}' override='{optDef.text_override}' scriptType={optDef.scriptType} dialogues={optDef.parsedDialogueIDList?.Count}";
                    DebugLogger.Log(LogCategory.Handler, "Scene", $"InvestigationPoint optionID={inv.optionID} {optName}");
                }
            }
        }

        /// <summary>
        /// Drops the controller so the next entry looks it up again, and clears map state without
        /// touching the game's panel.
        /// </summary>
        private void OnLeaveScene()
        {
            _sceneController = null;
            _activePoints.Clear();
            _currentIndex = -1;
            _lastPointCount = 0;
            CloseMapState();
        }

        /// <summary>
        /// Rebuilds _activePoints from whichever dictionaries fit the current mode. It keeps only
        /// non-null entries whose own GameObject is active (activeSelf), regardless of whether
        /// their parents are active.
        /// </summary>
        private void RefreshActivePoints()
        {
            _activePoints.Clear();

            if (_sceneController == null)
                return;

            // In a MiniScene only its investigation points are listed, so outer-scene points
            // cannot be selected behind it.
            if (IsInMiniScene())
            {
                // MiniScene: use miniScene dictionary
                var miniDict = _miniSceneInvestigationDictField?.GetValue(_sceneController)
                    as Dictionary<int, InvestigationPointEntity>;
                if (miniDict != null)
                {
                    foreach (var kv in miniDict)
                    {
                        if (kv.Value != null && kv.Value.gameObject.activeSelf)
                        {
                            _activePoints.Add(new ScenePoint { InvestigationPoint = kv.Value });
                        }
                    }
                }
            }
            else
            {
                // Normal scene
                var interactiveDict = _interactivePointDictField?.GetValue(_sceneController)
                    as Dictionary<int, InteractivePointInSceneEntity>;
                if (interactiveDict != null)
                {
                    foreach (var kv in interactiveDict)
                    {
                        if (kv.Value != null && kv.Value.gameObject.activeSelf)
                        {
                            _activePoints.Add(new ScenePoint { InteractivePoint = kv.Value });
                        }
                    }
                }

                var investigationDict = _investigationPointDictField?.GetValue(_sceneController)
                    as Dictionary<int, InvestigationPointEntity>;
                if (investigationDict != null)
                {
                    foreach (var kv in investigationDict)
                    {
                        if (kv.Value != null && kv.Value.gameObject.activeSelf)
                        {
                            _activePoints.Add(new ScenePoint { InvestigationPoint = kv.Value });
                        }
                    }
                }
            }

            if (_activePoints.Count != _lastPointCount && _lastPointCount > 0)
            {
                DebugLogger.Log(LogCategory.Handler, "Scene", $"Active points changed: {_lastPointCount} -> {_activePoints.Count}");
            }
            _lastPointCount = _activePoints.Count;

            if (_activePoints.Count == 0)
            {
                _currentIndex = -1;
                return;
            }

            // Clamps a selection past the end after the list shrinks. Index 4 with the count
            // falling to 3 becomes 2; ] then wraps to 0, and \ acts on the last point.
            if (_currentIndex >= _activePoints.Count)
            {
                _currentIndex = _activePoints.Count - 1;
            }
        }

        /// <summary>
        /// Keys are read with GetKeyDown, so each press acts once, and returns or else-if chains
        /// handle at most one key per frame. M is checked first and returns, so it works with zero
        /// points and also closes an open map.
        /// </summary>
        private void ProcessInput()
        {
            // Toggle map from anywhere outside a MiniScene (no active points needed)
            if (Input.GetKeyDown(KeyCode.M) && !IsInMiniScene())
            {
                DebugLogger.LogInput("M", "Toggle map");
                ToggleMap();
                return;
            }

            // Validate map state: panel may have closed via game's own UI
            if (_isMapOpen && (IsInMiniScene() || !IsMapAvailable()))
            {
                // Runs when the panel was closed through the game's UI or a MiniScene began. Map
                // state is dropped silently, so the keys fall through to point navigation on this
                // same frame.
                CloseMapState();
            }
            if (_isMapOpen)
            {
                if (Input.GetKeyDown(KeyCode.RightBracket))
                {
                    DebugLogger.LogInput("]", "Next map destination");
                    NavigateMap(1);
                    return;
                }
                if (Input.GetKeyDown(KeyCode.LeftBracket))
                {
                    DebugLogger.LogInput("[", "Previous map destination");
                    NavigateMap(-1);
                    return;
                }
                if (Input.GetKeyDown(KeyCode.Backslash))
                {
                    DebugLogger.LogInput("\\", "Travel to map destination");
                    TravelToSelected();
                    return;
                }
                // While the map is open, every other key is ignored here, including - and point
                // navigation.
                return;
            }

            // In a MiniScene, input continues even with no points, so - can still exit and ] or [
            // report that there are no points.
            if (_activePoints.Count == 0 && !IsInMiniScene())
                return;

            if (Input.GetKeyDown(KeyCode.RightBracket))
            {
                DebugLogger.LogInput("]", "Next point");
                NavigatePoint(1);
            }
            else if (Input.GetKeyDown(KeyCode.LeftBracket))
            {
                DebugLogger.LogInput("[", "Previous point");
                NavigatePoint(-1);
            }
            else if (Input.GetKeyDown(KeyCode.Backslash))
            {
                DebugLogger.LogInput("\\", "Interact with current point");
                InteractWithCurrent();
            }
            else if (Input.GetKeyDown(KeyCode.Minus) && IsInMiniScene())
            {
                // Exiting is refused while the game state is Battle, with only a debug log and no
                // speech.
                if (AccessStateManager.CurrentState == GameState.Battle)
                {
                    DebugLogger.LogInput("-", "Exit MiniScene blocked (in battle)");
                }
                else
                {
                    DebugLogger.LogInput("-", "Exit MiniScene");
                    ExitMiniScene();
                }
            }
        }

        private void ExitMiniScene()
        {
            if (_sceneController == null)
                return;

            _sceneController.OnMiniSceneButtonExitClick();
        }

        /// <summary>
        /// Callers pass direction as +1 or -1. Adding the count before the modulo keeps the result
        /// non-negative: with 5 points, index 0 and direction -1 gives (0 - 1 + 5) % 5 = 4, and
        /// index 4 with +1 gives 0.
        /// </summary>
        private void NavigatePoint(int direction)
        {
            if (_activePoints.Count == 0)
            {
                ScreenReader.Say(Loc.Get("no_points"), false);
                return;
            }

            if (_currentIndex == -1)
            {
                _currentIndex = direction > 0 ? 0 : _activePoints.Count - 1;
            }
            else
            {
                _currentIndex = (_currentIndex + direction + _activePoints.Count) % _activePoints.Count;
            }

            AnnounceCurrentPoint();
        }

        /// <summary>
        /// Numbers are 1-based: index 2 with name "Door" and hint "Locked" is spoken as "3:Door,
        /// Locked". A null hint drops the comma part, and speech interrupts whatever is playing.
        /// </summary>
        private void AnnounceCurrentPoint()
        {
            if (_currentIndex < 0 || _currentIndex >= _activePoints.Count)
                return;

            var point = _activePoints[_currentIndex];
            string name = point.GetName();
            string hint = point.GetHint();

            int num = _currentIndex + 1;
            string announcement = hint != null ? $"{num}:{name}, {hint}" : $"{num}:{name}";
            ScreenReader.Say(announcement, true);

            // Runs after the announcement so the game's pointer sits on the point just spoken.
            MovePointerToPoint(point);
        }

        /// <summary>
        /// Projects the point's world position to screen pixels, then moves both the simulated
        /// mouse and the visible pointer graphic there.
        /// </summary>
        private void MovePointerToPoint(ScenePoint point)
        {
            if (_sceneController == null)
                return;

            Vector3 worldPos;
            if (point.IsInteractive)
            {
                worldPos = point.InteractivePoint.transform.position;
            }
            else
            {
                worldPos = point.InvestigationPoint.transform.position;
            }

            // Uses the MiniScene camera only in a MiniScene and only when that camera's GameObject
            // is active; otherwise the main scene camera does the projection.
            Vector3 screenPos = (IsInMiniScene() && _sceneController.cameraMiniScene != null
                && _sceneController.cameraMiniScene.gameObject.activeSelf)
                ? _sceneController.cameraMiniScene.WorldToScreenPoint(worldPos)
                : _sceneController.cameraScene.WorldToScreenPoint(worldPos);

            var uiController = Object.FindObjectOfType<UIController>();
            if (uiController == null || uiController.pointerController == null)
                return;

            // The casts truncate toward zero, so 812.9 becomes 812.
            int screenX = (int)screenPos.x;
            int screenY = (int)screenPos.y;
            uiController.pointerController.mouseSimulator.MouseMoveSimulate(screenX, screenY);

            // The pointer's anchored position is expressed in a 1920x1080 layout. With width
            // scaling on a 3840-wide screen, resScale is 2, so a screen x of 1000 becomes 500.
            float resScale = GYAlpha.Tools.resolutionScaleByWidth
                ? Screen.width / 1920f
                : Screen.height / 1080f;
            uiController.pointerController.rectTransformPointer.anchoredPosition = new Vector2(screenPos.x, screenPos.y) / resScale;

            DebugLogger.Log(LogCategory.Handler, "Scene", $"Moved pointer to ({screenX}, {screenY}) for point '{point.GetName()}'");
        }

        /// <summary>
        /// Checks that a point is selected, then asks the player data whether it can be used: by
        /// define ID for interactive points, by option ID for investigation points. If it cannot, a
        /// refusal is spoken instead of clicking.
        /// </summary>
        private void InteractWithCurrent()
        {
            if (_currentIndex < 0 || _currentIndex >= _activePoints.Count)
            {
                ScreenReader.Say(Loc.Get("no_point_selected"), false);
                return;
            }

            var point = _activePoints[_currentIndex];

            if (_sceneController == null)
                return;

            var gameController = _sceneController.gameController;
            if (gameController == null)
                return;

            if (point.IsInteractive)
            {
                if (!gameController.playerDataController.IsInteractivePointInSceneInteractable(point.InteractivePoint.defineID))
                {
                    ScreenReader.Say(Loc.Get("point_not_interactable"), false);
                    return;
                }

                DebugLogger.Log(LogCategory.Handler, "Scene", $"Interacting with interactive point: {point.GetName()} (ID={point.InteractivePoint.defineID})");
                _sceneController.OnInteractivePointClick(point.InteractivePoint);
            }
            else
            {
                if (!gameController.playerDataController.IsInteractiveScriptOptionInteractable(point.InvestigationPoint.optionID))
                {
                    ScreenReader.Say(Loc.Get("point_not_interactable"), false);
                    return;
                }

                DebugLogger.Log(LogCategory.Handler, "Scene", $"Interacting with investigation point: {point.GetName()} (ID={point.InvestigationPoint.optionID})");
                // The investigation click needs the point's screen position, computed with the
                // same camera choice as MovePointerToPoint. Assigning the Vector3 to a Vector2
                // drops the depth component.
                Vector2 screenPos = (IsInMiniScene() && _sceneController.cameraMiniScene != null
                    && _sceneController.cameraMiniScene.gameObject.activeSelf)
                    ? _sceneController.cameraMiniScene.WorldToScreenPoint(point.InvestigationPoint.transform.position)
                    : _sceneController.cameraScene.WorldToScreenPoint(point.InvestigationPoint.transform.position);
                _sceneController.OnInvestigationPointClick(point.InvestigationPoint, screenPos);
            }
        }

        // --- Map navigation ---

        private PanelUI FindPanelUI()
        {
            // Searches the scene for the UIController on every call and returns null when none
            // exists.
            var uiController = Object.FindObjectOfType<UIController>();
            return uiController == null ? null : uiController._panelUI;
        }

        /// <summary>
        /// The map counts as available only while the panel's scene RectTransform object is itself
        /// active.
        /// </summary>
        private bool IsMapAvailable()
        {
            var panelUI = FindPanelUI();
            if (panelUI == null)
                return false;
            return panelUI.rectTransformScene != null
                && panelUI.rectTransformScene.gameObject.activeSelf;
        }

        /// <summary>
        /// Rebuilt on each call, in the order of the panel's private list, keeping only non-null,
        /// self-active entries.
        /// </summary>
        private void RefreshMapDestinations()
        {
            _mapDestinations.Clear();
            var panelUI = FindPanelUI();
            if (panelUI == null)
                return;

            var list = _sceneInPanelUIListField?.GetValue(panelUI)
                as List<SceneInPanelUI>;
            if (list == null)
                return;

            foreach (var s in list)
            {
                if (s != null && s.gameObject.activeSelf)
                    _mapDestinations.Add(s);
            }
        }

        private void ToggleMap()
        {
            if (_isMapOpen)
            {
                CloseMap();
                return;
            }
            OpenMap();
        }

        private void OpenMap()
        {
            var panelUI = FindPanelUI();
            if (panelUI == null || !IsMapAvailable())
            {
                ScreenReader.Say(Loc.Get("map_not_available"), false);
                return;
            }
            // When the scene-name view is showing, the panel is switched over to the map view. The
            // same toggle is used in reverse when closing, or at once when there is no destination.
            bool switchedToMap = panelUI.gameObjectSceneName.activeSelf;
            if (switchedToMap)
            {
                panelUI.OnSceneOrButtonShowOrHideClick();
            }
            // Map state is set before the list is read, so an empty result can be undone below,
            // including switching the panel view back when it was changed.
            _isMapOpen = true;
            _mapIndex = -1;
            RefreshMapDestinations();

            string locationName = (panelUI.textSceneName != null)
                ? panelUI.textSceneName.text : "?";
            if (_mapDestinations.Count == 0)
            {
                ScreenReader.Say(Loc.Get("map_no_destinations"), false);
                if (switchedToMap)
                    panelUI.OnSceneOrButtonShowOrHideClick();
                _isMapOpen = false;
                return;
            }

            // The opening message includes the current location's shown name and the number of
            // destinations.
            ScreenReader.Say(Loc.Get("map_opened", locationName, _mapDestinations.Count), false);
            DebugLogger.Log(LogCategory.Handler, "Scene", $"Map opened: location='{locationName}', {_mapDestinations.Count} destinations");
        }

        /// <summary>
        /// Switches the panel back to the scene-name view only if that view is not already showing,
        /// then clears state and announces the close.
        /// </summary>
        private void CloseMap()
        {
            var panelUI = FindPanelUI();
            if (panelUI != null && !panelUI.gameObjectSceneName.activeSelf)
            {
                panelUI.OnSceneOrButtonShowOrHideClick();
            }
            CloseMapState();
            ScreenReader.Say(Loc.Get("map_closed"), false);
            DebugLogger.Log(LogCategory.Handler, "Scene", "Map closed");
        }

        /// <summary>
        /// Resets map state only and leaves the panel view as it is; callers that need the view
        /// switched back do so before calling.
        /// </summary>
        private void CloseMapState()
        {
            _isMapOpen = false;
            _mapDestinations.Clear();
            _mapIndex = -1;
        }

        /// <summary>
        /// Re-reads destinations on each press so the list follows the panel. Wrap-around works as
        /// in NavigatePoint: with 3 destinations, index 2 and +1 gives 0.
        /// </summary>
        private void NavigateMap(int direction)
        {
            RefreshMapDestinations();
            if (_mapDestinations.Count == 0)
            {
                ScreenReader.Say(Loc.Get("map_no_destinations"), false);
                return;
            }

            if (_mapIndex == -1)
            {
                _mapIndex = direction > 0 ? 0 : _mapDestinations.Count - 1;
            }
            else
            {
                _mapIndex = (_mapIndex + direction + _mapDestinations.Count) % _mapDestinations.Count;
            }

            AnnounceMapDestination();
        }

        /// <summary>
        /// Spoken with a 1-based number, so index 1 named "Harbor" is read as "2:Harbor",
        /// interrupting current speech.
        /// </summary>
        private void AnnounceMapDestination()
        {
            if (_mapIndex < 0 || _mapIndex >= _mapDestinations.Count)
                return;

            var dest = _mapDestinations[_mapIndex];
            string name = (dest.textName != null)
                ? dest.textName.text : "?";
            int num = _mapIndex + 1;
            ScreenReader.Say($"{num}:{name}", true);
        }

        /// <summary>
        /// Travels through the panel's scene click with the destination's scene define ID, then
        /// clears map state without switching the panel view back.
        /// </summary>
        private void TravelToSelected()
        {
            if (_mapIndex < 0 || _mapIndex >= _mapDestinations.Count)
            {
                ScreenReader.Say(Loc.Get("no_point_selected"), false);
                return;
            }
            var dest = _mapDestinations[_mapIndex];
            string name = (dest.textName != null) ? dest.textName.text : "?";
            int sceneDefineID = dest.intSceneDefineID;

            ScreenReader.Say(Loc.Get("map_traveling", name), false);
            DebugLogger.Log(LogCategory.Handler, "Scene", $"Traveling to '{name}' (sceneDefineID={sceneDefineID})");

            var panelUI = FindPanelUI();
            if (panelUI != null)
            {
                panelUI.OnSceneClick(sceneDefineID);
            }
            CloseMapState();
        }

        /// <summary>
        /// Static so the Harmony postfix can call it without an instance. It speaks the entered
        /// point's name and, when present, its hint, interrupting current speech.
        /// </summary>
        public static void OnPointEnter(InteractivePointInSceneEntity point)
        {
            var sp = new ScenePoint { InteractivePoint = point };
            string name = sp.GetName();
            string hint = sp.GetHint();
            ScreenReader.Say(hint != null ? $"{name}, {hint}" : name, true);
        }
    }
}

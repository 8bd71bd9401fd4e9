// Stand-in for Unity's frame, input, screen, math, camera, preferences, application and clipboard
// classes. The host sets Time.frameCount and Input for each frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get; set; }
    }

    public enum KeyCode
    {
        None, Backslash, BackQuote, LeftBracket, RightBracket, Minus, Return, Space, PageUp, PageDown,
        C, D, L, M, R, F1, F5, F6, F8, F9, F10, F12,
        LeftControl, RightControl, LeftShift, RightShift, Mouse0, Mouse1
    }

    public static class Input
    {
        private static HashSet<KeyCode> _down = new HashSet<KeyCode>();

        /// <summary>Set by the host: the keys (and Mouse0/Mouse1) pressed in this frame, held while it lasts.</summary>
        public static void SetFrame(IEnumerable<KeyCode> pressed)
        {
            _down = new HashSet<KeyCode>(pressed);
        }

        public static bool anyKeyDown => _down.Count > 0;

        public static bool GetKey(KeyCode key) => _down.Contains(key);

        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);

        public static bool GetMouseButtonDown(int button) => _down.Contains(KeyCode.Mouse0 + button);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);

        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator /(Vector2 v, float d) => new Vector2(v.x / d, v.y / d);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public override string ToString() => $"({x:F1}, {y:F1})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>A plain projection: one world unit is one pixel, the camera's position at the screen's centre.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            return new Vector3(position.x - eye.x + Screen.width / 2f, position.y - eye.y + Screen.height / 2f, position.z - eye.z);
        }
    }

    /// <summary>Kept across starts, as Unity keeps them: read from one plain file in the working folder at first use, written there by Save.</summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static Dictionary<string, string> _stored;

        private static Dictionary<string, string> _strings => _stored ??= File.Exists(FileName)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName))
            : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue = "") => _strings.TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetString(string key, string value) => _strings[key] = value;

        public static bool HasKey(string key) => _strings.ContainsKey(key);

        public static void Save() => File.WriteAllText(FileName, JsonSerializer.Serialize(_strings));
    }

    public static class Application
    {
        /// <summary>Read by the host, which quits after the frame.</summary>
        public static bool quitRequested { get; private set; }

        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Resources
    {
        private static readonly List<(string Path, Object Asset)> _assets = new List<(string, Object)>();

        /// <summary>Puts an asset at a path, as the game's build would (used by the host or a test).</summary>
        public static void Add(string path, Object asset) => _assets.Add((path, asset));

        public static T[] LoadAll<T>(string path) where T : Object =>
            _assets.Where(a => a.Path == path).Select(a => a.Asset).OfType<T>().ToArray();
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
    }
}

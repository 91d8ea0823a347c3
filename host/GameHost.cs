/*
 * Drives the game from typed text without a screen. Prepare resets the engine, points PlayerPrefs
 * at a file and installs the scene builders and code-built prefabs; OpenScene then loads a scene
 * and runs one frame. Execute splits a line into words and resolves each point from world
 * coordinates or an object's name through the main camera. It then feeds press, move and release
 * calls to Input, with an engine step after each. Look walks the active hierarchy and prints a
 * line per object, so a scene can be inspected between commands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>Unity's part: loads scenes through the scene builders, runs frames, and turns typed commands into pointer input.</summary>
    public class GameHost
    {
        /// <summary>
        /// Least number of pointer moves in a drag, used even when no hold time is given.
        /// </summary>
        public const int DragFrames = 10;

        public GameHost(bool echo = false)
        {
            // Echo is set on the engine type, not on this instance, so the last host built decides
            // it for all.
            Engine.Echo = echo;
        }

        /// <summary>Starts from nothing: the engine is reset, PlayerPrefs read from prefsFile (null: in memory), and the scene opened.</summary>
        public void Start(string scene, string prefsFile)
        {
            Prepare(prefsFile);
            OpenScene(scene);
        }

        public void Prepare(string prefsFile)
        {
            Engine.Reset();
            PlayerPrefs.FilePath = prefsFile;
            // Builders and prefabs are installed before any scene loads, so LoadNow can build the
            // scene and the registered prefab paths exist when it runs.
            Engine.SceneBuilder = SceneBuilders.Build;
            Prefabs.Register();
        }

        public void OpenScene(string scene)
        {
            Engine.LoadNow(scene);
            // One frame is run right after loading, so the first command or look sees the scene
            // already stepped once.
            Engine.Step();
        }

        public IReadOnlyList<string> Output => Engine.Output;

        /// <summary>Runs one typed command; answers false on quit.</summary>
        public bool Execute(string line)
        {
            var parts = Split(line);
            // Empty or all-space lines give no words and are skipped without ending the loop.
            if (parts.Count == 0) return true;
            try
            {
                switch (parts[0])
                {
                    case "quit": case "exit": return false;
                    // Any words after the point are ignored.
                    case "tap": Tap(Point(parts.Skip(1).ToList(), out _)); break;
                    case "drag":
                        var rest = parts.Skip(1).ToList();
                        // The first point takes one or two words, so the second is read from what
                        // is left, and a word after it, if any, is the hold time: drag 0 0 Cup 2
                        // goes from world (0, 0) to Cup over 2 seconds.
                        var from = Point(rest, out int used);
                        rest = rest.Skip(used).ToList();
                        var to = Point(rest, out used);
                        Drag(from, to, rest.Count > used ? float.Parse(rest[used], CultureInfo.InvariantCulture) : 0f);
                        break;
                    // A missing argument throws ArgumentOutOfRangeException from the list index
                    // and a bad number throws FormatException; both reach the catch below.
                    case "wait": Wait(float.Parse(parts[1], CultureInfo.InvariantCulture)); break;
                    // Look's lines go straight to the console, not through Engine.Print.
                    case "look": foreach (var l in Look()) Console.WriteLine(l); break;
                    case "scene": OpenScene(parts[1]); break;
                    default: Engine.Print($"unknown command: {parts[0]}"); break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException)
            {
                Engine.Print($"cannot do '{line.Trim()}': {e.Message}");
            }
            return true;
        }

        static List<string> Split(string line)
        {
            // Words, with "quoted names" kept whole (object names may hold spaces).
            var list = new List<string>();
            // any marks a word as begun even if it is empty, so a quoted "" still yields an empty
            // word. a "b c" d gives a, b c and d, and runs of spaces give no empty words. Only the
            // space character separates words.
            var cur = ""; bool quoted = false, any = false;
            foreach (var ch in line.Trim())
            {
                if (ch == '"') { quoted = !quoted; any = true; continue; }
                if (ch == ' ' && !quoted) { if (any) list.Add(cur); cur = ""; any = false; continue; }
                cur += ch; any = true;
            }
            if (any) list.Add(cur);
            return list;
        }

        /// <summary>A screen point from "x y" (world units) or an object's name; used tells how many words it took.</summary>
        Vector2 Point(List<string> words, out int used)
        {
            // Two leading numbers win over a name: tap 1.5 -2 uses world (1.5, -2), while tap 3 or
            // drag Cup 0 0 reads the first word as a name.
            if (words.Count >= 2 && float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
            {
                used = 2;
                return WorldToScreen(new Vector3(x, y));
            }
            if (words.Count == 0) throw new ArgumentException("a point is missing");
            used = 1;
            return ScreenPointOf(words[0]);
        }

        static Vector2 WorldToScreen(Vector3 world)
        {
            var cam = Camera.main;
            if (cam == null) throw new ArgumentException("the scene has no main camera");
            // WorldToScreenPoint gives a Vector3 whose depth is dropped by the conversion to
            // Vector2.
            return cam.WorldToScreenPoint(world);
        }

        /// <summary>An active object by name, or by the end of its path ("Cafe/Stars/FeedingStar") where names repeat.</summary>
        public static GameObject Find(string name) =>
            Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name || (name.Contains('/') && ("/" + PathOf(g.transform)).EndsWith("/" + name)))
            ?? throw new ArgumentException($"no active object named {name}");

        /// <summary>
        /// Full path from the root, such as Cafe/Stars/FeedingStar. Find puts a slash before both
        /// sides, so Stars/FeedingStar matches it but ars/FeedingStar does not. When several
        /// objects match, Find returns the first one FindObjectsOfType lists.
        /// </summary>
        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        /// <summary>The screen point at the middle of an object: a UI element's rectangle, or its collider, or its position.</summary>
        public static Vector2 ScreenPointOf(string name)
        {
            var go = Find(name);
            // A RectTransform counts as UI only with a Canvas above it; otherwise the collider or
            // the position is used.
            if (go.transform is RectTransform rt && go.GetComponentInParent<Canvas>() != null) return Button.ScreenRect(rt).center;
            var col = go.GetComponent<Collider2D>();
            return WorldToScreen(col != null ? col.bounds.center : go.transform.position);
        }

        public void Tap(Vector2 screen)
        {
            Input.Press(screen);
            // A step after the press and another after the release put the down and the up in
            // separate frames, so a tap takes two frames.
            Engine.Step();
            Input.Release(screen);
            Engine.Step();
        }

        public void Tap(string name) => Tap(ScreenPointOf(name));

        /// <summary>Presses at from, moves to to over several frames (or over the given seconds, held all along), releases there.</summary>
        public void Drag(Vector2 from, Vector2 to, float seconds = 0f)
        {
            // Frames are the hold time over the frame step, rounded up, but at least DragFrames;
            // the 1e-4 keeps an exact multiple from gaining a frame through float error. With a
            // 0.1 s step, 2 seconds gives 20 moves, and 0.5 seconds gives 5, which is raised to
            // 10.
            int frames = Math.Max(DragFrames, Mathf.CeilToInt(seconds / Engine.FrameStep - 1e-4f));
            Input.Press(from);
            Engine.Step();
            for (int i = 1; i <= frames; i++)
            {
                // i runs from 1 to frames, so the first move is already away from the start and
                // the last lands exactly on to before the release.
                Input.SetPointer(Vector2.Lerp(from, to, (float)i / frames));
                Engine.Step();
            }
            Input.Release(to);
            Engine.Step();
        }

        public void Wait(float seconds)
        {
            // Rounded as in Drag; zero or negative seconds run no frames.
            int frames = Mathf.CeilToInt(seconds / Engine.FrameStep - 1e-4f);
            for (int i = 0; i < frames; i++) Engine.Step();
        }

        /// <summary>The active objects, indented by depth, with position, sprite and state.</summary>
        public static IEnumerable<string> Look()
        {
            yield return $"scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}, time {Time.time:0.00}";
            // FindObjectsOfType lists only active objects. Roots with any hide flag are left out,
            // and Describe skips inactive children with their subtrees.
            foreach (var root in Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null && g.hideFlags == HideFlags.None))
                foreach (var l in Describe(root.transform, 0)) yield return l;
        }

        static string Tint(Color c) =>
            (c.r < 1 || c.g < 1 || c.b < 1 ? $" tint=({c.r:0.##}, {c.g:0.##}, {c.b:0.##})" : "") + (c.a < 1 ? $" alpha={c.a:0.##}" : "");

        static IEnumerable<string> Describe(Transform t, int depth)
        {
            var go = t.gameObject;
            var p = t.position;
            // Two spaces of indent per level of depth, then the name and the world position to two
            // decimals.
            var parts = new List<string> { new string(' ', depth * 2) + go.name, $"({p.x:0.##}, {p.y:0.##})" };
            var sr = go.GetComponent<SpriteRenderer>();
            if (sr != null && sr.enabled) parts.Add($"sprite={(sr.sprite != null ? sr.sprite.name : "none")}" + Tint(sr.color));
            var cam = go.GetComponent<Camera>();
            if (cam != null) parts.Add($"size={cam.orthographicSize:0.##}");
            var img = go.GetComponent<Image>();
            // Fill is printed only below 1, so images at the default full amount show none.
            if (img != null) parts.Add($"image={(img.sprite != null ? img.sprite.name : "none")}" + Tint(img.color) + (img.fillAmount < 1 ? $" fill={img.fillAmount:0.##}" : ""));
            var text = go.GetComponent<Text>();
            if (text != null) parts.Add($"text=\"{text.text}\"");
            var anim = go.GetComponent<Animator>();
            if (anim != null && anim.CurrentStateName != null) parts.Add($"anim={anim.CurrentStateName}");
            var col = go.GetComponent<Collider2D>();
            if (col != null && col.enabled) parts.Add("collider");
            var button = go.GetComponent<Button>();
            if (button != null) parts.Add(button.interactable ? "button" : "button(disabled)");
            yield return string.Join(" ", parts);
            // Enumerating a Transform yields its direct children in order; each active one is
            // described one level deeper.
            foreach (Transform c in t)
                if (c.gameObject.activeSelf)
                    foreach (var l in Describe(c, depth + 1)) yield return l;
        }
    }
}

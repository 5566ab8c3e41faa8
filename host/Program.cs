// The start: runs the engine's frame loop in real time, builds the scenes the game loads, and
// turns typed commands (stdin, one per line) into the player's input.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EngineStandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        const string Usage = "usage: Host [--data FOLDER] [--server ADDRESS] [--no-fill] | --make-resources";

        public static int Main(string[] args)
        {
            string data = "data", server = "127.0.0.1";
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data" when i + 1 < args.Length: data = args[++i]; break;
                    case "--server" when i + 1 < args.Length: server = args[++i]; break;
                    case "--no-fill": Ads.NoFill = true; break;
                    case "--make-resources": ResourceMaker.Make(Device.ResourcesFolder); return 0;
                    default: Console.Error.WriteLine(Usage); return 2;
                }
            }
            Start(Path.GetFullPath(data), server);
            Device.PrintUrls = true;
            Runtime.PrintErrors = true;
            new Session(Console.In, Console.IsInputRedirected).Run();
            PlayerPrefs.Save();
            return 0;
        }

        /// <summary>Sets up the device and loads the first scene, as the engine player does on launch.</summary>
        public static void Start(string dataFolder, string server)
        {
            Device.UseDataFolder(dataFolder);
            for (int i = 0; i < NetworkTools.servers.Length; i++) NetworkTools.servers[i] = server;
            Runtime.SceneBuilder = Scenes.Build;
            SceneManager.LoadScene(Scenes.Lobby);
        }
    }

    /// <summary>Reads commands and runs each as a little script between frames, while the frame
    /// loop goes on in real time at Application.targetFrameRate.</summary>
    class Session
    {
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        readonly bool echo;
        bool quit;

        public Session(TextReader input, bool echo)
        {
            this.echo = echo;
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
        }

        public void Run()
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            IEnumerator command = null;
            // The first scene loads and starts before the player's first input.
            Runtime.Step(1 / 30f);
            Runtime.Step(1 / 30f);
            while (!quit)
            {
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
                double next = last + 1.0 / fps;
                double now = clock.Elapsed.TotalSeconds;
                if (now < next) Thread.Sleep(TimeSpan.FromSeconds(next - now));
                now = clock.Elapsed.TotalSeconds;
                float dt = (float)Math.Max(0.001, Math.Min(0.1, now - last));
                last = now;

                if (command == null)
                {
                    if (lines.TryTake(out var line)) command = Execute(line.Trim());
                    else if (lines.IsCompleted) break;
                }
                if (command != null && !command.MoveNext()) command = null;
                Runtime.Step(dt);
            }
        }

        IEnumerator Execute(string line)
        {
            if (line.Length == 0 || line.StartsWith("#")) yield break;
            if (echo) Console.WriteLine("> " + line);
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "look": Console.Write(Commands.Look()); break;
                case "quit": quit = true; break;
                case "wait":
                    if (!float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds)) { Console.WriteLine("usage: wait SECONDS"); break; }
                    var clock = Stopwatch.StartNew();
                    while (clock.Elapsed.TotalSeconds < seconds) yield return null;
                    break;
                case "tap":
                    var steps = Commands.Tap(rest);
                    while (steps.MoveNext()) yield return null;
                    break;
                case "drag":
                    int cut = rest.LastIndexOf(' ');
                    if (cut < 0 || !float.TryParse(rest.Substring(cut + 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float dy)) { Console.WriteLine("usage: drag NAME DY"); break; }
                    var drag = Commands.Drag(rest.Substring(0, cut).Trim(), dy);
                    while (drag.MoveNext()) yield return null;
                    break;
                case "type":
                    var typing = Commands.Type(rest);
                    while (typing.MoveNext()) yield return null;
                    break;
                default: Console.WriteLine("commands: look, tap NAME, drag NAME DY, type TEXT, wait SECONDS, quit"); break;
            }
        }
    }

    /// <summary>The player's input and what the player sees, as the commands use them; tests drive
    /// the game through the same calls.</summary>
    public static class Commands
    {
        static bool Visible(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.alpha < 0.01f) return false;
            }
            return true;
        }

        static bool Tappable(GameObject go)
        {
            foreach (var c in go.GetComponents<MonoBehaviour>())
            {
                if (c is Button b && b.interactable) return true;
                if (c is EventTrigger e && e.triggers.Count > 0) return true;
                if (!(c is Selectable) && !(c is ScrollRect) && !(c is EventTrigger) && (c is IPointerDownHandler || c is IPointerClickHandler || c is IDragHandler)) return true;
            }
            return false;
        }

        static IEnumerable<GameObject> ActiveObjects()
        {
            var list = new List<GameObject>();
            void Walk(Transform t)
            {
                if (!t.gameObject.activeSelf) return;
                list.Add(t.gameObject);
                foreach (Transform child in t) Walk(child);
            }
            foreach (var go in Runtime.AllObjects())
                if (go.transform.parent == null) Walk(go.transform);
            return list;
        }

        public static string Shown(TMP_Text t) => Iris.RemoveEndHack(t.text ?? "").Replace("\n", " / ").Trim();

        /// <summary>The scene's name, every visible text and every object that takes a tap.</summary>
        public static string Look()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Scene: " + SceneManager.GetActiveScene().name);
            var keys = new List<string>();
            var tappable = new List<string>();
            foreach (var go in ActiveObjects())
            {
                if (!Visible(go)) continue;
                var text = go.GetComponent<TMP_Text>();
                if (OnKeyboard(go)) { if (Key(go) is string key && !keys.Contains(key)) keys.Add(key); }
                else if (text != null && text.alpha > 0.01f && Shown(text).Length > 0) sb.AppendLine("  \"" + Shown(text) + "\"");
                if (Tappable(go)) tappable.Add(go.name);
            }
            if (keys.Count > 0) sb.AppendLine("Keys: " + string.Join(" ", keys));
            foreach (var line in Cards()) sb.AppendLine(line);
            sb.AppendLine("Tap: " + string.Join(", ", tappable));
            return sb.ToString();
        }

        static bool OnKeyboard(GameObject go) => go.transform.parent is Transform p && (p.GetComponent<Keyboard>() != null || p.GetComponent<EmojiKeyboard>() != null);

        /// <summary>A key of the on-screen keyboards as look lists it and tap takes it: its letter,
        /// "space" for a blank key, else its name (shift, delete, emoji1...); null when it is no key,
        /// is slid off the screen or its keyboard's background is see-through (put away).</summary>
        static string Key(GameObject go)
        {
            var text = go.GetComponent<TMP_Text>();
            if (!OnKeyboard(go) || Center(go).y < 0 || go.GetComponent<Button>() != null || go.transform.parent.GetComponent<Image>() is Image bg && bg.color.a < 0.01f) return null;
            if (text == null) return go.transform.childCount > 0 && !go.name.EndsWith("(Clone)") ? go.name : null;
            if (text.alpha <= 0.01f) return null;
            string s = Shown(text);
            return s.Length == 0 ? "space" : s[0] >= 0xE000 && s[0] < 0xF900 ? go.name : s;
        }

        /// <summary>The cards face up on the table (face down: ??), by whose they are.</summary>
        static IEnumerable<string> Cards()
        {
            var seen = new SortedDictionary<string, List<(float x, string card)>>();
            foreach (var go in ActiveObjects())
            {
                var sr = go.GetComponent<SpriteRenderer>();
                if (sr == null || sr.sprite == null || sr.material.color.a < 0.05f || go.transform.localScale.y < 0.01f) continue;
                string name = sr.sprite.name;
                bool face = name.Length == 2 && Deck.encodeCard(name) != 0;
                if (!face && !name.StartsWith("back")) continue;
                Vector3 p = go.transform.localPosition;
                string owner = null;
                float best = float.MaxValue;
                foreach (var (who, spot) in Scenes.CardSpots)
                {
                    float d = Vector3.Distance(new Vector3(p.x, p.y, 0), new Vector3(spot.x, spot.y, 0));
                    if (d < best) { best = d; owner = who; }
                }
                if (owner == null) continue;
                if (!seen.TryGetValue(owner, out var list)) seen[owner] = list = new List<(float, string)>();
                list.Add((p.x, face ? name : "??"));
            }
            foreach (var pair in seen)
            {
                pair.Value.Sort((a, b) => a.x.CompareTo(b.x));
                yield return "Cards " + pair.Key + ": " + string.Join(" ", pair.Value.Select(c => c.card));
            }
        }

        /// <summary>The topmost active object with that name that takes a tap, else the topmost
        /// visible text that reads so.</summary>
        public static GameObject Find(string name)
        {
            GameObject byName = null, byText = null;
            foreach (var go in ActiveObjects())
            {
                if (go.name == name && Tappable(go)) byName = go;
                var text = go.GetComponent<TMP_Text>();
                if (OnKeyboard(go) ? Visible(go) && Key(go) == name : text != null && Visible(go) && Shown(text) == name) byText = go;
            }
            return byName ?? byText;
        }

        public static Vector2 Center(GameObject go)
        {
            if (go.transform is RectTransform rt)
            {
                var r = rt.rect;
                return rt.TransformPoint(new Vector3(r.center.x, r.center.y, 0));
            }
            return go.transform.position;
        }

        /// <summary>Presses on the object for a frame and lets go.</summary>
        public static IEnumerator Tap(string name)
        {
            var target = Find(name);
            if (target == null) { Console.WriteLine("nothing to tap named \"" + name + "\""); yield break; }
            Vector2 at = Center(target);
            Pointer.Press(target, at);
            yield return null;
            Pointer.Release(at);
            yield return null;
        }

        /// <summary>Presses on the object, holds it for a second's worth of frames (a long press), drags
        /// the pointer by dy pixels (up is positive) and lets go.</summary>
        public static IEnumerator Drag(string name, float dy)
        {
            var target = Find(name);
            if (target == null) { Console.WriteLine("nothing to drag named \"" + name + "\""); yield break; }
            Vector2 at = Center(target);
            Pointer.Press(target, at);
            int holdFrames = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
            for (int i = 0; i < holdFrames; i++) yield return null;
            const int steps = 10;
            for (int i = 1; i <= steps; i++)
            {
                Pointer.DragTo(at + new Vector2(0, dy * i / steps));
                yield return null;
            }
            Pointer.Release(at + new Vector2(0, dy));
            yield return null;
        }

        /// <summary>Types the text on a physical keyboard for one frame; \n, \b and \uXXXX escapes
        /// give return, backspace and the arrow keys (\uF700 up, \uF701 down, \uF702 left, \uF703 right).</summary>
        public static IEnumerator Type(string text)
        {
            Device.InputString = System.Text.RegularExpressions.Regex.Unescape(text);
            yield return null;
            Device.InputString = "";
        }
    }
}

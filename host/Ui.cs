// Builds scene objects the way the editor would: UI elements on canvases of the screen's size,
// world-space sprites, and the wiring of buttons and pointer events to the scripts' handlers.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    static class Ui
    {
        /// <summary>A root canvas covering the screen; world positions on it are screen pixels.</summary>
        public static RectTransform Canvas(string name)
        {
            var go = new GameObject(name);
            var rt = go.AddComponent<RectTransform>();
            go.AddComponent<Canvas>();
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.anchoredPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
            return rt;
        }

        /// <summary>A UI element centred at (x, y) from its parent's centre.</summary>
        public static RectTransform Rect(string name, Transform parent, float x, float y, float w, float h, bool active = true)
        {
            var go = new GameObject(name);
            var rt = go.AddComponent<RectTransform>();
            rt.SetParent(parent, false);
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x, y);
            go.SetActive(active);
            return rt;
        }

        /// <summary>A UI element stretched over its whole parent.</summary>
        public static RectTransform Fill(string name, Transform parent, bool active = true)
        {
            var rt = Rect(name, parent, 0, 0, 0, 0, active);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            return rt;
        }

        public static Image Image(string name, Transform parent, float x, float y, float w, float h, bool active = true)
        {
            var img = Rect(name, parent, x, y, w, h, active).gameObject.AddComponent<Image>();
            return img;
        }

        public static TextMeshProUGUI Text(string name, Transform parent, string text, float x, float y, float w, float h, float size = 28)
        {
            var t = Rect(name, parent, x, y, w, h).gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = size;
            return t;
        }

        /// <summary>A button with a label; the label text goes in a child named after the button.</summary>
        public static Button Button(string name, Transform parent, string label, float x, float y, float w, float h, params UnityAction[] onClick)
        {
            var go = Image(name, parent, x, y, w, h).gameObject;
            var b = go.AddComponent<Button>();
            if (label != null) Text(name + " label", go.transform, label, 0, 0, w, h, Math.Min(28, h * 0.6f)).raycastTarget = false;
            foreach (var a in onClick) b.onClick.AddListener(a);
            return b;
        }

        public static GameObject Hide(this GameObject go) { go.SetActive(false); return go; }

        /// <summary>Adds an entry to the object's EventTrigger, as the editor's Event Trigger panel does.</summary>
        public static void On(GameObject go, EventTriggerType type, Action action)
        {
            var trigger = go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>();
            var entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(_ => action());
            trigger.triggers.Add(entry);
        }

        /// <summary>A world-space sprite object.</summary>
        public static GameObject Sprite(string name, Transform parent, Vector3 localPosition, Sprite sprite = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.AddComponent<SpriteRenderer>().sprite = sprite;
            return go;
        }

        public static GameObject Empty(string name, Transform parent, Vector3 localPosition)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        static Texture2D blank;
        static readonly Dictionary<string, Sprite> art = new Dictionary<string, Sprite>();

        /// <summary>Art the game shows by name: from Resources if there, else a blank placeholder.</summary>
        public static Sprite Art(string name)
        {
            var fromResources = Resources.Load<Sprite>(name);
            if (fromResources != null) return fromResources;
            if (art.TryGetValue(name, out var s) && s) return s;
            if (!blank) blank = new Texture2D(1, 1) { name = "blank" };
            s = UnityEngine.Sprite.Create(blank, new UnityEngine.Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100);
            s.name = name;
            return art[name] = s;
        }

        public static AudioClip Clip(string name) => new AudioClip { name = name };

        public static AudioSource Audio(GameObject go, string clip)
        {
            var a = go.AddComponent<AudioSource>();
            a.clip = Clip(clip);
            return a;
        }
    }
}

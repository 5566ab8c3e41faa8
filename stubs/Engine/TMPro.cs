// Stand-in for TextMeshPro's UI text: text, color, alpha, font size, and a simple fixed-width
// layout behind textInfo, which the caret, the keyboard and the alerts read: each character is
// 0.6 of the font size wide, lines are 1.2 of it high, and a line breaks at '\n' and where a
// character other than a space would pass the rect's width: before that word, or inside a word
// longer than the line.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, Left = 513, Center = 514, Right = 516 }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public Vector3 topLeft;
        public Vector3 bottomLeft;
    }

    public struct TMP_LineInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float baseline;
        public float lineHeight;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
    }

    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public float fontSize = 36;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        [NonSerialized] TMP_TextInfo info;
        [NonSerialized] string laidOut;

        public float alpha { get => color.a; set => color = new Color(color.r, color.g, color.b, value); }

        public TMP_TextInfo textInfo
        {
            get
            {
                Rect r = rectTransform.rect;
                string key = text + "\u0001" + fontSize + "\u0001" + r.width + "\u0001" + r.height;
                if (info == null || laidOut != key) { info = Layout(text ?? "", fontSize, r); laidOut = key; }
                return info;
            }
        }

        public void ForceMeshUpdate() => laidOut = null;

        static TMP_TextInfo Layout(string s, float size, Rect r)
        {
            float w = size * 0.6f, lh = size * 1.2f;
            var ti = new TMP_TextInfo { characterCount = s.Length, characterInfo = new TMP_CharacterInfo[s.Length] };
            var lines = new System.Collections.Generic.List<TMP_LineInfo>();
            int line = 0, first = 0;
            float x = r.x;
            float Top(int l) => r.yMax - l * lh;
            for (int i = 0; i < s.Length; i++)
            {
                // Spaces hang past the edge; any other character that does not fit starts a new line
                // with its word, whose characters are laid out again there.
                if (s[i] != '\n' && s[i] != ' ' && r.width > w && x + w > r.xMax + 0.01f && i > first)
                {
                    int start = s.LastIndexOf(' ', i - 1, i - first) + 1;
                    if (start <= first) start = i;
                    lines.Add(Line(first, start - 1, Top(line), lh, size));
                    line++; first = i = start; x = r.x;
                }
                ti.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = s[i], index = i, lineNumber = line,
                    topLeft = new Vector3(x, Top(line), 0), bottomLeft = new Vector3(x, Top(line) - lh, 0)
                };
                x += w;
                if (s[i] == '\n')
                {
                    lines.Add(Line(first, i, Top(line), lh, size));
                    line++; first = i + 1; x = r.x;
                }
            }
            if (first < s.Length) lines.Add(Line(first, s.Length - 1, Top(line), lh, size));
            ti.lineInfo = lines.ToArray();
            ti.lineCount = lines.Count;
            return ti;
        }

        static TMP_LineInfo Line(int first, int last, float top, float lh, float size) =>
            new TMP_LineInfo { firstCharacterIndex = first, lastCharacterIndex = last, lineHeight = lh, baseline = top - size * 0.9f };
    }

    public class TextMeshProUGUI : TMP_Text { }
}

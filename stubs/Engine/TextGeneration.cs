// Stand-in for Unity's text layout: Font, TextAnchor, TextGenerationSettings,
// UILineInfo and TextGenerator. Fonts are not shipped, so every character is measured as half the font size
// wide (rich-text tags as nothing), and lines wrap at the last space that fits, or mid-word if none does.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class Font : Object { }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public struct TextGenerationSettings
    {
        public int fontSize;
        public bool richText;
        public Vector2 generationExtents;
    }

    public struct UILineInfo { public int startCharIdx; }

    public sealed class TextGenerator
    {
        static readonly Regex tag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?( [^>]*)?>");
        readonly List<UILineInfo> m_Lines = new List<UILineInfo>();
        public IList<UILineInfo> lines => m_Lines;
        public int lineCount => m_Lines.Count;

        public bool Populate(string str, TextGenerationSettings settings)
        {
            m_Lines.Clear();
            var zeroWidth = new bool[str.Length];
            if (settings.richText) foreach (Match m in tag.Matches(str)) for (int k = m.Index; k < m.Index + m.Length; k++) zeroWidth[k] = true;
            void NewLine(int start) => m_Lines.Add(new UILineInfo { startCharIdx = start });
            NewLine(0);
            float x = 0, xAfterSpace = 0, width = settings.generationExtents.x;
            int start = 0, lastSpace = -1;
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '\n') { NewLine(start = i + 1); x = 0; lastSpace = -1; continue; }
                float w = zeroWidth[i] ? 0 : settings.fontSize * 0.5f;
                if (w > 0 && str[i] != ' ' && x + w > width && i > start)
                {
                    if (lastSpace >= start) { NewLine(start = lastSpace + 1); x -= xAfterSpace; }
                    else { NewLine(start = i); x = 0; }
                    lastSpace = -1;
                }
                x += w;
                if (str[i] == ' ' && !zeroWidth[i]) { lastSpace = i; xAfterSpace = x; }
            }
            return true;
        }
    }
}

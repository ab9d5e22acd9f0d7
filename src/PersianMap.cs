using System.Collections.Generic;
using System.Text;

/// <summary>
/// Shapes Persian text for a label that draws its characters one after another from left to right
/// and does no shaping of its own (PersianText). Letters take their joined forms (Arabic
/// Presentation Forms) and each line is put in visual order, right to left, with Latin words and
/// numbers kept left to right inside.
/// </summary>
public static class PersianMap
{
    /// <summary>
    /// Forms of each letter: isolated, final, initial, medial. A letter with two forms joins only to
    /// the letter before it, never to the next; one with one form joins to neither.
    /// </summary>
    static readonly Dictionary<char, string> forms = new Dictionary<char, string>
    {
        { '\u0621', "\uFE80" },                     // hamza
        { '\u0622', "\uFE81\uFE82" },               // alef with madda
        { '\u0623', "\uFE83\uFE84" },               // alef with hamza above
        { '\u0624', "\uFE85\uFE86" },               // waw with hamza
        { '\u0625', "\uFE87\uFE88" },               // alef with hamza below
        { '\u0626', "\uFE89\uFE8A\uFE8B\uFE8C" },   // yeh with hamza
        { '\u0627', "\uFE8D\uFE8E" },               // alef
        { '\u0628', "\uFE8F\uFE90\uFE91\uFE92" },   // beh
        { '\u0629', "\uFE93\uFE94" },               // teh marbuta
        { '\u062A', "\uFE95\uFE96\uFE97\uFE98" },   // teh
        { '\u062B', "\uFE99\uFE9A\uFE9B\uFE9C" },   // theh
        { '\u062C', "\uFE9D\uFE9E\uFE9F\uFEA0" },   // jeem
        { '\u062D', "\uFEA1\uFEA2\uFEA3\uFEA4" },   // hah
        { '\u062E', "\uFEA5\uFEA6\uFEA7\uFEA8" },   // khah
        { '\u062F', "\uFEA9\uFEAA" },               // dal
        { '\u0630', "\uFEAB\uFEAC" },               // thal
        { '\u0631', "\uFEAD\uFEAE" },               // reh
        { '\u0632', "\uFEAF\uFEB0" },               // zain
        { '\u0633', "\uFEB1\uFEB2\uFEB3\uFEB4" },   // seen
        { '\u0634', "\uFEB5\uFEB6\uFEB7\uFEB8" },   // sheen
        { '\u0635', "\uFEB9\uFEBA\uFEBB\uFEBC" },   // sad
        { '\u0636', "\uFEBD\uFEBE\uFEBF\uFEC0" },   // dad
        { '\u0637', "\uFEC1\uFEC2\uFEC3\uFEC4" },   // tah
        { '\u0638', "\uFEC5\uFEC6\uFEC7\uFEC8" },   // zah
        { '\u0639', "\uFEC9\uFECA\uFECB\uFECC" },   // ain
        { '\u063A', "\uFECD\uFECE\uFECF\uFED0" },   // ghain
        { '\u0641', "\uFED1\uFED2\uFED3\uFED4" },   // feh
        { '\u0642', "\uFED5\uFED6\uFED7\uFED8" },   // qaf
        { '\u0643', "\uFED9\uFEDA\uFEDB\uFEDC" },   // arabic kaf
        { '\u0644', "\uFEDD\uFEDE\uFEDF\uFEE0" },   // lam
        { '\u0645', "\uFEE1\uFEE2\uFEE3\uFEE4" },   // meem
        { '\u0646', "\uFEE5\uFEE6\uFEE7\uFEE8" },   // noon
        { '\u0647', "\uFEE9\uFEEA\uFEEB\uFEEC" },   // heh
        { '\u0648', "\uFEED\uFEEE" },               // waw
        { '\u0649', "\uFEEF\uFEF0\uFBE8\uFBE9" },   // alef maksura
        { '\u064A', "\uFEF1\uFEF2\uFEF3\uFEF4" },   // arabic yeh
        { '\u067E', "\uFB56\uFB57\uFB58\uFB59" },   // peh
        { '\u0686', "\uFB7A\uFB7B\uFB7C\uFB7D" },   // tcheh
        { '\u0698', "\uFB8A\uFB8B" },               // jeh
        { '\u06A9', "\uFB8E\uFB8F\uFB90\uFB91" },   // keheh
        { '\u06AF', "\uFB92\uFB93\uFB94\uFB95" },   // gaf
        { '\u06C0', "\uFBA4\uFBA5" },               // heh with yeh above
        { '\u06CC', "\uFBFC\uFBFD\uFBFE\uFBFF" },   // farsi yeh
    };

    /// <summary>
    /// Lam followed by one of these alefs becomes one ligature: isolated, final. It does not join
    /// to the next letter.
    /// </summary>
    static readonly Dictionary<char, string> lamAlef = new Dictionary<char, string>
    {
        { '\u0622', "\uFEF5\uFEF6" },
        { '\u0623', "\uFEF7\uFEF8" },
        { '\u0625', "\uFEF9\uFEFA" },
        { '\u0627', "\uFEFB\uFEFC" },
    };

    const char lam = '\u0644';
    const char tatweel = '\u0640';
    const char zwj = '\u200D';
    const char zwnj = '\u200C';

    /// <summary>
    /// Pairs that swap in right-to-left runs, since the label draws every glyph unmirrored.
    /// </summary>
    const string mirrored = "()[]{}<>\u00AB\u00BB";
    /// <summary>
    /// Separators that stay inside a number when they stand between two digits (1,000 and 12:30).
    /// </summary>
    const string numberSeparators = ".,:/\u066B\u066C";
    /// <summary>
    /// Signs that belong to the number they touch (50%).
    /// </summary>
    const string numberSigns = "%\u066A$#\u00B0";

    /// <summary>
    /// True if the text holds a letter, digit or sign of the Arabic script (Persian included).
    /// </summary>
    public static bool HasPersianChar(string text)
    {
        if (text == null)
        {
            return false;
        }
        foreach (char c in text)
        {
            if ((c >= '\u0600' && c <= '\u06FF') || (c >= '\u0750' && c <= '\u077F') ||
                (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFC'))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shapes the text and puts each line in visual order; the line order stays. Text with no letter
    /// to shape comes back as it is, and so does this method's own output (it holds presentation
    /// forms only), so shaping twice changes nothing. A line takes its direction from its first
    /// letter. With fixAtHeadForLine every line is laid out right to left from its head, as
    /// PersianText needs to measure line breaks: reversing such a line gives back its logical order.
    /// </summary>
    public static string FixPersian(string text, bool fixAtHeadForLine = false)
    {
        if (text == null || !NeedsShaping(text))
        {
            return text;
        }
        var result = new StringBuilder(text.Length);
        int start = 0;
        for (int i = 0; i <= text.Length; i++)
        {
            if (i == text.Length || text[i] == '\n' || text[i] == '\r')
            {
                result.Append(OrderLine(Shape(text.Substring(start, i - start)), fixAtHeadForLine));
                if (i < text.Length)
                {
                    result.Append(text[i]);
                }
                start = i + 1;
            }
        }
        return result.ToString();
    }

    static bool NeedsShaping(string text)
    {
        foreach (char c in text)
        {
            if (forms.ContainsKey(c))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Harakat and other marks sit on a letter and don't break the joining around it.
    /// </summary>
    static bool IsMark(char c)
    {
        return (c >= '\u064B' && c <= '\u065F') || c == '\u0670';
    }

    /// <summary>
    /// Index of the nearest character before (step -1) or after (step 1) i that is not a mark, or -1.
    /// </summary>
    static int Neighbour(string line, int i, int step)
    {
        i += step;
        while (i >= 0 && i < line.Length && IsMark(line[i]))
        {
            i += step;
        }
        return i >= 0 && i < line.Length ? i : -1;
    }

    static bool JoinsToNext(string line, int i)
    {
        string f;
        return i >= 0 && (line[i] == tatweel || line[i] == zwj || (forms.TryGetValue(line[i], out f) && f.Length == 4));
    }

    static bool JoinsToPrevious(string line, int i)
    {
        string f;
        return i >= 0 && (line[i] == tatweel || line[i] == zwj || (forms.TryGetValue(line[i], out f) && f.Length > 1));
    }

    /// <summary>
    /// Replaces each letter of one line (logical order) by its joined form. ZWNJ only stops the
    /// joining, so it is dropped once that is done.
    /// </summary>
    static List<char> Shape(string line)
    {
        var shaped = new List<char>(line.Length);
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            string f;
            if (c == zwnj)
            {
                continue;
            }
            if (!forms.TryGetValue(c, out f))
            {
                shaped.Add(c);
                continue;
            }
            bool joinPrevious = f.Length > 1 && JoinsToNext(line, Neighbour(line, i, -1));
            int next = Neighbour(line, i, 1);
            string ligature;
            if (c == lam && next >= 0 && lamAlef.TryGetValue(line[next], out ligature))
            {
                shaped.Add(ligature[joinPrevious ? 1 : 0]);
                // Marks between lam and alef follow the ligature.
                for (i++; i < next; i++)
                {
                    shaped.Add(line[i]);
                }
                continue;
            }
            bool joinNext = f.Length == 4 && JoinsToPrevious(line, next);
            // isolated 0, final 1, initial 2, medial 3
            shaped.Add(f[(joinPrevious ? 1 : 0) + (joinNext ? 2 : 0)]);
        }
        return shaped;
    }

    /// <summary>
    /// 'R' right-to-left letter, 'L' left-to-right letter, 'N' digit, 'O' anything else.
    /// </summary>
    static char Direction(char c)
    {
        if ((c >= '0' && c <= '9') || (c >= '\u0660' && c <= '\u0669') || (c >= '\u06F0' && c <= '\u06F9'))
        {
            return 'N';
        }
        if ((c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFC'))
        {
            return 'R';
        }
        return char.IsLetter(c) ? 'L' : 'O';
    }

    /// <summary>
    /// Puts one shaped line in visual order: resolves every character to right-to-left or
    /// left-to-right, gives it a level (numbers and Latin inside a right-to-left line one level up)
    /// and reverses runs from the highest level down.
    /// </summary>
    static string OrderLine(List<char> line, bool rightToLeft)
    {
        int n = line.Count;
        var dir = new char[n];
        for (int i = 0; i < n; i++)
        {
            dir[i] = Direction(line[i]);
        }
        if (!rightToLeft)
        {
            int first = System.Array.FindIndex(dir, d => d == 'R' || d == 'L');
            rightToLeft = first >= 0 && dir[first] == 'R';
        }
        char lineDir = rightToLeft ? 'R' : 'L';

        // Separators between digits and signs touching digits join the number.
        for (int i = 1; i < n - 1; i++)
        {
            if (dir[i] == 'O' && dir[i - 1] == 'N' && dir[i + 1] == 'N' && numberSeparators.IndexOf(line[i]) >= 0)
            {
                dir[i] = 'N';
            }
        }
        for (int i = 0; i < n; i++)
        {
            if (dir[i] == 'N')
            {
                for (int j = i - 1; j >= 0 && dir[j] == 'O' && numberSigns.IndexOf(line[j]) >= 0; j--)
                {
                    dir[j] = 'N';
                }
                for (int j = i + 1; j < n && dir[j] == 'O' && numberSigns.IndexOf(line[j]) >= 0; j++)
                {
                    dir[j] = 'N';
                }
            }
        }

        // A number after a left-to-right letter (or at the head of a left-to-right line) is read
        // as part of the left-to-right text.
        char lastStrong = lineDir;
        for (int i = 0; i < n; i++)
        {
            if (dir[i] == 'R' || dir[i] == 'L')
            {
                lastStrong = dir[i];
            }
            else if (dir[i] == 'N' && lastStrong == 'L')
            {
                dir[i] = 'L';
            }
        }

        // Spaces and signs take the direction of both sides when they agree, otherwise the line's.
        // Numbers count as right-to-left here; the line's ends count as the line's direction.
        for (int i = 0; i < n; i++)
        {
            if (dir[i] != 'O')
            {
                continue;
            }
            int end = i;
            while (end < n && dir[end] == 'O')
            {
                end++;
            }
            char before = i > 0 ? (dir[i - 1] == 'L' ? 'L' : 'R') : lineDir;
            char after = end < n ? (dir[end] == 'L' ? 'L' : 'R') : lineDir;
            for (int j = i; j < end; j++)
            {
                dir[j] = before == after ? before : lineDir;
            }
            i = end - 1;
        }

        var chars = line.ToArray();
        var levels = new int[n];
        int maxLevel = 0;
        for (int i = 0; i < n; i++)
        {
            levels[i] = dir[i] == 'R' ? 1 : dir[i] == 'N' ? 2 : rightToLeft ? 2 : 0;
            maxLevel = System.Math.Max(maxLevel, levels[i]);
            int m = mirrored.IndexOf(chars[i]);
            if (levels[i] == 1 && m >= 0)
            {
                chars[i] = mirrored[m ^ 1];
            }
        }
        for (int level = maxLevel; level >= 1; level--)
        {
            for (int i = 0; i < n; i++)
            {
                if (levels[i] < level)
                {
                    continue;
                }
                int end = i;
                while (end < n && levels[end] >= level)
                {
                    end++;
                }
                System.Array.Reverse(chars, i, end - i);
                System.Array.Reverse(levels, i, end - i);
                i = end - 1;
            }
        }
        return new string(chars);
    }
}

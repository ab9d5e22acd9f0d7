/*
 * Validates and censors user text in English and Persian. Input is split into runs of Latin or
 * Persian characters, and each run is normalized by lowercasing, mapping look-alike symbols and
 * variant letters to base letters, and collapsing repeated letters. It is then tested for
 * substrings from word lists, and any hit replaces the whole run with ****. The English lists are
 * stored rot13-encoded and decoded lazily on first access. CheckWord reuses the same censoring to
 * reject names, and there are small helpers for username cleanup, Persian detection and email
 * syntax.
 */
using System.Collections.Generic;
using UnityEngine;


class WordChecker
{
    public enum WordState
    {
        Usable, BadWord, InvalidFormat
    }

    /// <summary>
    /// Collapses any run of one repeated character to a single copy, e.g. "heeello" becomes "helo".
    /// </summary>
    static string filterSingleRep(string input)
    {
        System.Text.RegularExpressions.Regex regex =
                     new System.Text.RegularExpressions.Regex(@"(.)\1+");

        // replace repetitions of characters with single occurance of it
        System.Text.RegularExpressions.MatchEvaluator evaluator =
            new System.Text.RegularExpressions.MatchEvaluator
                            (m => m.Value[0].ToString());

        return regex.Replace(input, evaluator);
    }

    /// <summary>
    /// Caps runs at two copies, e.g. "heeello" becomes "heello", so words spelled with a doubled
    /// letter still match after long repetitions.
    /// </summary>
    static string filterDualRep(string input)
    {
        System.Text.RegularExpressions.Regex regex =
                     new System.Text.RegularExpressions.Regex(@"(.)\1+");

        // replace repetitions of characters with two occurances of it
        System.Text.RegularExpressions.MatchEvaluator evaluator =
            new System.Text.RegularExpressions.MatchEvaluator
                            (m => m.Value[0].ToString() + m.Value[0].ToString());

        return regex.Replace(input, evaluator);
    }

    /// <summary>
    /// Any character outside lowercase a–z, digits and underscore becomes an underscore, including
    /// uppercase letters: "Ab c" becomes "_b_c".
    /// </summary>
    public static string FixUsername(string username)
    {
        System.Text.RegularExpressions.Regex regex =
                     new System.Text.RegularExpressions.Regex(@"[^a-z0-9_]");

        return regex.Replace(username, "_");
    }

    /// <summary>
    /// True only for a non-empty string made entirely of underscores.
    /// </summary>
    public static bool IsAllUnderline(string username) {
        System.Text.RegularExpressions.Regex regex =
                     new System.Text.RegularExpressions.Regex(@"^_+$");

        return regex.IsMatch(username);
    }

    /// <summary>
    /// True when at least one character belongs to the persianChars class.
    /// </summary>
    public static bool IsPersian(string username) {
        System.Text.RegularExpressions.Regex regex =
                     new System.Text.RegularExpressions.Regex($"[{persianChars}]");

        return regex.IsMatch(username);
    }

    /// <summary>
    /// A name must be 4 to 20 characters of ASCII letters, digits, '!' or '_'; it is a BadWord when
    /// censoring would change it.
    /// </summary>
    public static WordState CheckWord(string word)
    {
        var r = new System.Text.RegularExpressions.Regex(@"^[A-Za-z0-9!_]{4,20}$");

        if (!r.IsMatch(word))
            return WordState.InvalidFormat;

        if (word != censorLine(word))
        {
            return WordState.BadWord;
        }

        return WordState.Usable;
    }

    /// <summary>
    /// Rotates ASCII letters by 13 within their own case and leaves all other characters unchanged;
    /// applying it twice restores the input.
    /// </summary>
    static string rot13(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;

        char[] array = input.ToCharArray();
        for (int i = 0; i < array.Length; i++)
        {
            char character = array[i];
            if (character >= 'a' && character <= 'z')
            {
                int code = (int)character + 13;
                // 122 is 'z' and 90 is 'Z'; subtracting 26 wraps the shifted code back into the
                // alphabet.
                if(code > 122)
                {
                    code -= 26;
                }
                array[i] = (char)code;
            }
            else if (character >= 'A' && character <= 'Z')
            {
                int code = (int)character + 13;
                if(code > 90)
                {
                    code -= 26;
                }
                array[i] = (char)code;
            }
            else
            {
                array[i] = character;
            }
        }
        return new string(array);
    }
    static List<string> _badWords1 = null;
    /// <summary>
    /// Lazily decodes the stored rot13 entries in place on first access, so later calls return the
    /// same decoded list.
    /// </summary>
    public static List<string> badWords1 {
        get {
            if (_badWords1 == null)
            {
                _badWords1 = new List<string>{
                    "xve",
                    "xbf",
                    "znzr",
                    "crfgba",
                    "crfgna",
                    "znuory",
                    "wrafv",
                    "frk",
                    "shpx",
                    "oybjwbo",
                    "nany",
                    "wraqr",
                    "oernfg",
                    "gbxuznz",
                    "gbxuzv",
                    "dav",
                    "xha",
                    "qnlbf",
                    "snurfur",
                    "snurpur",
                    "unebzmnqr",
                    "phag",
                    "ihyin",
                    "ubeal",
                    "wnxrfu",
                    "chfl",
                    "juber",
                };
                // Decoding happens only once because the list is assigned before the loop and the
                // null check is skipped afterward.
                for (int i = 0; i < _badWords1.Count; i++)
                    _badWords1[i] = rot13(_badWords1[i]);
            }
            return _badWords1;
        }

    }
    static List<string> _badWords2 = null;
    /// <summary>
    /// Matched against the dual-rep forms, since single-rep collapsing would remove a doubled
    /// letter these entries need.
    /// </summary>
    public static List<string> badWords2 {
        get {
            if (_badWords2 == null)
            {
                _badWords2 = new List<string>() {
                    "xbba",
                    "obbo",
                    "nff",
                };
                for (int i = 0; i < _badWords2.Count; i++)
                    _badWords2[i] = rot13(_badWords2[i]);
            }
                
            return _badWords2;
        }
    }
    /// <summary>
    /// Stored as plain text and compared after Persian unification; some entries include U+200C,
    /// the zero-width non-joiner, between their parts.
    /// </summary>
    private static List<string> badWordsPersian = new List<string>() {
        "کیر",
        "کُس",
        "مهبل",
        "ممه",
        "پستون",
        "پستان",
        "سکس",
        "فاک",
        "جنده",
        "تخمم",
        "تخمی",
        "کیونی",
        "کونی",
        "کون",
        "دیوس",
        "دیوث",
        "فاحشه",
        "حرومزاده",
        "حرامزاده",
        "واژن",
        "حشری",
        "جاکش",
        "کسکش",
        "کُسکش",
        "کس\u200Cکش",
        "کُس\u200Cکش",
        "مادرجنده",
        "خوارکسده",
        "خارکسده",
        "کیرم",
        "بکیرم",
        "کیری",
        "قحبه",
        "قَحبه",
        "کونت",
        "کونها",
        "کونکش",
        "کیونت",
        "کیونکش",
        "کسلیس",
        "گایی",
        "میگام",
    };

    /// <summary>
    /// Folds variant Arabic-script letters to one form, so text typed with either keyboard layout
    /// matches the list.
    /// </summary>
    private static Dictionary<char, char> persianUnifiers = new Dictionary<char, char>()
    {
        {'ك', 'ک'},
        {'ي', 'ی'},
        {'ى', 'ی'},
        {'ئ', 'ی'},
        {'أ', 'ا'},
        {'إ', 'ا'}
    };

    /// <summary>
    /// Adds look-alike digit and symbol mappings to the letter folds, so "h3ll0" is read as "hello"
    /// before matching.
    /// </summary>
    private static Dictionary<char, char> unifiers = new Dictionary<char, char>()
    {
        {'ك', 'ک'},
        {'ي', 'ی'},
        {'ى', 'ی'},
        {'ئ', 'ی'},
        {'أ', 'ا'},
        {'إ', 'ا'},
        {'$', 's'},
        {'5', 's'},
        {'@', 'a'},
        {'3', 'e'},
        {'1', 'l'},
        {'0', 'o'},
        {'4', 'a'},
        {'6', 'b'},
        {'2', 'z'},
        {'!', 'i'},
        {'7', 't'},
        {'9', 'g'},
        {'ö', 'o'},
        {'ü', 'u'}
    };

    /// <summary>
    /// Drops every carriage return and maps characters one by one; persianOnly limits the mapping
    /// to the letter folds, leaving digits and symbols untouched.
    /// </summary>
    private static string unify(string txt, bool persianOnly)
    {
        string ret = "";
        foreach (char c in txt)
        {
            if (c == '\r') continue;
            if (persianOnly)
            {
                if (persianUnifiers.ContainsKey(c))
                    ret += persianUnifiers[c];
                else
                    ret += c;
            }
            else if (unifiers.ContainsKey(c))
                ret += unifiers[c];
            else
                ret += c;
        }
        return ret;
    }

    private static string persianChars = "ئءؤرلایيةوزژظشسيبپلاتنمكکگطضصثقفغعهخحچجدذْلآآلأأـلإإًٌٍَُِّْٰ";
    private static System.Text.RegularExpressions.Regex englishRE = new System.Text.RegularExpressions.Regex(@"([A-Za-z0-9$@!üö]+)");
    /// <summary>
    /// A run of characters from persianChars forms one word for the Persian pass.
    /// </summary>
    private static System.Text.RegularExpressions.Regex persianRE = new System.Text.RegularExpressions.Regex($"([{persianChars}]+)");

    /// <summary>
    /// An empty string is returned unchanged. Only letter folds are applied to the returned text,
    /// so digits and symbols outside censored words survive as typed.
    /// </summary>
    public static string CensorText(string txt)
    {
        if (txt.Length == 0)
            return txt;

        txt = unify(txt, true);
        // Splitting after unify, which removes '\r', turns CRLF input into '\n'-joined output.
        var lines = txt.Split('\n');
        List<string> censoredLines = new List<string>();
        foreach (var line in lines)
        {
            censoredLines.Add(censorLine(line));
        }
        return string.Join("\n", censoredLines.ToArray());
    }

    private static string censorLine(string line) {
        var censored = line;
        // The English pass runs first, and the Persian pass then scans its result.
        censored = englishRE.Replace(censored, m => censorWord(m.Value));
        censored = persianRE.Replace(censored, m => censorWord(m.Value, true));
        return censored;
    }

    /// <summary>
    /// MailAddress throws FormatException for malformed input and ArgumentException for null or
    /// empty input; both map to false.
    /// </summary>
    public static bool IsEmailValid(string emailaddress)
    {
        try
        {
            new System.Net.Mail.MailAddress(emailaddress);

            return true;
        }
        catch (System.FormatException)
        {
            return false;
        }
        catch (System.ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// A match anywhere inside the word, as a substring, replaces the whole word with exactly four
    /// asterisks, whatever its length.
    /// </summary>
    private static string censorWord(string word, bool isPersian = false)
    {
        var censored = word;
        var lowerWord = unify(word.ToLower(), false);
        // A second variant with 'u' read as 'o' also catches that letter swap.
        var uToOWord = lowerWord.Replace("u", "o");

        var filteredLowerWord = filterSingleRep(lowerWord);
        var filteredUToOWord = filterSingleRep(uToOWord);

        var filteredDualRepLowerWord = filterDualRep(lowerWord);
        var filteredDualRepUToOWord = filterDualRep(uToOWord);

        // Persian words are checked against the single-rep form and, for entries with a doubled
        // letter, the dual-rep form.
        if (isPersian)
        {
            foreach (var b in badWordsPersian)
            {
                if (filteredLowerWord.Contains(b) || filteredDualRepLowerWord.Contains(b))
                {
                    censored = "****";
                    break;
                }
            }
        }
        else
        {
            foreach (var b in badWords1)
            {
                if (filteredLowerWord.Contains(b) || filteredUToOWord.Contains(b))
                {
                    censored = "****";
                    break;
                }
            }

            foreach (var b in badWords2)
            {
                if (filteredDualRepLowerWord.Contains(b) || filteredDualRepUToOWord.Contains(b))
                {
                    censored = "****";
                    break;
                }
            }
        }

        return censored;
    }
}

using System.Text;

namespace MegabonkArabic;

/// <summary>
/// Joins Arabic letters into their Presentation Forms-B shapes, because TMP draws the characters
/// it is given one by one and knows nothing of Arabic joining.
/// </summary>
internal static class ArabicShaper
{
    /// <summary>
    /// Number of forms each letter has in Presentation Forms-B, for U+0621 to U+064A (U+063B to
    /// U+0640 have none): 1 never joins, 2 joins only to the letter before it (isolated, final),
    /// 4 joins on both sides (isolated, final, initial, medial). The forms follow one another from
    /// U+FE80 in this order, so a letter's first form is the sum of the counts before it.
    /// </summary>
    private const string FormCounts = "12222424244444222244444444" + "000000" + "4444444224";

    private static readonly int[] FirstForm = new int[FormCounts.Length];

    static ArabicShaper()
    {
        int next = 0xFE80;
        for (int i = 0; i < FormCounts.Length; i++)
        {
            FirstForm[i] = next;
            next += FormCounts[i] - '0';
        }
    }

    /// <summary>Any Arabic character, logical or already shaped.</summary>
    public static bool ContainsArabic(string s)
    {
        if (string.IsNullOrEmpty(s)) return false;
        foreach (char c in s)
        {
            if (IsArabic(c)) return true;
        }
        return false;
    }

    /// <summary>Arabic letters still in logical form; Shape replaces every one of them, so its
    /// output never needs shaping again.</summary>
    public static bool NeedsShaping(string s)
    {
        if (string.IsNullOrEmpty(s)) return false;
        foreach (char c in s)
        {
            if (Forms(c) > 0) return true;
        }
        return false;
    }

    /// <summary>Joined forms in logical order, with left-to-right runs reversed in place so that
    /// they read in their own order once a right-to-left label reverses the whole line.</summary>
    public static string Shape(string s)
    {
        if (!ContainsArabic(s)) return s;
        var sb = new StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            int forms = Forms(c);
            if (forms == 0)
            {
                sb.Append(c);
                continue;
            }
            int prev = Neighbour(s, i, -1), next = Neighbour(s, i, 1);
            bool joinsBefore = JoinsToPrevious(c) && prev >= 0 && JoinsToNext(s[prev]);
            if (c == '\u0644' && next >= 0 && LamAlef(s[next]) is int ligature)
            {
                sb.Append((char)(ligature + (joinsBefore ? 1 : 0)));
                // Harakat between the lam and the alef stay; the alef itself is in the ligature.
                sb.Append(s, i + 1, next - i - 1);
                i = next;
                continue;
            }
            bool joinsAfter = JoinsToNext(c) && next >= 0 && JoinsToPrevious(s[next]);
            int form = joinsBefore ? (joinsAfter ? 3 : 1) : (joinsAfter ? 2 : 0);
            sb.Append((char)(FirstForm[c - 0x0621] + form));
        }
        ReverseLeftToRightRuns(sb);
        return sb.ToString();
    }

    private static bool IsArabic(char c) => c >= 0x0600 && c <= 0x06FF || c >= 0xFB50 && c <= 0xFDFF || c >= 0xFE70 && c <= 0xFEFF;

    private static int Forms(char c) => c >= 0x0621 && c <= 0x064A ? FormCounts[c - 0x0621] - '0' : 0;

    // The tatweel (U+0640) has no forms of its own but joins on both sides.
    private static bool JoinsToNext(char c) => Forms(c) == 4 || c == '\u0640';

    private static bool JoinsToPrevious(char c) => Forms(c) > 1 || c == '\u0640';

    /// <summary>Harakat (U+064B to U+065F, U+0670) are skipped when looking for neighbours.</summary>
    private static bool IsHaraka(char c) => c >= 0x064B && c <= 0x065F || c == 0x0670;

    private static int Neighbour(string s, int i, int step)
    {
        for (i += step; i >= 0 && i < s.Length; i += step)
        {
            if (!IsHaraka(s[i])) return i;
        }
        return -1;
    }

    /// <summary>The isolated lam-alef ligature for an alef, or null; the final form follows it.</summary>
    private static int? LamAlef(char alef) => alef switch
    {
        '\u0622' => 0xFEF5,
        '\u0623' => 0xFEF7,
        '\u0625' => 0xFEF9,
        '\u0627' => 0xFEFB,
        _ => null,
    };

    private static bool IsLeftToRight(char c) => char.IsDigit(c) || char.IsLetter(c) && !IsArabic(c);

    /// <summary>A run starts and ends with a left-to-right character (digits, Latin) and holds no
    /// Arabic; spaces and dots inside it go with it.</summary>
    private static void ReverseLeftToRightRuns(StringBuilder sb)
    {
        for (int i = 0; i < sb.Length; i++)
        {
            if (!IsLeftToRight(sb[i])) continue;
            int end = i;
            for (int j = i + 1; j < sb.Length && (IsLeftToRight(sb[j]) || !IsArabic(sb[j])); j++)
            {
                if (IsLeftToRight(sb[j])) end = j;
            }
            for (int a = i, b = end; a < b; a++, b--) (sb[a], sb[b]) = (sb[b], sb[a]);
            i = end;
        }
    }
}

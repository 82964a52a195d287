// Stand-in for the Myevan Korean particle library (Myevan.Korean): ReplaceJosa picks each written particle pair
// ("(은)는", "(이)가", "(을)를", "(과)와", "(아)야", "(으)로", "(이)라" ...) by whether the word before it ends in
// a final consonant.
using System.Text;
using System.Text.RegularExpressions;

namespace Myevan
{
    public static class Korean
    {
        // The two forms of each pair: after a final consonant, after a vowel.
        static readonly string[,] Pairs =
        {
            { "은", "는" }, { "이", "가" }, { "을", "를" }, { "과", "와" }, { "아", "야" },
        };

        static readonly Regex Josa = new Regex(@"\((은|는|이|가|을|를|과|와|아|야|으)\)([가-힣]?)");

        /// <summary>Replaces every particle written with a parenthesis by the form the word before it takes.</summary>
        public static string ReplaceJosa(string src)
        {
            if (string.IsNullOrEmpty(src) || src.IndexOf('(') < 0) return src;
            var sb = new StringBuilder(src.Length);
            int last = 0;
            foreach (Match m in Josa.Matches(src))
            {
                sb.Append(src, last, m.Index - last);
                last = m.Index + m.Length;
                string inner = m.Groups[1].Value;
                string next = m.Groups[2].Value;
                int jong = FinalConsonant(src, m.Index);
                if (jong < 0)
                {
                    // No word in front: leave the text as written.
                    sb.Append(m.Value);
                    continue;
                }
                bool hasFinal = jong > 0;
                string pair = PairOf(inner, next);
                if (pair != null)
                {
                    sb.Append(pair == "first" ? (hasFinal ? inner : next) : (hasFinal ? next : inner));
                }
                else if (inner == "으")
                {
                    // (으)로: a final ㄹ takes 로 as a vowel does.
                    sb.Append(hasFinal && jong != 8 ? "으" + next : next);
                }
                else if (inner == "이")
                {
                    // (이)라, (이)여, (이)나, (이)랑 ...: 이 is kept after a final consonant.
                    sb.Append(hasFinal ? "이" + next : next);
                }
                else
                {
                    sb.Append(m.Value);
                }
            }
            sb.Append(src, last, src.Length - last);
            return sb.ToString();
        }

        /// <summary>"first" when inner is the after-consonant form of a pair with next, "second" when reversed.</summary>
        static string PairOf(string inner, string next)
        {
            for (int i = 0; i < Pairs.GetLength(0); i++)
            {
                if (Pairs[i, 0] == inner && Pairs[i, 1] == next) return "first";
                if (Pairs[i, 1] == inner && Pairs[i, 0] == next) return "second";
            }
            return null;
        }

        /// <summary>
        /// The final consonant index (0 = none, 8 = ㄹ) of the last syllable before pos, skipping rich text tags;
        /// digits count by their Korean reading; -1 when nothing readable is there.
        /// </summary>
        static int FinalConsonant(string s, int pos)
        {
            int i = pos - 1;
            while (i >= 0)
            {
                char c = s[i];
                if (c == '>')
                {
                    int open = s.LastIndexOf('<', i);
                    if (open < 0) return -1;
                    i = open - 1;
                    continue;
                }
                if (c == ' ' || c == '"' || c == '\'' || c == ')' || c == ']') { i--; continue; }
                if (c >= '가' && c <= '힣') return (c - '가') % 28;
                if (c >= '0' && c <= '9') return DigitFinals[c - '0'];
                // Latin letters and other signs: read as ending in a vowel.
                return 0;
            }
            return -1;
        }

        // 영 일 이 삼 사 오 육 칠 팔 구 (ㅇ=21, ㄹ=8, ㅁ=16, ㄱ=1).
        static readonly int[] DigitFinals = { 21, 8, 0, 16, 0, 0, 1, 8, 8, 0 };
    }
}

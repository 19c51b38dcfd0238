/*
 * Rewrites Persian and Arabic letters into the presentation forms that show how they join, for
 * terminals that draw each character as it stands. The forms table gives up to four forms per
 * letter. Reshape_BioStation picks one form for each letter from whether its neighbours join it.
 * Characters keep their order and only their code points change, while characters outside the
 * table are copied unchanged.
 */
using System.Collections.Generic;
using System.Text;

namespace PersianUtils
{
    /// <summary>
    /// Persian text for terminals that draw letters one by one: each Arabic-script letter is replaced by its
    /// contextual presentation form (isolated, final, initial or medial), so the joined shapes show.
    /// </summary>
    public class PersianUtils
    {
        // letter → isolated, final, initial, medial (0 where the letter has no such form: it joins on its right only)
        static readonly Dictionary<char, char[]> forms = new Dictionary<char, char[]>
        {
            { '\u0621', new[] { '\uFE80', '\0', '\0', '\0' } }, { '\u0622', new[] { '\uFE81', '\uFE82', '\0', '\0' } },
            { '\u0623', new[] { '\uFE83', '\uFE84', '\0', '\0' } }, { '\u0624', new[] { '\uFE85', '\uFE86', '\0', '\0' } },
            { '\u0625', new[] { '\uFE87', '\uFE88', '\0', '\0' } }, { '\u0626', new[] { '\uFE89', '\uFE8A', '\uFE8B', '\uFE8C' } },
            { '\u0627', new[] { '\uFE8D', '\uFE8E', '\0', '\0' } }, { '\u0628', new[] { '\uFE8F', '\uFE90', '\uFE91', '\uFE92' } },
            { '\u0629', new[] { '\uFE93', '\uFE94', '\0', '\0' } }, { '\u062A', new[] { '\uFE95', '\uFE96', '\uFE97', '\uFE98' } },
            { '\u062B', new[] { '\uFE99', '\uFE9A', '\uFE9B', '\uFE9C' } }, { '\u062C', new[] { '\uFE9D', '\uFE9E', '\uFE9F', '\uFEA0' } },
            { '\u062D', new[] { '\uFEA1', '\uFEA2', '\uFEA3', '\uFEA4' } }, { '\u062E', new[] { '\uFEA5', '\uFEA6', '\uFEA7', '\uFEA8' } },
            { '\u062F', new[] { '\uFEA9', '\uFEAA', '\0', '\0' } }, { '\u0630', new[] { '\uFEAB', '\uFEAC', '\0', '\0' } },
            { '\u0631', new[] { '\uFEAD', '\uFEAE', '\0', '\0' } }, { '\u0632', new[] { '\uFEAF', '\uFEB0', '\0', '\0' } },
            { '\u0633', new[] { '\uFEB1', '\uFEB2', '\uFEB3', '\uFEB4' } }, { '\u0634', new[] { '\uFEB5', '\uFEB6', '\uFEB7', '\uFEB8' } },
            { '\u0635', new[] { '\uFEB9', '\uFEBA', '\uFEBB', '\uFEBC' } }, { '\u0636', new[] { '\uFEBD', '\uFEBE', '\uFEBF', '\uFEC0' } },
            { '\u0637', new[] { '\uFEC1', '\uFEC2', '\uFEC3', '\uFEC4' } }, { '\u0638', new[] { '\uFEC5', '\uFEC6', '\uFEC7', '\uFEC8' } },
            { '\u0639', new[] { '\uFEC9', '\uFECA', '\uFECB', '\uFECC' } }, { '\u063A', new[] { '\uFECD', '\uFECE', '\uFECF', '\uFED0' } },
            { '\u0641', new[] { '\uFED1', '\uFED2', '\uFED3', '\uFED4' } }, { '\u0642', new[] { '\uFED5', '\uFED6', '\uFED7', '\uFED8' } },
            { '\u0643', new[] { '\uFED9', '\uFEDA', '\uFEDB', '\uFEDC' } }, { '\u0644', new[] { '\uFEDD', '\uFEDE', '\uFEDF', '\uFEE0' } },
            { '\u0645', new[] { '\uFEE1', '\uFEE2', '\uFEE3', '\uFEE4' } }, { '\u0646', new[] { '\uFEE5', '\uFEE6', '\uFEE7', '\uFEE8' } },
            { '\u0647', new[] { '\uFEE9', '\uFEEA', '\uFEEB', '\uFEEC' } }, { '\u0648', new[] { '\uFEED', '\uFEEE', '\0', '\0' } },
            { '\u0649', new[] { '\uFEEF', '\uFEF0', '\0', '\0' } }, { '\u064A', new[] { '\uFEF1', '\uFEF2', '\uFEF3', '\uFEF4' } },
            { '\u067E', new[] { '\uFB56', '\uFB57', '\uFB58', '\uFB59' } }, { '\u0686', new[] { '\uFB7A', '\uFB7B', '\uFB7C', '\uFB7D' } },
            { '\u0698', new[] { '\uFB8A', '\uFB8B', '\0', '\0' } }, { '\u06A9', new[] { '\uFB8E', '\uFB8F', '\uFB90', '\uFB91' } },
            { '\u06AF', new[] { '\uFB92', '\uFB93', '\uFB94', '\uFB95' } }, { '\u06CC', new[] { '\uFBFC', '\uFBFD', '\uFBFE', '\uFBFF' } }
        };

        public string Reshape_BioStation(string Text)
        {
            // There is one output character per input character, so the result has the same length
            // as the input.
            StringBuilder shaped = new StringBuilder(Text.Length);
            for (int i = 0; i < Text.Length; i++)
            {
                char[] f;
                // A character outside the table, such as a space, a digit or a Latin letter, is
                // copied as is. It also breaks joining for its neighbours, whose lookups of it
                // fail.
                if (!forms.TryGetValue(Text[i], out f))
                {
                    shaped.Append(Text[i]);
                    continue;
                }
                char[] before;
                char[] after;
                // The letter joins the one before it when that letter has an initial form, that
                // is, when it connects forward. Letters with 0 there end a joined run.
                bool joinsBefore = i > 0 && forms.TryGetValue(Text[i - 1], out before) && before[2] != '\0';
                // The letter joins the next one when it has an initial form itself and the next
                // letter has a final form.
                bool joinsAfter = f[2] != '\0' && i + 1 < Text.Length && forms.TryGetValue(Text[i + 1], out after) && after[1] != '\0';
                // Both joins pick medial, a join before only picks final, a join after only picks
                // initial, and neither picks isolated. Example: three letters that all have four
                // forms become initial, medial, final.
                shaped.Append(joinsBefore ? (joinsAfter ? f[3] : f[1]) : (joinsAfter ? f[2] : f[0]));
            }
            return shaped.ToString();
        }
    }
}

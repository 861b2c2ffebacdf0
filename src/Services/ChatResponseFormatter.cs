using System.Text.RegularExpressions;

namespace BrimeVik.Services;

public static class ChatResponseFormatter
{
    public static string Clean(string raw)
    {
        // decode the GPT-2-style tokenizer artifacts we see coming out the other end
        var text = raw.Replace("Ċ", "\n").Replace("Ġ", " ");

        text = StripLatexNotation(text);

        // strip echoed role labels (e.g. "Tutor:") the model sometimes prefixes its reply with;
        // stripping repeatedly until nothing matches anymore also handles several stacked labels
        while (true)
        {
            string trimmed = text.TrimStart();
            // Strips any one- or two-word lead followed by a colon, such as "Note:", not just role
            // names. A label with nothing after it is kept, because of the (?=\S) lookahead.
            Match m = Regex.Match(trimmed, @"^([A-Za-z]+(\s+[A-Za-z]+)?)\s*:\s*(?=\S)", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                text = trimmed;
                break;
            }
            text = trimmed.Substring(m.Length);
        }

        // the model sometimes cues the user's next turn with "User:" after answering
        text = Regex.Replace(text, @"\s*User\s*:\s*$", string.Empty, RegexOptions.IgnoreCase);

        // put inline numbered list items onto their own lines
        text = NormalizeNumberedLists(text);

        return text.Trim();
    }

    // Strips leaked LaTeX math notation, which smaller instruct-tuned models tend to habitually
    // emit when explaining fractions (e.g. "\frac{1}{2}" or "\[\frac{1}{2}\]"), text rendering has
    // no concept of LaTeX.
    private static string StripLatexNotation(string text)
    {
        // "\frac{2}{4}" -> "2/4" ; handles one level of braced numerator/denominator
        text = Regex.Replace(text, @"\\frac\{([^{}]*)\}\{([^{}]*)\}", "$1/$2");
        // remove display/inline math delimiters around plain text, e.g. "\[2/4\]" -> "2/4"
        text = Regex.Replace(text, @"\\[\[\]()]", string.Empty);
        return text;
    }

    // Moves an inline "N. " marker onto a new line when it continues the running sequence
    // ("2." after the first item, then "3.", ...). Markers that don't follow the sequence are left as they are.
    private static string NormalizeNumberedLists(string text)
    {
        int next = 1;
        // Only markers preceded by spaces after a non-space character and followed by a capital
        // letter match. For "Steps: 1. Add 2. Mix 3. Bake", "1." stays inline, while "2." and "3."
        // each move to a new line.
        return Regex.Replace(text, @"(?<=\S)[ \t]+(\d{1,3})\.[ \t]+(?=[A-Z])", m =>
        {
            // An out-of-sequence marker stays inline and does not advance next.
            if (int.Parse(m.Groups[1].Value) != next + 1)
            {
                return m.Value;
            }
            next++;
            return "\n" + m.Groups[1].Value + ". ";
        });
    }
}

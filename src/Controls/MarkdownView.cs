/*
 * Renders a small Markdown subset as native MAUI labels. Each change to Text rebuilds every child
 * from scratch, with one row per non-blank line. Numbered or dash/asterisk bullet lines become
 * two-column rows: a fixed-width marker label beside the content. Any other line becomes a single
 * label. In every case, FormatInline splits inline double-asterisk runs into bold and plain spans.
 */
using System.Text.RegularExpressions;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace BrimeVik.Controls;

/// <summary>
/// Minimal Markdown renderer (bold + ordered/bulleted lists) built on native
/// MAUI views so text scales with the OS font size accessibility setting.
/// </summary>
public class MarkdownView : VerticalStackLayout
{
    /// <summary>
    /// Allows up to three digits, a dot and whitespace. "12. Mix" gives marker "12." and content
    /// "Mix", while "1234. x" fails to match and falls through to a plain line.
    /// </summary>
    private static readonly Regex OrderedItem = new(@"^\s*(\d{1,3})\.\s+(.*)$", RegexOptions.Compiled);
    private static readonly Regex BulletItem = new(@"^\s*[-*]\s+(.*)$", RegexOptions.Compiled);
    /// <summary>
    /// The lazy match makes "**a** and **b**" produce two bold runs rather than one spanning " and
    /// ". An unpaired "**" stays as literal text.
    /// </summary>
    private static readonly Regex BoldRun = new(@"\*\*(.+?)\*\*", RegexOptions.Compiled);

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(MarkdownView), string.Empty,
            propertyChanged: OnTextChanged);

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public MarkdownView() => Spacing = 4;

    /// <summary>
    /// Null text renders as empty, which only clears the existing children.
    /// </summary>
    private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue) =>
        ((MarkdownView)bindable).Render(newValue as string ?? string.Empty);

    private void Render(string markdown)
    {
        Children.Clear();
        // CRLF is normalised first so Split leaves no stray carriage returns. Blank lines are
        // dropped rather than turned into extra spacing.
        foreach (string raw in markdown.Replace("\r\n", "\n").Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0) continue;
            var ordered = OrderedItem.Match(line);
            if (ordered.Success)
            {
                Children.Add(BuildListItem($"{ordered.Groups[1].Value}.", ordered.Groups[2].Value));
                continue;
            }
            var bullet = BulletItem.Match(line);
            if (bullet.Success)
            {
                Children.Add(BuildListItem("•", bullet.Groups[1].Value));
                continue;
            }
            Children.Add(new Label { FormattedText = FormatInline(line) });
        }
    }

    private static View BuildListItem(string marker, string content)
    {
        var row = new HorizontalStackLayout { Spacing = 6 };
        // The fixed 28-unit marker width keeps content aligned across rows, whether the marker is
        // "•" or "12.".
        row.Children.Add(new Label { Text = marker, FontAttributes = FontAttributes.Bold, WidthRequest = 28 });
        row.Children.Add(new Label { FormattedText = FormatInline(content), HorizontalOptions = LayoutOptions.Fill,
            LineBreakMode = LineBreakMode.WordWrap });
        return row;
    }

    private static FormattedString FormatInline(string text)
    {
        var fs = new FormattedString();
        int last = 0;
        foreach (Match m in BoldRun.Matches(text))
        {
            if (m.Index > last)
                fs.Spans.Add(new Span { Text = text[last..m.Index] });
            fs.Spans.Add(new Span { Text = m.Groups[1].Value, FontAttributes = FontAttributes.Bold });
            // last marks the end of the previous bold run, so the text between runs becomes plain
            // spans. For "a **b** c", the spans are "a ", bold "b" and " c".
            last = m.Index + m.Length;
        }
        if (last < text.Length)
            fs.Spans.Add(new Span { Text = text[last..] });
        return fs;
    }
}

// Stand-in for the renderer: prints the current page as text and carries out typed commands on
// its views (tap, type, pick, check, back, theme, wait).
using System.Runtime.CompilerServices;
using System.Text;
using Microcharts;
using Microcharts.Maui;

namespace BrimeVik.MauiHost;

public sealed class Screen(AppHost host)
{
    /// <summary>Realised rows of each CollectionView, kept while their items stay.</summary>
    private readonly ConditionalWeakTable<CollectionView, Dictionary<object, View>> _rows = new();

    public string Render() => host.Ui.Invoke(() =>
    {
        var page = host.CurrentPage;
        var text = new StringBuilder();
        if (page == null)
            return "(no page)";
        text.AppendLine($"== {page.Title} ==");
        var toolbar = page.ToolbarItems.Select(t => $"[{t.Text}]");
        if (toolbar.Any())
            text.AppendLine("toolbar: " + string.Join(" ", toolbar));
        foreach (var (view, depth) in Visible(page, 0))
        {
            var line = Describe(view);
            if (!string.IsNullOrWhiteSpace(line))
                text.AppendLine(new string(' ', depth * 2) + line);
        }
        if (host.PendingAlert is { } alert)
            text.AppendLine($"ALERT: {alert.Title} [{alert.Accept}] [{alert.Cancel}]");
        return text.ToString().TrimEnd();
    });

    /// <summary>Carries out one command; returns false for quit.</summary>
    public bool Run(string line)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            return true;
        var arg = parts.Length > 1 ? parts[1] : string.Empty;
        switch (parts[0].ToLowerInvariant())
        {
            case "quit":
                return false;
            case "wait":
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)));
                break;
            case "back":
                host.Ui.Invoke(() => Shell.Current.GoToAsync("..").ContinueWith(_ => true));
                break;
            case "theme":
                host.SwitchTheme(arg.Equals("dark", StringComparison.OrdinalIgnoreCase) ? AppTheme.Dark : AppTheme.Light);
                break;
            case "tap":
                host.Ui.Invoke(() => Tap(arg));
                break;
            case "type":
                host.Ui.Invoke(() => Type(arg));
                break;
            case "pick":
                host.Ui.Invoke(() => Pick(arg));
                break;
            case "check":
                host.Ui.Invoke(() => Check(arg));
                break;
            default:
                host.Output($"Unknown command '{parts[0]}'. Commands: tap TEXT [N], type FIELD TEXT, pick ITEM, check TEXT, back, theme light|dark, wait SECONDS, quit");
                break;
        }
        host.Settle(TimeSpan.FromSeconds(3));
        return true;
    }

    private bool Tap(string arg)
    {
        var (text, n) = SplitIndex(arg);
        var page = host.CurrentPage!;
        var targets = page.ToolbarItems.Select(t => ((object)t, t.Text))
            .Concat(Visible(page, 0).Select(v => v.View).Where(IsTappable).Select(v => ((object)v, TextOf(v))))
            .Where(t => t.Item2?.Contains(text, StringComparison.OrdinalIgnoreCase) == true)
            .ToList();
        // Exact matches win, so "Send" taps the Send button rather than "Send on Enter".
        var exact = targets.Where(t => string.Equals(t.Item2?.Trim(), text, StringComparison.OrdinalIgnoreCase)).ToList();
        if (exact.Count >= n)
            targets = exact;
        if (targets.Count < n)
            return Fail($"Nothing to tap for '{text}'" + (n > 1 ? $" #{n}" : "") + ".");
        switch (targets[n - 1].Item1)
        {
            case ToolbarItem item:
                ((IMenuItemController)item).Activate();
                break;
            case Button { IsEnabled: false } button:
                return Fail($"'{button.Text}' is disabled.");
            case Button button:
                ((IButtonController)button).SendClicked();
                break;
            case View view:
                // Only the Command of each tap recognizer runs and its Tapped event is not raised,
                // unlike a real tap in MAUI, which raises both.
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    if (tap.Command?.CanExecute(tap.CommandParameter) == true)
                        tap.Command.Execute(tap.CommandParameter);
                break;
        }
        return true;
    }

    private bool Type(string arg)
    {
        var parts = arg.Split(' ', 2);
        var field = parts[0];
        var value = (parts.Length > 1 ? parts[1] : string.Empty).Replace("\\n", "\n");
        var input = Visible(host.CurrentPage!, 0).Select(v => v.View).OfType<InputView>().FirstOrDefault(v =>
            field.Equals(v.StyleId, StringComparison.OrdinalIgnoreCase)
            || v.Placeholder?.Contains(field, StringComparison.OrdinalIgnoreCase) == true);
        if (input == null)
            return Fail($"No field '{field}'.");
        if (!input.IsEnabled)
            return Fail($"Field '{field}' is disabled.");
        // The whole value arrives as one Text change followed by Completed, not key by key as
        // typed on a device.
        input.Text = value;
        if (input is Entry entry)
            entry.SendCompleted();
        else if (input is Editor editor)
            editor.SendCompleted();
        return true;
    }

    private bool Pick(string item)
    {
        foreach (var picker in Visible(host.CurrentPage!, 0).Select(v => v.View).OfType<Picker>())
        {
            var items = picker.ItemsSource?.Cast<object>().Select(o => o?.ToString() ?? "").ToList() ?? picker.Items.ToList();
            int index = items.FindIndex(i => i.Contains(item, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
            {
                picker.SelectedIndex = index;
                return true;
            }
        }
        return Fail($"No picker item '{item}'.");
    }

    private bool Check(string text)
    {
        var radio = Visible(host.CurrentPage!, 0).Select(v => v.View).OfType<RadioButton>()
            .FirstOrDefault(r => r.Content?.ToString()?.Contains(text, StringComparison.OrdinalIgnoreCase) == true);
        if (radio == null)
            return Fail($"No option '{text}'.");
        radio.IsChecked = true;
        return true;
    }

    private bool Fail(string message)
    {
        host.Output(message);
        return false;
    }

    private static (string Text, int N) SplitIndex(string arg)
    {
        var last = arg.LastIndexOf(' ');
        return last > 0 && int.TryParse(arg[(last + 1)..], out var n) && n > 0 ? (arg[..last], n) : (arg, 1);
    }

    private static bool IsTappable(View view) =>
        view is Button || view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    /// <summary>The visible views under an element, in order, with their depth.</summary>
    private IEnumerable<(View View, int Depth)> Visible(Element element, int depth)
    {
        foreach (var child in Children(element))
        {
            if (child is VisualElement { IsVisible: false })
                continue;
            int childDepth = depth;
            if (child is View view)
            {
                yield return (view, depth);
                childDepth = element is CollectionView || BindableLayout.GetItemsSource(element) != null ? depth + 1 : depth;
            }
            foreach (var inner in Visible(child, childDepth))
                yield return inner;
        }
    }

    private IEnumerable<Element> Children(Element element) => element switch
    {
        CollectionView list => Rows(list),
        Picker or Label or Button or InputView or ChartView or RadioButton => Enumerable.Empty<Element>(),
        _ => ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>(),
    };

    /// <summary>
    /// CollectionView realises no rows without a platform handler, so the host makes them from
    /// the item template, parented to the list so ancestor bindings resolve.
    /// </summary>
    private IEnumerable<Element> Rows(CollectionView list)
    {
        var cache = _rows.GetOrCreateValue(list);
        var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
        foreach (var stale in cache.Keys.Except(items).ToList())
            cache.Remove(stale);
        foreach (var item in items)
        {
            if (!cache.TryGetValue(item, out var row))
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                row = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                row.BindingContext = item;
                row.Parent = list;
                cache[item] = row;
            }
            yield return row;
        }
    }

    private static string? Describe(View view) => view switch
    {
        Label label => TextOf(label),
        Button button => $"[{ButtonText(button)}]" + (button.IsEnabled ? "" : " (disabled)"),
        Entry or Editor => $"[{((InputView)view).Placeholder}: {((InputView)view).Text}]" + (view.IsEnabled ? "" : " (disabled)"),
        Picker picker => $"<{picker.SelectedItem}> choices: {string.Join(" | ", picker.ItemsSource?.Cast<object>() ?? picker.Items)}",
        ProgressBar bar => $"[progress {bar.Progress * 100:0}%]",
        ActivityIndicator { IsRunning: true } => "(working…)",
        RadioButton radio => $"({(radio.IsChecked ? "•" : " ")}) {radio.Content}",
        Image { Source: FileImageSource file } => $"[image {file.File}]",
        ChartView chart => DescribeChart(chart.Chart),
        _ => null,
    };

    private static string ButtonText(Button button) =>
        !string.IsNullOrEmpty(button.Text) ? button.Text : button.ImageSource is FileImageSource file ? file.File : "button";

    private static string DescribeChart(Chart? chart) =>
        chart is not AxisBasedChart axis
            ? "[chart: empty]"
            : $"[{chart.GetType().Name}]\n" + string.Join("\n", axis.Series.Select(s =>
                $"    {s.Name}: " + string.Join(", ", s.Entries.Select(e => $"{e.Label}={e.ValueLabel}"))));

    /// <summary>A label's text, or the joined labels of a tappable layout.</summary>
    private static string? TextOf(View view) => view switch
    {
        Label { FormattedText: { } formatted } => string.Concat(formatted.Spans.Select(s => s.Text)),
        Label label => label.Text,
        Button button => ButtonText(button),
        _ => string.Join(" ", ((IVisualTreeElement)view).GetVisualChildren().OfType<View>()
            .Where(v => v.IsVisible).Select(TextOf).Where(t => !string.IsNullOrEmpty(t))),
    };
}

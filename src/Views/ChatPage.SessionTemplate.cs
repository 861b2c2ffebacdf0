/*
 * Builds the data template for rows of the chat page's session list in code. Each row's labels
 * bind to the session item, while its select and delete commands bind through Root to the page's
 * binding context and receive the item itself as their parameter. The time label's converter is
 * looked up in the page's resources first, then the application's.
 */
namespace BrimeVik.Views;

public partial class ChatPage : ContentPage
{
    // ── Session list item ────────────────────────────────────────────────────

    // One row of the session list: title and "time ago" on the left, delete button on the right.
    // Tapping the text selects the session; both commands live on the page's binding context.
    private DataTemplate CreateSessionItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                Padding = new Thickness(8, 6)
            };

            var textStack = new VerticalStackLayout { Spacing = 2 };
            Grid.SetColumn(textStack, 0);

            var selectTap = new TapGestureRecognizer();
            // A row's binding context is the session item, so the command is reached through
            // Root's BindingContext; the "." binding below hands the tapped session to it.
            selectTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.SelectSessionCommand", source: Root));
            selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            // The tap recognizer sits only on the text column, so pressing the delete button in
            // column 1 does not also select the session.
            textStack.GestureRecognizers.Add(selectTap);

            var titleLabel = new Label
            {
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("DisplayTitle"));
            textStack.Children.Add(titleLabel);

            var timeLabel = new Label { FontSize = 11 };
            // If no converter is found, the binding gets null and the label shows the default text
            // form of LastMessageAt.
            timeLabel.SetBinding(Label.TextProperty,
                new Binding("LastMessageAt", converter: FindConverter("TimeAgoConverter")));
            // A dynamic resource keeps the color tied to the key, so replacing TextSecondary
            // recolors existing rows.
            timeLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            textStack.Children.Add(timeLabel);

            grid.Children.Add(textStack);

            var deleteButton = new Button
            {
                Text = "✕",
                FontSize = 11,
                Padding = new Thickness(6, 0)
            };
            Grid.SetColumn(deleteButton, 1);
            deleteButton.SetBinding(Button.CommandProperty,
                new Binding("BindingContext.DeleteSessionCommand", source: Root));
            deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            grid.Children.Add(deleteButton);

            return grid;
        });
    }

    /// <summary>
    /// A page resource wins over an application resource with the same key, and a key holding
    /// anything other than a converter is passed over.
    /// </summary>
    private IValueConverter? FindConverter(string key)
    {
        if (Resources.TryGetValue(key, out var local) && local is IValueConverter localConverter)
            return localConverter;
        // Comparing to true covers Application.Current being null, where the conditional call
        // yields null.
        if (Application.Current?.Resources.TryGetValue(key, out var shared) == true && shared is IValueConverter sharedConverter)
            return sharedConverter;
        return null;
    }
}
